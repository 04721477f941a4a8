/*
 * Runs one download inside a popup and closes it with the outcome. The constructor ties a
 * Downloader to a shared cancellation token and routes its start, progress and completion events
 * to the size label, the progress bar and Dismiss. The download starts only once the popup has
 * opened.
 */
using System;
using System.Threading;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinFormsApp.Helper;

namespace XamarinFormsApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadPopup : Popup
    {
        private readonly Downloader downloader;

        /// <summary>
        /// Its token goes to the Downloader, so OnTappedBack can signal cancellation to it.
        /// </summary>
        private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();

        public DownloadPopup(string url, string file, string title)
        {
            InitializeComponent();

            labelName.Text = title;

            downloader = new Downloader(new Uri(url), file, tokenSource.Token);
            downloader.StartEvent += DownloaderStart;
            downloader.ProgressEvent += DownloaderProgress;
            downloader.CompletedEvent += DownloaderCompleted;

            Opened += (s, e) => downloader.Start();
        }

        private void DownloaderStart(long length)
        {
            // Integer division truncates: 5,500,000 bytes gives 5371 KB, shown as 5 MB.
            labelSize.Text = "حجم: " + length / 1024 / 1024 + " MB";
        }

        private void DownloaderProgress(double progress)
        {
            progressBar.Progress = progress;
        }

        private void DownloaderCompleted(bool cancelled, Exception exception)
        {
            // Cancellation is checked first, so a cancelled run reports "cancelled" even if an
            // exception is also passed.
            if (cancelled)
                Dismiss("cancelled");
            else if (exception != null)
                Dismiss("Error: " + (exception.InnerException?.Message ?? exception.Message));
            else
                Dismiss(null);
        }

        private void OnTappedBack(object sender, EventArgs e)
        {
            try
            {
                tokenSource.Cancel();
            }
            catch (OperationCanceledException)
            {

            }
            Dismiss("cancelled");
        }
    }
}
