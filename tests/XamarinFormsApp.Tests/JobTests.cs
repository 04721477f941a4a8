using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using Xamarin.Forms;
using XamarinFormsApp.Pages;
using Xunit;

namespace XamarinFormsApp.Tests
{
    /// <summary>The jobs, run on the phone stand-in as a user runs them.</summary>
    [Collection("app")]
    public class JobTests
    {
        const string Photo = "1111222233", Cook = "4444555566", Music = "7777888899";
        readonly AppFixture app;
        readonly Phone.Phone phone;

        public JobTests(AppFixture app)
        {
            this.app = app;
            phone = app.Phone;
            // xUnit builds a new instance for every test, so this reset runs before each one and
            // no test sees serials or lessons left by another.
            app.Home();
        }

        /// <summary>
        /// Path where a downloaded lesson is expected; the tests check that it exists, is absent,
        /// or is no longer held open.
        /// </summary>
        string Lesson(string contentId) => Path.Combine(app.Data, "Download", "101", contentId);

        [Fact]
        public void Start_ShowsMainPageAndAddPage()
        {
            var screen = phone.Screen();
            Assert.StartsWith("page: MainPage", screen);
            // Index 1 is the first line after the page line, so with no stored serial the add
            // button must be the first and only tappable.
            Assert.Equal("[1] اضافه کردن آموزش جدید", screen.Split('\n')[1].Trim());
            Assert.StartsWith("page: PageAddCourse", app.Tap("اضافه کردن آموزش جدید"));
            Assert.StartsWith("page: MainPage", phone.Do("back"));
        }

        [Fact]
        public void AddCourse_StoresSerialsAndListsTheirCourses()
        {
            app.AddCourse(Photo, "دوره عکاسی");
            var screen = app.AddCourse(Cook, "دوره آشپزی");
            Assert.Contains("دوره عکاسی", screen);
            // The serials are stored comma-joined under "licenses" in the order they were added,
            // here Photo then Cook.
            Assert.Contains($"\"licenses\":\"{Photo},{Cook}\"", File.ReadAllText(app.Storage));
        }

        [Fact]
        public void AddCourse_RefusesStoredAndUnknownSerials()
        {
            app.AddCourse(Photo, "دوره عکاسی");
            // A second add of the same serial only brings up an alert; the confirm tap closes it
            // and back leaves the add page, so the next add starts from the main page.
            app.AddCourse(Photo, "برای این محصول قبلا یک سریال اضافه شده است.");
            app.Tap("تایید");
            phone.Do("back");
            // A serial the server does not know is refused with the server's invalid_serial text,
            // and storage still holds only the first serial.
            app.AddCourse("1234567890", "invalid_serial");
            app.Tap("تایید");
            Assert.Contains($"\"licenses\":\"{Photo}\"", File.ReadAllText(app.Storage));
        }

        [Fact]
        public void AddCourse_BackCancelsTheRequest()
        {
            app.Tap("اضافه کردن آموزش جدید");
            phone.Do("type 1 " + Photo);
            app.Tap("تایید");
            // The screen is read while the request is still pending, so the waiting popup is on
            // top and its back button is the tappable that cancels.
            Assert.Contains("popup: WaitingPopup", phone.Screen());
            app.Tap("بازگشت");
            phone.Wait("page: MainPage");
            // Gives a late answer time to land; if it did, the serial would be stored or a popup
            // would be shown.
            Thread.Sleep(1500);
            Assert.False(File.Exists(app.Storage));
            Assert.DoesNotContain("popup:", phone.Screen());
        }

        [Fact]
        public void CourseList_ServerDownShowsErrorAndNextAppearanceRetries()
        {
            app.AddCourse(Photo, "دوره عکاسی");
            // Nothing listens on port 5088, so the list load fails with "Connection refused".
            // NeedReload makes the main page reload when it appears again, and the trip to the add
            // page and back makes it appear.
            Environment.SetEnvironmentVariable("COURSE_SERVER_URL", "http://127.0.0.1:5088");
            ViewModels.MainPageViewModel.NeedReload = true; // the app starts with the server down
            try
            {
                app.Tap("اضافه کردن آموزش جدید");
                phone.Do("back");
                phone.Wait("Connection refused");
            }
            finally
            {
                // Restored in finally, so a timeout in the wait still leaves the right server for
                // later tests.
                Environment.SetEnvironmentVariable("COURSE_SERVER_URL", AppFixture.Url);
            }
            // Closes the error alert. A second trip to the add page and back makes the main page
            // appear again, and the reload now reaches the real server.
            app.Tap("تایید");
            app.Tap("اضافه کردن آموزش جدید");
            phone.Do("back");
            phone.Wait("دوره عکاسی");
        }

