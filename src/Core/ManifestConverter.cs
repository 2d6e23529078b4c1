using QuareTia.Models;
using System.Collections.Generic;
using System.Linq;

namespace QuareTia.Core;

/// <summary>
/// Turns manifest launch profiles into Server entries. A profile with a blank Text is named
/// "Unknown Server", and at most the first 5 UI buttons are kept for each server.
/// </summary>
public static class ManifestConverter
{
    /// <summary>
    /// Converts a Manifest to a list of Server objects for UI display.
    /// Each profile in the manifest becomes a separate server entry.
    /// </summary>
    public static List<Server> CreateServersFromManifest(Manifest manifest, string manifestUrl, string manifestHash)
    {
        var servers = new List<Server>();

        // Get all profiles in manifest order
        var profiles = manifest.Profiles?.Launch?.OrderBy(l => l.Order).ToList() ?? new List<Launch>();

        foreach (var profile in profiles)
        {
            var serverName = !string.IsNullOrWhiteSpace(profile.Text) ? profile.Text : "Unknown Server";

            // Convert UI buttons for this profile
            var browseButtons = manifest.UIButtonList?.UIButton?
                .Take(5)
                .Select(btn => new BrowseButton
                {
                    Content = btn.Text,
                    Url = btn.Url
                })
                .ToList() ?? new List<BrowseButton>();

            var server = new Server
            {
                // Source tracking (required)
                ManifestUrl = manifestUrl,

                // Profile-specific data
                ServerName = serverName,
                Exec = profile.Exec ?? "",
                StartParams = profile.Params ?? "",
                Icon = profile.Icon ?? "",

                // Shared from manifest
                BackgroundImage = manifest.LauncherBackground?.Url ?? "",
                BrowseButtonList = browseButtons,

                // Metadata
                ManifestHash = manifestHash,

                // Validation will happen later
                IsValidated = false
            };

            servers.Add(server);
        }

        return servers;
    }

    /// <summary>
    /// Updates servers from a manifest, preserving user data where possible.
    /// Returns information about which servers were added, updated, or removed.
    /// </summary>
    public static ManifestUpdateResult UpdateServersFromManifest(
        List<Server> existingServers,
        Manifest manifest,
        string manifestUrl,
        string newManifestHash)
    {
        var result = new ManifestUpdateResult();

        // Get existing servers from this manifest
        var serversFromThisManifest = existingServers.Where(s => s.ManifestUrl == manifestUrl).ToList();

        // Get new profiles from manifest
        var newProfilesInOrder = manifest.Profiles?.Launch?.OrderBy(l => l.Order).ToList() ?? new List<Launch>();

        // Create lookup dictionaries for efficient matching
        // Names may repeat (two blank profiles are both "Unknown Server"); servers of one name are
        // matched in order to the profiles of that name.
        var existingByName = serversFromThisManifest.GroupBy(s => s.ServerName).ToDictionary(g => g.Key, g => new Queue<Server>(g));
        var newByName = newProfilesInOrder.ToLookup(l => !string.IsNullOrWhiteSpace(l.Text) ? l.Text : "Unknown Server");

        // Find servers that no longer exist in manifest (remove)
        foreach (var existingServer in serversFromThisManifest)
        {
            // A server is listed for removal when its name no longer matches a profile left over by
            // the servers before it; a renamed profile therefore shows up as one removal plus one addition.
            if (existingByName[existingServer.ServerName].TakeWhile(s => s != existingServer).Count() >= newByName[existingServer.ServerName].Count())
            {
                result.ServersToRemove.Add(existingServer);
            }
        }

        // Process new profiles
        foreach (var newProfile in newProfilesInOrder)
        {
            var profileName = !string.IsNullOrWhiteSpace(newProfile.Text) ? newProfile.Text : "Unknown Server";

            // Matched servers are changed in place, so the caller's existing Server objects are
            // already updated before the caller reads the result.
            if (existingByName.TryGetValue(profileName, out var matches) && matches.TryDequeue(out var existingServer))
            {
                // Update existing server with new manifest data
                UpdateServerFromLaunch(existingServer, newProfile, manifest, newManifestHash);
                // Every matched server is listed here, even when none of its values changed.
                result.ServersToUpdate.Add(existingServer);
            }
            else
            {
                // Create new server from profile
                var newServer = new Server
                {
                    // Source tracking
                    ManifestUrl = manifestUrl,

                    // Profile-specific data
                    ServerName = profileName,
                    Exec = newProfile.Exec ?? "",
                    StartParams = newProfile.Params ?? "",
                    Icon = newProfile.Icon ?? "",

                    // Shared from manifest
                    BackgroundImage = manifest.LauncherBackground?.Url ?? "",
                    BrowseButtonList = manifest.UIButtonList?.UIButton?
                        .Take(5)
                        .Select(btn => new BrowseButton
                        {
                            Content = btn.Text,
                            Url = btn.Url
                        })
                        .ToList() ?? new List<BrowseButton>(),

                    // Metadata
                    ManifestHash = newManifestHash,

                    // Validation
                    IsValidated = false
                };

                result.ServersToAdd.Add(newServer);
            }
        }

        return result;
    }

