using System;
using System.Windows.Forms;

namespace Explorer
{
    // The host program: a form that holds the shell controls side by side and links them
    // through their own link members. It holds no logic of its own.
    public class MainForm : Form
    {
        public MainForm()
        {
            Text = "Explorer";
            Width = 900;
            Height = 600;
        }

        [STAThread]
        public static void Main()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new MainForm());
        }
    }
}
