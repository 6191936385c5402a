/*
 * Drives a batch document-conversion screen: it takes the viewer's file list, offers target
 * formats that depend on the configured tool index, converts the checked files on a background
 * task and records every outcome. The constructor keeps the passed collection, hooks each file's
 * change events and selects the first file, and that selection is what fills Categories through
 * LoadFileTypes. ConvertFiles reads the first checked category's extension, runs edition and
 * license gates, then calls NormalizeExt and ConvertSingle per file and checks the output folder
 * for the result. Results go into ConvertedFolders and an audit report whose path LastReportPath
 * keeps. IsLoading, IsVisible, CanConvert and IsProcessingFinished are flipped together around
 * each batch.
 */
using ApplicationConfig;
using Document_Viewer.Commands;
using Document_Viewer.Models;
using Document_Viewer.Services;
using Document_Viewer.ViewModels.Converters;
using Document_Viewer.Views;
using DocumentOprations.Models;
using DocumentOprations.Services;
using LicenseApi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using File = System.IO.File;

namespace Document_Viewer.ViewModels
{
    /// <summary>
    /// Every public setter raises PropertyChanged through OnPropertyChanged, so WPF bindings see
    /// each change; derived properties such as IsUiEnabled and HasReport are raised by hand from
    /// the setters they depend on.
    /// </summary>
    public class DocumentConvertervm : INotifyPropertyChanged
    {

        #region Common Properties
        /// <summary>
        /// License edition read with GetLicenceStatus(15) in the constructor and again in
        /// RefreshLicenseStatus; ConvertFiles branches on Demo, Trial and Full, and the value is
        /// passed on to every converter call.
        /// </summary>
        private ToolVersion m_ToolVersion;
        /// <summary>
        /// Created first in the constructor; every catch block in the class writes to it with a
        /// numeric code and the method name.
        /// </summary>
        private readonly LogGenerator _logger;
        /// <summary>
        /// Text form of m_ToolVersion for binding; only RefreshLicenseStatus assigns it, so it
        /// stays null until the first license change notification arrives.
        /// </summary>
        public string toolversion

        {

            get => _toolversion;

            set

            {
                _toolversion = value;



                OnPropertyChanged(nameof(toolversion));
            }
        }

        private string _toolversion;
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The null-conditional call makes raising an event with no subscribers a no-op.
        /// </summary>
        void OnPropertyChanged(string name) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        #endregion

