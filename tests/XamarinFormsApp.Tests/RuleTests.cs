/*
 * Checks app helpers against code from the course server project. A file encrypted by the server
 * is read back through BoxedAppStream, the course JSON must keep per-lesson user data, and
 * Web.GetContentHeader must report good, missing and non-content URLs. The class sits in the "app"
 * collection so that the fixture's server is running for the header test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BoxedApp;
using CourseServer;
using Xunit;

namespace XamarinFormsApp.Tests
{
    [Collection("app")]
    public class RuleTests
    {
        [Fact]
        public void BoxedAppStream_DecryptsWhatTheServerEncrypts()
        {
            // Each byte is i*7 cut to its low eight bits, so the values vary and a chunk read at
            // the wrong offset gives a mismatch.
            var video = Enumerable.Range(0, 100).Select(i => (byte)(i * 7)).ToArray();
            var content = new Content("rule.cvf", Guid.NewGuid().ToString("N"), "secret", "salt-1234", 10, 32);
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, Program.Encrypt(video, content));
            // Key and IV are derived from the content's password, salt and iterations. The two
            // GetBytes calls continue one PBKDF2 output, so the key is its first 32 bytes and the
            // IV the next 16.
            using (var rfc = new Rfc2898DeriveBytes(content.Password, Encoding.ASCII.GetBytes(content.Salt), content.Iterations))
            {
                BoxedAppStream.Key = rfc.GetBytes(32);
                BoxedAppStream.IV = rfc.GetBytes(16);
            }
            // The key, IV and chunk size are static and must be set before the stream is opened.
            BoxedAppStream.ChunkSize = content.ChunkSize;

            // Read may return fewer bytes than asked, so this loops until count bytes are read or
            // a read returns 0. It returns only what was read, which makes a short read near the
            // end visible.
            byte[] Read(Stream stream, long at, int count)
            {
                stream.Seek(at, SeekOrigin.Begin);
                var buffer = new byte[count];
                int total = 0, read;
                while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
                    total += read;
                return buffer.Take(total).ToArray();
            }
            using (var stream = new BoxedAppStream(file))
            {
                // Length is the 100 plain bytes, not the size of the encrypted file.
                Assert.Equal(100, stream.Length);
                // Asking for 200 bytes from 0 returns just the 100 there are.
                Assert.Equal(video, Read(stream, 0, 200));
                Assert.Equal(video.Skip(40).Take(10), Read(stream, 40, 10));
                // Reads at 40 and then back at 28 check that seeking backwards, into data already
                // passed, decrypts correctly.
                Assert.Equal(video.Skip(28).Take(10), Read(stream, 28, 10));
                // Only 4 bytes remain after offset 96, so the read stops short of the 10 asked
                // for.
                Assert.Equal(video.Skip(96), Read(stream, 96, 10));
            }
        }

        [Fact]
        public void Courses_KeepTheUserLessonData()
        {
            // The lesson's data is stored as a list of Key/Value pairs, and after deserializing it
            // must be readable by key.
            var json = "{\"courses\":[{\"Name\":\"photography\",\"UserData\":{\"lessons\":[{\"id\":\"1\",\"data\":[{\"Key\":\"seen\",\"Value\":\"yes\"}]}]}}]}";
            var lesson = global::Helper.Json.Deserialize<global::Modules.CoursesResult>(json).Courses[0].UserData.Lessons[0];
            Assert.Equal("1", lesson.Id);
            Assert.Equal("yes", lesson.Data["seen"]);
        }

        [Fact]
        public void GetContentHeader_ReadsTheHeaderAndReportsMissingAndBadFiles()
        {
            var good = global::Helper.Web.GetContentHeader(CancellationToken.None, AppFixture.Url + "/content/cook-1.cvf").Result;
            Assert.Equal("d1565448d2ea4e0289061cdb18d102c1", good.Header.Id);

            var missing = global::Helper.Web.GetContentHeader(CancellationToken.None, AppFixture.Url + "/content/none.cvf").Result;
            // For a missing file the result carries the WebException, whose response holds the 404
            // status.
            var response = Assert.IsType<HttpWebResponse>(Assert.IsType<WebException>(missing.Exception).Response);
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);

            // This URL answers, but not with a content file, so the result has an Error and no
            // Header.
            var bad = global::Helper.Web.GetContentHeader(CancellationToken.None, AppFixture.Url + "/control/courses/1234567890").Result;
            Assert.NotNull(bad.Error);
            Assert.Null(bad.Header);
        }
    }
}
