// Stand-in for Aspose.Page (its XPS part), the paid XPS/OXPS library. The real one parses an XPS or
// OXPS package into a full page model and renders it to PDF or page images. This stand-in keeps
// only the members the program calls: it reads the package into the shared page model
// (DocumentModel.cs: each FixedPage's size and the text of its Glyphs), writes the chosen pages as
// a PDF through PdfPig, and renders pages as white PNGs of the page's size (no glyphs are drawn).
// Of the PDF options only PageNumbers changes the output.
using Aspose.Page.XPS.Presentation.Image;
using Aspose.Page.XPS.Presentation.Pdf;
using Aspose.StandIn;

namespace Aspose.Page.XPS
{
    public sealed class XpsLoadOptions
    {
    }

    /// <summary>An XPS or OXPS package, read fully into memory at construction.</summary>
    public sealed class XpsDocument : IDisposable
    {
        private readonly ModelDocument model;

        public XpsDocument(string path)
        {
            model = ModelDocument.LoadXps(path);
        }

        public XpsDocument(string path, XpsLoadOptions options)
            : this(path)
        {
        }

        public int TotalPageCount => model.Pages.Count;

        /// <summary>Writes the pages in options.PageNumbers (1-based; null: all) as a PDF.</summary>
        public void SaveAsPdf(string path, PdfSaveOptions options) => model.Select(options.PageNumbers).Save(path, ModelFormat.Pdf);

        public void SaveAsPdf(Stream stream, PdfSaveOptions options) => model.Select(options.PageNumbers).Save(stream, ModelFormat.Pdf);

        /// <summary>
        /// One entry for the document, holding one PNG per page in options.PageNumbers (1-based;
        /// null: all), in that order, at options.Resolution dots per inch.
        /// </summary>
        public byte[][][] SaveAsImageBytes(PngSaveOptions options) =>
            new[] { model.Select(options.PageNumbers).Pages.Select(page => PageImage.Encode(page, options.Resolution, PageImageFormat.Png)).ToArray() };

        public void Dispose()
        {
        }
    }
}

namespace Aspose.Page.XPS.Presentation.Pdf
{
    public enum PdfTextCompression
    {
        Flate
    }

    public enum PdfImageCompression
    {
        Auto
    }

    public sealed class PdfSaveOptions
    {
        public int BatchSize { get; set; }

        public string[] AdditionalFontsFolders { get; set; }

        public PdfTextCompression TextCompression { get; set; }

        public PdfImageCompression ImageCompression { get; set; }

        /// <summary>The 1-based pages to write, in order; null writes every page.</summary>
        public int[] PageNumbers { get; set; }
    }
}

namespace Aspose.Page.XPS.Presentation.Image
{
    public sealed class PngSaveOptions
    {
        /// <summary>Dots per inch.</summary>
        public float Resolution { get; set; } = 96;

        /// <summary>The 1-based pages to render, in order; null renders every page.</summary>
        public int[] PageNumbers { get; set; }
    }
}
