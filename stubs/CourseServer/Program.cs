/*
 * Stand-in for the course server, which cannot be had. It reads its data file (courses.json, or
 * the file given as the first argument), encrypts the sample video for each content on start and
 * answers the app's requests from that data: activation, the course list, the content licence
 * and the encrypted lesson files with Range requests. Refusals are JSON {"error": ...}.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace CourseServer;

public record Data(Throttle Throttle, string Video, Serial[] Serials, Course[] Courses, Content[] Contents);
public record Throttle(int PieceBytes, int DelayMs, int AnswerDelayMs);
public record Serial(string Number, bool Paid, string[] Courses);
public record Course(string ProductId, string Name, string DisplayName, Lesson[] Lessons);
public record Lesson(string Id, string Name, string File);
public record Content(string File, string Id, string Password, string Salt, int Iterations, int ChunkSize);

public static class Program
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    public static void Main(string[] args) => Create(args.Length > 0 ? args[0] : null, DefaultUrl).Run();

    /// <summary>The server over a data file (null: courses.json beside the program), listening on url.</summary>
    public static WebApplication Create(string? dataFile, string url)
    {
        dataFile ??= Path.Combine(AppContext.BaseDirectory, "courses.json");
        var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFile), new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
        var video = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile))!, data.Video));
        var files = data.Contents.ToDictionary(c => c.File, c => Encrypt(video, c));

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
        var app = builder.Build();
        string Base(HttpRequest request) => $"{request.Scheme}://{request.Host}";
        Serial? FindSerial(string number) => data.Serials.FirstOrDefault(s => s.Number == number);
        IResult Error(string error) => Results.Json(new Dictionary<string, string> { ["error"] = error });
        // Answers take a while, as over a phone's network, so that a request can be cancelled.
        app.Use(async (context, next) =>
        {
            if (!context.Request.Path.StartsWithSegments("/content"))
                await Task.Delay(data.Throttle.AnswerDelayMs);
            await next(context);
        });

        app.MapGet("/control/license/{serial}", (string serial, string? sysinfo) =>
        {
            if (FindSerial(serial) == null)
                return Error("invalid_serial");
            return ReadDeviceReport(sysinfo, app.Logger) ? Results.Json(new { }) : Error("invalid_sysinfo");
        });

        app.MapGet("/control/courses/{serials}", (string serials, HttpRequest request) =>
        {
            var courses = serials.Split(',').Select(FindSerial).OfType<Serial>()
                .SelectMany(serial => serial.Courses.Select(id => (serial, course: data.Courses.First(c => c.ProductId == id))))
                .Select(pair => new Dictionary<string, object?>
                {
                    ["Name"] = pair.course.Name,
                    ["Lessons"] = pair.course.Lessons.Select(lesson => new Dictionary<string, object?>
                    {
                        ["Id"] = lesson.Id,
                        ["Url"] = $"{Base(request)}/content/{lesson.File}",
                        ["Name"] = lesson.Name,
                        ["VideoId"] = data.Contents.FirstOrDefault(c => c.File == lesson.File)?.Id ?? "",
                        ["Attachment"] = null,
                        ["Description"] = null,
                    }).ToArray(),
                    ["Serial"] = pair.serial.Number,
                    ["Watermark"] = pair.serial.Number,
                    ["ProductId"] = pair.course.ProductId,
                    ["ProductName"] = pair.course.Name,
                    ["DisplayName"] = pair.course.DisplayName,
                    ["UrlTelegram"] = null,
                }).ToArray();
            return courses.Length == 0 ? Error("invalid_serial") : Results.Json(new { courses });
        });

        app.MapGet("/content/{file}", (string file) => files.TryGetValue(file, out var bytes)
            ? Results.Stream(new ThrottledStream(bytes, data.Throttle), "application/octet-stream", enableRangeProcessing: true)
            : Results.NotFound());

        app.MapGet("/{contentId}/{fileName}/{serial}", (string contentId, string fileName, string serial, string? sysinfo) =>
        {
            var found = FindSerial(serial);
            if (found == null)
                return Error("invalid_serial");
            var content = data.Contents.FirstOrDefault(c => c.File == fileName && c.Id == contentId);
            var course = data.Courses.FirstOrDefault(c => found.Courses.Contains(c.ProductId) && c.Lessons.Any(l => l.File == fileName));
            if (content == null || course == null)
                return Error("invalid_content");
            if (!ReadDeviceReport(sysinfo, app.Logger))
                return Error("invalid_sysinfo");
            if (!found.Paid)
                return Error("installments_have_not_been_paid");
            return Results.Json(new Dictionary<string, string>
            {
                ["id"] = content.Id,
                ["date"] = DateTime.UtcNow.ToString("yyyy-MM-dd"),
                ["hash"] = Convert.ToHexString(SHA256.HashData(files[fileName])),
                ["salt"] = content.Salt,
                ["password"] = content.Password,
                ["iterations"] = content.Iterations.ToString(),
                ["chunk-size"] = content.ChunkSize.ToString(),
                ["video-name"] = data.Video,
                ["encrypted-video-name"] = content.File,
                ["product-id"] = course.ProductId,
            });
        });
        return app;
    }

    /// <summary>Decodes sysinfo (base64url, raw inflate, deviceInfoCollection XML) and logs it.</summary>
    static bool ReadDeviceReport(string? sysinfo, ILogger logger)
    {
        try
        {
            var text = sysinfo!.Replace('-', '+').Replace('_', '/');
            var bytes = Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
            using var inflate = new StreamReader(new DeflateStream(new MemoryStream(bytes), CompressionMode.Decompress), Encoding.ASCII);
            var root = XDocument.Parse(inflate.ReadToEnd()).Root!;
            if (root.Name != "deviceInfoCollection")
                return false;
            logger.LogInformation("device: {Report}", string.Join(", ", root.Elements().Select(e => $"{e.Name.LocalName}={e.Value}")));
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>The 48-byte header, then each ChunkSize piece of the video encrypted alone.</summary>
    public static byte[] Encrypt(byte[] video, Content content)
    {
        var derived = Rfc2898DeriveBytes.Pbkdf2(content.Password, Encoding.ASCII.GetBytes(content.Salt), content.Iterations, HashAlgorithmName.SHA1, 48);
        using var aes = Aes.Create();
        aes.Key = derived[..32];
        aes.IV = derived[32..];
        using var output = new MemoryStream();
        output.Write(Encoding.ASCII.GetBytes($"CVF1{content.Id}{video.Length:D12}"));
        for (int at = 0; at < video.Length; at += content.ChunkSize)
            output.Write(aes.EncryptCbc(video.AsSpan(at, Math.Min(content.ChunkSize, video.Length - at)), aes.IV));
        return output.ToArray();
    }
}

/// <summary>Hands out the file in pieces with a pause before each, so that a download takes time.</summary>
sealed class ThrottledStream(byte[] data, Throttle throttle) : MemoryStream(data, false)
{
    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken token = default)
    {
        await Task.Delay(throttle.DelayMs, token);
        return await base.ReadAsync(buffer[..Math.Min(buffer.Length, throttle.PieceBytes)], token);
    }

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token) =>
        ReadAsync(buffer.AsMemory(offset, count), token).AsTask();
}
