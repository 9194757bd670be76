/*
 * A License whose key is the string given to it, or empty by default; Dispose does nothing, so
 * there is nothing to release.
 */
namespace App {
    using System.ComponentModel;

    internal class TrialLicense
        : License {
        internal string keyValue;

        internal
        TrialLicense(
            string key
        ) => keyValue = key;

        internal
        TrialLicense() => keyValue = string
            .Empty;

        public override string
        LicenseKey { get => keyValue; }

        public override void
        Dispose() {
        }
    }
}
