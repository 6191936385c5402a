// Stand-in for Aspose.Words, the paid Word-processing library. The real one loads Word, RTF, ODT
// and other documents into a full document model, appends documents, adds watermarks and saves in
// every Word format and more. This stand-in keeps only the members the program calls, over the
// shared page model (DocumentModel.cs). It loads what the stand-ins write (DOCX family, RTF, plain
// text, SVG, and also PDF and XPS) and saves DOCX, DOCM, DOTX and DOTM as the plainest XML
// packages, RTF, plain text and SVG; DOC, DOT and ODT, which it cannot encode in a few lines, are
// written as RTF (Word opens it). A watermark is a text stamped on every page.
using Aspose.StandIn;

namespace Aspose.Words
{
    public enum SaveFormat
    {
        Doc,
        Docm,
        Docx,
        Dot,
        Dotm,
        Dotx,
        Rtf,
        Text,
        Odt,
        Svg
    }

    public enum ImportFormatMode
    {
        KeepSourceFormatting
    }

    /// <summary>A document, read fully into memory at construction.</summary>
    public sealed class Document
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

        private Document(ModelDocument model)
        {
            this.model = model;
            Watermark = new Watermark(model);
        }

        public Watermark Watermark { get; }

        /// <summary>Adds copies of the source's pages after this document's pages.</summary>
        public void AppendDocument(Document srcDoc, ImportFormatMode importFormatMode) =>
            model.Pages.AddRange(srcDoc.model.Pages.Select(page => page.Clone()).ToList());

        /// <summary>Saves in the format named by the path's extension.</summary>
        public void Save(string fileName) => Save(fileName, FormatOf(fileName));

        public void Save(string fileName, SaveFormat saveFormat) => model.Save(fileName, saveFormat switch
        {
            SaveFormat.Docx => ModelFormat.Docx,
            SaveFormat.Docm => ModelFormat.Docm,
            SaveFormat.Dotx => ModelFormat.Dotx,
            SaveFormat.Dotm => ModelFormat.Dotm,
            SaveFormat.Text => ModelFormat.Text,
            SaveFormat.Svg => ModelFormat.Svg,
            _ => ModelFormat.Rtf // Rtf; and Doc, Dot, Odt as RTF
        });

        private static SaveFormat FormatOf(string fileName) => Path.GetExtension(fileName).ToLowerInvariant() switch
        {
            ".doc" => SaveFormat.Doc,
            ".docm" => SaveFormat.Docm,
            ".docx" => SaveFormat.Docx,
            ".dot" => SaveFormat.Dot,
            ".dotm" => SaveFormat.Dotm,
            ".dotx" => SaveFormat.Dotx,
            ".rtf" => SaveFormat.Rtf,
            ".txt" => SaveFormat.Text,
            ".svg" => SaveFormat.Svg,
            _ => throw new ArgumentException("No save format for the extension of " + fileName + ".", nameof(fileName))
        };
    }

    public sealed class Watermark
    {
        private readonly ModelDocument model;

        internal Watermark(ModelDocument model)
        {
            this.model = model;
        }

        /// <summary>Stamps the text on every page.</summary>
        public void SetText(string text)
        {
            foreach (ModelPage page in model.Pages)
            {
                page.Watermarks.Add(text);
            }
        }
    }
}
