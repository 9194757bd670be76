/*
 * Describes one file for a shell transfer, in a managed form that mirrors the native file
 * descriptor layout. The two internal constructors copy every field from the ANSI or Unicode
 * native structure. The public setters store a value and also OR its bit into FieldFlags, so
 * whoever reads FieldFlags knows which values are valid. Only the progress-dialog bit is set by
 * default, and the file name has no flag of its own.
 */
namespace LogicNP.FolderViewControl {
	using App.Interop;
	using System;
	using System.IO;
	using System.Runtime.InteropServices;

	public class FileDescriptor {
		/// <summary>
		/// Bit values combined in FieldFlags; each marks one optional field as valid, except
		/// FD_PROGRESSUI, which requests a progress dialog.
		/// </summary>
		private const uint FD_ATTRIBUTES = 0x4;
		private const uint FD_CREATETIME = 0x8;
		private const uint FD_ACCESSTIME = 0x10;
		private const uint FD_WRITESTIME = 0x20;
		private const uint FD_FILESIZE = 0x40;
		private const uint FD_PROGRESSUI = 0x4000;

		/// <summary>
		/// Zero means no optional value is valid; the public constructor then sets only the
		/// progress bit.
		/// </summary>
		internal uint FieldFlags = 0;
		internal Guid FileClassId = Guid.Empty;
		internal uint AttributeValue;
		internal long CreationFileTime;
		internal long LastAccessFileTime;
		internal long LastWriteFileTime;
		internal int PointX = 0;
		internal int PointY = 0;
		internal int SizeWidth = 0;
		internal int SizeHeight = 0;
		internal uint FileSizeHigh;
		internal uint FileSizeLow;
		/// <summary>
		/// Marshalled as an inline buffer of 260 characters, so a longer name does not fit in the
		/// native layout.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		internal string FileNameBuffer;

		public FileDescriptor() {
			FieldFlags = FD_PROGRESSUI;
		}

		internal FileDescriptor(ref NativeFileDescriptorAnsi fileDescriptor) {
			FieldFlags = fileDescriptor.dwFlags;
			FileClassId = fileDescriptor.clsid;
			PointX = fileDescriptor.pointl.x;
			PointY = fileDescriptor.pointl.y;
			SizeWidth = fileDescriptor.sizel.cx;
			SizeHeight = fileDescriptor.sizel.cy;
			AttributeValue = fileDescriptor.dwFileAttributes;
			// The DateTime properties read these with FromFileTime, so the fields hold FILETIME
			// tick counts.
			CreationFileTime = fileDescriptor.ftCreationTime.ToLong();
			LastAccessFileTime = fileDescriptor.ftLastAccessTime.ToLong();
			LastWriteFileTime = fileDescriptor.ftLastWriteTime.ToLong();
			FileSizeHigh = fileDescriptor.nFileSizeHigh;
			FileSizeLow = fileDescriptor.nFileSizeLow;
			FileNameBuffer = fileDescriptor.cFileName;
		}

		internal FileDescriptor(ref NativeFileDescriptorUnicode fileDescriptor) {
			FieldFlags = fileDescriptor.dwFlags;
			FileClassId = fileDescriptor.clsid;
			PointX = fileDescriptor.pointl.x;
			PointY = fileDescriptor.pointl.y;
			SizeWidth = fileDescriptor.sizel.cx;
			SizeHeight = fileDescriptor.sizel.cy;
			AttributeValue = fileDescriptor.dwFileAttributes;
			CreationFileTime = fileDescriptor.ftCreationTime.ToLong();
			LastAccessFileTime = fileDescriptor.ftLastAccessTime.ToLong();
			LastWriteFileTime = fileDescriptor.ftLastWriteTime.ToLong();
			FileSizeHigh = fileDescriptor.nFileSizeHigh;
			FileSizeLow = fileDescriptor.nFileSizeLow;
			FileNameBuffer = fileDescriptor.cFileName;
		}

		public FileAttributes Attributes {
			// The getter never checks FieldFlags; an attribute value that was never set still
			// converts and returns.
			get { return (FileAttributes)AttributeValue; }
			set {
				FieldFlags |= FD_ATTRIBUTES;
				AttributeValue = (uint)value;
			}
		}

		public System.DateTime CreationTime {
			get { return System.DateTime.FromFileTime(CreationFileTime); }
			set {
				FieldFlags |= FD_CREATETIME;
				// ToFileTime converts local time to UTC ticks, and the getter's FromFileTime
				// converts back to local time.
				CreationFileTime = value.ToFileTime();
			}
		}

		public System.DateTime LastWriteTime {
			get { return System.DateTime.FromFileTime(LastWriteFileTime); }
			set {
				FieldFlags |= FD_WRITESTIME;
				LastWriteFileTime = value.ToFileTime();
			}
		}

		public System.DateTime LastAccessTime {
			get { return System.DateTime.FromFileTime(LastAccessFileTime); }
			set {
				FieldFlags |= FD_ACCESSTIME;
				LastAccessFileTime = value.ToFileTime();
			}
		}

		public long FileSize {
			// Joins the two 32-bit halves, e.g. high 1 and low 5 give 4294967301.
			get { return FileSizeLow | ((long)FileSizeHigh << 32); }
			set {
				FieldFlags |= FD_FILESIZE;
				// The cast keeps the low 32 bits and the shift supplies the high ones, so
				// 4294967301 splits into low 5 and high 1.
				FileSizeLow = (uint)value;
				FileSizeHigh = (uint)(value >> 32);
			}
		}

		public string FileName {
			get { return FileNameBuffer; }
			// Unlike the other setters, this one sets no flag.
			set { FileNameBuffer = value; }
		}
		public bool ShowProgressDialog {
			get { return (FieldFlags & FD_PROGRESSUI) != 0; }
			set {
				// Sets or clears only the progress bit and leaves the other flags intact.
				if (value) FieldFlags |= FD_PROGRESSUI;
				else FieldFlags &= ~FD_PROGRESSUI;
			}
		}
	}
}
