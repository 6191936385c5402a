/*
 * Previews XPS and OXPS files from a file list inside an embedded WPF WebBrowser by turning pages
 * into PNG images and showing them in a scrolling HTML page. A change of list selection checks the
 * demo limits, shows a loader, releases the previous preview through ReleasePreviewResources,
 * creates a fresh CancellationTokenSource and then picks the XPS or OXPS loader by file extension.
 * Each loader creates a temp folder, renders the first pages, writes a shell.html whose script
 * calls window.external when the reader nears the bottom, and navigates the browser to it. Later
 * batches come from LoadNextLazyXpsPageBatchAsync or LoadNextLazyOxpsPageBatchAsync, which advance
 * the shared _xpsPageCursor under _xpsPageLock and push Base64 HTML into the page through
 * InvokeScript. The temp folder, page counters and open XPS package are shared by these methods,
 * and each new preview or removed file resets them.
 */
using Aspose.Cells;
using Aspose.Imaging.ImageOptions;
using ApplicationConfig;
using Document_Viewer.Models;
using Document_Viewer.Services;
using Document_Viewer.ViewModels;
using LicenseApi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Xml.Linq;


namespace Document_Viewer.Views
{
    public partial class ViewerPage : UserControl
    {
        #region Constructor

        /// <summary>
        /// Builds the page for a list of files: the list falls back from the argument to the
        /// session's SelectedFiles and then to a new empty collection, and the chosen list is
        /// written back to the session so both refer to the same collection.
        /// </summary>
        public ViewerPage(ObservableCollection<DocumentOprations.Models.FileItem> files)
        {
            try
            {
                // InitializeComponent must run first because PreviewBrowser, FilesListView and the
                // other named elements used below are created by it.
                InitializeComponent();
                m_licenseController = new LicenseController(ApplicationConfig.GetObject.GetToolObject().GetToolIndex(), ApplicationConfig.GetObject.GetToolObject().GetToolName());
                _logger = new LogGenerator("mainwindow");

                // Accept files from constructor or session
                Files = files
                    ?? AppSessionState.SelectedFiles
                    ?? new ObservableCollection<DocumentOprations.Models.FileItem>();

                // Store to session
                AppSessionState.SelectedFiles = Files;

                // SAVE TOOL VERSION
                m_ToolVersion = LicenseHelper.GetCurrentToolVersion(15);

                // Inject version safely
                DataContext = new DocumentOprations.ViewModels.MainViewModel(
                    files,
                    m_ToolVersion
                );
                // LoadCompleted hides the loader and completes _navTcs, which is what
                // NavigatePreviewAndWaitAsync waits on after each navigation.
                PreviewBrowser.LoadCompleted +=
            new LoadCompletedEventHandler(
                PreviewBrowser_LoadCompleted);


                // The WebBrowser exposes ObjectForScripting to page script as window.external; the
                // lazy shells call RequestNextXpsPage and RequestNextOxpsPage on it.
                PreviewBrowser.ObjectForScripting =
    new PreviewScriptBridge(this);

                // Script error dialogs are silenced here for this browser instance;
                // RecreatePreviewBrowser repeats it for any replacement browser and LoadCompleted
                // repeats it after every navigation.
                SuppressScriptErrors(PreviewBrowser);

                // The first file is selected only once the control is loaded, so the preview
                // starts after the visual tree exists.
                this.Loaded += ViewerPage_Loaded;
            }
            catch
            {
                // General Error
                _logger.WriteLog("[ERROR]:ViewerPage Initialization Failed" );
            }
        }
        #endregion
        #region Demo Limit
        /// <summary>
        /// License state read once in the constructor; FilesListView_SelectionChanged uses it to
        /// block expired versions and to count demo previews.
        /// </summary>
        private ToolVersion m_ToolVersion;
        private LicenseController m_licenseController = null;
        private ITool m_ToolConfiguration = ApplicationConfig.GetObject.GetToolObject();
        public ObservableCollection<DocumentOprations.Models.FileItem> Files { get; set; }

        private readonly LogGenerator _logger;
        #endregion
        #region Selection changed event

        /// <summary>
        /// Zoom factor for InjectZoomIntoHtml; 1.0 becomes 100% and 1.25 becomes 125%.
        /// </summary>
        private double _previewScale = 1.0;
        #endregion
        #region Preview State

        private const int PdfPreviewDpi = 110;

        /// <summary>
        /// Folder that holds shell.html and the rendered page PNGs for the current preview; null
        /// means no preview is active, and both batch renderers return an empty string in that
        /// state.
        /// </summary>
        private string _previewTempFolder;

        private int _lazyPageCursor;
        private int _lazyTotalPages;
        private string _lazyTempDir;
        private volatile bool _isLoadingNextBatch;
        private string _lazyDocKind = "";
        private readonly SemaphoreSlim _lazyPageLock = new SemaphoreSlim(1, 1);

        private Workbook _activeWorkbook;
        private readonly HashSet<int> _renderedSheets = new HashSet<int>();

        /// <summary>
        /// Non-null while a loader window is open; ShowLoader relies on it to keep at most one
        /// loader open.
        /// </summary>
        private LoadingWindow _loadingWindow;
        private volatile bool _isClosing;
        private bool _skipWarning = false;
        private readonly List<string> _tempFiles = new List<string>();

        /// <summary>
        /// Replaced for each new selection; ReleasePreviewResources cancels and disposes the
        /// previous source so a load that is still running sees its token cancelled.
        /// </summary>
        private CancellationTokenSource _previewCts = new CancellationTokenSource();

        /// <summary>
        /// The XPS document, its package, the PackageStore URI and the page sequence belong
        /// together and ReleasePreviewResources releases all four at once.
        /// </summary>
        private XpsDocument _activeXpsDoc;
        private System.IO.Packaging.Package _activeXpsPackage;
        private Uri _activeXpsPackageUri;
        private FixedDocumentSequence _xpsSequence;
        /// <summary>
        /// Number of pages already rendered, so the next batch starts at this zero-based index; the
        /// XPS and OXPS paths share it with _xpsTotalPages.
        /// </summary>
        private int _xpsPageCursor;
        private int _xpsTotalPages;
        /// <summary>
        /// Serialises batch rendering so two scroll requests arriving together cannot read the same
        /// cursor and render the same pages twice.
        /// </summary>
        private readonly SemaphoreSlim _xpsPageLock = new SemaphoreSlim(1, 1);

        private Aspose.Pdf.Document _oxpsPdfDocument;
        private string _oxpsPreviewPdfPath;
        /// <summary>
        /// Path used by LoadNextLazyOxpsPageBatchAsync to render further OXPS pages;
        /// ClearPreviewIfFileRemoved sets it to null.
        /// </summary>
        private string _currentOxpsPath;

        /// <summary>
        /// Full path of the file being previewed, compared case-insensitively in
        /// ClearPreviewIfFileRemoved to decide whether the removed file is the one on screen.
        /// </summary>
        private string _currentPreviewPath;

        /// <summary>
        /// Completion source for the navigation that is being waited on;
        /// NavigatePreviewAndWaitAsync creates and clears it, and PreviewBrowser_LoadCompleted
        /// completes it.
        /// </summary>
        private TaskCompletionSource<bool> _navTcs;
        private Uri _pendingPreviewUri;
        #endregion
        #region Loader GrayLayerandWindow

        /// <summary>
        /// Opens a modal-looking loader owned by the active window; when a loader is already open,
        /// or no window is active, nothing is shown at all.
        /// </summary>
        private void ShowLoader(string message)
        {
            try
            {
                if (_loadingWindow != null) return;

                var owner = Application.Current.Windows
                            .OfType<Window>()
                            .FirstOrDefault(w => w.IsActive);

                if (owner == null) return;

                _loadingWindow = new LoadingWindow(message)
                {
                    Owner = owner
                };

                // Clearing the field when the window closes, however it closes, lets a later
                // ShowLoader open a new loader.
                _loadingWindow.Closed += (s, e) =>
                {
                    _loadingWindow = null;
                };

                _loadingWindow.Show();
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"ShowLoader Error: {ex}");
            }
        }
        /// <summary>
        /// Closing when no loader is open does nothing, which lets FilesListView_SelectionChanged
        /// call this from both its catch blocks and its finally block.
        /// </summary>
        private void HideLoader()
        {
            try
            {
                if (_loadingWindow != null)
                {
                    _loadingWindow.Close();
                    _loadingWindow = null;
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"HideLoader Error: {ex}");
            }
        }
        #endregion
        #region Main Window


