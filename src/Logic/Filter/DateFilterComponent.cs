using System.Windows.Input;

namespace RenveTec.Logic.Filter
{
    /// <summary>
    /// Optional date filter; with no date set, every date passes.
    /// </summary>
    public class DateFilterComponent : BaseNotifyPropertyChanged
    {


        private DateTime? _date;

        public ICommand ResetCommand { get; private set; }
        public DateTime? Date
        {
            get => _date;
            // Label is derived from Date, so its change notice is raised here.
            set { Set(ref _date, value); OnPropertyChanged(nameof(Label)); }
        }

        public string Label
        {
            // Shows the translated "All" when no date is set, otherwise a date such as 2024-03-05.
            // It is derived from Date, so a value set here is ignored.
            get { if (!Date.HasValue) return TranslateManager.GetString("All"); return Date.Value.ToString("yyyy-MM-dd"); }
            set { }
        }

        public DateFilterComponent()
        {
            ResetCommand = new Command(() => { Reset(); });
        }

        /// <summary>
        /// Only the date parts are compared, so any time on the chosen day passes.
        /// </summary>
        public bool IsValid(DateTime date)
        {
            if (Date.HasValue)
            {
                return Date.Value.Date == date.Date;
            }

            return true;
        }

        public void Reset()
        {
            Date = null;
        }
    }
}
