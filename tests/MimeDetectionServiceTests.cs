/*
 * Checks that detection reads the package content rather than the file name, and returns an empty
 * string for a file that is not a package.
 */
using DocumentOprations.Services;

namespace DocumentViewer.Tests;

public class MimeDetectionServiceTests : TempFolder
{
    [Fact]
    public void Tells_xps_from_oxps_by_content_and_answers_empty_for_anything_else()
    {
        // The names run against the contents: a.oxps holds the XPS namespace and b.xps holds the
        // OXPS one.
        string xps = XpsPackage.Write(Path.Combine(_folder, "a.oxps"), XpsPackage.Xps, null, "Text");
        string oxps = XpsPackage.Write(Path.Combine(_folder, "b.xps"), XpsPackage.Oxps, null, "Text");
        string text = Path.Combine(_folder, "c.xps");
        File.WriteAllText(text, "not a package");

        Assert.Equal("xps", MimeDetectionService.DetectFileExtension(xps));
        Assert.Equal("oxps", MimeDetectionService.DetectFileExtension(oxps));
        Assert.Equal("", MimeDetectionService.DetectFileExtension(text));
    }
}