        private async void ViewerPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Yields for 50 ms before selecting so the selection happens after the Loaded pass
                // has finished.
                await Task.Delay(50);

                // With an empty list nothing is selected and the placeholder stays visible.
                if (Files.Count > 0)
                {
                    FilesListView.SelectedItem = Files[0];
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"ViewerPage_Loaded Exception: {ex}");
            }
        }
        #endregion



        #region Supporting Methods

        /// <summary>
        /// Builds a centred error card; the message is HTML-encoded, so "a&lt;b" is shown as text
        /// through "a&amp;lt;b", and doubled braces in the interpolated string emit the literal CSS
        /// braces.
        /// </summary>
        private static string CreateErrorHtml(string message)
        {
            return $@"
<!DOCTYPE html>
<html>
<head>
<meta charset='utf-8'/>
<style>
body{{
    font-family:Segoe UI;
    display:flex;
    justify-content:center;
    align-items:center;
    height:100vh;
    background:#f7f7f7;
    margin:0;
}}
.box{{
    background:white;
    padding:30px;
    border-radius:10px;
    box-shadow:0 2px 10px rgba(0,0,0,.15);
    max-width:500px;
    text-align:center;
}}
h2{{color:#c62828;}}
p{{color:#555;}}
</style>
</head>
<body>
<div class='box'>
<h2>Preview Not Available</h2>
<p>{WebUtility.HtmlEncode(message)}</p>
</div>
</body>
</html>";
        }
        #endregion

        #region Plain Text Converter

        /// <summary>
        /// Turns a text file into an HTML page with one numbered row per line, reading
        /// asynchronously and detecting the encoding from a byte order mark; cancellation and any
        /// error both return an empty string, which RenderHtmlInBrowser treats as no content.
        /// </summary>
        private async Task<string> ConvertPlainTextToHtmlAsync(
    string filePath, CancellationToken token = default)
        {
            try
            {
                StringBuilder contentBuilder = new StringBuilder();

                using (StreamReader sr = new StreamReader(filePath, detectEncodingFromByteOrderMarks: true))
                {
                    // Line numbers start at 1, so a two-line file "a" and "<b>" gives rows 1 "a"
                    // and 2 "&lt;b&gt;".
                    int lineNumber = 1;

                    while (!sr.EndOfStream)
                    {
                        // Checked before every line so a long file stops promptly when another
                        // file is selected.
                        token.ThrowIfCancellationRequested();

                        string? line = await sr.ReadLineAsync();

                        // Each line is HTML-encoded and placed in a pre-wrap span, so leading
                        // spaces and tabs keep their width and long lines wrap instead of
                        // scrolling.
                        contentBuilder.Append($@"
                            <div class='line'>
                                <span class='line-no'>{lineNumber}</span>
                                <span class='line-text'>{WebUtility.HtmlEncode(line ?? string.Empty)}</span>
                            </div>");

                        lineNumber++;
                    }
                }

                return $@"
<!DOCTYPE html>
<html>
<head>
<meta charset='utf-8'/>
<title>Text Preview</title>

<style>
* {{ margin:0; padding:0; box-sizing:border-box; }}

html, body {{
    width:100%;
    height:100%;
    background:#ffffff;
    font-family:'Segoe UI',sans-serif;
}}

.topbar {{
    position:sticky;
    top:0;
    z-index:100;
    height:42px;
    display:flex;
    align-items:center;
    padding:0 16px;
    background:#f8fafc;
    border-bottom:1px solid #e5e7eb;
    font-size:12px;
    color:#64748b;
}}

.topbar span {{
    color:#0f172a;
    font-weight:600;
}}

.editor {{
    width:100%;
}}

.line {{
    display:flex;
    min-height:24px;
    font-family:Consolas,'Courier New',monospace;
    font-size:13px;
    line-height:24px;
}}

.line:hover {{
    background:#f8fafc;
}}

.line-no {{
    width:70px;
    flex-shrink:0;
    text-align:right;
    padding-right:12px;
    background:#fafafa;
    color:#94a3b8;
    user-select:none;
    border-right:1px solid #e5e7eb;
}}

.line-text {{
    flex:1;
    padding-left:12px;
    padding-right:20px;
    color:#1e293b;
    white-space:pre-wrap;
    overflow-wrap:anywhere;
    word-break:break-word;
}}

</style>

</head>

<body>

<div class='editor'>
{contentBuilder}
</div>

</body>

</html>";
            }
            catch (OperationCanceledException)
            {
                // User moved to another file
                return string.Empty;
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"ConvertPlainTextToHtmlAsync Error: {ex}");
                return string.Empty;
            }
        }
        #endregion

        #region WebBrowser - Old

        /// <summary>
        /// Shows an HTML string in the browser and hides the placeholder; an empty or whitespace
        /// string is turned into an exception that this method's own catch logs, leaving the
        /// browser and placeholder unchanged.
        /// </summary>
        private void RenderHtmlInBrowser(string html)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(html))
                    throw new InvalidOperationException(
                        "Document produced no preview content.");

                PreviewBrowser.NavigateToString(html);

                PreviewPlaceholder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"RenderHtmlInBrowser Error: {ex}");
            }
        }

        /// <summary>
        /// Swaps the WebBrowser for a new instance in the same slot of its parent Panel and rewires
        /// the load handler, scripting bridge and silent mode; when the parent is not a Panel
        /// nothing changes.
        /// </summary>
        private void RecreatePreviewBrowser()
        {
            try
            {
                if (PreviewBrowser.Parent is not Panel parent)
                    return;

                // The index is taken before removal so Insert puts the new browser back at the
                // same position among its siblings.
                int index = parent.Children.IndexOf(PreviewBrowser);

                // Remove event handler
                PreviewBrowser.LoadCompleted -= PreviewBrowser_LoadCompleted;

                // Remove old browser
                parent.Children.Remove(PreviewBrowser);

                // Create new browser
                var newBrowser = new WebBrowser();

                // Add SAME instance
                parent.Children.Insert(index, newBrowser);

                // Reassign
                PreviewBrowser = newBrowser;

                // Reattach event
                PreviewBrowser.LoadCompleted +=
                    PreviewBrowser_LoadCompleted;

                PreviewBrowser.ObjectForScripting =
                    new PreviewScriptBridge(this);

                SuppressScriptErrors(PreviewBrowser);
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"RecreatePreviewBrowser Error: {ex}");
            }
        }

        /// <summary>
        /// Reaches the private _axIWebBrowser2 field of the WPF WebBrowser by reflection and sets
        /// the ActiveX Silent property to true, which stops script error dialogs; all failures are
        /// ignored.
        /// </summary>
        private static void SuppressScriptErrors(WebBrowser browser)
        {
            try
            {
                var fi = typeof(WebBrowser).GetField(
                    "_axIWebBrowser2",
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.NonPublic);

                if (fi == null) return;

                var axWebBrowser = fi.GetValue(browser);

                // The ActiveX object can still be null before the control is shown, which is why
                // PreviewBrowser_LoadCompleted calls this method again.
                if (axWebBrowser == null) return;

                axWebBrowser.GetType().InvokeMember(
                    "Silent",
                    System.Reflection.BindingFlags.SetProperty,
                    null,
                    axWebBrowser,
                    new object[] { true });
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region Zoom Control

        /// <summary>
        /// Adds a CSS zoom to an HTML string by one of three routes: onto the body tag, into a
        /// style block after the head tag, or by wrapping a fragment in a full page.
        /// </summary>
        private string InjectZoomIntoHtml(string html)
        {
            try
            {
                // Truncates rather than rounds, so a scale of 0.333 becomes 33 and 1.259 becomes
                // 125.
                int zoomPercent = (int)(_previewScale * 100);

                string zoomStyle =
                    $"zoom:{zoomPercent}%;-ms-zoom:{zoomPercent}%;transform-origin:0 0;";

                // The lowercase copy is used only to detect tags; the replacements below run on
                // the original html with case-insensitive patterns.
                string lower = html.ToLowerInvariant();

                // 1) Add zoom directly to body
                if (lower.Contains("<body"))
                {
                    // A body tag with a style attribute gets the zoom at the end of that
                    // attribute; any other body tag gets a new style attribute.
                    return System.Text.RegularExpressions.Regex.Replace(
                        html,
                        @"(?i)<body([^>]*)>",
                        m => System.Text.RegularExpressions.Regex.IsMatch(m.Groups[1].Value, @"(?i)\bstyle\s*=\s*[""']")
                            ? "<body" + System.Text.RegularExpressions.Regex.Replace(m.Groups[1].Value, @"(?i)\bstyle\s*=\s*([""'])(.*?)\1", "style=$1$2;" + zoomStyle + "$1") + ">"
                            : $"<body{m.Groups[1].Value} style=\"{zoomStyle}\">",
                        System.Text.RegularExpressions.RegexOptions.Singleline);
                }

                // 2) Inject style inside existing head
                if (lower.Contains("<head"))
                {
                    // Reached only when there is no body tag; e.g. "<head><title>x</title></head>"
                    // becomes
                    // "<head><style>html,body{...}body{zoom:100%;...}</style><title>x</title></head>"
                    // at scale 1.0.
                    return System.Text.RegularExpressions.Regex.Replace(
                        html,
                        @"(?i)<head[^>]*>",
                        m => m.Value +
                             "<style>" +
                             "html,body{height:100%;margin:0;padding:0;}" +
                             "body{" + zoomStyle + "}" +
                             "</style>",
                        System.Text.RegularExpressions.RegexOptions.Singleline);
                }

                // 3) Wrap full html fragment properly
                return
                    "<html><head><meta charset='utf-8'/>" +
                    "<style>" +
                    "html,body{height:100%;margin:0;padding:0;}" +
                    "body{" + zoomStyle + "}" +
                    "</style></head><body>" +
                    html +
                    "</body></html>";
            }
            catch
            {
                // On any failure the page is shown at its original size rather than not at all.
                return html;
            }
        }

        #endregion

        private void PreviewBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
        }



        #region XPS and OXPS


        /// <summary>
        /// Opens an XPS file through System.IO.Packaging on the UI thread, renders the first two
        /// pages to PNG, writes a lazy-loading shell page and waits for the browser to load it;
        /// errors and cancellation are logged and swallowed, so the caller always sees this task
        /// complete normally.
        /// </summary>
        private async Task LoadXpsPreviewLazyAsync(string path, CancellationToken token)
        {
            try
            {
                token.ThrowIfCancellationRequested();

                // Resetting the cursor makes the first batch start at page index 0.
                _xpsPageCursor = 0;

                // A fresh folder per preview keeps PNG names from different files apart;
                // ReleasePreviewResources deletes it later.
                _previewTempFolder =
                    Path.Combine(
                        Path.GetTempPath(),
                        "XpsPreview_" + Guid.NewGuid().ToString("N"));

                Directory.CreateDirectory(_previewTempFolder);

                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    token.ThrowIfCancellationRequested();

                    // Closes an XPS document still left open from an earlier load before the field
                    // is overwritten below.
                    try { _activeXpsDoc?.Close(); }
                    catch { }

                    // FileShare.ReadWrite lets the file stay open for writing elsewhere while it
                    // is previewed.
                    var package =
                        System.IO.Packaging.Package.Open(
                            path,
                            FileMode.Open,
                            FileAccess.Read,
                            FileShare.ReadWrite);

                    // Each load registers the package under a fresh, unique memorystream URI in
                    // the process-wide PackageStore, so a second preview never collides with an
                    // earlier registration. ReleasePreviewResources removes it and closes the
                    // package.
                    string packageUri =
                        $"memorystream://{Guid.NewGuid():N}.xps";

                    var uri = new Uri(packageUri);

                    System.IO.Packaging.PackageStore
                        .AddPackage(uri, package);
                    _activeXpsPackage = package;
                    _activeXpsPackageUri = uri;

                    _activeXpsDoc =
                        new XpsDocument(
                            package,
                            System.IO.Packaging.CompressionOption.NotCompressed,
                            packageUri);

                    // The sequence and its paginator are kept for RenderNextXpsPageBatchAsync,
                    // which reads pages from them on the dispatcher.
                    _xpsSequence =
                        _activeXpsDoc.GetFixedDocumentSequence();

                    _xpsTotalPages =
                        _xpsSequence.DocumentPaginator.PageCount;
                });

                _logger.WriteLog($"[XPS] Total Pages = {_xpsTotalPages}");

                // A document with no pages returns without navigating, so the browser keeps
                // whatever it showed before.
                if (_xpsTotalPages <= 0)
                    return;

                // Only two pages are rendered up front for a quick first display; later batches
                // requested by the shell script are five pages.
                string firstBatch =
                    await RenderNextXpsPageBatchAsync(2, token);

                string shell =
                    BuildLazyXpsPageShell(
                        firstBatch,
                        _xpsTotalPages);

                // The shell is written to disk and opened by file URI, so the browser loads a
                // local page that refers to the PNGs in the same folder.
                string shellFile =
                    Path.Combine(
                        _previewTempFolder,
                        "shell.html");

                await File.WriteAllTextAsync(
                    shellFile,
                    shell,
                    Encoding.UTF8,
                    token);

                // Waits for LoadCompleted for up to 60 seconds; a timeout is caught by the general
                // handler above and only logged.
                await NavigatePreviewAndWaitAsync(
                    shellFile,
                    token);
            }
            catch (OperationCanceledException)
            {
                _logger.WriteLog("[XPS] Cancelled");
            }
            catch (Exception ex)
            {
                _logger.WriteLog("[XPS] ERROR : " + ex);
            }
        }

        /// <summary>
        /// Validates an OXPS file, counts its pages with Aspose.Page, renders the first pages to
        /// PNG, writes the lazy shell and navigates to it; on cancellation or error it cleans up
        /// the temp folder and rethrows to the caller.
        /// </summary>
        private async Task LoadOxpsPreviewLazyAsync(
    string path,
    CancellationToken token)
        {
            try
            {
                token.ThrowIfCancellationRequested();

                if (!File.Exists(path))
                {
                    throw new FileNotFoundException(
                        "OXPS file not found.",
                        path);
                }

                _currentOxpsPath = path;
                _xpsPageCursor = 0;
                _xpsTotalPages = 0;

                // Any PDF document from an earlier OXPS preview is disposed before a new preview
                // starts.
                _oxpsPdfDocument?.Dispose();

                _oxpsPdfDocument = null;

                // The previous temp folder is deleted synchronously; a failure is only logged so
                // the new preview can still go ahead.
                if (!string.IsNullOrWhiteSpace(_previewTempFolder)
                    && Directory.Exists(_previewTempFolder))
                {
                    try
                    {
                        Directory.Delete(_previewTempFolder, true);
                    }
                    catch (Exception cleanupEx)
                    {
                        _logger.WriteLog(
                            "[OXPS] Previous temp cleanup failed: " + cleanupEx);
                    }
                }

                _previewTempFolder =
                    Path.Combine(
                        Path.GetTempPath(),
                        "OxpsPreview_" + Guid.NewGuid().ToString("N"));

                Directory.CreateDirectory(_previewTempFolder);

                token.ThrowIfCancellationRequested();

                await Task.Run(() =>
                {
                    token.ThrowIfCancellationRequested();

                    using (var fs = new FileStream(
                        path,
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.Read))
                    {
                        // OXPS files are ZIP packages and ZIP files start with the bytes "PK"
                        // (0x50 0x4B); a file shorter than two bytes or with other leading bytes
                        // is rejected here before Aspose opens it.
                        byte[] header = new byte[2];
                        int read = fs.Read(header, 0, 2);

                        if (read != 2 || header[0] != 0x50 || header[1] != 0x4B)
                        {
                            throw new InvalidDataException(
                                "File is not a valid OXPS document. The file signature is invalid.");
                        }
                    }
                }, token);

                token.ThrowIfCancellationRequested();

                // The page count is read on a pool thread with a document that is disposed at
                // once; each later batch opens the file again.
                _xpsTotalPages = await Task.Run(() =>
                {
                    token.ThrowIfCancellationRequested();

                    using (var xpsDoc = new Aspose.Page.XPS.XpsDocument(path))
                    {
                        token.ThrowIfCancellationRequested();
                        return xpsDoc.TotalPageCount;
                    }
                }, token);

                _logger.WriteLog($"[OXPS] Total Pages = {_xpsTotalPages}");

                // Unlike the XPS path, an empty document is an error here and goes through cleanup
                // and rethrow.
                if (_xpsTotalPages <= 0)
                {
                    throw new InvalidOperationException(
                        "OXPS contains no pages.");
                }

                token.ThrowIfCancellationRequested();

                // At most two pages for the first view; a one-page document renders just page 1.
                int firstBatchCount =
                    Math.Min(2, _xpsTotalPages);

                string firstBatch =
                    await RenderOxpsPagesDirectAsync(
                        path,
                        1,
                        firstBatchCount,
                        token);

                token.ThrowIfCancellationRequested();

                // The cursor is set only after rendering succeeds, so the next batch starts at
                // page firstBatchCount + 1.
                _xpsPageCursor = firstBatchCount;

                string shell =
                    BuildLazyOxpsPageShell(
                        firstBatch,
                        _xpsTotalPages);

                token.ThrowIfCancellationRequested();

                string shellFile =
                    Path.Combine(
                        _previewTempFolder,
                        "shell.html");

                await File.WriteAllTextAsync(
                    shellFile,
                    shell,
                    Encoding.UTF8,
                    token);

                token.ThrowIfCancellationRequested();

                // The browser is touched only through the dispatcher; unlike the XPS path this
                // navigation is not awaited until LoadCompleted.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    token.ThrowIfCancellationRequested();

                    PreviewBrowser.ObjectForScripting =
                        new PreviewScriptBridge(this);

                    PreviewBrowser.Navigate(new Uri(shellFile));

                    PreviewPlaceholder.Visibility =
                        Visibility.Collapsed;
                });

                _logger.WriteLog(
                    "[OXPS] Direct OXPS preview loaded successfully.");
            }
            catch (OperationCanceledException)
            {
                _logger.WriteLog("[OXPS] Preview cancelled.");
                // Cleanup deletes the temp folder and resets the counters before the exception
                // reaches FilesListView_SelectionChanged, which logs it.
                CleanupOxpsPreview();
                throw;
            }
            catch (Exception ex)
            {
                _logger.WriteLog("[OXPS] Preview ERROR: " + ex);
                CleanupOxpsPreview();
                throw;
            }
        }

        /// <summary>
        /// Renders a 1-based page range to PNG files in the temp folder on a pool thread and
        /// returns the matching HTML; the range is clamped to _xpsTotalPages, so start 6 and count
        /// 5 with 8 pages renders pages 6, 7 and 8.
        /// </summary>
        private async Task<string> RenderOxpsPagesDirectAsync(
    string path,
    int startPage,
    int count,
    CancellationToken token)
        {
            return await Task.Run(() =>
            {
                token.ThrowIfCancellationRequested();

                // A zero or negative count, or a start past the last page, yields an empty string
                // and no files.
                if (count <= 0)
                    return string.Empty;

                int endPage = Math.Min(startPage + count - 1,
                                       _xpsTotalPages);

                if (startPage > endPage)
                    return string.Empty;

                int[] pageNumbers =
                    Enumerable.Range(startPage,
                        endPage - startPage + 1).ToArray();

                using (var xpsDoc =
                    new Aspose.Page.XPS.XpsDocument(path))
                {
                    token.ThrowIfCancellationRequested();

                    var pngOptions =
                        new Aspose.Page.XPS.Presentation.Image.PngSaveOptions
                        {
                            Resolution = 120,
                            PageNumbers = pageNumbers
                        };

                    token.ThrowIfCancellationRequested();

                    // The result is indexed by document and then by page, so the two loops below
                    // flatten every document's pages into one run.
                    byte[][][] images =
                        xpsDoc.SaveAsImageBytes(pngOptions);

                    token.ThrowIfCancellationRequested();

                    StringBuilder html =
                        new StringBuilder();

                    int index = 0;

                    foreach (var documentPages in images)
                    {
                        foreach (var imageBytes in documentPages)
                        {
                            token.ThrowIfCancellationRequested();

                            // Empty image entries are skipped; pageNo is startPage plus the count
                            // of images written so far.
                            if (imageBytes == null ||
                                imageBytes.Length == 0)
                            {
                                continue;
                            }

                            int pageNo =
                                startPage + index;

                            // Six-digit names such as page_000012.png; the src is relative, so it
                            // resolves against shell.html in the same folder.
                            string imageName =
                                $"page_{pageNo:D6}.png";

                            string imagePath =
                                System.IO.Path.Combine(
                                    _previewTempFolder,
                                    imageName);

                            File.WriteAllBytes(
                                imagePath,
                                imageBytes);

                            // Each page becomes a div carrying its page number in data-page and an
                            // image with lazy loading.
                            html.AppendLine(
    $@"<div class=""xps-page"" data-page=""{pageNo}"">" +
    $@"<img src=""{imageName}"" alt=""Page {pageNo}"" loading=""lazy"" />" +
    $@"</div>");

                            index++;
                        }
                    }

                    _logger.WriteLog(
                        $"[OXPS] Direct rendered pages {startPage}-{endPage}. " +
                        $"Requested = {pageNumbers.Length}, " +
                        $"Rendered = {index}");

                    return html.ToString();
                }
            }, token);
        }

        /// <summary>
        /// Builds the OXPS shell page from a plain verbatim string, so its CSS and script use
        /// single braces and the first batch is put in by string replacement of __INITIAL_BATCH__.
        /// </summary>
        private string BuildLazyOxpsPageShell(
    string initialBatchHtml,
    int totalPages)
        {
            string html = @"
<!DOCTYPE html>
<html>

<head>

<meta charset='utf-8'/>

<meta http-equiv='X-UA-Compatible'
      content='IE=edge'/>

<style>

html,
body {
    margin: 0;
    padding: 0;

    width: 100%;
    min-height: 100%;

    overflow-x: auto;
    overflow-y: auto;

    background: #f5f5f5;
}

.viewer {
    min-width: max-content;
    width: max-content;

    margin: 0 auto;
    padding: 0;
}

.image-page {
    margin: 0 auto;
    padding: 10px;

    display: flex;
    justify-content: center;
    align-items: flex-start;

    width: max-content;
    box-sizing: border-box;
}

.image-page img {
    display: block;

    max-width: none;
    width: auto;
    height: auto;

    margin: 0;
    padding: 0;

    vertical-align: top;

    image-rendering: auto;

    user-select: none;
    -webkit-user-select: none;
    -webkit-user-drag: none;

    border: 0;
    outline: none;
}

</style>

</head>

<body>

<div class='viewer' id='viewer'>

__INITIAL_BATCH__

</div>


<div id='endOfDoc'
     style='
        display:none;
        text-align:center;
        color:#94a3b8;
        font-family:Segoe UI;
        padding:20px;
     '>

    End of document

</div>


<script>

(function() {

    var loading = false;
    var done = false;

   


    // ------------------------------------------------------------
    // Check whether user is near bottom
    // ------------------------------------------------------------
    var THRESHOLD_PX = 1600;

function nearBottom() {

    var scrollTop =
        window.pageYOffset ||
        document.documentElement.scrollTop ||
        0;

    var scrollBottom =
        scrollTop +
        window.innerHeight;

    var docHeight =
        Math.max(
            document.body.scrollHeight,
            document.documentElement.scrollHeight,
            document.body.offsetHeight,
            document.documentElement.offsetHeight
        );

    return scrollBottom >=
           (docHeight - THRESHOLD_PX);
}


    // ------------------------------------------------------------
    // Request next batch from C#
    // ------------------------------------------------------------
    function requestMore() {

        if (loading || done)
            return;

        if (!nearBottom())
            return;

        loading = true;

        try {

            window.external.RequestNextOxpsPage();

        }
        catch (e) {

            loading = false;

            console.error(
                'RequestNextOxpsPage error:',
                e
            );

        }
    }


    // ------------------------------------------------------------
    // Called by C# after batch is appended
    // ------------------------------------------------------------
    window.__onBatchAppended = function() {

        loading = false;

        requestMore();
    };


    // ------------------------------------------------------------
    // Called by C# when all pages are loaded
    // ------------------------------------------------------------
    window.__onAllPagesLoaded = function() {

        loading = false;

        done = true;

        var el =
            document.getElementById(
                'endOfDoc'
            );

        if (el) {

            el.style.display = 'block';

        }
    };


    // ------------------------------------------------------------
    // Append pages received from C#
    // ------------------------------------------------------------
    window.appendPages = function(base64Html) {

        try {

            var html =
                decodeURIComponent(
                    escape(
                        window.atob(base64Html)
                    )
                );

            var viewer =
                document.getElementById(
                    'viewer'
                );

            if (!viewer)
                return;

            var tempDiv =
                document.createElement(
                    'div'
                );

            tempDiv.innerHTML = html;

            while (tempDiv.firstChild) {

                viewer.appendChild(
                    tempDiv.firstChild
                );
            }

        }
        catch (e) {

            console.error(
                'appendPages error:',
                e
            );

        }
    };


    // ------------------------------------------------------------
    // Scroll listener
    // ------------------------------------------------------------
    window.addEventListener(
        'scroll',
        requestMore,
        { passive: true }
    );


    // ------------------------------------------------------------
    // Resize listener
    // ------------------------------------------------------------
    window.addEventListener(
        'resize',
        requestMore
    );


    // ------------------------------------------------------------
    // Initial check
    // If first 5 pages don't fill viewport,
    // automatically request another batch.
    // ------------------------------------------------------------
    setTimeout(
        requestMore,
        300
    );

})();

</script>

</body>

</html>";


            html = html.Replace(
                "__PAGE_VIEWER_CSS__",
                PageViewerCss()
            );

            // A null first batch is replaced with an empty string so the placeholder text never
            // appears in the page.
            html =
            html.Replace(
                "__INITIAL_BATCH__",
                initialBatchHtml ?? string.Empty);

            return html;
        }


        /// <summary>
        /// Disposes the OXPS PDF document and deletes the temp folder in separate try blocks so a
        /// failure in one does not skip the other; the finally block resets the folder, PDF path
        /// and page counters even when deletion fails.
        /// </summary>
        private void CleanupOxpsPreview()
        {
            try
            {
                _oxpsPdfDocument?.Dispose();
                _oxpsPdfDocument = null;
            }
            catch (Exception ex)
            {
                _logger.WriteLog("[OXPS] PDF dispose failed: " + ex);
            }

            try
            {
                if (!string.IsNullOrWhiteSpace(_previewTempFolder) &&
                    Directory.Exists(_previewTempFolder))
                {
                    Directory.Delete(_previewTempFolder, true);
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog("[OXPS] Temp folder cleanup failed: " + ex);
            }
            finally
            {
                _previewTempFolder = null;
                _oxpsPreviewPdfPath = null;
                _xpsPageCursor = 0;
                _xpsTotalPages = 0;
            }
        }

        /// <summary>
        /// Renders the next five OXPS pages and hands them to the page script: an empty result
        /// calls __onAllPagesLoaded, which stops further requests and shows "End of document";
        /// otherwise appendPages adds the pages and __onBatchAppended clears the loading flag and
        /// checks again, so short pages keep pulling batches until the window is filled.
        /// </summary>
        public async Task LoadNextLazyOxpsPageBatchAsync()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_currentOxpsPath))
                {
                    _logger.WriteLog(
                        "[OXPS] Cannot load next batch. Current OXPS path is empty.");
                    return;
                }

                // Uses CancellationToken.None, so a batch is not tied to _previewCts; after
                // ReleasePreviewResources the null temp folder makes the renderer return an empty
                // string.
                string html =
                    await RenderNextOxpsPageBatchAsync(
                        _currentOxpsPath,
                        batchSize: 5,
                        CancellationToken.None);

                if (string.IsNullOrEmpty(html))
                {
                    PreviewBrowser.InvokeScript(
                        "eval",
                        new object[]
                        {
                    "window.__onAllPagesLoaded();"
                        });

                    return;
                }

                // The HTML is passed as UTF-8 Base64 so it travels as one plain ASCII argument;
                // the script reverses it with atob, escape and decodeURIComponent.
                string base64 =
                    Convert.ToBase64String(
                        Encoding.UTF8.GetBytes(html));

                PreviewBrowser.InvokeScript(
                    "appendPages",
                    new object[] { base64 });

                PreviewBrowser.InvokeScript(
                    "eval",
                    new object[]
                    {
                "window.__onBatchAppended();"
                    });
            }
            catch (Exception ex)
            {
                _logger.WriteLog(
                    "LoadNextLazyOxpsPageBatchAsync Error "
                    + ex);
            }
        }

        /// <summary>
        /// Renders the next OXPS batch under _xpsPageLock; with 8 pages, cursor 2 and batch 5 it
        /// renders pages 3 to 7 and sets the cursor to 7, the next call renders page 8, and the
        /// call after that returns an empty string.
        /// </summary>
        private async Task<string> RenderNextOxpsPageBatchAsync(
    string path,
    int batchSize,
    CancellationToken token)
        {
            // The lock is taken before the try so Release in the finally block runs only when the
            // wait succeeded.
            await _xpsPageLock.WaitAsync(token);

            try
            {
                if (string.IsNullOrWhiteSpace(path) || !System.IO.File.Exists(path))
                {
                    return string.Empty;
                }

                if (string.IsNullOrWhiteSpace(_previewTempFolder))
                {
                    return string.Empty;
                }

                if (_xpsPageCursor >= _xpsTotalPages)
                {
                    return string.Empty;
                }

                int startPage = _xpsPageCursor + 1;
                int remaining = _xpsTotalPages - _xpsPageCursor;
                int count = Math.Min(batchSize, remaining);

                token.ThrowIfCancellationRequested();

                string html = await RenderOxpsPagesDirectAsync(
                    path,
                    startPage,
                    count,
                    token);

                token.ThrowIfCancellationRequested();

                // The cursor advances only after a successful render, so a batch that throws is
                // requested again from the same page.
                _xpsPageCursor += count;

                return html;
            }
            finally
            {
                _xpsPageLock.Release();
            }
        }

        /// <summary>
        /// Shared stylesheet for the XPS shell: a centred column of white page cards, a page-number
        /// badge in each card's corner and a faded line between pages.
        /// </summary>
        private static string PageViewerCss() => @"
