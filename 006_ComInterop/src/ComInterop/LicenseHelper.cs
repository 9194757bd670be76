using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Native;

namespace ComInterop
{
	/// <summary>
	/// The trial and activation data of the combo box: values under the product's registry key and
	/// activation keys signed with the product's public key (a manifest resource).
	/// </summary>
	internal class LicenseHelper
	{
		internal static string ReadRegistryValue(string name)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ProductInfo.RegistryKeyPath))
			{
				object value = key == null ? null : key.GetValue(name);
				return value == null ? string.Empty : value.ToString();
			}
		}

		internal static void WriteRegistryValue(string name, string value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ProductInfo.RegistryKeyPath))
				key.SetValue(name, value);
		}

		/// <summary>Days since the trial's first use on this machine, which the first call records.</summary>
		internal static int GetTrialDays()
		{
			long ticks;
			if (!long.TryParse(ReadRegistryValue(ProductInfo.ThreadingModel), out ticks))
			{
				ticks = DateTime.Today.Ticks;
				WriteRegistryValue(ProductInfo.ThreadingModel, ticks.ToString());
			}
			return (DateTime.Today - new DateTime(ticks)).Days;
		}

		/// <summary>A long licence key is the base64 form of its DateCode or activation key.</summary>
		internal static string ExtractDateCode(string licenseKey)
		{
			try
			{
				return Encoding.UTF8.GetString(Convert.FromBase64String(licenseKey));
			}
			catch (FormatException)
			{
				return licenseKey;
			}
		}

		/// <summary>
		/// True if code is "data:signature" (signature in base64) with a signature of data made with
		/// the product's key, checked against its public key.
		/// </summary>
		internal static bool IsActivationKey(string code)
		{
			int separator = code.LastIndexOf(':');
			System.IO.Stream keyStream = typeof(LicenseHelper).Assembly.GetManifestResourceStream(ProductInfo.PublicKeyResourceName);
			if (separator <= 0 || keyStream == null)
				return false;
			byte[] publicKey = new byte[keyStream.Length];
			keyStream.Read(publicKey, 0, publicKey.Length);
			keyStream.Close();
			byte[] data = Encoding.UTF8.GetBytes(code.Substring(0, separator));
			byte[] signature;
			try
			{
				signature = Convert.FromBase64String(code.Substring(separator + 1));
			}
			catch (FormatException)
			{
				return false;
			}
			IntPtr provider = IntPtr.Zero, key = IntPtr.Zero, hash = IntPtr.Zero;
			GCHandle keyHandle = GCHandle.Alloc(publicKey, GCHandleType.Pinned);
			GCHandle dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
			GCHandle signatureHandle = GCHandle.Alloc(signature, GCHandleType.Pinned);
			bool verified = false;
			if (NativeMethods.CryptAcquireContext(ref provider, null, NativeMethods.BaseCryptProviderName, NativeMethods.ProviderOne, NativeMethods.CryptVerifyContextMask))
			{
				if (NativeMethods.CryptImportKey(provider, keyHandle.AddrOfPinnedObject(), publicKey.Length, IntPtr.Zero, 0, ref key)
					&& NativeMethods.CryptCreateHash(provider, NativeMethods.KeyAlgorithmRc4/*CALG_MD5*/, IntPtr.Zero, 0, ref hash))
				{
					verified = NativeMethods.CryptHashData(hash, dataHandle.AddrOfPinnedObject(), data.Length, 0)
						&& NativeMethods.CryptVerifySignature(hash, signatureHandle.AddrOfPinnedObject(), signature.Length, key, IntPtr.Zero, 0);
					NativeMethods.CryptDestroyHash(hash);
				}
				if (key != IntPtr.Zero)
					NativeMethods.CryptDestroyKey(key);
				NativeMethods.CryptReleaseContext(provider, 0);
			}
			keyHandle.Free();
			dataHandle.Free();
			signatureHandle.Free();
			return verified;
		}

		/// <summary>During the trial the notice shows now and then: on one start in eight.</summary>
		internal static bool ShouldShowTrialNotice()
		{
			return (NativeMethods.GetTickCount() & 7) == 0;
		}
	}
}
