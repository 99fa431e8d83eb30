using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows.Media.Imaging;

namespace Calvotec.Services;

/// <summary>
/// Text recognition for the editor: one language through the Windows OCR engine, or Russian and
/// English mixed through Tesseract with the tessdata folder next to the executable.
/// </summary>
public static class OcrService
{
    /// <summary>Windows has no OCR language pack for the requested language.</summary>
    public class LangMissingException(string languageTag) : Exception($"No OCR language installed for '{languageTag}'");

    /// <summary>The tessdata folder is not next to the executable.</summary>
    public class TessDataMissingException(string path) : Exception($"Tesseract data folder not found: {path}");

    /// <summary>The recognised lines, or null when there is no text.</summary>
    public static async Task<string?> RecognizeAsync(BitmapSource image, string languageTag)
    {
        var language = new global::Windows.Globalization.Language(languageTag);
        var engine = global::Windows.Media.Ocr.OcrEngine.IsLanguageSupported(language)
            ? global::Windows.Media.Ocr.OcrEngine.TryCreateFromLanguage(language)
            : null;
        if (engine is null) throw new LangMissingException(languageTag);

        using var stream = new global::Windows.Storage.Streams.InMemoryRandomAccessStream();
        await stream.WriteAsync(CaptureService.PngBytes(image).AsBuffer());
        stream.Seek(0);
        var decoder = await global::Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(stream);
        using var bitmap = await decoder.GetSoftwareBitmapAsync();
        var result = await engine.RecognizeAsync(bitmap);
        var text = string.Join(Environment.NewLine, result.Lines.Select(l => l.Text));
        return string.IsNullOrWhiteSpace(text) ? null : text;
    }

    /// <summary>Russian and English at once through Tesseract; null when nothing is read.</summary>
    public static string? RecognizeMixed(BitmapSource image)
    {
        var tessdata = Path.Combine(AppContext.BaseDirectory, "tessdata");
        if (!Directory.Exists(tessdata)) throw new TessDataMissingException(tessdata);

        using var engine = new Tesseract.TesseractEngine(tessdata, "rus+eng");
        using var pix = Tesseract.Pix.LoadFromMemory(CaptureService.PngBytes(image));
        using var page = engine.Process(pix);
        var text = page.GetText()?.Trim();
        return string.IsNullOrEmpty(text) ? null : text;
    }
}
