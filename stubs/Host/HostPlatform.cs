// Stand-in for the Android host under Xamarin.Forms: what Forms.Init and the page renderers do on a
// phone (main thread, timers, named sizes, system resources, dialogs, page appearing), with no screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RaldeVik.Stubs.Host
{
    public static class HostPlatform
    {
        static readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        static Thread _mainThread;

        /// <summary>Every alert and action sheet the screen showed, as "title|message".</summary>
        public static readonly List<string> Dialogs = new List<string>();

        /// <summary>Answers a test queued for the next dialogs (button texts); else accept / first choice.</summary>
        public static readonly ConcurrentQueue<string> Answers = new ConcurrentQueue<string>();

        public static bool IsMainThread => Thread.CurrentThread == _mainThread;

        public static void Init()
        {
            if (_mainThread != null)
            {
                return;
            }
            _mainThread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainContext());
                foreach (Action action in _queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[main thread] " + e);
                    }
                }
            }) { IsBackground = true, Name = "main" };
            _mainThread.Start();
            Device.PlatformServices = new PlatformServices();
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<Rg.Plugins.Popup.Contracts.IPopupPlatform, PopupTracker>();
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(HostPlatform), Page.AlertSignalName, (page, args) =>
            {
                // Answered at once with no dialog shown, using the next queued text or the accept
                // button. The result is true only when that text equals Accept, so a queued Cancel
                // or any other text gives false.
                string answer = NextAnswer(args.Accept ?? args.Cancel);
                Record(args.Title, args.Message, $"[{args.Accept}/{args.Cancel}] -> {answer}");
                args.SetResult(args.Accept != null && answer == args.Accept);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(HostPlatform), Page.ActionSheetSignalName, (page, args) =>
            {
                // The sheet answers with the next queued text or its first button, and a queued
                // text need not be one of its buttons.
                string answer = NextAnswer(args.Buttons.FirstOrDefault() ?? args.Cancel);
                Record(args.Title, string.Join("/", args.Buttons), "-> " + answer);
                args.SetResult(answer);
            });
        }

        static string NextAnswer(string byDefault) => Answers.TryDequeue(out string queued) ? queued : byDefault;

        static void Record(string title, string message, string answer)
        {
            lock (Dialogs)
            {
                Dialogs.Add(title + "|" + message);
            }
            Console.WriteLine($"[dialog] {title}: {message} {answer}");
        }

        public static void Post(Action action) => _queue.Add(action);

        public static Task InvokeAsync(Action action) => InvokeAsync(() => { action(); return true; });

        public static Task<T> InvokeAsync<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>Waits until the condition, read on the main thread, holds; false on timeout.</summary>
        public static bool WaitUntil(Func<bool> condition, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                if (InvokeAsync(condition).Result)
                {
                    return true;
                }
                Thread.Sleep(20);
            }
            return false;
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => HostPlatform.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                }
                else
                {
                    InvokeAsync(() => d(state)).Wait();
                }
            }
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !IsMainThread;

            /// <summary>
            /// Always Light; on a phone Forms reports Dark when the system's night mode is on.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Post(action);

            public Ticker CreateTicker() => new HostTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (MD5 md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
                }
            }

            // The sizes Android's default text appearances give, in dp.
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    case NamedSize.Header: return 96;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Caption: return 12;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new HttpClient())
                {
                    return new MemoryStream(await client.GetByteArrayAsync(uri).ConfigureAwait(false));
                }
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();

            /// <summary>
            /// Only printed; on a phone Forms hands the URI to another app to open.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Post(() =>
                {
                    if (timer != null && !callback())
                    {
                        timer.Dispose();
                        timer = null;
                    }
                }), null, interval, interval);
            }

            public void QuitApplication() => Console.WriteLine("[quit]");

            /// <summary>
            /// Measures a view by its WidthRequest and HeightRequest, 0 where unset. A phone's
            /// renderers measure the content, such as a label's text, so unsized views here measure
            /// as empty.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
                => new SizeRequest(new Size(Math.Max(0, view.WidthRequest), Math.Max(0, view.HeightRequest)));
        }

        /// <summary>The app's private storage (Forms caches downloaded images there): a folder under the temp folder.</summary>
        class AppStore : IIsolatedStorageFile
        {
            static readonly string Root = Path.Combine(Path.GetTempPath(), "raldevik-store");

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Path.Combine(Root, path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(Root, path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(Root, path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Path.Combine(Root, path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
                => Task.FromResult<Stream>(new FileStream(Path.Combine(Root, path), mode, access, share));
        }

        class HostTicker : Ticker
        {
            Timer _timer;

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        class HostDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// A fixed 1080 by 1920 pixel screen at scale 3, that is 360 by 640 units; a phone
            /// reports its own.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// Always empty; on a phone Forms fills it with the Device.Styles entries such as
            /// BodyStyle, so here those dynamic resources find nothing.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
