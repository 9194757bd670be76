// Stand-in for the Windows API under Mono: the shell's own dialogs in their plainest form, shown
// through Mono's own windows. Not part of the product.
using System;
using System.Windows.Forms;

namespace Win32Standin
{
    public static class Dialogs
    {
        // PickIconDlg: the file's icon indexes, the given one selected; the chosen index, or -1
        // when the dialog is cancelled.
        public static int PickIcon(IntPtr owner, int count, int index)
        {
            using (Form form = new Form())
            {
                ListBox icons = new ListBox();
                Button ok = new Button(), cancel = new Button();
                form.Text = "Change Icon";
                form.ClientSize = new System.Drawing.Size(240, 200);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                icons.SetBounds(8, 8, 224, 150);
                for (int i = 0; i < count; i++)
                    icons.Items.Add(i);
                icons.SelectedIndex = index >= 0 && index < count ? index : -1;
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(76, 166, 75, 26);
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(157, 166, 75, 26);
                form.Controls.AddRange(new Control[] { icons, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                IWin32Window parent = Control.FromHandle(owner);
                if (form.ShowDialog(parent) != DialogResult.OK)
                    return -1;
                return icons.SelectedIndex < 0 ? 0 : icons.SelectedIndex;
            }
        }
    }
}
