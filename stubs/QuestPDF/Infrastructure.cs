// This project's stand-in for QuestPDF, which is not served here for this project: settings, styles, units, colours
// and page sizes that PelreNix uses, written from its callers.
using System;

namespace QuestPDF
{
    public static class Settings
    {
        public static Infrastructure.LicenseType? License { get; set; }
        public static bool UseEnvironmentFonts { get; set; } = true;
        public static bool CheckIfAllTextGlyphsAreAvailable { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community, Professional }

    public enum Unit { Point }

    public sealed record TextStyle
    {
        public static TextStyle Default { get; } = new();
        public string[] Families { get; init; } = Array.Empty<string>();
        public float? Size { get; init; }
        public string? Color { get; init; }
        public bool? IsBold { get; init; }

        /// <summary>Values set here win; unset ones come from the parent style.</summary>
        internal TextStyle Over(TextStyle parent) => new()
        {
            Families = Families.Length > 0 ? Families : parent.Families,
            Size = Size ?? parent.Size,
            Color = Color ?? parent.Color,
            IsBold = IsBold ?? parent.IsBold
        };
    }

    public interface IContainer
    {
        Fluent.Element? Child { get; set; }
    }

    public interface IDocument
    {
        void Compose(Fluent.DocumentDescriptor document);
    }
}

namespace QuestPDF.Helpers
{
    public readonly record struct PageSize(float Width, float Height);

    public static class PageSizes
    {
        public static PageSize A4 => new(595.4f, 842f);
    }

    public static class Colors
    {
        public static class Grey
        {
            public const string Medium = "#9E9E9E";
            public const string Darken2 = "#616161";
        }
    }
}

namespace QuestPDF.Drawing
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>Fonts registered by the caller, keyed by family name, regular and bold faces.</summary>
    public static class FontManager
    {
        internal static readonly Dictionary<string, (byte[]? Regular, byte[]? Bold)> Registered =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>The family name is taken from the file name before its first '-' (Lato-Bold.ttf gives Lato).</summary>
        public static void RegisterFont(Stream stream)
        {
            var name = stream is FileStream fs ? Path.GetFileNameWithoutExtension(fs.Name) : "Registered";
            var dash = name.IndexOf('-');
            RegisterFontWithCustomName(dash > 0 ? name[..dash] : name, stream, name.Contains("Bold", StringComparison.OrdinalIgnoreCase));
        }

        public static void RegisterFontWithCustomName(string fontName, Stream stream) =>
            RegisterFontWithCustomName(fontName, stream,
                stream is FileStream fs && Path.GetFileName(fs.Name).Contains("Bold", StringComparison.OrdinalIgnoreCase));

        private static void RegisterFontWithCustomName(string family, Stream stream, bool bold)
        {
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            lock (Registered)
            {
                Registered.TryGetValue(family, out var faces);
                Registered[family] = bold ? (faces.Regular, ms.ToArray()) : (ms.ToArray(), faces.Bold);
            }
            Fluent.FontResolver.Reset();
        }
    }
}
