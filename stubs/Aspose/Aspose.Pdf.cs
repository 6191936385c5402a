// Stand-in for Aspose.Pdf, the paid PDF library. The real one opens PDF and XPS files into a full
// page model, stamps text on pages, extracts text, converts documents to Word, Excel, PowerPoint,
// HTML, EPUB and page images, and merges PDF files. This stand-in keeps only the members the
// program calls, over the shared page model (DocumentModel.cs): a page is its size, its lines of
// text and its watermark texts. Saving writes that model: PDF through PdfPig; DOCX, XLSX and PPTX
// as the plainest XML packages; DOC as RTF (see DocSaveOptions); HTML and EPUB as plain text
// markup; page images as white pages of the page's size (no glyphs are rendered).
using Aspose.Pdf.Text;
using Aspose.StandIn;

namespace Aspose.Pdf
{
    /// <summary>A document loaded fully into memory (PDF, or XPS/OXPS with XpsLoadOptions).</summary>
    public sealed class Document : IDisposable
    {
        private readonly ModelDocument model;

        public Document(string path)
            : this(ModelDocument.Load(path))
        {
        }

        /// <summary>Reads from the stream's current position.</summary>
        public Document(Stream stream)
            : this(ModelDocument.Load(stream))
        {
        }

        public Document(string path, XpsLoadOptions options)
            : this(ModelDocument.LoadXps(path))
        {
        }

        private Document(ModelDocument model)
        {
            this.model = model;
            Pages = new PageCollection(model.Pages.Select(page => new Page(page)).ToList());
        }

        public PageCollection Pages { get; }

        public void Save(string path) => model.Save(path, ModelFormat.Pdf);

        public void Save(Stream stream) => model.Save(stream, ModelFormat.Pdf);

        public void Save(string path, SaveOptions options) => model.Save(path, options.Target);

        public void Save(Stream stream, SaveOptions options) => model.Save(stream, options.Target);

        public void Save(string path, SaveFormat format) => model.Save(path, format switch
        {
            SaveFormat.Epub => ModelFormat.Epub,
            _ => throw new NotSupportedException("Save format " + format + " is not supported.")
        });

        /// <summary>Nothing is cached beyond the model itself.</summary>
        public void FreeMemory()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The pages, numbered from 1.</summary>
    public sealed class PageCollection : IEnumerable<Page>
    {
        private readonly List<Page> pages;

        internal PageCollection(List<Page> pages)
        {
            this.pages = pages;
        }

        public int Count => pages.Count;

        public Page this[int number] => pages[number - 1];

        /// <summary>Gives the absorber every page's text (lines, then watermarks), one line each.</summary>
        public void Accept(TextAbsorber absorber)
        {
            absorber.Text = string.Join(Environment.NewLine, pages.SelectMany(page => page.Model.Text));
        }

        public IEnumerator<Page> GetEnumerator() => pages.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Page
    {
        internal Page(ModelPage model)
        {
            Model = model;
        }

        internal ModelPage Model { get; }

        /// <summary>Records the stamp's text on the page's watermarks; it is drawn when saving.</summary>
        public void AddStamp(TextStamp stamp) => Model.Watermarks.Add(stamp.Value);
    }

