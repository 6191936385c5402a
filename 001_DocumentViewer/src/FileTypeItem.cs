/*
 * Bindable entry for one file type with a selection flag. Changing the flag raises PropertyChanged
 * for the bindings and a separate SelectionChanged event, so an owner can recompute its overall
 * state.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

public class FileTypeItem : INotifyPropertyChanged
{
    public string Extension { get; set; }
    public string Description { get; set; }
    public string Icon { get; set; }
    /// <summary>
    /// Worked out from Icon on every read; a null, empty or whitespace-only Icon counts as having
    /// no icon.
    /// </summary>
    public bool HasIcon => !string.IsNullOrWhiteSpace(Icon);

    public event PropertyChangedEventHandler PropertyChanged;
    public event Action SelectionChanged;

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Setting the current value again raises neither event, which avoids loops between the
            // UI and its owners.
            if (_isSelected != value)
            {
                _isSelected = value;
                OnPropertyChanged();
                SelectionChanged?.Invoke();
            }
        }
    }

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
