// Shared model of the Aspose stand-ins (Aspose.Pdf, Aspose.Page.XPS, Aspose.Words, Aspose.Cells,
// Aspose.Slides, Aspose.OCR; Aspose.Imaging uses its image encoders). The real libraries each keep
// a full layout model (fonts, images, vector graphics, positioned text) and render it. These
// stand-ins share one plain model instead: a document is a list of pages, each with a size in
// points, its lines of text and the watermark texts stamped on it. Nothing here is public.
//
// Reading (the reader is picked by the content, not the file name): XPS and OXPS packages (the
// FixedDocumentSequence's FixedDocuments' FixedPages in order; FixedPage Width/Height are in
// 1/96 inch; one line per Glyphs UnicodeString), PDF through PdfPig (page size; letters grouped
// into lines by baseline; grey text is watermark text), and the stand-in's own DOCX, XLSX, PPTX,
// RTF, SVG and plain-text outputs (their text elements).
//
// Writing: PDF through PdfPig (Helvetica, a Standard14 font: characters it cannot write and read
// back lose their accents or become '?'; lines top-down; watermarks in grey across the page centre);
// DOCX/DOCM/DOTX/DOTM (a paragraph per line, a section per page, watermarks as "Watermark"
// paragraphs); XLSX/XLSM/XLTX/XLTM/XLAM (a sheet per page, a row per line, a tab in a line splits
// it into cells, watermarks in the page header); PPTX (a slide per page with a "Page" text box,
// watermarks in "Watermark" text boxes); RTF (a section per page, watermarks in grey); plain text
// and CSV (pages separated by form feed, watermarks first); HTML; SVG (a nested svg per page);
// EPUB 3 (mimetype stored first, container.xml, the opf and one XHTML); page images as white pages
// of the page's size at the asked resolution, encoded by ImageSharp (no glyphs are rendered).
using System.Collections.Concurrent;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Tiff;
using SixLabors.ImageSharp.PixelFormats;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using PigDocument = UglyToad.PdfPig.PdfDocument;

namespace Aspose.StandIn
{
    internal enum ModelFormat
    {
        Pdf,
        Docx,
        Docm,
        Dotx,
        Dotm,
        Xlsx,
        Xlsm,
        Xltx,
        Xltm,
        Xlam,
        Pptx,
        Rtf,
        Text,
        Csv,
        Html,
        Svg,
        Epub
    }

    internal enum PageImageFormat
    {
        Png,
        Jpeg,
        Bmp,
        Gif,
        Tiff
    }

    /// <summary>One page: its size in points, its lines of text and its watermark texts.</summary>
    internal sealed class ModelPage
    {
        public const double LetterWidth = 612;
        public const double LetterHeight = 792;

        public ModelPage(double width = LetterWidth, double height = LetterHeight)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }

        public List<string> Lines { get; } = new List<string>();

        public List<string> Watermarks { get; } = new List<string>();

        /// <summary>Everything written on the page: its lines, then its watermarks.</summary>
        public IEnumerable<string> Text => Lines.Concat(Watermarks);

