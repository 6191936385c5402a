// Stand-in for Aspose.OCR, the paid text-recognition library. The real one recognises the text in
// images and scanned PDF pages and can save the results as a searchable PDF. This stand-in keeps
// only the members the program calls and recognises no images: a page's "recognised" text is the
// PDF's text layer as the shared page model reads it (DocumentModel.cs), and the results are saved
// as a PDF of those pages (their size, lines and watermarks) through PdfPig.
using Aspose.StandIn;

namespace Aspose.OCR
{
    public enum Language
    {
        Eng
    }

    public enum InputType
    {
        PDF
    }

    public enum SaveFormat
    {
        Pdf
    }

    /// <summary>Recognition settings; the stand-in reads text layers, so they change nothing.</summary>
    public sealed class RecognitionSettings
    {
        public Language Language { get; set; }

        public int ThreadsCount { get; set; }
    }

    /// <summary>The pages to recognise, read into memory as they are added.</summary>
    public sealed class OcrInput : IDisposable
    {
        /// <param name="type">The kind of input (PDF).</param>
        /// <param name="filters">Image preprocessing filters: not applied, as no image is recognised.</param>
        public OcrInput(InputType type, object filters = null)
        {
        }

        internal List<ModelPage> Pages { get; } = new List<ModelPage>();

        /// <summary>Adds every page of the file.</summary>
        public void Add(string fullPath) => Pages.AddRange(ModelDocument.Load(fullPath).Pages);

        /// <summary>Adds pagesCount pages from the 0-based startPage.</summary>
        public void Add(string fullPath, int startPage, int pagesCount) =>
            Pages.AddRange(ModelDocument.Load(fullPath).Pages.GetRange(startPage, pagesCount));

        public void Dispose()
        {
        }
    }

    /// <summary>One page's result.</summary>
    public sealed class RecognitionResult
    {
        internal RecognitionResult(ModelPage page)
        {
            Page = page;
        }

        internal ModelPage Page { get; }
    }

    public sealed class AsposeOcr : IDisposable
    {
        /// <summary>One result per input page, in order.</summary>
        public List<RecognitionResult> Recognize(OcrInput input, RecognitionSettings settings) =>
            input.Pages.Select(page => new RecognitionResult(page.Clone())).ToList();

        /// <summary>Writes the results' pages as one PDF.</summary>
        public static void SaveMultipageDocument(string fullFileName, SaveFormat saveFormat, List<RecognitionResult> results)
        {
            var document = new ModelDocument();
            document.Pages.AddRange(results.Select(result => result.Page.Clone()));
            document.Save(fullFileName, ModelFormat.Pdf);
        }

        public void Dispose()
        {
        }
    }
}
