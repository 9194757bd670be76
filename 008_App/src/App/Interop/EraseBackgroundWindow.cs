/*
 * Wraps a hidden native window that calls the notifier's ApplyVisualStyleDefaults whenever message
 * 21 arrives and reports that message as handled. CreateHiddenWindow has to run before any message
 * can arrive, and DestroyHiddenWindow goes through the DestroyHandle override to NativeMethods.
 */
namespace App.Interop {
    using System;
    using System.Windows.Forms;
    using LogicNP.ShellObjects;
    internal class EraseBackgroundWindow : NativeWindow {
        private ShellPopupNotification notifier;
        internal EraseBackgroundWindow(ShellPopupNotification notifier) => this.notifier = notifier;
        internal void CreateHiddenWindow() {
            CreateParams createParams = new CreateParams();
            createParams.ClassName = StringTable.GetString(1554);
            createParams.Caption = string.Empty;
            createParams.Style = int.MinValue;
            CreateHandle(createParams);
        }
        internal void DestroyHiddenWindow() => DestroyHandle();
        public override void DestroyHandle() => NativeMethods.DestroyNativeWindow(this);
        protected override void WndProc(ref Message m) {
            if (m.Msg == 21) {
                notifier.ApplyVisualStyleDefaults();
                // Setting the result to 1 and returning early keeps base.WndProc from running its
                // default handling for this message.
                m.Result = (IntPtr)1;
                return;
            }
            base.WndProc(ref m);
        }
    }
}