        public ModelPage Clone()
        {
            var copy = new ModelPage(Width, Height);
            copy.Lines.AddRange(Lines);
            copy.Watermarks.AddRange(Watermarks);
            return copy;
        }
    }

    /// <summary>
    /// A document: its pages, read fully into memory when loaded, so it can be saved over the file
    /// it came from.
    /// </summary>
    internal sealed class ModelDocument
    {
        public List<ModelPage> Pages { get; } = new List<ModelPage>();

        public string Text => string.Join(Environment.NewLine, Pages.SelectMany(page => page.Text));

        public static ModelDocument Load(string path) => Read(File.ReadAllBytes(path));

        /// <summary>Reads from the stream's current position to its end.</summary>
        public static ModelDocument Load(Stream stream)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return Read(copy.ToArray());
        }

        public static ModelDocument LoadXps(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            if (IsZip(data))
            {
                var package = new Package(data);
                if (XpsFormat.IsXps(package))
                {
                    return XpsFormat.Read(package);
                }
            }

            throw new InvalidDataException("Not an XPS or OXPS package: " + path);
        }

        public static ModelDocument Read(byte[] data)
        {
            if (IsZip(data))
            {
                var package = new Package(data);
                if (package.Has("word/document.xml"))
                {
                    return WordFormat.Read(package);
                }

                if (package.Has("xl/workbook.xml"))
                {
                    return SheetFormat.Read(package);
                }

                if (package.Has("ppt/presentation.xml"))
                {
                    return SlideFormat.Read(package);
                }

                // In this stub, a zip package without any of these three main parts throws
                // InvalidDataException, so an ODT document cannot be loaded this way, unlike
                // Aspose.Words, which loads ODT files.
                throw new InvalidDataException("The zip package is neither DOCX, XLSX nor PPTX.");
            }

            if (Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 1024)).Contains("%PDF"))
            {
                return PdfFormat.Read(data);
            }

            string text = Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
            string start = text.TrimStart();
            if (start.StartsWith(@"{\rtf", StringComparison.Ordinal))
            {
                return RtfFormat.Read(text);
            }

            if (start.StartsWith("<", StringComparison.Ordinal) && start.Substring(0, Math.Min(start.Length, 1024)).Contains("<svg"))
            {
                return SvgFormat.Read(text);
            }

            // Bytes that pass none of the tests above are decoded as UTF-8 text and split into
            // lines. A binary DOC or PPT file therefore loads as pages of garbled text and raises
            // no error, unlike Aspose.Words and Aspose.Slides, which read those formats.
            return TextFormat.Read(text);
        }

        /// <summary>A copy holding the given 1-based pages in the given order; null means all.</summary>
        public ModelDocument Select(int[] pageNumbers)
        {
            var copy = new ModelDocument();
            foreach (int number in (IEnumerable<int>)pageNumbers ?? Enumerable.Range(1, Pages.Count))
            {
                copy.Pages.Add(Pages[number - 1].Clone());
            }

            return copy;
        }

        public void Save(string path, ModelFormat format) => File.WriteAllBytes(path, ToBytes(format));

        public void Save(Stream stream, ModelFormat format) => stream.Write(ToBytes(format));

        public byte[] ToBytes(ModelFormat format)
        {
            switch (format)
            {
                case ModelFormat.Pdf:
                    return PdfFormat.Write(this);
                case ModelFormat.Docx:
                case ModelFormat.Docm:
                case ModelFormat.Dotx:
                case ModelFormat.Dotm:
                    return WordFormat.Write(this, format);
                case ModelFormat.Xlsx:
                case ModelFormat.Xlsm:
                case ModelFormat.Xltx:
                case ModelFormat.Xltm:
                case ModelFormat.Xlam:
                    return SheetFormat.Write(this, format);
                case ModelFormat.Pptx:
                    return SlideFormat.Write(this);
                case ModelFormat.Rtf:
                    return RtfFormat.Write(this);
                case ModelFormat.Text:
                    return TextFormat.Write(this, csv: false);
                case ModelFormat.Csv:
                    return TextFormat.Write(this, csv: true);
                case ModelFormat.Html:
                    return HtmlFormat.Html(this);
                case ModelFormat.Svg:
                    return SvgFormat.Write(this);
                case ModelFormat.Epub:
                    return HtmlFormat.Epub(this);
                default:
                    throw new NotSupportedException("Unknown format " + format + ".");
            }
        }

        private static bool IsZip(byte[] data) => data.Length >= 4 && data[0] == (byte)'P' && data[1] == (byte)'K';
    }

    /// <summary>Small helpers for the text-based formats.</summary>
    internal static class Markup
    {
        /// <summary>Escapes text for XML and HTML, dropping control characters XML cannot hold.</summary>
        public static string Esc(string text)
        {
            var escaped = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '<': escaped.Append("&lt;"); break;
                    case '>': escaped.Append("&gt;"); break;
                    case '&': escaped.Append("&amp;"); break;
                    case '"': escaped.Append("&quot;"); break;
                    case '\'': escaped.Append("&apos;"); break;
                    default:
                        if (c >= ' ' || c == '\t' || c == '\n' || c == '\r')
                        {
                            escaped.Append(c);
                        }

                        break;
                }
            }

            return escaped.ToString();
        }

        public static string Num(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>The leading number of a length such as "612", "612pt" or "8.5in".</summary>
        public static double Number(string text, double fallback)
        {
            Match match = Regex.Match(text ?? "", @"^\s*(-?[0-9]+(?:\.[0-9]+)?)");
            return match.Success ? double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : fallback;
        }

        /// <summary>An attribute by local name, whatever its namespace; null when absent.</summary>
        public static string Attr(XElement element, string localName) =>
            element?.Attributes().FirstOrDefault(a => a.Name.LocalName == localName)?.Value;

        /// <summary>The descendants with a local name, whatever their namespace (XPS or OXPS).</summary>
        public static IEnumerable<XElement> All(XContainer container, string localName) =>
            container.Descendants().Where(e => e.Name.LocalName == localName);

        public static int Twips(double points) => (int)Math.Round(points * 20);
    }

    /// <summary>
    /// Line positions shared by the PDF and SVG writers: lines top-down from a margin, shrunk to fit
    /// the page; watermarks centred, stacked around the middle of the page.
    /// </summary>
    internal sealed class TextLayout
    {
        private readonly ModelPage page;

        public TextLayout(ModelPage page)
        {
            this.page = page;
            Margin = Math.Min(36, Math.Min(page.Width, page.Height) / 10);
            double room = Math.Max(page.Height - 2 * Margin, 1);
            LineHeight = Math.Min(14, room / Math.Max(page.Lines.Count, 1));
            FontSize = LineHeight / 1.2;
        }

        public double Margin { get; }

        public double LineHeight { get; }

        public double FontSize { get; }

        /// <summary>The baseline of a line, measured from the top of the page.</summary>
        public double Baseline(int line) => Margin + FontSize + line * LineHeight;

        /// <summary>Where a watermark of the given length goes (Y measured from the top).</summary>
        public (double X, double Y, double Size) Watermark(int index, int length)
        {
            double size = Math.Clamp((page.Width - 2 * Margin) / (Math.Max(length, 1) * 0.55), 6, 36);
            double x = Math.Max(Margin, (page.Width - length * size * 0.55) / 2);
            double y = page.Height / 2 + (index - (page.Watermarks.Count - 1) / 2.0) * size * 1.5;
            return (x, y, size);
        }
    }

    /// <summary>A zip package read into memory, its part names unescaped; and the zip writer.</summary>
    internal sealed class Package
    {
        private const string RelationshipTypes = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";
        private readonly Dictionary<string, byte[]> parts = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public Package(byte[] data)
        {
            using var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                using Stream content = entry.Open();
                var copy = new MemoryStream();
                content.CopyTo(copy);
                parts[Uri.UnescapeDataString(entry.FullName)] = copy.ToArray();
            }
        }

        public IEnumerable<string> Names => parts.Keys;

        public bool Has(string name) => parts.ContainsKey(name);

        public XElement Xml(string name) => XDocument.Load(new MemoryStream(parts[name])).Root;

        /// <summary>The relationships of a part ("" for the package), targets resolved to part names.</summary>
        public List<(string Id, string Type, string Target)> Relationships(string part)
        {
            int slash = part.LastIndexOf('/');
            string name = part.Substring(0, slash + 1) + "_rels/" + part.Substring(slash + 1) + ".rels";
            if (!Has(name))
            {
                return new List<(string, string, string)>();
            }

            return Markup.All(Xml(name), "Relationship")
                .Select(r => (Markup.Attr(r, "Id") ?? "", Markup.Attr(r, "Type") ?? "", Resolve(part, Markup.Attr(r, "Target") ?? "")))
                .ToList();
        }

        /// <summary>Resolves a part reference (absolute, or relative to the source part's folder).</summary>
        public static string Resolve(string sourcePart, string target)
        {
            target = Uri.UnescapeDataString(target);
            string path = target.StartsWith("/", StringComparison.Ordinal)
                ? target
                : sourcePart.Substring(0, sourcePart.LastIndexOf('/') + 1) + target;
            var segments = new List<string>();
            foreach (string segment in path.Split('/'))
            {
                if (segment == "..")
                {
                    if (segments.Count > 0)
                    {
                        segments.RemoveAt(segments.Count - 1);
                    }
                }
                else if (segment.Length > 0 && segment != ".")
                {
                    segments.Add(segment);
                }
            }

            return string.Join("/", segments);
        }

        /// <summary>A zip of text parts in the given order; a part named "mimetype" is stored.</summary>
        public static byte[] Write(IEnumerable<(string Name, string Content)> parts)
        {
            using var output = new MemoryStream();
            using (var zip = new ZipArchive(output, ZipArchiveMode.Create, leaveOpen: true))
            {
                foreach ((string name, string content) in parts)
                {
                    ZipArchiveEntry entry = zip.CreateEntry(name, name == "mimetype" ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
                    using var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false));
                    writer.Write(content);
                }
            }

            return output.ToArray();
        }

        public static string ContentTypes(IEnumerable<(string Part, string Type)> overrides) =>
            "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
            "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
            "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
            "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
            string.Concat(overrides.Select(o => $"<Override PartName=\"{o.Part}\" ContentType=\"{o.Type}\"/>")) +
            "</Types>";

        /// <summary>Relationships numbered rId1, rId2... in order; types are short officeDocument names.</summary>
        public static string RelationshipsXml(IEnumerable<(string Type, string Target)> relationships) =>
            "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
            "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
            string.Concat(relationships.Select((r, i) => $"<Relationship Id=\"rId{i + 1}\" Type=\"{RelationshipTypes}{r.Type}\" Target=\"{r.Target}\"/>")) +
            "</Relationships>";
    }

    internal static class XpsFormat
    {
        public static bool IsXps(Package package) => FindSequence(package) != null;

        public static ModelDocument Read(Package package)
        {
            string sequence = FindSequence(package) ?? throw new InvalidDataException("The package has no FixedDocumentSequence.");
            var document = new ModelDocument();
            foreach (string fixedDocument in Sources(package, sequence, "DocumentReference"))
            {
                foreach (string fixedPage in Sources(package, fixedDocument, "PageContent"))
                {
                    XElement root = package.Xml(fixedPage);
                    var page = new ModelPage(Points(root, "Width"), Points(root, "Height"));
                    foreach (XElement glyphs in Markup.All(root, "Glyphs"))
                    {
                        string text = Markup.Attr(glyphs, "UnicodeString");
                        if (text != null && text.StartsWith("{}", StringComparison.Ordinal))
                        {
                            text = text.Substring(2);
                        }

                        if (!string.IsNullOrEmpty(text))
                        {
                            page.Lines.Add(text);
                        }
                    }

                    document.Pages.Add(page);
                }
            }

            return document;
        }

        /// <summary>The package's fixed representation, or else its first .fdseq part.</summary>
        private static string FindSequence(Package package) =>
            package.Relationships("")
                .Where(r => r.Type.EndsWith("/fixedrepresentation", StringComparison.OrdinalIgnoreCase) && package.Has(r.Target))
                .Select(r => r.Target)
                .FirstOrDefault()
            ?? package.Names.FirstOrDefault(n => n.EndsWith(".fdseq", StringComparison.OrdinalIgnoreCase));

        private static List<string> Sources(Package package, string part, string element) =>
            Markup.All(package.Xml(part), element).Select(e => Package.Resolve(part, Markup.Attr(e, "Source") ?? "")).ToList();

        private static double Points(XElement fixedPage, string name)
        {
            string value = Markup.Attr(fixedPage, name) ?? throw new InvalidDataException("A FixedPage has no " + name + ".");
            return double.Parse(value, CultureInfo.InvariantCulture) * 72 / 96;
        }
    }

    internal static class PdfFormat
    {
        private static readonly ConcurrentDictionary<char, bool> Encodable = new ConcurrentDictionary<char, bool>();

        public static ModelDocument Read(byte[] data)
        {
            var document = new ModelDocument();
            using PigDocument pdf = PigDocument.Open(data);
            foreach (var source in pdf.GetPages())
            {
                var page = new ModelPage(source.Width, source.Height);
                var lines = new List<(double Baseline, bool Grey, List<Letter> Letters)>();
                foreach (Letter letter in source.Letters.OrderByDescending(l => l.StartBaseLine.Y))
                {
                    bool grey = IsGrey(letter);
                    double tolerance = Math.Max(letter.PointSize, 1) * 0.3;
                    int index = lines.FindIndex(l => l.Grey == grey && Math.Abs(l.Baseline - letter.StartBaseLine.Y) <= tolerance);
                    if (index < 0)
                    {
                        lines.Add((letter.StartBaseLine.Y, grey, new List<Letter> { letter }));
                    }
                    else
                    {
                        lines[index].Letters.Add(letter);
                    }
                }

                foreach ((double _, bool grey, List<Letter> letters) in lines)
                {
                    string text = Join(letters);
                    if (text.Trim().Length > 0)
                    {
                        (grey ? page.Watermarks : page.Lines).Add(text);
                    }
                }

                document.Pages.Add(page);
            }

            return document;
        }

        public static int CountPages(byte[] data)
        {
            using PigDocument pdf = PigDocument.Open(data);
            return pdf.NumberOfPages;
        }

        public static byte[] Merge(string[] files) => PdfMerger.Merge(files);

        public static byte[] Write(ModelDocument document)
        {
            using var builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (ModelPage page in document.Pages)
            {
                PdfPageBuilder output = builder.AddPage(page.Width, page.Height);
                var layout = new TextLayout(page);
                for (int i = 0; i < page.Lines.Count; i++)
                {
                    string text = Encode(page.Lines[i]);
                    if (text.Trim().Length > 0)
                    {
                        output.AddText(text, layout.FontSize, new PdfPoint(layout.Margin, page.Height - layout.Baseline(i)), font);
                    }
                }

                output.SetTextAndFillColor(128, 128, 128);
                for (int i = 0; i < page.Watermarks.Count; i++)
                {
                    string text = Encode(page.Watermarks[i]);
                    (double x, double y, double size) = layout.Watermark(i, text.Length);
                    if (text.Trim().Length > 0)
                    {
                        output.AddText(text, size, new PdfPoint(x, page.Height - y), font);
                    }
                }

                output.ResetColor();
            }

            return builder.Build();
        }

        /// <summary>Text the Helvetica font can write: accents dropped where needed, else '?'.</summary>
        private static string Encode(string text)
        {
            var encoded = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '\t')
                {
                    encoded.Append(' ');
                }
                else if (CanEncode(c))
                {
                    encoded.Append(c);
                }
                else if (c >= ' ')
                {
                    string plain = new string(c.ToString().Normalize(NormalizationForm.FormD).Where(CanEncode).ToArray());
                    encoded.Append(plain.Length > 0 ? plain : "?");
                }
            }

            return encoded.ToString();
        }

        private static bool CanEncode(char c) =>
            c >= ' ' && (c < 0x7F || (!char.IsSurrogate(c) && Encodable.GetOrAdd(c, Probe)));

        /// <summary>
        /// Whether PdfPig writes the character in Helvetica and reads the same character back (it
        /// refuses some and mis-encodes others, such as 'é').
        /// </summary>
        private static bool Probe(char c)
        {
            using var builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            try
            {
                builder.AddPage(10, 10).AddText(c.ToString(), 1, new PdfPoint(0, 0), font);
            }
            catch (InvalidOperationException)
            {
                return false;
            }

            using PigDocument pdf = PigDocument.Open(builder.Build());
            return string.Concat(pdf.GetPage(1).Letters.Select(l => l.Value)) == c.ToString();
        }

        /// <summary>The watermark grey the writer uses (128, 128, 128).</summary>
        private static bool IsGrey(Letter letter)
        {
            if (letter.Color == null)
            {
                return false;
            }

            (double r, double g, double b) = letter.Color.ToRGBValues();
            const double grey = 128 / 255.0;
            return Math.Abs(r - grey) < 0.01 && Math.Abs(g - grey) < 0.01 && Math.Abs(b - grey) < 0.01;
        }

        /// <summary>A line's letters left to right.</summary>
        private static string Join(List<Letter> letters) =>
            string.Concat(letters.OrderBy(l => l.StartBaseLine.X).Select(l => l.Value));
    }

    internal static class WordFormat
    {
        private const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        public static byte[] Write(ModelDocument document, ModelFormat format)
        {
            string contentType = format switch
            {
                ModelFormat.Docm => "application/vnd.ms-word.document.macroEnabled.main+xml",
                ModelFormat.Dotx => "application/vnd.openxmlformats-officedocument.wordprocessingml.template.main+xml",
                ModelFormat.Dotm => "application/vnd.ms-word.template.macroEnabledTemplate.main+xml",
                _ => "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"
            };
            var body = new StringBuilder();
            for (int i = 0; i < document.Pages.Count; i++)
            {
                ModelPage page = document.Pages[i];
                foreach (string text in page.Watermarks)
                {
                    body.Append("<w:p><w:pPr><w:pStyle w:val=\"Watermark\"/></w:pPr>").Append(Run(text, grey: true)).Append("</w:p>");
                }

                foreach (string text in page.Lines)
                {
                    body.Append("<w:p>").Append(Run(text, grey: false)).Append("</w:p>");
                }

                string section = $"<w:sectPr><w:pgSz w:w=\"{Markup.Twips(page.Width)}\" w:h=\"{Markup.Twips(page.Height)}\"/></w:sectPr>";
                body.Append(i < document.Pages.Count - 1 ? "<w:p><w:pPr>" + section + "</w:pPr></w:p>" : section);
            }

            return Package.Write(new[]
            {
                ("[Content_Types].xml", Package.ContentTypes(new[] { ("/word/document.xml", contentType) })),
                ("_rels/.rels", Package.RelationshipsXml(new[] { ("officeDocument", "word/document.xml") })),
                ("word/document.xml", $"<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><w:document xmlns:w=\"{W}\"><w:body>{body}</w:body></w:document>")
            });
        }

        /// <summary>Paragraphs are lines; a section ends a page and gives its size.</summary>
        public static ModelDocument Read(Package package)
        {
            var document = new ModelDocument();
            XElement body = package.Xml("word/document.xml").Elements().First(e => e.Name.LocalName == "body");
            var page = new ModelPage();
            foreach (XElement block in body.Elements())
            {
                XElement section = block.Name.LocalName == "sectPr"
                    ? block
                    : block.Elements().Where(e => e.Name.LocalName == "pPr").Elements().FirstOrDefault(e => e.Name.LocalName == "sectPr");
                if (section == null)
                {
                    // Each body element that carries no section becomes one line made of all its
                    // text elements joined. A table becomes a single line with its cells' text run
                    // together, and a paragraph holding only a picture becomes an empty line.
                    // Aspose.Words keeps tables, cells and images in its document model.
                    page.Lines.Add(string.Concat(Markup.All(block, "t").Select(t => t.Value)));
                    continue;
                }

                XElement size = Markup.All(section, "pgSz").FirstOrDefault();
                page.Width = Markup.Number(Markup.Attr(size, "w"), page.Width * 20) / 20;
                page.Height = Markup.Number(Markup.Attr(size, "h"), page.Height * 20) / 20;
                document.Pages.Add(page);
                page = new ModelPage();
            }

            return document;
        }

        private static string Run(string text, bool grey) =>
            "<w:r>" + (grey ? "<w:rPr><w:color w:val=\"808080\"/></w:rPr>" : "") + $"<w:t xml:space=\"preserve\">{Markup.Esc(text)}</w:t></w:r>";
    }

    internal static class SheetFormat
    {
        private const string S = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private const string R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        public static byte[] Write(ModelDocument document, ModelFormat format)
        {
            string contentType = format switch
            {
                ModelFormat.Xlsm => "application/vnd.ms-excel.sheet.macroEnabled.main+xml",
                ModelFormat.Xltx => "application/vnd.openxmlformats-officedocument.spreadsheetml.template.main+xml",
                ModelFormat.Xltm => "application/vnd.ms-excel.template.macroEnabled.main+xml",
                ModelFormat.Xlam => "application/vnd.ms-excel.addin.macroEnabled.main+xml",
                _ => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml"
            };

            // A workbook needs at least one sheet.
            List<ModelPage> pages = document.Pages.Count > 0 ? document.Pages : new List<ModelPage> { new ModelPage() };
            var parts = new List<(string, string)>
            {
                ("[Content_Types].xml", Package.ContentTypes(new[] { ("/xl/workbook.xml", contentType) }.Concat(pages.Select((_, i) =>
                    ($"/xl/worksheets/sheet{i + 1}.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml"))))),
                ("_rels/.rels", Package.RelationshipsXml(new[] { ("officeDocument", "xl/workbook.xml") })),
                ("xl/workbook.xml", $"<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><workbook xmlns=\"{S}\" xmlns:r=\"{R}\"><sheets>" +
                    string.Concat(pages.Select((_, i) => $"<sheet name=\"Page {i + 1}\" sheetId=\"{i + 1}\" r:id=\"rId{i + 1}\"/>")) + "</sheets></workbook>"),
                ("xl/_rels/workbook.xml.rels", Package.RelationshipsXml(pages.Select((_, i) => ("worksheet", $"worksheets/sheet{i + 1}.xml"))))
            };
            for (int i = 0; i < pages.Count; i++)
            {
                parts.Add(($"xl/worksheets/sheet{i + 1}.xml", Sheet(pages[i])));
            }

            return Package.Write(parts);
        }

        /// <summary>A sheet per page, a line per row (cells joined by tabs).</summary>
        public static ModelDocument Read(Package package)
        {
            const string book = "xl/workbook.xml";
            var relationships = package.Relationships(book);
            var document = new ModelDocument();
            foreach (XElement sheet in Markup.All(package.Xml(book), "sheet"))
            {
                string id = sheet.Attribute(XName.Get("id", R))?.Value;
                XElement root = package.Xml(relationships.First(r => r.Id == id).Target);
                var page = new ModelPage();
                XElement setup = Markup.All(root, "pageSetup").FirstOrDefault();
                page.Width = Markup.Number(Markup.Attr(setup, "paperWidth"), page.Width);
                page.Height = Markup.Number(Markup.Attr(setup, "paperHeight"), page.Height);
                foreach (XElement row in Markup.All(root, "row"))
                {
                    // A cell's text here is only its t elements, which an inline string holds. A
                    // cell that holds a shared-string index or a number keeps its value in v, so
                    // it reads as an empty cell between the tabs. Aspose.Cells resolves shared
                    // strings and reads numbers, dates and formulas.
                    page.Lines.Add(string.Join("\t", row.Elements().Select(c => string.Concat(Markup.All(c, "t").Select(t => t.Value)))));
                }

                document.Pages.Add(page);
            }

            return document;
        }

        private static string Sheet(ModelPage page)
        {
            var rows = new StringBuilder();
            for (int r = 0; r < page.Lines.Count; r++)
            {
                rows.Append($"<row r=\"{r + 1}\">");
                string[] cells = page.Lines[r].Split('\t');
                for (int c = 0; c < cells.Length; c++)
                {
                    rows.Append($"<c r=\"{Column(c)}{r + 1}\" t=\"inlineStr\"><is><t xml:space=\"preserve\">{Markup.Esc(cells[c])}</t></is></c>");
                }

                rows.Append("</row>");
            }

            string header = page.Watermarks.Count == 0
                ? ""
                : "<headerFooter><oddHeader>" + Markup.Esc("&C" + string.Join("\n", page.Watermarks).Replace("&", "&&")) + "</oddHeader></headerFooter>";
            return $"<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><worksheet xmlns=\"{S}\"><sheetData>{rows}</sheetData>" +
                $"<pageSetup paperWidth=\"{Markup.Num(page.Width)}pt\" paperHeight=\"{Markup.Num(page.Height)}pt\"/>{header}</worksheet>";
        }

        private static string Column(int index) => index < 26 ? ((char)('A' + index)).ToString() : Column(index / 26 - 1) + (char)('A' + index % 26);
    }

    internal static class SlideFormat
    {
        private const string A = "http://schemas.openxmlformats.org/drawingml/2006/main";
        private const string P = "http://schemas.openxmlformats.org/presentationml/2006/main";
        private const string R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private const string Namespaces = "xmlns:a=\"" + A + "\" xmlns:p=\"" + P + "\" xmlns:r=\"" + R + "\"";
        private const string Declaration = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>";
        private const double EmuPerPoint = 12700;

        public static byte[] Write(ModelDocument document)
        {
            int count = document.Pages.Count;
            ModelPage first = count > 0 ? document.Pages[0] : new ModelPage();
            string layoutLink = Package.RelationshipsXml(new[] { ("slideLayout", "../slideLayouts/slideLayout1.xml") });
            var parts = new List<(string, string)>
            {
                ("[Content_Types].xml", Package.ContentTypes(new[]
                {
                    ("/ppt/presentation.xml", "application/vnd.openxmlformats-officedocument.presentationml.presentation.main+xml"),
                    ("/ppt/slideMasters/slideMaster1.xml", "application/vnd.openxmlformats-officedocument.presentationml.slideMaster+xml"),
                    ("/ppt/slideLayouts/slideLayout1.xml", "application/vnd.openxmlformats-officedocument.presentationml.slideLayout+xml"),
                    ("/ppt/theme/theme1.xml", "application/vnd.openxmlformats-officedocument.theme+xml")
                }.Concat(Enumerable.Range(1, count).Select(i => ($"/ppt/slides/slide{i}.xml", "application/vnd.openxmlformats-officedocument.presentationml.slide+xml"))))),
                ("_rels/.rels", Package.RelationshipsXml(new[] { ("officeDocument", "ppt/presentation.xml") })),
                ("ppt/presentation.xml", $"{Declaration}<p:presentation {Namespaces}>" +
                    $"<p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rId{count + 1}\"/></p:sldMasterIdLst>" +
                    "<p:sldIdLst>" + string.Concat(Enumerable.Range(1, count).Select(i => $"<p:sldId id=\"{255 + i}\" r:id=\"rId{i}\"/>")) + "</p:sldIdLst>" +
                    $"<p:sldSz cx=\"{SlideSize(first.Width)}\" cy=\"{SlideSize(first.Height)}\"/><p:notesSz cx=\"{SlideSize(first.Height)}\" cy=\"{SlideSize(first.Width)}\"/></p:presentation>"),
                ("ppt/_rels/presentation.xml.rels", Package.RelationshipsXml(Enumerable.Range(1, count).Select(i => ("slide", $"slides/slide{i}.xml"))
                    .Concat(new[] { ("slideMaster", "slideMasters/slideMaster1.xml"), ("theme", "theme/theme1.xml") }))),
                ("ppt/slideMasters/slideMaster1.xml", $"{Declaration}<p:sldMaster {Namespaces}>{Tree("")}" +
                    "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>" +
                    "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rId1\"/></p:sldLayoutIdLst></p:sldMaster>"),
                ("ppt/slideMasters/_rels/slideMaster1.xml.rels", Package.RelationshipsXml(new[] { ("slideLayout", "../slideLayouts/slideLayout1.xml"), ("theme", "../theme/theme1.xml") })),
                ("ppt/slideLayouts/slideLayout1.xml", $"{Declaration}<p:sldLayout {Namespaces}>{Tree("")}<p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>"),
                ("ppt/slideLayouts/_rels/slideLayout1.xml.rels", Package.RelationshipsXml(new[] { ("slideMaster", "../slideMasters/slideMaster1.xml") })),
                ("ppt/theme/theme1.xml", Theme())
            };
            for (int i = 0; i < count; i++)
            {
                parts.Add(($"ppt/slides/slide{i + 1}.xml", Slide(document.Pages[i])));
                parts.Add(($"ppt/slides/_rels/slide{i + 1}.xml.rels", layoutLink));
            }

            return Package.Write(parts);
        }

        /// <summary>A slide per page: its boxes' paragraphs are lines; the "Page" box's size is the page's.</summary>
        public static ModelDocument Read(Package package)
        {
            const string main = "ppt/presentation.xml";
            XElement presentation = package.Xml(main);
            var relationships = package.Relationships(main);
            XElement size = Markup.All(presentation, "sldSz").FirstOrDefault();
            double width = Markup.Number(Markup.Attr(size, "cx"), ModelPage.LetterWidth * EmuPerPoint) / EmuPerPoint;
            double height = Markup.Number(Markup.Attr(size, "cy"), ModelPage.LetterHeight * EmuPerPoint) / EmuPerPoint;
            var document = new ModelDocument();
            foreach (XElement slideId in Markup.All(presentation, "sldId"))
            {
                string id = slideId.Attribute(XName.Get("id", R))?.Value;
                XElement slide = package.Xml(relationships.First(r => r.Id == id).Target);
                var page = new ModelPage(width, height);
                foreach (XElement shape in Markup.All(slide, "sp"))
                {
                    string name = Markup.Attr(Markup.All(shape, "cNvPr").FirstOrDefault(), "name") ?? "";
                    List<string> paragraphs = Markup.All(shape, "p").Select(p => string.Concat(Markup.All(p, "t").Select(t => t.Value))).ToList();
                    if (paragraphs.Count == 1 && paragraphs[0].Length == 0)
                    {
                        paragraphs.Clear();
                    }

                    page.Lines.AddRange(paragraphs);
                    // Only a shape named "Page" changes the size, and only for this slide, so
                    // slides read from one file can end up with different sizes. In a PPTX, as in
                    // Aspose.Slides, every slide shares the single presentation size.
                    XElement extent = name == "Page" ? Markup.All(shape, "ext").FirstOrDefault() : null;
                    if (extent != null)
                    {
                        page.Width = Markup.Number(Markup.Attr(extent, "cx"), page.Width * EmuPerPoint) / EmuPerPoint;
                        page.Height = Markup.Number(Markup.Attr(extent, "cy"), page.Height * EmuPerPoint) / EmuPerPoint;
                    }
                }

                document.Pages.Add(page);
            }

            return document;
        }

        private static string Slide(ModelPage page)
        {
            long width = Emu(page.Width);
            long height = Emu(page.Height);
            int size = Math.Max(100, (int)(new TextLayout(page).FontSize * 100));
            string shapes = Shape(2, "Page", 0, 0, width, height, page.Lines, size, null) + string.Concat(page.Watermarks.Select((text, i) =>
                Shape(3 + i, "Watermark " + (i + 1), width / 10, height * 2 / 5, width * 4 / 5, height / 5, new[] { text }, 3600, "808080")));
            return $"{Declaration}<p:sld {Namespaces}>{Tree(shapes)}<p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>";
        }

        private static string Shape(int id, string name, long x, long y, long width, long height, IEnumerable<string> paragraphs, int size, string colour)
        {
            string fill = colour == null ? "" : $"<a:solidFill><a:srgbClr val=\"{colour}\"/></a:solidFill>";
            string text = string.Concat(paragraphs.Select(p => p.Length == 0
                ? "<a:p/>"
                : $"<a:p><a:r><a:rPr lang=\"en-US\" sz=\"{size}\">{fill}</a:rPr><a:t>{Markup.Esc(p)}</a:t></a:r></a:p>"));
            return $"<p:sp><p:nvSpPr><p:cNvPr id=\"{id}\" name=\"{name}\"/><p:cNvSpPr txBox=\"1\"/><p:nvPr/></p:nvSpPr>" +
                $"<p:spPr><a:xfrm><a:off x=\"{x}\" y=\"{y}\"/><a:ext cx=\"{width}\" cy=\"{height}\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr>" +
                $"<p:txBody><a:bodyPr/><a:lstStyle/>{(text.Length == 0 ? "<a:p/>" : text)}</p:txBody></p:sp>";
        }

        private static string Tree(string shapes) =>
            "<p:cSld><p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>" + shapes + "</p:spTree></p:cSld>";

        /// <summary>The plainest theme PowerPoint accepts: black and white, Arial, solid fills.</summary>
        private static string Theme()
        {
            string colours = string.Concat(new[] { "dk1", "lt1", "dk2", "lt2", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "hlink", "folHlink" }
                .Select(c => $"<a:{c}><a:srgbClr val=\"{(c.StartsWith("lt", StringComparison.Ordinal) ? "FFFFFF" : c.StartsWith("dk", StringComparison.Ordinal) ? "000000" : "808080")}\"/></a:{c}>"));
            string font = "<a:latin typeface=\"Arial\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/>";
            string fill = "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>";
            string Three(string item) => string.Concat(Enumerable.Repeat(item, 3));
            return $"{Declaration}<a:theme xmlns:a=\"{A}\" name=\"Plain\"><a:themeElements><a:clrScheme name=\"Plain\">{colours}</a:clrScheme>" +
                $"<a:fontScheme name=\"Plain\"><a:majorFont>{font}</a:majorFont><a:minorFont>{font}</a:minorFont></a:fontScheme>" +
                $"<a:fmtScheme name=\"Plain\"><a:fillStyleLst>{Three(fill)}</a:fillStyleLst><a:lnStyleLst>{Three("<a:ln>" + fill + "</a:ln>")}</a:lnStyleLst>" +
                $"<a:effectStyleLst>{Three("<a:effectStyle><a:effectLst/></a:effectStyle>")}</a:effectStyleLst><a:bgFillStyleLst>{Three(fill)}</a:bgFillStyleLst></a:fmtScheme>" +
                "</a:themeElements></a:theme>";
        }

        private static long Emu(double points) => (long)Math.Round(points * EmuPerPoint);

        /// <summary>Slide sizes must lie between 1 and 56 inches.</summary>
        private static long SlideSize(double points) => Math.Clamp(Emu(points), 914400, 51206400);
    }

    internal static class RtfFormat
    {
        public static byte[] Write(ModelDocument document)
        {
            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Helvetica;}}{\colortbl;\red0\green0\blue0;\red128\green128\blue128;}");
            for (int i = 0; i < document.Pages.Count; i++)
            {
                ModelPage page = document.Pages[i];
                if (i > 0)
                {
                    rtf.Append(@"\sect");
                }

                rtf.Append($@"\sectd\pgwsxn{Markup.Twips(page.Width)}\pghsxn{Markup.Twips(page.Height)}\pard\plain ");
                foreach (string text in page.Watermarks)
                {
                    rtf.Append(@"{\cf2 ").Append(Escape(text)).Append(@"}\par ");
                }

                foreach (string text in page.Lines)
                {
                    rtf.Append(Escape(text)).Append(@"\par ");
                }
            }

            rtf.Append('}');
            return Encoding.ASCII.GetBytes(rtf.ToString());
        }

        /// <summary>
        /// Reads what the writer writes: text, paragraphs (\par), pages (\sect) and page sizes;
        /// skips the font and colour tables.
        /// </summary>
        public static ModelDocument Read(string rtf)
        {
            var document = new ModelDocument();
            var page = new ModelPage();
            var line = new StringBuilder();
            var groups = new Stack<bool>();
            bool skip = false;
            int fallback = 0;

            void Append(char c)
            {
                if (skip)
                {
                    return;
                }

                if (fallback > 0)
                {
                    fallback--;
                    return;
                }

                line.Append(c);
            }

            void Control(string word, int? number)
            {
                switch (word)
                {
                    case "par":
                        page.Lines.Add(line.ToString());
                        line.Clear();
                        break;
                    case "sect":
                        document.Pages.Add(page);
                        page = new ModelPage();
                        break;
                    case "tab":
                        Append('\t');
                        break;
                    case "u":
                        Append((char)((number ?? '?') & 0xFFFF));
                        fallback = 1;
                        break;
                    case "pgwsxn":
                        page.Width = (number ?? 12240) / 20.0;
                        break;
                    case "pghsxn":
                        page.Height = (number ?? 15840) / 20.0;
                        break;
                    case "fonttbl":
                    case "colortbl":
                        skip = true;
                        break;
                }
            }

            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                if (c == '{')
                {
                    groups.Push(skip);
                }
                else if (c == '}')
                {
                    if (groups.Count > 0)
                    {
                        skip = groups.Pop();
                    }
                }
                else if (c == '\\' && i + 1 < rtf.Length)
                {
                    char next = rtf[++i];
                    // A backslash before a non-letter appends that character as text. The \'hh hex
                    // escapes that other RTF writers use for non-ASCII characters therefore come
                    // out as an apostrophe followed by two hex digits, while Aspose.Words decodes
                    // them into characters.
                    if (char.IsLetter(next))
                    {
                        int start = i;
                        while (i < rtf.Length && char.IsLetter(rtf[i]))
                        {
                            i++;
                        }

                        string word = rtf.Substring(start, i - start);
                        int numberStart = i;
                        if (i < rtf.Length && rtf[i] == '-')
                        {
                            i++;
                        }

                        while (i < rtf.Length && char.IsDigit(rtf[i]))
                        {
                            i++;
                        }

                        int? number = int.TryParse(rtf.AsSpan(numberStart, i - numberStart), out int parsed) ? parsed : null;

                        // A space after a control word belongs to it; anything else is read next.
                        if (i >= rtf.Length || rtf[i] != ' ')
                        {
                            i--;
                        }

                        Control(word, number);
                    }
                    else
                    {
                        // \\, \{ and \}
                        Append(next);
                    }
                }
                else
                {
                    Append(c);
                }
            }

            document.Pages.Add(page);
            return document;
        }

        private static string Escape(string text)
        {
            var escaped = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '\\' || c == '{' || c == '}')
                {
                    escaped.Append('\\').Append(c);
                }
                else if (c == '\t')
                {
                    escaped.Append(@"\tab ");
                }
                else if (c > 126)
                {
                    escaped.Append(@"\u").Append((short)c).Append('?');
                }
                else if (c >= ' ')
                {
                    escaped.Append(c);
                }
            }

            return escaped.ToString();
        }
    }

    internal static class TextFormat
    {
        /// <summary>Lines end with CR LF; a form feed starts each page after the first; watermarks come first.</summary>
        public static byte[] Write(ModelDocument document, bool csv) =>
            Encoding.UTF8.GetBytes(string.Join("\f", document.Pages.Select(page =>
                string.Concat(page.Watermarks.Concat(page.Lines).Select(line => (csv ? Csv(line) : line) + "\r\n")))));

        public static ModelDocument Read(string text)
        {
            var document = new ModelDocument();
            foreach (string pageText in text.Split('\f'))
            {
                var page = new ModelPage();
                string body = pageText.EndsWith("\r\n", StringComparison.Ordinal) ? pageText[..^2]
                    : pageText.EndsWith("\n", StringComparison.Ordinal) ? pageText[..^1]
                    : pageText;
                if (body.Length > 0)
                {
                    page.Lines.AddRange(body.Replace("\r\n", "\n").Split('\n'));
                }

                document.Pages.Add(page);
            }

            return document;
        }

        /// <summary>A line as a CSV row: its tab-separated cells, quoted where needed.</summary>
        private static string Csv(string line) =>
            string.Join(",", line.Split('\t').Select(cell =>
                cell.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + cell.Replace("\"", "\"\"") + "\"" : cell));
    }

    internal static class HtmlFormat
    {
        private const string Style =
            "body{font-family:Helvetica,Arial,sans-serif}" +
            ".page{box-sizing:border-box;padding:36pt;margin:0 auto 12pt;border:1px solid #ccc;white-space:pre-wrap}" +
            ".page p{margin:0;min-height:1.2em}.watermark{color:#808080}";

        public static byte[] Html(ModelDocument document) =>
            Encoding.UTF8.GetBytes("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<title>Document</title>\n" +
                $"<style>{Style}</style>\n</head>\n<body>\n{Pages(document, "div", sized: true)}</body>\n</html>\n");

        public static byte[] Epub(ModelDocument document)
        {
            string id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(document.Text))).ToString();
            string modified = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            string contents = string.Concat(document.Pages.Select((_, i) => $"<li><a href=\"#page{i + 1}\">Page {i + 1}</a></li>"));
            return Package.Write(new[]
            {
                ("mimetype", "application/epub+zip"),
                ("META-INF/container.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                    "<container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\"><rootfiles>" +
                    "<rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>"),
                ("OEBPS/content.opf", "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                    "<package xmlns=\"http://www.idpf.org/2007/opf\" version=\"3.0\" unique-identifier=\"id\">" +
                    $"<metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:identifier id=\"id\">urn:uuid:{id}</dc:identifier>" +
                    $"<dc:title>Document</dc:title><dc:language>en</dc:language><meta property=\"dcterms:modified\">{modified}</meta></metadata>" +
                    "<manifest><item id=\"content\" href=\"content.xhtml\" media-type=\"application/xhtml+xml\" properties=\"nav\"/></manifest>" +
                    "<spine><itemref idref=\"content\"/></spine></package>"),
                ("OEBPS/content.xhtml", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<!DOCTYPE html>\n" +
                    "<html xmlns=\"http://www.w3.org/1999/xhtml\" xmlns:epub=\"http://www.idpf.org/2007/ops\">\n" +
                    $"<head>\n<title>Document</title>\n<style>{Style}</style>\n</head>\n<body>\n" +
                    $"<nav epub:type=\"toc\"><ol>{contents}</ol></nav>\n{Pages(document, "section", sized: false)}</body>\n</html>\n")
            });
        }

        private static string Pages(ModelDocument document, string tag, bool sized) =>
            string.Concat(document.Pages.Select((page, i) =>
                $"<{tag} class=\"page\" id=\"page{i + 1}\"" +
                (sized ? $" style=\"width:{Markup.Num(page.Width)}pt;min-height:{Markup.Num(page.Height)}pt\"" : "") + ">\n" +
                string.Concat(page.Watermarks.Select(text => $"<p class=\"watermark\">{Markup.Esc(text)}</p>\n")) +
                string.Concat(page.Lines.Select(text => $"<p>{Markup.Esc(text)}</p>\n")) +
                $"</{tag}>\n"));
    }

    internal static class SvgFormat
    {
        /// <summary>The pages stacked top to bottom, each a nested svg of class "page" in points.</summary>
        public static byte[] Write(ModelDocument document)
        {
            double width = document.Pages.Count == 0 ? ModelPage.LetterWidth : document.Pages.Max(p => p.Width);
            double height = document.Pages.Sum(p => p.Height);
            var svg = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{Markup.Num(width)}pt\" height=\"{Markup.Num(height)}pt\" viewBox=\"0 0 {Markup.Num(width)} {Markup.Num(height)}\">\n");
            double top = 0;
            foreach (ModelPage page in document.Pages)
            {
                var layout = new TextLayout(page);
                svg.Append($"<svg class=\"page\" x=\"0\" y=\"{Markup.Num(top)}\" width=\"{Markup.Num(page.Width)}\" height=\"{Markup.Num(page.Height)}\">\n")
                    .Append("<rect width=\"100%\" height=\"100%\" fill=\"white\" stroke=\"#cccccc\"/>\n");
                for (int i = 0; i < page.Lines.Count; i++)
                {
                    svg.Append(Text(null, layout.Margin, layout.Baseline(i), layout.FontSize, page.Lines[i]));
                }

                for (int i = 0; i < page.Watermarks.Count; i++)
                {
                    (double x, double y, double size) = layout.Watermark(i, page.Watermarks[i].Length);
                    svg.Append(Text("watermark", x, y, size, page.Watermarks[i]));
                }

                svg.Append("</svg>\n");
                top += page.Height;
            }

            return Encoding.UTF8.GetBytes(svg.Append("</svg>\n").ToString());
        }

        public static ModelDocument Read(string text)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
            XElement root = XDocument.Load(XmlReader.Create(new StringReader(text), settings)).Root;
            List<XElement> pages = Markup.All(root, "svg").Where(e => Markup.Attr(e, "class") == "page").ToList();
            if (pages.Count == 0)
            {
                pages.Add(root);
            }

            var document = new ModelDocument();
            foreach (XElement element in pages)
            {
                string[] box = (Markup.Attr(element, "viewBox") ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                var page = new ModelPage(
                    Markup.Number(Markup.Attr(element, "width"), box.Length == 4 ? Markup.Number(box[2], ModelPage.LetterWidth) : ModelPage.LetterWidth),
                    Markup.Number(Markup.Attr(element, "height"), box.Length == 4 ? Markup.Number(box[3], ModelPage.LetterHeight) : ModelPage.LetterHeight));
                page.Lines.AddRange(Markup.All(element, "text").Select(line => line.Value));

                document.Pages.Add(page);
            }

            return document;
        }

        private static string Text(string cssClass, double x, double y, double size, string text) =>
            "<text" + (cssClass == null ? "" : $" class=\"{cssClass}\" fill=\"#808080\"") +
            $" x=\"{Markup.Num(x)}\" y=\"{Markup.Num(y)}\" font-family=\"Helvetica, Arial, sans-serif\" font-size=\"{Markup.Num(size)}\" xml:space=\"preserve\">{Markup.Esc(text)}</text>\n";
    }

    internal static class PageImage
    {
        /// <summary>A white page of the page's size at the given resolution (pixels = points / 72 * dpi).</summary>
        public static void Write(ModelPage page, Stream output, double dpi, PageImageFormat format)
        {
            using var image = new Image<Rgba32>(Pixels(page.Width, dpi), Pixels(page.Height, dpi), new Rgba32(255, 255, 255));
            image.Save(output, Encoder(format));
        }

        public static byte[] Encode(ModelPage page, double dpi, PageImageFormat format)
        {
            using var output = new MemoryStream();
            Write(page, output, dpi, format);
            return output.ToArray();
        }

        public static IImageEncoder Encoder(PageImageFormat format) => format switch
        {
            PageImageFormat.Png => new PngEncoder(),
            PageImageFormat.Jpeg => new JpegEncoder(),
            PageImageFormat.Bmp => new BmpEncoder(),
            PageImageFormat.Gif => new GifEncoder(),
            _ => new TiffEncoder()
        };

        private static int Pixels(double points, double dpi) => Math.Max(1, (int)Math.Round(points / 72 * dpi));
    }
}
