/*
 * Wraps an unmanaged item ID list pointer and makes it serializable by storing its raw bytes,
 * terminator included, as a Base64 string under the key "folder". Encode and Decode mirror each
 * other: an empty string stands for a null pointer and null signals an error. Comparison is left
 * to the desktop folder's CompareIDs.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters;

namespace LogicNP.FolderViewControl {
	[Serializable()]
	[Description( "Represents a PIDL in the shell's namespace" )]
	public class PIDL : ISerializable {
		/// <summary>
		/// This class never frees the pointer, so ownership stays with whoever supplied or decoded
		/// it.
		/// </summary>
		internal IntPtr lpi;

		/// <summary>
		/// Creates an empty PIDL.
		/// </summary>
		public PIDL() {
			lpi = IntPtr.Zero;
		}

		/// <summary>
		/// Creates a PIDL from an unmanaged pointer.
		/// </summary>
		/// <param name="i">Unmanaged pointer to a PIDL</param>
		public PIDL( IntPtr i ) {
			lpi = i;
		}

		/// <summary>
		/// Copies TotalSize bytes so the terminator is included and Decode yields a complete list.
		/// A null pointer gives an empty string, and any failure gives null.
		/// </summary>
		internal static String Encode( IntPtr pidl ) {
			try {
				int len;

				if ( pidl == IntPtr.Zero )
					return String.Empty;

				len = Helper.TotalSize( pidl );
				Byte [] store = new Byte[len];
				Marshal.Copy( pidl, store, 0, len );
				return Convert.ToBase64String( store );
			} catch {
				return null;
			}
		}

		/// <summary>
		/// Returns a PIDL over a new CoTaskMem copy of the decoded bytes. Null input or invalid
		/// Base64 gives null, and an empty string gives a PIDL over a null pointer.
		/// </summary>
		internal static PIDL Decode( String str ) {
			try {
				Byte [] store;

				if ( str == null )
					return null;

				if ( str == String.Empty )
					return new PIDL( IntPtr.Zero );

				store = Convert.FromBase64String( str );
				
				IntPtr ret = Marshal.AllocCoTaskMem( store.Length );
				Marshal.Copy( store, 0, ret, store.Length );
				return new PIDL( ret );
			} catch {
				return null;
			}
		}

		/// <summary>
		/// Creates a PIDL from serialized data.
		/// </summary>
		protected PIDL( SerializationInfo i, StreamingContext c ) {
			// A failed decode leaves the pointer null instead of throwing.
			PIDL p = Decode( (string) i.GetString( "folder" ) );
			lpi = p == null ? IntPtr.Zero : p.lpi;
		}

		public void GetObjectData ( SerializationInfo info, StreamingContext context ) {
			String str = Encode( lpi );
			info.AddValue( "folder", str );
		}

		/// <summary>
		/// Returns the underlying PIDL in the shell's namespace.
		/// </summary>
		public IntPtr LPI {
			get {
				return lpi;
			}
		}

		/// <summary>
		/// Compares two PIDLS.
		/// </summary>
		/// <param name="LPI1">First PIDL to compare</param>
		/// <param name="LPI2">Second PIDL to compare</param>
		/// <returns>A Signed number indicating the relative values of the two PIDLS.
		/// LPI1 less than LPI2 returns negative
		/// LPI1 equals LPI2 returns 0
		/// LPI1 greater than LPI2 returns positive</returns>
		public static int Compare( IntPtr LPI1, IntPtr LPI2 ) {
			if ( LPI1 == Win32.NULL && LPI2 == Win32.NULL )
				return 0;

			IShellFolder sfRoot = Win32.GetSHDesktop();

			// If the desktop folder cannot be obtained, the two lists are reported as equal.
			if ( sfRoot == null )
				return 0;

			int hr = sfRoot.CompareIDs( 0, LPI1, LPI2 );
			Helper.ReleaseComObject( sfRoot );
			sfRoot = null;
			// The comparison result sits in the low 16 bits of the HRESULT, and casting to short
			// keeps its sign, so a code of 0xFFFF becomes -1.
			return (short) Win32.HRESULT_CODE( hr );
		}

		public static bool AreEqual( IntPtr LPI1, IntPtr LPI2 ) {
			return Compare( LPI1, LPI2 ) == 0;
		}
	}
}
