using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuareTia.Models
{
    /// <summary>
    /// A server's manifest as XmlSerializer reads it: launch profiles, game files, link buttons and
    /// the launcher background.
    /// </summary>
    [XmlRoot("manifest")]
    public class Manifest
    {
        [XmlElement("profiles")]
        public Profiles? Profiles { get; set; }

        [XmlElement("filelist")]
        public Filelist? Filelist { get; set; }

        [XmlElement("UIButtonList")]
        public UIButtonList? UIButtonList { get; set; }

        [XmlElement("launcherBackground")]
        public LauncherBackground? LauncherBackground { get; set; }
    }

    public class Profiles
    {
        [XmlElement("launch")]
        public List<Launch>? Launch { get; set; }
    }

    /// <summary>
    /// One launch profile; its element text is the server's name.
    /// </summary>
    public class Launch
    {
        [XmlText]
        public string? Text { get; set; }

        [XmlAttribute("exec")]
        public string? Exec { get; set; }

        [XmlAttribute("params")]
        public string? Params { get; set; }

        [XmlAttribute("icon")]
        public string? Icon { get; set; }

        [XmlAttribute("order")]
        public int Order { get; set; }
    }

    public class Filelist
    {
        [XmlElement("file")]
        public List<ManifestFile>? File { get; set; }
    }

    /// <summary>
    /// One game file: its path under the install folder, size in bytes, md5 (hex) and download url.
    /// </summary>
    public class ManifestFile
    {
        [XmlAttribute("name")]
        public string Name { get; set; } = string.Empty;

        [XmlAttribute("size")]
        public long Size { get; set; }

        [XmlAttribute("md5")]
        public string Md5 { get; set; } = string.Empty;

        [XmlElement("url")]
        public string Url { get; set; } = string.Empty;
    }

    public class UIButtonList
    {
        [XmlElement("UIButton")]
        public List<UIButton>? UIButton { get; set; }
    }

    public class UIButton
    {
        [XmlText]
        public string Text { get; set; } = string.Empty;

        [XmlAttribute("url")]
        public string Url { get; set; } = string.Empty;
    }

    public class LauncherBackground
    {
        [XmlAttribute("url")]
        public string Url { get; set; } = string.Empty;
    }
}
