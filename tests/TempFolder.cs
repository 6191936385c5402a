namespace DocumentViewer.Tests;

/// <summary>
/// A fresh folder under the temp path for each test, deleted afterwards.
/// </summary>
public abstract class TempFolder : IDisposable
{
    protected readonly string _folder = Path.Combine(Path.GetTempPath(), "DocumentViewerTests_" + Guid.NewGuid().ToString("N"));

    protected TempFolder() => Directory.CreateDirectory(_folder);

    public void Dispose() => Directory.Delete(_folder, true);
}
