/*
 * Drives the XPS and OXPS converters end to end on small packages built by XpsPackage and checks
 * what lands in the output folder. Document outputs are read back through TextOf, which looks at a
 * file's first bytes to choose PDF text extraction, zip-entry reading or plain UTF-8. Each test
 * writes into its own temporary folder from TempFolder, so the output subfolders start empty.
 */
using System.IO.Compression;
using System.Text;
using Document_Viewer.ViewModels.Converters;
using LicenseApi;
using UglyToad.PdfPig;

namespace DocumentViewer.Tests;

public class ConverterTests : TempFolder
{
    /// <summary>
    /// Each of these must yield exactly two files for a two-page package, and each is matched by
    /// its own extension, so JPG and JPEG, or TIF and TIFF, each need their own two files.
    /// </summary>
    private static readonly string[] ImageFormats = { "PNG", "JPEG", "JPG", "BMP", "GIF", "TIFF", "TIF" };

    private readonly LogGenerator _logger = new LogGenerator("ConverterTests");

    [Fact]
    public void Xps_converts_to_every_format_of_its_switch_with_the_package_pages()
    {
        string xps = XpsPackage.Write(Path.Combine(_folder, "report.xps"), XpsPackage.Xps, null, "FirstPageText", "SecondPageText");
        string[] formats =
        {
            "PDF", "PDF (OCR)", "DOCX", "DOCM", "DOTX", "DOT", "DOTM", "RTF", "TXT", "ODT", "DOC", "SVG",
            "XLSX", "XLS", "XLSB", "ODS", "CSV", "TSV", "XLSM", "XLTX", "XLTM", "XLAM",
            "EPUB", "PPTX", "PPT", "HTML"
        };
        string output = Path.Combine(_folder, "out");

        // The image formats are appended to the document list, so one call writes both kinds into
        // the same output tree.
        XPSConverter.Convert(xps, formats.Concat(ImageFormats), output, ToolVersion.Demo, _logger, 1);

        AssertOutputsCarryThePages(output, formats);
        Assert.Contains("<svg", File.ReadAllText(Path.Combine(output, "report.svg")));
        // A zip-based file starts with 'P', so this first byte shows report.ppt is not a zip
        // package like PPTX.
        Assert.NotEqual((byte)'P', File.ReadAllBytes(Path.Combine(output, "report.ppt"))[0]);
    }

    [Fact]
    public void Oxps_converts_to_every_format_of_its_switch_with_the_package_pages()
    {
        string oxps = XpsPackage.Write(Path.Combine(_folder, "report.oxps"), XpsPackage.Oxps, null, "FirstPageText", "SecondPageText");
        string[] formats =
        {
            "PDF", "PDF (OCR)", "DOCX", "DOC", "DOCM", "DOT", "DOTM", "DOTX", "RTF", "TXT", "SVG",
            "XLSX", "PPTX", "PPT", "EPUB", "HTML"
        };
        string output = Path.Combine(_folder, "out");

        OXPSConverter.Convert(oxps, formats.Concat(ImageFormats), output, ToolVersion.Demo, _logger, 1);

        AssertOutputsCarryThePages(output, formats);
    }

    [Fact]
    public void Oxps_pdf_carries_the_tool_name_in_demo_and_not_in_full()
    {
        string oxps = XpsPackage.Write(Path.Combine(_folder, "report.oxps"), XpsPackage.Oxps, null, "FirstPageText");

        OXPSConverter.Convert(oxps, new[] { "PDF" }, Path.Combine(_folder, "demo"), ToolVersion.Demo, _logger, 1);
        OXPSConverter.Convert(oxps, new[] { "PDF" }, Path.Combine(_folder, "full"), ToolVersion.Full, _logger, 1);

        string toolName = ApplicationConfig.GetObject.GetToolObject().GetToolName();
        // The name comes from the shipped tool object, so the check follows whatever name
        // ApplicationConfig reports; only the Demo output must contain it.
        Assert.Contains(toolName, TextOf(Path.Combine(_folder, "demo", "report.pdf")));
        Assert.DoesNotContain(toolName, TextOf(Path.Combine(_folder, "full", "report.pdf")));
    }

