using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace XamarinFormsApp.Tests
{
    /// <summary>One course server stand-in and one phone (the UI thread is one per process) for all tests.</summary>
    public sealed class AppFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:5087";
        public readonly string Data = Path.Combine(Path.GetTempPath(), "xamarinformsapp-tests-" + Guid.NewGuid().ToString("N"));
        readonly WebApplication server;
        public readonly Phone.Phone Phone;

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("COURSE_SERVER_URL", Url);
            server = CourseServer.Program.Create(null, Url);
            server.StartAsync().Wait();
            Phone = new Phone.Phone(Data);
        }

        public string Storage => Path.Combine(Data, "securestorage.json");

        /// <summary>Back to an empty main page: no serial stored, no lesson downloaded.</summary>
        public string Home()
        {
            string screen;
            for (int i = 0; i < 10 && !((screen = Phone.Screen()).StartsWith("page: MainPage") && !screen.Contains("popup:")); i++)
            {
                if (screen.Contains("popup: AlertPopup"))
                    Tap("تایید");
                else
                    Phone.Do("back");
                Thread.Sleep(300);
            }
            Thread.Sleep(1000); // answers still on their way land first
            File.Delete(Storage);
            if (Directory.Exists(Path.Combine(Data, "Download")))
                Directory.Delete(Path.Combine(Data, "Download"), true);
            ViewModels.MainPageViewModel.NeedReload = true; // as at a fresh start
            Tap("اضافه کردن آموزش جدید");
            Phone.Do("back");
            return Phone.Wait("page: MainPage");
        }

        /// <summary>Taps the last tappable whose text contains text: popups come after the page.</summary>
        public string Tap(string text)
        {
            var number = Regex.Matches(Phone.Screen(), @"^\[(\d+)\] (.*)$", RegexOptions.Multiline)
                .Where(m => m.Groups[2].Value.Contains(text)).Select(m => m.Groups[1].Value).LastOrDefault();
            Assert.True(number != null, $"no '{text}' to tap:\n{Phone.Screen()}");
            return Phone.Do("tap " + number);
        }

        /// <summary>Adds a serial through PageAddCourse and waits for shown.</summary>
        public string AddCourse(string serial, string shown)
        {
            Tap("اضافه کردن آموزش جدید");
            Phone.Do("type 1 " + serial);
            Tap("تایید");
            return Phone.Wait(shown);
        }

        public void Dispose()
        {
            Phone.Dispose();
            server.StopAsync().Wait();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
