// A replacement for the QuestPDF package, which no registry here serves. It holds only the members
// that WinSight's PDF export calls, written from those calls. It lays the document out itself (the
// header, content and footer of each page, columns, tables with relative column widths and a header
// row, backgrounds, borders, padding, wrapped text, right alignment and page breaks) and hands the
// drawing on to PDFsharp. Units are points.
using System.Globalization;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF
{
    public static class Settings
    {
        /// <summary>
        /// The stub never reads this; QuestPDF itself throws when a document is generated with no
        /// license set.
        /// </summary>
        public static LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType
    {
        Community
    }

    /// <summary>
    /// A slot of the layout that one element fills.
    /// </summary>
    public interface IContainer
    {
    }

    public interface IDocumentContainer
    {
        void Page(Action<PageDescriptor> handler);
    }

    /// <summary>
    /// The style of a text span, or a page's default style. A value left unset falls back to the
    /// page's default.
    /// </summary>
    public sealed class TextStyle
    {
        internal float? Size;
        internal bool SemiBoldWeight;
        internal string? Color;

        public TextStyle FontSize(float value)
        {
            Size = value;
            return this;
        }

        public TextStyle SemiBold()
        {
            SemiBoldWeight = true;
            return this;
        }

        public TextStyle FontColor(string value)
        {
            Color = value;
            return this;
        }
    }

    internal delegate void DrawAction(XGraphics graphics, double x, double y, double height);

    /// <summary>
    /// A band of laid-out content, drawn at the height it is given (at least its own). Pages break
    /// only between pieces; Header is drawn again at the top of the new page when a break falls
    /// before this piece.
    /// </summary>
    internal sealed record Piece(double Height, DrawAction Draw, Piece? Header = null);

    internal abstract class Element
    {
        internal abstract List<Piece> Layout(LayoutContext context, double width);

        /// <summary>
        /// The width the content takes when it is given this much room.
        /// </summary>
        internal virtual double MeasureWidth(LayoutContext context, double width) => width;

        /// <summary>
        /// Joins pieces into one that cannot be split; the last piece takes any extra height.
        /// </summary>
        internal static Piece Merge(List<Piece> pieces) => new(pieces.Sum(p => p.Height), (g, x, y, height) =>
        {
            var bottom = y + height;
            for (var i = 0; i < pieces.Count; i++)
            {
                pieces[i].Draw(g, x, y, i == pieces.Count - 1 ? bottom - y : pieces[i].Height);
                y += pieces[i].Height;
            }
        });
    }

    internal sealed class Container : Element, IContainer
    {
        internal Element? Child;

        /// <summary>
        /// The element whose content this is, so that BorderColor reaches the border just made.
        /// </summary>
        internal readonly Element? Owner;

        internal Container(Element? owner = null) => Owner = owner;

        internal override List<Piece> Layout(LayoutContext context, double width) => Child?.Layout(context, width) ?? new();

        internal override double MeasureWidth(LayoutContext context, double width) => Child?.MeasureWidth(context, width) ?? 0;
    }

    internal abstract class Wrapper : Element
    {
        internal readonly Container Content;

        protected Wrapper() => Content = new Container(this);
    }

    internal sealed class Padding : Wrapper
    {
        internal double Left, Top, Right, Bottom;

        internal override List<Piece> Layout(LayoutContext context, double width)
        {
            var pieces = Content.Layout(context, width - Left - Right);
            if (pieces.Count == 0)
                return new() { new Piece(Top + Bottom, (_, _, _, _) => { }) };
            return pieces.Select((p, i) => Shift(p, i == 0 ? Top : 0, i == pieces.Count - 1 ? Bottom : 0)).ToList();
        }

        Piece Shift(Piece piece, double top, double bottom) => new(piece.Height + top + bottom,
            (g, x, y, height) => piece.Draw(g, x + Left, y + top, height - top - bottom),
            piece.Header is null ? null : Shift(piece.Header, 0, 0));
    }

    /// <summary>
    /// A background and borders drawn around content that stays on one page. Borders lie on the
    /// edges and take no room.
    /// </summary>
    internal sealed class Box : Wrapper
    {
        internal string? Background;
        internal double BorderLeft, BorderTop, BorderRight, BorderBottom;
        internal string BorderColor = "#000000";

        internal override List<Piece> Layout(LayoutContext context, double width)
        {
            // The content is merged into one piece, so a box never breaks across pages here; in
            // QuestPDF a bordered or shaded block can span pages.
            var inner = Merge(Content.Layout(context, width));
            return new()
            {
                new Piece(inner.Height, (g, x, y, height) =>
                {
                    if (Background is not null)
                        g.DrawRectangle(new XSolidBrush(LayoutContext.Colour(Background)), x, y, width, height);
                    inner.Draw(g, x, y, height);
                    void Edge(double thickness, double x1, double y1, double x2, double y2)
                    {
                        if (thickness > 0)
                            g.DrawLine(new XPen(LayoutContext.Colour(BorderColor), thickness), x1, y1, x2, y2);
                    }
                    Edge(BorderTop, x, y, x + width, y);
                    Edge(BorderBottom, x, y + height, x + width, y + height);
                    Edge(BorderLeft, x, y, x, y + height);
                    Edge(BorderRight, x + width, y, x + width, y + height);
                })
            };
        }
    }

    internal sealed class AlignRight : Wrapper
    {
        internal override List<Piece> Layout(LayoutContext context, double width)
        {
            var used = Math.Min(width, Content.MeasureWidth(context, width));
            return Content.Layout(context, used)
                .Select(p => p with { Draw = (g, x, y, height) => p.Draw(g, x + width - used, y, height) })
                .ToList();
        }
    }

    internal sealed class Stack : Element
    {
        internal readonly List<Container> Items;

        internal Stack(List<Container> items) => Items = items;

        internal override List<Piece> Layout(LayoutContext context, double width) =>
            Items.SelectMany(item => item.Layout(context, width)).ToList();
    }

    /// <summary>
    /// Cells fill the rows left to right. A row is as tall as its tallest cell, every cell of it is
    /// stretched to that height, and the header rows come back at the top of each new page.
    /// </summary>
    internal sealed class Grid : Element
    {
        readonly TableDescriptor table;

        internal Grid(TableDescriptor table) => this.table = table;

        internal override List<Piece> Layout(LayoutContext context, double width)
        {
            var sizes = table.Columns.Sizes;
            var widths = sizes.Select(s => width * s / sizes.Sum()).ToArray();

            List<Piece> Rows(List<Container> cells) => cells.Chunk(widths.Length).Select(row =>
            {
                var laid = row.Select((cell, i) => Merge(cell.Layout(context, widths[i]))).ToArray();
                return new Piece(laid.Max(p => p.Height), (g, x, y, height) =>
                {
                    for (var i = 0; i < laid.Length; i++)
                    {
                        laid[i].Draw(g, x, y, height);
                        x += widths[i];
                    }
                });
            }).ToList();

            var headerRows = Rows(table.HeaderCells.Cells);
            var header = headerRows.Count == 0 ? null : Merge(headerRows);
            return headerRows.Concat(Rows(table.Cells).Select(row => row with { Header = header })).ToList();
        }
    }

    internal sealed class Paragraph : Element
    {
        readonly TextDescriptor text;

        internal Paragraph(TextDescriptor text) => this.text = text;

        sealed record Run(string Text, XFont Font, XBrush Brush, double X);

        sealed class Line
        {
            internal readonly List<Run> Runs = new();
            internal double Width, Height;
        }

        internal override List<Piece> Layout(LayoutContext context, double width) =>
            Lines(context, width).Select(line => new Piece(line.Height, (g, x, y, _) =>
            {
                foreach (var run in line.Runs)
                    g.DrawString(run.Text, run.Font, run.Brush, x + run.X, y, XStringFormats.TopLeft);
            })).ToList();

        internal override double MeasureWidth(LayoutContext context, double width) =>
            Lines(context, width).Max(line => line.Width);

        /// <summary>
        /// Words wrap at spaces and line breaks; a word wider than the whole line is cut where it
        /// stops fitting.
        /// </summary>
        List<Line> Lines(LayoutContext context, double width)
        {
            var lines = new List<Line> { new() };
            foreach (var (content, style) in text.Spans)
            {
                var font = context.Font(style);
                var brush = context.Brush(style);
                var paragraphs = content.Replace("\r", "").Split('\n');
                for (var p = 0; p < paragraphs.Length; p++)
                {
                    if (p > 0)
                        lines.Add(new Line());
                    foreach (Match word in Regex.Matches(paragraphs[p], @"\S+\s*|\s+"))
                        Place(word.Value);
                }

                void Place(string word)
                {
                    var line = lines[^1];
                    var wordWidth = context.Width(word.TrimEnd(), font);
                    if (line.Runs.Count > 0 && line.Width + wordWidth > width)
                    {
                        line = new Line();
                        lines.Add(line);
                    }

                    if (wordWidth > width && word.Length > 1)
                    {
                        var cut = word.Length - 1;
                        while (cut > 1 && context.Width(word[..cut], font) > width)
                            cut--;
                        Add(line, word[..cut]);
                        lines.Add(new Line());
                        Place(word[cut..]);
                        return;
                    }

                    Add(line, word);
                }

                void Add(Line line, string part)
                {
                    line.Runs.Add(new Run(part, font, brush, line.Width));
                    line.Width += context.Width(part, font);
                    line.Height = Math.Max(line.Height, font.GetHeight());
                }
            }

            return lines;
        }
    }

    internal sealed class LayoutContext : IDisposable
    {
        static LayoutContext()
        {
            // PDFsharp finds Windows' own fonts by itself; elsewhere a TrueType font from the
            // system's font folders stands in.
            if (OperatingSystem.IsWindows())
                GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            else
                GlobalFontSettings.FontResolver = new SystemFontResolver();
        }

        const string FontFamily = "Arial";
        readonly XGraphics measure = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);
        readonly Dictionary<(double, bool), XFont> fonts = new();
        readonly TextStyle defaults;

        internal LayoutContext(TextStyle defaults) => this.defaults = defaults;

        internal XFont Font(TextStyle style)
        {
            var key = ((double)(style.Size ?? defaults.Size ?? 12), style.SemiBoldWeight);
            if (!fonts.TryGetValue(key, out var font))
                fonts[key] = font = new XFont(FontFamily, key.Item1, key.Item2 ? XFontStyleEx.Bold : XFontStyleEx.Regular);
            return font;
        }

        internal XBrush Brush(TextStyle style) => new XSolidBrush(Colour(style.Color ?? "#000000"));

        internal double Width(string text, XFont font) => measure.MeasureString(text, font).Width;

        /// <summary>
        /// Reads "#RRGGBB".
        /// </summary>
        internal static XColor Colour(string hex) =>
            XColor.FromArgb(unchecked((int)0xFF000000) | int.Parse(hex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture));

        public void Dispose() => measure.Dispose();
    }

    /// <summary>
    /// Gives PDFsharp a sans-serif TrueType font (and its bold face, else a simulated bold) from the
    /// system's font folders, whatever family is asked for.
    /// </summary>
    internal sealed class SystemFontResolver : IFontResolver
    {
        readonly string? regular;
        readonly string? bold;

        internal SystemFontResolver()
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var files = new[] { "/usr/share/fonts", "/usr/local/share/fonts", Path.Combine(home, ".fonts"), Path.Combine(home, ".local/share/fonts"), "/Library/Fonts", "/System/Library/Fonts" }
                .Where(Directory.Exists)
                .SelectMany(dir => Directory.EnumerateFiles(dir, "*.ttf", SearchOption.AllDirectories))
                .Order(StringComparer.Ordinal)
                .ToList();
            string? Named(string name) => files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).EndsWith(name, StringComparison.OrdinalIgnoreCase));
            regular = Named("Sans") ?? Named("Sans-Regular") ?? files.FirstOrDefault();
            if (regular is not null)
                bold = Named(Path.GetFileNameWithoutExtension(regular).Replace("-Regular", "") + "-Bold");
        }

        public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            if (regular is null)
                throw new InvalidOperationException("No TrueType font was found in the system's font folders.");
            return isBold && bold is not null ? new FontResolverInfo("bold") : new FontResolverInfo("regular", isBold, isItalic);
        }

        public byte[]? GetFont(string faceName) => File.ReadAllBytes(faceName == "bold" ? bold! : regular!);
    }
}

