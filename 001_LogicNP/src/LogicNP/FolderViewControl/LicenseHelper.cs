/*
 * The licence store and checks that LicenseActivator and App.TrialLicenseProvider call. Values
 * live under stdafx.LICENSE_KEYPATH in the current user's registry; a licence string is accepted
 * only when its signature verifies against the public key embedded as
 * stdafx.PUBLICKEY_RESOURCENAME, through the system's crypto provider. Stored licences are kept
 * garbled (Base64 of the reversed text), never as the raw text.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace LogicNP.FolderViewControl
{
	internal class LicenseHelper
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
				return value as string ?? string.Empty;
			}
		}

		internal static void SetValue(string name, string value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(stdafx.LICENSE_KEYPATH))
				key.SetValue(name, value);
		}

		internal static string Garble(string text)
		{
			char[] chars = text.ToCharArray();
			Array.Reverse(chars);
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(chars));
		}

		/// <summary>
		/// Undoes Garble; text that Garble did not make comes back unchanged.
		/// </summary>
		internal static string Ungarble(string text)
		{
			try
			{
				char[] chars = Encoding.UTF8.GetChars(Convert.FromBase64String(text));
				Array.Reverse(chars);
				return new string(chars);
			}
			catch (FormatException)
			{
				return text;
			}
		}

		/// <summary>
		/// Days since the trial's first use on this machine, which the first call records under
		/// stdafx.VALUENAME.
		/// </summary>
		internal static int GetTrialDaysUsed()
		{
			string stored = GetValue(stdafx.VALUENAME);
			long ticks;
			if (!long.TryParse(stored, out ticks))
			{
				ticks = DateTime.Now.Ticks;
				SetValue(stdafx.VALUENAME, ticks.ToString());
			}
			return (int)(DateTime.Now - new DateTime(ticks)).TotalDays;
		}

		/// <summary>
		/// True once per session (marked with the global atom stdafx.ATOM_NAME) on one start in
		/// stdafx.NAGSCREEN_FREQUENCY, chosen by the tick count.
		/// </summary>
		internal static bool IsReminderDue()
		{
			if (Win32.FindAtom(stdafx.ATOM_NAME) != 0)
				return false;
			Win32.AddAtom(stdafx.ATOM_NAME);
			return (Win32.GetTickCount() & int.MaxValue) % stdafx.NAGSCREEN_FREQUENCY == 0;
		}

		/// <summary>
		/// A licence string is Base64 text of the licensed data followed by its signature; it is
		/// valid when the signature of the data's MD5 hash verifies with the embedded public key.
		/// </summary>
		internal static bool VerifyLicStr(string licstr)
		{
			byte[] decoded;
			try
			{
				decoded = Convert.FromBase64String(licstr);
			}
			catch (FormatException)
			{
				return false;
			}
			if (decoded.Length <= SignatureLength)
				return false;

			byte[] publicKey;
			using (Stream stream = typeof(LicenseHelper).Assembly.GetManifestResourceStream(stdafx.PUBLICKEY_RESOURCENAME))
			{
				if (stream == null)
					return false;
				publicKey = new byte[stream.Length];
				stream.Read(publicKey, 0, publicKey.Length);
			}

			int dataLength = decoded.Length - SignatureLength;
			IntPtr prov = IntPtr.Zero, hash = IntPtr.Zero, key = IntPtr.Zero;
			IntPtr data = Marshal.AllocHGlobal(decoded.Length);
			IntPtr keyBlob = Marshal.AllocHGlobal(publicKey.Length);
			try
			{
				Marshal.Copy(decoded, 0, data, decoded.Length);
				Marshal.Copy(publicKey, 0, keyBlob, publicKey.Length);
				if (!Win32.CryptAcquireContext(ref prov, stdafx.CONTNAME, Win32.MS_DEF_PROV, Win32.PROV_RSA_FULL, Win32.CRYPT_VERIFYCONTEXT))
					return false;
				if (!Win32.CryptImportKey(prov, keyBlob, publicKey.Length, IntPtr.Zero, 0, ref key))
					return false;
				if (!Win32.CryptCreateHash(prov, Win32.CALG_MD5, IntPtr.Zero, 0, ref hash))
					return false;
				if (!Win32.CryptHashData(hash, data, dataLength, 0))
					return false;
				return Win32.CryptVerifySignature(hash, Win32.AdvancePtr(data, dataLength), SignatureLength, key, IntPtr.Zero, 0);
			}
			finally
			{
				if (hash != IntPtr.Zero) Win32.CryptDestroyHash(hash);
				if (key != IntPtr.Zero) Win32.CryptDestroyKey(key);
				if (prov != IntPtr.Zero) Win32.CryptReleaseContext(prov, 0);
				Marshal.FreeHGlobal(data);
				Marshal.FreeHGlobal(keyBlob);
			}
		}
	}
}
