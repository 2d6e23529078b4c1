/*
 * Holds the launcher's settings as an XML document read and written through XmlSerializer, whose
 * attributes fix the root, element names and namespace of the stored file. XmlSerializer runs the
 * parameterless constructor first, so its values serve as defaults for any element missing from a
 * file.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Windows;

namespace QuareTia.Models
{
    /// <summary>
    /// A stored file whose root element uses a different namespace will not deserialize into this
    /// class.
    /// </summary>
    [XmlRoot("Settings", Namespace = "http://settings.launcher.example", IsNullable = false)]
    public class Settings
    {
        [XmlArray("ServerList")]
        [XmlArrayItem("Server")]
        public List<Server> ServerList { get; set; }

        [XmlElement("CloseOnRun")]
        public bool CloseOnRun { get; set; }

        [XmlElement("InstallPath")]
        public string InstallPath { get; set; }

        [XmlElement("WindowWidth")]
        public double WindowWidth { get; set; }

        [XmlElement("WindowHeight")]
        public double WindowHeight { get; set; }

        [XmlElement("WindowLeft")]
        public double WindowLeft { get; set; }

        [XmlElement("WindowTop")]
        public double WindowTop { get; set; }

        /// <summary>
        /// The enum is written by member name, such as Normal.
        /// </summary>
        [XmlElement("WindowState")]
        public WindowState WindowState { get; set; }

        [XmlElement("LastSelectedServerIndex")]
        public int LastSelectedServerIndex { get; set; }

        [XmlElement("EnableAdvancedMode")]
        public bool EnableAdvancedMode { get; set; }

        [XmlElement("Lockout")]
        public bool Lockout { get; set; }

        public Settings()
        {
            ServerList = new List<Server>();
            CloseOnRun = false;
            InstallPath = string.Empty;
            WindowWidth = 1400;
            WindowHeight = 800;
            WindowLeft = 100;
            WindowTop = 100;
            WindowState = WindowState.Normal;
            // -1 lies outside every valid list index, so it marks that no server is selected yet.
            LastSelectedServerIndex = -1;
            EnableAdvancedMode = false;
            Lockout = false;
        }
    }
}
