/*
 * Holds one file's FILEDESCRIPTOR data in managed form, built either from a native ANSI or wide
 * descriptor or through its properties. dwFlags records which optional fields are meaningful.
 * Every property setter except FileName turns on its own flag bit, while the getters return the
 * raw field whether or not its flag is set. Times are kept as 64-bit FILETIME-style values and the
 * size as two 32-bit halves, matching the native layout.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;


namespace LogicNP.FileViewControl
{
				#region FileDescriptor class

	/// <summary>
	/// Describes a file that is part of a file group.
	/// It wraps FILEDESCRIPTORW.
	/// </summary>
	public class FileDescriptor
	{
		#region Private native fields section

		/// <summary>
		/// The default constructor sets only the progress bit; setters only add bits, and only
		/// ShowProgressDialog can clear one.
		/// </summary>
		internal uint				dwFlags;			// Flags that indicate which fields are valid or needed

		// The following fields are optional
		internal System.Guid		clsid = Guid.Empty;
		internal int				sizeX;
		internal int				sizeY;
		internal int				pointX;
		internal int				pointY;

		// The following fields are optional
		internal uint				dwFileAttributes;	// Specifies which file attributes are valid
		internal long				ftCreationTime;		// The time when the file was created
		internal long				ftLastAccessTime;	// The time when the file was last accessed
		internal long				ftLastWriteTime;	// The time when the file was last modified
		internal uint				nFileSizeHigh;		// Size of the file in bytes
		internal uint				nFileSizeLow;	

		// optional fields ends here

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=Win32.MAX_PATH)]
		internal string				cFileName;			// A string that specifies the name of the file

		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new instance of <see cref="FileDescriptor"/>.
		/// </summary>
		public FileDescriptor()
		{
			// minimal required flag
			dwFlags = (uint)FileDescriptorFlags.ShowProgressUI;
		}

		/// <summary>
		/// The ANSI and wide overloads copy the same fields one by one, so a descriptor read from
		/// either native form looks the same afterwards; any new field must be copied in both.
		/// </summary>
		internal FileDescriptor(ref FILEDESCRIPTORNATIVEA fd)
		{
			dwFlags = fd.dwFlags;
			clsid = fd.clsid;
			sizeX = fd.size.cx;
			sizeY = fd.size.cy;
			pointX = fd.point.x;
			pointY = fd.point.y;
			dwFileAttributes = fd.dwFileAttributes;
			// Each FILETIME is collapsed into one 64-bit number here so the DateTime properties
			// can convert it with FromFileTime and ToFileTime.
			ftCreationTime = fd.ftCreationTime.ToLong();
			ftLastAccessTime = fd.ftLastAccessTime.ToLong();
			ftLastWriteTime = fd.ftLastWriteTime.ToLong();
			nFileSizeHigh = fd.nFileSizeHigh;
			nFileSizeLow = fd.nFileSizeLow;
			cFileName = fd.cFileName;
		}

		internal FileDescriptor(ref FILEDESCRIPTORNATIVEW fd)
		{
			dwFlags = fd.dwFlags;
			clsid = fd.clsid;
			sizeX = fd.size.cx;
			sizeY = fd.size.cy;
			pointX = fd.point.x;
			pointY = fd.point.y;
			dwFileAttributes = fd.dwFileAttributes;
			ftCreationTime = fd.ftCreationTime.ToLong();
			ftLastAccessTime = fd.ftLastAccessTime.ToLong();
			ftLastWriteTime = fd.ftLastWriteTime.ToLong();
			nFileSizeHigh = fd.nFileSizeHigh;
			nFileSizeLow = fd.nFileSizeLow;
			cFileName = fd.cFileName;
		}
		#endregion

		#region Public properties section

		/// <summary>
		/// Gets or sets the file attributes of the file.
		/// </summary>
		public FileAttributes Attributes
		{
			get { return (FileAttributes) dwFileAttributes; }

			set 
			{
				dwFlags |= (uint)FileDescriptorFlags.Attributes;
				dwFileAttributes = (uint) value;
			}
		}

		/// <summary>
		/// Gets or sets the creation time of the file.
		/// </summary>
		public DateTime CreationTime
		{

			// FromFileTime reads the value as UTC ticks and returns local time, and the setter's
			// ToFileTime converts back, so a round trip keeps the same instant.
			get { return DateTime.FromFileTime(ftCreationTime); }

			set 
			{
				dwFlags |= (uint)FileDescriptorFlags.CreateTime;
				ftCreationTime = value.ToFileTime();
			}
		}

		/// <summary>
		/// Gets or sets the last write time of the file.
		/// </summary>
		public DateTime LastWriteTime
		{
			get { return DateTime.FromFileTime(ftLastWriteTime); }

			set 
			{
				dwFlags |= (uint)FileDescriptorFlags.WritesTime;
				ftLastWriteTime = value.ToFileTime();
			}
		}

		/// <summary>
		/// Gets or sets the last access time  of the file.
		/// </summary>
		public DateTime LastAccessTime
		{
			get { return DateTime.FromFileTime(ftLastAccessTime); }

			set 
			{
				dwFlags |= (uint)FileDescriptorFlags.AccessTime;
				ftLastAccessTime = value.ToFileTime();
			}
		}

		/// <summary>
		/// Gets or sets the size of the file in bytes.
		/// </summary>
		public long FileSize
		{
			get 
			{
				// The cast to long before shifting keeps the high half from being lost; high 1 and
				// low 1,073,741,824 give 5,368,709,120 bytes.
				return ((long) nFileSizeHigh << 32) | nFileSizeLow;
			}

			set 
			{
				dwFlags |= (uint)FileDescriptorFlags.FileSize;
				// This reverses the getter: 5,368,709,120 stores the lower 32 bits, 1,073,741,824,
				// in the low half and 1 in the high half.
				nFileSizeLow = (uint) value;
				nFileSizeHigh = (uint) (value >> 32);
			}
		}

		/// <summary>
		/// Gets or sets the name of the file.
		/// </summary>
		public string FileName
		{
			get { return cFileName; }
			set 
			{
				// Unlike the other setters, this one adds no flag bit.
				cFileName = value;
			}
		}

		/// <summary>
		/// Sets or returns whether we are to show progress UI automatically that will be
		/// driven by the Shell.
		/// </summary>
		public bool ShowProgressDialog
		{
			get 
			{
				return (dwFlags & (int)FileDescriptorFlags.ShowProgressUI) != 0;
			}
			set 
			{
				// Only the progress bit is touched, so flags set by other properties are kept.
				if (value)
					dwFlags |= (uint)FileDescriptorFlags.ShowProgressUI;
				else
					dwFlags &= ~(uint)FileDescriptorFlags.ShowProgressUI;
			}
		}

		#endregion
	}
				#endregion
}
