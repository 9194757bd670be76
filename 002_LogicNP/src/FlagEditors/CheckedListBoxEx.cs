using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;


namespace FlagEditors {

	internal class FlagsCheckedListBox : System.Windows.Forms.CheckedListBox {

		private System.Type _enumType;
		private System.Enum _initialValue;


		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set while ApplyMask(int) checks items, so OnItemCheck does not react to those changes
		/// and recurse.
		/// </summary>
		private bool _ignore = false; // needed in setitemchecked event handling
		

		internal FlagsCheckedListBox() {
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if ( disposing )
				if ( components != null )
					components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			CheckOnClick = true;
		}
		#endregion

		internal FlagItem AddItem(int flagValue, string flagDescription) {
			FlagItem arg = new FlagItem(flagValue, flagDescription);
			int r = this.Items.Add(arg);
			return arg;
		}

		internal FlagItem AddItem(FlagItem arg) {
			this.Items.Add(arg);
			return arg;
		}


		protected override void OnItemCheck(ItemCheckEventArgs e) {
			base.OnItemCheck (e);
			// Changes made by ApplyMask itself pass through here and must not recompute the mask.
			if (_ignore)
				return;
			FlagItem item = this.Items[e.Index] as FlagItem;
			ApplyMask(item, e.NewValue);
		}


		/// <summary>
		/// A zero-valued item is checked only when the whole value is 0. Any other item is checked
		/// only when all of its bits are set, so a combined item such as 0x3 is checked for 0x7 but
		/// not for 0x1.
		/// </summary>
		internal void ApplyMask(int value) {
			_ignore = true;
			for(int i=0; i<this.Items.Count; i++) {
				FlagItem item = this.Items[i] as FlagItem;
				if (item.Value == 0)
					this.SetItemChecked(i, (value == 0));
				else if ( (item.Value & value) == item.Value && item.Value != 0)
					this.SetItemChecked(i, true);
				else
					this.SetItemChecked(i, false);
			}
			_ignore = false;
		}

		/// <summary>
		/// Rebuilds the mask from the items checked now, then adds or removes the toggled item's
		/// bits. OnItemCheck runs before the check state changes, so the toggled item's own state
		/// is applied from newState.
		/// </summary>
		internal void ApplyMask(FlagItem item, System.Windows.Forms.CheckState newState){
			// If item is 0, then reset everything
			if (item.Value == 0){
				// Every item goes back to the zero state; the loop below then ORs in only items
				// still checked, in practice just the zero item with value 0.
				ApplyMask(0);
			}

			int b=0;

			for(int i=0; i<this.Items.Count; i++) {
				FlagItem updItem = this.Items[i] as FlagItem;
				if (this.GetItemChecked(i)){
					b = b | updItem.Value;
				}
			}


			// Unchecking a combined item clears all its bits, which also unchecks every single
			// flag inside it; for example 0x7 with item 0x3 unchecked leaves 0x4.
			if (newState == CheckState.Unchecked)
				b = b & (~item.Value);
			else
				b = b | item.Value;

			ApplyMask(b);
		}

		/// <summary>
		/// Returns the combined value of all checked items
		/// </summary>
		internal int GetCheckedValue() {
			int b=0;

			for(int i=0; i<this.Items.Count; i++) {
				FlagItem updItem = this.Items[i] as FlagItem;
				if (this.GetItemChecked(i)){
					b = b | updItem.Value;
				}
			}

			return b;
		}


		#region enum access
		/// <summary>
		/// Fills the list with the values of the enum.  
		/// </summary>
		private void CreateChecklistFromEnum() {
			object rawFlagValue;
			int flagValue;
            
			// Names containts the names of the enumerators, as a string array
			string[] enumNames = System.Enum.GetNames(_enumType);

			foreach(string strEnumName in enumNames) {
				// Parse the string into the current enumerator object

				rawFlagValue = System.Enum.Parse(_enumType, strEnumName);

				// Get the flag value of the enumerator
				flagValue = (int) Convert.ChangeType(rawFlagValue, typeof(int));

				// Add a new item containing the
				// flag value and the flag description of the enumerator

				AddItem(flagValue, strEnumName);
			}
		}

		private void SetDefaultValueFromEnum() {
			// Convert.ChangeType to int throws for enums whose values do not fit in an int.
			int flagValue = (int)Convert.ChangeType(_initialValue, typeof(int));
			// Check the items that match the initial value
			ApplyMask(flagValue);
		}
        
		/// <summary>
		/// Gets and sets the enum value.
		/// In the Getter, the checked flags are converted back to the original enum
		/// with System.Enum.ToObject()
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal System.Enum SelectedEnum {
			get { 
                // Turns the OR of the checked items back into the enum type; bits with no matching
                // name stay in the result.
                object enumValue = System.Enum.ToObject(_enumType, this.GetCheckedValue());
				return (System.Enum)enumValue;
			}
			// Setting rebuilds the whole list from the enum type of the value; a null value throws
			// when GetType is called on it.
			set {
				this.Items.Clear();
				_initialValue = value;
				// Set the Enum type
				_enumType = value.GetType( );

				// Create the Control
				CreateChecklistFromEnum();
				SetDefaultValueFromEnum();
			}
		}
		#endregion enum access
	}


	internal class FlagItem {
		internal int Value;
		internal string Text;

		internal FlagItem( int flagValue, string flagDescription ) {
			this.Value = flagValue;
			this.Text=flagDescription;
		}

		public override string ToString() {
			return Text;
		}

		internal bool IsSingleFlag {
			get {
				// True for 0 and for powers of two; for example 4 & 3 = 0 is true, while 6 & 5 = 4
				// is false.
				return (Value == 0) || ((Value & (Value - 1)) == 0);
			}
		}


		/// <summary>
		/// Only a single-flag item can include another, and it does when all of its bits lie within
		/// the other item's value; a combined item always returns false.
		/// </summary>
		internal bool Includes(FlagItem item) {
			if  ( IsSingleFlag ) 
				return (Value & item.Value) == Value;
			return false;
		}
	}

	internal class FlagsTypeEditor : UITypeEditor {
		// create an instance of our custom control
		private FlagsCheckedListBox _checklist;

		public FlagsTypeEditor() {
			// Initialize the Control
			_checklist = new FlagsCheckedListBox();
			_checklist.BorderStyle = BorderStyle.None;
		}
		/// <summary>
		/// A single list box is reused for each edit; a missing context, instance, provider or
		/// editor service returns null.
		/// </summary>
		public override object EditValue ( ITypeDescriptorContext context, IServiceProvider provider, object value ) {
			// we should have a value...
			if ( context != null && context.Instance != null && provider != null ) {
				IWindowsFormsEditorService edSvc
					= ( IWindowsFormsEditorService )provider.GetService( typeof( IWindowsFormsEditorService ) );

				if ( edSvc != null ) {
					// set our control's value from the object
					System.Enum val = (System.Enum)Convert.ChangeType(value, context.PropertyDescriptor.PropertyType);
					_checklist.SelectedEnum = val;
                    
					// make it drop down
					edSvc.DropDownControl( _checklist );

					// return the value
					return _checklist.SelectedEnum;
				}
			}

			// fall back
			return null;
		}
		public override UITypeEditorEditStyle GetEditStyle ( ITypeDescriptorContext context ) {
			return UITypeEditorEditStyle.DropDown;
		}
	}
}
