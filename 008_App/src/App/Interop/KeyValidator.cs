/*
 * Registration keys and trial dates of the components, kept under the product's registry key.
 * A key is valid only when its signature verifies against the product's public key resource.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using AppBar;
using Microsoft.Win32;

namespace App.Interop
{
	internal static class KeyValidator
	{
		const string FirstUseValue = "FirstUse";
		const string ReminderValue = "LastReminder";

		internal static string GetEmbeddedKey(string name)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ProductConstants.RegistryKeyPath))
			{
				object value = key == null ? null : key.GetValue(name);
				return value == null ? string.Empty : value.ToString();
			}
		}

		internal static void SaveValue(string name, string value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ProductConstants.RegistryKeyPath))
				key.SetValue(name, value);
		}

		static DateTime GetDate(string name)
		{
			long ticks;
			if (long.TryParse(GetEmbeddedKey(name), out ticks))
				return new DateTime(ticks);
			DateTime today = DateTime.Today;
			SaveValue(name, today.Ticks.ToString());
			return today;
		}

		// Days since the components were first used on this machine.
		internal static int GetTrialDelta()
		{
			return (DateTime.Today - GetDate(FirstUseValue)).Days;
		}

		// The reminder comes back once every trialDays days of the trial.
		internal static bool ShouldShowReminder(int trialDays)
		{
			if ((DateTime.Today - GetDate(ReminderValue)).Days < trialDays)
				return false;
			SaveValue(ReminderValue, DateTime.Today.Ticks.ToString());
			return true;
		}

		// Drops the separators a key is typed or pasted with.
		internal static string DecodeKey(string key)
		{
			StringBuilder text = new StringBuilder();
			foreach (char c in key)
				if (!char.IsWhiteSpace(c) && c != '-')
					text.Append(c);
			return text.ToString();
		}

		internal static bool IsValid(string key)
		{
			return IsKeyValid(DecodeKey(key));
		}

		// The key is the base64 of the licensee's name, a NUL and the product's RSA signature of it.
		internal static bool IsKeyValid(string key)
		{
			Stream publicKey = typeof(KeyValidator).Assembly.GetManifestResourceStream(ProductConstants.PublicKeyResource);
			if (publicKey == null)
				return false;
			try
			{
				byte[] data = Convert.FromBase64String(key);
				int split = Array.IndexOf(data, (byte)0);
				if (split <= 0)
					return false;
				byte[] name = new byte[split];
				byte[] signature = new byte[data.Length - split - 1];
				Array.Copy(data, name, split);
				Array.Copy(data, split + 1, signature, 0, signature.Length);
				using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
				{
					rsa.FromXmlString(new StreamReader(publicKey).ReadToEnd());
					return rsa.VerifyData(name, "SHA1", signature);
				}
			}
			catch (FormatException)
			{
				return false;
			}
			catch (CryptographicException)
			{
				return false;
			}
		}
	}
}
