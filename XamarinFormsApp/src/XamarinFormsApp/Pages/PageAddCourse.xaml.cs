/*
 * Licenses a course from the serial typed in the entry. The OK tap builds a platform-prefixed
 * machine id, refuses a serial already found in the stored comma-joined list, asks the server for
 * a license, and on success appends the serial to secure storage. Both tap handlers share one
 * cancellation source, which exists only while a request is in flight. After a successful save the
 * page sets the main page's reload flag and pops itself.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Helper;
using Modules;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinFormsApp.Helper;
using XamarinFormsApp.ViewModels;

namespace XamarinFormsApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAddCourse : ContentPage
    {
        /// <summary>
        /// Created on each OK tap and disposed and nulled in finally, so Back's null-conditional
        /// Cancel only reaches a live request.
        /// </summary>
        CancellationTokenSource cancellationTokenSource;
        public PageAddCourse()
        {
            InitializeComponent();
        }

        void OnTappedBack(object sender, EventArgs e)
        {
            cancellationTokenSource?.Cancel();
            Navigation.PopAsync();
        }

        async void OnTappedOk(object sender, EventArgs e)
        {
            var deviceInfo = DependencyService.Get<IGetDeviceInfo>().GetDeviceInfo();
            var serial = entrySerial.Text;
            var sysinfo = Misc.GetDeviceInfoString(deviceInfo);
            string os = null;
            // For example, Android with DeviceId "x1" gives machine id "A-x1"; unlisted platforms
            // get no prefix.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    os = "I-";
                    break;
                case Device.macOS:
                    os = "M-";
                    break;
                case Device.Android:
                    os = "A-";
                    break;
                default:
                    os = string.Empty;
                    break;
            }

            var machineId = $"{os}{deviceInfo.DeviceId}";

            bool successfully = false;
            this.cancellationTokenSource = new CancellationTokenSource();

            try
            {
                // Null or empty means no serial has been stored yet.
                var licenses = await SecureStorage.GetAsync("licenses");
                if (!string.IsNullOrEmpty(licenses) && licenses.Contains(serial))
                {
                    await Messages.Alert(Navigation, "برای این محصول قبلا یک سریال اضافه شده است.");
                    return;
                }

                // The finally block hides this indicator on every exit, including the
                // duplicate-serial return before it was shown.
                Messages.Wait(Navigation, true);
                var result = await Web.GetLicense(this.cancellationTokenSource.Token, controllerName: "control", actionName: "license", id: serial, sysinfo: sysinfo, machineId: machineId, ProductId: 0);
                if (result.Error != null)
                {
                    await Messages.Error(Navigation, result.Error);
                    return;
                }

                if (result.Exception != null)
                {
                    // The inner exception's message is preferred when present.
                    var msg = result.Exception.InnerException?.Message ?? result.Exception.Message;
                    await Messages.Error(Navigation, msg);
                    return;
                }

                // For example, stored "111" plus serial "222" becomes "111,222".
                if (string.IsNullOrEmpty(licenses))
                {
                    licenses = serial;
                }
                else
                {
                    licenses = licenses + "," + serial;
                }

                await SecureStorage.SetAsync("licenses", licenses);

                successfully = true;
            }
            catch (OperationCanceledException)
            {
                // A request cancelled by Back ends here without saving or navigating.
                return;
            }
            finally
            {
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
                Messages.Wait(Navigation, false);
            }

            if (successfully)
            {
                await Task.Delay(500);
                MainPageViewModel.NeedReload = true;
                await this.Navigation.PopAsync();
            }
        }
    }
}
