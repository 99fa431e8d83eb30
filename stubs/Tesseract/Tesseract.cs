// Replacement for the Tesseract .NET wrapper (not served by any registry here). It keeps only the
// members OcrService calls and does the recognition by handing the image to the `tesseract`
// command-line program (Debian: tesseract-ocr, with tesseract-ocr-rus / -eng for the languages)
// with the engine's data folder and languages, returning what the program prints.
using System.Diagnostics;

namespace Tesseract;

/// <summary>An OCR engine over a tessdata folder and a language string such as "rus+eng".</summary>
public sealed class TesseractEngine : IDisposable
{
    private readonly string _dataPath;
    private readonly string _language;

    public TesseractEngine(string dataPath, string language)
    {
        _dataPath = dataPath;
        _language = language;
    }

    /// <summary>Runs the program over the image; its message becomes the exception when it fails
    /// (a missing program or missing language data).</summary>
    public Page Process(Pix image)
    {
        var file = Path.Combine(Path.GetTempPath(), $"ocr-{Guid.NewGuid():N}.png");
        File.WriteAllBytes(file, image.Data);
        try
        {
            var psi = new ProcessStartInfo("tesseract")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
            };
            foreach (var arg in new[] { file, "stdout", "--tessdata-dir", _dataPath, "-l", _language })
                psi.ArgumentList.Add(arg);

            using var process = System.Diagnostics.Process.Start(psi)!;
            var errors = process.StandardError.ReadToEndAsync();
            var text = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new InvalidOperationException(errors.Result.Trim());
            return new Page(text);
        }
        finally
        {
            try { File.Delete(file); } catch { }
        }
    }

    public void Dispose() { }
}

/// <summary>An image held as its encoded bytes (PNG, JPEG, …).</summary>
public sealed class Pix : IDisposable
{
    internal byte[] Data { get; }

    private Pix(byte[] data) => Data = data;

    public static Pix LoadFromMemory(byte[] data) => new(data);

    public void Dispose() { }
}

/// <summary>The result of one recognition.</summary>
public sealed class Page : IDisposable
{
    private readonly string _text;

    internal Page(string text) => _text = text;

    public string GetText() => _text;

    public void Dispose() { }
}
