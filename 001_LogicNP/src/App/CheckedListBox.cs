/*
 * Edits flag enum values with a checklist shown as a designer drop-down. Setting EnumValue
 * rebuilds one item per enum name and checks every item whose bits are all present in the value.
 * Each click recomputes the combined value from the checked items and reapplies it, so that
 * composite and zero-valued items stay consistent. Reading EnumValue ORs the checked items back
 * into the enum type. The editor loads the property's value into one reused list, shows it through
 * the designer's editor service and returns the edited value once the drop-down closes.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;


namespace App
{
	/// <summary>
	/// Checked list box that edits the flags of an enum value.
	/// </summary>
	internal class FlagCheckedListBox : CheckedListBox
	{
    // Required designer variable.
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Set while EnableOption(int) changes checks, so that OnItemCheck ignores those changes
    /// instead of recursing into them.
    /// </summary>
    private bool changing = false;
    private Type enumType = null;
    /// <summary>
    /// Used only to set the initial checks; later edits live in the item checks.
    /// </summary>
    private System.Enum enumValue = null;

    internal FlagCheckedListBox()
		{
      InitializeComponent();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.CheckOnClick = true;
    }
    #endregion
    internal FlagItem AddItem(int value, string text)
    {
      FlagItem item = new FlagItem(value, text);
      this.Items.Add(item);
      return item;
    }
    internal FlagItem AddItem(FlagItem item)
    {
      int index = this.Items.Add(item);
      return item;
    }
    protected override void OnItemCheck(ItemCheckEventArgs ice)
    {
      base.OnItemCheck (ice);
      if (changing)
        return;
      FlagItem item = this.Items[ice.Index] as FlagItem;
      // ItemCheck is raised before the new state takes effect, so the clicked item's new state is
      // passed along separately.
      EnableOption(item, ice.NewValue);
    }
    /// <summary>
    /// Example with items A=1, B=2, AB=3 and None=0: value 3 checks A, B and AB; value 1 checks
    /// only A; value 0 checks only None.
    /// </summary>
    internal void EnableOption(int value) 
    {
      changing = true;
      for (int i = 0; i < this.Items.Count; i++)
      {
        FlagItem item = this.Items[i] as FlagItem;
        if (item.Value == 0)
          SetItemChecked(i, value == 0);
        else if ((item.Value & value) == item.Value && item.Value != 0)
          SetItemChecked(i, true);
        else
          SetItemChecked(i, false);
      }
      changing = false;
    }
    /// <summary>
    /// The value is rebuilt from the current checks plus the new state; for example, with A and AB
    /// checked, unchecking A gives (1|2|3) &amp; ~1 = 2, leaving only B checked.
    /// </summary>
    internal void EnableOption(FlagItem item, CheckState state) 
    {
      if (item.Value == 0)
        EnableOption(0);
      int value = 0;
      for (int i = 0; i < this.Items.Count; i++)
      {
        FlagItem lsie = this.Items[i] as FlagItem;
        if (GetItemChecked(i))
          value |= lsie.Value;
      }
      if (state == CheckState.Unchecked)
        value &= ~item.Value;
      else
        value |= item.Value;
      EnableOption(value);
    }
    /// <summary>
    /// ORs the values of all checked items; returns 0 when nothing is checked.
    /// </summary>
    internal int GetCheckedValue() 
    {
      int value = 0;
      for (int i = 0; i < this.Items.Count; i++)
      {
        FlagItem lsie = this.Items[i] as FlagItem;
        if (GetItemChecked(i))
          value |= lsie.Value;
      }
      return value;
    }
    /// <summary>
    /// Adds one item per enum name, so names that share a value each get their own item.
    /// </summary>
    private void SetupEnum()
    {
      foreach (string str in Enum.GetNames(enumType))
      {
        object o = Enum.Parse(enumType, str);
        int v = (int)Convert.ChangeType(o, typeof(int));
        FlagItem lsie = AddItem(v, str);
      }
    }
    private void SetupEnable()
    {
      int value = (int)Convert.ChangeType(enumValue, typeof(int));
      EnableOption(value);
    }
    /// <summary>
    /// Hidden from designer serialization; the getter builds the value from the checks, so it
    /// reflects the user's edits and not the value originally set.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    internal Enum EnumValue
    {
      get
      {
        int value = GetCheckedValue();
        object c = System.Enum.ToObject(enumType, value);
        return (Enum)c;
      }
      // The value must not be null, because its type drives the rebuild; setting it clears and
      // refills the items.
      set
      {
        this.Items.Clear();
        enumValue = value;
        enumType = value.GetType();
        this.SetupEnum();
        this.SetupEnable();
      }
    }
  }
	
  internal class FlagItem
	{
    internal int Value;
    internal string Text;
    internal FlagItem(int value, string text)
    {
      Value = value;
      Text = text; 
    }
    public override string ToString()
    {
      return Text;
    }
    internal bool IsSingleFlag 
    {
      // True when at most one bit is set: 4 gives 4 & 3 = 0 (true), 6 gives 6 & 5 = 4 (false), and
      // 0 counts as a single flag.
      get { return (Value & (Value - 1)) == 0; }
    }
    internal bool ContainsFlag(FlagItem item) 
    {
      // For a single-flag item, true when its bit is present in item.Value; for example, 2 is
      // contained in 3.
      if (IsSingleFlag)
        return (Value & item.Value) == Value;
      return false;
    }
  }
	internal class DragOverEffectsEditor : UITypeEditor 
	{
		/// <summary>
		/// One list instance is reused for every edit; setting EnumValue rebuilds its items each
		/// time.
		/// </summary>
		private FlagCheckedListBox treeView;

    public DragOverEffectsEditor() 
		{
      treeView = new FlagCheckedListBox();
      treeView.BorderStyle = BorderStyle.None;
    }
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) 
    {
      if (context != null)
        if (context.Instance != null && provider != null) 
        {
          IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
          if (edSvc != null) {
            Enum e = (Enum)Convert.ChangeType(value, context.PropertyDescriptor.PropertyType);
            treeView.EnumValue = e;
            // DropDownControl blocks until the drop-down closes, so the value read on the next
            // line includes the user's changes.
            edSvc.DropDownControl(treeView);
            return treeView.EnumValue;
          }
        }
      // Returns null when the context, instance, provider or editor service is missing.
      return null;
    }

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) 
    {
      // Drop-down style makes the property grid show an arrow button that opens the checklist.
      return UITypeEditorEditStyle.DropDown;
    }
	}	
}
