/*
 * Plays an encrypted video full-screen in landscape. The constructor forces landscape and creates
 * one LibVLC instance. Each appearance derives a key and IV from the content's password, salt and
 * iteration count, opens the file through a decrypting stream and plays it. Leaving the page stops
 * playback, releases the player and the file, and restores portrait.
 */
using Modules;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LibVLCSharp.Shared;

namespace XamarinFormsApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageVideo : ContentPage
    {
        public string Url { get; }
        public string VideoFileName { get; }
        public ContentResult ContentResult { get; }

        private Media media;
        private Stream stream;
        /// <summary>
        /// Static, so one LibVLC is created and reused by every instance of this page.
        /// </summary>
        static LibVLC libVLC;
        private StreamMediaInput mediaInput;

        public PageVideo(string videoFileName, ContentResult contentResult)
        {
            VideoFileName = videoFileName;
            ContentResult = contentResult;

            InitializeComponent();

            DependencyService.Get<IOrientationService>().Landscape();

            if (libVLC == null)
            {
                libVLC = new LibVLC();
            }
            Appearing += PageAppearing;
            Disappearing += PageDisappearing;
        }

        private void PageAppearing(object sender, System.EventArgs e)
        {
            try
            {
                byte[] saltBytes = Encoding.ASCII.GetBytes(ContentResult.Salt);
                // int.Parse throws on non-numeric text, and the catch below shows that as an
                // alert.
                int iterations = int.Parse(ContentResult.Iterations);
                Rfc2898DeriveBytes rfc=new Rfc2898DeriveBytes(ContentResult.Password, saltBytes, iterations);

                // Successive GetBytes calls continue one output, so the IV is the 16 bytes after
                // the 32-byte key; swapping these lines changes both.
                BoxedApp.BoxedAppStream.Key = rfc.GetBytes(32);
                BoxedApp.BoxedAppStream.IV = rfc.GetBytes(16);
                BoxedApp.BoxedAppStream.ChunkSize = int.Parse(ContentResult.ChunkSize);

                // Key, IV and ChunkSize are static, so they are set before this stream is created.
                stream = new BoxedApp.BoxedAppStream(VideoFileName);
                byte[] header = new byte[48];
                // Reads up to 48 bytes before the stream is handed to the player.
                stream.Read(header, 0, header.Length);

                mediaInput = new StreamMediaInput(stream);
                media = new Media(libVLC, mediaInput);

                mediaPlayerElement.MediaPlayer = new MediaPlayer(media);
                mediaPlayerElement.MediaPlayer.Play();
            }
            catch (Exception ex)
            {
                 DisplayAlert("",ex.Message, "OK");
            }
        }

        private void PageDisappearing(object sender, System.EventArgs e)
        {
            // MediaPlayer is still null if setup failed before it was assigned.
            mediaPlayerElement.MediaPlayer?.Stop();
            // Each appearance opens its own file, media and player, so leaving releases them.
            mediaPlayerElement.MediaPlayer?.Dispose();
            media?.Dispose();
            mediaInput?.Dispose();
            stream?.Dispose();
            DependencyService.Get<IOrientationService>().Portrait();
        }
    }
}
