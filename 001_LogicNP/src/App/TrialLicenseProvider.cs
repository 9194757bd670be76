/*
 * Supplies and checks FolderView trial keys. GetLicense makes a key at design time and saves it in
 * the license context, reads the saved key back at run time, stores it in the static
 * FolderView.fallbackPath and wraps it in a TrialLicense. IsLicenseValid judges a key: a long key
 * is checked by LicenseHelper, and a short one is read as an encoded start date. The days since
 * that date decide which AboutForm dialog, if any, appears; past 35 days there is also a startup
 * delay that grows with the days.
 */
namespace App {
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using LogicNP.FolderViewControl;

    internal class TrialLicenseProvider
        : LicenseProvider {
        internal const string
        TrialEndedMessage =
        "Your 30-day trial has ended and 5-day grace period has started. During this grace period, the trial version will ALWAYS display this About Box. It is NEVER shown in the licensed version.\n\nUse the links below to buy the product or to get an EXTENSION OF EVALUATION.";

        internal const string
        GracePeriodEndedMessage =
        "Your 30-day trial and 5 day grace period has ENDED. After the grace period, the trial version will ALWAYS display this About Box AND also insert an INCREASING DELAY AT STARTUP. This NEVER happens in the licensed version.\n\nUse the links below to buy the product or to get an EXTENSION OF EVALUATION.";

        internal const string
        TrialRunningMessage =
        "You are in the middle of your 30-day trial. During the trial period, the trial version will OCCASIONALLY shown this About Box at startup. It is NEVER shown in the licensed version.\n\nUse the links below to buy the product.";

        internal const string
        ProductDescription =
        "FolderView Control brings a Windows-Explorer-like folder treeview control to your applications complete with AutoUpdate, dragdrop, icons, contextmenus, non-filesystem items, default key-handling, infotips and renaming. It features powerful behavior control and customization functionality that takes it miles ahead of Windows Explorer by adding features like filtering, checkboxes, custom items and dragdrop control and customization of default contextmenus, displaynames, icons and infotips.";

        public
        TrialLicenseProvider() {
        }

        public override System.ComponentModel.License
        GetLicense(
            LicenseContext context,
            Type type,
            object instance,
            bool allowExceptions
        ) {
            try {
                // At design time the key is saved into the context so that a later run-time call
                // can read the same key back with GetSavedLicenseKey.
                if (context.UsageMode == LicenseUsageMode.Designtime) {
                    string key = GenerateTrialKey();
                    FolderView.fallbackPath =
                    key;

                    context.SetSavedLicenseKey(type, FolderView.fallbackPath);
                    return new TrialLicense(
                        FolderView.fallbackPath
                    );
                } else {
                    // At run time no key is generated; whatever the context holds for this type is
                    // used as the key.
                    FolderView.fallbackPath =
                    context.GetSavedLicenseKey(type, null);
                    return new TrialLicense(
                        FolderView.fallbackPath
                    );
                }
            } catch (Exception) {
            }

            // An exception in either branch ends here with an empty-key license rather than
            // propagating, whatever allowExceptions is.
            return new TrialLicense(string.Empty);
        }

        private string
        GenerateTrialKey() {
            // A value from LicenseHelper longer than 20 characters is returned unchanged, which
            // matches the long-key branch of IsLicenseValid; shorter values are replaced by an
            // encoded trial start date.
            string key =
            LicenseHelper.GetValue(
            StringTable.ReadPackedString(2915));

            if (key.Length <= 20) {
                int
                trialDays =
                LicenseHelper.GetTrialDaysUsed();
                System.DateTime
                startDate =
                System.DateTime.Now;
                // The start date is moved back by the value LicenseHelper returns.
                startDate -=
                new System.TimeSpan(trialDays, 0, 0, 0);
                // Each part is offset and joined by a table separator: a start of 5 March 2024
                // gives 135, 63 and 34 (5+130, 3+60, 2024-1990).
                key =
                ((startDate.Day + 130).ToString() + StringTable.ReadPackedString(8624) +
                (startDate.Month + 60).ToString() + StringTable.ReadPackedString(8624) +
                (startDate.Year - 1990).ToString());
            }

            return key;
        }

        /// <summary>
        /// Returns true only for a long key that LicenseHelper accepts. Every other path returns
        /// false, showing a dialog where the trial or grace stage calls for it.
        /// </summary>
        internal static bool
        IsLicenseValid(
            string key
        ) {
            // A null key becomes empty, fails the date parse below and so counts as day 1.
            if (null == key) {
                key = string.Empty;
            }

            // A long key that fails verification is not rejected here; it falls through to the
            // date parsing below.
            if (key.Length > 20) {
                key =
                LicenseHelper.Ungarble(
                    key);
                if (LicenseHelper.VerifyLicStr(
                    key)) return true;
            }

            int day = 0;
            int month = 0;
            int year = 0;

            // Convert the key to the days elapsed since the trial started
            string[] parts =
            key.Split(new char[] { '#' });
            // parsedCount reaches 3 only if all three parts parse; a missing part or non-number
            // leaves it at 0. For example, "135#63#34" gives 5 March 2024.
            int parsedCount = 0;
            try {
                day = int.Parse(parts[0]) - 130;
                month = int.Parse(parts[1]) - 60;
                year = int.Parse(parts[2]) + 1990;
                parsedCount = 3;
            } catch (Exception) {
            }

            int daysElapsed;
            if (parsedCount < 3) {
                daysElapsed = 1;
            } else {
                System.TimeSpan elapsed =
                System.DateTime.Now - new System.DateTime(year, month, day, 0, 0, 0);
                daysElapsed = elapsed.Days;
                // A start date in the future counts as 31 days, which lands in the trial-ended
                // stage.
                if (daysElapsed < 0) {
                    daysElapsed = 31;
                }
            }

            // Days 31 to 35 are the grace stage and days above 35 are past grace; within 30 days a
            // dialog appears only when a reminder is due.
            if (daysElapsed > 35) {
                AboutForm
                graceEndedForm =
                new AboutForm(
                  StringTable.ReadPackedString(8627));
                DialogResult graceEndedResult =
                graceEndedForm.ShowDialog();

                // Changes mouse cursor
                System.Windows.Forms.Cursor.Current =
                System.Windows.Forms.Cursors.WaitCursor;

                // The delay grows 200 ms per day past 30 from a 3000 ms base: at 40 days it is
                // 3000 + 10 × 200 = 5000 ms.
                int delay = 3000 + ((
                    daysElapsed - 30) * 200);

                System.Threading.Thread.Sleep(delay);

                return false;
            }

            if (daysElapsed > 30) {
                AboutForm
                trialEndedForm =
                new AboutForm(
                  StringTable.ReadPackedString(9225));
                DialogResult trialEndedResult =
                trialEndedForm.ShowDialog();
                return false;
            }

            // Within 30 days the result is false whether or not the dialog is shown.
            if (! LicenseHelper.IsReminderDue())
                return false;

            AboutForm
            trialRunningForm =
            new AboutForm(
              StringTable.ReadPackedString(9755));
            DialogResult trialRunningResult =
            trialRunningForm.ShowDialog();
            return false;
        }
    }
}
