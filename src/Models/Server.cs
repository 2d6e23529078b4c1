using System.Collections.Generic;

namespace QuareTia.Models
{
    /// <summary>
    /// One launch profile of a manifest, kept in config.xml inside Settings.ServerList.
    /// </summary>
    public class Server
    {
        public string ServerName { get; set; } = string.Empty;

        /// <summary>
        /// The manifest this server came from; servers of one manifest share it.
        /// </summary>
        public string ManifestUrl { get; set; } = string.Empty;

        /// <summary>
        /// The game's executable, relative to the install folder.
        /// </summary>
        public string Exec { get; set; } = string.Empty;

        public string StartParams { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        public string BackgroundImage { get; set; } = string.Empty;
        public List<BrowseButton> BrowseButtonList { get; set; } = new();

        /// <summary>
        /// Hash of the manifest the server was last read from; a different hash means it changed.
        /// </summary>
        public string ManifestHash { get; set; } = string.Empty;

        /// <summary>
        /// True once the game files of this server have been installed and checked.
        /// </summary>
        public bool IsValidated { get; set; }

        /// <summary>
        /// The user's own arguments, passed after StartParams.
        /// </summary>
        public string AdditionalArgs { get; set; } = string.Empty;
    }

    public class BrowseButton
    {
        public string Content { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;
    }
}
