// This project's stand-in for QuestPDF, which is not served here for this project: the fluent
// document API PelreNix calls. Elements form a tree that is laid out top to bottom onto A4 pages
// with PDFsharp; content that does not fit moves to a new page, and the page header and footer
// repeat on every page.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent
{
    public abstract class Element
    {
        /// <summary>Draws at ctx.Y within [x, x+width] (or only measures when ctx.Measuring) and returns the height used.</summary>
        internal abstract double Layout(LayoutContext ctx, double x, double width);
    }

    public class Container : Element, IContainer
    {
        public Element? Child { get; set; }
        internal override double Layout(LayoutContext ctx, double x, double width) =>
            Child?.Layout(ctx, x, width) ?? 0;
    }

    internal sealed class PaddingElement : Container
    {
        public double Top, Bottom, Left, Right;
        internal override double Layout(LayoutContext ctx, double x, double width)
        {
            var start = ctx.Y;
            ctx.Y += Top;
            base.Layout(ctx, x + Left, Math.Max(1, width - Left - Right));
            ctx.Y += Bottom;
            return ctx.Y - start;
        }
    }

    internal sealed class BorderElement : Container
    {
        public double Top, Bottom, Left, Right;
        public string Color = "#000000";
        internal override double Layout(LayoutContext ctx, double x, double width)
        {
            var startY = ctx.Y;
            var startPage = ctx.PageNumber;
            var h = base.Layout(ctx, x, width);
            // Borders are drawn only when the content ends on the page where it began. QuestPDF
            // draws the border around each page's part, but here content that spills onto another
            // page gets no border at all.
            if (!ctx.Measuring && ctx.PageNumber == startPage)
            {
                var pen = new XPen(LayoutContext.ParseColor(Color), Math.Max(Math.Max(Top, Bottom), Math.Max(Left, Right)));
                if (Top > 0) ctx.Gfx!.DrawLine(pen, x, startY, x + width, startY);
                if (Bottom > 0) ctx.Gfx!.DrawLine(pen, x, startY + h, x + width, startY + h);
                if (Left > 0) ctx.Gfx!.DrawLine(pen, x, startY, x, startY + h);
                if (Right > 0) ctx.Gfx!.DrawLine(pen, x + width, startY, x + width, startY + h);
            }
            return h;
        }
    }

    internal sealed class AlignElement : Container
    {
        public XStringAlignment Alignment;
        internal override double Layout(LayoutContext ctx, double x, double width)
        {
            var saved = ctx.Alignment;
            ctx.Alignment = Alignment;
            try { return base.Layout(ctx, x, width); }
            finally { ctx.Alignment = saved; }
        }
    }

    internal sealed class PreventPageBreakElement : Container
    {
        internal override double Layout(LayoutContext ctx, double x, double width)
        {
            var h = ctx.MeasureHeight(Child, x, width);
            ctx.EnsureSpace(h);
            return base.Layout(ctx, x, width);
        }
    }

    internal sealed class LineElement : Element
    {
        public double Thickness;
        public string Color = "#000000";
        internal override double Layout(LayoutContext ctx, double x, double width)
        {
            ctx.EnsureSpace(Thickness);
            if (!ctx.Measuring)
                ctx.Gfx!.DrawLine(new XPen(LayoutContext.ParseColor(Color), Thickness), x, ctx.Y + Thickness / 2, x + width, ctx.Y + Thickness / 2);
            ctx.Y += Thickness;
            return Thickness;
        }
    }

    public sealed class LineDescriptor
    {
        internal LineElement Line = null!;
        public LineDescriptor LineColor(string color) { Line.Color = color; return this; }
    }

    public sealed class ColumnDescriptor : Element
    {
        private readonly List<Container> _items = new();
        public IContainer Item() { var c = new Container(); _items.Add(c); return c; }
        internal override double Layout(LayoutContext ctx, double x, double width)
        {
            var start = ctx.Y;
            var startPage = ctx.PageNumber;
            foreach (var item in _items)
                item.Layout(ctx, x, width);
            return ctx.PageNumber == startPage ? ctx.Y - start : ctx.Y - ctx.ContentTop;
        }
    }

    /// <summary>Children side by side; the tallest decides the height. A row moves to the next page whole.</summary>
    public abstract class SideBySide : Element
    {
        private protected static double LayoutCells(LayoutContext ctx, double x, IReadOnlyList<(Element Cell, double Width)> cells)
        {
            var heights = cells.Select((c, i) => ctx.MeasureHeight(c.Cell, 0, c.Width)).ToList();
            var h = heights.Count == 0 ? 0 : heights.Max();
            ctx.EnsureSpace(h);
            var top = ctx.Y;
            var cx = x;
            foreach (var (cell, w) in cells)
            {
                ctx.Y = top;
                cell.Layout(ctx, cx, w);
                cx += w;
            }
            ctx.Y = top + h;
            return h;
        }
    }

    public sealed class RowDescriptor : SideBySide
    {
        private readonly List<(Container Item, float Weight)> _items = new();
        public IContainer RelativeItem(float size = 1) { var c = new Container(); _items.Add((c, size)); return c; }
        internal override double Layout(LayoutContext ctx, double x, double width)
        {
            var total = _items.Sum(i => i.Weight);
            return LayoutCells(ctx, x, _items.Select(i => ((Element)i.Item, width * i.Weight / total)).ToList());
        }
    }

    public sealed class TableColumnsDefinitionDescriptor
    {
        internal readonly List<float> Weights = new();
        public void RelativeColumn(float width = 1) => Weights.Add(width);
    }

    public sealed class TableDescriptor : SideBySide
    {
        private readonly TableColumnsDefinitionDescriptor _columns = new();
        private readonly List<Container> _cells = new();
        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(_columns);
        public IContainer Cell() { var c = new Container(); _cells.Add(c); return c; }
        internal override double Layout(LayoutContext ctx, double x, double width)
        {
            var n = Math.Max(1, _columns.Weights.Count);
            var total = _columns.Weights.Count == 0 ? 1 : _columns.Weights.Sum();
            var widths = Enumerable.Range(0, n).Select(i => width * (_columns.Weights.Count == 0 ? 1 : _columns.Weights[i]) / total).ToList();
            var start = ctx.Y;
            var startPage = ctx.PageNumber;
            for (var r = 0; r < _cells.Count; r += n)
                LayoutCells(ctx, x, _cells.Skip(r).Take(n).Select((c, i) => ((Element)c, widths[i])).ToList());
            return ctx.PageNumber == startPage ? ctx.Y - start : ctx.Y - ctx.ContentTop;
        }
    }

    public sealed class TextSpanDescriptor
    {
        internal string Text = "";
        internal TextStyle SpanStyle = TextStyle.Default;
        public TextSpanDescriptor Style(TextStyle style) { SpanStyle = style.Over(SpanStyle); return this; }
        public TextSpanDescriptor FontSize(float size) { SpanStyle = SpanStyle with { Size = size }; return this; }
        public TextSpanDescriptor FontColor(string color) { SpanStyle = SpanStyle with { Color = color }; return this; }
        public TextSpanDescriptor Bold() { SpanStyle = SpanStyle with { IsBold = true }; return this; }
    }

    public sealed class TextDescriptor : Element
    {
        internal readonly List<TextSpanDescriptor> Spans = new();
        public TextSpanDescriptor Span(string? text) { var s = new TextSpanDescriptor { Text = text ?? "" }; Spans.Add(s); return s; }

        internal override double Layout(LayoutContext ctx, double x, double width)
        {
            // Split spans into pieces (words, or single characters for text without spaces) and fill lines.
            var lines = new List<List<(string Text, XFont Font, XBrush Brush, double W)>> { new() };
            double lineW = 0;
            foreach (var span in Spans)
            {
                var style = span.SpanStyle.Over(ctx.DefaultStyle);
                var brush = new XSolidBrush(LayoutContext.ParseColor(style.Color ?? "#000000"));
                foreach (var piece in Pieces(span.Text))
                {
                    if (piece == "\n") { lines.Add(new()); lineW = 0; continue; }
                    var font = ctx.Font(style, piece);
                    var w = ctx.Measure.MeasureString(piece, font).Width;
                    if (lineW + w > width && lines[^1].Count > 0)
                    {
                        lines.Add(new());
                        lineW = 0;
                        if (piece == " ") continue;
                    }
                    lines[^1].Add((piece, font, brush, w));
                    lineW += w;
                }
            }

            var start = ctx.Y;
            var startPage = ctx.PageNumber;
            foreach (var line in lines)
            {
                var size = line.Count == 0 ? (ctx.DefaultStyle.Size ?? 12) : line.Max(p => p.Font.Size);
                var h = size * 1.2;
                ctx.EnsureSpace(h);
                if (!ctx.Measuring)
                {
                    var total = line.Sum(p => p.W);
                    var cx = ctx.Alignment switch
                    {
                        XStringAlignment.Center => x + (width - total) / 2,
                        XStringAlignment.Far => x + width - total,
                        _ => x
                    };
                    foreach (var p in line)
                    {
                        ctx.Gfx!.DrawString(p.Text, p.Font, p.Brush, new XPoint(cx, ctx.Y + size), XStringFormats.BaseLineLeft);
                        cx += p.W;
                    }
                }
                ctx.Y += h;
            }
            return ctx.PageNumber == startPage ? ctx.Y - start : ctx.Y - ctx.ContentTop;
        }

        private static IEnumerable<string> Pieces(string text)
        {
            var word = new System.Text.StringBuilder();
            foreach (var ch in text)
            {
                if (ch == ' ' || ch == '\n' || ch > 0x2E7F)
                {
                    if (word.Length > 0) { yield return word.ToString(); word.Clear(); }
                    yield return ch.ToString();
                }
                else if (ch != '\r')
                    word.Append(ch);
            }
            if (word.Length > 0) yield return word.ToString();
        }
    }

    public sealed class PageDescriptor
    {
        internal PageSize PageSize = PageSizes.A4;
        internal double MarginPoints;
        internal TextStyle DefaultStyle = TextStyle.Default;
        internal readonly Container HeaderSlot = new(), ContentSlot = new(), FooterSlot = new();

        public void Size(PageSize size) => PageSize = size;
        /// <summary>
        /// The unit argument is ignored, so the value is always taken as points. QuestPDF converts
        /// from the given unit, so for example Margin(2, Unit.Centimetre) gives 2 points here.
        /// </summary>
        public void Margin(float value, Unit unit = Unit.Point) => MarginPoints = value;
        public void DefaultTextStyle(TextStyle style) => DefaultStyle = style.Over(DefaultStyle);
        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => DefaultStyle = handler(DefaultStyle).Over(DefaultStyle);
        public IContainer Header() => HeaderSlot;
        public IContainer Content() => ContentSlot;
        public IContainer Footer() => FooterSlot;
    }

    public sealed class DocumentDescriptor
    {
        internal readonly List<PageDescriptor> Pages = new();
        public void Page(Action<PageDescriptor> handler) { var p = new PageDescriptor(); handler(p); Pages.Add(p); }
    }

    public sealed class Document : IDocument
    {
        private readonly Action<DocumentDescriptor> _handler;
        private Document(Action<DocumentDescriptor> handler) => _handler = handler;
        public static Document Create(Action<DocumentDescriptor> handler) => new(handler);
        public void Compose(DocumentDescriptor document) => _handler(document);
    }

    public static class GenerateExtensions
    {
        public static byte[] GeneratePdf(this IDocument document)
        {
            using var ms = new MemoryStream();
            document.GeneratePdf(ms);
            return ms.ToArray();
        }

        public static void GeneratePdf(this IDocument document, string filePath)
        {
            using var fs = File.Create(filePath);
            document.GeneratePdf(fs);
        }

        public static void GeneratePdf(this IDocument document, Stream stream)
        {
            if (Settings.License is null)
                throw new InvalidOperationException("QuestPDF licence type is not set.");
            FontResolver.Install();
            var descriptor = new DocumentDescriptor();
            document.Compose(descriptor);
            using var pdf = new PdfDocument();
            foreach (var page in descriptor.Pages)
                new LayoutContext(pdf, page).Run();
            pdf.Save(stream, false);
        }
    }

    public static class ElementExtensions
    {
        private static T Wrap<T>(IContainer container, T element) where T : Element
        {
            container.Child = element;
            return element;
        }

        public static IContainer PaddingTop(this IContainer c, float v) => Wrap(c, new PaddingElement { Top = v });
        public static IContainer PaddingBottom(this IContainer c, float v) => Wrap(c, new PaddingElement { Bottom = v });
        public static IContainer Padding(this IContainer c, float v) => Wrap(c, new PaddingElement { Top = v, Bottom = v, Left = v, Right = v });
        public static IContainer Border(this IContainer c, float v) => Wrap(c, new BorderElement { Top = v, Bottom = v, Left = v, Right = v });
        public static IContainer BorderBottom(this IContainer c, float v) => Wrap(c, new BorderElement { Bottom = v });
        public static IContainer BorderColor(this IContainer c, string color)
        {
            if (c is BorderElement b) { b.Color = color; return b; }
            return c;
        }
        /// <summary>
        /// QuestPDF's AlignCenter and AlignRight position the child element itself at its natural
        /// width. This stub only sets the alignment used by text lines inside the child, so a
        /// border or line below still spans the full width.
        /// </summary>
        public static IContainer AlignCenter(this IContainer c) => Wrap(c, new AlignElement { Alignment = XStringAlignment.Center });
        public static IContainer AlignRight(this IContainer c) => Wrap(c, new AlignElement { Alignment = XStringAlignment.Far });
        public static IContainer PreventPageBreak(this IContainer c) => Wrap(c, new PreventPageBreakElement());
        public static LineDescriptor LineHorizontal(this IContainer c, float thickness) =>
            new() { Line = Wrap(c, new LineElement { Thickness = thickness }) };

        public static void Column(this IContainer c, Action<ColumnDescriptor> handler) => handler(Wrap(c, new ColumnDescriptor()));
        public static void Row(this IContainer c, Action<RowDescriptor> handler) => handler(Wrap(c, new RowDescriptor()));
        public static void Table(this IContainer c, Action<TableDescriptor> handler) => handler(Wrap(c, new TableDescriptor()));
        public static void Text(this IContainer c, Action<TextDescriptor> handler) => handler(Wrap(c, new TextDescriptor()));
        public static TextSpanDescriptor Text(this IContainer c, string? text) => Wrap(c, new TextDescriptor()).Span(text);
    }

    public static class TextStyleExtensions
    {
        public static TextStyle FontFamily(this TextStyle s, params string[] families) => s with { Families = families };
        public static TextStyle FontSize(this TextStyle s, float size) => s with { Size = size };
        public static TextStyle FontColor(this TextStyle s, string color) => s with { Color = color };
        public static TextStyle Bold(this TextStyle s) => s with { IsBold = true };
        /// <summary>
        /// QuestPDF applies a semi-bold weight (600), but this stub gives full bold, just as Bold
        /// does.
        /// </summary>
        public static TextStyle SemiBold(this TextStyle s) => s with { IsBold = true };
    }

    internal sealed class LayoutContext
    {
        private readonly PdfDocument _pdf;
        private readonly PageDescriptor _page;
        private readonly Dictionary<(string, double, bool), XFont> _fonts = new();
        private double _contentBottom;
        private int _measureDepth;

        public XGraphics? Gfx;
        public readonly XGraphics Measure;
        public double Y;
        public double ContentTop;
        public int PageNumber;
        public XStringAlignment Alignment = XStringAlignment.Near;
        public TextStyle DefaultStyle;
        public bool Measuring => _measureDepth > 0;

        public LayoutContext(PdfDocument pdf, PageDescriptor page)
        {
            _pdf = pdf;
            _page = page;
            DefaultStyle = page.DefaultStyle.Over(new TextStyle { Size = 12, Color = "#000000" });
            Measure = XGraphics.CreateMeasureContext(new XSize(page.PageSize.Width, page.PageSize.Height), XGraphicsUnit.Point, XPageDirection.Downwards);
        }

        public void Run()
        {
            NewPage();
            _page.ContentSlot.Layout(this, _page.MarginPoints, _page.PageSize.Width - 2 * _page.MarginPoints);
            Gfx?.Dispose();
        }

        /// <summary>The first of the style's families that has a glyph for every character of text, as QuestPDF's fallback does.</summary>
        public XFont Font(TextStyle style, string text)
        {
            XFont? first = null;
            foreach (var family in FontResolver.PickFamilies(style.Families))
            {
                var key = (family, (double)(style.Size ?? 12), style.IsBold == true);
                if (!_fonts.TryGetValue(key, out var font))
                    _fonts[key] = font = new XFont(family, key.Item2, key.Item3 ? XFontStyleEx.Bold : XFontStyleEx.Regular);
                first ??= font;
                if (text.EnumerateRunes().All(r => System.Text.Rune.IsWhiteSpace(r) || GlyphHelper.GlyphIndexFromCodePoint(r.Value, font) != 0))
                    return font;
            }
            return first!;
        }

        public double MeasureHeight(Element? element, double x, double width)
        {
            if (element is null) return 0;
            var (y, page) = (Y, PageNumber);
            _measureDepth++;
            try
            {
                Y = 0;
                return element.Layout(this, x, width);
            }
            finally
            {
                _measureDepth--;
                (Y, PageNumber) = (y, page);
            }
        }

        /// <summary>Starts a new page when the next h points do not fit, unless the page is still empty.</summary>
        public void EnsureSpace(double h)
        {
            if (Measuring || Y + h <= _contentBottom || Y <= ContentTop) return;
            NewPage();
        }

        private void NewPage()
        {
            Gfx?.Dispose();
            var pdfPage = _pdf.AddPage();
            pdfPage.Width = XUnit.FromPoint(_page.PageSize.Width);
            pdfPage.Height = XUnit.FromPoint(_page.PageSize.Height);
            Gfx = XGraphics.FromPdfPage(pdfPage);
            PageNumber++;
            var m = _page.MarginPoints;
            var width = _page.PageSize.Width - 2 * m;

            var footerH = MeasureHeight(_page.FooterSlot, m, width);
            Y = _page.PageSize.Height - m - footerH;
            _contentBottom = double.MaxValue;
            _page.FooterSlot.Layout(this, m, width);

            Y = m;
            _page.HeaderSlot.Layout(this, m, width);
            ContentTop = Y;
            _contentBottom = _page.PageSize.Height - m - footerH;
        }

        public static XColor ParseColor(string hex)
        {
            var s = hex.TrimStart('#');
            if (s.Length == 6 && int.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out var rgb))
                return XColor.FromArgb((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
            return XColors.Black;
        }
    }

    /// <summary>
    /// Gives PDFsharp font bytes: registered fonts first; otherwise, when environment fonts are
    /// allowed or nothing is registered, a TrueType file found on this machine (fc-match, then
    /// common font folders).
    /// </summary>
    internal sealed class FontResolver : IFontResolver
    {
        private static readonly FontResolver Instance = new();
        private static readonly Dictionary<string, byte[]> Faces = new();
        private const string SystemFamily = "system";

        internal static void Install()
        {
            if (GlobalFontSettings.FontResolver is null)
                GlobalFontSettings.FontResolver = Instance;
        }

        internal static void Reset() { }

        /// <summary>The registered families named by the style, in its order; else the first registered or the machine's.</summary>
        internal static List<string> PickFamilies(string[] families)
        {
            lock (Drawing.FontManager.Registered)
            {
                var picked = families.Where(Drawing.FontManager.Registered.ContainsKey).ToList();
                if (picked.Count > 0)
                    return picked;
                if (!Settings.UseEnvironmentFonts && Drawing.FontManager.Registered.Count > 0)
                    return new() { Drawing.FontManager.Registered.Keys.First() };
            }
            return new() { SystemFamily };
        }

        public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic) =>
            new((bold ? "b|" : "r|") + familyName);

        public byte[]? GetFont(string faceName)
        {
            lock (Faces)
            {
                if (Faces.TryGetValue(faceName, out var cached)) return cached;
                var bold = faceName.StartsWith("b|", StringComparison.Ordinal);
                var family = faceName[2..];
                byte[]? bytes = null;
                lock (Drawing.FontManager.Registered)
                {
                    if (Drawing.FontManager.Registered.TryGetValue(family, out var faces))
                        bytes = bold ? faces.Bold ?? faces.Regular : faces.Regular ?? faces.Bold;
                }
                bytes ??= FindSystemFont(bold) ?? throw new InvalidOperationException("No TrueType font found on this machine.");
                Faces[faceName] = bytes;
                return bytes;
            }
        }

        private static byte[]? FindSystemFont(bool bold)
        {
            try
            {
                var psi = new ProcessStartInfo("fc-match", $"-f %{{file}} \"sans-serif:style={(bold ? "Bold" : "Regular")}\"")
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };
                using var p = Process.Start(psi);
                var path = p?.StandardOutput.ReadToEnd().Trim();
                p?.WaitForExit();
                if (!string.IsNullOrEmpty(path) && path.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) && File.Exists(path))
                    return File.ReadAllBytes(path);
            }
            catch (Exception)
            {
                // fc-match is absent (e.g. on Windows); fall through to the folders.
            }

            var windows = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            foreach (var candidate in new[] { Path.Combine(windows, bold ? "arialbd.ttf" : "arial.ttf"), Path.Combine(windows, "arial.ttf") })
                if (File.Exists(candidate)) return File.ReadAllBytes(candidate);

            foreach (var dir in new[] { "/usr/share/fonts", "/usr/local/share/fonts", "/Library/Fonts", windows })
            {
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) continue;
                var files = Directory.EnumerateFiles(dir, "*.ttf", SearchOption.AllDirectories).OrderBy(f => f).ToList();
                var pick = files.FirstOrDefault(f => Path.GetFileName(f).Contains(bold ? "Bold" : "Regular", StringComparison.OrdinalIgnoreCase))
                           ?? files.FirstOrDefault();
                if (pick != null) return File.ReadAllBytes(pick);
            }
            return null;
        }
    }
}
