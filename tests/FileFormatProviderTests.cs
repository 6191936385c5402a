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
        Assert.False(FileFormatProvider.CanConvert("zip", "PDF"));
    }

    [Fact]
    public void GetSupportedConversions_lists_the_targets_of_a_known_source_only()
    {
        IEnumerable<string> targets = FileFormatProvider.GetSupportedConversions(".OXPS");

        Assert.Contains("PDF (OCR)", targets);
        Assert.Contains("SVG", targets);
        Assert.DoesNotContain("XLS", targets);
        Assert.Empty(FileFormatProvider.GetSupportedConversions("zip"));
    }

    [Fact]
    public void GetCategoryByExtension_finds_the_category_or_null()
    {
        Assert.Equal(FileCategory.Document, FileFormatProvider.GetCategoryByExtension(".xps"));
        Assert.Equal(FileCategory.Image, FileFormatProvider.GetCategoryByExtension("PNG"));
        Assert.Null(FileFormatProvider.GetCategoryByExtension("oxps"));
    }

    [Fact]
    public void Null_arguments_are_refused()
    {
        Assert.Throws<ArgumentNullException>(() => FileFormatProvider.CanConvert(null, "PDF"));
        Assert.Throws<ArgumentNullException>(() => FileFormatProvider.CanConvert("xps", null));
        Assert.Throws<ArgumentNullException>(() => FileFormatProvider.GetSupportedConversions(null));
        Assert.Throws<ArgumentNullException>(() => FileFormatProvider.GetCategoryByExtension(null));
    }
}
