using System.ComponentModel;

namespace SpaceFillUI
{
    /// <summary>
    /// One row in the project list. IsSelected raises change notification so the selection
    /// trigger in the XAML follows a click.
    /// </summary>
    public class ProjectViewModel : INotifyPropertyChanged
    {
        private bool _isSelected;

        public string FilePath { get; set; } = "";

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
