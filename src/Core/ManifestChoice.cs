using System.Collections.Generic;

namespace QuareTia.Core
{
    /// <summary>
    /// Represents a manifest choice extracted from a .command file.
    /// Used to present user-friendly options instead of raw URLs.
    /// </summary>
    public class ManifestChoice
    {
        /// <summary>
        /// Full URL to the manifest.manifest file.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// User-friendly display name for the UI.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Indicates whether this manifest choice is currently selected.
        /// Default: false
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// True if this is a Rebirth manifest.
        /// </summary>
        public bool IsRebirth { get; set; }

        /// <summary>
        /// Track validation status
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Validation error message (if any)
        /// </summary>
        public string SecurityError { get; set; }

        /// <summary>
        /// List of server names
        /// </summary>
        public List<string> ServerNames { get; set; }

        /// <summary>
        /// Defaults give a choice that is valid, not selected, and has no error until validation
        /// says otherwise.
        /// </summary>
        public ManifestChoice()
        {
            Url = string.Empty;
            DisplayName = string.Empty;
            IsSelected = false;
            IsRebirth = false;
            // Starts valid, so a choice that is never checked still counts as valid.
            IsValid = true;
            // Null, not empty, is what marks that no validation error has been recorded.
            SecurityError = null;
            // Starts as an empty list rather than null, so callers can enumerate or add without a
            // null check.
            ServerNames = new List<string>();
        }
    }

    /// <summary>
    /// Encapsulates the result of a game installation operation.
    /// </summary>
    public class InstallResult
    {
        /// <summary>
        /// The type of installation result.
        /// </summary>
        public InstallResultType ResultType { get; set; }

        /// <summary>
        /// Error message if installation failed or had security violations.
        /// Null on successful installation.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Creates a successful installation result.
        /// </summary>
        public static InstallResult Success() =>
            new InstallResult { ResultType = InstallResultType.Success };

        /// <summary>
        /// Creates a failed installation result.
        /// </summary>
        public static InstallResult Failure(string message = null) =>
            new InstallResult { ResultType = InstallResultType.Failed, ErrorMessage = message };

        /// <summary>
        /// Creates a security violation result with error message.
        /// </summary>
        public static InstallResult SecurityViolation(string message) =>
            new InstallResult { ResultType = InstallResultType.SecurityViolation, ErrorMessage = message };

        /// <summary>
        /// Creates a cancelled result.
        /// </summary>
        public static InstallResult Cancelled() =>
            new InstallResult { ResultType = InstallResultType.Cancelled };

        /// <summary>
        /// Indicates whether the installation was successful.
        /// </summary>
        public bool IsSuccess => ResultType == InstallResultType.Success;
    }

    public enum InstallResultType
    {
        Success,
        Failed,
        SecurityViolation,
        Cancelled
    }
}