    public sealed class TextStamp
    {
        public TextStamp(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    /// <summary>Marks a document path as XPS or OXPS.</summary>
    public sealed class XpsLoadOptions
    {
    }

    public enum SaveFormat
    {
        Epub
    }

    /// <summary>What a save writes; the options' other settings do not change the output.</summary>
    public abstract class SaveOptions
    {
        internal SaveOptions()
        {
        }

        internal abstract ModelFormat Target { get; }
    }

    /// <summary>Word output: DocX writes DOCX; Doc writes RTF (Word opens it), as the stand-in has no binary DOC writer.</summary>
    public sealed class DocSaveOptions : SaveOptions
    {
        public enum DocFormat
        {
            Doc,
            DocX
        }

        public enum RecognitionMode
        {
            Textbox
        }

        public DocFormat Format { get; set; } = DocFormat.DocX;

        public RecognitionMode Mode { get; set; }

        public bool RecognizeBullets { get; set; }

        public bool CacheGlyphs { get; set; }

        public bool IsMultiThreading { get; set; }

        public bool ReSaveFonts { get; set; }

        public int BatchSize { get; set; }

        internal override ModelFormat Target => Format == DocFormat.Doc ? ModelFormat.Rtf : ModelFormat.Docx;
    }

    /// <summary>Excel output: XLSX, one sheet per page.</summary>
    public sealed class ExcelSaveOptions : SaveOptions
    {
        public enum ExcelFormat
        {
            XLSX
        }

        public ExcelFormat Format { get; set; }

        public bool MinimizeTheNumberOfWorksheets { get; set; }

        public bool InsertBlankColumnAtFirst { get; set; }

        public bool UniformWorksheets { get; set; }

        internal override ModelFormat Target => ModelFormat.Xlsx;
    }

    /// <summary>PowerPoint output: PPTX, one slide per page.</summary>
    public sealed class PptxSaveOptions : SaveOptions
    {
        public bool SlidesAsImages { get; set; }

        internal override ModelFormat Target => ModelFormat.Pptx;
    }

    /// <summary>HTML output: one file holding every page (there are no images or fonts to embed).</summary>
    public sealed class HtmlSaveOptions : SaveOptions
    {
        public enum PartsEmbeddingModes
        {
            EmbedAllIntoHtml,
            NoEmbedding
        }

        public PartsEmbeddingModes PartsEmbeddingMode { get; set; }

        public bool SplitIntoPages { get; set; }

        internal override ModelFormat Target => ModelFormat.Html;
    }
}

namespace Aspose.Pdf.Devices
{
    /// <summary>Dots per inch of a page image.</summary>
    public sealed class Resolution
    {
        public Resolution(int value)
        {
            Dpi = value;
        }

        internal int Dpi { get; }
    }

    /// <summary>Writes a page as a white image of the page's size at the resolution.</summary>
    public abstract class ImageDevice
    {
        private readonly Resolution resolution;
        private readonly PageImageFormat format;

        internal ImageDevice(Resolution resolution, PageImageFormat format)
        {
            this.resolution = resolution;
            this.format = format;
        }

        public void Process(Page page, Stream output) => PageImage.Write(page.Model, output, resolution.Dpi, format);
    }

    public sealed class PngDevice : ImageDevice
    {
        public PngDevice(Resolution resolution) : base(resolution, PageImageFormat.Png)
        {
        }
    }

    public sealed class JpegDevice : ImageDevice
    {
        public JpegDevice(Resolution resolution) : base(resolution, PageImageFormat.Jpeg)
        {
        }
    }

    public sealed class BmpDevice : ImageDevice
    {
        public BmpDevice(Resolution resolution) : base(resolution, PageImageFormat.Bmp)
        {
        }
    }

    public sealed class GifDevice : ImageDevice
    {
        public GifDevice(Resolution resolution) : base(resolution, PageImageFormat.Gif)
        {
        }
    }

    public sealed class TiffDevice : ImageDevice
    {
        public TiffDevice(Resolution resolution) : base(resolution, PageImageFormat.Tiff)
        {
        }
    }
}

namespace Aspose.Pdf.Facades
{
    public sealed class PdfFileEditor
    {
        /// <summary>Merges the PDFs in order into the output (PdfPig's PdfMerger); false when any input cannot be merged.</summary>
        public bool Concatenate(string[] inputFiles, string outputFile)
        {
            byte[] merged;
            try
            {
                merged = PdfFormat.Merge(inputFiles);
            }
            catch (Exception)
            {
                return false;
            }

            File.WriteAllBytes(outputFile, merged);
            return true;
        }
    }

    /// <summary>Facts about a PDF file, read at construction.</summary>
    public sealed class PdfFileInfo : IDisposable
    {
        public PdfFileInfo(string path)
        {
            NumberOfPages = PdfFormat.CountPages(File.ReadAllBytes(path));
        }

        public int NumberOfPages { get; }

        public void Dispose()
        {
        }
    }
}

namespace Aspose.Pdf.Text
{
    /// <summary>Collects the text of the pages it is given (see PageCollection.Accept).</summary>
    public sealed class TextAbsorber
    {
        public string Text { get; internal set; } = "";
    }

    /// <summary>Font folders to search; the stand-in renders no glyphs, so it only keeps the list.</summary>
    public static class FontRepository
    {
        public static List<FolderFontSource> Sources { get; } = new List<FolderFontSource>();
    }

    public sealed class FolderFontSource
    {
        /// <summary>No glyphs are rendered, so the folder is not read.</summary>
        public FolderFontSource(string folderPath)
        {
        }
    }
}
