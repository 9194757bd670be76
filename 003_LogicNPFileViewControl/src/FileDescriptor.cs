/*
 * Holds the fields of a shell file descriptor for one item handed to another program, either built
 * up in managed code or copied from a native ANSI or Unicode descriptor. The public properties
 * read and write the raw fields, converting DateTime to file time and splitting the 64-bit size
 * into two halves. Every property setter except FileName also ORs its own bit into dwFlags, so the
 * receiver can tell which fields carry values. A new instance starts with only the progress-dialog
 * bit set.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Represents a item that can be transfered between applications via COM.
    /// Much like <see cref="System.IO.FileInfo"/>.
    /// </summary>
    /// <remarks>
    /// Here is an example of what you can do:
    /// <code>
    /// FileDescriptor fd = new FileDescriptor();
    /// fd.Attributes = FileAttributes.Normal;
    /// fd.LastWriteTime = System.DateTime.Now;
    /// fd.CreationTime = System.DateTime.Now - System.TimeSpan.FromDays(7);
    /// fd.LastAccessTime = System.DateTime.Now;
    /// fd.FileName = "AppPathForRunningProgram.doc";
    /// fd.FileSize = 1000000000000000000;
    /// fd.ShowProgressDialog = false;
    /// </code>
    /// </remarks>
    public class FileDescriptor
    {
        /// <summary>
        /// Bit mask recording which descriptor fields are valid; setters add bits, and
        /// ShowProgressDialog is the only member that ever clears one.
        /// </summary>
        internal uint dwFlags;
        /// <summary>
        /// Size and point are copied from native descriptors, but no property exposes them.
        /// </summary>
        internal int sizeX;
        internal int sizeY;
        internal int pointX;
        internal int pointY;

        internal uint dwFileAttributes;
        /// <summary>
        /// The three times are stored as 64-bit file time values, the form DateTime.ToFileTime
        /// produces.
        /// </summary>
        internal long ftCreationTime;
        internal long ftLastAccessTime;
        internal long ftLastWriteTime;
        /// <summary>
        /// The file size is kept as two 32-bit halves; FileSize joins and splits them.
        /// </summary>
        internal uint nFileSizeHigh;
        internal uint nFileSizeLow;
        /// <summary>
        /// When marshalled, the name is placed in a fixed buffer of 260 characters.
        /// </summary>
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 260)]
        internal string cFileName;
        internal Guid clsid = Guid.Empty;

        /// <summary>
        /// Initializes a new instance of the FileDescriptor class.
        /// </summary>
        public FileDescriptor()
        {
            // Show progress dialog by default
            dwFlags = (uint)0x00004000;
        }

        internal FileDescriptor(ref FILEDESCRIPTORNATIVEA fd)
        {
            // Copies every native field as received, including dwFlags, so the flags are whatever
            // the source descriptor set, not the default progress bit.
            dwFlags = fd.dwFlags;
            clsid = fd.clsid;
            sizeX = fd.size.cx;
            sizeY = fd.size.cy;
            pointX = fd.point.x;
            pointY = fd.point.y;
            dwFileAttributes = fd.dwFileAttributes;
            // Each native time structure is collapsed into one 64-bit value with ToLong.
            ftCreationTime = fd.ftCreationTime.ToLong();
            ftLastAccessTime = fd.ftLastAccessTime.ToLong();
            ftLastWriteTime = fd.ftLastWriteTime.ToLong();
            nFileSizeHigh = fd.nFileSizeHigh;
            nFileSizeLow = fd.nFileSizeLow;
            cFileName = fd.cFileName;
        }

        internal FileDescriptor(ref FILEDESCRIPTORNATIVEW fd)
        {
            // Same field-by-field copy as the ANSI constructor; only the source structure differs.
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

        /// <summary>
        /// Gets or sets the file attributes.
        /// </summary>
        public FileAttributes Attributes
        {
            get { return (FileAttributes)dwFileAttributes; }
            set
            {
                // Specify that this property is being used
                dwFlags |= (uint)0x00000004;
                // Set the value
                dwFileAttributes = (uint)value;
            }
        }

        /// <summary>
        /// Gets or sets the creation time of a file.
        /// </summary>
        public DateTime CreationTime
        {
            // FromFileTime converts to local time, so a time that was never set reads back as the
            // file-time epoch in local time.
            get { return DateTime.FromFileTime(ftCreationTime); }
            set
            {
                // Specify that this property is being used
                dwFlags |= (uint)0x00000008;
                // Set the value
                ftCreationTime = value.ToFileTime();
            }
        }

        /// <summary>
        /// Gets or sets the time of the last write to a file.
        /// </summary>
        public DateTime LastWriteTime
        {
            get { return DateTime.FromFileTime(ftLastWriteTime); }
            set
            {
                // Specify that this property is being used
                dwFlags |= (uint)0x00000020;
                // Set the value
                ftLastWriteTime = value.ToFileTime();
            }
        }

        /// <summary>
        /// Gets or sets the time of the last access of a file.
        /// </summary>
        public DateTime LastAccessTime
        {
            get { return DateTime.FromFileTime(ftLastAccessTime); }
            set
            {
                // Specify that this property is being used
                dwFlags |= (uint)0x00000010;
                // Set the value
                ftLastAccessTime = value.ToFileTime();
            }
        }

        /// <summary>
        /// Gets or sets the size of the file.
        /// </summary>
        public long FileSize
        {
            // Example: high half 1 and low half 705,032,704 give 4,294,967,296 + 705,032,704 =
            // 5,000,000,000.
            get { return (uint)nFileSizeLow | ((long)nFileSizeHigh << 32); }
            set
            {
                // Specify that this property is being used
                dwFlags |= (uint)0x00000040;
                // Set the value
                nFileSizeLow = ((uint)value);
                // The shift keeps the sign, so a negative size stores all high bits set and reads
                // back as the same negative value.
                nFileSizeHigh = ((uint)(value >> 32));
            }
        }

        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        public string FileName
        {
            get { return cFileName; }
            // Unlike the other setters, this sets no bit in dwFlags.
            set { cFileName = value; }
        }

        /// <summary>
        /// Indicates if to show the progress dialog during the transfer.
        /// </summary>
        public bool ShowProgressDialog
        {
            get { return (dwFlags & 0x00004000) != 0; }
            set
            {
                // Sets or clears only the progress bit, leaving the bits set by the other
                // properties unchanged.
                if (value)
                    dwFlags |= (uint)0x00004000;
                else
                    dwFlags &= ~((uint)0x00004000);
            }
        }
    }
}
