/*
 * Groups fixed product constants as internal compile-time values for the assembly. These cover the
 * name, revision, build label, threading and license labels, an embedded key resource name, and a
 * registry key path.
 */
namespace Native
{
    internal class ProductInfo
    {
        internal const int ProductRevision = 9;
        internal const string ThreadingModel = "ThreadingModel70";
        internal const string PublicKeyResourceName = "LogicNP.ShComboBoxControl.ShComboBoxNetPublicKey.key";
        internal const string LicenseKind = "License";
        internal const string OrderUrl = "http://www.vendor.example/megapack/order_net.htm";
        internal const string BuildVersion = "Build : 622022";
        internal const string RegistryKeyPath = "Software\\LogicNPSoftware\\ShComboBoxNet2012";
        internal const string ProjectCodeName = "Uttappa";
        /// <summary>
        /// This value is null, so any reader must handle a null string.
        /// </summary>
        internal const string ReservedString = null;
        internal const string ProductName = "ShComboBox.Net";
    }
}
