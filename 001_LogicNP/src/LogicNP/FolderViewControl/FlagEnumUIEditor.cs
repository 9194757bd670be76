/*
 * Property-grid drop-down editor for flag enums. One FlagCheckedListBox is built in the
 * constructor and reused for every edit. EditValue converts the current value to the property's
 * enum type, shows the list as a drop-down, and returns the edited value once the drop-down
 * closes.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using App;

namespace LogicNP.FolderViewControl {
	internal class FlagEnumUIEditor : UITypeEditor {
		FlagCheckedListBox flagEnumCB;

		public FlagEnumUIEditor()
			: base() {
			this.flagEnumCB = new FlagCheckedListBox();
			this.flagEnumCB.BorderStyle = BorderStyle.None;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			if (context != null && context.Instance != null && provider != null) {
				IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)
					provider.GetService(typeof(IWindowsFormsEditorService));

				if (edSvc != null) {
					// Conversion to the property's own enum type lets the list show that enum's
					// members.
					Enum tempValue = (Enum)Convert.ChangeType(value, context.PropertyDescriptor.PropertyType);
					this.flagEnumCB.EnumValue = tempValue;
					edSvc.DropDownControl(this.flagEnumCB);
					return this.flagEnumCB.EnumValue;
				}
			}
			// Returns null when there is no context, instance, provider or editor service.
			return null;
		}

		public override UITypeEditorEditStyle
			GetEditStyle(ITypeDescriptorContext context) {
			return UITypeEditorEditStyle.DropDown;
		}
	}
}