    /// <summary>
    /// Updates an existing server with new manifest data while preserving user settings.
    /// </summary>
    private static void UpdateServerFromLaunch(Server server, Launch profile, Manifest newManifest, string newManifestHash)
    {
        // Update manifest-derived properties
        server.ServerName = !string.IsNullOrWhiteSpace(profile.Text) ? profile.Text : "Unknown Server";
        // Null manifest fields become empty strings, so a value that was previously set is cleared
        // when the new manifest drops it.
        server.Exec = profile.Exec ?? "";
        server.StartParams = profile.Params ?? "";
        server.Icon = profile.Icon ?? "";
        server.BackgroundImage = newManifest.LauncherBackground?.Url ?? "";
        server.ManifestHash = newManifestHash;

        // Update UI buttons
        server.BrowseButtonList = newManifest.UIButtonList?.UIButton?
            .Take(5)
            .Select(btn => new BrowseButton
            {
                Content = btn.Text,
                Url = btn.Url
            })
            .ToList() ?? new List<BrowseButton>();
    }

    /// <summary>
    /// Checks if a manifest would produce valid servers.
    /// </summary>
    public static bool IsValidManifest(Manifest manifest)
    {
        // Must have at least one profile
        var hasValidProfiles = manifest.Profiles?.Launch?.Any(l => !string.IsNullOrWhiteSpace(l.Text)) == true;

        // Must have file list
        var hasFileList = manifest.Filelist?.File?.Count > 0;

        // Both conditions are required: at least one profile with a non-blank Text, and a file
        // list with at least one entry.
        return hasValidProfiles && hasFileList;
    }

    /// <summary>
    /// Gets the primary server from manifest (first profile in order).
    /// </summary>
    public static Server? GetPrimaryServer(List<Server> servers, Manifest manifest)
    {
        // Returns null only when there are no servers; otherwise it always returns some server.
        if (servers.Count == 0) return null;

        var firstProfile = manifest.Profiles?.Launch?.OrderBy(l => l.Order).FirstOrDefault();
        if (firstProfile != null)
        {
            var primaryName = !string.IsNullOrWhiteSpace(firstProfile.Text) ? firstProfile.Text : "Unknown Server";
            return servers.FirstOrDefault(s => s.ServerName == primaryName) ?? servers.FirstOrDefault();
        }

        return servers.FirstOrDefault();
    }
}

/// <summary>
/// Result of updating servers from a manifest, tracking what changed.
/// </summary>
public class ManifestUpdateResult
{
    public List<Server> ServersToAdd { get; set; } = new();
    public List<Server> ServersToUpdate { get; set; } = new();
    public List<Server> ServersToRemove { get; set; } = new();
    
    /// <summary>
    /// Updates alone do not count as changes, so a result whose only entries are in ServersToUpdate
    /// reports false.
    /// </summary>
    public bool HasChanges => ServersToAdd.Count > 0 || ServersToRemove.Count > 0;
}
