/*
 * Stand-in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity and Forms.Init. Init installs
 * the platform services that the real Xamarin.Forms core needs (RuntimePlatform "Android",
 * main-thread dispatch through the Looper, timers, device info and system resources). Nothing is
 * drawn: the phone stand-in reads the Xamarin.Forms elements and prints them.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        public Application Application { get; private set; }

        protected void LoadApplication(Application application)
        {
            Application = application;
            Application.SetCurrentApplication(application);
        }

        /// <summary>The hardware back key: the current page may handle it, else it is popped.</summary>
        public override void OnBackPressed() => Application?.MainPage?.SendBackButtonPressed();
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized)
                return;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            IsInitialized = true;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PhoneDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class PhoneTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() =>
                timer = new Timer(_ => Looper.MainLooper.Post(s => SendSignals(), null), null, 16, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Thread.CurrentThread != Looper.MainLooper.Thread;
            public OSAppTheme RequestedTheme => OSAppTheme.Dark;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(_ => action(), null);
            public Ticker CreateTicker() => new PhoneTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => Console.WriteLine("open " + uri);
            public void QuitApplication() => Looper.MainLooper.Quit();

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(s => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
            }
        }
    }
}
