/*
 * Collects source and destination path lists plus settings, then runs one shell file operation per
 * call through NativeMethods.SHFileOperation. Each public operation method fills an operation
 * struct from the shared fields, sets an operation kind, calls the shell and hands the struct to
 * FinishOperation. FinishOperation records the abort flag, frees the unmanaged buffers and, when
 * AutoClear is on, empties both lists. Settings persist between calls, but the lists persist only
 * when AutoClear is false.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using LogicNP.ShellObjects;

namespace App.Interop
{
	[Description("Perform copy, move, delete and rename operations on multiple files/folders with progress dialog and sub-folder support."), Designer("LogicNP.ShellObjects.Design.ShellLinkDesigner, LogicNP.ShellObjects.Design")]
	public class ShellFileOperation : Component
	{
		public ShellFileOperation()
		{
		}

		public ShellFileOperation(IContainer container)
		{
			// Registering with the container lets the container dispose this component along with
			// itself.
			container.Add(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
				if (this.ComponentLicense != null)
				{
					this.ComponentLicense.Dispose();
					// Nulling the license means a second Dispose call skips it.
					this.ComponentLicense = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Returns the live collection, so callers add paths to it directly; the designer does not
		/// serialize it.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public StringCollection SourceFiles
		{
			get
			{
				return this.SourceList;
			}
		}

		/// <summary>
		/// Holding more than one entry here also sets an extra bit in the flags passed to the
		/// shell.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public StringCollection DestinationFiles
		{
			get
			{
				return this.DestinationList;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IntPtr OwnerHandle
		{
			get
			{
				return this.OwnerHandleValue;
			}
			set
			{
				this.OwnerHandleValue = value;
			}
		}

		/// <summary>
		/// Reflects only the most recent operation, because FinishOperation overwrites it on every
		/// call.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool Aborted
		{
			get
			{
				return this.OperationAborted;
			}
		}

		/// <summary>
		/// The value is cast to ushort when the struct is filled, so only its low 16 bits reach the
		/// shell.
		/// </summary>
		[Editor(typeof(MonthsOfTheYearEditor), typeof(UITypeEditor))]
		[DefaultValue(ShellFileOperationFlags.None), Category("ShellFileOperation Properties"), Description("Gets/Sets various settings for the operation")]
		public ShellFileOperationFlags Flags
		{
			get
			{
				return this.FlagsValue;
			}
			set
			{
				this.FlagsValue = value;
			}
		}

		[DefaultValue(""), Category("ShellFileOperation Properties"), Description("Gets/Sets the text displayed in the progress dialog when SimpleProgressDialog is specified")]
		public string ProgressText
		{
			get
			{
				return this.ProgressTextValue;
			}
			set
			{
				this.ProgressTextValue = value;
			}
		}

		[DefaultValue(true), Category("ShellFileOperation Properties"), Description("Gets/Sets whether SourceFiles and DestinationFiles are automatically cleared after each operation")]
		public bool AutoClear
		{
			get
			{
				return this.AutoClearValue;
			}
			set
			{
				this.AutoClearValue = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public int ErrorCode
		{
			get
			{
				return this.LastResult;
			}
		}

		/// <summary>
		/// Packs the strings into one unmanaged block, each string followed by one terminator
		/// character, with an extra terminator ending the list. For "a" and "bc" that is 2 + 3 + 1
		/// = 6 characters, or 12 bytes when SystemDefaultCharSize is 2. An empty collection yields
		/// IntPtr.Zero, and the caller owns and frees any block.
		/// </summary>
		internal IntPtr BuildMultiStringBuffer(StringCollection strings)
		{
			if (strings.Count == 0)
			{
				return IntPtr.Zero;
			}
			int totalLength = 0;
			StringEnumerator enumerator = strings.GetEnumerator();
			{
				while (enumerator.MoveNext())
				{
					string text = enumerator.Current;
					totalLength += text.Length + 1;
				}
			}
			totalLength++;
			IntPtr buffer = Marshal.AllocCoTaskMem(totalLength * Marshal.SystemDefaultCharSize);
			IntPtr position = buffer;
			StringEnumerator enumerator2 = strings.GetEnumerator();
			{
				while (enumerator2.MoveNext())
				{
					string current = enumerator2.Current;
					NativeMethods.LStrCpy(position, current);
					// Advances past the string and its terminator, measured in bytes rather than
					// characters.
					position = NativeMethods.OffsetPointer(position, (current.Length + 1) * Marshal.SystemDefaultCharSize);
				}
			}
			// The closing terminator is written at the width the system's character size implies.
			if (NativeMethods.IsUnicodeSystem)
			{
				Marshal.WriteInt16(position, 0);
			}
			else
			{
				Marshal.WriteByte(position, 0);
			}
			return buffer;
		}

		/// <summary>
		/// Allocates three unmanaged buffers stored in From, To and ProgressTitle, so every call
		/// must be followed by FinishOperation to free them.
		/// </summary>
		internal void FillOperationStruct(ref ClassDescriptor operation)
		{
			operation.Owner = this.OwnerHandleValue;
			operation.Flags = (ushort)this.FlagsValue;
			if (this.DestinationList.Count > 1)
			{
				operation.Flags = (ushort)(operation.Flags | 1);
			}
			operation.From = this.BuildMultiStringBuffer(this.SourceList);
			operation.To = this.BuildMultiStringBuffer(this.DestinationList);
			operation.ProgressTitle = Marshal.StringToCoTaskMemAuto(this.ProgressTextValue);
		}

		/// <summary>
		/// Returns true only when the shell returns 0; any other result stays readable through
		/// ErrorCode. The other operation methods follow the same steps with a different Function
		/// value.
		/// </summary>
		public bool CopyFiles()
		{
			ClassDescriptor operation = default(ClassDescriptor);
			this.FillOperationStruct(ref operation);
			operation.Function = 2U;
			// The result is stored before FinishOperation runs, so ErrorCode still describes this
			// call after the lists are cleared.
			this.LastResult = NativeMethods.SHFileOperation(ref operation);
			this.FinishOperation(ref operation);
			return this.LastResult == 0;
		}

		public bool MoveFiles()
		{
			ClassDescriptor operation = default(ClassDescriptor);
			this.FillOperationStruct(ref operation);
			operation.Function = 1U;
			this.LastResult = NativeMethods.SHFileOperation(ref operation);
			this.FinishOperation(ref operation);
			return this.LastResult == 0;
		}

		public bool RenameFiles()
		{
			ClassDescriptor operation = default(ClassDescriptor);
			this.FillOperationStruct(ref operation);
			operation.Function = 4U;
			this.LastResult = NativeMethods.SHFileOperation(ref operation);
			this.FinishOperation(ref operation);
			return this.LastResult == 0;
		}

		public bool DeleteFiles()
		{
			ClassDescriptor operation = default(ClassDescriptor);
			this.FillOperationStruct(ref operation);
			operation.Function = 3U;
			this.LastResult = NativeMethods.SHFileOperation(ref operation);
			this.FinishOperation(ref operation);
			return this.LastResult == 0;
		}

		private void FinishOperation(ref ClassDescriptor operation)
		{
			// A nonzero AnyOperationsAborted value left by the shell call is reported as an abort.
			this.OperationAborted = (operation.AnyOperationsAborted != 0);
			Marshal.FreeCoTaskMem(operation.From);
			Marshal.FreeCoTaskMem(operation.To);
			Marshal.FreeCoTaskMem(operation.ProgressTitle);
			// Clearing happens whether or not the operation succeeded, so the paths of a failed
			// operation are lost unless AutoClear is false.
			if (this.AutoClearValue)
			{
				this.SourceList.Clear();
				this.DestinationList.Clear();
			}
			TrialLicenseProvider.CheckTrial(typeof(ShellFileOperation), 10);
		}

		private IContainer components;

		internal IntPtr OwnerHandleValue;

		internal StringCollection SourceList = new StringCollection();

		internal StringCollection DestinationList = new StringCollection();

		internal bool OperationAborted;

		internal ShellFileOperationFlags FlagsValue;

		internal string ProgressTextValue = string.Empty;

		/// <summary>
		/// Stays 0 until the first operation, so ErrorCode reads 0 before any call.
		/// </summary>
		internal int LastResult;

		internal bool AutoClearValue = true;

		internal License ComponentLicense;
	}
}