        [Fact]
        public void OpenCourse_ShowsTitleAndLessons()
        {
            app.AddCourse(Photo, "دوره عکاسی");
            var screen = app.Tap("دوره عکاسی");
            Assert.StartsWith("page: PageViewCourse", screen);
            Assert.Contains("درس اول: نور", screen);
            Assert.Contains("درس سوم: رنگ", screen);
            Assert.StartsWith("page: MainPage", phone.Do("back"));
        }

        [Fact]
        public void WatchLesson_DownloadsOncePlaysInLandscapeAndRestoresPortrait()
        {
            app.AddCourse(Photo, "دوره عکاسی");
            app.Tap("دوره عکاسی");
            app.Tap("درس اول: نور");
            // The first watch downloads, so the download popup with its size line shows before
            // playback starts.
            Assert.Contains("popup: DownloadPopup", phone.Wait("حجم: 0 MB"));
            var screen = phone.Wait("player: Playing");
            Assert.Contains("page: PageVideo, orientation: Landscape", screen);
            Assert.Contains("video 160x120", screen);
            // Seeing the player's time reach 2 s shows that frames keep playing, not just that the
            // player has opened.
            phone.Wait("time 2 s");
            Assert.True(File.Exists(Lesson("901e30cfb78a4eb58dd07edab523ab2d")));
            Assert.StartsWith("page: PageViewCourse, orientation: Portrait", phone.Do("back"));
            // Opening with FileShare.None throws if any handle on the lesson file is still open,
            // so this checks that leaving the video page released it.
            using (File.Open(Lesson("901e30cfb78a4eb58dd07edab523ab2d"), FileMode.Open, FileAccess.Read, FileShare.None)) { }

            app.Tap("درس اول: نور");
            // On the second watch the file is reused, so no screen read before playback may show
            // the download popup.
            while (!(screen = phone.Screen()).Contains("player: Playing"))
                Assert.DoesNotContain("DownloadPopup", screen);
            phone.Do("back");
        }

        [Fact]
        public void WatchLesson_ErrorPaths()
        {
            app.AddCourse(Photo, "دوره عکاسی");
            app.Tap("دوره عکاسی");
            app.Tap("درس سوم: رنگ");
            // The third lesson's content is missing on the server, so the 404 text appears in an
            // alert.
            phone.Wait("(404) Not Found");
            app.Tap("تایید");

            app.Tap("درس دوم: قاب");
            phone.Wait("popup: DownloadPopup");
            app.Tap("انصراف");
            // Cancelling the download popup reports "cancelled", and no partial lesson file is
            // left behind.
            phone.Wait("cancelled");
            app.Tap("تایید");
            Assert.False(File.Exists(Lesson("671d79e7865649e9ac58eba69034e256")));

            phone.Do("back");
            app.AddCourse(Music, "دوره موسیقی");
            app.Tap("دوره موسیقی");
            app.Tap("درس اول");
            // A lesson of the Music course is refused before any download, with the message this
            // test waits for.
            phone.Wait("قسط ها پرداخت نشده است");
            app.Tap("تایید");
        }

        [Fact]
        public void PageDownload_WritesTheFileAndCloses()
        {
            var file = Path.Combine(app.Data, "page-download.cvf");
            var url = AppFixture.Url + "/content/cook-1.cvf";
            // PageDownload is pushed straight onto the UI thread's navigation, since no tap leads
            // to it. Its progress bar shows while the file downloads, and the page pops itself
            // when done, which brings back the main page.
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.Navigation.PushAsync(new PageDownload(url, file)));
            Assert.Contains("progress:", phone.Wait("page: PageDownload"));
            phone.Wait("page: MainPage");
            using (var http = new HttpClient())
                Assert.Equal(http.GetByteArrayAsync(url).Result, File.ReadAllBytes(file));
        }
    }
}
