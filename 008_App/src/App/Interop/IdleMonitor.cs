/*
 * Polls the system's last-input tick count through a hidden timer window and turns it into Idle,
 * Active and Tick events. Each WM_TIMER received by TimerWindow calls CheckIdleState. That method
 * refreshes lastInputTime and currentTime through UpdateTimes, raises Tick, then compares the new
 * last-input tick with the one from the previous poll. isIdle carries the state between polls, so
 * Idle fires once when inactivity reaches IdleTimeout and Active fires once when input returns
 * after that. Enabled starts or stops the timer, and Dispose stops it and releases the license
 * object.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
namespace App.Interop
{
    /// <summary>
    /// Get notified when the actual idle state is reached, this is a user state that values extended
    /// periods of time lacking user interaction with the computer.
    /// </summary>
    [Description("Get notified when the system goes idle for a certain time and when it exits the idle state.")]
    [Designer("LogicNP.ShellObjects.Design.ShellLinkDesigner, LogicNP.ShellObjects.Design")]
    public class IdleMonitor : Component
    {
        #region Private variables declaration

        private IContainer components;
        internal License license = null;

        private EventHandler idleHandlers;
        private EventHandler activeHandlers;
        private EventHandler tickHandlers;
        /// <summary>
        /// Tick count of the most recent user input as of the last poll; zero until the first poll.
        /// </summary>
        private uint lastInputTime;
        /// <summary>
        /// Tick count read at the last poll; ElapsedIdleTime and CheckIdleState both measure from
        /// it.
        /// </summary>
        private uint currentTime;
        /// <summary>
        /// True from a raised Idle until the next raised Active; it keeps either event from
        /// repeating.
        /// </summary>
        private bool isIdle;
        private TimerWindow timerWindow;
        /// <summary>
        /// Milliseconds without input before Idle is raised, compared against currentTime minus
        /// lastInputTime.
        /// </summary>
        internal int idleTimeoutMs = 10000;
        internal bool enabled = true;
        #endregion

        /// <summary>
        /// Note that your control will not be visible at runtime. The idle period and its status are properties that you check at runtime.
        /// </summary>
        public IdleMonitor()
        {
            // With no container the component has no site yet, so the DesignMode check in
            // StartPolling sees false here.
            InitializeMonitor();
            InitializeComponent();
        }

        public IdleMonitor(IContainer container)
        {
            // Adding to the container sites the component first, so the DesignMode check reached
            // through InitializeMonitor can see a designer site and skip polling.
            container.Add(this);
            InitializeComponent();
            InitializeMonitor();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (license != null)
                {
                    license.Dispose();
                    license = null;
                }
                // Kills the timer and destroys the hidden window, so no further WM_TIMER reaches
                // this instance.
                StopPolling();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
        }
        #endregion

        private void InitializeMonitor()
        {
            // The window object is created even when disabled, because StopPolling and a later
            // Enabled = true both need it.
            timerWindow = new TimerWindow(this);
            if (enabled)
                StartPolling();
        }

        #region Public properties declaration
        /// <summary>
        /// Indicate the period of user inactivity the idle state should be start after.
        /// </summary>
        [DefaultValue(10000)]
        public int IdleTimeout
        {
            get
            {
                return idleTimeoutMs;
            }
            set
            {
                // Not validated; the new value applies from the next poll's comparison.
                idleTimeoutMs = value;
            }
        }

        /// <summary>
        /// Check if monitoring is enabled for idle state changes. 
        /// </summary>
        [DefaultValue(true)]
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                if (enabled)
                    StartPolling();
                else
                    StopPolling();
            }
        }
        #endregion

        #region Methods to start/stop monitoring of idle state changes
        internal void StartPolling()
        {
            // Inside a designer no window or timer is created, so no events fire at design time.
            if (DesignMode)
                return;
            TrialLicenseProvider.CheckTrial(typeof(IdleMonitor), 10);
            timerWindow.CreateHiddenHandle();
            // The 100 ms interval means state changes are noticed up to about 100 ms late, and
            // Tick fires about ten times a second.
            timerWindow.StartTimer(100);
        }

        internal void StopPolling()
        {
            // The timer is killed while the handle still exists, since StopTimer only acts on a
            // live handle.
            timerWindow.StopTimer();
            timerWindow.DestroyHiddenHandle();
        }
        #endregion

        #region Idle event
        [Category("Action")]
        public event EventHandler Idle
        {
            // Synchronized locks on the instance, so concurrent subscribe and unsubscribe calls
            // can't overwrite each other's delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.idleHandlers = (EventHandler)Delegate.Combine(this.idleHandlers, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.idleHandlers = (EventHandler)Delegate.Remove(this.idleHandlers, value);
            }
        }

        protected void OnIdle(object sender, EventArgs e)
        {
            if (this.idleHandlers != null)
            {
                this.idleHandlers(sender, e);
            }
        }
        #endregion

        #region OnIdleStateEnded event
        [Category("Action")]
        public event EventHandler Active
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.activeHandlers = (EventHandler)Delegate.Combine(this.activeHandlers, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.activeHandlers = (EventHandler)Delegate.Remove(this.activeHandlers, value);
            }
        }

        protected void OnActive(object sender, EventArgs e)
        {
            if (this.activeHandlers != null)
            {
                this.activeHandlers(sender, e);
            }
        }
        #endregion

        #region Tick event
        [Category("Action")]
        public event EventHandler Tick
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.tickHandlers = (EventHandler)Delegate.Combine(this.tickHandlers, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.tickHandlers = (EventHandler)Delegate.Remove(this.tickHandlers, value);
            }
        }

        protected void OnTick(object sender, EventArgs e)
        {
            if (this.tickHandlers != null)
            {
                this.tickHandlers(sender, e);
            }
        }
        #endregion

        /// <summary>
        /// Runs for each WM_TIMER on the thread that owns the hidden window, so all three events
        /// are raised on that thread.
        /// </summary>
        internal void CheckIdleState()
        {
            uint previousInputTime = lastInputTime;
            UpdateTimes();
            // Tick is raised on every poll, before any state check and whether or not the state
            // changes.
            OnTick(this, EventArgs.Empty);
            // Input since the last poll makes the new gap smaller than the old one. For example,
            // previous 5000, new last 9000 and current 9100 give 100 < 4100. With no input, last
            // equals previous, the two sides are equal, and the else branch runs. On the first
            // poll previous is 0, so this branch is taken and Idle can't fire yet.
            if ((currentTime - lastInputTime) < (currentTime - previousInputTime))
            {
                //User is active maybe again
                if (!isIdle)
                {
                    //but was already active
                    return;
                }
                else
                {
                    //Notify user is active again
                    isIdle = false;
                    OnActive(this, EventArgs.Empty);
                }
            }
            else //No input since last check
            {
                //Notify user has become inactive
                if (((currentTime - lastInputTime) >= idleTimeoutMs))
                {
                    // With the 10000 default, Idle fires on the first poll where the gap reaches
                    // 10000 and not on later polls until Active resets isIdle.
                    if (!isIdle)
                    {
                        isIdle = true;
                        OnIdle(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of milliseconds that the user has been idle.
        /// </summary>
        [Browsable(false)]
        public int ElapsedIdleTime
        {
            get
            {
                // Values come from the last poll, so the result can lag by one interval, and it is
                // 0 before the first poll.
                return (int)(currentTime - lastInputTime);
            }
        }

        private void UpdateTimes()
        {
            UintPair info;
            info = new UintPair();
            // The size field must be set before the call, as Win32 GetLastInputInfo requires; High
            // then receives the last-input tick.
            info.Low = (uint)Marshal.SizeOf(info);
            int result = NativeMethods.GetLastInputInfo(ref info);
            lastInputTime = info.High;
            // Both values are uint tick counts, so the unsigned subtractions in CheckIdleState
            // stay correct when the counter wraps.
            currentTime = (uint)NativeMethods.GetTickCount();
        }
    }
}
