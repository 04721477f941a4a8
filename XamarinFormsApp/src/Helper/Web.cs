/*
 * Requests to the course server through HttpWebRequest. Faults come back in the result's
 * Exception (a 404 as a WebException whose Response is the HttpWebResponse), the server's refusals
 * in its Error, and a cancelled token throws OperationCanceledException. The server address is one
 * setting, the environment variable COURSE_SERVER_URL.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Modules;
using XamarinFormsApp.Modules;

namespace Helper
{
    static class Web
    {
        private const int HeaderSize = 48;

        internal static string BaseUrl => (Environment.GetEnvironmentVariable("COURSE_SERVER_URL") ?? "http://localhost:5080").TrimEnd('/');

        internal static Task<CoursesResult> GetCourses(CancellationToken token, string licenses)
        {
            return GetJson<CoursesResult>(token, $"{BaseUrl}/control/courses/{Uri.EscapeDataString(licenses)}");
        }

        internal static Task<ContentResult> GetLicense(CancellationToken token, string controllerName, string actionName, string id, string sysinfo, string machineId, int ProductId)
        {
            // An empty entry gives a null id; escaped as empty, the server refuses it.
            var url = $"{BaseUrl}/{Uri.EscapeDataString(controllerName)}/{Uri.EscapeDataString(actionName)}/{Uri.EscapeDataString(id ?? "")}" +
                      $"?sysinfo={Uri.EscapeDataString(sysinfo)}&machineId={Uri.EscapeDataString(machineId)}&ProductId={ProductId}";
            return GetJson<ContentResult>(token, url);
        }

        /// <summary>
        /// Reads only the 48-byte plain header: "CVF1", the content id (32 hex digits) and the plain
        /// length (12 decimal digits).
        /// </summary>
        internal static Task<HeaderResult> GetContentHeader(CancellationToken token, string url)
        {
            return Get(token, url, request => request.AddRange(0, HeaderSize - 1), async stream =>
            {
                var bytes = new byte[HeaderSize];
                int count = 0, read;
                while (count < HeaderSize && (read = await stream.ReadAsync(bytes, count, HeaderSize - count, token)) > 0)
                    count += read;
                var text = Encoding.ASCII.GetString(bytes, 0, count);
                if (count < HeaderSize || !text.StartsWith("CVF1") || !long.TryParse(text.Substring(36), out long length) ||
                    !Guid.TryParseExact(text.Substring(4, 32), "N", out _))
                    return new HeaderResult { Error = "invalid_header" };
                return new HeaderResult { Header = new ContentHeader { Id = text.Substring(4, 32), Length = length } };
            });
        }

        private static Task<T> GetJson<T>(CancellationToken token, string url) where T : Result, new()
        {
            return Get(token, url, null, async stream =>
            {
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                    return (await reader.ReadToEndAsync()).Deserialize<T>();
            });
        }

        private static async Task<T> Get<T>(CancellationToken token, string url, Action<HttpWebRequest> prepare, Func<Stream, Task<T>> read) where T : Result, new()
        {
            token.ThrowIfCancellationRequested();
            try
            {
                var request = WebRequest.CreateHttp(url);
                prepare?.Invoke(request);
                using (token.Register(request.Abort))
                using (var response = await request.GetResponseAsync())
                using (var stream = response.GetResponseStream())
                    return await read(stream);
            }
            catch (Exception exception)
            {
                token.ThrowIfCancellationRequested();
                return new T { Exception = exception };
            }
        }
    }
}