    [Fact]
    public void A_missing_file_throws_and_an_unknown_or_wrong_format_writes_nothing()
    {
        string missing = Path.Combine(_folder, "missing.xps");
        Assert.Throws<FileNotFoundException>(() => XPSConverter.Convert(missing, new[] { "PDF" }, _folder, ToolVersion.Demo, _logger, 1));
        Assert.Throws<FileNotFoundException>(() => OXPSConverter.Convert(Path.ChangeExtension(missing, ".oxps"), new[] { "PDF" }, _folder, ToolVersion.Demo, _logger, 1));

        string xps = XpsPackage.Write(Path.Combine(_folder, "report.xps"), XpsPackage.Xps, null, "FirstPageText");
        string oxps = XpsPackage.Write(Path.Combine(_folder, "report.oxps"), XpsPackage.Oxps, null, "FirstPageText");
        // GetFileSystemEntries throws on a missing folder, so these checks also require each
        // converter to create its output folder even when no format matches.
        XPSConverter.Convert(xps, new[] { "ABC" }, Path.Combine(_folder, "xps"), ToolVersion.Demo, _logger, 1);
        OXPSConverter.Convert(oxps, new[] { "ABC" }, Path.Combine(_folder, "oxps"), ToolVersion.Demo, _logger, 1);
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(_folder, "xps")));
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(_folder, "oxps")));

        // Handing the .xps package to the OXPS converter must raise ArgumentException rather than
        // write output.
        Assert.Throws<ArgumentException>(() => OXPSConverter.Convert(xps, new[] { "PDF" }, _folder, ToolVersion.Demo, _logger, 1));
    }

    /// <summary>
    /// Each document format holds both pages' text (a PDF also both pages); each image format
    /// holds one image per page.
    /// </summary>
    private static void AssertOutputsCarryThePages(string output, string[] formats)
    {
        foreach (string format in formats.Distinct())
        {
            // Both PDF entries map to *.pdf, so after Distinct every PDF file in the folder must
            // carry both pages' text.
            string ext = format == "PDF (OCR)" ? "pdf" : format.ToLowerInvariant();
            string[] files = Directory.GetFiles(output, "*." + ext);
            Assert.True(files.Length > 0, format + " was not written");
            foreach (string file in files)
            {
                string text = TextOf(file);
                Assert.True(text.Contains("FirstPageText") && text.Contains("SecondPageText"), format + " lost the pages' text");
            }
        }
        // The text checks alone would pass with both texts on one page, so the page count pins
        // report.pdf to two pages.
        using (PdfDocument pdf = PdfDocument.Open(Path.Combine(output, "report.pdf")))
            Assert.Equal(2, pdf.NumberOfPages);

        foreach (string format in ImageFormats)
        {
            // Images are searched in every subfolder because they need not sit at the top of the
            // output folder; the extension comparison is case-sensitive against the lowercase
            // name.
            string[] images = Directory.GetFiles(output, "*", SearchOption.AllDirectories)
                .Where(f => Path.GetExtension(f) == "." + format.ToLowerInvariant())
                .ToArray();
            Assert.True(images.Length == 2, format + " did not give one image per page");
        }
    }

    internal static string TextOf(string path)
    {
        byte[] bytes = File.ReadAllBytes(path);
        // More than four bytes and a %PDF header select PdfPig, whose page texts are joined with
        // newlines.
        if (bytes.Length > 4 && Encoding.ASCII.GetString(bytes, 0, 4) == "%PDF")
        {
            using PdfDocument pdf = PdfDocument.Open(bytes);
            return string.Join("\n", pdf.GetPages().Select(p => p.Text));
        }
        // A PK start marks a zip package such as DOCX or XLSX; every entry is read as text and
        // concatenated, so binary parts add noise but the page strings still match.
        if (bytes.Length > 2 && bytes[0] == 'P' && bytes[1] == 'K')
        {
            using var zip = new ZipArchive(new MemoryStream(bytes));
            return string.Concat(zip.Entries.Select(e => new StreamReader(e.Open()).ReadToEnd()));
        }
        return Encoding.UTF8.GetString(bytes);
    }
}
