/*
 * Describes which file extensions the app knows, grouped by category, and which target formats
 * each source extension can be converted to, plus two bindable types for the UI.
 * FileFormatProvider owns one static table from FileCategory to CategoryFormat, and its lookup
 * methods read that table after trimming leading dots, matching without regard to case.
 * GetCategoriesForUI turns the table into fresh FormatCategory objects for selection lists.
 * SourceNode builds a selectable tree in which checking a node checks its descendants and each
 * label shows its direct child count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Document_Viewer.Models
{
    /// <summary>
    /// Bindable category row for the UI; unlike CategoryItem, both setters raise PropertyChanged on
    /// every assignment, even when the value is unchanged.
    /// </summary>
    public class FormatCategory : INotifyPropertyChanged
    {
        private bool _isSelected;
        private string _selectedExtension;
        public string Name { get; set; }
        public string SelectedExtension {
            get => _selectedExtension;
            set {
                _selectedExtension = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedExtension)));
            }
        }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts as an empty collection so bindings see no items rather than null;
        /// GetCategoriesForUI replaces it with a sorted copy of the category's extensions.
        /// </summary>
        public ObservableCollection<string> Extensions { get; set; } = new ObservableCollection<string>();
    }

    /// <summary>
    /// Tree node whose label, selection and child list are bindable through
    /// ViewModelBase.SetProperty; the label is recomputed whenever Name changes or the child list
    /// changes.
    /// </summary>
    public class SourceNode : DocumentOprations.ViewModels.ViewModelBase
    {
        private string _name = string.Empty;
        public string Name
        {
            get => _name;
            set
            {
                // UpdateDisplayName runs only when SetProperty reports a change, so the count
                // label always uses the current name.
                if (SetProperty(ref _name, value))
                {
                    UpdateDisplayName();
                }
            }
        }

        private string _displayNameWithCount = string.Empty;
        public string DisplayNameWithCount
        {
            // Falls back to Name while no count label has been computed, so a new node shows its
            // plain name.
            get => string.IsNullOrEmpty(_displayNameWithCount) ? Name : _displayNameWithCount;
            set => SetProperty(ref _displayNameWithCount, value);
        }

        private string _iconPath = "/Assets/folder.png";
        public string IconPath
        {
            get => _iconPath;
            set => SetProperty(ref _iconPath, value);
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The cascade runs only when SetProperty reports a change at this node, so setting
                // the same value again leaves differently selected children alone; a child's state
                // never flows back up to its parent.
                if (SetProperty(ref _isSelected, value))
                {
                    // Recursively update children when parent is selected/deselected
                    foreach (var child in Children)
                    {
                        child.IsSelected = value;
                    }
                }
            }
        }

        /// <summary>
        /// Nodes start expanded, so a freshly built tree shows every level.
        /// </summary>
        private bool _isExpanded = true;
        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        private ObservableCollection<SourceNode> _children = new ObservableCollection<SourceNode>();
        public ObservableCollection<SourceNode> Children
        {
            get => _children;
            set
            {
                if (SetProperty(ref _children, value))
                {
                    // The new collection gets its own CollectionChanged handler, because the one
                    // added in the constructor is attached to the initial collection only.
                    value.CollectionChanged += (s, e) => UpdateDisplayName();
                    UpdateDisplayName();
                }
            }
        }

        public SourceNode()
        {
            // The field initializer bypasses the Children setter, so the constructor subscribes
            // the initial collection here; without it, adding children would not update the label.
            _children.CollectionChanged += (s, e) => UpdateDisplayName();
        }

        /// <summary>
        /// Counts only direct children: a node named Reports with three children shows Reports (3)
        /// whatever its grandchildren hold, and with none it shows just Reports.
        /// </summary>
        private void UpdateDisplayName()
        {
            if (Children.Count > 0)
            {
                DisplayNameWithCount = $"{Name} ({Children.Count})";
            }
            else
            {
                DisplayNameWithCount = Name;
            }
        }
    }

    /// <summary>
    /// Static catalogue of known categories and conversions; GetCategory and
    /// GetExtensionsByCategory hand out the stored objects themselves, so changing what they return
    /// changes later lookups.
    /// </summary>
    public static class FileFormatProvider
    {
        /// <summary>
        /// Four categories are defined: Document, Spreadsheet, Presentation and Image. Extensions
        /// sets and the outer conversion maps ignore case, and duplicate entries such as DOT or PDF
        /// collapse into one; the inner target sets use the default case-sensitive comparer and
        /// hold uppercase names. No source key appears in more than one category, so lookups that
        /// scan all categories find at most one match. Conversion keys need not appear in
        /// Extensions: oxps and webp have targets but belong to no category's extension set.
        /// </summary>
        private static readonly Dictionary<FileCategory, CategoryFormat> _categories =
        new Dictionary<FileCategory, CategoryFormat>
{
    {
        FileCategory.Document,
        new CategoryFormat
        {
            Name = "Document",
            DisplayName = "Word Processing Documents",

            Extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "PDF","DOC","DOCX","DOT","DOTX","DOCM","DOTM",
                "DOT","RTF","ODT","TXT","PDF","EPUB", "XPS"
            },

           SupportedConversions = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase)
            {
                ["pdf"] = new HashSet<string> { "DOCX", "DOC", "DOTM","DOTX", "DOT", "DOCM", "TXT", "HTML","XLSX","XLS","PPTX","XLTM","XLTX","XML","EPUB","SVG","CSV","PNG","JPG","JPEG","BMP","ODS","RTF","ODT","XLSM","TSV","XLSB","TIFF","TIF","GIF","XPS","PDF" },
                ["doc"] = new HashSet<string> { "DOCX", "DOT", "DOTX", "DOCM", "DOTM", "DOT", "DOC","SVG" ,"XLS","XLSM","XLTX","XLTM","XLAM","XLSB","PPT","RTF","ODT","TXT","EPUB","PDF","JPEG","PNG","BMP","TIFF","GIF","XPS","CSV","JPG","XLSX","ODS","TSV","PPTX","HTML" },
                ["docx"] = new HashSet<string> { "DOC","DOT","DOTX","DOCM","DOTM","DOT","DOCX","SVG","XLS","XLSM","XLTX","XLTM","XLAM","XLSB","PPT","RTF","ODT","TXT","EPUB","PDF","JPEG","PNG","BMP","TIFF","GIF","XPS","CSV","JPG","XLSX","ODS","TSV","PPTX","HTML" },
                ["dot"] = new HashSet<string> { "DOC", "DOCX", "DOT","DOTX","DOCM","DOTM","DOT","DOT","SVG","XLS","XLSM","XLTX","XLTM","XLAM","XLSB","PPT","RTF","ODT","TXT","EPUB","PDF","JPEG","PNG","BMP","TIFF","GIF","XPS","CSV","JPG","XLSX","ODS","TSV","PPTX","HTML" },
                ["dotx"] = new HashSet<string> { "DOC", "DOCX", "DOT","DOCM","DOTM","DOT","DOTX","SVG","XLS","XLSM","XLTX","XLTM","XLAM","XLSB","PPT","RTF","ODT","TXT","EPUB","PDF","JPEG","PNG","BMP","TIFF","GIF","XPS","CSV","JPG","XLSX","ODS","TSV","PPTX","HTML" },
                ["docm"] = new HashSet<string> { "DOC","DOCX","DOT","DOTX","DOTM","DOT","DOCM","SVG","XLS","XLSM","XLTX","XLTM","XLAM","XLSB","PPT","RTF","ODT","TXT","EPUB","PDF","JPEG","PNG","BMP","TIFF","GIF","XPS","CSV","JPG","XLSX","ODS","TSV","PPTX","HTML" },
                ["dotm"] = new HashSet<string> { "DOC","DOCX","DOT","DOTX","DOCM","DOT","DOTM","SVG","XLS","XLSM","XLTX","XLTM","XLAM","XLSB","PPT","RTF","ODT","TXT","EPUB","PDF","JPEG","PNG","BMP","TIFF","GIF","XPS","CSV","JPG","XLSX","ODS","TSV","PPTX","HTML" },
                ["epub"] = new HashSet<string> { "PDF" },
                ["xps"] = new HashSet<string> { "PDF", "DOCX" ,"DOC","HTML","EPUB","DOCM","DOTM","DOT","DOTX","PPTX","PPT","PNG","JPEG","JPG","TIFF","TIF","BMP","XLSX","GIF","TXT","RTF","ODT","XLS","XLSM","XLTX","XLTM","XLAM","XLSB", "ODS", "CSV","TSV","PDF (OCR)" },
                ["oxps"] = new HashSet<string> { "PDF", "DOCX" ,"DOC","HTML","EPUB","DOCM","DOTM","DOT","DOTX","PPTX","PPT","PNG","JPEG","JPG","TIFF","TIF","BMP","XLSX","GIF","TXT","RTF","SVG","PDF (OCR)" },
                ["rtf"] = new HashSet<string> { "DOC","DOCX","DOT","DOTX","DOCM","DOTM","DOT","RTF","SVG","XLS","XLSM","XLTX","XLTM","XLAM","XLSB","ODT","TXT","EPUB","PDF","JPEG","PNG","BMP","TIFF","GIF","XPS","CSV","JPG","XLSX","ODS","TSV","PPTX","HTML" },
                ["odt"] = new HashSet<string> { "DOC","DOCX","DOT","DOTX","DOCM","DOT","DOTM","SVG","XLS","XLSM","XLTX","XLTM","XLAM","XLSB","PPT","RTF","ODT","TXT","EPUB","PDF","JPEG","PNG","BMP","TIFF","GIF","XPS","CSV","JPG","XLSX","ODS","TSV","PPTX","HTML" },
                ["txt"] = new HashSet<string> { "DOC","DOCX","DOT","DOTX","DOCM","DOT","DOTM","SVG","XLS","XLSM","XLTX","XLTM","XLAM","XLSB","PPT","RTF","ODT","TXT","EPUB","PDF","JPEG","PNG","BMP","TIFF","GIF","XPS","CSV","JPG","XLSX","ODS","TSV","PPTX","HTML" }
            }




        }
    },

{
    FileCategory.Spreadsheet,
    new CategoryFormat
    {
        Name = "Spreadsheet",
        DisplayName = "Spreadsheet Documents",

        Extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "xls","xlsx","xlsb","xltm","xlam","xlsm","xltx","xlt","ods","tsv","csv"
        },

        SupportedConversions = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["xls"] = new HashSet<string> { "XLS","XLSB","XLSM","XLTX","XLTM","XLAM","XLSX","CSV","TXT","HTML","ODS","TSV","DOCX","PDF","JSON","XPS" ,},
            ["xlsx"] = new HashSet<string> { "XLS","XLSB","XLSM","XLTX","XLTM","XLAM","CSV","TXT","HTML","ODS","TSV","DOCX","PDF","XLSX","XPS","JSON" },
            ["xlsm"] = new HashSet<string> { "XLS","XLSB","XLSM","XLTX","XLTM","XLAM","CSV","TXT","HTML","ODS","TSV","DOCX","PDF","XLSX","XPS","JSON" },
            ["xlsb"] = new HashSet<string> { "XLS","XLSB","XLSM","XLTX","XLTM","XLAM","CSV","TXT","HTML","ODS","TSV","DOCX","PDF","XLSX","XPS","JSON" },
            ["xlt"]  = new HashSet<string> { "XLS","XLSB","XLSM","XLTX","XLTM","XLAM","CSV","TXT","HTML","ODS","TSV","DOCX","PDF","XLSX","XPS","JSON" },
            ["xltx"] = new HashSet<string> { "XLS","XLSB","XLSM","XLTX","XLTM","XLAM","CSV","TXT","HTML","ODS","TSV","DOCX","PDF","XLSX","XPS","JSON" },
            ["xltm"] = new HashSet<string> { "XLS","XLSB","XLSM","XLTX","XLTM","XLAM","CSV","TXT","HTML","ODS","TSV","DOCX","PDF","XLSX","XPS","JSON" },
            ["xlam"] = new HashSet<string> { "XLS","XLSB","XLSM","XLTX","XLTM","XLAM","CSV","TXT","HTML","ODS","TSV","DOCX","PDF","XLSX","XPS","JSON" },
            ["csv"]  = new HashSet<string> { "XLS","XLSB","XLSM","XLTX","XLTM","XLAM","CSV","TXT","HTML","ODS","TSV","DOCX","PDF","XLSX","XPS","JSON" },
            ["ods"]  = new HashSet<string> { "XLS","XLSB","XLSM","XLTX","XLTM","XLAM","CSV","TXT","HTML","ODS","TSV","DOCX","PDF","XLSX","XPS","JSON" },
            ["tsv"]  = new HashSet<string> { "XLS","XLSB","XLSM","XLTX","XLTM","XLAM","CSV","TXT","HTML","ODS","TSV","DOCX","PDF","XLSX","XPS","JSON" }
        }
    }
},

{
    FileCategory.Presentation,
    new CategoryFormat
    {
        Name = "Presentation",
        DisplayName = "Presentation Documents",

        Extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "PPT","PPTX"
        },

        SupportedConversions = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["ppt"]  = new HashSet<string> { "PPTX", "PDF","PPT","HTML","XPS","ODP","SVG","GIF","TIFF","TXT","DOCX","DOT","DOTM","DOCM","DOC","RTF","ODT","DOTX","EPUB","XLS" ,"XLSX","XLSB","XLTM","XLAM","XLSM","XLTX","XLT","ODS","TSV","CSV" },
            ["pptx"] = new HashSet<string> { "PDF","PPT","HTML","XPS","ODP","SVG","TIFF","GIF","TXT","PPTX","DOCX","DOT","DOTM","DOCM","DOTX","DOC","ODT","RTF","EPUB","XLS" ,"XLSX","XLSB","XLTM","XLAM","XLSM","XLTX","XLT","ODS","TSV","CSV" }
        }
    }
},

{
    FileCategory.Image,
    new CategoryFormat
    {
        Name = "Image",
        DisplayName = "Image Files",

        Extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "JPG","JPEG","PNG","BMP","GIF","TIFF","TIF","ICO","SVG"
        },

        SupportedConversions = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["png"]  = new HashSet<string> { "BMP","PNG","GIF","JPEG","SVG","JPG","TIFF","TIF","PDF","DOC","DOCX" },
            ["webp"] = new HashSet<string> { "PNG","JPG","JPEG","BMP","TIFF","TIF","GIF","PDF","DOC","DOCX","XPS" ,"EPUB","HTML","PPTX" ,"XLS","XLSX","XML" },
            ["svg"]  = new HashSet<string> { "PNG","JPG","JPEG","BMP","TIFF","TIF","GIF","PDF","DOC","DOCX","XPS" ,"EPUB","HTML","PPTX" ,"XLS","XLSX","XML" },
            ["ico"]  = new HashSet<string> { "BMP","PNG","GIF","JPEG","SVG","JPG","TIFF","TIF","PDF","DOC","DOCX" },
            ["jpg"]  = new HashSet<string> { "BMP","PNG","GIF","JPEG","SVG","JPG","TIFF","TIF","PDF","DOC","DOCX" },
            ["jpeg"] = new HashSet<string> { "BMP","PNG","GIF","JPEG","SVG","JPG","TIFF","TIF","PDF","DOC","DOCX" },
            ["gif"]  = new HashSet<string> { "BMP","PNG","GIF","JPEG","SVG","JPG","TIFF","TIF","PDF","DOC","DOCX" },
            ["tiff"] = new HashSet<string> { "BMP","PNG","GIF","JPEG","SVG","JPG","TIFF","TIF","PDF","DOC","DOCX" },
            ["bmp"]  = new HashSet<string> { "BMP","PNG","GIF","JPEG","SVG","JPG","TIFF","TIF","PDF","DOC","DOCX" },
            ["tif"]  = new HashSet<string> { "BMP","PNG","GIF","JPEG","SVG","JPG","TIFF","TIF","PDF","DOC","DOCX" }
        }
    }
}
        };
        /// <summary>
        /// Returns the dictionary's live key view, meaning the four defined categories;
        /// FileCategory values without an entry, such as Archive, are not included.
        /// </summary>
        public static IEnumerable<FileCategory> GetAllCategories() => _categories.Keys;

        /// <summary>
        /// Throws ArgumentException for any enum value missing from the table; FileCategory.Archive
        /// has no entry, so GetCategory(FileCategory.Archive) throws instead of returning null.
        /// </summary>
        public static CategoryFormat GetCategory(FileCategory category)
        {
            if (!_categories.TryGetValue(category, out var format))
                throw new ArgumentException($"Category '{category}' not found.", nameof(category));
            return format;
        }

        /// <summary>
        /// Returns the category's own Extensions set, in no defined order, with the casing stored
        /// in the table (uppercase for Document, lowercase for Spreadsheet).
        /// </summary>
        public static IEnumerable<string> GetExtensionsByCategory(FileCategory category) => GetCategory(category).Extensions;

        public static FileCategory? GetCategoryByExtension(string extension)
        {
            ArgumentNullException.ThrowIfNull(extension);
            // Leading dots are trimmed and matching ignores case, so ".DOCX" and "docx" both give
            // Document. When no set contains the name, FirstOrDefault yields a default pair whose
            // Value is null, which becomes the null return; "webp" and an empty string both end up
            // there.
            var match = _categories.FirstOrDefault(kvp => kvp.Value.Extensions.Contains(extension.TrimStart('.'), StringComparer.OrdinalIgnoreCase));
            if (match.Value == null)
                return null;
            return match.Key;
        }

        /// <summary>
        /// Normalizes to an uppercase name without leading dots and returns the target set of the
        /// one category whose map holds it, sorted lazily with the default string comparer. For
        /// ".pdf" the Document map yields its targets, PDF included; an unknown extension such as
        /// "zip" yields an empty sequence, never null. Null input throws ArgumentNullException.
        /// </summary>
        public static IEnumerable<string> GetSupportedConversions(string sourceExtension)
        {
            ArgumentNullException.ThrowIfNull(sourceExtension);
            var ext = sourceExtension.TrimStart('.').ToUpperInvariant();
            foreach (var format in _categories.Values)
            {
                if (format.SupportedConversions.TryGetValue(ext, out var targets))
                    return targets.OrderBy(x => x);
            }
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Both sides are normalized the same way, so CanConvert("docx", ".pdf") is true, while
        /// CanConvert("epub", "docx") is false because the epub entry lists only PDF. A target must
        /// match a table entry exactly apart from case, so "PDF (OCR)" counts as a valid target for
        /// xps.
        /// </summary>
        public static bool CanConvert(string sourceExtension, string targetExtension)
        {
            ArgumentNullException.ThrowIfNull(sourceExtension);
            ArgumentNullException.ThrowIfNull(targetExtension);
            var src = sourceExtension.TrimStart('.').ToUpperInvariant();
            var tgt = targetExtension.TrimStart('.').ToUpperInvariant();
            var targets = GetSupportedConversions(src);
            return targets.Contains(tgt, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds a new collection of new FormatCategory objects on every call, so selection state
        /// set on one result never carries into another. Each item takes the category's display
        /// name and a sorted copy of its extensions, with IsSelected false and SelectedExtension
        /// null.
        /// </summary>
        public static ObservableCollection<FormatCategory> GetCategoriesForUI()
        {
            var list = new ObservableCollection<FormatCategory>();

            foreach (var kvp in _categories)
            {
                if (kvp.Key == FileCategory.Archive) continue;
                var format = kvp.Value;

                var formatCat = new FormatCategory
                {
                    Name = format.DisplayName,
                    Extensions = new ObservableCollection<string>(format.Extensions.OrderBy(x => x)),
                };

                list.Add(formatCat);
            }

            return list;
        }
    }


    /// <summary>
    /// Plain holder for one category's data; Extensions and SupportedConversions stay null unless
    /// set, and every entry in the table sets both.
    /// </summary>
    public class CategoryFormat
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public HashSet<string> Extensions { get; set; }
        public Dictionary<string, HashSet<string>> SupportedConversions { get; set; }
    }
}
