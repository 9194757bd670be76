/*
 * Supplies licenses for the control through the component-model license framework and picks trial
 * dialogs from a saved key string. At design time GetDesignTimeLicense builds a key, which
 * GetLicense saves into the license context and copies to FileView.networkPath; at run time the
 * saved key is read back into that same field. VerifyRunTimeLicense takes such a string, accepts
 * long strings that pass the LicenseHelper check, and otherwise parses a date-based trial key to
 * choose which AboutDlg to show.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace LogicNP.FileViewControl
{
	internal class SSLicenseProvider : LicenseProvider
	{

		// Trial dialog strings
		internal const string IDS_GRACEPERIOD = "Your 30-day trial has ended and 5-day grace period has started. During this grace period, the trial version will ALWAYS display this About Box. It is NEVER shown in the licensed version.\n\nUse the links below to buy the product or to get an EXTENSION OF EVALUATION.";
		internal const string IDS_TRAILENDED = "Your 30-day trial and 5 day grace period has ENDED. After the grace period, the trial version will ALWAYS display this About Box AND also insert an INCREASING DELAY AT STARTUP. This NEVER happens in the licensed version.\n\nUse the links below to buy the product or to get an EXTENSION OF EVALUATION.";
		internal const string IDS_NORMAL = "You are in the middle of your 30-day trial. During the trial period, the trial version will OCCASIONALLY shown this About Box at startup. It is NEVER shown in the licensed version.\n\nUse the links below to buy the product.";
		internal const string IDS_LICENSED = "FileView Control allows you to add a Windows-Explorer-like listview to your application, showing all the files and folders in the system exactly as Windows Explorer does. It mimics all aspects of the filelist used by Windows Explorer, right from Thumbnail, Details and GroupView, displaytexts, icons and overlayicons to contextmenus, dragdrop, AutoUpdate, infotips, renaming, virtual folders and much more.";

		public SSLicenseProvider()
		{}

		/// <summary>
		/// Any exception, including one thrown by the context, falls through to a license built on
		/// an empty string.
		/// </summary>
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			try
			{
				string sLic;
				License lic;
				if (context.UsageMode == LicenseUsageMode.Designtime)
				{
					// Achieve trial functionality at design time
					sLic = GetDesignTimeLicense();
					FileView.networkPath = sLic;
					context.SetSavedLicenseKey(type, sLic);
					lic = new SSLicense(sLic);
					return lic;
				}

				// Run time reads the key that design time saved for the same type, so
				// FileView.networkPath may receive null here.
				FileView.networkPath = context.GetSavedLicenseKey(type, null);
				License lic2 = new SSLicense(FileView.networkPath);
				return lic2;
			}
			catch
			{
				// Ignore any error occurred and return an empty license to
				// nag user later
			}
			return new SSLicense(String.Empty);
		}

		/// <summary>
		/// Keys of 20 characters or fewer are replaced by an encoded trial start date, which is
		/// today minus the day count returned by IsTrialOver.
		/// </summary>
		string GetDesignTimeLicense()
		{
			string sLic = LicenseHelper.GetValue("License");
			if (sLic.Length <= 20)
			{
				int nDaysLeft = LicenseHelper.IsTrialOver();
				DateTime now = DateTime.Now;
				now -= new TimeSpan(nDaysLeft, 0,0,0);
				// For example, 5 March 2010 with a day count of zero encodes as "135#63#20".
				sLic = ((now.Day + 130) + "#" + (now.Month + 60) + "#" + (now.Year - 1990));
			}
			return sLic;
		}

		internal static bool VerifyRunTimeLicense(string s)
		{
			if (s == null)
				s = String.Empty;
			// Only strings longer than 20 characters are checked as full licenses; if the check
			// fails, the unscrambled string drops through to the trial parse.
			if (s.Length > 20)
			{
				s = LicenseHelper.UnGarble(s);
				if (LicenseHelper.VerifyLicStr(s))
					return true;
			}

			// Time trial behavior
			int nDaysLeft = 0;
			int nMonth = 0, nDay = 0, nYear = 0;

			// Prepare for invalid license string
			string[] sTime = s.Split(new char[] { '#' });
			int i = 0;
			try
			{
				nDay = int.Parse(sTime[0]) - 130;
				nMonth = int.Parse(sTime[1]) - 60;
				nYear = int.Parse(sTime[2]) + 1990;
				// i reaches 3 only when all three parts parse; a missing part or a bad number
				// leaves it at 0, which counts as one day used.
				i = 3;
			}
			catch
			{}
			if (i < 3)	//Invalid string
				nDaysLeft = 1;
			else
			{
				// Check trail days left
				DateTime dt = DateTime.Now;
				TimeSpan span = dt - new DateTime(nYear, nMonth, nDay, 0,0,0);
				nDaysLeft = span.Days;
				// A start date in the future counts as 31 days, which lands in the grace-period
				// branch.
				if (nDaysLeft < 0)
					nDaysLeft = 31;
			}

			// About trial expired dialog
			if (nDaysLeft > 35)	// End of grace period & day over
			{
				AboutDlg dlg = new AboutDlg(IDS_TRAILENDED);
				dlg.ShowDialog();
				Cursor.Current = Cursors.WaitCursor;
				// Create startup delay
				int ms = 3000 + ((nDaysLeft - 30) * 200);
				System.Threading.Thread.Sleep(ms);

				return false;
			}
			// Within grace period but day over
			else if (nDaysLeft > 30)
			{
				AboutDlg dlg = new AboutDlg(IDS_GRACEPERIOD);
				dlg.ShowDialog();
				return false;
			}
			// Trial period
			else
			{
				// During the first 30 days the dialog appears only when
				// LicenseHelper.ShouldDisplayAboutBox allows it.
				if (!LicenseHelper.ShouldDisplayAboutBox())
					return false;
				AboutDlg dlg = new AboutDlg(IDS_NORMAL);
				dlg.ShowDialog();
			}

			// at startup, always return false
			return false;
		}

	}
}
