/*
 * The licence and trial records of the list control, read as the folder tree's LicenseHelper
 * reads the same stdafx constants. A licence string is Base64 text of the licensed data followed
 * by its 128-byte signature, checked with the public key embedded under
 * stdafx.PUBLICKEY_RESOURCENAME; values are kept under stdafx.LICENSE_KEYPATH in the current
 * user's registry (stored licences garbled), and so is the trial start. The reminder is marked
 * once per session with the global atom stdafx.ATOM_NAME.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace LogicNP.FileViewControl
{
	internal class SSLicense : System.ComponentModel.License
	{
		private string key;

		internal SSLicense(string key)
		{
			this.key = key;
		}

		public override string LicenseKey
		{
			get { return key; }
		}

		public override void Dispose()
		{
			key = null;
		}
	}

	internal static class LicenseHelper
	{
		/// <summary>
		/// Length in bytes of the RSA signature at the end of a decoded licence string.
		/// </summary>
		private const int SignatureLength = 128;

		internal static string GetValue(string name)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(stdafx.LICENSE_KEYPATH))
			{
				object value = key == null ? null : key.GetValue(name);
				return value == null ? string.Empty : value.ToString();
			}
		}

		internal static void SetValue(string name, string value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(stdafx.LICENSE_KEYPATH))
				key.SetValue(name, value);
		}

		/// <summary>
		/// Days since the trial started; the first call records today as the start.
		/// </summary>
		internal static int IsTrialOver()
		{
			string start = GetValue(stdafx.VALUENAME);
			long ticks;
			if (!long.TryParse(start, out ticks))
			{
				SetValue(stdafx.VALUENAME, DateTime.Today.Ticks.ToString());
				return 0;
			}
			return (DateTime.Today - new DateTime(ticks)).Days;
		}

		/// <summary>
		/// True once per session (marked with the global atom stdafx.ATOM_NAME) on one start in
		/// stdafx.NAGSCREEN_FREQUENCY, chosen by the tick count.
		/// </summary>
		internal static bool ShouldDisplayAboutBox()
		{
			if (Win32.FindAtom(stdafx.ATOM_NAME) != 0)
				return false;
			Win32.AddAtom(stdafx.ATOM_NAME);
			return (Win32.GetTickCount() & int.MaxValue) % stdafx.NAGSCREEN_FREQUENCY == 0;
		}

		// Base64 of the reversed text, so a stored key is not read as it was typed; UnGarble
		// undoes it, and gives back unchanged text that Garble did not make.
		internal static string Garble(string s)
		{
			char[] chars = s.ToCharArray();
			Array.Reverse(chars);
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(chars));
		}

		internal static string UnGarble(string s)
		{
			try
			{
				char[] chars = Encoding.UTF8.GetChars(Convert.FromBase64String(s));
				Array.Reverse(chars);
				return new string(chars);
			}
			catch (FormatException)
			{
				return s;
			}
		}

		/// <summary>
		/// Checks the signature of a licence string (Base64 of the data and its signature) against
		/// the embedded public key. A string too short for a signature, a missing key or a refused
		/// signature fails.
		/// </summary>
		internal static bool VerifyLicStr(string licStr)
		{
			byte[] decoded;
			try
			{
				decoded = Convert.FromBase64String(licStr);
			}
			catch (FormatException)
			{
				return false;
			}
			if (decoded.Length <= SignatureLength)
				return false;
			byte[] text = new byte[decoded.Length - SignatureLength];
			byte[] signature = new byte[SignatureLength];
			Array.Copy(decoded, text, text.Length);
			Array.Copy(decoded, text.Length, signature, 0, SignatureLength);

			byte[] keyBlob;
			using (Stream s = typeof(LicenseHelper).Assembly.GetManifestResourceStream(stdafx.PUBLICKEY_RESOURCENAME))
			{
				if (s == null)
					return false;
				keyBlob = new byte[s.Length];
				s.Read(keyBlob, 0, keyBlob.Length);
			}

			IntPtr prov = IntPtr.Zero, key = IntPtr.Zero, hash = IntPtr.Zero;
			GCHandle hText = GCHandle.Alloc(text, GCHandleType.Pinned);
			GCHandle hSig = GCHandle.Alloc(signature, GCHandleType.Pinned);
			GCHandle hKey = GCHandle.Alloc(keyBlob, GCHandleType.Pinned);
			try
			{
				if (!Win32.CryptAcquireContext(ref prov, stdafx.CONTNAME, Win32.MS_DEF_PROV, Win32.PROV_RSA_FULL, Win32.CRYPT_VERIFYCONTEXT))
					return false;
				if (!Win32.CryptImportKey(prov, hKey.AddrOfPinnedObject(), keyBlob.Length, IntPtr.Zero, 0, ref key))
					return false;
				if (!Win32.CryptCreateHash(prov, Win32.CALG_MD5, IntPtr.Zero, 0, ref hash))
					return false;
				if (!Win32.CryptHashData(hash, hText.AddrOfPinnedObject(), text.Length, 0))
					return false;
				return Win32.CryptVerifySignature(hash, hSig.AddrOfPinnedObject(), signature.Length, key, IntPtr.Zero, 0);
			}
			finally
			{
				if (hash != IntPtr.Zero)
					Win32.CryptDestroyHash(hash);
				if (key != IntPtr.Zero)
					Win32.CryptDestroyKey(key);
				if (prov != IntPtr.Zero)
					Win32.CryptReleaseContext(prov, 0);
				hText.Free();
				hSig.Free();
				hKey.Free();
			}
		}
	}

	/// <summary>
	/// Takes a licence string, and stores it garbled when its signature checks out.
	/// </summary>
	internal class LicenseActivator : Form
	{
		private TextBox txtLicStr = new TextBox();
		private Button btnOK = new Button();

		public LicenseActivator()
		{
			Text = "Register " + stdafx.productName;
			txtLicStr.Multiline = true;
			txtLicStr.SetBounds(10, 10, 360, 80);
			btnOK.Text = "OK";
			btnOK.SetBounds(295, 100, 75, 25);
			btnOK.Click += new EventHandler(btnOK_Click);
			ClientSize = new System.Drawing.Size(380, 135);
			Controls.Add(txtLicStr);
			Controls.Add(btnOK);
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string licstr = txtLicStr.Text.Replace(" ", string.Empty).Replace("\n", string.Empty).Replace("\r", string.Empty);
			if (LicenseHelper.VerifyLicStr(licstr))
			{
				LicenseHelper.SetValue(stdafx.LICENSE_VALUENAME, LicenseHelper.Garble(licstr));
				MessageBox.Show("You have successfully licensed " + stdafx.productName + ".", "Registration successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
				MessageBox.Show("Licensing of " + stdafx.productName + " has been unsuccessful.", "Registration unsuccessful", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
