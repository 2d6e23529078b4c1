using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using QuareTia.Core;
using QuareTia.Models;
using Xunit;

namespace QuareTia.Tests;

public class ManifestConverterTests
{
    private const string Url = "https://manifests.example/a.manifest";

    private static Manifest Read(string profiles, string files = "<file name=\"game.exe\" size=\"1\" md5=\"00\"><url>https://files.example/game.exe</url></file>")
    {
        // Six buttons are served, but servers keep only the first five.
        var buttons = string.Concat(Enumerable.Range(1, 6).Select(i => $"<UIButton url=\"https://site.example/{i}\">Link {i}</UIButton>"));
        var xml = $"<manifest><profiles>{profiles}</profiles><filelist>{files}</filelist>" +
                  $"<UIButtonList>{buttons}</UIButtonList><launcherBackground url=\"https://site.example/bg.png\"/></manifest>";
        return (Manifest)new XmlSerializer(typeof(Manifest)).Deserialize(new StringReader(xml))!;
    }

    [Fact]
    public void CreatesOneServerPerProfileInOrder()
    {
        // Servers follow the order attribute, not the document order; a blank name becomes
        // "Unknown Server".
        var manifest = Read(
            "<launch exec=\"bin/test.exe\" order=\"2\">Test Server</launch>" +
            "<launch exec=\"bin/game.exe\" params=\"-server 1\" icon=\"https://site.example/icon.png\" order=\"1\">Main Server</launch>" +
            "<launch order=\"3\"> </launch>");

        var servers = ManifestConverter.CreateServersFromManifest(manifest, Url, "hash1");

        Assert.Equal(new[] { "Main Server", "Test Server", "Unknown Server" }, servers.Select(s => s.ServerName));
        var main = servers[0];
        Assert.Equal("bin/game.exe", main.Exec);
        Assert.Equal("-server 1", main.StartParams);
        Assert.Equal("https://site.example/icon.png", main.Icon);
        Assert.Equal("https://site.example/bg.png", main.BackgroundImage);
        Assert.Equal(Url, main.ManifestUrl);
        Assert.Equal("hash1", main.ManifestHash);
        Assert.False(main.IsValidated);
        Assert.Equal(5, main.BrowseButtonList.Count);
        Assert.Equal("Link 1", main.BrowseButtonList[0].Content);
        Assert.Equal("https://site.example/1", main.BrowseButtonList[0].Url);
        // A missing params attribute gives "", not null.
        Assert.Equal("", servers[1].StartParams);
    }

    [Fact]
    public void UpdateAddsUpdatesAndRemovesOnlyThisManifestsServers()
    {
        var existing = ManifestConverter.CreateServersFromManifest(
            Read("<launch exec=\"old.exe\" order=\"1\">Main</launch><launch order=\"2\">Retired</launch>"), Url, "hash1");
        // Same name but another manifest, so it must be left alone.
        var otherManifests = new Server { ServerName = "Retired", ManifestUrl = "https://manifests.example/b.manifest" };
        existing.Add(otherManifests);

        var result = ManifestConverter.UpdateServersFromManifest(existing,
            Read("<launch exec=\"new.exe\" order=\"1\">Main</launch><launch order=\"2\">Added</launch>"), Url, "hash2");

        Assert.Equal("Added", Assert.Single(result.ServersToAdd).ServerName);
        var updated = Assert.Single(result.ServersToUpdate);
        // Matched servers are the same objects, changed in place.
        Assert.Same(existing[0], updated);
        Assert.Equal("new.exe", updated.Exec);
        Assert.Equal("hash2", updated.ManifestHash);
        Assert.Same(existing[1], Assert.Single(result.ServersToRemove));
        Assert.True(result.HasChanges);

        // Nothing added or removed, only two in-place updates, so HasChanges stays false.
        var unchanged = ManifestConverter.UpdateServersFromManifest(existing,
            Read("<launch order=\"1\">Main</launch><launch order=\"2\">Retired</launch>"), Url, "hash3");
        Assert.Equal(2, unchanged.ServersToUpdate.Count);
        Assert.False(unchanged.HasChanges);

        // Two blank profiles both become "Unknown Server"; the one new profile matches the first,
        // and the second is removed.
        var blanks = ManifestConverter.CreateServersFromManifest(Read("<launch order=\"1\"/><launch order=\"2\"/>"), Url, "hash1");
        var fewer = ManifestConverter.UpdateServersFromManifest(blanks, Read("<launch exec=\"new.exe\"/>"), Url, "hash2");
        Assert.Same(blanks[0], Assert.Single(fewer.ServersToUpdate));
        Assert.Equal("new.exe", blanks[0].Exec);
        Assert.Same(blanks[1], Assert.Single(fewer.ServersToRemove));
    }

    [Fact]
    public void ValidManifestNeedsANamedProfileAndFiles()
    {
        // A valid manifest needs a profile with a non-blank name and at least one file.
        Assert.True(ManifestConverter.IsValidManifest(Read("<launch>Main</launch>")));
        Assert.False(ManifestConverter.IsValidManifest(Read("<launch>Main</launch>", files: "")));
        Assert.False(ManifestConverter.IsValidManifest(Read("<launch> </launch>")));
    }

    [Fact]
    public void PrimaryServerOfABlankFirstProfileIsItsUnknownServer()
    {
        var manifest = Read("<launch order=\"1\"> </launch><launch order=\"2\">Second</launch>");
        var servers = new List<Server> { new() { ServerName = "Elsewhere" } };
        servers.AddRange(ManifestConverter.CreateServersFromManifest(manifest, Url, "hash1"));

        // "Elsewhere" is not from this manifest; a blank first profile picks its "Unknown Server".
        Assert.Equal("Unknown Server", ManifestConverter.GetPrimaryServer(servers, manifest)!.ServerName);
        Assert.Null(ManifestConverter.GetPrimaryServer(new List<Server>(), manifest));
    }
}
