/*
 * Grants component licenses for the .NET LicenseManager. GetLicense builds a key from the
 * requested type's GUID, adding a design-time marker in designer mode, and passes it to
 * VerifyLicense. VerifyLicense accepts design-time keys outright; otherwise both the entry
 * assembly and this provider's assembly must pass a file-version-info check. A failed check
 * returns null or throws a LicenseException, depending on allowExceptions.
 */
using System.Reflection;

namespace LogicNP.Licensing
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;

    public sealed class WelnodorLicenseProvider : LicenseProvider
    {
        private const String DesignTimeLicenseHint = "design";

        /// <summary>
        /// Holds only the key passed at construction, so Dispose has nothing to release.
        /// </summary>
        private sealed class WelnodorLicense : License
        {
            public WelnodorLicense(String licenseKey)
            {
                this.LicenseKey = licenseKey;
            }

            public override String LicenseKey
            {
                get;
            }

            public override void Dispose()
            {
            }
        }

        public static Boolean VerifyLicense(License license)
        {
            Boolean IsValidAssembly(Assembly assembly)
            {
                try
                {
                    var assemblyInfo = FileVersionInfo.GetVersionInfo(assembly.Location);

                    if (assembly.GetName().Name == "WpfSurface")
                        return true;

                    if (assemblyInfo.LegalCopyright != null && assemblyInfo.LegalCopyright.IndexOf("welnodor", StringComparison.InvariantCultureIgnoreCase) > -1)
                        return true;

                    if (assemblyInfo.CompanyName != null && assemblyInfo.CompanyName.IndexOf("welnodor", StringComparison.InvariantCultureIgnoreCase) > -1)
                        return true;
                }
                catch
                {
                    // ignore
                }
                return false;
            }

            // A null key becomes an empty array; "guid|design" splits into two parts, and the
            // first part must parse as a GUID.
            var licenseKeyParts = license.LicenseKey?.Split('|') ?? System.Array.Empty<string>();
            if (licenseKeyParts.Length < 1 || !Guid.TryParse(licenseKeyParts[0], out var guid))
                return false;

            // Design-time keys skip the assembly checks.
            if (licenseKeyParts.Length >= 2 && licenseKeyParts[1] == DesignTimeLicenseHint)
                return true;

            return IsValidAssembly(Assembly.GetEntryAssembly()) && IsValidAssembly(typeof(WelnodorLicenseProvider).Assembly);
        }

        public override License GetLicense(LicenseContext context, Type type, Object? instance, Boolean allowExceptions)
        {
            // For example, in Designtime mode the key is the type GUID followed by "|design"; in
            // Runtime mode it is the bare GUID.
            var license = new WelnodorLicense(
                $"{type.GUID}" +
                (context.UsageMode == LicenseUsageMode.Designtime ? $"|{DesignTimeLicenseHint}" : String.Empty)
            );
            try
            {
                return VerifyLicense(license) ? license : NullResultOrThrow(context, type, instance, allowExceptions, null);
            }
            catch (Exception e)
            {
                // Exceptions from verification go through the same null-or-throw path and are kept
                // as the inner exception.
                return NullResultOrThrow(context, type, instance, allowExceptions, e);
            }
        }

        private static License? NullResultOrThrow(LicenseContext context, Type type, Object? instance, Boolean allowExceptions, Exception? innerException)
        {
            if (allowExceptions)
                throw new LicenseException(type, instance, $"Welnodor License Validation failed. (Type = {type}, Mode = {context.UsageMode})", innerException);

            return null;
        }
    }
}