        /// <summary>
        /// Takes a path from the view and hands it to OpenFolder, which accepts either a file path
        /// or a folder path.
        /// </summary>
        public RelayCommandGeneric<string> ViewFolderCommand { get; set; }
        /// <summary>
        /// Unchecks files one by one; each change fires FileItem.PropertyChanged, so
        /// OnFileItemPropertyChanged recomputes IsAllFilesSelected and the counts after every file.
        /// </summary>
        public RelayCommand ClearSelectionCommand { get; }
        private bool _isLoading;
        /// <summary>
        /// Besides its own name it raises IsUiEnabled, which is computed from the same field; the
        /// equality guard skips both notifications when the value does not change.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value) return;
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
                OnPropertyChanged(nameof(IsUiEnabled));
            }
        }


        /// <summary>
        /// Inverse of IsLoading, so controls bound to it are disabled while a batch runs.
        /// </summary>
        public bool IsUiEnabled => !_isLoading;

        private bool _isProcessingFinished;
        /// <summary>
        /// Cleared when a batch starts and set again both at the end of ConvertFiles and in its
        /// finally block.
        /// </summary>
        public bool IsProcessingFinished
        {
            get => _isProcessingFinished;
            set
            {
                _isProcessingFinished = value;
                OnPropertyChanged(nameof(IsProcessingFinished));
            }
        }

        private bool _canConvert;
        /// <summary>
        /// Set false when a batch starts and back to true afterwards, for bindings that gate the
        /// convert button.
        /// </summary>
        public bool CanConvert
        {

            get => _canConvert;
            set
            {
                _canConvert = value;
                OnPropertyChanged(nameof(CanConvert));
            }
        }
        private readonly Dictionary<string, List<FileTypeItem>> _conversionMap;

        private FileTypeItem _selectedFileType;
        public RelayCommand Previous { get; }
        public RelayCommand BrowseFolderCommand { get; }
        public RelayCommand OpenFolderCommand { get; }
        public RelayCommand ConvertCommand { get; }


        private string _outputFolder;
        private string _lastReportPath;


        /// <summary>
        /// The order here matters: the logger comes first so the catch can log, and the file
        /// handlers are hooked before IsAllFilesSelected is set. The files collection is kept as
        /// passed, not copied, so UpdateFiles later edits the caller's instance.
        /// </summary>
        public DocumentConvertervm(ObservableCollection<FileItem> files)

        {
            try

            {

                _logger = new LogGenerator("DocumentConverter");
                m_licenseController = new LicenseController(ApplicationConfig.GetObject.GetToolObject().GetToolIndex(), ApplicationConfig.GetObject.GetToolObject().GetToolName());
                // Each license change notification calls RefreshLicenseStatus, which re-reads the
                // edition that ConvertFiles checks.
                LicenseStateNotifier.LicenseChanged += RefreshLicenseStatus;
                // Same argument as in RefreshLicenseStatus; the result decides the Demo, Trial and
                // Full branches in ConvertFiles.
                m_ToolVersion = m_licenseController.GetLicenceStatus(15);
                SelectedFiles = files;
                HookFileSelectionChanged();
                // The backing field starts false, so this passes the setter's guard and sets every
                // file's IsSelected to true. That change goes through the handlers hooked just
                // above.
                IsAllFilesSelected = true;

                Previous = new RelayCommand(GoPrevious);
                ConvertCommand = new RelayCommand(ConvertFiles);
                ViewHistoryCommand = new RelayCommand(OpenLogReport);
                FileTypes = new ObservableCollection<FileTypeItem>();

                IsLoading = false;
                IsProcessingFinished = false;
                CanConvert = true;
                ViewFolderCommand = new RelayCommandGeneric<string>(OpenFolder);
                // The commands are built after the file list is in place, because the clear
                // command loops over SelectedFiles when it runs.
                ClearSelectionCommand = new RelayCommand(() =>
                {
                    foreach (var f in SelectedFiles)
                        f.IsSelected = false;
                });
                BrowseFolderCommand = new RelayCommand(BrowseFolder);
                // The SelectedFile setter calls LoadFileTypes, so this assignment is what fills
                // Categories the first time. With an empty list, Categories stays empty until
                // UpdateFiles supplies files.
                if (SelectedFiles != null && SelectedFiles.Count > 0)
                {
                    SelectedFile = SelectedFiles[0];
                }

            }


            catch (Exception ex)
            {
                // Any failure above is only logged, and the members after the failing step keep
                // their defaults.
                _logger.WriteLog(ex.ToString(), 207, ".ctor");
            }
        }

        /// <summary>
        /// Runs the update through Dispatcher.Invoke so the property change is raised on the UI
        /// thread whatever thread fired the license event. Invoke blocks the caller until the
        /// lambda finishes.
        /// </summary>
        public void RefreshLicenseStatus()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    m_ToolVersion = m_licenseController.GetLicenceStatus(15);
                    toolversion = m_ToolVersion.ToString();
                    OnPropertyChanged(nameof(toolversion));
                });
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in RefreshLicenseStatus: " + ex.Message,226, nameof(RefreshLicenseStatus));
            }
        }
        public RelayCommand OpenFileCommand { get; }
        public RelayCommand ViewHistoryCommand { get; }

        /// <summary>
        /// HasReport is computed from this path, so both names are raised together; ConvertFiles
        /// assigns the path after writing each batch's report.
        /// </summary>
        public string LastReportPath
        {
            get => _lastReportPath;
            set
            {
                _lastReportPath = value;
                OnPropertyChanged(nameof(LastReportPath));
                OnPropertyChanged(nameof(HasReport));
            }
        }

        /// <summary>
        /// Tool index 58 uses "Extract" wording and every other index uses "Convert". The index is
        /// read on each get and not cached.
        /// </summary>
        public string ConvertToText
        {
            get
            {
                return ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 58 ? "Extract To" : "Convert To";
            }
        }

        public string ConvertHistory
        {
            get
            {
                return ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 58 ? "Extract History" : "Conversion History";
            }
        }

        public string Convertbtn
        {
            get
            {
                return ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 58 ? "Extract" : "Convert";
            }
        }

        /// <summary>
        /// Opens the latest batch report, or tells the user none exists when the path is blank or
        /// the file is gone. Errors from the launch are logged, not shown.
        /// </summary>
        private void OpenLogReport()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(LastReportPath) || !File.Exists(LastReportPath))
                {
                    System.Windows.MessageBox.Show(
                        "No conversion report found yet. Convert some files first.",
                        ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

                // With UseShellExecute set, the shell opens the report in the default application
                // for its file type instead of trying to run it as an executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = LastReportPath,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error opening log report: " + ex.Message, 299, nameof(OpenLogReport));
            }
        }

        /// <summary>
        /// Checks the file system on every read; it is re-raised only when LastReportPath changes,
        /// so a report deleted later is not reflected until the next notification.
        /// </summary>
        public bool HasReport => !string.IsNullOrWhiteSpace(LastReportPath) && File.Exists(LastReportPath);
        /// <summary>
        /// Header checkbox for the format list. Setting it pushes the value onto every
        /// FileTypeItem, while FileTypeSelectionChanged updates the backing field directly so the
        /// items are not pushed back.
        /// </summary>
        public bool IsAllSelected
        {
            get => _isAllSelected;
            set
            {
                if (_isAllSelected == value) return;

                _isAllSelected = value;
                OnPropertyChanged(nameof(IsAllSelected));
                SetAllFileTypesSelection(value);
            }
        }

        /// <summary>
        /// Only files present at this moment are hooked; files swapped in later are hooked by
        /// UpdateFiles.
        /// </summary>
        private void HookFileSelectionChanged()
        {
            foreach (var item in SelectedFiles)
                item.PropertyChanged += OnFileItemPropertyChanged;
        }

        /// <summary>
        /// Reacts only to IsSelected changes on a file and keeps the "all files" checkbox and the
        /// counts in step with the individual checkboxes.
        /// </summary>
        private void OnFileItemPropertyChanged(
            object? sender,
            PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName != nameof(FileItem.IsSelected))
                    return;

                // Writes the field, not the property, because the setter would push the value back
                // onto every file. Example: three checked files, the user unchecks one, All gives
                // false, and the header clears while the other two stay checked.
                _isAllFilesSelected =
                    SelectedFiles.All(f => f.IsSelected);

                // The two computed properties are raised here as well, since the file's change
                // alters them.
                OnPropertyChanged(nameof(IsAllFilesSelected));
                OnPropertyChanged(nameof(SelectedFilesCount));
                OnPropertyChanged(nameof(IsAnyFileSelected));
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in OnFileItemPropertyChanged: " + ex.Message,341, nameof(OnFileItemPropertyChanged));
            }
        }

        private bool _isVisible = true;

        /// <summary>
        /// False while a batch runs; BrowseFolder returns early in that state, so the output folder
        /// cannot change mid-run.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value) return;

                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Replaces the contents of the existing collection rather than assigning a new one, so
        /// bindings to SelectedFiles keep the same instance. A null argument leaves everything
        /// unchanged.
        /// </summary>
        public void UpdateFiles(ObservableCollection<FileItem> files)
        {
            try
            {
                if (files == null)
                    return;

                // Unhook old handlers
                foreach (var item in SelectedFiles)
                {
                    // Detaching first stops the outgoing items from calling back into this view
                    // model after they leave the list.
                    item.PropertyChanged -= OnFileItemPropertyChanged;
                }

                // Clear old safely
                SelectedFiles.Clear();

                // Add new
                foreach (var file in files)
                {
                    // Each file is checked before its handler is attached, so this assignment
                    // raises no per-file recalculation.
                    file.IsSelected = true;
                    file.PropertyChanged += OnFileItemPropertyChanged;
                    SelectedFiles.Add(file);
                }

                // If the flag was already true the setter's guard returns; otherwise it sets every
                // file to true again, which changes nothing since they were just checked.
                IsAllFilesSelected = true;

                // Raised even though the instance is the same, so views re-read the list.
                OnPropertyChanged(nameof(SelectedFiles));
                OnPropertyChanged(nameof(SelectedFilesCount));
                OnPropertyChanged(nameof(IsAnyFileSelected));

                // Selecting the first file rebuilds Categories through LoadFileTypes, resetting
                // any format choice the user made.
                if (SelectedFiles.Count > 0)
                {
                    SelectedFile = SelectedFiles[0];
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in UpdateFiles: " + ex.Message,395, nameof(UpdateFiles));
            }
        }

        /// <summary>
        /// Pushes one value onto every item in FileTypes; each item's own change notification
        /// updates its checkbox.
        /// </summary>
        private void SetAllFileTypesSelection(bool isSelected)
        {
            try
            {
                foreach (var item in FileTypes)
                {
                    item.IsSelected = isSelected;
                }

            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in SetAllFileTypesSelection: " + ex.Message,410, nameof(SetAllFileTypesSelection));
            }
        }
        private bool _isAllFilesSelected;
        /// <summary>
        /// The guard matters: without it, setting the same value would rewrite every file and raise
        /// a handler call per file. Each file change then runs OnFileItemPropertyChanged, which
        /// recomputes the flag and gets the value just set.
        /// </summary>
        public bool IsAllFilesSelected
        {
            get => _isAllFilesSelected;
            set
            {
                if (_isAllFilesSelected == value) return;

                _isAllFilesSelected = value;
                OnPropertyChanged(nameof(IsAllFilesSelected));

                foreach (var f in SelectedFiles)
                    f.IsSelected = value;
            }
        }

        /// <summary>
        /// Counts only checked files; a null collection gives 0.
        /// </summary>
        public int SelectedFilesCount =>
            SelectedFiles?.Count(f => f.IsSelected) ?? 0;

        /// <summary>
        /// False for a null or empty collection, as well as when nothing is checked.
        /// </summary>
        public bool IsAnyFileSelected =>
            SelectedFiles?.Any(f => f.IsSelected) ?? false;
        private void FileTypeSelectionChanged(object sender, PropertyChangedEventArgs e)
        {
            try

            {

                if (e.PropertyName == nameof(FileTypeItem.IsSelected))
                {
                    // Sets the field directly so that IsAllSelected's setter does not push the
                    // computed value back onto every item.
                    _isAllSelected = FileTypes.All(x => x.IsSelected);
                    OnPropertyChanged(nameof(IsAllSelected));
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in FileTypeSelectionChanged: " + ex.Message,445, nameof(FileTypeSelectionChanged));
            }
        }

        public FileTypeItem SelectedFileType
        {
            get => _selectedFileType;
            set
            {
                _selectedFileType = value;
                OnPropertyChanged(nameof(SelectedFileType));
            }
        }
        /// <summary>
        /// Chosen through BrowseFolder. ConvertFiles refuses to start while it is blank, then
        /// passes it to every converter, searches it for outputs and writes the batch report with
        /// it.
        /// </summary>
        public string OutputFolder
        {
            get => _outputFolder;
            set
            {
                _outputFolder = value;
                OnPropertyChanged(nameof(OutputFolder));
            }
        }
        /// <summary>
        /// Assigned in the constructor; the Full-edition gate in ConvertFiles checks it for null
        /// before the loop uses it.
        /// </summary>
        private LicenseController? m_licenseController = null;
        /// <summary>
        /// Field initializer that runs before the constructor body; the Full-edition gate reads the
        /// module list from it.
        /// </summary>
        ITool m_ToolConfiguration = ApplicationConfig.GetObject.GetToolObject();
        /// <summary>
        /// Rebuilt by LoadFileTypes; ConvertFiles reads only IsSelected and SelectedExtension from
        /// each entry.
        /// </summary>
        public ObservableCollection<FormatCategory> Categories { get; set; } = new ObservableCollection<FormatCategory>();
        public ObservableCollection<FileItem> SelectedFiles { get; private set; }
        public ObservableCollection<FileTypeItem> FileTypes { get; set; }
        FileItem? _selectedFile;
        bool _isAllSelected;
        /// <summary>
        /// The setter reloads Categories on every assignment, even with the same file.
        /// LoadFileTypes chooses the list by tool index alone, so the file only triggers the
        /// reload.
        /// </summary>
        public FileItem? SelectedFile
        {
            get => _selectedFile;
            set
            {
                _selectedFile = value;
                OnPropertyChanged(nameof(SelectedFile));
                LoadFileTypes(_selectedFile);
            }
        }
        /// <summary>
        /// Conversion history; each finished batch is inserted at the top in processing order.
        /// </summary>
        public ObservableCollection<ConversionResult> ConvertedFolders { get; set; } = new ObservableCollection<ConversionResult>();
        private bool licenseCheck = false;
        /// <summary>
        /// Returns a lower-case extension without the dot, preferring MimeDetectionService's
        /// content-based result over the file name. Example: "Report.XPS" with a blank detection
        /// result gives ".XPS" and then "xps". Any exception is logged and gives "".
        /// </summary>
        string NormalizeExt(string path)
        {
            try
            {
                string detected = MimeDetectionService.DetectFileExtension(path);
                string raw = string.IsNullOrWhiteSpace(detected) ? Path.GetExtension(path) : detected;
                return raw?.TrimStart('.').ToLowerInvariant() ?? "";
            }
            catch (Exception ex)
            {
                _logger.WriteLog(ex.ToString(), 142, nameof(NormalizeExt));
                return "";
            }
        }
        /// <summary>
        /// Clears Categories and adds a fixed set of format groups picked by tool index; an index
        /// not matched below gets the default list. The first group added in each branch is created
        /// with IsSelected true, and groups without an IsSelected initializer take FormatCategory's
        /// default.
        /// </summary>
        private void LoadFileTypes(FileItem file)

        {
            try

            {
                Categories.Clear();
                // Every branch calls GetToolObject().GetToolIndex() afresh and the first matching
                // index wins.
                if (ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 35)
                {
                    Categories.Add(new FormatCategory
                    {
                        Name = "Document",
                        IsSelected = true,
                        Extensions = new ObservableCollection<string> { "DOCX", "DOC", "RTF", "TXT" },
                        SelectedExtension = "DOCX"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "Spreadsheet",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "XLSX", "ODS", "CSV", "XLTM", "XLSB", "XLSM", "XLT" },
                        SelectedExtension = "XLSX"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "Presentation",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "PPTX" },
                        SelectedExtension = "PPTX"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "Image",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "JPG", "JPEG", "PNG", "BMP", "GIF", "TIFF", "SVG","TIF" },
                        SelectedExtension = "JPG"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "Ebook",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "EPUB" },
                        SelectedExtension = "EPUB"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "Web & Markup",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "HTML" },
                        SelectedExtension = "HTML"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "Other",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "XPS" },
                        SelectedExtension = "XPS"
                    });
                }
                else if (ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 38)
                {
                    // This index offers a single group of document targets, so every conversion
                    // goes to one of these.
                    Categories.Add(new FormatCategory
                    {
                        Name = "Word",
                        IsSelected = true,
                        Extensions = new ObservableCollection<string> { "DOCX", "DOC", "DOCM", "DOT", "DOTM" , "DOTX" },
                        SelectedExtension = "DOCX"
                    });
                }
                else if (ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 39)
                {
                    // Indexes 39 and 44 get identical single-group lists.
                    Categories.Add(new FormatCategory
                    {
                        Name = "Adobe Acrobat",
                        IsSelected = true,
                        Extensions = new ObservableCollection<string> { "PDF" },
                        SelectedExtension = "PDF"
                    });
                }
                else if (ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 44)
                {
                    Categories.Add(new FormatCategory
                    {
                        Name = "Adobe Acrobat",
                        IsSelected = true,
                        Extensions = new ObservableCollection<string> { "PDF" },
                        SelectedExtension = "PDF"
                    });
                }
                else if (ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 37)
                {
                    // Index 37 offers the PDF group preselected, plus an image group.
                    Categories.Add(new FormatCategory
                    {
                        Name = "Adobe Acrobat",
                        IsSelected = true,
                        Extensions = new ObservableCollection<string> { "PDF" },
                        SelectedExtension = "PDF"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "Image",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "JPG", "JPEG", "PNG", "BMP", "GIF", "TIFF","TIF" },
                        SelectedExtension = "JPG"
                    });
                }

                else if (ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 58)
                {
                    // Index 58 starts with the image group checked; the ConvertSingle path for
                    // this index sends every source to ImageExtractor.
                    Categories.Add(new FormatCategory
                    {
                        Name = "Image",
                        IsSelected = true,
                        Extensions = new ObservableCollection<string> { "JPG", "JPEG", "PNG", "BMP", "GIF", "TIFF", "TIF" },
                        SelectedExtension = "JPG"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "TXT",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "TXT" },
                        SelectedExtension = "TXT"
                    });
                }
                else if (ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 53)

                {

                    // Index 53's OCR group uses the extension text "PDF(OCR)", written without a
                    // space.
                    Categories.Add(new FormatCategory
                    {
                        Name = "Adobe Acrobat",
                        IsSelected = true,
                        Extensions = new ObservableCollection<string> { "PDF" },
                        SelectedExtension = "PDF"
                    });

                    Categories.Add(new FormatCategory
                    {

                        Name = "OCR PDF",


                        Extensions = new ObservableCollection<string> { "PDF(OCR)" },
                        SelectedExtension = "PDF(OCR)"
                    });
                }
                else if (ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 51 || ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 57)
                {
                    // Indexes 51 and 57 share this list; its OCR group uses "PDF (OCR)", which is
                    // the exact text ConvertFiles compares against in its Demo gate.
                    Categories.Add(new FormatCategory
                    {
                        Name = "Adobe Acrobat",
                        IsSelected = true,
                        Extensions = new ObservableCollection<string> { "PDF" },
                        SelectedExtension = "PDF"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "OCR PDF",
                        Extensions = new ObservableCollection<string>
                            { "PDF (OCR)" },
                        SelectedExtension = "PDF (OCR)"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "Image",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "JPG", "JPEG", "PNG", "BMP", "GIF", "TIFF", "TIF" },
                        SelectedExtension = "JPG"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "Presentation",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "PPTX", "PPT" },
                        SelectedExtension = "PPTX"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "Document",
                        Extensions = new ObservableCollection<string> { "DOCX", "DOC", "DOCM", "DOT", "DOTM", "DOTX", "TXT", "RTF", "ODT" },
                        SelectedExtension = "DOCX"
                    });

                    Categories.Add(new FormatCategory
                    {
                        Name = "Spreadsheet",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "XLSX", "XLS", "CSV", "TSV", "XLSM", "XLSB", "XLTM", "XLTX", "XLAM" },
                        SelectedExtension = "XLSX"
                    });
                    Categories.Add(new FormatCategory
                    {

                        Name = "Web & Markup",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "HTML" },
                        SelectedExtension = "HTML"
                    });
                }
                else if (ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 45)
                {
                    // Index 45 offers PDF first, then spreadsheet, document, XPS and web groups;
                    // its web group also lists JSON.
                    Categories.Add(new FormatCategory
                    {
                        Name = "Adobe Acrobat",
                        IsSelected = true,
                        Extensions = new ObservableCollection<string> { "PDF" },
                        SelectedExtension = "PDF"
                    });


                    Categories.Add(new FormatCategory
                    {
                        Name = "Spreadsheet",
                        Extensions = new ObservableCollection<string> { "XLSX", "XLS", "ODS", "CSV", "TSV", "XLSM", "XLSB", "XLTM", "XLTX", "XLAM" },
                        SelectedExtension = "XLSX"
                    });

                    Categories.Add(new FormatCategory
                    {
                        Name = "Document",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "DOCX", "TXT" },
                        SelectedExtension = "DOCX"
                    });

                    Categories.Add(new FormatCategory
                    {
                        Name = "Microsoft XPS",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "XPS" },
                        SelectedExtension = "XPS"
                    });

                    Categories.Add(new FormatCategory
                    {
                        Name = "Web & Markup",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "HTML", "JSON" },
                        SelectedExtension = "HTML"
                    });
                }

                else
                {


                    // Default list for any tool index not matched above, with the document group
                    // preselected.
                    Categories.Add(new FormatCategory
                    {
                        Name = "Document",
                        IsSelected = true,
                        Extensions = new ObservableCollection<string> { "DOCX", "DOC", "DOCM", "DOT", "DOTM", "ODT", "RTF", "TXT" , "DOTX" },
                        SelectedExtension = "DOCX"
                    });

                    Categories.Add(new FormatCategory
                    {
                        Name = "Spreadsheet",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "XLSX","XLS", "ODS", "CSV", "TSV", "XLSM", "XLSB", "XLTM", "XLTX", "XLAM" },
                        SelectedExtension = "XLSX"
                    });

                    Categories.Add(new FormatCategory
                    {
                        Name = "Presentation",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "PPTX" , "PPT" },
                        SelectedExtension = "PPTX"
                    });

                    Categories.Add(new FormatCategory
                    {
                        Name = "Adobe Acrobat",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "PDF" },
                        SelectedExtension = "PDF"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "Image",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "JPG", "JPEG", "PNG", "BMP", "GIF", "TIFF", "SVG" },
                        SelectedExtension = "JPG"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "Ebook",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "EPUB" },
                        SelectedExtension = "EPUB"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "Web & Markup",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "HTML" },
                        SelectedExtension = "HTML"
                    });
                    Categories.Add(new FormatCategory
                    {
                        Name = "Microsoft XPS",
                        IsSelected = false,
                        Extensions = new ObservableCollection<string> { "XPS" },
                        SelectedExtension = "XPS"
                    });
                }

            }
            catch (Exception ex)
            {
                _logger.WriteLog(ex.Message, 950, nameof(LoadFileTypes));
            }
        }
        /// <summary>
        /// Shows a Windows Forms folder picker and stores the chosen path; Cancel leaves
        /// OutputFolder unchanged. The using block disposes the dialog after it closes.
        /// </summary>
        private void BrowseFolder()

        {
            try

            {
                if (!IsVisible) return; 
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog())

                {
                    dialog.Description = "Select Output Folder";

                    // Shows the description text in the dialog's title bar rather than above the
                    // tree.
                    dialog.UseDescriptionForTitle = true;

                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)

                    {
                        OutputFolder = dialog.SelectedPath;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in BrowseFolder: " + ex.Message,971, nameof(BrowseFolder));
            }
        }

        /// <summary>
        /// Goes back to the viewer page in the main window, reusing the first open
        /// ProgramMainWindow or creating one. The page is built from AppSessionState.SelectedFiles,
        /// not from this view model's list.
        /// </summary>
        private void GoPrevious()
        {
            try
            {
                if (Application.Current == null) return;

                // When called off the UI thread, the method re-runs itself through the dispatcher,
                // because windows may only be touched on their own thread.
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.Invoke(GoPrevious);
                    return;
                }

                // Get existing ProgramMainWindow
                var win = Application.Current.Windows
                              .OfType<Views.ProgramMainWindow>()
                              .FirstOrDefault();

                if (win == null)
                {
                    win = new Views.ProgramMainWindow();
                    win.Show();
                }

                // A minimized window is restored first so the page change is visible.
                if (win.WindowState == WindowState.Minimized)
                    win.WindowState = WindowState.Normal;

                win.OpenPage(new ViewerPage(AppSessionState.SelectedFiles));

                win.Show();
                win.Activate();
                // Toggling Topmost on and off brings the window to the front without leaving it
                // pinned above other windows.
                win.Topmost = true;
                win.Topmost = false;
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in GoPrevious: " + ex.Message,1017, nameof (GoPrevious));
            }
        }

        /// <summary>
        /// Opens a folder in the shell; a path to an existing file is reduced to its containing
        /// folder first. A blank path does nothing, and a path that does not exist produces a
        /// message box.
        /// </summary>
        private void OpenFolder(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                    return;


                // if it's a file -> open containing folder
                if (File.Exists(path))
                {
                    path = Path.GetDirectoryName(path)!;
                }

                if (Directory.Exists(path))
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = path,
                        UseShellExecute = true
                    });
                }
                else
                {
                    System.Windows.MessageBox.Show("Folder not found: " + path);
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in OpenFolder: " + ex.Message,1052, nameof(OpenFolder));
            }
        }

        /// <summary>
        /// Appends one history entry; a blank path is ignored. The file name defaults to the last
        /// segment of the path, and both destination fields get the same path.
        /// </summary>
        public void AddFolderToHistory(string path, string Status, string fileName = null)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                    return;

                ConvertedFolders.Add(new ConversionResult
                {
                    FileName = fileName ?? Path.GetFileName(path),
                    DestinationPath = path,
                    OutputPath = path,
                    Status = "success",
                    ConvertedOn = DateTime.Now
                });
            }
            catch (Exception ex)
            {
                _logger.WriteLog("Error in AddFolderToHistory: " + ex.Message,1078, nameof(AddFolderToHistory));
            }
        }

        /// <summary>
        /// Converts one file to one format and reports success as a bool; every exception,
        /// including its own NotSupportedException throws, is logged and turned into false. For
        /// tool index 58 each source goes to ImageExtractor with the file's password. Otherwise
        /// only the lower-case extensions "xps" and "oxps" are dispatched, with the size in whole
        /// megabytes.
        /// </summary>
        bool ConvertSingle(

     string filePath,
     string ext,
     string format,
     string outputFolder,
     string password,int fileSize)
        {
            try

            {

                // The FileFormatProvider check throws on an unsupported pair. The catch below turns
                // that throw into a false return.
                if (!FileFormatProvider.CanConvert(ext, format))
                {
                    throw new NotSupportedException($"Conversion from {ext.ToUpper()} to {format.ToUpper()} is not possible.");
                }



                // The converters take a list of targets, so the single format is wrapped in one.
                var formatList = new List<string> { format };



                if (ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 58)
                {

                    ImageExtractor.Convert(filePath, formatList, outputFolder, m_ToolVersion, _logger, password);
                }
                else
                {

                    // ext comes from NormalizeExt, which lower-cases it, so these lower-case
                    // labels match "XPS" and "xps" alike.
                    switch (ext)
                    {
                        case "xps":
                            XPSConverter.Convert(filePath, formatList, outputFolder, m_ToolVersion, _logger, fileSize);
                            break;
                        case "oxps":
                            OXPSConverter.Convert(filePath, formatList, outputFolder, m_ToolVersion, _logger, fileSize);
                            break;

                        default:
                            throw new NotSupportedException($"Format '{ext}' is not supported.");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"Error converting file '{filePath}' to format '{format}': {ex.Message}",1129, nameof(ConvertSingle));
                return false;
            }
        }

        /// <summary>
        /// Runs one batch. The steps are: the demo limit pre-check, gathering the target format,
        /// the edition gates, validation of folder, format and files, the background loop,
        /// publishing results and the report, and then the completion dialog. It is async void as a
        /// command handler; the outer catch logs everything, and the finally restores the UI flags
        /// even after an early return.
        /// </summary>
        private async void ConvertFiles()
        {
            try
            {
                // Conversion limit for Demo and Trial editions, compared against
                // DemoLimit.ReturnCount before the batch and again before each file.
                const int maxLimit = 5;
                // Stops before any work when the limit is already used up, offering the buy link
                // instead.
                if (m_ToolVersion == ToolVersion.Demo || m_ToolVersion == ToolVersion.Trial)
                {
                    if (DemoLimit.ReturnCount() >= maxLimit)
                    {
                        System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(
                      "You are currently using the free version. Printing and conversion features are only available in the licensed version.\n\nDo you want to buy now?",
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
                var auditService = new ConversionAuditService();
                // Takes SelectedExtension from every checked category and drops blanks. Only the
                // first entry becomes the batch target fmt. Example: Document checked with DOCX
                // and Image checked with JPG gives ["DOCX","JPG"], so fmt is "DOCX".
                var selectedFormats = Categories
                        .Where(x => x.IsSelected)
                        .Select(x => x.SelectedExtension)
                        .Where(x => !string.IsNullOrWhiteSpace(x))
                        .ToList();

                string fmt = selectedFormats.FirstOrDefault();
                // For indexes 53, 51 and 57 only the Demo gates below apply. Because the Full
                // branch is the else of this index test, Full-edition validation runs only for the
                // other indexes.
                if (ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 53
                    || ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 51
                    || ApplicationConfig.GetObject.GetToolObject().GetToolIndex() == 57)
                {
                    if (m_ToolVersion == ToolVersion.Demo) { 
                    var spreadsheetFormats = new[]
                        {
                "xlsx","xls","csv","tsv","xlsm","xlsb","xltm","xltx","xlam"
            };

            // fmt is lower-cased for this lookup, so "XLSX" from the category list matches "xlsx".
            if (spreadsheetFormats.Contains(fmt?.ToLower()))
            {
                System.Windows.Forms.DialogResult choice = System.Windows.Forms.MessageBox.Show(
                                            "Demo Version does not allow conversion to spreadsheet formats (XLSX, XLS, CSV, TSV, etc.).\n\n" +
                                            "To export files into Excel or other spreadsheet formats, please upgrade to the Professional Version.\n\n" +
                                            "Do you want to buy now?",
                                            ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                                            System.Windows.Forms.MessageBoxButtons.OKCancel,
                                            System.Windows.Forms.MessageBoxIcon.Information);

                                        if (choice == System.Windows.Forms.DialogResult.OK)
                                        {
                                            Process.Start(new ProcessStartInfo
                                            {
                                                FileName = ApplicationConfig.GetObject.GetToolObject().GetBuyLink(),
                                                UseShellExecute = true
                                            });
                                        }

                                        return; // 🔥 Stop conversion immediately
                        }

                            // Exact, case-sensitive match with the spaced text from the 51/57
                            // category list.
                            if (fmt == "PDF (OCR)")
                            {
                                System.Windows.Forms.DialogResult choice = System.Windows.Forms.MessageBox.Show(
                                           "PDF (OCR) is not available in the Demo version.\n" +
                                           "This feature is available in the Professional version.\n\n" +
                                           "Do you want to buy now?",
                                           ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                                           System.Windows.Forms.MessageBoxButtons.OKCancel,
                                           System.Windows.Forms.MessageBoxIcon.Information);

                                if (choice == System.Windows.Forms.DialogResult.OK)
                                {
                                    Process.Start(new ProcessStartInfo
                                    {
                                        FileName = ApplicationConfig.GetObject.GetToolObject().GetBuyLink(),
                                        UseShellExecute = true
                                    });
                                }
                                return; // 🔥 Stop conversion immediately
                            }
                    }
                }
                else if (m_ToolVersion == ToolVersion.Full)
                {
                    // Full-edition checks, each showing a message and stopping the batch: the tool
                    // index must be in the allowed set, files and the license controller must
                    // exist, and the first module entry must be present. The loop later passes the
                    // first module's id and name for each file.
                    try
                    {
                        var toolObject = ApplicationConfig.GetObject.GetToolObject();
                        if (toolObject == null)
                        {
                            MessageBox.Show("Tool configuration not found.", "License Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        int toolIndex = toolObject.GetToolIndex();
                        if (toolIndex != 32 &&
                            toolIndex != 35 &&
                            toolIndex != 31 &&
                            toolIndex != 44 &&
                            toolIndex != 37 &&
                            toolIndex != 38 &&
                            toolIndex != 39 &&
                            toolIndex != 45 &&
                            toolIndex != 51 &&
                            toolIndex != 53 &&
                            toolIndex != 57 &&
                            toolIndex != 58)
                        {
                            MessageBox.Show("Converter is not available for this License.", toolObject.GetToolName(), MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        if (SelectedFiles == null || SelectedFiles.Count == 0)
                        {
                            MessageBox.Show("No files selected.", toolObject.GetToolName(), MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        if (m_licenseController == null)
                        {
                            MessageBox.Show("License controller not initialized.", toolObject.GetToolName(), MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        var modules = m_ToolConfiguration?.GetModuleList();
                        if (modules == null || modules.Count == 0)
                        {
                            MessageBox.Show("License module configuration not found.", toolObject.GetToolName(), MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        var module = modules[0];
                        if (module == null)
                        {
                            MessageBox.Show("Invalid module configuration.", toolObject.GetToolName(), MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }
                    catch (Exception exx)
                    {
                        MessageBox.Show("License validation failed.\n\n" + exx.Message, ApplicationConfig.GetObject.GetToolObject().GetToolName() ?? "License Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        _logger.WriteLog("License validation failed: " + exx.Message,1322, nameof(ConvertFiles));
                        return;
                    }

                }
                // Validation runs in this order: output folder, target format, then at least one
                // checked file.
                if (string.IsNullOrWhiteSpace(OutputFolder))
                {
                    MessageBox.Show("Please select a destination folder.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (!selectedFormats.Any())
                {
                    MessageBox.Show("Please select at least one format.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Spreadsheet and EPUB targets, compared case-insensitively. In Demo or Trial mode
                // each file aimed at one of these gets a failed result instead of a conversion.
                // Example: fmt "XLSX" in Demo records "Available only in the Professional Edition"
                // for every file.
                var proFormats = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "XLS","XLSX","CSV","ODS","EPUB","TSV","XLSM","XLSB","XLTM","XLTX","XLAM"
                };

                bool isDemoMode = m_ToolVersion == ToolVersion.Demo || m_ToolVersion == ToolVersion.Trial;

                // Snapshot of the checked files taken before the background task starts, so
                // changes to the checkboxes during the run do not affect the loop.
                var filesToConvert = SelectedFiles?
                        .Where(f => f.IsSelected)
                        .ToList();

                if (filesToConvert == null || filesToConvert.Count == 0)
                {
                    MessageBox.Show("Please select at least one file.", ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // The flags change before the await so the view disables itself while the loop
                // runs; the finally block sets them back.
                IsVisible = false;
                IsLoading = true;
                CanConvert = false;
                IsProcessingFinished = false;

                // Filled inside the background task and read only after the await returns.
                var results = new List<ConversionResult>();

                // The per-file work runs on a thread-pool thread; each file ends in exactly one
                // result entry unless the demo limit breaks the loop.
                await Task.Run(() =>
                {
                    foreach (var file in filesToConvert)
                    {
                        if (file == null) continue;
                        try
                        {
                            if (m_ToolVersion == ToolVersion.Demo || m_ToolVersion == ToolVersion.Trial)
                            {
                                // When the limit is hit mid-batch, the current file gets one
                                // failed entry and the loop stops, so later files get no entry.
                                // Example: count 3 with four Demo files; files 1 and 2 succeed and
                                // raise the count to 5, file 3 is recorded as failed, and file 4
                                // is never processed.
                                if (DemoLimit.ReturnCount() >= maxLimit)
                                {
                                    System.Windows.Forms.DialogResult result2 = System.Windows.Forms.MessageBox.Show(
                              "The demo version limit has been reached. Upgrade to the Professional Version to continue converting files without restrictions.\n\nDo you want to buy now?",
                              ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                              System.Windows.Forms.MessageBoxButtons.OKCancel,
                              System.Windows.Forms.MessageBoxIcon.Information);

                                    if (result2 == System.Windows.Forms.DialogResult.OK)
                                    {
                                        Process.Start(new ProcessStartInfo
                                        {
                                            FileName = ApplicationConfig.GetObject.GetToolObject().GetBuyLink(),
                                            UseShellExecute = true
                                        });
                                    }
                                    auditService.AddEntry(file.FileName, file.FilePath, OutputFolder, fmt, false, "The demo version limit has been reached.");
                                    results.Add(new ConversionResult
                                    {
                                        FileName = file.FileName,
                                        SourcePath = file.FilePath,
                                        DestinationPath = OutputFolder,
                                        TargetFormat = fmt,
                                        Status = "Status Failed : View the History",
                                        OutputPath = OutputFolder,
                                        ErrorMessage = "The Demo Limit are reached.",
                                        ConvertedOn = DateTime.Now
                                    });
                                    break;
                                }
                            }
                            // Computed before the license call so the content-based extension is
                            // available to all later checks.
                            string ext = NormalizeExt(file.FilePath);
                            try

                            {

                                #region License

                                if (m_ToolVersion == ToolVersion.Full)
                                {

                                    string comment = string.Empty;
                                    // The license layer is asked about this file for the first
                                    // module, and comment is passed by ref so that layer can
                                    // return its own message. Only Expired stops the file; every
                                    // other status continues to the conversion.
                                    var itemStatus = m_licenseController.GetItemStatusOnAddItem(ApplicationConfig.GetObject.GetToolObject().GetModuleList()[0].ModuleId, ApplicationConfig.GetObject.GetToolObject().GetModuleList()[0].ModuleName, file.FilePath, ref comment);
                                    if (itemStatus == LicenseApi.ItemStatus.Expired)
                                    {
                                        // The license layer's comment is preferred, and the
                                        // generic renewal text is used only when it is blank.
                                        string errorMessage = string.IsNullOrWhiteSpace(comment)
                                            ? "Conversion failed. Your license is either invalid, expired, or has exceeded its limit. Please renew your license."
                                            : comment;
                                        auditService.AddEntry(file.FileName, file.FilePath, OutputFolder, fmt, false, errorMessage);
                                        results.Add(new ConversionResult
                                        {
                                            FileName = file.FileName,
                                            SourcePath = file.FilePath,
                                            DestinationPath = OutputFolder,
                                            TargetFormat = fmt,
                                            Status = "Status Failed : View the History",
                                            OutputPath = OutputFolder,
                                            ErrorMessage = errorMessage,
                                            ConvertedOn = DateTime.Now
                                        });
                                        continue;
                                    }


                                }
                                #endregion

                                // Runs after the license check, so in Demo or Trial mode a
                                // pro-only target is refused per file before anything touches the
                                // disk.
                                if (isDemoMode && proFormats.Contains(fmt))
                                {
                                    auditService.AddEntry(file.FileName, file.FilePath, OutputFolder, fmt, false, "These features are available in the full version of the software");
                                    results.Add(new ConversionResult
                                    {
                                        FileName = file.FileName,
                                        SourcePath = file.FilePath,
                                        DestinationPath = OutputFolder,
                                        TargetFormat = fmt,
                                        Status = "Status Failed : View the History",
                                        OutputPath = OutputFolder,
                                        ErrorMessage = "Available only in the Professional Edition.",
                                        ConvertedOn = DateTime.Now
                                    });
                                    continue;
                                }


                                // The provider rejects the extension and format pair here, before
                                // any file access. Example: ext "docx" with fmt "PDF" that it
                                // rejects gives "Unsupported conversion: DOCX → PDF".
                                if (!FileFormatProvider.CanConvert(ext, fmt))
                                {
                                    string unsupportedMessage = $"Unsupported conversion: {ext.ToUpper()} → {fmt.ToUpper()}";
                                    auditService.AddEntry(file.FileName, file.FilePath, OutputFolder, fmt, false, unsupportedMessage);
                                    results.Add(new ConversionResult
                                    {
                                        FileName = file.FileName,
                                        SourcePath = file.FilePath,
                                        DestinationPath = OutputFolder,
                                        TargetFormat = fmt,
                                        Status = "Status Failed : View the History",
                                        OutputPath = OutputFolder,
                                        ErrorMessage = unsupportedMessage,
                                        ConvertedOn = DateTime.Now
                                    });
                                    continue;
                                }
                                var fileInfo = new FileInfo(file.FilePath);
                                long fileSizeInBytes = fileInfo.Length;
                                // Size in megabytes rounded up. Example: 1,572,864 bytes is 1.5
                                // MB, which gives 2; a zero-byte file gives 0. A missing file
                                // makes FileInfo.Length throw, and the inner catch records it.
                                int fileSizeInMB = (int)Math.Ceiling(fileSizeInBytes / (1024.0 * 1024.0));
                                // A false return means ConvertSingle already logged the reason;
                                // outputExists then stays false and the file is recorded as
                                // "Conversion failed".
                                bool wasConverted = ConvertSingle(file.FilePath, ext, fmt, OutputFolder, file.Password, fileSizeInMB);
                               
                                // Success is judged by what is on disk afterwards, not only by the
                                // converter's return value.
                                bool outputExists = false;
                                if (wasConverted)
                                {
                                    // For image targets any file of that extension at any depth
                                    // under OutputFolder counts, not only one named after the
                                    // source.
                                    var multiImageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                                        {
                                            "PNG", "JPG", "JPEG", "BMP", "GIF", "TIFF", "TIF", "SVG"
                                        };

                                    // Base name of the source used for matching. Example:
                                    // "C:\in\Report.xps" with fmt "PDF" matches "Report.pdf" at
                                    // the top of OutputFolder.
                                    string baseName = Path.GetFileNameWithoutExtension(file.FilePath);

                                    if (multiImageExtensions.Contains(fmt))
                                    {
                                        // Search recursively — output could be inside subfolders from XPS conversion
                                        outputExists = Directory
                                            .EnumerateFiles(OutputFolder, $"*.{fmt}", SearchOption.AllDirectories)
                                            .Any();
                                    }
                                    else
                                    {
                                        // Search top-level only — PDF/DOCX etc go directly into OutputFolder
                                        outputExists = Directory
                                            .EnumerateFiles(OutputFolder, $"*.{fmt}", SearchOption.TopDirectoryOnly)
                                            .Any(f => Path.GetFileNameWithoutExtension(f)
                                                         .Equals(baseName, StringComparison.OrdinalIgnoreCase));
                                    }
                                }
                                if (outputExists)
                                {
                                    // Only the Demo edition increments the counter, although the
                                    // limit checks above also apply to Trial.
                                    if (m_ToolVersion == ToolVersion.Demo)
                                    {
                                        DemoLimit.IncrementCount();
                                    }
                                    // Looks only at the top of OutputFolder for a file with the
                                    // target extension whose name equals or starts with the
                                    // source's base name; the starts-with test also covers
                                    // equality. Image output in subfolders finds nothing here, and
                                    // the result falls back to OutputFolder.
                                    string actualOutputPath = Directory
                                        .EnumerateFiles(OutputFolder)
                                        .FirstOrDefault(f =>
                                            Path.GetExtension(f).Equals("." + fmt, StringComparison.OrdinalIgnoreCase) &&
                                            (
                                                Path.GetFileNameWithoutExtension(f).Equals(Path.GetFileNameWithoutExtension(file.FilePath), StringComparison.OrdinalIgnoreCase) ||
                                                Path.GetFileNameWithoutExtension(f).StartsWith(Path.GetFileNameWithoutExtension(file.FilePath), StringComparison.OrdinalIgnoreCase)
                                            )
                                        );

                                    auditService.AddEntry(file.FileName, file.FilePath, OutputFolder, fmt, true, "Conversion completed successfully.");
                                    results.Add(new ConversionResult
                                    {
                                        FileName = file.FileName,
                                        SourcePath = file.FilePath,
                                        DestinationPath = actualOutputPath ?? OutputFolder,
                                        TargetFormat = fmt,
                                        Status = "Success",
                                        OutputPath = actualOutputPath ?? OutputFolder,
                                        ErrorMessage = null,
                                        ConvertedOn = DateTime.Now
                                    });
                                }
                                else
                                {
                                    // This failure path records no ErrorMessage; the audit entry
                                    // holds the "Conversion failed" reason.
                                    auditService.AddEntry(file.FileName, file.FilePath, OutputFolder, fmt, false, "Conversion failed");
                                    results.Add(new ConversionResult
                                    {
                                        FileName = file.FileName,
                                        SourcePath = file.FilePath,
                                        DestinationPath = OutputFolder,
                                        TargetFormat = fmt,
                                        Status = "Status Failed : View the History",
                                        OutputPath = OutputFolder,
                                        ConvertedOn = DateTime.Now
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures caught here go to the log, the audit report and the
                                // results list.
                                _logger.WriteLog("Error converting file '" + file.FileName + "' to format " +
                                 "'" + fmt + "': " + ex.Message,1678,nameof (ConvertFiles));
                                // The exception message doubles as the audit reason for this file.
                                auditService.AddEntry(file.FileName, file.FilePath, OutputFolder, fmt, false, ex.Message);
                                results.Add(new ConversionResult
                                {
                                    FileName = file.FileName,
                                    SourcePath = file.FilePath,
                                    DestinationPath = OutputFolder,
                                    TargetFormat = fmt,
                                    Status = "Status Failed : View the History",
                                    OutputPath = OutputFolder,
                                    ErrorMessage = ex.Message,
                                    ConvertedOn = DateTime.Now
                                });
                            }

                        }
                        catch (Exception ex)
                        {
                            // Reached when something outside the inner try fails, such as the demo
                            // dialog or the buy-link launch. The entry carries no paths and
                            // nothing is added to the audit report, only the log.
                            results.Add(new ConversionResult
                            {
                                FileName = file.FileName,
                                Status = "Status Failed : View the History",
                                ErrorMessage = ex.Message
                            });
                            _logger.WriteLog("Error processing file '" + file.FileName + "': " + ex.Message,1700, nameof( ConvertFiles));
                        }
                    }
                });

                // Inserting at index 0 from the last result to the first keeps the batch in
                // processing order at the top. Example: results [A,B,C] over existing [X] give
                // [A,B,C,X].
                for (int i = results.Count - 1; i >= 0; i--)
                    ConvertedFolders.Insert(0, results[i]);

                // The audit report is written after the whole batch, with the output folder in its
                // session header. Its path is then kept so the history command can open it.
                LastReportPath = await auditService.WriteReportAsync(OutputFolder);

                // The same values are set again in finally; setting them here puts the UI back
                // before the modal dialog opens.
                IsLoading = false;
                IsVisible = true;
                CanConvert = true;
                IsProcessingFinished = true;

                // The active window is preferred as owner, and the main window is used when none
                // is active; after the await this runs on the UI thread again, so window access is
                // allowed.
                var owner = Application.Current.Windows
                    .OfType<Window>()
                    .FirstOrDefault(w => w.IsActive) ?? Application.Current.MainWindow;

                var popup = new ConversionCompleteWindow(OutputFolder)
                {
                    Owner = owner,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                // Modal; the method does not finish until the user closes the completion window.
                popup.ShowDialog();

            }
            catch (Exception ex)
            {
                _logger.WriteLog("Unexpected error in ConvertFiles: " + ex.Message, 1767,nameof (ConvertFiles));
            }
            finally
            {
                // Also runs after every early return above, so IsProcessingFinished ends up true
                // even when validation stopped the batch before any file was touched.
                IsLoading = false;
                IsVisible = true;
                CanConvert = true;
                IsProcessingFinished = true;
            }
        }
        /// <summary>
        /// Asks for exit confirmation. Yes shuts the application down and returns true; No returns
        /// false so the caller can cancel its close.
        /// </summary>
        public bool CloseWarning()
        {
            MessageBoxResult result = MessageBox.Show("Are you sure you want to exit?" , ApplicationConfig.GetObject.GetToolObject().GetToolName(), MessageBoxButton.YesNo , MessageBoxImage.Information);
            if (result == MessageBoxResult.Yes)
            {
                Application.Current.Shutdown();
                return true;
            }
            return false;
        }

    }
}
