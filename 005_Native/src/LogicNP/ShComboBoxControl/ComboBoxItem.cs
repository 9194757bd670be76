namespace LogicNP.ShComboBoxControl
{
    using System.ComponentModel;
    using Native;

    /// <summary>
    /// This class represents an item in the ComboBox control
    /// </summary>
    public class ComboBoxItem
    {
        internal ComboBoxItem(ComboListWindow p_ShComboBox, int p_Index)
        {
            m_ComboBoxItem = new NativeShellItem(p_ShComboBox, p_Index);
        }


        [DescriptionAttribute("Returns the full path of a ComboBoxItem. (Read-only)")]
        public string Path
        {
            get
            {
                return m_ComboBoxItem.cc45f766c7dd4245e28937ed7b8298d0e();
            }
        }
        

        [DescriptionAttribute("Returns the display name of a ComboBoxItem as it is in the ShComboBox. (Read only)")]
        public string DisplayName 
        { 
            get
            {
                return m_ComboBoxItem.c33333819781b1863bb77a53401ce8629();
            }  
        }

        [DescriptionAttribute("Returns the index of an item in the ShComboBox. (Read-Only)")]
        public int ItemIndex
        {
            get
            {
                return m_ComboBoxItem.c9548a9817b9597bcf9de57a7ad05d53b();
            }
        }

        [DescriptionAttribute("Returns/Sets the indentation of a ComboBoxItem in the ShComboBox.")]
        public int ItemIndent
        {
            get
            {
                return m_ComboBoxItem.cfcd63f8d3f6a9b94e9160a3b5b9d47f9();
                
            }
            set
            {
                m_ComboBoxItem.c5f22035f4e35042762cb4a07148191b7(value);
            }
        }


        [DescriptionAttribute("Returns a boolean value that specifies whether the ComboBoxItem is selected. (Read-Only)")]
        public bool Selected
        {
            get
            {
                return m_ComboBoxItem.c84eeed48476546e4c8939c38bc17b66c();
            }
        }

        [DescriptionAttribute("Returns a pointer to a fully qualified ItemIDList of a ComboBoxItem. (Read-Only)")]
        public PIDL Pidl
        {
            get
            {
                return new PIDL(m_ComboBoxItem.c4a67aefb2f219e1278e90a25021296a8());
            }
        }

        [DescriptionAttribute("Returns the previously listed ComboBoxItem of a ComboBoxItem. (Read-Only)")]
        public ComboBoxItem PreviousItem
        {
            get
            {
                int index = m_ComboBoxItem.c21f7bbbf9c14f456743b112372dceb9c();
                if (index == -1) return null;
                return new ComboBoxItem(m_ComboBoxItem.c64d4f31510d0b1a2b2461d9e4fa81d83, index);
            }
        }

        [DescriptionAttribute("Returns the next listed ComboBoxItem of a ComboBoxItem. (Read-only)")]
        public ComboBoxItem NextItem
        {
            get
            {
                int index = m_ComboBoxItem.c42262172f46f57a7d77aaf8c0b405ba3();
                if (index == m_ComboBoxItem.c64d4f31510d0b1a2b2461d9e4fa81d83.GetVisibleCount()) return null;
                return new ComboBoxItem(m_ComboBoxItem.c64d4f31510d0b1a2b2461d9e4fa81d83, index);
            }
        }

        [DescriptionAttribute("Returns/Sets a user-defined data for the ComboBoxItem.")]

        public object UserData
        {
            get
            {
                return m_ComboBoxItem.c6d36b358a3f3e55ed8e238770fc212be();
            }
            set
            {

                m_ComboBoxItem.cce1f0857eddcb004fb1ecc706d15fe95(value);
                
            }
        }

        [DescriptionAttribute("Returns/Sets the text of the ComboBoxItem.")]

        public string Text
        {
            get
            {
                return m_ComboBoxItem.c0ae403ecb9c2b5d6d235d284744f9178();
            }
            set
            {
                m_ComboBoxItem.c3fcb2cfc0c97437f6e2f00afe12a3a99(value);
            }
        }


        [DescriptionAttribute("Returns/Sets the icon index of the ComboBoxItem in the system image list.")]

        public int IconIndex
        {
            get
            {
                return m_ComboBoxItem.ccaa278d935573744aa7162d6b6ca5cd5();

            }
            set
            {
                m_ComboBoxItem.c5f79ba58be66114113aa964032e7cca2(value);
            }
        }

        [DescriptionAttribute("Returns the number of children of an ComboBoxItem. (Read only)")]

        public int Children
        {
            get
            {
                return m_ComboBoxItem.cab4353e9942b440587d2059e163eefac();
            }
        }

        [DescriptionAttribute("Returns/Sets the overlay icon index (for eg : shortcut) of the ComboBoxItem.")]

        public OverlayIcons OverlayIconIndex
        {
            get 
            {
                return (OverlayIcons)m_ComboBoxItem.c48d6bf81031dde068e108d4940a6f290();
            }
            set
            {
                m_ComboBoxItem.c01f1428caa40ab432e7b54ea97ebae89((int)value);
            }
        }

        public bool IsFolder()
        {

            return ((GetAttributes(ItemAttributes.Folder) & ItemAttributes.Folder) != 0);
            
        }

        [DescriptionAttribute("Returns the attributes of the ComboBoxItem.")]
        public ItemAttributes GetAttributes(ItemAttributes Attribs)
        {
            return (ItemAttributes)(int)m_ComboBoxItem.cec3e5c51fa310198b5a1f090f86f1d7f((uint)(int)Attribs);
        }


        [DescriptionAttribute("Returns whether the ComboBoxItem is a custom item.")]
        public bool IsCustom
        {
            get
            {
                return m_ComboBoxItem.c20d986851cd64631bff9d79270c6bc30();
            }
        }

        public object GetUnderlyingObject()
        {
            return m_ComboBoxItem.c177f3d9684aa90d4188ee573b00e0a2b();
            
        }

        private NativeShellItem m_ComboBoxItem = null;

    }
}
