/*
 * Asks a remote service whether a newer release exists and then tells the user they are current,
 * offers the homepage, or downloads the package and hands it to an external updater.
 * CheckForUpdateAsync fetches version JSON from a chain of endpoints and reads either of two
 * response shapes. It fills in a default file name and download address, then compares versions
 * through CompareVersions and NormalizeVersion. When FindUpdaterExecutable finds an updater beside
 * the application and the user agrees, PerformAutoUpdateAsync downloads the package, checks its
 * SHA-256 hash, starts the updater with this process id and shuts the application down. Every
 * dialog goes through AppDialogWindow, and silentIfLatest hides all of them except the new-version
 * prompt and what follows it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;

namespace NameCardVerifierWpf.Services;

public static class UpdateChecker
{
    public const string AppId = "NameCardVerifier";
    public const string ProductId = "namecard_check";
    public const string CurrentVersion = "1.1.1";
    public const string AppTitle = "명함 데이터 정합성 검수기";
    public const string HomepageDownloadUrl = "https://zaltetia.example/namecard-check.html";

    /// <summary>
    /// Host and port of the update server's history and download addresses. NAMECARD_UPDATE_HOST
    /// points them elsewhere, for example localhost:3099 for stubs/update-server.
    /// </summary>
    private static string UpdateHost =>
        Environment.GetEnvironmentVariable("NAMECARD_UPDATE_HOST") is { Length: > 0 } host ? host : "203.0.113.10:3099";

    /// <summary>
    /// Shared by every version check. The 15-second timeout applies to each request, so three
    /// failing endpoints in a row can take about 45 seconds before the error dialog appears.
    /// </summary>
    private static readonly HttpClient _httpClient = new HttpClient
    {
        Timeout = TimeSpan.FromSeconds(15)
    };

    /// <summary>
    /// Looks for three fixed names in the application's base directory, in this order, and returns
    /// the first that exists. A null result makes CheckForUpdateAsync offer the homepage instead of
    /// an automatic update.
    /// </summary>
    public static string? FindUpdaterExecutable()
    {
        var appDir = AppDomain.CurrentDomain.BaseDirectory;
        var candidates = new[]
        {
            Path.Combine(appDir, "update.exe"),
            Path.Combine(appDir, "DramelorUpdater.exe"),
            Path.Combine(appDir, "dramelor-updater.exe")
        };

        foreach (var path in candidates)
        {
            if (File.Exists(path))
                return path;
        }

        return null;
    }

    public static async Task CheckForUpdateAsync(Window? owner = null, bool silentIfLatest = false)
    {
        // A caller may omit the owner; dialogs are then parented to the application's main window.
        if (owner == null)
            owner = Application.Current.MainWindow;

        try
        {
            var url = $"https://zaltetia.example/api/product/{ProductId}/latest-version";
            string json = string.Empty;

            // Three endpoints are tried in turn: the product site, then the UpdateHost history,
            // then a local history. Only when the last one throws does control reach the outer
            // catch and its error dialog.
            try
            {
                json = await _httpClient.GetStringAsync(url);
            }
            catch
            {
                try
                {
                    var fallbackUrl = $"https://{UpdateHost}/api/NameCardVerifier/history";
                    json = await _httpClient.GetStringAsync(fallbackUrl);
                }
                catch
                {
                    var localFallback = "https://localhost:3099/api/NameCardVerifier/history";
                    json = await _httpClient.GetStringAsync(localFallback);
                }
            }

            // Reached when a server answers successfully but with an empty or whitespace body.
            if (string.IsNullOrWhiteSpace(json))
            {
                if (!silentIfLatest)
                {
                    AppDialogWindow.Show(owner,
                        "업데이트 확인",
                        "업데이트 서버로부터 응답을 받을 수 없습니다.",
                        "네트워크 연결 상태를 확인해 주세요.",
                        false, "확인", "닫기");
                }
                return;
            }

            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            string latestVersion = string.Empty;
            string releaseNotes = string.Empty;
            string fileName = string.Empty;
            string checksum = string.Empty;
            string downloadUrl = string.Empty;

            // Two response shapes are accepted: an object with a "data" object, which alone may
            // carry downloadUrl, or an array whose first element is taken as the latest release.
            // Any other shape leaves latestVersion empty and ends in the "no version" dialog.
            if (root.TryGetProperty("data", out var dataEl) && dataEl.ValueKind == JsonValueKind.Object)
            {
                if (dataEl.TryGetProperty("version", out var v)) latestVersion = v.GetString() ?? string.Empty;
                if (dataEl.TryGetProperty("releaseNotes", out var n)) releaseNotes = n.GetString() ?? string.Empty;
                if (dataEl.TryGetProperty("fileName", out var f)) fileName = f.GetString() ?? string.Empty;
                if (dataEl.TryGetProperty("checksum", out var c)) checksum = c.GetString() ?? string.Empty;
                if (dataEl.TryGetProperty("downloadUrl", out var d))
                {
                    var givenUrl = d.GetString() ?? string.Empty;
                    if (!string.IsNullOrEmpty(givenUrl))
                    {
                        // A relative path such as "/files/x.zip" is prefixed with the product
                        // site's origin. Anything starting with "http" is used unchanged.
                        downloadUrl = givenUrl.StartsWith("http") ? givenUrl : "https://zaltetia.example" + givenUrl;
                    }
                }
            }
            else if (root.ValueKind == JsonValueKind.Array && root.GetArrayLength() > 0)
            {
                var first = root[0];
                if (first.TryGetProperty("version", out var v)) latestVersion = v.GetString() ?? string.Empty;
                if (first.TryGetProperty("releaseNotes", out var n)) releaseNotes = n.GetString() ?? string.Empty;
                if (first.TryGetProperty("fileName", out var f)) fileName = f.GetString() ?? string.Empty;
                if (first.TryGetProperty("checksum", out var c)) checksum = c.GetString() ?? string.Empty;
            }

            if (string.IsNullOrEmpty(latestVersion))
            {
                if (!silentIfLatest)
                {
                    AppDialogWindow.Show(owner,
                        "업데이트 확인",
                        "서버에 등록된 버전 정보가 없습니다.",
                        null,
                        false, "확인", "닫기");
                }
                return;
            }

            // Example: version "1.2.0" with no fileName gives "NameCardVerifier_v1.2.0.zip". That
            // name is escaped when it goes into the default download address below.
            if (string.IsNullOrEmpty(fileName))
                fileName = $"NameCardVerifier_v{latestVersion}.zip";

            if (string.IsNullOrEmpty(downloadUrl))
                downloadUrl = $"https://{UpdateHost}/api/NameCardVerifier/download/{Uri.EscapeDataString(fileName)}";

            // Only a strictly greater server version counts as an update. An equal or older one
            // takes the "already latest" branch.
            bool hasUpdate = CompareVersions(latestVersion, CurrentVersion) > 0;
            var updaterExe = FindUpdaterExecutable();

            if (hasUpdate)
            {
                string message = $"새 버전 v{latestVersion}이 나왔습니다.\n현재 버전은 v{CurrentVersion}입니다.";
                string? notes = string.IsNullOrWhiteSpace(releaseNotes) ? null : releaseNotes.Trim();

                if (updaterExe != null)
                {
                    bool ok = AppDialogWindow.Show(owner,
                        "새 버전",
                        message,
                        notes == null ? "지금 자동으로 업데이트할 수 있습니다." : notes + "\n\n지금 자동으로 업데이트할 수 있습니다.",
                        true, "업데이트", "나중에");

                    if (ok)
                    {
                        await PerformAutoUpdateAsync(owner, updaterExe, downloadUrl, fileName, checksum);
                    }
                }
                else
                {
                    bool open = AppDialogWindow.Show(owner,
                        "새 버전",
                        message,
                        notes == null ? "홈페이지에서 새 버전을 받을 수 있습니다." : notes + "\n\n홈페이지에서 새 버전을 받을 수 있습니다.",
                        true, "홈페이지 열기", "나중에");

                    if (open)
                    {
                        // Shell execution hands the address to the operating system, which opens
                        // it in the default browser.
                        Process.Start(new ProcessStartInfo(HomepageDownloadUrl) { UseShellExecute = true });
                    }
                }
            }
            else if (!silentIfLatest)
            {
                string autoReady = updaterExe != null
                    ? "자동 업데이트가 준비되어 있습니다. 새 버전이 나오면 확인 한 번으로 업데이트할 수 있습니다."
                    : "프로그램 폴더에 update.exe를 두면 다음 버전부터 자동 업데이트가 가능합니다.";

                AppDialogWindow.Show(owner,
                    "최신 버전 확인",
                    $"현재 최신 버전 v{CurrentVersion}을 사용하고 있습니다.\n\n" +
                    $"프로그램  {AppTitle}\n" +
                    $"제작  예제컴퍼니",
                    autoReady,
                    false, "확인", "닫기");
            }
        }
        catch (Exception ex)
        {
            // Catches failures from the last fallback request, JSON parsing, and anything else
            // above, including exceptions that PerformAutoUpdateAsync lets escape.
            if (!silentIfLatest)
            {
                AppDialogWindow.Show(owner,
                    "업데이트 확인",
                    "업데이트 확인 중 오류가 발생했습니다.",
                    ex.Message,
                    false, "확인", "닫기");
            }
        }
    }

    public static async Task PerformAutoUpdateAsync(Window? owner, string updaterExe, string downloadUrl, string fileName, string expectedChecksum)
    {
        // Path.GetFileName keeps only the last segment of the server-supplied name, so the package
        // lands directly in the temp folder. A later download with the same name overwrites it.
        string tempZipPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(fileName));

        try
        {
            // A separate client with a five-minute timeout is used because a whole package can
            // take longer than the shared client's 15 seconds. It is disposed when the method
            // ends.
            using var downloadClient = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
            var data = await downloadClient.GetByteArrayAsync(downloadUrl);
            await File.WriteAllBytesAsync(tempZipPath, data);

            string actualChecksum;
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(tempZipPath))
            {
                var hash = await sha.ComputeHashAsync(stream);
                // Produces 64 lowercase hex characters, the form compared below and passed on to
                // the updater.
                actualChecksum = Convert.ToHexString(hash).ToLowerInvariant();
            }

            // A package without a checksum from the server is refused like one that differs.
            if (string.IsNullOrEmpty(expectedChecksum) || !actualChecksum.Equals(expectedChecksum.Trim().ToLowerInvariant(), StringComparison.OrdinalIgnoreCase))
            {
                // Failing to delete is ignored so that the abort dialog is still shown.
                try { File.Delete(tempZipPath); } catch { }
                AppDialogWindow.Show(owner,
                    "업데이트 중단",
                    "받은 파일의 내용이 서버 정보와 다릅니다.",
                    "보안을 위해 업데이트를 중단했습니다.",
                    false, "확인", "닫기");
                return;
            }

            // BaseDirectory normally ends with a separator. Left in place, a trailing backslash
            // before the closing quote of --dir "…" would escape that quote under Windows argument
            // parsing.
            var appDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
            // MainModule can be null, so the path falls back to the expected executable in the
            // application directory.
            var mainExe = Process.GetCurrentProcess().MainModule?.FileName ?? Path.Combine(appDir, "NameCardVerifier.exe");
            var currentPid = Process.GetCurrentProcess().Id;

            // The arguments give the updater the verified package, the directory to update, the
            // process id to wait for, the program to relaunch afterwards, and the hash already
            // checked here.
            var startInfo = new ProcessStartInfo
            {
                FileName = updaterExe,
                Arguments = $"--app \"{AppTitle}\" --zip \"{tempZipPath}\" --dir \"{appDir}\" --wait-pid {currentPid} --launch \"{mainExe}\" --checksum \"{actualChecksum}\"",
                WorkingDirectory = appDir,
                UseShellExecute = true
            };

            Process.Start(startInfo);
            // Exiting lets the updater, which waits on this process id, replace the application's
            // files.
            Application.Current.Shutdown();
        }
        catch (Exception ex)
        {
            // Removes any partly written or unverified package before reporting the failure.
            try
            {
                if (File.Exists(tempZipPath))
                    File.Delete(tempZipPath);
            }
            catch { }

            AppDialogWindow.Show(owner,
                "업데이트 오류",
                "자동 업데이트를 진행하지 못했습니다.",
                ex.Message + "\n홈페이지에서 직접 받을 수 있습니다.",
                false, "확인", "닫기");
        }
    }

    private static int CompareVersions(string v1, string v2)
    {
        try
        {
            Version parsed1 = new Version(NormalizeVersion(v1));
            Version parsed2 = new Version(NormalizeVersion(v2));
            return parsed1.CompareTo(parsed2);
        }
        catch
        {
            return string.Compare(v1, v2, StringComparison.OrdinalIgnoreCase);
        }
    }

    private static string NormalizeVersion(string v)
    {
        var parts = v.TrimStart('v', 'V').Split('.');
        if (parts.Length == 1) return parts[0] + ".0.0.0";
        if (parts.Length == 2) return parts[0] + "." + parts[1] + ".0.0";
        if (parts.Length == 3) return $"{parts[0]}.{parts[1]}.{parts[2]}.0";
        return string.Join(".", parts);
    }
}
