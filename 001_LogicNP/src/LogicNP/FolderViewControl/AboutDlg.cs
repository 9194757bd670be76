/*
 * Implements the folder tree control's About dialog and small cursor types that walk the tree's
 * nodes. InitializeComponent builds the dialog, the string constructor fills in the caller's
 * message, Load replaces the heading and title, and each link label passes a fixed address to
 * Helper.OpenURL. Each enumerator implements both IEnumerable and IEnumerator and returns itself,
 * so one object is a single-pass cursor. After construction or Reset, MoveNext starts from the
 * first (or last) node and then steps onward, and Current throws until a node is found. TVITEMDATA
 * builds an unmanaged block holding pointers for a tree item.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection.Emit;
using System.Runtime.InteropServices;


namespace LogicNP.FolderViewControl
{
	internal class AboutDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label txtBuildNum;
		private System.Windows.Forms.Label txtMessage;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.LinkLabel lnkWebSite;
		private System.Windows.Forms.LinkLabel lnkSupport;
		private System.Windows.Forms.LinkLabel lnkFeedback;
		private System.Windows.Forms.LinkLabel lnkOrdering;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The parameterless constructor leaves the designer's placeholder texts in the message and
		/// build labels.
		/// </summary>
		public AboutDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		internal AboutDlg(string message)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// The caller's message replaces the placeholder text that InitializeComponent set.
			txtMessage.Text = message;

			txtBuildNum.Text = "Build : 632004";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on explicit disposal; when called from
			// finalization, only the base class cleanup runs.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtBuildNum = new System.Windows.Forms.Label();
            this.txtMessage = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.lnkWebSite = new System.Windows.Forms.LinkLabel();
            this.lnkSupport = new System.Windows.Forms.LinkLabel();
            this.lnkFeedback = new System.Windows.Forms.LinkLabel();
            this.lnkOrdering = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(344, 32);
            this.label1.TabIndex = 0;
            this.label1.Text = "LogicNP Software FolderView 2012";
            // 
            // txtBuildNum
            // 
            this.txtBuildNum.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.txtBuildNum.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtBuildNum.Location = new System.Drawing.Point(342, 12);
            this.txtBuildNum.Name = "txtBuildNum";
            this.txtBuildNum.Size = new System.Drawing.Size(210, 32);
            this.txtBuildNum.TabIndex = 0;
            this.txtBuildNum.Text = "Build Num";
            this.txtBuildNum.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtMessage
            // 
            this.txtMessage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                        | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtMessage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.txtMessage.Location = new System.Drawing.Point(14, 44);
            this.txtMessage.Name = "txtMessage";
            this.txtMessage.Size = new System.Drawing.Size(538, 118);
            this.txtMessage.TabIndex = 1;
            this.txtMessage.Text = "label3";
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label4.Location = new System.Drawing.Point(42, 162);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(246, 28);
            this.label4.TabIndex = 0;
            this.label4.Text = "Website : ";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label5
            // 
            this.label5.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label5.Location = new System.Drawing.Point(42, 237);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(246, 28);
            this.label5.TabIndex = 0;
            this.label5.Text = "Ordering and Pricing : ";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label6
            // 
            this.label6.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.label6.Location = new System.Drawing.Point(269, 237);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(246, 28);
            this.label6.TabIndex = 0;
            this.label6.Text = "Feedback : ";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label7
            // 
            this.label7.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.label7.Location = new System.Drawing.Point(269, 162);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(246, 28);
            this.label7.TabIndex = 0;
            this.label7.Text = "Product Support : ";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lnkWebSite
            // 
            this.lnkWebSite.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lnkWebSite.Location = new System.Drawing.Point(42, 190);
            this.lnkWebSite.Name = "lnkWebSite";
            this.lnkWebSite.Size = new System.Drawing.Size(246, 26);
            this.lnkWebSite.TabIndex = 2;
            this.lnkWebSite.TabStop = true;
            this.lnkWebSite.Text = "http://www.vendor.example";
            this.lnkWebSite.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lnkWebSite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkWebSite_LinkClicked);
            // 
            // lnkSupport
            // 
            this.lnkSupport.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.lnkSupport.Location = new System.Drawing.Point(269, 190);
            this.lnkSupport.Name = "lnkSupport";
            this.lnkSupport.Size = new System.Drawing.Size(246, 26);
            this.lnkSupport.TabIndex = 2;
            this.lnkSupport.TabStop = true;
            this.lnkSupport.Text = "http://www.vendor.example/support.htm";
            this.lnkSupport.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lnkSupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkSupport_LinkClicked);
            // 
            // lnkFeedback
            // 
            this.lnkFeedback.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.lnkFeedback.Location = new System.Drawing.Point(269, 265);
            this.lnkFeedback.Name = "lnkFeedback";
            this.lnkFeedback.Size = new System.Drawing.Size(246, 26);
            this.lnkFeedback.TabIndex = 2;
            this.lnkFeedback.TabStop = true;
            this.lnkFeedback.Text = "http://www.vendor.example/feedback.htm";
            this.lnkFeedback.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lnkFeedback.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkFeedback_LinkClicked);
            // 
            // lnkOrdering
            // 
            this.lnkOrdering.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lnkOrdering.Location = new System.Drawing.Point(42, 265);
            this.lnkOrdering.Name = "lnkOrdering";
            this.lnkOrdering.Size = new System.Drawing.Size(246, 25);
            this.lnkOrdering.TabIndex = 2;
            this.lnkOrdering.TabStop = true;
            this.lnkOrdering.Text = "http://www.vendor.example/order.htm";
            this.lnkOrdering.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lnkOrdering.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkOrdering_LinkClicked);
            // 
            // AboutDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.ClientSize = new System.Drawing.Size(570, 304);
            this.Controls.Add(this.lnkOrdering);
            this.Controls.Add(this.lnkFeedback);
            this.Controls.Add(this.lnkSupport);
            this.Controls.Add(this.lnkWebSite);
            this.Controls.Add(this.txtMessage);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtBuildNum);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "AboutDlg";
            this.Text = "About FolderView Control";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.AboutDlg_Load);
            this.ResumeLayout(false);
        }
		#endregion


		/// <summary>
		/// Load fires after the constructor has run InitializeComponent, so each time the dialog is
		/// shown these texts replace the heading and window title set there.
		/// </summary>
		private void AboutDlg_Load(object sender, System.EventArgs e)
		{
			label1.Text = "LogicNP Software FolderView.WPF 2012";
			Text = "About FolderView.WPF";
		}

		private void lnkWebSite_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Each link handler passes a fixed address to Helper.OpenURL; the LinkLabel text is
			// only what the user sees.
			Helper.OpenURL("http://www.vendor.example");
		}

		private void lnkSupport_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Helper.OpenURL("http://www.vendor.example/support.htm");
		}

		private void lnkOrdering_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Helper.OpenURL("http://www.vendor.example/megapack/order_wpf.htm");
		}

		private void lnkFeedback_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Helper.OpenURL("http://www.vendor.example/feedback.htm");
		}
	}

	/// <summary>
	/// Holds a pidl, a tree item handle and a level; nothing here reads or frees the pointers.
	/// </summary>
	internal class NodeInfo
	{
		internal IntPtr pidl;
		internal int level;
		internal IntPtr item;

		internal NodeInfo(IntPtr pidl1, int l, IntPtr it)
		{
			pidl = pidl1;
			level = l;
			item = it;
		}
	}

	internal struct TVITEMDATA
	{
		internal IntPtr lpi;
		internal IntPtr lpifq;
		internal IntPtr hItem;

		/// <summary>
		/// The static constructor sets this once from the marshaled layout of all three pointer
		/// fields, so Create always allocates room for all three.
		/// </summary>
		internal static int Size;

		static TVITEMDATA()
		{
			Size = Marshal.SizeOf(typeof(TVITEMDATA));
		}

		internal static IntPtr Create(IntPtr lpi, IntPtr lpifq)
		{
			// The block comes from the COM task allocator and belongs to the caller, who must
			// release it with Marshal.FreeCoTaskMem; only lpi and lpifq are written here.
			IntPtr ptr = Marshal.AllocCoTaskMem(Size);
			// Writing through a raw pointer requires the assembly to be compiled with unsafe code
			// allowed.
			unsafe
			{
				TVITEMDATA* pStruct = (TVITEMDATA*)ptr;

				pStruct->lpi = lpi;
				pStruct->lpifq = lpifq;
			}
			return ptr;
		}

	}

	/// <summary>
	/// This enumerator keeps no position of its own, because FindNextCheckedNode takes no argument;
	/// the FolderView decides where the walk resumes.
	/// </summary>
	internal class CheckedNodesEnumerator : System.Collections.IEnumerable, System.Collections.IEnumerator
	{
		FolderView folderView;
		FOVTreeNode current;
		bool isReset;

		internal CheckedNodesEnumerator(FolderView folderView)
		{
			this.folderView = folderView;
			isReset = true;
		}

		object System.Collections.IEnumerator.Current
		{
			get
			{
				// current is null before the first MoveNext and after the walk ends, so reading
				// Current at either point throws.
				if (current == null)
				{
					throw new InvalidOperationException();
				}
				return current;
			}
		}

		bool System.Collections.IEnumerator.MoveNext()
		{
			// The first call after construction or Reset restarts at the first checked node; later
			// calls advance.
			if (isReset)
			{
				current = folderView.FindFirstCheckedNode();
				isReset = false;
			}
			else
			{
				current = folderView.FindNextCheckedNode();
			}
			return current != null;
		}

		void System.Collections.IEnumerator.Reset()
		{
			// Clearing current makes Current throw until MoveNext runs again.
			isReset = true;
			current = null;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this;
		}
	}

	/// <summary>
	/// Walks the handles returned by GetFirstVisibleItem and GetNextVisibleItem, wrapping each in a
	/// new FOVTreeNode; unlike the other walkers, it keeps its position here as current.item.
	/// </summary>
	internal class VisibleNodesEnumerator : System.Collections.IEnumerable, System.Collections.IEnumerator
	{
		FolderView folderView;
		FOVTreeNode current;
		bool isReset;

		internal VisibleNodesEnumerator(FolderView folderView)
		{
			this.folderView = folderView;
			isReset = true;
		}

		object System.Collections.IEnumerator.Current
		{
			get
			{
				if (current == null)
				{
					throw new InvalidOperationException();
				}
				return current;
			}
		}

		bool System.Collections.IEnumerator.MoveNext()
		{
			if (isReset)
			{
				isReset = false;
				IntPtr hItem = folderView.GetFirstVisibleItem();
				if (hItem != IntPtr.Zero)
				{
					current = new FOVTreeNode(folderView, hItem);
					// If the returned handle's node reports not visible, the walk ends instead of
					// skipping that node.
					if (!current.IsVisible)
					{
						current = null;
					}
				}
				else
				{
					current = null;
				}
			}
			else if (current != null)
			{
				// This branch runs only while a node is current, so once the walk has ended,
				// further MoveNext calls return false without querying the view again.
				IntPtr hItem = folderView.GetNextVisibleItem(current.NodeHandle);
				if (hItem != IntPtr.Zero)
				{
					current = new FOVTreeNode(folderView, hItem);
					if (!current.IsVisible)
					{
						current = null;
					}
				}
				else
				{
					current = null;
				}
			}
			return current != null;
		}

		void System.Collections.IEnumerator.Reset()
		{
			isReset = true;
			current = null;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this;
		}
	}

	/// <summary>
	/// Visits every node, starting from GetFirstNode and advancing with GetNextNode; as with
	/// checked nodes, the FolderView holds the position.
	/// </summary>
	internal class NodesEnumerator : System.Collections.IEnumerable, System.Collections.IEnumerator
	{
		FolderView folderView;
		FOVTreeNode current;
		bool isReset;

		internal NodesEnumerator(FolderView folderView)
		{
			this.folderView = folderView;
			isReset = true;
		}

		object System.Collections.IEnumerator.Current
		{
			get
			{
				if (current == null)
				{
					throw new InvalidOperationException();
				}
				return current;
			}
		}

		bool System.Collections.IEnumerator.MoveNext()
		{
			if (isReset)
			{
				current = folderView.GetFirstNode();
				isReset = false;
			}
			else
			{
				current = folderView.GetNextNode();
			}
			return current != null;
		}

		void System.Collections.IEnumerator.Reset()
		{
			isReset = true;
			current = null;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this;
		}
	}

	/// <summary>
	/// Works like NodesEnumerator, but starts at GetLastNode and steps backward with
	/// GetPreviousNode.
	/// </summary>
	internal class NodesEnumeratorReverse : System.Collections.IEnumerable, System.Collections.IEnumerator
	{
		FolderView folderView;
		FOVTreeNode current;
		bool isReset;

		internal NodesEnumeratorReverse(FolderView folderView)
		{
			this.folderView = folderView;
			isReset = true;
		}

		object System.Collections.IEnumerator.Current
		{
			get
			{
				if (current == null)
				{
					throw new InvalidOperationException();
				}
				return current;
			}
		}

		bool System.Collections.IEnumerator.MoveNext()
		{
			if (isReset)
			{
				current = folderView.GetLastNode();
				isReset = false;
			}
			else
			{
				current = folderView.GetPreviousNode();
			}
			return current != null;
		}

		void System.Collections.IEnumerator.Reset()
		{
			isReset = true;
			current = null;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this;
		}
	}

	/// <summary>
	/// Lists the direct children of one node: parentNode.GetChild(addChildren) gives the first
	/// child, and the rest follow through NextSibling.
	/// </summary>
	internal class ChildNodesEnumerator : System.Collections.IEnumerable, System.Collections.IEnumerator
	{
		FOVTreeNode parentNode;
		FOVTreeNode current;
		bool addChildren;
		bool isReset;

		internal ChildNodesEnumerator(FOVTreeNode parentNode, bool addChildren)
		{
			this.parentNode = parentNode;
			isReset = true;
			this.addChildren = addChildren;
		}

		object System.Collections.IEnumerator.Current
		{
			get
			{
				if (current == null)
				{
					throw new InvalidOperationException();
				}
				return current;
			}
		}

		bool System.Collections.IEnumerator.MoveNext()
		{
			if (isReset)
			{
				current = parentNode.GetChild(addChildren);
				isReset = false;
			}
			else
			{
				// Each step starts from the previous child, so children come out in the tree's
				// sibling order.
				current = current.NextSibling;
			}
			return current != null;
		}

		void System.Collections.IEnumerator.Reset()
		{
			isReset = true;
			current = null;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this;
		}
	}
}
