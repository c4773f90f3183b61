using RenveTec.Logic.Enum;
using RenveTec.Translate;

namespace RenveTec.Logic
{
    /// <summary>
    /// State and progress of one queued job, shown in the queue popup.
    /// </summary>
    public class TreatmentLogic : BaseNotifyPropertyChanged
    {
        TreatmentStatus _status;
        string _progressLabel;
        double _currentProgress;

        public string Icon { get; }
        public string TreatmentLabel { get; }
        public TreatmentStatus Status { get => _status; set => Set(ref _status, value); }
        public string ProgressLabel { get => _progressLabel; private set => Set(ref _progressLabel, value); }
        public double CurrentProgress
        {
            get => _currentProgress;
            private set
            {
                Set(ref _currentProgress, value);
                OnPropertyChanged(nameof(CurrentProgressLabel));
            }
        }
        public string CurrentProgressLabel => $"{Math.Round(CurrentProgress * 100)} %";

        /// <summary>
        /// Runs when the job is tapped in the popup; set once the job succeeds.
        /// </summary>
        public EventHandler NotificationToggledCallback { get; set; }

        public TreatmentLogic(string label, string icon)
        {
            TreatmentLabel = label;
            Icon = icon;
        }

        public void Ready() => Status = TreatmentStatus.Ready;

        public void OnGoing()
        {
            CurrentProgress = 0;
            ProgressLabel = Lang.InProgress;
            Status = TreatmentStatus.OnGoing;
        }

        /// <summary>
        /// The services report each step as an increment.
        /// </summary>
        public void ProgressByCallback(double increment) => CurrentProgress = Math.Min(1, CurrentProgress + increment);

        public void Success()
        {
            CurrentProgress = 1;
            ProgressLabel = Lang.Done;
            Status = TreatmentStatus.Done;
        }

        public void Error(string message)
        {
            ProgressLabel = message;
            Status = TreatmentStatus.Failed;
        }
    }
}
