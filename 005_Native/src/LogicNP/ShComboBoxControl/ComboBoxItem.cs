/*
 * Exposes one entry of a ComboListWindow as a public item object. Each instance holds a
 * NativeShellItem built from the owning window and an index. Every property and method forwards to
 * that native item, so nothing is cached here and each read reflects the native state at that
 * moment. The previous and next properties build fresh wrappers for neighbouring indices on the
 * same owner. DescriptionAttribute supplies the property-grid text.
 */
namespace LogicNP.ShComboBoxControl
{
    using System.ComponentModel;
    using Native;

    /// <summary>
    /// This class represents an item in the ComboBox control
    /// </summary>
    public class ComboBoxItem
    {
        /// <summary>
        /// Only code inside the assembly can create items; the index goes straight to
        /// NativeShellItem and is not range-checked here.
        /// </summary>
        internal ComboBoxItem(ComboListWindow p_ShComboBox, int p_Index)
        {
            m_ComboBoxItem = new NativeShellItem(p_ShComboBox, p_Index);
        }


        [DescriptionAttribute("Returns the full path of a ComboBoxItem. (Read-only)")]
        public string Path
        {
            get
            {
                return m_ComboBoxItem.GetPath();
            }
        }
        

        [DescriptionAttribute("Returns the display name of a ComboBoxItem as it is in the ShComboBox. (Read only)")]
        public string DisplayName 
        { 
            get
            {
                return m_ComboBoxItem.GetDisplayName();
            }  
        }

        [DescriptionAttribute("Returns the index of an item in the ShComboBox. (Read-Only)")]
        public int ItemIndex
        {
            get
            {
                return m_ComboBoxItem.GetIndex();
            }
        }

        [DescriptionAttribute("Returns/Sets the indentation of a ComboBoxItem in the ShComboBox.")]
        public int ItemIndent
        {
            // Reads go through GetItemTop and writes through SetItemTop on the same native item.
            get
            {
                return m_ComboBoxItem.GetItemTop();
                
            }
            set
            {
                m_ComboBoxItem.SetItemTop(value);
            }
        }


        [DescriptionAttribute("Returns a boolean value that specifies whether the ComboBoxItem is selected. (Read-Only)")]
        public bool Selected
        {
            get
            {
                return m_ComboBoxItem.IsLastItem();
            }
        }

        [DescriptionAttribute("Returns a pointer to a fully qualified ItemIDList of a ComboBoxItem. (Read-Only)")]
        public PIDL Pidl
        {
            get
            {
                // Each read wraps the native pointer in a new PIDL object, so two reads return two
                // distinct instances.
                return new PIDL(m_ComboBoxItem.GetPidl());
            }
        }

        [DescriptionAttribute("Returns the previously listed ComboBoxItem of a ComboBoxItem. (Read-Only)")]
        public ComboBoxItem PreviousItem
        {
            get
            {
                int index = m_ComboBoxItem.GetPrevious();
                // A result of -1 means there is no earlier item, so null is returned instead of a
                // wrapper.
                if (index == -1) return null;
                // A new wrapper is built on every read, sharing the same owner window, so two
                // reads are not the same reference.
                return new ComboBoxItem(m_ComboBoxItem.Owner, index);
            }
        }

        [DescriptionAttribute("Returns the next listed ComboBoxItem of a ComboBoxItem. (Read-only)")]
        public ComboBoxItem NextItem
        {
            get
            {
                int index = m_ComboBoxItem.GetNext();
                // The end of the list is found by comparing the next index with the owner's
                // visible count. With 5 visible items, indices 0 to 4 are valid, and a next index
                // of 5 gives null.
                if (index == m_ComboBoxItem.Owner.GetVisibleCount()) return null;
                return new ComboBoxItem(m_ComboBoxItem.Owner, index);
            }
        }

        [DescriptionAttribute("Returns/Sets a user-defined data for the ComboBoxItem.")]

        public object UserData
        {
            get
            {
                return m_ComboBoxItem.GetTag();
            }
            set
            {

                // Any object can be stored; it is held on the native item as its tag.
                m_ComboBoxItem.SetTag(value);
                
            }
        }

        [DescriptionAttribute("Returns/Sets the text of the ComboBoxItem.")]

        public string Text
        {
            get
            {
                return m_ComboBoxItem.GetText();
            }
            set
            {
                m_ComboBoxItem.SetText(value);
            }
        }


        [DescriptionAttribute("Returns/Sets the icon index of the ComboBoxItem in the system image list.")]

        public int IconIndex
        {
            get
            {
                return m_ComboBoxItem.GetState();

            }
            set
            {
                m_ComboBoxItem.SetState(value);
            }
        }

        [DescriptionAttribute("Returns the number of children of an ComboBoxItem. (Read only)")]

        public int Children
        {
            get
            {
                return m_ComboBoxItem.CountSameRowAfter();
            }
        }

        [DescriptionAttribute("Returns/Sets the overlay icon index (for eg : shortcut) of the ComboBoxItem.")]

        public OverlayIcons OverlayIconIndex
        {
            get 
            {
                // The stored integer is cast to OverlayIcons with no range check, so numbers
                // without a named member pass through unchanged.
                return (OverlayIcons)m_ComboBoxItem.GetItemData();
            }
            set
            {
                m_ComboBoxItem.SetItemData((int)value);
            }
        }

        public bool IsFolder()
        {

            // Only the Folder bit is requested, and the result is masked again, so other bits
            // cannot make this true.
            return ((GetAttributes(ItemAttributes.Folder) & ItemAttributes.Folder) != 0);
            
        }

        [DescriptionAttribute("Returns the attributes of the ComboBoxItem.")]
        public ItemAttributes GetAttributes(ItemAttributes Attribs)
        {
            // The flags go through int to uint to fit the native mask parameter. The result comes
            // back through int, so callers pass the bits they want tested.
            return (ItemAttributes)(int)m_ComboBoxItem.GetAttributes((uint)(int)Attribs);
        }


        [DescriptionAttribute("Returns whether the ComboBoxItem is a custom item.")]
        public bool IsCustom
        {
            get
            {
                return m_ComboBoxItem.GetIsCustom();
            }
        }

        public object GetUnderlyingObject()
        {
            return m_ComboBoxItem.GetUnderlyingObject();
            
        }

        /// <summary>
        /// Assigned only in the constructor, and every member depends on it.
        /// </summary>
        private NativeShellItem m_ComboBoxItem = null;

    }
}
