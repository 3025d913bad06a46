// Stand-in for an Android device and for the Shell renderer and platform services of Xamarin.Forms'
// Android platform. Xamarin.Forms core runs headless on one main thread; the screen is printed as
// text whenever it has changed and the app has settled, and touch comes as commands, one a line:
//   type NAME TEXT   sets an Editor's text
//   tap NAME         taps a Button, a span with a tap gesture (by its text) or a tab (x:Name or title)
//   pick LIST N      taps row N of a ListView
//   quit
// Alerts and the URLs the app asks to open are printed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android
{
    public class Emulator : IPlatformServices, ISystemResourcesProvider, IDisposable
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private Thread _main;
        private string _shown;

        public static Emulator Current { get; private set; }

        public string Screen => Invoke(Render);

        public static void Main()
        {
            using (Emulator emulator = Start())
            {
                string line;
                while ((line = Console.ReadLine()) != null && line != "quit")
                    emulator.Run(line);
            }
        }

        /// <summary>Boots the device and launches the activity marked MainLauncher, as Android does.</summary>
        public static Emulator Start()
        {
            Emulator emulator = Current = new Emulator();
            MessagingCenter.Subscribe<Page, AlertArguments>(emulator, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"alert: {alert.Title} / {alert.Message} [{alert.Cancel}]");
                // Every alert is answered at once with false, as if its cancel button were tapped;
                // on Android the alert waits for the user.
                alert.SetResult(false);
            });
            emulator._main = new Thread(emulator.Loop) { IsBackground = true };
            emulator._main.Start();
            Type launcher = typeof(Emulator).Assembly.GetTypes()
                .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            emulator.Invoke(() =>
            {
                ((Activity)Activator.CreateInstance(launcher)).Create(null);
                Console.WriteLine(emulator._shown = Render());
                return 0;
            });
            return emulator;
        }

        public void Run(string command) => BeginInvokeOnMainThread(() => Execute(command));

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            _queue.CompleteAdding();
            _main.Join();
        }

        internal void Show(Application application)
        {
            Shell shell = (Shell)application.MainPage;
            shell.IsPlatformEnabled = true;
            shell.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Shell.CurrentState))
                    ShowCurrentPage(shell);
            };
            ShowCurrentPage(shell);
            application.SendStart();
        }

        private static void ShowCurrentPage(Shell shell)
        {
            Page page = ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
            page.IsPlatformEnabled = true;
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
            while (!_queue.IsCompleted)
            {
                try
                {
                    if (_queue.TryTake(out Action action, 100))
                        action();
                    else if (Application.Current?.MainPage is Shell && Render() is string screen && screen != _shown)
                        Console.WriteLine(_shown = screen);
                }
                catch (Exception e)
                {
                    Console.WriteLine("FATAL EXCEPTION: " + e);
                }
            }
        }

        private T Invoke<T>(Func<T> function)
        {
            TaskCompletionSource<T> result = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(() =>
            {
                try { result.SetResult(function()); }
                catch (Exception e) { result.SetException(e); }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        private static string Render()
        {
            Shell shell = (Shell)Application.Current.MainPage;
            StringBuilder screen = new StringBuilder($"=== {shell.Title} ({Application.Current.RequestedTheme} theme)\ntabs:");
            foreach (ShellSection tab in ((IShellItemController)shell.CurrentItem).GetItems())
                screen.Append(tab == shell.CurrentItem.CurrentItem ? $" [{tab.Title}]" : $" {tab.Title}");
            screen.Append("\ntitle: " + shell.CurrentPage?.Title);
            foreach (Element element in Descendants(shell.CurrentPage))
            {
                switch (element)
                {
                    case Label label:
                        screen.Append($"\nLabel {label.StyleId}: {label.FormattedText?.ToString() ?? label.Text}");
                        break;
                    case InputView input:
                        screen.Append($"\n{input.GetType().Name} {input.StyleId}: {input.Text}");
                        break;
                    case Button button:
                        screen.Append($"\nButton {button.StyleId}: {button.Text} ({(button.IsEnabled ? "enabled" : "disabled")})");
                        break;
                    case ActivityIndicator indicator:
                        screen.Append($"\nActivityIndicator {indicator.StyleId}: {(indicator.IsRunning ? "running" : "stopped")}");
                        break;
                    case ListView list:
                        screen.Append($"\nListView {list.StyleId}:");
                        int row = 0;
                        foreach (ViewCell cell in ((ITemplatedItemsView<Cell>)list).TemplatedItems)
                            screen.Append($"\n  {row++}: " + string.Join(" | ", new[] { cell.View }.Concat(Descendants(cell.View))
                                .Select(v => v is Label l ? l.Text : v is ProgressBar p ? p.Progress.ToString("0.##") : null)
                                .Where(text => text != null)));
                        break;
                }
            }
            return screen.ToString();
        }

        private static IEnumerable<Element> Descendants(Element element)
        {
            if (element == null)
                yield break;
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                if (!(child is ListView))
                    foreach (Element descendant in Descendants(child))
                        yield return descendant;
            }
        }

        private void Execute(string command)
        {
            Shell shell = (Shell)Application.Current.MainPage;
            List<Element> elements = Descendants(shell.CurrentPage).ToList();
            string[] words = command.Split(new[] { ' ' }, 3);
            string name = command.Substring(words[0].Length).Trim();
            Span span = elements.OfType<Label>().Where(l => l.FormattedText != null)
                .SelectMany(l => l.FormattedText.Spans).FirstOrDefault(s => s.Text == name);
            Button button = elements.OfType<Button>().FirstOrDefault(b => (b.StyleId == name || b.Text == name) && b.IsEnabled);
            ShellSection tab = ((IShellItemController)shell.CurrentItem).GetItems()
                .FirstOrDefault(t => t.Title == name || t.CurrentItem.StyleId == name);
            if (words[0] == "type" && words.Length > 1)
                elements.OfType<InputView>().First(v => v.StyleId == words[1]).Text = words.Length > 2 ? words[2] : "";
            else if (words[0] == "pick" && words.Length > 2)
                elements.OfType<ListView>().First(v => v.StyleId == words[1]).NotifyRowTapped(int.Parse(words[2]), null);
            else if (words[0] == "tap" && button != null)
                button.SendClicked();
            else if (words[0] == "tap" && span != null)
                foreach (TapGestureRecognizer tap in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                    tap.SendTapped(null);
            else if (words[0] == "tap" && tab != null)
                shell.CurrentItem.CurrentItem = tab;
            else
                Console.WriteLine("cannot do: " + command);
        }

        // IPlatformServices: what Xamarin.Forms core asks of the platform.
        public bool IsInvokeRequired => Thread.CurrentThread != _main;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here, whatever the device is set to; Xamarin.Forms on Android follows the
        /// phone's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _queue.TryAdd(action);

        public void OpenUriAction(Uri uri) => Console.WriteLine("open URL: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>The text console has one font size.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Every view measures as an empty size here; the Android platform measures the native
        /// view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        /// <summary>
        /// Any animation throws here; Xamarin.Forms on Android drives animations with a platform
        /// ticker.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException("no animations on the console");

        /// <summary>
        /// Both hash methods throw here, where the Android platform returns a hash of the input.
        /// </summary>
        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("images are not loaded on the console");

        public IIsolatedStorageFile GetUserStoreForApplication() => new CacheFolder();

        public void QuitApplication() => _queue.CompleteAdding();

        /// <summary>The app's store, a folder in the temporary files.</summary>
        private class CacheFolder : IIsolatedStorageFile
        {
            private readonly string _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "LANVIRIA")).FullName;

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(File.Open(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));

            private string Full(string path) => Path.Combine(_root, path);
        }

        private class MainThreadContext : SynchronizationContext
        {
            private readonly Emulator _emulator;

            public MainThreadContext(Emulator emulator) => _emulator = emulator;

            public override void Post(SendOrPostCallback callback, object state) =>
                _emulator.BeginInvokeOnMainThread(() => callback(state));
        }
    }
}
