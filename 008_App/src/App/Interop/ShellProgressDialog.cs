/*
 * Wraps a native progress-dialog COM object as a designer component: the public properties hold
 * settings in fields and, once the object exists, push text and percent to it at once. Show
 * creates the object through CreateDialog, sends the title, cancel message and animation, builds
 * the option flags from the settings, and records the start time. UpdateRemaining uses that start
 * time and percentComplete to estimate the remaining time and writes it through Line3. Close, also
 * reached from Dispose, calls Reset and releases the object, so a later Show creates a new one.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using LogicNP.ShellObjects;
namespace App.Interop {
	[Description("Display user-friendly system-standard progress dialogs while lengthy operations are performed.")]
	[Designer("LogicNP.ShellObjects.Design.ShellLinkDesigner, LogicNP.ShellObjects.Design")]
	public class ShellProgressDialog : Component {
		IContainer components;
		internal License license = null;
		internal float percentComplete = 0;
		internal bool modal = false;
		internal bool showMinimizeButton = false;
		/// <summary>
		/// Null until CreateDialog succeeds and again after Close; every method that talks to the
		/// dialog checks it first.
		/// </summary>
		private INativeCollection pdObj;
		/// <summary>
		/// Tick counts from GetTickCount: startTime is set by Show; elapsedTime is when the
		/// remaining-time text was last worked out, and it starts at 0.
		/// </summary>
		private int startTime;
		private int elapsedTime;
		internal string title = "Title";
		internal string line1 = string.Empty;
		internal string line2 = string.Empty;
		internal string line3 = string.Empty;
		internal bool showTimeRemaining = true;
		internal ProgressDialogAnimation animation = ProgressDialogAnimation.FileCopy;
		internal string cancelMessage = string.Empty;
		internal bool showCancelButton = true;
		internal ProgressBarStyle barStyle = ProgressBarStyle.Normal;
		string timeRemaining = string.Empty;
		/// <summary>
		/// Module handle loaded once by ApplyAnimation and reused by later calls.
		/// </summary>
		IntPtr customAnimIconHdl = IntPtr.Zero;
		/// <summary>
		/// Both initializers are empty, so the two constructors differ only in registering with the
		/// container.
		/// </summary>
		public ShellProgressDialog() {
			InitializeComponent();
			InitializeFigure();
		}
		public ShellProgressDialog(IContainer Container) {
			Container.Add(this);
			InitializeFigure();
			InitializeComponent();
		}
		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(components != null) components.Dispose();
				if(license != null) {
					license.Dispose();
					license = null;
				}
				// Close calls Reset on the native object and releases it when it exists, so a
				// dialog still showing is dismissed on dispose.
				Close();
			}
			base.Dispose(disposing);
		}
		void InitializeFigure() {
		}
		void InitializeComponent() {
		}
		[Category("ShellProgressDialog Properties"), Description("Gets or sets the title of the progress dialog"), DefaultValue("Title")]
		public string Title {
			get { return title; }
			set {
				title = value;
				if(pdObj != null) { int result = pdObj.SetName(title); }
			}
		}
		[Category("ShellProgressDialog Properties"), Description("Gets or sets the text displayed on the first line of the progress dialog"), DefaultValue("")]
		public string Line1 {
			get { return line1; }
			set {
				line1 = value;
				// Lines set before Show are only stored; Show does not send them, so they reach
				// the dialog only when set again after it opens.
				if(pdObj != null) { int result = pdObj.Open((uint)1, line1, 0, IntPtr.Zero); }
			}
		}
		[Category("ShellProgressDialog Properties"), Description("Gets or sets the text displayed on the second line of the progress dialog"), DefaultValue("")]
		public string Line2 {
			get { return line2; }
			set {
				line2 = value;
				if(pdObj != null) { int result = pdObj.Open((uint)2, line2, 0, IntPtr.Zero); }
			}
		}
		[Category("ShellProgressDialog Properties"), Description("Gets or sets the text displayed on the third line of the progress dialog"), DefaultValue("")]
		public string Line3 {
			get { return line3; }
			set {
				line3 = value;
				if(pdObj != null) { int result = pdObj.Open((uint)3, line3, 0, IntPtr.Zero); }
			}
		}
		[Category("ShellProgressDialog Properties"), Description("Gets or sets the percent of the operation completed"), DefaultValue(0)]
		public float Percent {
			get { return percentComplete; }
			set {
				percentComplete = value;
				// The cast applies before the multiply, so 42.7 becomes 42 and then 4200 out of
				// 10000.
				if(pdObj != null) pdObj.SetRange((uint)percentComplete * 100, 10000);
			}
		}
		[Category("ShellProgressDialog Properties"), Description("Gets or sets whether time remaining is automatically displayed on the third line of the progress dialog"), DefaultValue(true)]
		public bool ShowTimeRemaining {
			get { return showTimeRemaining; }
			set { showTimeRemaining = value; }
		}
		[Category("ShellProgressDialog Properties"), Description("Gets or sets the animation to be displayed in the progress dialog"), DefaultValue(ProgressDialogAnimation.FileCopy)]
		public ProgressDialogAnimation Animation {
			get { return animation; }
			set {
				animation = value;
				ApplyAnimation();
			}
		}
		[Category("ShellProgressDialog Properties"), Description("Gets or sets the cancel message which is displayed when the Cancel button is clicked"), DefaultValue("")]
		public string CancelMessage {
			get { return cancelMessage; }
			set {
				cancelMessage = value;
				if(pdObj != null) {
					int result = pdObj.Delete(cancelMessage, IntPtr.Zero);
				}
			}
		}
		[Category("ShellProgressDialog Properties"), Description("Gets or sets whether the progress dialog is displayed in modal or modeless manner"), DefaultValue(false)]
		public bool Modal {
			get { return modal; }
			set { modal = value; }
		}
		[Category("ShellProgressDialog Properties"), Description("Gets or sets whether the minimize button is displayed"), DefaultValue(false)]
		public bool ShowMinimizeButton {
			get { return showMinimizeButton; }
			set { showMinimizeButton = value; }
		}
		[Category("ShellProgressDialog Properties"), Description("Gets or sets whether the cancel button is displayed"), DefaultValue(true)]
		public bool ShowCancelButton {
			get { return showCancelButton; }
			set { showCancelButton = value; }
		}
		[Category("ShellProgressDialog Properties"), Description("Gets or sets the style of the progress bar shown in the progress dialog"), DefaultValue(ProgressBarStyle.Normal)]
		public ProgressBarStyle BarStyle {
			get { return barStyle; }
			set { barStyle = value; }
		}
		internal void CreateDialog() {
			if(pdObj == null) {
				IntPtr objPtr = IntPtr.Zero;
				// On a zero HRESULT with a non-null pointer, the pointer is wrapped as an
				// INativeCollection.
				if(NativeMethods.CoCreateInstance(ref NativeMethods.ComGuidE, IntPtr.Zero, 1, ref NativeMethods.ComGuidC, ref objPtr) == 0) {
					if(objPtr != IntPtr.Zero) {
						pdObj = Marshal.GetObjectForIUnknown(objPtr) as INativeCollection;
						// The runtime wrapper keeps its own reference, so the one returned by
						// CoCreateInstance is dropped here.
						int cnt = Marshal.Release(objPtr);
					}
				}
			}
		}
		void ReleaseObj() {
			if(pdObj != null) {
				Marshal.ReleaseComObject(pdObj);
				pdObj = null;
			}
		}
		[Description("Gets or sets whether the user has pressed the cancel button"), Browsable(false), Category("ShellProgressDialog Properties"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool WasCancelled {
			get {
				if(pdObj != null) {
					// True only when Commit returns 1; with no dialog this is false.
					return pdObj.Commit() == 1;
				}
				return false;
			}
		}
		public void StartTimer() {
			if(pdObj != null) {
				int result = pdObj.Release(1, IntPtr.Zero);
			}
		}
		internal void UpdateRemaining() {
			// WasCancelled queries the native object, so no text is written after a cancel.
			if(!showTimeRemaining || WasCancelled) return;
			int current = NativeMethods.GetTickCount();
			// Recomputes at most once per 5000 ms and otherwise reuses the cached text, though
			// Line3 is still rewritten on every call.
			if(current - elapsedTime > 5000) {
				// Scales the elapsed time by the share still left: after 10000 ms at 25%, 10000 *
				// 75 / 25 = 30000 ms, which is "30secs remaining".
				int msLeft = (int)((current - startTime) * (100 - percentComplete) / percentComplete);
				timeRemaining = FormatTimeRemaining(msLeft);
				elapsedTime = current;
			}
			Line3 = timeRemaining;
		}
		/// <summary>
		/// Integer division truncates each step: 3725000 ms becomes 3725 s, then 62 min, then 1 hr
		/// and 2 min, giving "1hr 2mins remaining".
		/// </summary>
		string FormatTimeRemaining(int ms) {
			ms /= 1000;
			if(ms < 60) return ms.ToString() + GetPlural("sec", ms) + " remaining";
			ms /= 60;
			if(ms < 60) return ms.ToString() + GetPlural("min", ms) + " remaining";
			int hours = ms / 60;
			int minutes = ms % 60;
			return hours.ToString() + GetPlural("hr", hours) + (minutes > 0 ? " " + minutes.ToString() + GetPlural("min", minutes) : string.Empty) + " remaining";
		}
		private string GetPlural(string text, int n) {
			// Adds "s" to any count other than 1, including 0.
			if(n == 1) return text;
			return text + "s";
		}
		public void Show() {
			// The trial check runs only in this overload; calling Show(IntPtr) directly skips it.
			TrialLicenseProvider.CheckTrial(typeof(ShellProgressDialog), 5);
			Show(IntPtr.Zero);
		}
		public void Show(IntPtr parentWndHandle) {
			CreateDialog();
			int result = pdObj.SetName(title);
			if(cancelMessage.Length > 0) {
				result = pdObj.Delete(cancelMessage, IntPtr.Zero);
			}
			ApplyAnimation();
			// A Normal bar style adds no bit. Showing the time remaining adds 2u only when common
			// controls 6 are loaded; hiding it adds 4u.
			uint flags = 0;
			if(modal) flags |= 1u;
			if(!showMinimizeButton) flags |= 8u;
			if(barStyle == ProgressBarStyle.None) flags |= 16u;
			else if(barStyle == ProgressBarStyle.Marquee) flags |= 32u;
			if(!showCancelButton) flags |= 64u;
			if(showTimeRemaining) {
				if(NativeMethods.IsCommonControls6Loaded) flags |= 2u;
			} else flags |= 4u;
			int result2 = pdObj.Initialize(parentWndHandle, IntPtr.Zero, flags, IntPtr.Zero);
			// startTime is recorded after Initialize and before StartTimer, and it is the base for
			// the UpdateRemaining estimate.
			startTime = NativeMethods.GetTickCount();
			StartTimer();
		}
		internal void ApplyAnimation() {
			if(pdObj == null) return;
			if(animation == ProgressDialogAnimation.NoAnimation) return;
			// Custom does nothing here; a custom animation goes through SetAnimation, which takes
			// the caller's module handle and resource id.
			if(animation != ProgressDialogAnimation.Custom) {
				if(customAnimIconHdl == IntPtr.Zero) {
					customAnimIconHdl = NativeMethods.LoadLibraryEx(StringTable.GetString(6589), IntPtr.Zero, 3u);
				}
				if(customAnimIconHdl != IntPtr.Zero) {
					// The enum value is passed as the resource id within the loaded module.
					int result = pdObj.SetSize(customAnimIconHdl, (uint)animation);
				}
			}
		}
		public void SetAnimation(IntPtr resHandle, int resId) {
			if(pdObj != null) {
				int result = pdObj.SetSize(resHandle, (uint)resId);
			}
		}
		public void Close() {
			if(pdObj != null) {
				int result = pdObj.Reset();
				ReleaseObj();
			}
		}
		public void SetProgress(int completed, int total) {
			// Sets Percent as a 0–100 value, so 3 of 12 gives 25. With no dialog, nothing is
			// stored.
			if(pdObj != null) Percent = completed * 100f / total;
		}
		public void SetProgress(long completed, long total) {
			if(pdObj != null) Percent = completed * 100f / total;
		}
		public IntPtr GetWindowHandle() {
			if(pdObj != null) {
				// The as-cast asks the same COM object for IWindowHost and yields null when the
				// object does not support it.
				IWindowHost win = pdObj as IWindowHost;
				if(win != null) {
					IntPtr result = IntPtr.Zero;
					int hr = win.GetWindow(ref result);
					// win is pdObj's own wrapper, released with it in ReleaseObj.
					return result;
				}
			}
			return IntPtr.Zero;
		}
	}
}
