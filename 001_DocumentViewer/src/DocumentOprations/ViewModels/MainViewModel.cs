/*
 * Backs the file-list page: it holds the chosen files with their check states, adds files through
 * a file dialog, removes them, toggles selection, and moves on to the home page or the converter
 * page. The list comes from the caller and stays shared with it. Each file's IsSelected change is
 * routed through FileItem_PropertyChanged, which recomputes the select-all flag and rebuilds
 * SelectedFiles and SelectedPaths. AppSessionState is kept in step when files are removed or the
 * user returns home, and Demo and Trial editions are capped on conversion by a usage count and a
 * five-file limit. UpgradePopupViewModel reports the popup's chosen button through CloseAction.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DocumentOprations.Models;
using LicenseApi;
using Document_Viewer;
using Document_Viewer.Commands;
using Document_Viewer.Models;
using Document_Viewer.Services;
using Document_Viewer.ViewModels;
using Document_Viewer.Views;
using System.Xml.Linq;

namespace DocumentOprations.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Read from the configuration object on every binding access; nothing is cached.
        /// </summary>
        public string ToolName
        {
            get { return ApplicationConfig.GetObject.GetToolObject().GetToolName(); }
        }

        private ICollectionView _filesView;
        private readonly LogGenerator _logger;
        private readonly ToolVersion m_ToolVersion;
        public bool visible
        {
            get => _visible;
            set { _visible = value; OnPropertyChanged("visible"); }
        }
        public string NextBtn
        {
            get => _nextbtn;
            set { _nextbtn = value; OnPropertyChanged("NextBtn"); }
        }
        private bool _visible = true;
        private string _nextbtn = "Next";
        private bool _isAllSelected;
        private string _selectedPaths;
        private int _currentStep = 1; // default to page 1
        /// <summary>
        /// The constructor reassigns this get-only property, so the list ends up being the instance
        /// the caller passed in, and edits here are seen by the caller too.
        /// </summary>
        public ObservableCollection<FileItem> File { get; } = new ObservableCollection<FileItem>();
        /// <summary>
        /// Guards AddFiles against a second run while an earlier call is still awaiting file
        /// processing.
        /// </summary>
        private bool _isAddingFiles = false;
        private Visibility _upgradeButtonVisibility = Visibility.Visible;
        /// <summary>
        /// Rebuilt from File by UpdateSelectedPaths; it holds the same FileItem instances as File.
        /// </summary>
        public ObservableCollection<FileItem> SelectedFiles { get; } = new ObservableCollection<FileItem>();

        public MainViewModel(ObservableCollection<FileItem> selectedFiles, ToolVersion toolVersion)
        {
            try
            {
                m_ToolVersion = toolVersion;
                
                visible = true;
                // Only for tool index 31 is the button label tied to the edition: Demo and Trial
                // show "Upgrade", others "Next". For any other index the label keeps the "Next"
                // default from the field.
                if (ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 31)
                {
                    if (m_ToolVersion == ToolVersion.Demo || m_ToolVersion == ToolVersion.Trial)
                    {
                        NextBtn = "Upgrade";
                    }
                    else
                    {
                        NextBtn = "Next";
                    }
                }
                AddFilesCommand = new RelayCommand(AddFiles);
                _logger = new LogGenerator("MainwindowVm");
                // A null argument gives an empty list instead of failing later loops.
                File = selectedFiles ?? new ObservableCollection<FileItem>();
                // Every incoming file starts checked before the handlers are attached, so these
                // assignments do not reach FileItem_PropertyChanged.
                foreach (var file in File)
                    file.IsSelected = true;

                // Handlers are attached to the files present now; AddFiles attaches them to the
                // items it adds later.
                foreach (var file in File)
                    file.PropertyChanged += FileItem_PropertyChanged;
                m_dictForFolderSelection = new Dictionary<string, List<string>>();
                SelectAllCommand = new RelayCommand(o => ToggleSelectAllVisible());
                RemoveCommand = new RelayCommand(o => RemoveSelected());
                RemoveAllCommand = new RelayCommand(o => RemoveAllFiles());
                BackToHomeCommand = new RelayCommand(o => BackToHome());
                OpenConverterCommand = new RelayCommand(OpenConverterPage);
                // Opens the upgrade popup modally over the main window, passing the edition this
                // model was built with.
                ActivateCommand = new RelayCommand(o => new UpgradePopup(m_ToolVersion) { Owner = Application.Current.MainWindow }.ShowDialog());
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in MainViewModel constructor: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Acts on every file in File. Selection flips to checked if any file is unchecked,
        /// otherwise all are cleared: with three files of which two are checked, all three become
        /// checked; run again, all three are cleared. An empty list does nothing.
        /// </summary>
        private void ToggleSelectAllVisible()
        {
            try
            {
                var visibleFiles = File;
                if (!visibleFiles.Any())
                    return;

                bool newState = visibleFiles.Any(f => !f.IsSelected);
                foreach (var file in visibleFiles)
                    file.IsSelected = newState;

                UpdateIsAllSelectedState();
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in ToggleSelectAllVisible: " + ex.Message);
            }
        }
        /// <summary>
        /// Adds the lower-cased extension of each HomePageViewModel.FileTypes entry to the
        /// session's extension collection; it only adds, never removes. A failure is logged and
        /// AddFiles goes on to its own empty check.
        /// </summary>
        private void SyncSelectedExtensions()
        {
            try
            {
                foreach (var item in HomePageViewModel.FileTypes)
                {
                    AppSessionState._selectedExtensions.Add(item.Extension.ToLowerInvariant());
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"Error in SyncSelectedExtensions: {ex.Message}");
            }
        }
        /// <summary>
        /// Runs as async void from a command, so every exception is caught here instead of going
        /// back to a caller. The flow is: require extensions, show a multi-select dialog filtered
        /// by HomePageViewModel.BuildFilter, drop paths already listed, process the rest in
        /// parallel, then append the successful results.
        /// </summary>
        private async void AddFiles()
        {
            // A second call while one is running returns at once; the finally block clears the
            // flag on every exit path, including the early returns.
            if (_isAddingFiles) return;
            _isAddingFiles = true;

            try
            {
                SyncSelectedExtensions();
                if (AppSessionState._selectedExtensions == null || AppSessionState._selectedExtensions.Count == 0)
                {
                    MessageBox.Show("Please select at least one file extension.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                var dialog = new OpenFileDialog
                {
                    Multiselect = true,
                    Filter = HomePageViewModel.BuildFilter()
                };

                if (dialog.ShowDialog() != true)
                    return;

                // Paths are made absolute and de-duplicated case-insensitively, so "C:\Docs\a.pdf"
                // and "c:\docs\A.PDF" count as one file.
                var selectedFiles = dialog.FileNames
                    .Select(Path.GetFullPath)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

                // Existing entries with a blank path are left out, and the rest are normalized the
                // same way so they compare equal to the dialog's paths.
                var existingPaths = new HashSet<string>(
                    File.Where(x => x != null && !string.IsNullOrWhiteSpace(x.FilePath))
                        .Select(x => Path.GetFullPath(x.FilePath)),
                    StringComparer.OrdinalIgnoreCase);

                var newFiles = selectedFiles
                    .Where(path => !existingPaths.Contains(path))
                    .ToList();

                // Reached when every chosen path is already listed; nothing is processed.
                if (newFiles.Count == 0)
                {
                    MessageBox.Show("All selected files have already been added.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Yields once before processing starts, so the rest of the method runs as a later
                // continuation instead of inside the command call.
                await Task.Yield();
                // Each path is processed by its own task; an exception is logged with the path and
                // turned into a null result, so one bad file does not fail Task.WhenAll for the
                // others.
                var tasks = newFiles.Select(async path =>
                {
                    try
                    {
                        return await HomePageViewModel.ProcessSingleFileAsync(path);
                    }
                    catch (Exception ex)
                    {
                        _logger.WriteLog($"Error processing file '{path}': {ex}");
                        return null;
                    }
                });

                // WhenAll returns results in the order of newFiles, so files are appended in
                // dialog order.
                var processedItems = await Task.WhenAll(tasks);
                foreach (var item in processedItems)
                {
                    // Failed files and results without a path are dropped silently; only the log
                    // holds the reason.
                    if (item == null || string.IsNullOrWhiteSpace(item.FilePath))
                    {
                        continue;
                    }

                    var itemPath = Path.GetFullPath(item.FilePath);
                    // The returned item's own path is checked again and recorded, so two results
                    // resolving to the same full path add only the first.
                    if (!existingPaths.Add(itemPath))
                    {
                        continue;
                    }

                    // New items get the same handler as the constructor's files, so their check
                    // changes update the select-all state.
                    item.PropertyChanged += FileItem_PropertyChanged;
                    File.Add(item);
                }
                // Recomputed because the new items keep whatever IsSelected value processing gave
                // them.
                UpdateIsAllSelectedState();
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in AddFiles: " + ex?.ToString());
                MessageBox.Show(
                    "An error occurred while adding files. Please check the log.",
                    ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                _isAddingFiles = false;
            }
        }
        public Dictionary<string, List<string>> m_dictForFolderSelection { get; }

        /// <summary>
        /// Gets or sets the current wizard step (e.g. 1, 2, 3).
        /// </summary>
        public int CurrentStep
        {
            get => _currentStep;
            set
            {
                if (SetProperty(ref _currentStep, value))
                {

                }
            }
        }

        public bool IsFilesEmpty => File.Count == 0;

        /// <summary>
        /// The setter is the path for the select-all check box: a real change is pushed to every
        /// file, and each file whose IsSelected changes then goes through FileItem_PropertyChanged.
        /// Code that only mirrors the files' state writes _isAllSelected directly, as
        /// UpdateIsAllSelectedState does.
        /// </summary>
        public bool IsAllSelected
        {
            get => _isAllSelected;
            set
            {
                if (SetProperty(ref _isAllSelected, value))
                {
                    foreach (var f in File)
                        if (f.IsSelected != value) f.IsSelected = value;
                }
            }
        }
        public Visibility UpgradeButtonVisibility
        {
            get => _upgradeButtonVisibility;
            set
            {
                _upgradeButtonVisibility = value;
                OnPropertyChanged("UpgradeButtonVisibility");
            }
        }

        public ICommand SelectAllCommand { get; }
        public ICommand RemoveCommand { get; }
        public ICommand RemoveAllCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand AddFilesCommand { get; }
        public ICommand ActivateCommand { get; }
        public ICommand BackToHomeCommand { get; }
        public ICommand OpenConverterCommand { get; }
        public ICollectionView FilesView => _filesView;
        /// <summary>
        /// After a Yes, both selection lists are emptied and the main window is found or created
        /// and shown with the home page object. Any other answer leaves everything unchanged.
        /// Errors are shown to the user as the raw exception message rather than logged.
        /// </summary>
        private void BackToHome()
        {
            try
            {
                var result = MessageBox.Show(
                       "Are you sure you want to go back to the Home page?",
                       ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                       MessageBoxButton.YesNo,
                       MessageBoxImage.Question);

                if (result != MessageBoxResult.Yes)
                {
                    return;
                }

                SelectedFiles.Clear();
                if (AppSessionState.SelectedFiles != null)
                {
                    AppSessionState.SelectedFiles.Clear();
                }

                // Dispatcher.Invoke runs the window work on the UI thread and waits for it to
                // finish.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var existingWindow = Application.Current.Windows.OfType<ProgramMainWindow>().FirstOrDefault();
                    if (existingWindow == null)
                    {
                        existingWindow = new ProgramMainWindow();
                        // A window created here gets the shared closing handler before it is
                        // shown.
                        existingWindow.Closing += (s, args) => Document_Viewer.Services.WindowCloseHelper.Window_Closing(s, args);
                        existingWindow.Show();
                    }

                    if (existingWindow.WindowState == WindowState.Minimized)
                        existingWindow.WindowState = WindowState.Normal;

                    existingWindow.OpenPage(GetHomeObject.HomeViewObject);
                    existingWindow.Activate();
                    // Turning Topmost on and then off lifts the window above others without
                    // keeping it pinned there.
                    existingWindow.Topmost = true;
                    existingWindow.Topmost = false;
                });

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Gate for OpenConverterPage, compared case-insensitively with each file's Extension
        /// including the leading dot, so ".PDF" matches ".pdf" while "pdf" without the dot does
        /// not.
        /// </summary>
        private static readonly HashSet<string> AllowedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".pdf",".dotm", ".docx", ".doc", ".dot", ".dotx",
            ".docm",".xls", ".xlsx", ".xlsm", ".xltx", ".xlsb", ".xlt", ".xltm",".jpg",
            ".jpeg",".png", ".bmp", ".gif", ".svg", ".webp", ".oxps",
            ".tif", ".tiff", ".odt", ".ods", ".csv", ".epub",
            ".ppt", ".pptx", ".rtf",".txt", ".tsv",".ico",".xps",
        };
        public string SelectedPaths
        {
            get => _selectedPaths;
            set => SetProperty(ref _selectedPaths, value);
        }

        /// <summary>
        /// Rebuilds SelectedFiles from scratch on each call, so it mirrors the currently checked
        /// files in list order. SelectedPaths becomes their paths joined by newlines, or "No file
        /// selected" when none are checked, as after RemoveAllFiles.
        /// </summary>
        private void UpdateSelectedPaths()
        {
            try
            {
                SelectedFiles.Clear();

                var selected = File.Where(f => f.IsSelected).ToList();

                foreach (var file in selected)
                    SelectedFiles.Add(file);

                SelectedPaths = selected.Any() ? string.Join(Environment.NewLine, selected.Select(f => f.FilePath)) : "No file selected";
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in UpdateSelectedPaths: " + ex.Message);
            }
        }
        private void FileItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only IsSelected changes matter; any other property change of a file is ignored.
                if (e.PropertyName == nameof(FileItem.IsSelected))
                {
                    UpdateIsAllSelectedState();
                    UpdateSelectedPaths();
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in FileItem_PropertyChanged: " + ex.Message);
            }
        }
        private void RemoveSelected()
        {
            try
            {

                // Step 1: Take a snapshot of selected items first
                var selectedItems = File.Where(f => f.IsSelected).ToList();

                // With nothing checked the user is warned and the list stays as it is.
                if (!selectedItems.Any())
                {
                    MessageBox.Show("Please select at least one file.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Step 2: Iterate over a snapshot copy
                foreach (var file in selectedItems)
                {
                    // Removing while enumerating the live Where query would throw because File
                    // changes during the loop; the ToList snapshot avoids that. Each file is also
                    // taken out of the session list.
                    File.Remove(file);
                    AppSessionState.SelectedFiles.Remove(file);
                }
                // Both updates run once after the loop, so the flag and the path text reflect the
                // final list.
                UpdateIsAllSelectedState();
                UpdateSelectedPaths();
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in RemoveSelected: " + ex.Message);
            }
        }
        /// <summary>
        /// Clears the page list and the session list together after a Yes; afterwards IsAllSelected
        /// is false and SelectedPaths reads "No file selected".
        /// </summary>
        private void RemoveAllFiles()
        {
            try
            {

                var result = MessageBox.Show(
                    "Are you sure you want to remove all files?",
                    ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (result == MessageBoxResult.Yes)
                {
                    File.Clear();
                    AppSessionState.SelectedFiles.Clear();
                    UpdateIsAllSelectedState();
                    UpdateSelectedPaths();
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in RemoveAllFiles: " + ex);
            }
        }


        /// <summary>
        /// Writes the backing field rather than the IsAllSelected setter, because the setter would
        /// push the value back into every file: with three files and one unchecked, setting false
        /// through the setter would also uncheck the other two. The empty case raises the
        /// notification even when the flag was already false.
        /// </summary>
        private void UpdateIsAllSelectedState()
        {
            try
            {
                if (File.Count == 0)
                {
                    _isAllSelected = false;
                    OnPropertyChanged(nameof(IsAllSelected));
                    return;
                }

                bool allSelected = File.All(f => f.IsSelected);
                if (_isAllSelected != allSelected)
                {
                    _isAllSelected = allSelected;
                    OnPropertyChanged(nameof(IsAllSelected));
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in UpdateIsAllSelectedState: " + ex.Message);
            }
        }
        /// <summary>
        /// Checks run in a fixed order: edition limits, then an empty selection, then unsupported
        /// extensions; any failed check shows a message and stops before a window is touched. Only
        /// checked files are considered.
        /// </summary>
        private void OpenConverterPage()
        {
            try
            {
                var selectedFiles = File.Where(f => f.IsSelected).ToList();
                // For Demo and Trial, a DemoLimit.ReturnCount value of 5 or more blocks conversion
                // outright, even with no file checked; below that, more than 5 checked files is
                // refused. Other editions skip this block.
                if (m_ToolVersion == ToolVersion.Demo || m_ToolVersion == ToolVersion.Trial)
                {
                    if (DemoLimit.ReturnCount() >= 5)
                    {
                        var result = System.Windows.Forms.MessageBox.Show(
                            "You are currently using the free version. Printing and conversion features are only available in the licensed version.\n\nDo you want to buy now?",
                            ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                            System.Windows.Forms.MessageBoxButtons.OKCancel,
                            System.Windows.Forms.MessageBoxIcon.Information);

                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            // UseShellExecute lets the system's default handler open the buy link
                            // instead of treating it as an executable path.
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = ApplicationConfig.GetObject.GetToolObject().GetBuyLink(),
                                UseShellExecute = true
                            });
                        }
                        return;
                    }
                    else
                    {
                        if (selectedFiles.Count > 5)
                        {
                            var result = System.Windows.Forms.MessageBox.Show(
                            "You are currently using the free version. Conversion is limited to 5 files in the demo version.\n\nDo you want to buy now?",
                            ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                            System.Windows.Forms.MessageBoxButtons.OKCancel,
                            System.Windows.Forms.MessageBoxIcon.Information);

                            if (result == System.Windows.Forms.DialogResult.OK)
                            {
                                Process.Start(new ProcessStartInfo
                                {
                                    FileName = ApplicationConfig.GetObject.GetToolObject().GetBuyLink(),
                                    UseShellExecute = true
                                });
                            }
                            return;
                        }
                    }
                }
                if (!selectedFiles.Any())
                {
                    MessageBox.Show("Please select at least one file.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // One unsupported file blocks the whole selection: checking "a.pdf" and "b.md"
                // opens nothing.
                var invalidFiles = selectedFiles
                     .Where(f => !AllowedExtensions.Contains(f.Extension))
                     .ToList();

                // Unsupported extensions are named to the user, and the converter page does not
                // open with those files.
                if (invalidFiles.Any())
                {
                    MessageBox.Show(
                        "Only these extensions are supported:\n\n" +
                        string.Join(", ", AllowedExtensions),
                        ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    var existingWindow = Application.Current.Windows.OfType<ProgramMainWindow>().FirstOrDefault();
                    if (existingWindow == null)
                    {
                        existingWindow = new ProgramMainWindow();
                        existingWindow.Closing += (s, args) => Document_Viewer.Services.WindowCloseHelper.Window_Closing(s, args);
                        existingWindow.Show();
                    }

                    if (existingWindow.WindowState == WindowState.Minimized)
                        existingWindow.WindowState = WindowState.Normal;
                    // Every edition other than Full is treated as limited, and the list is
                    // cut to its first 5 files as a second cap after the count check above.
                    bool isTrialOrDemo = true;
                    if (m_ToolVersion == ToolVersion.Full)
                    {
                        isTrialOrDemo = false;
                    }
                    var filesToOpen = isTrialOrDemo
                        ? new ObservableCollection<FileItem>(selectedFiles.Take(5))
                        : new ObservableCollection<FileItem>(selectedFiles);

                    // The converter page gets a new collection, so later changes to File do not
                    // alter its list; the FileItem objects themselves are shared.
                    existingWindow.OpenPage(new DocumentConverterr(filesToOpen));
                    existingWindow.Activate();
                    existingWindow.Topmost = true;
                    existingWindow.Topmost = false;
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Something went wrong.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                _logger.WriteLog("Error in OpenConverterPage: " + ex);
            }
        }
    }
    /// <summary>
    /// Both commands report through CloseAction: true for the free-trial button, false for
    /// purchase; while CloseAction is null they do nothing.
    /// </summary>
    public class UpgradePopupViewModel : ViewModelBase
    {
        public Action<bool> CloseAction { get; set; }
        public string ToolName
        {
            get { return ApplicationConfig.GetObject.GetToolObject().GetToolName(); }
        }
        public ICommand FreeTrialCommand { get; }
        public ICommand PurchaseCommand { get; }
        public string ToolNames => ApplicationConfig.GetObject.GetToolObject().GetToolName();
        /// <summary>
        /// False only when the configured tool name equals one fixed name; ToolNames returns the
        /// same value as ToolName.
        /// </summary>
        public bool ShowFreeTrialButton => ToolName != "Solrevo Document Viewer";
        public ToolVersion ToolVersion { get; }

        public UpgradePopupViewModel(ToolVersion toolVersion)
        {
            ToolVersion = toolVersion;
            FreeTrialCommand = new RelayCommand(_ => CloseAction?.Invoke(true));
            PurchaseCommand = new RelayCommand(_ => CloseAction?.Invoke(false));
        }
    }
}
