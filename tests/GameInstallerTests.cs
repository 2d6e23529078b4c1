/*
 * Tests GameInstaller against an in-memory HTTP handler, with a fresh temporary folder holding a
 * "game" install folder for each test. Serve registers a body under a URL and builds the
 * ManifestFile that describes it, WithFiles wraps files into a Manifest, and the handler records
 * which URLs were requested. The tests cover keeping matching files, failing on an md5 mismatch or
 * an HTTP 404 without leaving files behind, refusing paths outside the install folder,
 * cancellation, and the manifest hash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QuareTia.Core;
using QuareTia.Models;
using Xunit;

namespace QuareTia.Tests;

public class GameInstallerTests : IDisposable
{
    /// <summary>
    /// A random name under the temp folder keeps test runs apart.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly string _installFolder;
    private readonly Dictionary<string, string> _served = new();
    private readonly TestHttpHandler _handler;
    private readonly GameInstaller _installer;

    public GameInstallerTests()
    {
        _installFolder = Path.Combine(_folder, "game");
        Directory.CreateDirectory(_installFolder);
        // Bodies are looked up by the full URL; an unknown URL gets a 404, which GameInstaller
        // turns into a Failed result.
        _handler = new TestHttpHandler(request => _served.TryGetValue(request.RequestUri!.ToString(), out var body)
            ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body) }
            : new HttpResponseMessage(HttpStatusCode.NotFound));
        _installer = new GameInstaller(new HttpClient(_handler));
    }

    /// <summary>
    /// Deleting the whole folder also removes anything written beside the install folder.
    /// </summary>
    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// md5Of hashes other text while Size still counts the content, so the size check passes and
    /// only the md5 check fails; for example, "corrupted" gives 9 bytes with the md5 of "expected".
    /// </summary>
    private ManifestFile Serve(string name, string content, string? md5Of = null)
    {
        var url = "https://files.example/" + name;
        _served[url] = content;
        return new ManifestFile
        {
            Name = name,
            Size = Encoding.UTF8.GetByteCount(content),
            Md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(md5Of ?? content))),
            Url = url
        };
    }

    private static Manifest WithFiles(params ManifestFile[] files) =>
        new() { Filelist = new Filelist { File = new List<ManifestFile>(files) } };

    private class ProgressRecorder : IProgress<double>
    {
        public List<double> Values { get; } = new();
        public void Report(double value) => Values.Add(value);
    }

    [Fact]
    public async Task InstallsMissingFilesAndKeepsMatchingOnes()
    {
        var game = Serve("bin/game.exe", "game v2");
        var data = Serve("data.pak", "data");
        // The existing data.pak already matches in size and md5, so only game.exe should be
        // fetched.
        File.WriteAllText(Path.Combine(_installFolder, "data.pak"), "data");
        var progress = new ProgressRecorder();

        var result = await _installer.InstallAsync(WithFiles(game, data), _installFolder, progress);

        Assert.True(result.IsSuccess);
        Assert.Equal("game v2", File.ReadAllText(Path.Combine(_installFolder, "bin", "game.exe")));
        Assert.Equal(new[] { game.Url }, _handler.RequestedUrls);
        // The first 0 is reported before the loop, then 1/2 and 2/2 after each file.
        Assert.Equal(new[] { 0, 0.5, 1 }, progress.Values);
    }

    [Fact]
    public async Task BadDownloadsFailAndLeaveNothing()
    {
        var corrupt = Serve("game.exe", "corrupted", md5Of: "expected");
        // This file is never served, so its download gets a 404.
        var missing = new ManifestFile { Name = "gone.exe", Url = "https://files.example/gone.exe" };

        var mismatch = await _installer.InstallAsync(WithFiles(corrupt), _installFolder);
        var httpError = await _installer.InstallAsync(WithFiles(missing), _installFolder);

        Assert.Equal(InstallResultType.Failed, mismatch.ResultType);
        Assert.Contains("game.exe", mismatch.ErrorMessage);
        Assert.Equal(InstallResultType.Failed, httpError.ResultType);
        Assert.Contains("404", httpError.ErrorMessage);
        // Both failed downloads delete their .part file, so the install folder stays empty.
        Assert.Empty(Directory.GetFileSystemEntries(_installFolder));
    }

    [Fact]
    public async Task FileOutsideTheInstallFolderIsASecurityViolation()
    {
        // "../evil.txt" resolves to the test folder itself, one level above the install folder.
        var escaping = Serve("../evil.txt", "evil");

        var result = await _installer.InstallAsync(WithFiles(escaping), _installFolder);

        Assert.Equal(InstallResultType.SecurityViolation, result.ResultType);
        Assert.Contains("../evil.txt", result.ErrorMessage);
        Assert.False(File.Exists(Path.Combine(_folder, "evil.txt")));
        // The path check runs before any download, so no request is made.
        Assert.Empty(_handler.RequestedUrls);
    }

    [Fact]
    public async Task CancelledInstallIsCancelled()
    {
        // An already-cancelled token stops the loop at its first check.
        var result = await _installer.InstallAsync(WithFiles(Serve("game.exe", "game")), _installFolder,
            cancellationToken: new CancellationToken(true));

        Assert.Equal(InstallResultType.Cancelled, result.ResultType);
    }

    [Fact]
    public async Task DownloadedManifestComesWithAHashOfItsBytes()
    {
        const string url = "https://manifests.example/a.manifest";
        _served[url] = "<manifest><profiles><launch order=\"1\">Main</launch></profiles></manifest>";

        var (manifest, hash) = await _installer.DownloadManifestAsync(url);
        var (_, sameHash) = await _installer.DownloadManifestAsync(url);
        _served[url] = "<manifest/>";
        var (_, otherHash) = await _installer.DownloadManifestAsync(url);
        // This is set after the three downloads, for the throwing call below.
        _served[url] = "not xml";

        Assert.Equal("Main", Assert.Single(manifest.Profiles!.Launch!).Text);
        // SHA-256 gives 32 bytes, which are 64 hex characters.
        Assert.Equal(64, hash.Length);
        Assert.Equal(hash, sameHash);
        Assert.NotEqual(hash, otherHash);
        // XmlSerializer reports text that is not XML as InvalidOperationException, which
        // DownloadManifestAsync passes on.
        await Assert.ThrowsAsync<InvalidOperationException>(() => _installer.DownloadManifestAsync(url));
    }
}
