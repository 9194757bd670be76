/*
 * Holds compile-time string and number constants for the component: a build label, registry value
 * and key names, and an embedded resource name.
 */
namespace LogicNP.FileViewControl {
    internal class stdafx {

        internal const string BUILD_STR = "Build : 632004";

        internal const int NAGSCREEN_FREQUENCY = 5;

        internal const string ATOM_NAME = "Uttappa";

        internal const string VALUENAME = "ThreadingModel70";

        internal const string LICENSE_VALUENAME = "License";

        /// <summary>
        /// CONTNAME is null, so any code that reads it must allow for a null string.
        /// </summary>
        internal const string CONTNAME = null;

        internal const string ORDER_URL = "http://www.vendor.example/megapack/order_wpf.htm";

        internal const string productName = "FileView.WPF";

        internal const string LICENSE_KEYPATH = "Software\\LogicNPSoftware\\FileViewWPF2012";

        internal const string PUBLICKEY_RESOURCENAME = "LogicNP.FileViewControl.FileViewWPFPublicKey.key";
    }
}
