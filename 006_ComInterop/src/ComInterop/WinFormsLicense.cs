using System;
using System.ComponentModel;
using System.Windows.Forms;
using LogicNP.ShComboBoxControl;

namespace ComInterop {
	internal class TrialLicenseProvider : LicenseProvider {
		internal const string TrialEndedMessage = "Your 30-day trial has ended and 5-day grace period has started. During this grace period, the trial version will ALWAYS display this About Box. It is NEVER shown in the licensed version.\n\nUse the links below to buy the product or to get an EXTENSION OF EVALUATION.";
		internal const string GraceEndedMessage = "Your 30-day trial and 5 day grace period has ENDED. After the grace period, the trial version will ALWAYS display this About Box AND also insert an INCREASING DELAY AT STARTUP. This NEVER happens in the licensed version.\n\nUse the links below to buy the product or to get an EXTENSION OF EVALUATION.";
		internal const string TrialRunningMessage = "You are in the middle of your 30-day trial. During the trial period, the trial version will OCCASIONALLY shown this About Box at startup. It is NEVER shown in the licensed version.\n\nUse the links below to buy the product.";
		internal const string ProductDescription = @"ShComboBox allows you to add a Windows-Explorer-like drive-selection combobox to your application. It mimics all aspects of the Windows-Explorer combobox - from displaytexts, icons and overlayicons to virtual folders and much more.";

		public TrialLicenseProvider() {
		}

		public override License GetLicense(LicenseContext context,
			   Type type, object instance, bool allowExceptions) {
			try {
				if (context.UsageMode == LicenseUsageMode.Designtime) {
					string dateCode = GenerateDateCode();
					ComboBoxControl.LicenseKey = dateCode;
					context.SetSavedLicenseKey(type, dateCode);
					return new TrialLicense(dateCode);
				}
				ComboBoxControl.LicenseKey = context.GetSavedLicenseKey(type, null);
				return new TrialLicense(ComboBoxControl.LicenseKey);
			}
			// Due to a bug in the LicenseManager, it cannot handle exceptions properly:
			// If "context.GetSavedLicenseKey()" actually throws an exception, the designer will just
			// hang two or three minutes while waiting internally
			// for the exception to occur before finally going on. We therefore have to return a dummy 
			// License, rather than throwing the exception as would be more correct.
			catch (Exception) {
				;
			}
			return new TrialLicense(string.Empty);
		}

		private string GenerateDateCode() {
			string dateCode = LicenseHelper.ReadRegistryValue(StringResources.ReadString(2432));
			// If no stored DateCode is found, calculate one from the current date.
			if (dateCode.Length <= 20) {
				int trialDays = LicenseHelper.GetTrialDays();
				DateTime startDate = DateTime.Now;
				startDate -= new TimeSpan(trialDays, 0, 0, 0);
				dateCode = (startDate.Day + 130) + StringResources.ReadString(4091) + (startDate.Month + 60) + StringResources.ReadString(4091) + (startDate.Year - 1990);
			}
			return 
				dateCode;
		}

		// Returns true if the key is an activation key; otherwise shows the trial notice as needed and returns false.
		internal static bool CheckTrialStatus(string licenseKey) {

			if ((object)licenseKey == null)
				licenseKey = string.Empty;

			// A longer code holds an encoded DateCode - extract the actual DateCode from it.
			if (licenseKey.Length > 20) {
				licenseKey = LicenseHelper.ExtractDateCode(licenseKey);
				// If activation key - get out
				if (LicenseHelper.IsActivationKey(licenseKey))
					return true;
			}

			// extract day, month, year
			int day = 0, month = 0, year = 0;
			string[] parts = new string[4];
			string dateCode = licenseKey;
			char[] separators = new char[1]; separators[0] = '#';
			parts = dateCode.Split(separators);
			int parsedCount = 0;
			try {
				day = int.Parse(parts[0]) - 130;
				month = int.Parse(parts[1]) - 60;
				year = int.Parse(parts[2]) + 1990;
				parsedCount = 3;
			}
			// ignore exception here - an unparsable DateCode is treated as the first day of the trial.
			catch {
				;
			}

			// Get number of days
			int daysSince;
			if (parsedCount < 3)
				daysSince = 1;
			else {
				DateTime now = System.DateTime.Now;
				TimeSpan elapsed = now - new DateTime(year, month, day, 0, 0, 0, 0); // get time difference
				daysSince = elapsed.Days;
				if (daysSince < 0)
					daysSince = 31;	// Tell user to fill in trial period key
			}

			// More than 35 days since trial initialized (5 days grace period)
			if (daysSince > 35) {
				// Make sure About Box is displayed (activation OK or not) - don't continue here
				TrialNoticeForm expiredForm = new TrialNoticeForm(StringResources.ReadString(4094));
				DialogResult expiredResult = expiredForm.ShowDialog();

				// then also add an increasing delay
				expiredForm.Dispose();
				Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				int delay = 3000 + (daysSince - 30) * 200;
				System.Threading.Thread.Sleep(delay);
				return false;
			}
			else if (daysSince > 30) { // Grace Period
				// Always show About Box in grace period
				TrialNoticeForm graceForm = new TrialNoticeForm(StringResources.ReadString(4692));
				DialogResult graceResult = graceForm.ShowDialog();
				graceForm.Dispose();
				return false;
			}
			else { // Normal trial period
				if (LicenseHelper.ShouldShowTrialNotice()) {
					TrialNoticeForm trialForm = new TrialNoticeForm(StringResources.ReadString(5222));
					trialForm.ShowDialog();
					trialForm.Dispose();
				}
				return false;
			}
		}
	}

	/// <remarks>
	/// Inherit from License to define an actual license validation degree.
	/// </remarks>
	internal class TrialLicense : License {
		internal string StoredKey;
		internal TrialLicense(string licenseKey) {
			StoredKey = licenseKey; // constructor specifies the license key
		}

		internal TrialLicense() {
			StoredKey = string.Empty;
		}
		public override string LicenseKey {
			get { return StoredKey; }
		}

		public override void Dispose() {
		}
	}
}
