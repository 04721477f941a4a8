/*
 * Stand-in for the members of Mono.Android that the Droid head calls: activities, bundles, the
 * build and settings values of the device, screen orientation and the resource id manager. The
 * device here is the phone stand-in (stubs/Phone), so its values come from this machine and from a
 * file in the app's data folder. Looper is the phone's one UI thread with its own
 * synchronization context.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Content.Context
    {
        public Content.PM.ScreenOrientation RequestedOrientation { get; set; } = Content.PM.ScreenOrientation.Unspecified;
        protected virtual void OnCreate(OS.Bundle savedInstanceState) => Application.Context = this;
        public virtual void OnBackPressed() { }
    }

    public static class Application
    {
        public static Content.Context Context { get; internal set; }
    }
}

namespace Android.Content
{
    public class Context
    {
        public ContentResolver ContentResolver { get; } = new ContentResolver();
    }

    public class ContentResolver { }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024, UiMode = 512, ScreenLayout = 256, SmallestScreenSize = 2048 }
}

namespace Android.OS
{
    public class Bundle { }

    public static class Build
    {
        public static string Model => "Phone stand-in";
        public static string Manufacturer => "XamarinFormsApp";
        public static string Hardware => RuntimeInformation.ProcessArchitecture.ToString();

        public static class VERSION
        {
            public static string Release => Environment.OSVersion.Version.ToString();
        }
    }

    /// <summary>The UI thread: Prepare makes the calling thread the main thread, Loop runs posted work.</summary>
    public sealed class Looper : SynchronizationContext
    {
        public static Looper MainLooper { get; private set; }
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        public Thread Thread { get; private set; }

        public static void Prepare()
        {
            MainLooper = new Looper { Thread = Thread.CurrentThread };
            SetSynchronizationContext(MainLooper);
        }

        public static void Loop()
        {
            foreach (var (callback, state) in MainLooper.queue.GetConsumingEnumerable())
            {
                try { callback(state); }
                catch (Exception e) { Console.Error.WriteLine("UI thread: " + e); }
            }
        }

        public void Quit() => queue.CompleteAdding();
        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
                done.Wait();
                if (error != null) throw error;
            }
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The android_id is made once per data folder and kept, as a device keeps it.</summary>
            public static string GetString(Content.ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                    return null;
                var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "android_id");
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                }
                return File.ReadAllText(file);
            }
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
