/*
 * Downloads one URL into a file. The events are raised on the thread that called Start: the
 * length once the response arrives, the progress from 0 to 1, and the outcome. The data goes to a
 * ".part" file that is renamed only when complete, so a cancelled or failed download leaves no file
 * under the final name.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace XamarinFormsApp.Helper
{
    public class Downloader
    {
        private readonly Uri uri;
        private readonly string file;
        private readonly CancellationToken token;

        public event Action<long> StartEvent;
        public event Action<double> ProgressEvent;
        public event Action<bool, Exception> CompletedEvent;

        public Downloader(Uri uri, string file, CancellationToken token)
        {
            this.uri = uri;
            this.file = file;
            this.token = token;
        }

        public async void Start()
        {
            var part = file + ".part";
            try
            {
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    response.EnsureSuccessStatusCode();
                    long length = response.Content.Headers.ContentLength ?? -1;
                    StartEvent?.Invoke(length);

                    using (var input = await response.Content.ReadAsStreamAsync())
                    using (var output = File.Create(part))
                    {
                        var buffer = new byte[81920];
                        long received = 0;
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, read, token);
                            received += read;
                            if (length > 0)
                                ProgressEvent?.Invoke((double)received / length);
                        }
                    }
                }

                if (File.Exists(file))
                    File.Delete(file);
                File.Move(part, file);
                CompletedEvent?.Invoke(false, null);
            }
            catch (Exception exception)
            {
                File.Delete(part);
                CompletedEvent?.Invoke(token.IsCancellationRequested, exception);
            }
        }
    }
}
