/*
 * Checks the lookup of conversions: extensions match regardless of case or a leading dot, SVG is
 * listed for oxps but not for xps, zip has no PDF route, and a null argument throws.
 */
using Document_Viewer.Models;

namespace DocumentViewer.Tests;

public class FileFormatProviderTests
{
    [Fact]
    public void CanConvert_ignores_case_and_a_leading_dot()
    {
        Assert.True(FileFormatProvider.CanConvert(".XPS", "pdf (ocr)"));
        Assert.True(FileFormatProvider.CanConvert("oxps", ".Docx"));
        Assert.False(FileFormatProvider.CanConvert("xps", "SVG"));
        Assert.True(FileFormatProvider.CanConvert("oxps", "SVG"));
        Assert.False(FileFormatProvider.CanConvert("zip", "PDF"));
    }

    [Fact]
    public void Null_arguments_are_refused()
    {
        Assert.Throws<ArgumentNullException>(() => FileFormatProvider.CanConvert(null, "PDF"));
        Assert.Throws<ArgumentNullException>(() => FileFormatProvider.GetSupportedConversions(null));
    }
}
