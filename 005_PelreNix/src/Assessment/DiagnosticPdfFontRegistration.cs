/*
 * Prepares QuestPDF to render only with bundled fonts and records whether that worked.
 * TryRegisterAtStartup applies the QuestPDF settings, finds a directory holding all four font
 * files and registers them. It leaves the shared state Ready, or Failed with LastErrorCode set.
 * The state is read without a lock through IsReady and rechecked under Gate, so callers never
 * register at the same time, and once Ready, further calls return at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using QuestPDF.Drawing;
using QuestPDF.Infrastructure;

namespace PelreNix.Assessment;

public static class DiagnosticPdfFontRegistration
{
    private const int StateUnregistered = 0;
    private const int StateFailed = 1;
    private const int StateReady = 2;

    private static readonly object Gate = new();
    /// <summary>
    /// Holds one of the State constants. It is written only inside the Gate lock and read with
    /// Volatile.Read outside it.
    /// </summary>
    private static int _state;
    /// <summary>
    /// Set only after all four files have been registered in one pass; ResetForTests clears it
    /// together with the state.
    /// </summary>
    private static bool _fontFilesRegistered;

    public const string PrimaryFontFamily = "Lato";
    public const string JapaneseFontFamily = "Noto Sans JP";

    public static bool IsReady => Volatile.Read(ref _state) == StateReady;

    public static string? LastErrorCode { get; private set; }

    public static void EnsureQuestPdfSettings()
    {
        QuestPDF.Settings.License = LicenseType.Professional;
        // With environment fonts disabled, text can only use registered fonts. The glyph check
        // makes QuestPDF throw when text contains a character that none of those fonts can draw.
        QuestPDF.Settings.UseEnvironmentFonts = false;
        QuestPDF.Settings.CheckIfAllTextGlyphsAreAvailable = true;
    }

    public static void TryRegisterAtStartup()
    {
        if (Volatile.Read(ref _state) == StateReady)
            return;

        lock (Gate)
        {
            // This second check runs under the lock because another thread may have finished
            // registration while this one waited.
            if (_state == StateReady)
                return;

            EnsureQuestPdfSettings();

            try
            {
                var fontsDir = GetFontsDirectory();
                EnsureFontFilesExist(fontsDir);
                if (!_fontFilesRegistered)
                {
                    RegisterFile(fontsDir, "Lato-Regular.ttf");
                    RegisterFile(fontsDir, "Lato-Bold.ttf");
                    // The Japanese files are registered under the fixed family name
                    // JapaneseFontFamily, while the Lato files keep the family name stored in each
                    // file.
                    RegisterFile(fontsDir, "NotoSansJP-Regular.ttf", JapaneseFontFamily);
                    RegisterFile(fontsDir, "NotoSansJP-Bold.ttf", JapaneseFontFamily);
                    _fontFilesRegistered = true;
                }

                LastErrorCode = null;
                _state = StateReady;
            }
            catch (FileNotFoundException)
            {
                // Either failure leaves the state Failed rather than Ready. Only Ready makes later
                // calls return early, so the next call tries again.
                LastErrorCode = "FontFileMissing";
                _state = StateFailed;
            }
            catch (Exception)
            {
                LastErrorCode = "FontRegistrationFailed";
                _state = StateFailed;
            }
        }
    }

    internal static void ResetForTests()
    {
        lock (Gate)
        {
            _state = StateUnregistered;
            _fontFilesRegistered = false;
            LastErrorCode = null;
        }
    }

    internal static string GetFontsDirectory()
    {
        foreach (var dir in EnumerateFontDirectoryCandidates())
        {
            if (HasRequiredFontFiles(dir))
                return dir;
        }

        // 優先順位末尾は通常配置の既定パス（不足時は EnsureFontFilesExist が例外化）。
        return Path.Combine(AppContext.BaseDirectory, "Fonts");
    }

    private static IEnumerable<string> EnumerateFontDirectoryCandidates()
    {
        // The candidates come in this order: the HG_PDF_FONTS_DIR environment variable, a Fonts
        // folder beside the process executable, then Fonts under AppContext.BaseDirectory and
        // under the AppDomain base directory. GetFontsDirectory takes the first that holds every
        // file.
        var overrideDir = Environment.GetEnvironmentVariable("HG_PDF_FONTS_DIR");
        if (!string.IsNullOrWhiteSpace(overrideDir))
            yield return overrideDir;

        if (!string.IsNullOrEmpty(Environment.ProcessPath))
        {
            var procDir = Path.GetDirectoryName(Environment.ProcessPath);
            if (!string.IsNullOrEmpty(procDir))
                yield return Path.Combine(procDir, "Fonts");
        }

        yield return Path.Combine(AppContext.BaseDirectory, "Fonts");
        yield return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fonts");
    }

    private static bool HasRequiredFontFiles(string fontsDir)
    {
        if (!Directory.Exists(fontsDir))
            return false;

        foreach (var file in new[]
                 {
                     "Lato-Regular.ttf", "Lato-Bold.ttf",
                     "NotoSansJP-Regular.ttf", "NotoSansJP-Bold.ttf"
                 })
        {
            if (!File.Exists(Path.Combine(fontsDir, file)))
                return false;
        }

        return true;
    }

    private static void EnsureFontFilesExist(string fontsDir)
    {
        if (HasRequiredFontFiles(fontsDir))
            return;

        foreach (var file in new[]
                 {
                     "Lato-Regular.ttf", "Lato-Bold.ttf",
                     "NotoSansJP-Regular.ttf", "NotoSansJP-Bold.ttf"
                 })
        {
            var path = Path.Combine(fontsDir, file);
            if (!File.Exists(path))
                throw new FileNotFoundException("Font file missing.", path);
        }
    }

    private static void RegisterFile(string fontsDir, string fileName, string? customFamilyName = null)
    {
        var path = Path.Combine(fontsDir, fileName);
        if (!File.Exists(path))
            throw new FileNotFoundException("Font file missing.", path);

        using var stream = File.OpenRead(path);
        if (customFamilyName is null)
        {
            FontManager.RegisterFont(stream);
        }
        else
        {
            FontManager.RegisterFontWithCustomName(customFamilyName, stream);
        }
    }
}
