// Stand-in for the update server that UpdateChecker asks (not the real server): a small HTTPS
// server (ASP.NET Core's Kestrel, with the .NET developer certificate) on localhost:3099 that
// serves the release zips of one local folder.
//
//   GET /api/NameCardVerifier/history               the releases, newest first, as a JSON array of
//                                                   { version, releaseNotes, fileName, checksum }
//   GET /api/NameCardVerifier/download/{fileName}   that zip
//   any other path                                  404
//
// A release is a file NameCardVerifier_v{version}.zip in the folder; its checksum is the SHA-256
// of the file in lower-case hex, its notes the text of NameCardVerifier_v{version}.txt if there
// is one.
//
//   dotnet dev-certs https --trust
//   dotnet run --project stubs/update-server -- <folder>
using System.Security.Cryptography;
using System.Text.RegularExpressions;

var releaseName = new Regex(@"^NameCardVerifier_v(?<version>\d+(?:\.\d+){0,3})\.zip$");

if (args.Length != 1 || !Directory.Exists(args[0]))
{
    Console.Error.WriteLine("usage: update-server <folder with NameCardVerifier_v{version}.zip files>");
    return 2;
}
var folder = Path.GetFullPath(args[0]);

var builder = WebApplication.CreateBuilder();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(3099, listen => listen.UseHttps()));
var app = builder.Build();
app.MapGet("/api/NameCardVerifier/history", () => Results.Json(History()));
app.MapGet("/api/NameCardVerifier/download/{fileName}", (string fileName)
    => releaseName.IsMatch(fileName) && Path.Combine(folder, fileName) is var zip && File.Exists(zip)
        ? Results.File(zip, "application/zip")
        : Results.NotFound());
Console.WriteLine($"Update server stand-in on https://localhost:3099/, releases from {folder}");
app.Run();
return 0;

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
