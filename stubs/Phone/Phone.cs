/*
 * Stand-in for the phone. It starts the activity marked MainLauncher on one UI thread, plays the
 * renderer's part (pages appear and disappear, popups open) and prints the screen as text: page,
 * orientation, labels, entries, numbered tappables, progress bars, the player, then the popups on
 * top. Commands: tap N, type N TEXT, back, wait TEXT, quit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.OS;
using LibVLCSharp.Forms.Shared;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Phone
{
    public sealed class Phone : IDisposable
    {
        readonly List<Action> taps = new List<Action>();
        readonly List<Entry> entries = new List<Entry>();
        Activity activity;
        Page shown;

        /// <summary>The app's data folder is dataFolder: .NET takes LocalApplicationData from XDG_DATA_HOME.</summary>
        public Phone(string dataFolder)
        {
            System.IO.Directory.CreateDirectory(dataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            var started = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                Looper.Prepare();
                var type = AppDomain.CurrentDomain.Load("XamarinFormsApp.Android").GetTypes()
                    .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                activity = (Activity)Activator.CreateInstance(type);
                type.GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(activity, new object[] { null });
                started.Set();
                Looper.Loop();
            }) { IsBackground = true, Name = "UI" };
            thread.Start();
            started.Wait();
        }

        T OnUi<T>(Func<T> work)
        {
            T result = default;
            Looper.MainLooper.Send(_ => result = work(), null);
            return result;
        }

        /// <summary>Runs one command and returns the screen after it.</summary>
        public string Do(string command)
        {
            var parts = command.Trim().Split(new[] { ' ' }, 3);
            switch (parts[0])
            {
                case "tap":
                    OnUi(() => { Screen(); taps[int.Parse(parts[1]) - 1](); return 0; });
                    break;
                case "type":
                    OnUi(() => { Screen(); entries[int.Parse(parts[1]) - 1].Text = parts.Length > 2 ? parts[2] : ""; return 0; });
                    break;
                case "back":
                    OnUi(() => { if (!Popup.BackPressed()) activity.OnBackPressed(); return 0; });
                    break;
                case "wait":
                    return Wait(command.Trim().Substring(4).Trim());
                default:
                    throw new ArgumentException("unknown command: " + command);
            }
            Thread.Sleep(100);
            return Screen();
        }

        /// <summary>Waits until the screen shows text, at most 30 seconds, and returns the screen.</summary>
        public string Wait(string text)
        {
            var end = DateTime.Now.AddSeconds(30);
            string screen;
            while (!(screen = Screen()).Contains(text))
            {
                if (DateTime.Now > end)
                    throw new TimeoutException($"'{text}' not shown; screen:\n{screen}");
                Thread.Sleep(50);
            }
            return screen;
        }

        public string Screen() => OnUi(() =>
        {
            taps.Clear();
            entries.Clear();
            Page page = Xamarin.Forms.Application.Current.MainPage;
            while (page is NavigationPage navigation)
                page = navigation.CurrentPage;
            // Appearing and Disappearing are raised here, only when the screen is read, so a newly
            // current page gets them at the next Screen, Do or Wait call; the Xamarin.Forms
            // renderers on Android raise them as the page is shown.
            if (page != shown)
            {
                shown?.SendDisappearing();
                shown = page;
                page.SendAppearing();
            }
            var text = new StringBuilder();
            text.AppendLine($"page: {page.GetType().Name}, orientation: {activity.RequestedOrientation}");
            Walk(page, text);
            foreach (var popup in Popup.Open.ToList())
            {
                text.AppendLine($"popup: {popup.GetType().Name}");
                Walk(popup.Content, text);
            }
            return text.ToString();
        });

        void Walk(Element element, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Label label when !string.IsNullOrEmpty(label.Text):
                    text.AppendLine(label.Text);
                    return;
                case Entry entry:
                    entries.Add(entry);
                    text.AppendLine($"[entry {entries.Count}] {entry.Text}");
                    return;
                case Button button:
                    taps.Add(button.SendClicked);
                    text.AppendLine($"[{taps.Count}] {button.Text}");
                    return;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap:
                    taps.Add(() => tap.SendTapped(view));
                    text.AppendLine($"[{taps.Count}] {Texts(view)}");
                    return;
                case ProgressBar progress:
                    text.AppendLine($"progress: {progress.Progress:0.00}");
                    return;
                case ListView list:
                    for (int i = 0; i < list.TemplatedItems.Count; i++)
                    {
                        var cell = list.TemplatedItems[i];
                        int index = i;
                        taps.Add(() => list.NotifyRowTapped(index, cell));
                        text.AppendLine($"[{taps.Count}] {Texts(((ViewCell)cell).View)}");
                    }
                    return;
                case MediaPlayerElement player when player.MediaPlayer != null:
                    uint width = 0, height = 0;
                    player.MediaPlayer.Size(0, ref width, ref height);
                    text.AppendLine($"player: {player.MediaPlayer.State}, time {player.MediaPlayer.Time / 1000} s, video {width}x{height}");
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, text);
        }

        static string Texts(Element element) => element is Label label ? label.Text
            : string.Join(" ", ((IElementController)element).LogicalChildren.Select(Texts).Where(t => !string.IsNullOrEmpty(t)));

        public void Dispose() => Looper.MainLooper.Quit();
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var data = args.Length > 0 ? args[0] : System.IO.Path.Combine(System.IO.Path.GetTempPath(), "xamarinformsapp-phone");
            using (var phone = new Phone(data))
            {
                Console.WriteLine(phone.Screen());
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    if (line.Trim().Length == 0)
                        continue;
                    try { Console.WriteLine(phone.Do(line)); }
                    catch (Exception e) { Console.WriteLine("! " + e.Message); }
                }
            }
        }
    }
}
