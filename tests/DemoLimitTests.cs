using Document_Viewer.Services;

namespace DocumentViewer.Tests;

public class DemoLimitTests
{
    private static readonly string CountFile = Path.Combine(@"C:\Windows\SysWOW64\SST", "SCL_57.txt");

    [Fact]
    public void Conversions_and_previews_are_counted_apart_and_read_back()
    {
        int conversions = DemoLimit.ReturnCount();
        int previews = DemoLimit.ReturnPreviewCount();

        DemoLimit.IncrementCount();
        DemoLimit.IncrementCount();
        DemoLimit.IncrementPreviewCount();

        Assert.Equal(conversions + 2, DemoLimit.ReturnCount());
        Assert.Equal(previews + 1, DemoLimit.ReturnPreviewCount());
    }

    [Fact]
    public void An_unreadable_counter_file_reads_as_zero()
    {
        DemoLimit.IncrementCount();
        string saved = File.ReadAllText(CountFile);
        try
        {
            File.WriteAllText(CountFile, "not a counter");
            Assert.Equal(0, DemoLimit.ReturnCount());
        }
        finally
        {
            File.WriteAllText(CountFile, saved);
        }
    }
}
