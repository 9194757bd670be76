namespace App.Interop {
  using System;
  using System.Collections;
  using System.Windows.Forms;
  using System.ComponentModel;
  
  internal class TrialLicense : License {
    internal string licenseKey;

    internal TrialLicense(string licenseKey) {
      this.licenseKey = licenseKey;
    }

    internal TrialLicense() {
      licenseKey = "";
    }

    public override string LicenseKey {
      get { return licenseKey; }
    }

    public override void Dispose() {
    }
  }

	internal class TrialLicenseProvider : LicenseProvider {
    internal const string TrialEndedMessage = "Your 30-day trial has ended and 5-day grace period has started. During this grace period, the trial version will ALWAYS display this About Box. It is NEVER shown in the licensed version.\n\nUse the links below to buy the product or to get an EXTENSION OF EVALUATION.";
    internal const string TrialExpiredMessage = "Your 30-day trial and 5 day grace period has ENDED. After the grace period, the trial version will ALWAYS display this About Box AND also insert an INCREASING DELAY AT STARTUP. This NEVER happens in the licensed version.\n\nUse the links below to buy the product or to get an EXTENSION OF EVALUATION.";
    internal const string TrialRunningMessage = "You are in the middle of your 30-day trial. During the trial period, the trial version will OCCASIONALLY shown this About Box at startup. It is NEVER shown in the licensed version.\n\nUse the links below to buy the product.";
    internal const string ProductDescription = "ShellObjects.WPF is a set of components which allow your apps to display MSN/Office2003 style popups, put icons in the tray area, and create and read shortcut and internet shortcut files.";

    internal static string savedLicenseKey = null;
    internal static string defaultLicenseKey = StringTable.Get(12043);

    private static Hashtable heTypeTrialShown = new Hashtable();

    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
      try {
        if (context.UsageMode == LicenseUsageMode.Designtime) {
          savedLicenseKey = GetStringFromMAC();
          context.SetSavedLicenseKey(type, savedLicenseKey);
          return new TrialLicense(savedLicenseKey);
        }

        if (savedLicenseKey == null) {
          savedLicenseKey = context.GetSavedLicenseKey(type, null);
        }

        return new TrialLicense(savedLicenseKey);
      }
      catch {
        return new TrialLicense("");
      }
    }

    string GetStringFromMAC() {
      string glovertext = KeyValidator.GetEmbeddedKey(StringTable.Get(4989));

      if (glovertext.Length <= 20) {
        int delta = KeyValidator.GetTrialDelta();
        DateTime tNow = DateTime.Now;
        tNow -= new TimeSpan(delta, 0, 0, 0);
        glovertext = ((int)(tNow.Day + 130)).ToString() + StringTable.Get(10419) + ((int)(tNow.Month + 60)).ToString() + StringTable.Get(10419) + ((int)(tNow.Year - 1990)).ToString();
      }

      return glovertext;
    }

    internal static void CheckTrial(Type t, int trialDays) {
      if (heTypeTrialShown.Contains(t)) {
        return;
      }

      heTypeTrialShown[t] = true;

      bool noerr = LookAtLicense(TrialLicenseProvider.savedLicenseKey, trialDays);

      try {
        System.Diagnostics.Trace.WriteLine(StringTable.Get(10422) + noerr.ToString());
      }
      catch {
      }
    }

    private static bool LookAtLicense(string key, int trialDays) {
      if (key == null) {
        key = "";
      }

      if (key.Length > 20) {
        key = KeyValidator.DecodeKey(key);

        if (KeyValidator.IsKeyValid(key)) {
          return true;
        }
      }

      int year = 0, month = 0, day = 0;
      int mo = 0;

      string[] pieces = key.Split("#".ToCharArray());

      try {
        day = Int32.Parse(pieces[0]);
        day -= 130;
        month = Int32.Parse(pieces[1]);
        month -= 60;
        year = Int32.Parse(pieces[2]);
        year += 1990;
        mo = 3;
      }
      catch {
      }

      int days = 0;

      if (mo < 3) {
        days = 1;
      }
      else {
        DateTime tTrial = new DateTime(year, month, day, 0, 0, 0);
        DateTime tNow = DateTime.Now;
        TimeSpan elapsed = tNow - tTrial;
        days = (int)elapsed.Days;
        if (days < 0) {
          days = 31;
        }
      }

      if (trialDays <= 7) {
        if (days > 35) {
          PropertiesForm ndlg3 = new PropertiesForm(StringTable.Get(10471));
          DialogResult dr = ndlg3.ShowDialog();
          Cursor.Current = Cursors.WaitCursor;

          int errDelay = 3000 + (days - 30) * 200;

          System.Threading.Thread.Sleep(errDelay);
          return false;
        }

        if (days > 30) {
          PropertiesForm ndlg2 = new PropertiesForm(StringTable.Get(11069));
          DialogResult dr = ndlg2.ShowDialog();
          return false;
        }
      }

      if (!KeyValidator.ShouldShowReminder(trialDays)) {
        return false;
      }

      PropertiesForm ndlg = new PropertiesForm(StringTable.Get(11599));
      ndlg.ShowDialog();

      return false;
    }
	} // TrialLicenseProvider
}