namespace QuestPDF.Helpers
{
    public sealed class PageSize
    {
        internal readonly float Width;
        internal readonly float Height;

        internal PageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }

    public static class PageSizes
    {
        public static PageSize A4 { get; } = new(595.28f, 841.89f);
    }

    public static class Colors
    {
        public static class Grey
        {
            public const string Darken1 = "#757575";
        }
    }
}

namespace QuestPDF.Fluent
{
    public sealed class Document : IDocumentContainer
    {
        readonly List<PageDescriptor> pages = new();

        Document()
        {
        }

        public static Document Create(Action<IDocumentContainer> handler)
        {
            var document = new Document();
            handler(document);
            return document;
        }

        void IDocumentContainer.Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            pages.Add(page);
        }

        public void GeneratePdf(string filePath)
        {
            using var pdf = new PdfDocument();
            foreach (var page in pages)
                page.Render(pdf);
            pdf.Save(filePath);
        }
    }

    public sealed class PageDescriptor
    {
        PageSize size = PageSizes.A4;
        float margin;
        readonly TextStyle defaults = new();
        readonly Container header = new();
        readonly Container content = new();
        readonly Container footer = new();

        public void Size(PageSize value) => size = value;

        public void Margin(float value) => margin = value;

        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => handler(defaults);

        public IContainer Header() => header;

        public IContainer Content() => content;

        public IContainer Footer() => footer;

        /// <summary>
        /// Adds as many PDF pages as the content fills; each repeats the header at the top and the
        /// footer at the bottom of the margins.
        /// </summary>
        internal void Render(PdfDocument pdf)
        {
            using var context = new LayoutContext(defaults);
            var width = size.Width - 2 * margin;
            var top = Element.Merge(header.Layout(context, width));
            var bottom = Element.Merge(footer.Layout(context, width));
            var contentTop = margin + top.Height;
            var contentBottom = size.Height - margin - bottom.Height;

            XGraphics? graphics = null;
            var y = contentTop;
            void NewPage()
            {
                graphics?.Dispose();
                var page = pdf.AddPage();
                page.Width = XUnit.FromPoint(size.Width);
                page.Height = XUnit.FromPoint(size.Height);
                graphics = XGraphics.FromPdfPage(page);
                top.Draw(graphics, margin, margin, top.Height);
                bottom.Draw(graphics, margin, contentBottom, bottom.Height);
                y = contentTop;
            }

            NewPage();
            foreach (var piece in content.Layout(context, width))
            {
                // A piece taller than a whole page is drawn anyway rather than starting page after
                // page.
                if (y + piece.Height > contentBottom && y > contentTop)
                {
                    NewPage();
                    if (piece.Header is { } repeated)
                    {
                        repeated.Draw(graphics!, margin, y, repeated.Height);
                        y += repeated.Height;
                    }
                }

                // Content taller than a page runs past the footer here; QuestPDF itself throws a
                // layout exception.
                piece.Draw(graphics!, margin, y, piece.Height);
                y += piece.Height;
            }

            graphics!.Dispose();
        }
    }

    public sealed class ColumnDescriptor
    {
        internal readonly List<Container> Items = new();

        public IContainer Item()
        {
            var item = new Container();
            Items.Add(item);
            return item;
        }
    }

    public class TableCellDescriptor
    {
        internal readonly List<Container> Cells = new();

        public IContainer Cell()
        {
            var cell = new Container();
            Cells.Add(cell);
            return cell;
        }
    }

    public sealed class TableColumnsDefinitionDescriptor
    {
        internal readonly List<float> Sizes = new();

        public void RelativeColumn(float size = 1) => Sizes.Add(size);
    }

    public sealed class TableDescriptor : TableCellDescriptor
    {
        internal readonly TableColumnsDefinitionDescriptor Columns = new();
        internal readonly TableCellDescriptor HeaderCells = new();

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(Columns);

        public void Header(Action<TableCellDescriptor> handler) => handler(HeaderCells);
    }

    public sealed class TextDescriptor
    {
        internal readonly List<(string Text, TextStyle Style)> Spans = new();

        public TextStyle Span(string text)
        {
            var style = new TextStyle();
            Spans.Add((text, style));
            return style;
        }
    }

    public static class ContainerExtensions
    {
        static Container Fill(IContainer container, Element element)
        {
            ((Container)container).Child = element;
            return (element as Wrapper)?.Content ?? (Container)container;
        }

        public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
        {
            var column = new ColumnDescriptor();
            handler(column);
            Fill(container, new Stack(column.Items));
        }

        public static void Table(this IContainer container, Action<TableDescriptor> handler)
        {
            var table = new TableDescriptor();
            handler(table);
            Fill(container, new Grid(table));
        }

        public static TextStyle Text(this IContainer container, string text)
        {
            var descriptor = new TextDescriptor();
            var style = descriptor.Span(text);
            Fill(container, new Paragraph(descriptor));
            return style;
        }

        public static void Text(this IContainer container, Action<TextDescriptor> handler)
        {
            var descriptor = new TextDescriptor();
            handler(descriptor);
            Fill(container, new Paragraph(descriptor));
        }

        public static IContainer Border(this IContainer container, float value) =>
            Fill(container, new Box { BorderLeft = value, BorderTop = value, BorderRight = value, BorderBottom = value });

        public static IContainer BorderBottom(this IContainer container, float value) =>
            Fill(container, new Box { BorderBottom = value });

        /// <summary>
        /// Colours the border made just before it.
        /// </summary>
        public static IContainer BorderColor(this IContainer container, string color)
        {
            if (((Container)container).Owner is Box box)
                box.BorderColor = color;
            return container;
        }

        public static IContainer Background(this IContainer container, string color) =>
            Fill(container, new Box { Background = color });

        public static IContainer PaddingVertical(this IContainer container, float value) =>
            Fill(container, new Padding { Top = value, Bottom = value });

        public static IContainer PaddingHorizontal(this IContainer container, float value) =>
            Fill(container, new Padding { Left = value, Right = value });

        public static IContainer PaddingTop(this IContainer container, float value) =>
            Fill(container, new Padding { Top = value });

        public static IContainer AlignRight(this IContainer container) => Fill(container, new AlignRight());
    }
}
