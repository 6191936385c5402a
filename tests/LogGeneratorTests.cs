/*
 * Writes one line through a logger with a GUID-based prefix, so exactly one file in the Logs
 * folder beside the assembly ends with that prefix and .txt.
 */
namespace DocumentViewer.Tests;

public class LogGeneratorTests
{
    [Fact]
    public void WriteLog_appends_the_line_to_a_file_named_from_the_prefix_in_Logs()
    {
        string prefix = "Test" + Guid.NewGuid().ToString("N");

        new LogGenerator(prefix).WriteLog("conversion started");

        string logs = Path.Combine(Path.GetDirectoryName(typeof(LogGenerator).Assembly.Location)!, "Logs");
        string file = Assert.Single(Directory.GetFiles(logs, "*" + prefix + ".txt"));
        Assert.Contains("conversion started", File.ReadAllText(file));
    }
}
