/*
 * Writes a minimal XPS or OXPS zip package, the schema chosen by the namespace passed in. The root
 * relationship points at a document sequence, which references one fixed document whose
 * PageContent entries match the page parts written in the loop, one per text.
 */
using System.IO.Compression;
using System.Text;

namespace DocumentViewer.Tests;

/// <summary>
/// Builds small XPS and OXPS packages for the tests: one FixedDocument with a Letter-sized page per
/// text (the text as one Glyphs element), and, when given, an image part.
/// </summary>
internal static class XpsPackage
{
    public const string Xps = "http://schemas.microsoft.com/xps/2005/06";
    public const string Oxps = "http://schemas.openxps.org/oxps/v1.0";

    /// <summary>
    /// ZipFile.Open in Create mode needs a path that does not exist yet; png may be null, and the
    /// path is returned so calls can pass it straight on.
    /// </summary>
    public static string Write(string path, string ns, byte[] png, params string[] pageTexts)
    {
        using ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create);
        // Parts are typed by their extension through Default entries, so each .rels, .fdseq,
        // .fdoc, .fpage and .png part gets its content type without per-part overrides.
        Add(zip, "[Content_Types].xml",
            "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
            "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
            "<Default Extension=\"fdseq\" ContentType=\"application/vnd.ms-package.xps-fixeddocumentsequence+xml\"/>" +
            "<Default Extension=\"fdoc\" ContentType=\"application/vnd.ms-package.xps-fixeddocument+xml\"/>" +
            "<Default Extension=\"fpage\" ContentType=\"application/vnd.ms-package.xps-fixedpage+xml\"/>" +
            "<Default Extension=\"png\" ContentType=\"image/png\"/></Types>");
        Add(zip, "_rels/.rels",
            "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
            $"<Relationship Id=\"R1\" Type=\"{ns}/fixedrepresentation\" Target=\"/FixedDocSeq.fdseq\"/></Relationships>");
        Add(zip, "FixedDocSeq.fdseq",
            $"<FixedDocumentSequence xmlns=\"{ns}\"><DocumentReference Source=\"/Documents/1/FixedDoc.fdoc\"/></FixedDocumentSequence>");
        Add(zip, "Documents/1/FixedDoc.fdoc",
            $"<FixedDocument xmlns=\"{ns}\">" +
            string.Concat(pageTexts.Select((_, i) => $"<PageContent Source=\"Pages/{i + 1}.fpage\"/>")) +
            "</FixedDocument>");
        for (int i = 0; i < pageTexts.Length; i++)
        {
            // 816 by 1056 units at 96 per inch is 8.5 by 11 inches, the Letter size.
            Add(zip, $"Documents/1/Pages/{i + 1}.fpage",
                $"<FixedPage xmlns=\"{ns}\" Width=\"816\" Height=\"1056\" xml:lang=\"en-US\">" +
                $"<Glyphs OriginX=\"96\" OriginY=\"96\" FontRenderingEmSize=\"16\" FontUri=\"/Resources/Fonts/1.ttf\" UnicodeString=\"{pageTexts[i]}\" Fill=\"#FF000000\"/>" +
                "</FixedPage>");
        }
        // The image is stored as its own part and no page draws it, so only code that reads the
        // package parts finds it.
        if (png != null)
        {
            using Stream image = zip.CreateEntry("Resources/Images/1.png").Open();
            image.Write(png);
        }
        return path;
    }

    private static void Add(ZipArchive zip, string name, string xml)
    {
        // UTF8Encoding(false) writes no byte-order mark ahead of the XML.
        using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
        writer.Write(xml);
    }
}
