using RenveTec.Logic.Enum;
using RenveTec.Translate;
using System.Runtime.CompilerServices;

namespace RenveTec.Logic
{
    /// <summary>
    /// State and progress of one queued job, shown in the queue popup. Jobs run on a timer thread,
    /// so the values change at once and the popup is told on the main thread.
    /// </summary>
    public class TreatmentLogic : BaseNotifyPropertyChanged
    {
        TreatmentStatus _status;
        string _progressLabel;
        double _currentProgress;

        public string Icon { get; }
        public string TreatmentLabel { get; }
        public TreatmentStatus Status { get => _status; set => Change(ref _status, value); }
        public string ProgressLabel { get => _progressLabel; private set => Change(ref _progressLabel, value); }
        public double CurrentProgress
        {
            get => _currentProgress;
            private set
            {
                Change(ref _currentProgress, value);
                Notify(nameof(CurrentProgressLabel));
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

        void Change<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            Notify(name);
        }

        void Notify(string name) => Device.BeginInvokeOnMainThread(() => OnPropertyChanged(name));
    }
}
