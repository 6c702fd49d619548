// Stand-in host (the phone's part): the Xamarin.Forms platform services a phone would give, on one main
// thread whose SynchronizationContext runs the app and knows when it is idle.
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandInHost;

/// <summary>
/// The app's main thread. Every async void handler counts itself in and out (OperationStarted and
/// OperationCompleted), so the app is idle when no work is queued and none of them is still running.
/// </summary>
public class MainLoop : SynchronizationContext
{
    readonly BlockingCollection<Action> queue = new();
    int operations, running;

    public Thread Thread { get; }

    public MainLoop()
    {
        Thread = new Thread(Run) { IsBackground = true, Name = "main" };
        Thread.Start();
    }

    void Run()
    {
        SetSynchronizationContext(this);
        foreach (var action in queue.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine("[crash] " + e.GetType().Name + ": " + e.Message);
            }
            finally
            {
                Interlocked.Decrement(ref running);
            }
        }
    }

    public override void Post(SendOrPostCallback d, object state) => Invoke(() => d(state));

    public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

    public override void OperationStarted() => Interlocked.Increment(ref operations);

    public override void OperationCompleted() => Interlocked.Decrement(ref operations);

    public override SynchronizationContext CreateCopy() => this;

    public void Invoke(Action action)
    {
        Interlocked.Increment(ref running);
        queue.Add(action);
    }

    /// <summary>Runs the action on the main thread and waits for it.</summary>
    public T Run<T>(Func<T> action)
    {
        if (Thread.CurrentThread == Thread)
            return action();
        var done = new TaskCompletionSource<T>();
        Invoke(() =>
        {
            try { done.SetResult(action()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Run(Action action) => Run(() => { action(); return true; });

    /// <summary>Waits until the app has been idle for two looks in a row, or the time is up.</summary>
    public bool WaitIdle(TimeSpan limit)
    {
        var end = DateTime.UtcNow + limit;
        int quiet = 0;
        while (DateTime.UtcNow < end)
        {
            quiet = Volatile.Read(ref running) == 0 && Volatile.Read(ref operations) == 0 ? quiet + 1 : 0;
            if (quiet == 2)
                return true;
            Thread.Sleep(15);
        }
        return false;
    }
}

class Platform : IPlatformServices
{
    readonly MainLoop loop;

    public Platform(MainLoop loop) => this.loop = loop;

    public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;
    public string RuntimePlatform => Device.Android;
    public OSAppTheme RequestedTheme => OSAppTheme.Light;

    public void BeginInvokeOnMainThread(Action action) => loop.Invoke(action);

    public Ticker CreateTicker() => new StillTicker();

    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

    public string GetHash(string input) => GetMD5Hash(input);

    public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small or NamedSize.Caption => 12,
        NamedSize.Medium or NamedSize.Subtitle => 16,
        NamedSize.Large or NamedSize.Header => 20,
        NamedSize.Title => 24,
        _ => 14,
    };

    public Color GetNamedColor(string name) => Color.Default;

    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(Stream.Null);

    /// <summary>The image cache's store: images are not fetched here, so it stays empty.</summary>
    public IIsolatedStorageFile GetUserStoreForApplication() => new EmptyStore();

    public void OpenUriAction(Uri uri) => Console.WriteLine("[browser] " + uri);

    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Timer timer = null;
        timer = new Timer(_ => loop.Invoke(() =>
        {
            if (!callback())
                timer.Dispose();
        }), null, interval, interval);
    }

    public void QuitApplication() => Environment.Exit(0);

    /// <summary>Nothing is drawn, so nothing has a size.</summary>
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new(Size.Zero);

    class EmptyStore : IIsolatedStorageFile
    {
        public Task CreateDirectoryAsync(string path) => Task.CompletedTask;
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(true);
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(false);
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(DateTimeOffset.MinValue);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new MemoryStream());
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new MemoryStream());
    }

    /// <summary>Animations are drawing, which is not done here.</summary>
    class StillTicker : Ticker
    {
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }
}

class SystemResources : ISystemResourcesProvider
{
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
}

class PhoneScreen : Xamarin.Forms.Internals.DeviceInfo
{
    public override Size PixelScreenSize => new(1080, 2160);
    public override Size ScaledScreenSize => new(360, 720);
    public override double ScalingFactor => 3;
}
