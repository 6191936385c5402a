/*
 * Exercises the file-based demo counters in DemoLimit, one for conversions and one for previews,
 * checking that each increments on its own and that unparsable content reads as zero.
 */
using Document_Viewer.Services;

namespace DocumentViewer.Tests;

/// <summary>
/// The counters are the program's own files: each test puts them back as it found them.
/// </summary>
public class DemoLimitTests : IDisposable
{
    /// <summary>
    /// Both file names end in 57, the tool index that ApplicationConfigTests expects.
    /// </summary>
    private static readonly string CountFile = Path.Combine(@"C:\Windows\SysWOW64\SST", "SCL_57.txt");
    private static readonly string PreviewCountFile = Path.Combine(@"C:\Windows\SysWOW64\SST", "SPL_57.txt");

    /// <summary>
    /// Filled at construction, which xUnit repeats for each test; null marks a file that did not
    /// exist, which Dispose then deletes.
    /// </summary>
    private readonly Dictionary<string, string> _saved = new[] { CountFile, PreviewCountFile }
        .ToDictionary(file => file, file => File.Exists(file) ? File.ReadAllText(file) : null);

    public void Dispose()
    {
        foreach (var (file, content) in _saved)
        {
            if (content == null)
                File.Delete(file);
            else
                File.WriteAllText(file, content);
        }
    }

    [Fact]
    public void Conversions_and_previews_are_counted_apart_and_read_back()
    {
        // The counts persist between runs, so the test compares against the starting values
        // instead of zero.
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
        // The increment comes first: run afterwards, it would replace the unparsable text that
        // this test reads back.
        DemoLimit.IncrementCount();
        File.WriteAllText(CountFile, "not a counter");

        Assert.Equal(0, DemoLimit.ReturnCount());
    }
}
