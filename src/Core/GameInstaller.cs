using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using QuareTia.Models;

namespace QuareTia.Core;

/// <summary>
/// Downloads a server's manifest and installs its game files into an install folder.
/// </summary>
public class GameInstaller
{
    private readonly HttpClient _httpClient;

    public GameInstaller(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// Returns the manifest and the hex SHA-256 of its bytes, for Server.ManifestHash. A download
    /// error or an unreadable manifest is thrown to the caller.
    /// </summary>
    public async Task<(Manifest Manifest, string Hash)> DownloadManifestAsync(string url, CancellationToken cancellationToken = default)
    {
        var bytes = await _httpClient.GetByteArrayAsync(url, cancellationToken);
        using var stream = new MemoryStream(bytes);
        var manifest = (Manifest)new XmlSerializer(typeof(Manifest)).Deserialize(stream)!;
        return (manifest, Convert.ToHexStringLower(SHA256.HashData(bytes)));
    }

    /// <summary>
    /// Installs each file of the manifest's file list under installFolder, keeping files that
    /// already match; progress goes from 0 to 1 as files are done.
    /// </summary>
    public async Task<InstallResult> InstallAsync(Manifest manifest, string installFolder,
        IProgress<double>? progress = null, CancellationToken cancellationToken = default)
    {
        var files = manifest.Filelist?.File ?? new();
        var root = Path.GetFullPath(installFolder);
        progress?.Report(0);
        try
        {
            for (int i = 0; i < files.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var file = files[i];
                var target = Path.GetFullPath(Path.Combine(root, file.Name));
                var relative = Path.GetRelativePath(root, target);
                if (relative is "." or ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar) || Path.IsPathRooted(relative))
                {
                    return InstallResult.SecurityViolation($"The file '{file.Name}' would be written outside the install folder.");
                }

                if (!Matches(target, file) && !await DownloadAsync(file, target, cancellationToken))
                {
                    return InstallResult.Failure($"The download of '{file.Name}' does not match its md5 in the manifest.");
                }
                progress?.Report((double)(i + 1) / files.Count);
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            return InstallResult.Cancelled();
        }
        catch (HttpRequestException ex)
        {
            return InstallResult.Failure(ex.Message);
        }

        return InstallResult.Success();
    }

    /// <summary>
    /// Downloads the file beside its target and moves it into place only when it matches the
    /// manifest, so a bad or partial download is never left behind.
    /// </summary>
    private async Task<bool> DownloadAsync(ManifestFile file, string target, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        var partPath = target + ".part";
        try
        {
            using (var response = await _httpClient.GetAsync(file.Url, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                response.EnsureSuccessStatusCode();
                await using var output = File.Create(partPath);
                await response.Content.CopyToAsync(output, cancellationToken);
            }

            if (!Matches(partPath, file)) return false;
            File.Move(partPath, target, true);
            return true;
        }
        finally
        {
            File.Delete(partPath);
        }
    }

    private static bool Matches(string path, ManifestFile file)
    {
        if (!File.Exists(path) || new FileInfo(path).Length != file.Size) return false;
        using var stream = File.OpenRead(path);
        return string.Equals(Convert.ToHexString(MD5.HashData(stream)), file.Md5, StringComparison.OrdinalIgnoreCase);
    }
}
