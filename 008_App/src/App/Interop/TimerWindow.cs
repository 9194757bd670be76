using System;
using System.Windows.Forms;
namespace App.Interop
{
    internal class TimerWindow : NativeWindow
    {
        private const int TimerId = 1;
        private const int WM_TIMER = 0x0113;
        private IdleMonitor owner;
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the TimerWindow class
        /// </summary>
        /// <param name="owner">
        /// Parent object
        /// </param>
        internal TimerWindow(IdleMonitor owner)
        {
            this.owner = owner;
        }
        #endregion

        #region Destructor
        /// <summary>
        ///		Clean up any resources being used.
        /// </summary>
        ~TimerWindow()
        {
            StopTimer();
            DestroyHiddenHandle();
        }
        #endregion

        #region Create handle

        internal void CreateHiddenHandle()
        {
            if (Handle == IntPtr.Zero)
            {
                //Create the handle for this window
                CreateParams createParams = new CreateParams();
                createParams.ClassName = StringTable.Get(1554);
                createParams.Caption = string.Empty;
                createParams.Style = unchecked((int)0x80000000);
                CreateHandle(createParams);
            }
        }
        #endregion

        #region Destroy Handle
        internal void DestroyHiddenHandle()
        {
            if (Handle != IntPtr.Zero)
            {
                DestroyHandle();
            }
        }
        #endregion

        #region Create Timer
        internal void StartTimer(int interval)
        {
            IntPtr timerHandle;
            if (Handle != IntPtr.Zero)
            {
                //Set the timer on the window
                timerHandle = NativeMethods.SetTimer(Handle, (IntPtr)TimerId, interval, IntPtr.Zero);
            }
        }
        #endregion

        #region Kill Timer
        //
        // Summary:
        //     Destroys the Windows timer.

        internal void StopTimer()
        {
            if (Handle != IntPtr.Zero)
            {
                int result = NativeMethods.KillTimer(Handle, (IntPtr)TimerId);
            }
        }
        #endregion

        public override void DestroyHandle()
        {
            NativeMethods.DestroyNativeWindow(this);
        }

        #region WndProc
        /// <summary>
        /// Invokes the default window procedure associated with this window. When overridden in a derived class, processes Windows messages.
        /// </summary>
        /// <param name="m">
        /// A <see cref="T:System.Windows.Forms.Message"/> that is associated with the current Windows message.
        /// </param>
        protected override void WndProc(ref Message m)
        {
            if ((m.Msg) == WM_TIMER)
            {
                owner.CheckIdleState();
                m.Result = (IntPtr)1;
                return;
            }
            base.WndProc(ref m);
        }
        #endregion
    }
}
