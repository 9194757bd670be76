/*
 * Holds a pointer to a shell item ID list and makes it serializable by storing its raw bytes as a
 * Base64 string under the key "data". GetObjectData encodes through PidlToBase64, and the
 * deserialization constructor decodes through FromBase64, which copies the bytes into new COM task
 * memory. Compare asks the desktop shell folder to order two ID lists.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using Application;

namespace LogicNP.FileViewControl
{
	/// <summary>
	/// Represents a PIDL in the shell's namespace
	/// </summary>
	[Serializable, Description("Represents a PIDL in the shell's namespace")]
	public class PIDL : ISerializable
	{
		internal IntPtr lpi;
        #region Constructors

		public PIDL()
		{
			lpi = IntPtr.Zero;
		}

		public PIDL(IntPtr i)
		{
			lpi = i;
		}
		#endregion
		#region ISerializable members
		protected PIDL(SerializationInfo i, StreamingContext c)
		{
			string s = i.GetString("data");
			PIDL p = FromBase64(s);
			// A failed decode gives an empty PIDL instead of throwing.
			lpi = (p == null ? IntPtr.Zero : p.lpi);
		}

		internal static string PidlToBase64(IntPtr p)
		{
			try 
			{
				if(p == IntPtr.Zero)
					return String.Empty;

				int s = ShellHelper.TotalSize(p);
				byte[] b = new byte[s];
				Marshal.Copy(p, b, 0, s);
				return Convert.ToBase64String(b);
			}
			catch
			{
				// Any failure while sizing or copying returns null, which FromBase64 also turns
				// back into null.
				return null;
			}
		}

		internal static PIDL FromBase64(string p)
		{	
			try
			{
				if(p == null)
					return null;

				if(p == String.Empty)
					return new PIDL(IntPtr.Zero);

				byte[] b = Convert.FromBase64String(p);
				// The new buffer belongs to the returned PIDL, and nothing here frees it.
				IntPtr l = Marshal.AllocCoTaskMem(b.Length);
				Marshal.Copy(b, 0, l, b.Length);
				return new PIDL(l);
			}
			catch
			{
				return null;
			}
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			string s = PidlToBase64(lpi);
			info.AddValue("data", s);
		}

		#endregion

        #region Properties
		public IntPtr LPI
		{
			get 
			{
				return lpi;
			}
		}
		#endregion

		#region Statics
		public static int Compare(IntPtr pidl1, IntPtr pidl2)
		{
            if (pidl1 == IntPtr.Zero && pidl2 == IntPtr.Zero)
                return 0;
			IShellFolder folder = NativeMethods.GetSHDesktop();
			if(null == folder)
				return 0;
			int r = folder.CompareIDs(0, pidl1, pidl2);
			ShellHelper.ReleaseComObject(folder);
			folder = null;
			// Two zero pointers compare equal above, and a missing desktop folder also reports
			// equal; the short cast makes the code a signed ordering value.
			return (short)NativeMethods.HRESULT_CODE(r);
		}

		public static bool AreEqual(IntPtr pidl1, IntPtr pidl2)
		{
			return Compare(pidl1, pidl2) == 0;
		}
		#endregion
	}
}
