// Stand-in for the update server that UpdateChecker asks (not the real server): a small
// HttpListener on 127.0.0.1:3099 that serves the release zips of one local folder.
//
//   GET /api/NameCardVerifier/history               the releases, newest first, as a JSON array of
//                                                   { version, releaseNotes, fileName, checksum }
//   GET /api/NameCardVerifier/download/{fileName}   that zip
//   anything else                                   404
//
// A release is a file NameCardVerifier_v{version}.zip in the folder; its checksum is the SHA-256
// of the file in lower-case hex, its notes the text of NameCardVerifier_v{version}.txt if there
// is one.
//
//   dotnet run --project stubs/update-server -- <folder>
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

const string HistoryPath = "/api/NameCardVerifier/history";
const string DownloadPrefix = "/api/NameCardVerifier/download/";
var releaseName = new Regex(@"^NameCardVerifier_v(?<version>\d+(?:\.\d+){0,3})\.zip$");

if (args.Length != 1 || !Directory.Exists(args[0]))
{
    Console.Error.WriteLine("usage: update-server <folder with NameCardVerifier_v{version}.zip files>");
    return 2;
}
var folder = Path.GetFullPath(args[0]);

using var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:3099/");
listener.Start();
Console.WriteLine($"Update server stand-in on http://127.0.0.1:3099/, releases from {folder}");

while (true)
{
    var context = await listener.GetContextAsync();
    var response = context.Response;
    try
    {
        var path = context.Request.Url?.AbsolutePath ?? "";
        var isGet = context.Request.HttpMethod == "GET";
        if (isGet && path == HistoryPath)
        {
            Send(response, "application/json", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(History())));
        }
        else if (isGet && path.StartsWith(DownloadPrefix, StringComparison.Ordinal)
                 && Uri.UnescapeDataString(path[DownloadPrefix.Length..]) is var fileName
                 && releaseName.IsMatch(fileName) && Path.Combine(folder, fileName) is var zip && File.Exists(zip))
        {
            Send(response, "application/zip", File.ReadAllBytes(zip));
        }
        else
        {
            response.StatusCode = 404;
        }
    }
    catch (Exception exception)
    {
        Console.Error.WriteLine(exception.Message);
        response.StatusCode = 500;
    }
    Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url?.AbsolutePath} {response.StatusCode}");
    response.Close();
}

List<object> History()
    => Directory.GetFiles(folder, "NameCardVerifier_v*.zip")
        .Select(file => (File: file, Match: releaseName.Match(Path.GetFileName(file))))
        .Where(release => release.Match.Success)
        .Select(release => (release.File, Version: release.Match.Groups["version"].Value))
        .OrderByDescending(release => Version.Parse(release.Version.Contains('.') ? release.Version : release.Version + ".0"))
        .Select(release => (release.File, release.Version, Notes: Path.ChangeExtension(release.File, ".txt")))
        .Select(release => (object)new
        {
            version = release.Version,
            releaseNotes = File.Exists(release.Notes) ? File.ReadAllText(release.Notes) : "",
            fileName = Path.GetFileName(release.File),
            checksum = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(release.File))),
        })
        .ToList();

static void Send(HttpListenerResponse response, string contentType, byte[] body)
{
    response.ContentType = contentType;
    response.ContentLength64 = body.Length;
    response.OutputStream.Write(body);
}
