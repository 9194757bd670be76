/*
 * Groups compile-time string and number constants for the control's build label, stored value
 * names, license key location and the embedded public key resource.
 */
namespace LogicNP.FileViewControl {
    internal class stdafx {
        
        internal const string BUILD_STR = "Build : "+ "632004";
        internal const int NAGSCREEN_FREQUENCY = 5;
        internal const string ATOM_NAME = "Uttappa";
        internal const string VALUENAME = "ThreadingModel70";

        internal const string LICENSE_VALUENAME = "License";
        /// <summary>
        /// Null rather than text, so readers must treat it as absent.
        /// </summary>
        internal const string CONTNAME = null;
        internal const string ORDER_URL = "http://www.vendor.example/megapack/order_wpf.htm";

        internal const string productName = "FileView.WPF";

        internal const string LICENSE_KEYPATH = "Software\\LogicNPSoftware\\FileViewWPF2012";

        /// <summary>
        /// Manifest resource name, so it must match the embedded key's namespace-qualified name
        /// exactly.
        /// </summary>
        internal const string PUBLICKEY_RESOURCENAME = "LogicNP.FileViewControl.FileViewWPFPublicKey.key";
    }
}
