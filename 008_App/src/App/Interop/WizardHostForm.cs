/*
 * Lets the user edit the page list of the wizard held in the wizard field. A list view shows one
 * row per page, and the selected row drives both wizard.SelectedPageIndex and the property
 * inspector on the right. Each edit changes wizard.PageItems first, then rebuilds the rows with
 * RefreshPageList, reselects a row and updates the buttons through OnEnableControls. The wizard
 * field must be set before the form loads, because OnLoadDialog reads it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LogicNP.ShellObjects;

namespace App.Interop
{
	internal partial class WizardHostForm : System.Windows.Forms.Form
	{
		#region Construction and Destruction

		internal WizardHostForm()
		{
			InitializeComponent();
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion
	
		#region Code Injection

		/// <summary>
		/// Row index of the selected item, or -1 when nothing is selected; MultiSelect is off, so
		/// at most one row counts.
		/// </summary>
		internal int SelectedItemIndex
		{
			get
			{
				if (m_List.SelectedIndices.Count == 0)
					return -1;

				return m_List.SelectedIndices[0];
			}
			set
			{
				// If to select a negative index leave the
				//  item as how it is.
				if (value < 0)
					return;

				m_List.Items[value].Selected = true;
			}
		}

		/// <summary>
		/// Rebuilds every row from wizard.PageItems with index, title and page type columns, so row
		/// indices match page indices.
		/// </summary>
		internal void RefreshPageList()
		{
			this.m_List.Items.Clear();

			foreach(WizardPage page in this.wizard.PageItems)
			{
				System.Windows.Forms.ListViewItem li =
					new System.Windows.Forms.ListViewItem(
					new string[] {
						this.wizard.PageItems.IndexOf(page).ToString(),
						page.Title,page.PageType.ToString()});
				this.m_List.Items.Add(li);
			}
		}
		#endregion
	
		#region Event Handlers

		/// <summary>
		/// The inspector is created before any row is selected because selecting a row raises
		/// SelectedIndexChanged, whose handler writes to the inspector; the explicit call then
		/// syncs the buttons and inspector even when no row was selected.
		/// </summary>
		private void OnLoadDialog(object sender, System.EventArgs e)
		{
			this.pagePropertyGrid = new PropertyInspector();
			this.pagePropertyGrid.PageSite = this.wizard;
			this.pagePropertyGrid.Dock = DockStyle.Fill;
			this.pagePropertyGrid.CommandsVisibleIfAvailable = false;
			this.m_Right.Controls.Add(this.pagePropertyGrid);

			this.RefreshPageList();
			this.SelectedItemIndex = this.wizard.SelectedPageIndex;
			OnSelectedIndexChanged(this, System.EventArgs.Empty);
			
			// Initialize sizes
			OnResizeDialog(this, null);
		}

		private void OnOk(object sender, System.EventArgs e)
		{
			Close();
		}

		private void OnCancel(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Moves the selected page one place toward the start by removing and reinserting it: with
		/// pages A,B,C and B selected, the result is B,A,C with index 0 selected in both the wizard
		/// and the list.
		/// </summary>
		private void OnMoveDown(object sender, System.EventArgs e)
		{
			int i = this.SelectedItemIndex;
			if (i == 0)
				return;
			WizardPage w = this.wizard.PageItems[i];
				
			this.wizard.PageItems.RemoveAt(i);
			i--;
			this.wizard.PageItems.Insert(i,w);

			RefreshPageList();
			this.wizard.SelectedPageIndex = i;
			this.SelectedItemIndex = i;
		}

		/// <summary>
		/// Same as OnMoveDown but toward the end; the last page stays where it is.
		/// </summary>
		private void OnMoveUp(object sender, System.EventArgs e)
		{
			int i = this.SelectedItemIndex;
			if (i < 0 || i == this.wizard.PageItems.Count - 1)
				return;
			WizardPage w = this.wizard.PageItems[i];
				
			this.wizard.PageItems.RemoveAt(i);
			i++;
			this.wizard.PageItems.Insert(i,w);

			RefreshPageList();
			this.wizard.SelectedPageIndex = i;
			this.SelectedItemIndex = i;
		}

		private void OnRemove(object sender, System.EventArgs e)
		{
			int i = this.SelectedItemIndex;
			if (i < 0)
				return;
			this.wizard.PageItems.Remove(this.wizard.PageItems[i]);
			RefreshPageList();
			this.SelectedItemIndex = this.wizard.SelectedPageIndex;
			OnEnableControls();
		}

		/// <summary>
		/// With three pages and row 0 selected, buttonMoveDown is off while buttonMoveUp and
		/// buttonRemove are on.
		/// </summary>
		private void OnEnableControls()
		{
			this.buttonMoveDown.Enabled = this.SelectedItemIndex > 0;
			this.buttonMoveUp.Enabled = this.SelectedItemIndex < this.wizard.PageItems.Count - 1;
			this.buttonRemove.Enabled = this.SelectedItemIndex >= 0;
		}

		private void OnSelectedIndexChanged(object sender, System.EventArgs e)
		{
			OnEnableControls();

			// Send selection notice to wizard control
			int i = this.SelectedItemIndex;
			if (i >= 0)
			{
				this.wizard.SelectedPageIndex = this.SelectedItemIndex;
				this.pagePropertyGrid.SelectedObject = this.wizard.PageItems[i];
			}
			else
			{
				this.pagePropertyGrid.SelectedObject = null;
			}
		}

		private void OnItemActivate(object sender, System.EventArgs e)
		{
		}

		private void OnAdd(object sender, System.EventArgs e)
		{
			this.wizard.AddWelcomePageDesignTime();
			this.RefreshPageList();
			this.SelectedItemIndex = this.wizard.SelectedPageIndex;
			this.OnEnableControls();
		}

		/// <summary>
		/// Pops the page-type menu at the cursor, converted into AddButton coordinates.
		/// </summary>
		private void OnButton2(object sender, System.EventArgs e)
		{
			this.contextMenuPageBehavior.Show(this.AddButton, 
				this.AddButton.PointToClient(MousePosition));
		}

		private void OnAddInnerPage(object sender, System.EventArgs e)
		{
			this.wizard.AddInnerPageDesignTime();
			this.RefreshPageList();
			this.SelectedItemIndex = this.wizard.SelectedPageIndex;
			this.OnEnableControls();
		}

		private void OnAddFinishPage(object sender, System.EventArgs e)
		{
			this.wizard.AddFinishPageDesignTime();
			this.RefreshPageList();
			this.SelectedItemIndex = this.wizard.SelectedPageIndex;
			this.OnEnableControls();
		}

		/// <summary>
		/// Fits the list between the docked panels with a 1-pixel gap on each side; at 856x314 with
		/// panels 120 and 400 wide it gets x 121, width 334 and height 314.
		/// </summary>
		private void OnResizeDialog(object sender, System.EventArgs e)
		{
			m_List.Bounds = new System.Drawing.Rectangle(
				this.m_Left.Right + 1,
				0,
				this.ClientSize.Width - this.m_Left.Width - this.m_Right.Width - 2,
				this.ClientSize.Height);
		}
		#endregion
	}
}
