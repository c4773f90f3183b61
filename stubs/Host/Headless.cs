// Stands in for the phone host: the platform services Xamarin.Forms needs, without a device or renderer.
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RenveTec.Host
{
    /// <summary>
    /// The UI thread: a queue of work run by the thread that calls Run.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> queue = new();
        public Thread Thread { get; private set; }
        public bool IsMainThread => Thread.CurrentThread == Thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        /// <summary>
        /// Unlike the base SynchronizationContext, which runs the callback on the caller's thread,
        /// Send from another thread posts it here and waits until the loop runs it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Post(_ => { try { d(state); } finally { done.Set(); } }, null);
            done.Wait();
        }

        /// <summary>
        /// Runs body on this thread and works the queue until it ends; its exception is rethrown.
        /// </summary>
        public void Run(Func<Task> body, int timeoutMs = 60000)
        {
            Thread = Thread.CurrentThread;
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                Task task = null;
                Post(_ => task = body(), null);
                var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                while (task == null || !task.IsCompleted)
                {
                    if (DateTime.UtcNow > deadline) throw new TimeoutException("The app did not finish in time.");
                    if (queue.TryTake(out var work, 20)) work.Item1(work.Item2);
                }
                task.GetAwaiter().GetResult();
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }
    }

    public class HeadlessTicker : Ticker
    {
        private readonly MainLoop loop;
        private Timer timer;
        public HeadlessTicker(MainLoop loop) => this.loop = loop;
        /// <summary>
        /// Frames come from a timer every 16 ms, posted to the loop, and each reports 16 ms however
        /// late it runs.
        /// </summary>
        protected override void EnableTimer() => timer = new Timer(_ => loop.Post(__ => SendSignals(16), null), null, 16, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }

    public class HeadlessPlatformServices : IPlatformServices
    {
        /// <summary>The loop of the app now running; work of an earlier run stays on its own, stopped loop.</summary>
        public MainLoop Loop { get; set; }

        public bool IsInvokeRequired => !Loop.IsMainThread;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Loop.Post(_ => action(), null);
        public Ticker CreateTicker() => new HeadlessTicker(Loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Title => 28, NamedSize.Subtitle => 20, NamedSize.Caption => 12, _ => 14,
        };
        /// <summary>
        /// No renderer measures anything here: every view's native size is zero.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
        /// <summary>
        /// Nothing is downloaded: every URI gives an empty stream.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) { }
        public void QuitApplication() { }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            MainLoop loop = Loop;
            Timer timer = null;
            timer = new Timer(_ => loop.Post(__ =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }
    }

    public class HeadlessDeviceInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    public class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// The device's speech recognizer: answers with the text a caller queued beforehand.
    /// </summary>
    public class HeadlessSpeechToText : Helpers.ISpeechToText
    {
        public static Queue<string> Pending { get; } = new();
        /// <summary>
        /// With nothing queued the answer is an empty string at once; no microphone is used.
        /// </summary>
        public Task<string> SpeechToTextAsync(string identifier) => Task.FromResult(Pending.Count > 0 ? Pending.Dequeue() : "");
    }
}
