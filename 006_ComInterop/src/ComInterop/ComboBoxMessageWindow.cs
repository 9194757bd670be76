namespace ComInterop
{
	/// <summary>The combo box's edit child: its mouse messages go to the owner's tooltip.</summary>
	internal class ComboBoxMessageWindow : System.Windows.Forms.NativeWindow
	{
		internal ShellTreeWindow Owner;

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			if (m.Msg == 512 || m.Msg == 513 || m.Msg == 514)
				ComHelper.RelayToolTipMessage(m.HWnd, m.Msg, m.WParam, m.LParam, this.Owner.toolTip);
			base.WndProc(ref m);
		}
	}
}
