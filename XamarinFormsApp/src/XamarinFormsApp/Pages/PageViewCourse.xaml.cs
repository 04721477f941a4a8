/*
 * Backs the course page: the constructor binds the lesson list and shows the course name, and
 * tapping a lesson runs one sequential chain. The chain checks the URL, fetches the file header
 * from the server, reads the device identity, requests a licence, downloads the video through a
 * popup if it is not stored locally, then opens the player. Each failed step shows a message and
 * returns early. One cancellation token source, created per tap, feeds both server calls.
 */
using Helper;
using Modules;
using System;
using System.IO;
using System.Net;
using System.Threading;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinFormsApp.Helper;
using XamarinFormsApp.Modules;
using XamarinFormsApp.ViewModels;

namespace XamarinFormsApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageViewCourse : ContentPage
    {
        /// <summary>
        /// Kept so the tap handler can read Serial for the licence request and ProductId for the
        /// local video path.
        /// </summary>
        public Course Course { get; }

        /// <summary>
        /// Replaced on every tap.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        public PageViewCourse(Course course)
        {
            Course = course;
            InitializeComponent();

            // The view model supplies the Lesson collection that the list binds to.
            BindingContext = new PageViewCourseViewModel(course);
            labelTitle.Text = course.DisplayName;
        }

        private void OnTappedBack(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on anything other than a Lesson are ignored.
            if (!(e.Item is Lesson lesson))
                return;

            var url = lesson.Url;

            // An invalid URL returns silently, before the wait indicator is shown.
            if (!global::Helper.Misc.IsValidHttpFileUrl(url))
                return;


            Messages.Wait(true);

            cancellationTokenSource = new CancellationTokenSource();

            // The result carries Error, Exception or Header; Header.Id is reused below for the
            // licence and the local file path.
            var header = await global::Helper.Web.GetContentHeader(cancellationTokenSource.Token, url);
            if (header.Error != null)
            {
                await Messages.Error(header.Error);
                return;
            }

            if (header.Exception != null)
            {
                // A 404 from the server shows the WebException message.
                if (header.Exception is WebException webEx &&
                    webEx.Response is HttpWebResponse resp &&
                    resp.StatusCode == HttpStatusCode.NotFound)
                {
                    await Messages.Error(webEx.Message);

                    return;
                }

                await Messages.Error(header.Exception.Message);

                return;
            }

            var fileName = System.IO.Path.GetFileName(new Uri(url).LocalPath);

            var deviceManager = DependencyService.Get<IGetDeviceInfo>();
            var deviceInfo = deviceManager.GetDeviceInfo();
            // Rejects an empty id and the "<error>" value returned by the device service.
            if (string.IsNullOrWhiteSpace(deviceInfo.DeviceId) || deviceInfo.DeviceId == "<error>")
            {
                await Messages.Error("شناسه دستگاه نامعتبر است.");

                return;
            }

                // For example, device id 1234 becomes "A-1234".
                var userDevice = "A-" + deviceInfo.DeviceId;
                var message =  global::Helper.Misc.GetDeviceInfoString(deviceInfo);

                // e.ItemIndex passes the tapped lesson's position in the list.
                var content = await global::Helper.Web.GetLicense(cancellationTokenSource.Token,
                                                          header.Header.Id,
                                                          fileName,
                                                          Course.Serial,
                                                          message,
                                                          userDevice,
                                                          e.ItemIndex);

                if (content.Error != null)
                {
                    string error;
                    // Only this error code gets its own alert text; every other error gets a
                    // generic alert.
                    if (content.Error == "installments_have_not_been_paid")
                    {
                        error = "قسط ها پرداخت نشده است";
                    }
                    else
                    {
                        error = "خطا در دریافت اطلاعات";
                    }

                    await Messages.Alert(error);

                    return;
                }

                // The path depends only on the product id and header id, so an already downloaded
                // file is reused on later taps.
                var videoFileName = global::Helper.Misc.GetVideoFile(Course.ProductId, header.Header.Id);

                if (!File.Exists(videoFileName))
                {
                    var videoDirectory = System.IO.Path.GetDirectoryName(videoFileName);
                    // The folder must exist before the popup writes the file into it.
                    if (!Directory.Exists(videoDirectory))
                    {
                        Directory.CreateDirectory(videoDirectory);
                    }

                    // A null popup result means the download succeeded; any other result is shown
                    // as error text.
                    var error = await Application.Current.MainPage.Navigation.ShowPopupAsync<object>(new DownloadPopup(url, videoFileName, lesson.Name));
                    if (error != null)
                    {
                        await Messages.Error(error as string);

                        return;
                    }
                }

                Messages.Wait(false);

                // The player receives the local file path and the licence content.
                await Navigation.PushAsync(new PageVideo(videoFileName, content));
            }
    }
}
