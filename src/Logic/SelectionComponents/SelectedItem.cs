/*
 * A bindable selection state whose colours follow IsSelected: white text on the BlueTheme colour
 * when selected, and black text on white otherwise.
 */
namespace RenveTec.Logic.SelectionComponents
{
    public class SelectedItem : BaseNotifyPropertyChanged
    {
        private Color _textColor;
        public Color TextColor
        {
            get => _textColor;
            set => Set(ref _textColor, value);
        }
        private Color _backgroundColor;
        public Color BackgroundColor
        {
            get => _backgroundColor;
            set => Set(ref _backgroundColor, value);
        }
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            // The recolouring runs after Set on every assignment, even an unchanged one, since the
            // result of Set is not used.
            set
            {
                Set(ref _isSelected, value);
                if (_isSelected)
                {
                    TextColor = Color.White;
                    BackgroundColor = Constants.GetColor("BlueTheme");
                }
                else
                {
                    TextColor = Color.Black;
                    BackgroundColor = Color.White;
                }
            }
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }

        public SelectedItem(Color textColor, Color backgroundColor, bool isSelected = false, bool isEnabled = true)
        {
            TextColor = textColor;
            BackgroundColor = backgroundColor;
            // IsSelected is assigned after the colours, so its setter overwrites textColor and
            // backgroundColor. For example, passing red text with isSelected false still ends with
            // black on white.
            IsSelected = isSelected;
            IsEnabled = isEnabled;
        }
    }
}
