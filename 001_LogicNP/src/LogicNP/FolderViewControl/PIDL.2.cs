/*
 * Wraps a pointer to a shell item identifier list so it can be serialized as Base64 text and
 * compared. Serialization copies the list's bytes out using the length PidlHelper reports, and
 * deserialization copies decoded bytes into new task memory. Comparison asks the desktop shell
 * folder and releases it after each call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.ComponentModel;
using System.Runtime.Serialization;
using App;

namespace LogicNP.FolderViewControl {
	[Serializable, Description("Represents a PIDL in the shell's namespace")]
	public class PIDL : ISerializable {
		internal IntPtr itemIdList;

		public PIDL() {
			itemIdList = IntPtr.Zero;
		}
		public PIDL(IntPtr i) {
			itemIdList = i;
		}
		
		#region Serialization functions
		protected PIDL(SerializationInfo info, StreamingContext context) {
			string s = info.GetString("PIDL");

			PIDL p = PIDL.FromBase64(s);

			// A null from FromBase64 (missing or bad text) leaves this instance holding
			// IntPtr.Zero instead of failing.
			this.itemIdList = p == null ? IntPtr.Zero : p.itemIdList;
		}

		internal static string ToBase64(IntPtr lpi) {
			byte[] buffer;
			try {
				if (lpi == IntPtr.Zero) return string.Empty;
				int length = PidlHelper.GetItemIdListLength(lpi);
				buffer = new byte[length];
				Marshal.Copy(lpi, buffer, 0, length);
				return Convert.ToBase64String(buffer);
			} catch {
				// Any failure in the length lookup or the copy yields null, which differs from the
				// empty string returned for IntPtr.Zero.
				return null;
			}
		}

		internal static PIDL FromBase64(string s) {
			try {
				if (s == null) return null;
				if (s == string.Empty) return new PIDL(IntPtr.Zero);
				byte[] buffer = Convert.FromBase64String(s);
				IntPtr lpi = Marshal.AllocCoTaskMem(buffer.Length);
				Marshal.Copy(buffer, 0, lpi, buffer.Length);
				return new PIDL(lpi);
			} catch {
				return null;
			}
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			string s = ToBase64(this.itemIdList);
			info.AddValue("PIDL", s);
		}
		#endregion

		public IntPtr ItemIdList {
			get {
				return itemIdList;
			}
		}
		public static int Compare(IntPtr LPI1, IntPtr LPI2) {
			// Returns 0 without asking the shell only when both pointers are zero.
			if (LPI1 == NativeMethods.ZeroPointer) if (LPI2 == NativeMethods.ZeroPointer) return 0;

			IFolderCore folder = NativeMethods.GetDesktopFolderShell();
			if (folder == null) return 0;
			int result = folder.SetNameMode(0, LPI1, LPI2);
			PidlHelper.ReleaseComObjectSafely(folder);
			folder = null;

			// The low 16 bits, read as signed, give the result; for example, 0xFFFF becomes -1.
			return (short) NativeMethods.LowWord(result);
		}
		public static bool AreEqual(IntPtr LPI1, IntPtr LPI2) {
			return PIDL.Compare(LPI1, LPI2) == 0;
		}
	}
}
