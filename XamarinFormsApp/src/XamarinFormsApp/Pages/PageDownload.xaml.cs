/*
 * Downloads a file once the page appears, shows its size and progress, and leaves the page when
 * the download ends. The Downloader reports through three events whose handlers update controls on
 * the main thread, and the back tap cancels through the token source passed to it.
 */
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using XamarinFormsApp.Helper;

namespace XamarinFormsApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageDownload : ContentPage
    {
        Downloader downloader;
        CancellationTokenSource tokenSource = new CancellationTokenSource();

        public PageDownload(string url, string file)
        {
            InitializeComponent();

            Appearing += (s, e) =>
            {

                // Handlers are attached before Start so no event is raised without a listener.
                downloader = new Downloader(new Uri(url), file, tokenSource.Token);
                downloader.StartEvent += DownloaderStart;
                downloader.ProgressEvent += DownloaderProgress;
                downloader.CompletedEvent += DownloaderCompleted;
                downloader.Start();

            };
        }

        private void DownloaderStart(long length)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Integer division truncates: 5,500,000 bytes gives 5371, then 5, so "5 MB"; files
                // under 1 MB show 0.
                labelSize.Text = "حجم: "+(length / 1024 / 1024) + " MB";
            });
        }

        private void DownloaderProgress(double progress)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                progressBar.Progress = progress;
            });

        }

        private void DownloaderCompleted(bool cancelled, Exception exception)
        {
            if (cancelled)
            {
                Navigation.PopAsync();
                return;
            }
                if (exception != null)
                {
                    // Shows the inner exception's message when one exists, otherwise the outer
                    // one's.
                    string message = (exception.InnerException == null) ? "Error: " + exception.Message : "Error: " + exception.InnerException.Message;
                    DisplayAlert("result", message, "OK");
                }
                Navigation.PopAsync();
        }

        private void OnTappedBack(object sender, EventArgs e)
        {
            try
            {
                // Signals the token given to the Downloader; the page closes without waiting for
                // the download to stop.
                tokenSource.Cancel();
            }
            catch (OperationCanceledException) { }
           
            Navigation.PopAsync();
        }

    }
}
