/*
 * Uploads a recording. While the server reports full storage with usage figures, it asks the user
 * to free space (a retry with freeUp), buy PRO (which opens the web page) or stop. A success
 * copies the link, plays a sound, shows a balloon, may open the link and deletes the local file.
 * Other failures end in a message box.
 */
using System.IO;
using System.Windows;
using Calvotec.Services;

namespace Calvotec.Windows;

/// <summary>Uploads a finished recording, the way the editor uploads a screenshot, and walks the
/// user through a full storage.</summary>
public static class VideoUploader
{
    public static async Task UploadAsync(string path)
    {
        var s = Strings.Current;
        App.ShowBalloon("Calvotec", s.VideoUploading);
        var r = await SendAsync(path, freeUp: false);

        while (r.Code == "STORAGE_FULL" && r.Storage is not null)
        {
            var isPro = await App.Api.GetIsProAsync();
            // The comparison with true treats an unknown PRO state (null) as not PRO.
            switch (StorageUsageWindow.Ask(r.Storage, isPro == true))
            {
                case StorageChoice.DeleteAndUpload:
                    r = await SendAsync(path, freeUp: true);
                    break;
                case StorageChoice.BuyPro:
                    await App.OpenWebAsync("pro");
                    return;
                default:
                    return;   // the video stays in the temp folder
            }
        }

        if (r.Success && r.Url is not null)
        {
            Clipboard.SetText(r.Url);
            App.PlaySound();
            App.ShowBalloon("Calvotec", s.Uploaded);
            if (App.Settings.Data.OpenVideoInBrowser) App.OpenInBrowser(r.Url);
            // A file that cannot be deleted is left in place, since the upload itself has already
            // succeeded.
            try { File.Delete(path); } catch { }
        }
        else if (r.Code == "FILE_TOO_LARGE")
            MessageBox.Show(s.VideoTooLarge, s.UploadFailed, MessageBoxButton.OK, MessageBoxImage.Warning);
        else
            MessageBox.Show(s.UploadUnavailable, s.UploadFailed, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    /// <summary>An unreachable server is one more failed upload.</summary>
    private static async Task<UploadResult> SendAsync(string path, bool freeUp)
    {
        // A thrown exception becomes a failed result holding its message, so it is reported like
        // any failed upload instead of escaping UploadAsync.
        try { return await App.Api.UploadFileAsync(path, "video/mp4", freeUp); }
        catch (Exception ex) { return new UploadResult(false, null, ex.Message); }
    }
}