html,body { margin:0; padding:0; background:#eef1f6; font-family:'Segoe UI', Arial, sans-serif; overflow-x:hidden; overflow-y:auto; scroll-behavior:smooth; color:#222; }
.viewer { display:flex; flex-direction:column; align-items:center; padding:40px 0; gap:18px; max-width:100vw; }
.page { max-width:calc(100vw - 40px); overflow-x:auto; overflow-y:hidden; background:#fff; border-radius:12px; border:1px solid #e6eaf0; box-shadow:0 6px 20px rgba(0,0,0,0.10); position:relative; box-sizing:border-box; margin:0 auto; }
.page:hover { transform: translateY(-2px); box-shadow: 0 10px 28px rgba(0,0,0,0.12); }
.page-number { position:absolute; top:10px; right:12px; background:rgba(0,0,0,0.7); color:#fff; font-size:11px; padding:4px 10px; border-radius:20px; z-index:10; }
.splitter { width: 900px; max-width: 100%; height: 18px; display: flex; justify-content: center; align-items: center; }
.splitter::before { content: ''; width: 80%; height: 2px; background: linear-gradient(to right, transparent, #9aa4b2, transparent); }
.image-page { display:flex; justify-content:flex-start; align-items:flex-start; padding:20px; width:max-content; }
.image-page img { max-width:none; height:auto; display:block; border-radius:10px; box-shadow:0 8px 20px rgba(0,0,0,0.12); background:white; }
::-webkit-scrollbar { width:10px; height:10px; }
::-webkit-scrollbar-thumb { background:#c1c7d0; border-radius:10px; }";

        /// <summary>
        /// Renders the next XPS pages under _xpsPageLock: each page is drawn on the dispatcher into
        /// a RenderTargetBitmap, encoded to PNG, written to the temp folder on a pool thread and
        /// wrapped by AddPage.
        /// </summary>
        private async Task<string> RenderNextXpsPageBatchAsync(int batchSize, CancellationToken token)
        {
            await _xpsPageLock.WaitAsync(token);

            try
            {
                if (_xpsSequence == null) return string.Empty;
                if (string.IsNullOrWhiteSpace(_previewTempFolder)) return string.Empty;

                int start = _xpsPageCursor;
                // Clamps to the page count; with 7 pages, cursor 5 and batch 5 it renders indexes
                // 5 and 6, labelled "Page 6 / 7" and "Page 7 / 7".
                int end = Math.Min(_xpsTotalPages, start + batchSize);

                if (start >= end) return string.Empty;

                StringBuilder html = new StringBuilder();

                for (int i = start; i < end; i++)
                {
                    token.ThrowIfCancellationRequested();

                    // Pages and their visuals belong to the UI thread's dispatcher, so all
                    // paginator work runs there at Background priority, which lets input and
                    // layout go first.
                    byte[] pngBytes =
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            var paginator = _xpsSequence.DocumentPaginator;
                            var page = paginator.GetPage(i);

                            // At 96 DPI one device-independent unit is one pixel, so a page 816.5
                            // units wide gives an 817-pixel bitmap; zero or negative sizes are
                            // raised to 1.
                            int width = (int)Math.Ceiling(page.Size.Width);
                            int height = (int)Math.Ceiling(page.Size.Height);

                            if (width <= 0) width = 1;
                            if (height <= 0) height = 1;

                            var rtb =
                                new RenderTargetBitmap(
                                    width,
                                    height,
                                    96,
                                    96,
                                    System.Windows.Media.PixelFormats.Pbgra32);

                            rtb.Render(page.Visual);

                            // The page is disposed once its visual has been drawn, because the
                            // bitmap already holds the pixels.
                            page.Dispose();

                            var encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(rtb));

                            using var ms = new MemoryStream();
                            encoder.Save(ms);

                            return ms.ToArray();
                        },
                        System.Windows.Threading.DispatcherPriority.Background);

                    // Names are unpadded here, e.g. page_1.png for index 0.
                    string imagePath =
                        Path.Combine(_previewTempFolder, $"page_{i + 1}.png");

                    await Task.Run(() =>
                    {
                        File.WriteAllBytes(imagePath, pngBytes);
                    }, token);

                    // The image src is an absolute file URI, so it does not depend on where the
                    // shell page lives.
                    string uri = new Uri(imagePath).AbsoluteUri;

                    html.Append(
                        AddPage(
                            "<div class='image-page'>\r\n" +
                            "<img loading='lazy'\r\n" +
                            "     src='" + uri + "'/>\r\n" +
                            "</div>",
                            i + 1,
                            _xpsTotalPages));
                }

                // Set after the loop, so a cancellation part-way leaves the cursor unchanged and
                // the same pages are rendered again next time.
                _xpsPageCursor = end;

                return html.ToString();
            }
            finally
            {
                _xpsPageLock.Release();
            }
        }

        /// <summary>
        /// Wraps page content in a card with a badge; a positive total gives "Page 3 / 10", a total
        /// of zero gives just "Page 3", and a splitter div follows each card.
        /// </summary>
        private string AddPage(string content, int pageNo, int totalPages = 0)
        {
            try
            {
                string pageText = totalPages > 0
                    ? $"Page {pageNo} / {totalPages}"
                    : $"Page {pageNo}";

                return $@"
<div class='page'>
    <div class='page-number'>{pageText}</div>
    {content}
</div>
<div class='splitter'></div>";
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"AddPage Error: {ex}");
                return string.Empty;
            }
        }
        /// <summary>
        /// Same protocol as LoadNextLazyOxpsPageBatchAsync, with five XPS pages per batch drawn
        /// from the shared cursor.
        /// </summary>
        public async Task LoadNextLazyXpsPageBatchAsync()
        {
            try
            {
                string html =
                    await RenderNextXpsPageBatchAsync(
                        5,
                        CancellationToken.None);

                if (string.IsNullOrEmpty(html))
                {
                    PreviewBrowser.InvokeScript(
                        "eval",
                        new object[]
                        {
                    "window.__onAllPagesLoaded();"
                        });

                    return;
                }

                string base64 =
                    Convert.ToBase64String(
                        Encoding.UTF8.GetBytes(html));

                PreviewBrowser.InvokeScript(
                    "appendPages",
                    new object[] { base64 });

                PreviewBrowser.InvokeScript(
                    "eval",
                    new object[]
                    {
                "window.__onBatchAppended();"
                    });
            }
            catch (Exception ex)
            {
                _logger.WriteLog(
                    "LoadNextLazyXpsPageBatchAsync Error "
                    + ex);
            }
        }

        /// <summary>
        /// Builds the XPS shell as an interpolated string, so every literal CSS and script brace is
        /// doubled; the rules after PageViewerCss override its margins and scrolling. The script
        /// asks for more pages when the bottom of the window comes within 900 px of the document
        /// end, e.g. with a 5000 px document and an 800 px window once scrollTop reaches 3300; the
        /// loading flag prevents overlapping requests and a 300 ms timer makes a first check
        /// without scrolling.
        /// </summary>
        private string BuildLazyXpsPageShell(
    string initialBatchHtml,
    int totalPages)
        {
            return $@"
<!DOCTYPE html>
<html>
<head>

<meta charset='utf-8'/>
<meta http-equiv='X-UA-Compatible' content='IE=edge'/>

<style>

{PageViewerCss()}

html, body {{margin: 0;
    padding: 0;
    overflow-x: auto;
    overflow-y: auto;
}}

.viewer {{min-width: max-content;}}


</style>

</head>

<body>


<div class='viewer' id='viewer'>

{initialBatchHtml}

</div>



<div id='endOfDoc'
style='display:none;
text-align:center;
color:#94a3b8;
font-family:Segoe UI;
padding:20px;'>

End of document

</div>



<script>

(function(){{


var loading = false;

var done = false;


var THRESHOLD_PX = 900;



function nearBottom()
{{

    var scrollBottom =
        (window.pageYOffset ||
         document.documentElement.scrollTop ||
         0)
         +
         window.innerHeight;



    var docHeight =
        Math.max(
            document.body.scrollHeight,
            document.documentElement.scrollHeight,
            document.body.offsetHeight,
            document.documentElement.offsetHeight
        );


    return scrollBottom >=
           (docHeight - THRESHOLD_PX);

}}



function requestMore()
{{

    if(loading || done)
        return;


    if(!nearBottom())
        return;


    loading = true;


    try
    {{

        window.external.RequestNextXpsPage();

    }}
    catch(e)
    {{

        loading = false;

    }}

}}




window.__onBatchAppended = function()
{{

    loading = false;

    requestMore();

}};



window.__onAllPagesLoaded = function()
{{

    loading = false;

    done = true;


    var el =
        document.getElementById(
            'endOfDoc');


    if(el)
        el.style.display='block';

}};




window.appendPages = function(base64Html)
{{

    try
    {{

        var html =
            decodeURIComponent(
                escape(
                    window.atob(base64Html)
                )
            );



        var viewer =
            document.getElementById(
                'viewer');



        if(viewer)
        {{

            var tempDiv =
                document.createElement(
                    'div');


            tempDiv.innerHTML = html;



            while(tempDiv.firstChild)
            {{

                viewer.appendChild(
                    tempDiv.firstChild);

            }}

        }}

    }}
    catch(e)
    {{

        console.error(
            'appendPages error:',
            e);

    }}

}};




window.addEventListener(
    'scroll',
    requestMore,
    {{passive:true}}
);



window.addEventListener(
    'resize',
    requestMore);



//
// Initial check
// If first 5 pages don't fill screen,
// automatically request more
//
setTimeout(
    requestMore,
    300);



}})();

</script>


</body>

</html>";
        }
        #endregion
        #region Memory Management
        /// <summary>
        /// Blanks the browser and then forces a blocking, compacting full collection and waits for
        /// finalizers; it touches PreviewBrowser, so it has to run on the UI thread.
        /// </summary>
        private void ClearPreviewMemory()
        {
            try
            {
                // Empty document only
                PreviewBrowser.NavigateToString(
                    "<html><body></body></html>");

                // Release unused pages
                GC.Collect(
                    GC.MaxGeneration,
                    GCCollectionMode.Forced,
                    blocking: true,
                    compacting: true);

                GC.WaitForPendingFinalizers();

                _logger.WriteLog(
                    "Preview memory cleanup completed.");
            }
            catch (Exception ex)
            {
                _logger.WriteLog(
                    $"Memory cleanup error: {ex}");
            }
        }

        #endregion
        #region UI updateor for loading
        /// <summary>
        /// Shows a set of PNG streams as one HTML page with each image embedded as a Base64 data
        /// URI, so no temp files are needed; a null or empty list returns without touching the
        /// browser.
        /// </summary>
        private async Task UpdatePreviewContainerUi(
    List<MemoryStream> pageImages)
        {
            if (pageImages == null || pageImages.Count == 0)
                return;

            // ------------------------------------------------
            // Build HTML on background thread
            // ------------------------------------------------
            string htmlContent =
                await Task.Run(() =>
                {
                    StringBuilder contentBuilder =
                        new StringBuilder();

                    contentBuilder.Append(@"
<html>
<head>
<style>
html,body
{
    margin:0;
    padding:0;
    background:#dfe3e8;
    font-family:'Segoe UI', Arial, sans-serif;
}
.viewer
{
    display:flex;
    flex-direction:column;
    align-items:center;
    justify-content:flex-start;
    width:100%;
    padding:25px 0;
}
.page
{
    background:white;
    width:88%;
    max-width:1100px;
    margin:0 auto 30px auto;
    padding:20px;
    box-shadow: 0 5px 20px rgba(0,0,0,0.25);
    border-radius:6px;
    display:flex;
    justify-content:center;
}
.page img
{
    width:100%;
    height:auto;
    display:block;
    margin:auto;
}
</style>
</head>
<body>
<div class='viewer'>
");

                    foreach (MemoryStream mem in pageImages)
                    {
                        // ToArray copies the whole buffer whatever the stream position; Base64
                        // then grows it by a third, so a 300 KB PNG adds about 400 KB of text.
                        byte[] imgBytes = mem.ToArray();

                        string imgBase64 =
                            Convert.ToBase64String(imgBytes);

                        contentBuilder.Append($@"
<div class='page'>
<img src='data:image/png;base64,{imgBase64}'/>
</div>
");
                    }

                    contentBuilder.Append(@"
</div>
</body>
</html>
");

                    return contentBuilder.ToString();

                });

            // ------------------------------------------------
            // WebBrowser MUST execute on UI thread
            // ------------------------------------------------
            try
            {
                // The HTML is built on a pool thread, but navigation must run on the dispatcher
                // that owns PreviewBrowser.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    PreviewBrowser.NavigateToString(htmlContent);

                    PreviewPlaceholder.Visibility =
                        Visibility.Collapsed;
                });
            }
            finally
            {
                // Dispose only AFTER render request
                foreach (MemoryStream mem in pageImages)
                {
                    try { mem.Dispose(); }
                    catch { }
                }

                // The streams are disposed and the caller's list emptied even if navigation
                // throws, so the caller cannot reuse them afterwards.
                pageImages.Clear();
            }

            // ------------------------------------------------
            // Cleanup
            // ------------------------------------------------
            GC.Collect(
                GC.MaxGeneration,
                GCCollectionMode.Forced,
                blocking: true,
                compacting: true);

            GC.WaitForPendingFinalizers();
        }


        #endregion

        #region File List View

        /// <summary>
        /// Starts a preview for the newly selected file: expired versions only see a message, demo
        /// versions are stopped at 50 previews, and otherwise the old preview is released and the
        /// loader matching the extension runs with a fresh cancellation token.
        /// </summary>
        private async void FilesListView_SelectionChanged(
    object sender,
    SelectionChangedEventArgs e)
        {
            int maxLimit = 50;

            // Expired demo
            if (m_ToolVersion == ToolVersion.VersionExpired)
            {
                System.Windows.Forms.MessageBox.Show(
                    "Your Demo Version has expired.\n\n" +
                    "To continue converting files and unlock all complete features, please purchase and activate a valid license key.",
                    ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Information
                );

                return;
            }

            // Demo + Expired
            if (m_ToolVersion == ToolVersion.Demo ||
                m_ToolVersion == ToolVersion.VersionExpired)
            {
                // The limit is checked before loading, so a stored count of 49 still allows a
                // preview and 50 brings up the buy prompt.
                if (!(DemoLimit.ReturnPreviewCount() < maxLimit))
                {
                    System.Windows.Forms.DialogResult result =
                        System.Windows.Forms.MessageBox.Show(
                            "Please buy a product license to view more files.\n\nDo you want to buy now?",
                            ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                            System.Windows.Forms.MessageBoxButtons.OKCancel,
                            System.Windows.Forms.MessageBoxIcon.Information
                        );

                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        // UseShellExecute lets the shell open the buy link with its default
                        // handler.
                        System.Diagnostics.Process.Start(
                            new System.Diagnostics.ProcessStartInfo
                            {
                                FileName = ApplicationConfig.GetObject.GetToolObject().GetBuyLink(),
                                UseShellExecute = true
                            });
                    }

                    return;
                }
            }

            // The loader shows and RootGrid and footer stay disabled until the finally block
            // re-enables them, whatever the outcome.
            ShowLoader("Loading Preview...");

            RootGrid.IsEnabled = false;
            footer.IsEnabled = false;

            try
            {
                // Old preview cleanup
                ReleasePreviewResources();

                // New token lifecycle
                _previewCts = new CancellationTokenSource();
                // ReleasePreviewResources on the next selection, or on removal of this file,
                // cancels this token.
                CancellationToken token = _previewCts.Token;

                if (FilesListView.SelectedItem is DocumentOprations.Models.FileItem fileItem)
                {
                    string path =
                        fileItem.FilePath;

                    string password =
                        fileItem.Password;

                    FileInfo fi =
                        new FileInfo(path);

                    // The full path is stored so ClearPreviewIfFileRemoved can compare it
                    // regardless of how the removed item's path is written.
                    _currentPreviewPath =
                             Path.GetFullPath(path);
                    // Lowercasing makes ".XPS" and ".OXPS" match; files with any other extension
                    // get no preview, though the placeholder below is still hidden.
                    string ext =
                        Path.GetExtension(path).ToLowerInvariant();

                    PreviewPlaceholder.Visibility =
                        Visibility.Collapsed;



                    // ==========================================
                    // OXPS / XPS
                    // ==========================================

                    if (ext == ".oxps")
                    {
                        await LoadOxpsPreviewLazyAsync(
                            path,
                            token);

                        // The demo count rises only when the OXPS load completes without throwing,
                        // since that loader rethrows on failure.
                        if (m_ToolVersion ==
                            ToolVersion.Demo)
                        {
                            DemoLimit.IncrementPreviewCount();
                        }
                    }
                    else if (ext == ".xps")
                    {
                        await LoadXpsPreviewLazyAsync(path, token);

                        // The XPS loader swallows its own errors, so the count rises here even
                        // when no page was shown.
                        if (m_ToolVersion ==
                            ToolVersion.Demo)
                        {
                            DemoLimit.IncrementPreviewCount();
                        }
                    }


                }
            }
            catch (OperationCanceledException)
            {
                // HideLoader runs again in finally; the second call does nothing.
                HideLoader();
                _logger.WriteLog("Preview operation was canceled.");
            }
            catch (Exception ex)
            {
                HideLoader();
                _logger.WriteLog($"FilesListView_SelectionChanged Error: {ex}");
            }
            finally
            {
                HideLoader();

                RootGrid.IsEnabled = true;
                footer.IsEnabled = true;
            }

        }



        #endregion


        #region File CheckBox


        /// <summary>
        /// Marking the tunnelling event handled stops the CheckBox's own toggle and keeps the click
        /// from selecting the list item, so ticking a box does not start a preview; the box is
        /// toggled by hand, and a null IsChecked stays null because negating a null bool? gives
        /// null.
        /// </summary>
        private void FileCheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            e.Handled = true;

            if (sender is CheckBox cb)
                cb.IsChecked = !cb.IsChecked;

        }
        #endregion
        #region Preview Browser


        /// <summary>
        /// Runs after every navigation, including NavigateToString, so it completes whichever
        /// navigation wait is pending without comparing e.Uri to _pendingPreviewUri.
        /// </summary>
        private void PreviewBrowser_LoadCompleted(
    object sender,
    NavigationEventArgs e)
        {
            SuppressScriptErrors(PreviewBrowser);

            try
            {
                PreviewBrowser.InvalidateVisual();
                PreviewBrowser.UpdateLayout();
                _logger.WriteLog($"Browser loaded: {e.Uri}");
            }
            catch (Exception ex)
            {
                _logger.WriteLog(ex.ToString());
                _logger.WriteLog($"Browser loaded: {e.Uri}");
            }
            HideLoader();

            // TrySetResult tolerates a source that is already completed, and the null check covers
            // navigations nobody is waiting on.
            _navTcs?.TrySetResult(true);
        }
        /// <summary>
        /// Returns UTF-8 Base64, the same encoding appendPages expects.
        /// </summary>
        private static string ToUtf8Base64(string html)
        {
            // For example "é" becomes the UTF-8 bytes C3 A9 and then "w6k=".
            return Convert.ToBase64String(
                System.Text.Encoding.UTF8.GetBytes(html));
        }


        /// <summary>
        /// Navigates the browser to a local HTML file and waits until LoadCompleted fires, the
        /// token is cancelled (OperationCanceledException) or 60 seconds pass (TimeoutException).
        /// </summary>
        private async Task NavigatePreviewAndWaitAsync(
    string htmlFile,
    CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            var uri = new Uri(htmlFile);

            // RunContinuationsAsynchronously keeps the awaiting code from running inline inside
            // the LoadCompleted handler when the result is set.
            var tcs =
                new TaskCompletionSource<bool>(
                    TaskCreationOptions.RunContinuationsAsynchronously);

            _pendingPreviewUri = uri;
            // The source is published before Navigate is called so a fast LoadCompleted cannot
            // arrive before there is anything to complete.
            _navTcs = tcs;

            try
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    token.ThrowIfCancellationRequested();

                    PreviewBrowser.ObjectForScripting =
                        new PreviewScriptBridge(this);

                    PreviewBrowser.Navigate(uri);

                    PreviewPlaceholder.Visibility =
                        Visibility.Collapsed;
                });

                await tcs.Task.WaitAsync(
                    TimeSpan.FromSeconds(60),
                    token);
            }
            finally
            {
                // Clears the fields only when they still hold this call's source, so a newer
                // navigation's wait is not wiped out.
                if (ReferenceEquals(_navTcs, tcs))
                {
                    _navTcs = null;
                    _pendingPreviewUri = null;
                }
            }
        }
        #endregion
        /// <summary>
        /// Clears the preview when the given item is the file on screen: a null item, an empty path
        /// or a different full path (compared case-insensitively) leaves the preview alone, and a
        /// path that GetFullPath rejects is caught and logged.
        /// </summary>
        public void ClearPreviewIfFileRemoved(
            DocumentOprations.Models.FileItem item)
        {
            try
            {
                if (item == null ||
                    string.IsNullOrWhiteSpace(item.FilePath))
                    return;

                if (!string.Equals(
                        Path.GetFullPath(item.FilePath),
                        _currentPreviewPath,
                        StringComparison.OrdinalIgnoreCase))
                    return;

                // Resources are released before the browser is blanked, and the OXPS path is
                // cleared so a later batch request finds no file to render.
                ReleasePreviewResources();
                _currentOxpsPath = null;
                PreviewBrowser.NavigateToString(
                    "<html><body></body></html>");

                PreviewPlaceholder.Visibility =
                    Visibility.Visible;

                _logger.WriteLog(
                    "Opened file removed. Preview cleared.");
            }
            catch (Exception ex)
            {
                _logger.WriteLog(
                    "ClearPreviewIfFileRemoved Error: "
                    + ex);
            }
        }
        /// <summary>
        /// Tears down the current preview: cancels the token, closes the XPS document, unregisters
        /// and closes its package, resets the counters and deletes the temp folder in the
        /// background, with each stage running even if an earlier close throws.
        /// </summary>
        private void ReleasePreviewResources()
        {
            try
            {
                // ------------------------------------------------
                // Cancel everything first
                // ------------------------------------------------
                try
                {
                    // Cancelling before disposing leaves tokens already handed to running loads in
                    // the cancelled state; the field stays null until
                    // FilesListView_SelectionChanged creates a new source.
                    _previewCts?.Cancel();
                    _previewCts?.Dispose();
                    _previewCts = null;
                }
                catch { }

                // ------------------------------------------------
                // Release XPS document
                // ------------------------------------------------
                try
                {
                    _activeXpsDoc?.Close();
                    // The package is removed from PackageStore before it is closed so the same URI
                    // is never left pointing at a closed package.
                    if (_activeXpsPackageUri != null)
                        System.IO.Packaging.PackageStore.RemovePackage(_activeXpsPackageUri);
                    _activeXpsPackage?.Close();
                }
                catch { }

                // The fields are cleared outside the try so they are reset even when closing
                // threw.
                _activeXpsDoc = null;
                _activeXpsPackage = null;
                _activeXpsPackageUri = null;
                _xpsSequence = null;

                // ------------------------------------------------
                // Capture folder before clearing
                // ------------------------------------------------
                string folder = _previewTempFolder;

                // Clearing the field before deleting makes any batch renderer that takes the lock
                // afterwards return an empty string instead of writing into a folder that is being
                // removed.
                _previewTempFolder = null;

                _lazyPageCursor = 0;
                _lazyTotalPages = 0;

                _xpsPageCursor = 0;
                _xpsTotalPages = 0;

                // ------------------------------------------------
                // FIRE AND FORGET DELETE
                // ------------------------------------------------
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    // Deletion runs on a pool thread; if files are still in use, the failure is
                    // only logged and the folder stays on disk.
                    _ = Task.Run(() =>
                    {
                        try
                        {
                            if (Directory.Exists(folder))
                                Directory.Delete(folder, true);
                        }
                        catch (Exception ex)
                        {
                            _logger.WriteLog(
                                "Temp delete failed : " + ex.Message);
                        }
                    });
                }

                // A forced full collection without blocking; unlike ClearPreviewMemory it neither
                // compacts nor waits for finalizers.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, false);
            }
            catch (Exception ex)
            {
                _logger.WriteLog(
                    "ReleasePreviewResources Error : "
                    + ex);
            }
        }
    }
}
