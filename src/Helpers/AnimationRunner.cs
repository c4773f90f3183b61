namespace RenveTec.Helpers
{
    /// <summary>
    /// Pulses a view while a condition holds, then reports the end.
    /// </summary>
    public class AnimationRunner
    {
        private readonly View target;
        private readonly Action onFinished;

        public AnimationRunner(View target, Action onFinished)
        {
            this.target = target;
            this.onFinished = onFinished;
        }

        public async void RunScaleAnimation(Func<bool> keepRunning)
        {
            while (keepRunning())
            {
                await target.ScaleTo(1.3, 400);
                await target.ScaleTo(1, 400);
            }
            onFinished?.Invoke();
        }
    }
}
