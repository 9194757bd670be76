/*
 * Shell-folder tree control whose public properties store settings in fields and, once the native
 * window exists, push each change to that window in one of three ways: rebuilding the tree under
 * the current root through ClearRootPidl, flipping a style bit through UpdateWindowStyle, or
 * sending a value through a message helper. The root item ID list in rootPidl is owned by the
 * control, so InsertRoot and RootPidl2 free the old list before storing the new one. Node lookups
 * go through FindNodeHandle or FindChildNode and wrap any non-zero item handle in a new
 * FOVTreeNode. Shell change notifications are turned on and off with RegisterShellNotify, and an
 * associated FileView is linked through reflection.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using LogicNP.FolderViewControl;

namespace App
{
    /// <summary>
    /// FolderView control
    /// </summary>
    internal partial class FolderBrowserControl : Control
    {
        #region Properties

        #region Overridden

        /// <summary>
        /// While disabled, the tree and the image list behind MenuHandle are painted with the
        /// system Control color, and the stored backColor is left untouched so it comes back on
        /// re-enable. Before the handle exists nothing is sent, because there is no native window
        /// to receive it.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            // The base call comes first so EnabledChanged subscribers are raised even when the
            // early return below skips the color update.
            base.OnEnabledChanged(e);
            if (!this.IsHandleCreated) return;

            // Colors are kept as Win32 integers, so both branches yield the same format the native
            // calls expect.
            int foBackColor = (this.Enabled) ? backColor : ColorTranslator.ToWin32(SystemColors.Control);
            SetTreeBackColor(foBackColor);
            NativeMethods.ImageListSetBkColor(MenuHandle, foBackColor);
        }

        #endregion

        #region Public properties

        #region ContextMenu Properties
        
        /// <summary>
        /// Gets/Sets whether contextmenus are shown when the user right clicks on a node
        /// </summary>
        [DescriptionAttribute("Gets/Sets whether contextmenus are shown when the user right clicks on a node")]
        [DefaultValueAttribute(true)]
        [CategoryAttribute("FolderView Properties")]
        public bool ShowContextMenus
        {
            // The value lives only in hoverEnabled; nothing is sent to the native window here, so
            // it takes effect wherever that field is read.
            get { return hoverEnabled; }
            set { hoverEnabled = value; }
        } // ShowContextMenus

        #endregion

        #region Behavior Properties
        
        /// <summary>
        /// Gets/Sets whether files or non-folder objects are shown
        /// </summary>
        [DescriptionAttribute("Gets/Sets whether files or non-folder objects are shown")]
        [CategoryAttribute("FolderView Properties")]
        [DefaultValueAttribute(false)]
        public bool ShowFiles
        {
            get
            {
                return m_bShowNonFolders;
            }
            set
            {
                // Only a real change does anything, so assigning the current value never triggers
                // a rebuild.
                if (m_bShowNonFolders != value)
                {
                    m_bShowNonFolders = value;
                    if (IsHandleCreated)
                    {
                        // Rebuilding from the current root refills every level under the new
                        // filter; before the handle exists only the field changes.
                        ClearRootPidl(rootPidl, false);
                    }
                }
            }
        } // ShowFiles

        /// <summary>
        /// Gets/Sets whether special folders like Control Panel, Printers, etc. are shown
        /// </summary>
        [CategoryAttribute("FolderView Properties")]
        [DefaultValueAttribute(true)]
        [DescriptionAttribute("Gets/Sets whether special folders like Control Panel, Printers, etc. are shown")]
        public bool ShowSpecialFolders
        {
            get
            {
                return m_bShowSpecialFolders;
            }
            set
            {
                if (m_bShowSpecialFolders != value)
                {
                    m_bShowSpecialFolders = value;
                    if (IsHandleCreated)
                    {
                        // Same pattern as ShowFiles: the whole tree is rebuilt under rootPidl, so
                        // expanded nodes are repopulated with the new filter applied.
                        ClearRootPidl(rootPidl, false);
                    }
                }
            }
        } // ShowSpecialFolders

        /// <summary>
        /// Gets/Sets whether hidden objects are shown
        /// </summary>
        [CategoryAttribute("FolderView Properties")]
        [DefaultValueAttribute(true)]
        [DescriptionAttribute("Gets/Sets whether hidden objects are shown")]
        public bool ShowHiddenObjects
        {
            get
            {
                return m_bShowHiddenObjects;
            }
            set
            {
                if (m_bShowHiddenObjects != value)
                {
                    m_bShowHiddenObjects = value;
                    if (IsHandleCreated)
                    {
                        // A rebuild is needed because already-loaded child nodes were filtered
                        // with the old setting.
                        ClearRootPidl(rootPidl, false);
                    }
                }
            }
        } // ShowHiddenObjects

        /// <summary>
        /// Gets/Sets whether lines are drawn to show the hierarchy of nodes
        /// </summary>
        [DefaultValueAttribute(true)]
        [DescriptionAttribute("Gets/Sets whether lines are drawn to show the hierarchy of nodes")]
        [CategoryAttribute("FolderView Properties")]
        public bool ShowTreeLines
        {
            get
            {
                return m_bShowLines;
            }
            set
            {
                if (m_bShowLines != value)
                {
                    m_bShowLines = value;
                    if (IsHandleCreated)
                    {
                        // Style bit 2 is passed in the second argument when turning on and in the
                        // first when turning off; e.g. true gives (0, 2, 0), false gives (2, 0,
                        // 0).
                        UpdateWindowStyle((value)? (int) 0 : (int) 2, (value)? (int) 2 : (int) 0, 0);
                    }
                }
            }
        } // ShowTreeLines

        /// <summary>
        /// Gets/Sets whether lines are drawn to link nodes at the root
        /// </summary>
        [DefaultValueAttribute(false)]
        [DescriptionAttribute("Gets/Sets whether lines are drawn to link nodes at the root")]
        [CategoryAttribute("FolderView Properties")]
        public bool ShowRootLines
        {
            get
            {
                return m_bLinesAtRoot;
            }
            set
            {
                if (m_bLinesAtRoot != value)
                {
                    m_bLinesAtRoot = value;
                    if (IsHandleCreated)
                    {
                        // Same on/off pattern with style bit 4: true sends (0, 4, 0), false sends
                        // (4, 0, 0).
                        UpdateWindowStyle((value)? (int) 0 : (int) 4, (value)? (int) 4 : (int) 0, 0);
                    }
                }
            }
        } // ShowRootLines

        /// <summary>
        /// Gets/Sets whether plus (+) and minus (-) buttons are drawn next to parent node
        /// </summary>
        [CategoryAttribute("FolderView Properties")]
        [DefaultValueAttribute(true)]
        [DescriptionAttribute("Gets/Sets whether plus (+) and minus (-) buttons are drawn next to parent node")]
        public bool ShowExpandButtons
        {
            get
            {
                return m_bShowButtons;
            }
            set
            {
                if (m_bShowButtons != value)
                {
                    m_bShowButtons = value;
                    if (IsHandleCreated)
                    {
                        // Style bit 1 follows the same pattern; the change goes to the live
                        // window, with no tree rebuild.
                        UpdateWindowStyle((value)?  (int) 0 : (int) 1, (value)?  (int) 1 : (int) 0, 0);
                    }
                }
            }
        } // ShowExpandButtons

        /// <summary>
        /// Gets/Sets whether selecting a node expands it.
        /// </summary>
        [DescriptionAttribute("Gets/Sets whether selecting a node expands it.")]
        [DefaultValueAttribute(false)]
        [CategoryAttribute("FolderView Properties")]
        public bool ExpandOnSelect
        {
            get
            {
                return m_bFullRowSelect;
            }
            set
            {
                if (m_bFullRowSelect != value)
                {
                    m_bFullRowSelect = value;
                    // Style bit 1024 is toggled the same way as the other style properties, and
                    // only when the handle exists.
                    if (IsHandleCreated) UpdateWindowStyle((value)?  (int) 0 : (int) 1024, (value)?  (int) 1024 : (int) 0, 0);
                }
            }
        } // ExpandOnSelect

        /// <summary>
        /// Gets/Sets whether check boxes are drawn next to each node
        /// </summary>
        [DescriptionAttribute("Gets/Sets whether check boxes are drawn next to each node")]
        [DefaultValueAttribute(false)]
        [CategoryAttribute("FolderView Properties")]
        public bool ShowCheckBoxes
        {
            get
            {
                return m_bCheckBoxes;
            }
            set
            {
                if (m_bCheckBoxes != value)
                {
                    m_bCheckBoxes = value;
                    if (IsHandleCreated)
                    {
                        // Check boxes are handled by a full rebuild from the root rather than by a
                        // style bit.
                        ClearRootPidl(rootPidl, false);
                    }
                }
            }
        } // ShowCheckBoxes

        /// <summary>
        /// Gets/Sets the indentation of a child node from the parent node
        /// </summary>
        [DefaultValueAttribute(19)]
        [CategoryAttribute("FolderView Properties")]
        [DescriptionAttribute("Gets/Sets the indentation of a child node from the parent node")]
        public int Indent
        {
            get
            {
                return m_iIndent;
            }
            set
            {
                // Any value below 19 throws; e.g. 18 is rejected and 19 is accepted, matching the
                // default.
                if (value < 19)
                {
                    throw new ArgumentOutOfRangeException("Indent", "Indent must be greater than 18");
                }
                if (m_iIndent != value)
                {
                    m_iIndent = value;
                    // The new indent is handed to SetTreeMessage right after it is stored; an
                    // unchanged value sends nothing.
                    SetTreeMessage(value);
                }
            }
        } // Indent

        /// <summary>
        /// Gets/Sets whether hot tracking is enabled
        /// </summary>
        [CategoryAttribute("FolderView Properties")]
        [DefaultValueAttribute(false)]
        [DescriptionAttribute("Gets/Sets whether hot tracking is enabled")]
        public bool HotTracking
        {
            get
            {
                return m_bHotTracking;
            }
            set
            {
                if (m_bHotTracking != value)
                {
                    m_bHotTracking = value;
                    if (IsHandleCreated)
                    {
                        // Style bit 512 is toggled with the same clear/set argument pattern as
                        // ShowTreeLines.
                        UpdateWindowStyle((value)? (int) 0 : (int) 512, (value)?  (int) 512 : (int) 0, 0);
                    }
                }
            }
        } // HotTracking

        /// <summary>
        /// Determines if changes in the shell causes the control to update itself
        /// </summary>
        [CategoryAttribute("FolderView Properties")]
        [DescriptionAttribute("Determines if changes in the shell causes the control to update itself")]
        [DefaultValueAttribute(true)]
        public bool WatchShellChanges
        {
            get
            {
                return m_bAutoRefresh;
            }
            set
            {
                if (m_bAutoRefresh != value)
                {
                    m_bAutoRefresh = value;
                    // In the designer only the field changes, so no notification registration
                    // happens at design time.
                    if ( !DesignMode )
                    {
                        RegisterShellNotify(value);
                    }
                }
            }
        } // WatchShellChanges

        /// <summary>
        /// Passing true registers for shell notifications and false releases them; m_NotifyObject
        /// holds the registration, with 0 meaning none.
        /// </summary>
        private void RegisterShellNotify(bool umRegister)
        {
            if ( umRegister )
            {
                // A single HandleInfo entry is built and passed by reference to the registration
                // call.
                HandleInfo pshcne;
                pshcne = new HandleInfo();

                // Register to receive notifications for events that 
                // affect the shell's namespace.

                pshcne.Address = NativeMethods.ZeroPointer;
                // Address is the zero pointer and Length is 1 for the one entry passed.
                pshcne.Length = 1;
                m_NotifyObject = NativeMethods.ShellAboutOrdinal2(
                     Handle,
                     255 | NativeMethods.CharSizeFive,
                     int.MaxValue | NativeMethods.HResultNegB,
                     NodeStyleFlag,
                     1, ref pshcne);
                // A zero result means registration failed, so m_bAutoRefresh is reset and
                // WatchShellChanges then reads false instead of claiming it is watching.
                if ( m_NotifyObject == 0 ) m_bAutoRefresh = false;
            }
            else
            {
                // Only a non-zero registration is released, and the field is then cleared, so a
                // second unregister call does nothing.
                if ( m_NotifyObject != 0 ) NativeMethods.ShellOrdinal4(m_NotifyObject);
                m_NotifyObject = 0;
            }
        }

        /// <summary>
        /// Lets the user pick the root folder of the FolderView
        /// </summary>
        public void Initialize()
        {
            // All work is done in InsertRoot; the picked folder becomes the new root.
            InsertRoot();
        } // Initialize

        /// <summary>
        /// Shows the system folder picker owned by this control and makes the chosen folder the new
        /// root, taking ownership of the returned list.
        /// </summary>
        private void InsertRoot()
        {
            BrowseInfo browseInfo = new BrowseInfo();
            browseInfo.Owner = Handle;
            // The dialog title comes from the string table entry 6003.
            browseInfo.Title = StringTable.ReadPackedString(6003);
            browseInfo.Root = NativeMethods.ZeroPointer;
            browseInfo.Callback = NativeMethods.ZeroPointer;
            browseInfo.Param = NativeMethods.ZeroPointer;
            browseInfo.Flags = 0;
            IntPtr selectedPidl = NativeMethods.SHBrowseForFolder(ref browseInfo);
            // A zero result means the dialog was cancelled; the old root and tree are left as they
            // were.
            if (selectedPidl == IntPtr.Zero) return;

            IntPtr desktopPidl = IntPtr.Zero;
            // CSIDL 0 yields the desktop's ID list, which the selection is compared against next.
            NativeMethods.SHGetSpecialFolderLocation(Handle, 0, ref desktopPidl);
            // Lengths are compared first, so BytesEqual is only asked to compare a span both lists
            // have; equal length and equal bytes mean the desktop itself was picked.
            if (PidlHelper.GetItemIdListLength(selectedPidl) == PidlHelper.GetItemIdListLength(desktopPidl)
                && PidlHelper.BytesEqual(selectedPidl, desktopPidl, PidlHelper.GetItemIdListLength(desktopPidl)))
            {
                // Picking the desktop frees the returned list and stores the zero pointer as root,
                // so HasRoot then returns false.
                HandleHelper.Free(selectedPidl);
                selectedPidl = NativeMethods.ZeroPointer;
            }
            // The temporary desktop list and the previous root are both freed before the new one
            // is stored, so the control never holds two roots.
            HandleHelper.Free(desktopPidl);
            HandleHelper.Free(rootPidl);
            rootPidl = selectedPidl;
            if (IsHandleCreated)
            {
                // The tree is rebuilt from the newly chosen root only when the native window
                // exists; otherwise the stored root is used later.
                ClearRootPidl(selectedPidl, false);
            }
        } // InsertRoot

        /// <summary>
        /// Refreshes the FolderView contents
        /// </summary>
        public void RefreshTree()
        {
            // The parameterless ClearRootPidl overload does the refresh.
            ClearRootPidl();
        } // RefreshTree

        /// <summary>
        /// Gets/Sets whether renaming of folders and files is allowed
        /// </summary>
        [CategoryAttribute("FolderView Properties")]
        [DescriptionAttribute("Gets/Sets whether folders or files shown in the FolderView can be renamed")]
        [DefaultValueAttribute(true)]
        public bool AllowRename
        {
            get
            {
                // No field of its own: reads and writes go straight to ExtendedVerbs.
                return ExtendedVerbs;
            }
            set
            {
                ExtendedVerbs = value;
            }
        } // AllowRename

        /// <summary>
        /// Gets/Sets whether the CUT, COPY and PASTE keyboard commands are processed
        /// </summary>
        [CategoryAttribute("FolderView Properties")]
        [DescriptionAttribute("Gets/Sets whether standard keystrokes like Ctrl-C,Ctrl-V,etc are automatically handled like Windows Explorer")]
        [DefaultValueAttribute(true)]
        public bool HandleKeyboardShortcuts
        {
            get
            {
                return m_bAutoHandleKeyStrokes;
            }
            set
            {
                // The flag is only stored; it is read elsewhere when keystrokes arrive.
                m_bAutoHandleKeyStrokes = value;
            }
        } // HandleKeyboardShortcuts

        /// <summary>
        /// Gets/Sets the amount of delay in milliseconds between the firing of OnBeforeNodeSelect and OnAfterNodeSelect events
        /// </summary>
        [CategoryAttribute("FolderView Properties")]
        [DescriptionAttribute("Gets/Sets the amount of delay in milliseconds between the firing of OnBeforeNodeSelect and OnAfterNodeSelect events")]
        [DefaultValueAttribute(600)]
        public int NodeSelectDelay
        {
            get
            {
                return m_iSelectDelay;
            }
            set
            {
                // Values outside 0 to 10000 are silently ignored rather than thrown; e.g. -1 or
                // 20000 leave the previous delay in place.
                if (value >= 0 && value <= 10000)
                {
                    m_iSelectDelay = value;
                }
            }
        } // NodeSelectDelay

        #endregion

        #region Selection

        /// <summary>
        /// Selects the child node with the given path
        /// </summary>
        public bool SelectChild(string path)
        {
            // The zero pointer as PIDL makes the lookup go by path alone.
            return FindChildNode(path, NativeMethods.ZeroPointer);
        } // SelectChild

        /// <summary>
        /// Selects the child node with the given PIDL
        /// </summary>
        public bool SelectChild(PIDL pidl)
        {
            // The exception's parameter name comes from string table entry 48.
            if (pidl == null) throw new ArgumentNullException(StringTable.ReadPackedString(48));
            // An empty path makes the lookup go by the PIDL's native pointer alone.
            return FindChildNode(string.Empty, pidl.lpi);
        } // SelectChild

        /// <summary>
        /// Selects the child node with the given path or PIDL
        /// </summary>
        [Obsolete("Use one of the other 'SelectChild' overloads which takes either a path or a PIDL as the parameter. See the documentation for more information on each overload.", false)]
        public bool SelectChild(string path, PIDL pidl)
        {
            // A null PIDL throws here even when a usable path is given.
            if (pidl == null) throw new ArgumentNullException(StringTable.ReadPackedString(48));
            return FindChildNode(path, pidl.lpi);
        } // SelectChild

        #endregion

        #region D&D Properties

        /// <summary>
        /// Gets/Sets whether drag&amp;drop operations are allowed
        /// </summary>
        [CategoryAttribute("FolderView Properties")]
        [DefaultValueAttribute(true)]
        [DescriptionAttribute("Gets/Sets whether drag and drop operations are allowed")]
        public bool AllowDragDrop
        {
            get
            {
                // The flag is only stored; drag-and-drop handling reads it elsewhere.
                return m_bAllowDrops;
            }
            set
            {
                m_bAllowDrops = value;
            }
        } // AllowDragDrop
        #endregion

        #region Internal properties

        /// <summary>
        /// Gets the window handle of FolderView
        /// </summary>
        [Browsable(false)]
        [DefaultValueAttribute(false)]
        [Obsolete("Use the Handle property instead", true)]
        [DescriptionAttribute("Gets the window handle of FolderView")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public IntPtr WindowHandle
        {
            // The Obsolete attribute is marked as an error, so any code compiled against this
            // property fails to build; it only returns Handle.
            get
            {
                return Handle;
            }
        } // WindowHandle

        /// <summary>
        /// Gets the root node
        /// </summary>
        public FOVTreeNode GetRootNode(bool create)
        {
            // The create flag is passed straight to CreateNewFolderNode.
            return CreateNewFolderNode(create);
        } // GetRootNode

        /// <summary>
        /// Rebuilds the tree
        /// </summary>
        public void RebuildTree()
        {
            // All work is done in ReloadTree.
            ReloadTree();
        } // RebuildTree

        /// <summary>
        /// Gets/Sets whether checking parent nodes automatically checks/unchecks children
        /// </summary>
        [CategoryAttribute("FolderView Properties")]
        [DescriptionAttribute("Gets/Sets whether checking parent nodes automatically checks/unchecks children")]
        [DefaultValueAttribute(false)]
        public bool AutoCheckChildren
        {
            get
            {
                // The flag is only stored; it is read elsewhere when a node's check state changes.
                return checkChildren;
            }
            set
            {
                checkChildren = value;
            }
        } // AutoCheckChildren

        #endregion

        #region Nodes

        /// <summary>
        /// Gets the node with the given path
        /// </summary>
        public FOVTreeNode GetNode(string path, bool expand)
        {
            // The search starts from the pidlHandle field and does not scroll the node into view;
            // a zero handle means no match, so null is returned.
            IntPtr nodeHandle = FindNodeHandle(path, IntPtr.Zero, expand, pidlHandle, false);
            if (nodeHandle == IntPtr.Zero) return null;
            // Each call builds a new wrapper, so two lookups of the same item give distinct
            // FOVTreeNode objects around the same handle.
            return new FOVTreeNode(this, nodeHandle);
        } // GetNode

        /// <summary>
        /// Gets the node with the given PIDL
        /// </summary>
        public FOVTreeNode GetNode(PIDL pidl, bool expand)
        {
            if (pidl == null) throw new ArgumentNullException(StringTable.ReadPackedString(48));
            // An empty path makes FindNodeHandle match by the PIDL's native pointer only.
            IntPtr nodeHandle = FindNodeHandle(string.Empty, pidl.lpi, expand, pidlHandle, false);
            if (nodeHandle == IntPtr.Zero) return null;
            return new FOVTreeNode(this, nodeHandle);
        } // GetNode

        /// <summary>
        /// Gets the node with the given path
        /// </summary>
        public FOVTreeNode GetNode(string path, bool expand, bool ensureVisible)
        {
            // Same as the two-argument path overload, except ensureVisible is forwarded instead of
            // false.
            IntPtr nodeHandle = FindNodeHandle(path, IntPtr.Zero, expand, pidlHandle, ensureVisible);
            if (nodeHandle == IntPtr.Zero) return null;
            return new FOVTreeNode(this, nodeHandle);
        } // GetNode

        /// <summary>
        /// Gets the node with the given PIDL
        /// </summary>
        public FOVTreeNode GetNode(PIDL pidl, bool expand, bool ensureVisible)
        {
            if (pidl == null) throw new ArgumentNullException(StringTable.ReadPackedString(48));
            // Null was rejected above, so pidl.lpi is safe to read; ensureVisible is forwarded as
            // given.
            IntPtr nodeHandle = FindNodeHandle(string.Empty, pidl.lpi, expand, pidlHandle, ensureVisible);
            if (nodeHandle == IntPtr.Zero) return null;
            return new FOVTreeNode(this, nodeHandle);
        } // GetNode

        /// <summary>
        /// Gets the node with the given path or PIDL
        /// </summary>
        [Obsolete("Use one of the other 'GetNode' overloads which takes either a path or a PIDL as the parameter. See the documentation for more information on each overload.", false)]
        public FOVTreeNode GetNode(string path, PIDL pidl, bool expand)
        {
            // Unlike the newer overloads, a null PIDL is accepted here and mapped to the zero
            // pointer, so the search then relies on the path.
            IntPtr pidlPointer = (pidl == null) ? NativeMethods.ZeroPointer : pidl.lpi;
            IntPtr nodeHandle = FindNodeHandle(path, pidlPointer, expand, pidlHandle, false);
            if (nodeHandle == IntPtr.Zero) return null;
            return new FOVTreeNode(this, nodeHandle);
        } // GetNode

        /// <summary>
        /// Gets the node for the given native item handle
        /// </summary>
        public FOVTreeNode NodeFromHandle(IntPtr itemHandle)
        {
            // The handle is wrapped as given with no check that it belongs to this tree.
            return new FOVTreeNode(this, itemHandle);
        } // NodeFromHandle

        /// <summary>
        /// Gets the node at the given point
        /// </summary>
        public FOVTreeNode HitTest(ref HitTestInformation hitTestInfo, int x, int y)
        {
            // Only the X and Y of the record are filled in; GetItemStruct fills in the rest.
            ItemRecord record = new ItemRecord();
            record.Spec.X = x;
            record.Spec.Y = y;
            IntPtr itemHandle = GetItemStruct(ref record);
            // The hit kind is copied out before the null check, so the caller learns where the
            // point fell even when no node is there.
            hitTestInfo = (HitTestInformation)record.Kind;
            if (itemHandle == NativeMethods.ZeroPointer) return null;
            return new FOVTreeNode(this, itemHandle);
        } // HitTest

        #endregion

        #region Overridden properties

        /// <summary>
        /// Gets/Sets the border style of FolderView
        /// </summary>
        [CategoryAttribute("Appearance")]
        [DescriptionAttribute("Gets/Sets the border style of FolderView")]
        [DefaultValueAttribute(typeof(BorderStyles), "2")]
        public BorderStyles BorderStyle
        {
            get
            {
                return (BorderStyles)borderMode;
            }
            set
            {
                // Values outside 0 to 2 are ignored without an exception.
                if ((int)value < 0 || (int)value > 2)
                {
                    return;
                }
                // An unchanged value returns early, which avoids rebuilding the native window.
                if (borderMode == (int)value)
                {
                    return;
                }
                borderMode = (int)value;
                if (!IsHandleCreated)
                {
                    return;
                }
                // The native window is destroyed and created again, so the new border value is
                // used for the new window.
                RecreateHandle();
            }
        } // BorderStyle

        /// <summary>
        /// Gets/Sets the desired size of this FolderView instance
        /// </summary>
        protected override Size DefaultSize
        {
            get
            {
                // Setup default size
                return new Size(200, 200);
            }
        } // DefaultSize

        /// <summary>
        /// Gets/Sets the background color of FolderView
        /// </summary>
        [DescriptionAttribute("Gets/Sets the background color of FolderView")]
        public override Color BackColor
        {
            get
            {
                return ColorTranslator.FromWin32(backColor);
            }
            set
            {
                // The color is stored as a Win32 integer, the same form the getter converts back
                // from.
                int win32 = ColorTranslator.ToWin32(value);
                backColor = win32;
                // While disabled the value is only stored; OnEnabledChanged applies it when the
                // control is enabled again.
                if (Enabled && IsHandleCreated)
                {
                    SetTreeBackColor(win32);
                    NativeMethods.ImageListSetBkColor(MenuHandle, win32);
                }
            }
        } // BackColor

        /// <summary>
        /// True when the stored color differs from the value GetSysColor returns for index 5.
        /// </summary>
        private bool IsBackColorCustomized()
        {
            return backColor != NativeMethods.GetSysColor(5);
        }

        /// <summary>
        /// Resets the background color to its default color
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public override void ResetBackColor()
        {
            // Going through the BackColor setter means the reset also reaches the native window
            // when enabled and created.
            BackColor = SystemColors.Window;
        } // ResetBackColor

        /// <summary>
        /// Gets/Sets the text color
        /// </summary>
        [DescriptionAttribute("Gets/Sets the text color")]
        public override Color ForeColor
        {
            get
            {
                return ColorTranslator.FromWin32(foreColor);
            }
            set
            {
                int win32 = ColorTranslator.ToWin32(value);
                foreColor = win32;
                // Unlike BackColor, the text color is sent whenever the handle exists, whether or
                // not the control is enabled.
                if (IsHandleCreated)
                {
                    QueryTreeMessage(win32);
                }
            }
        } // ForeColor

        /// <summary>
        /// True when the stored text color differs from the value GetSysColor returns for index 8.
        /// </summary>
        private bool IsForeColorCustomized()
        {
            return foreColor != NativeMethods.GetSysColor(8);
        }

        /// <summary>
        /// Resets the text color to its default color
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public override void ResetForeColor()
        {
            // Uses the ForeColor setter, so the reset also reaches a live window.
            ForeColor = SystemColors.WindowText;
        } // ResetForeColor

        #endregion

        #region Interop properties

        /// <summary>
        /// Gets/Sets the FileView control which is associated with this FolderView
        /// </summary>
        [TypeConverterAttribute("LogicNP.FolderViewControl.Design.FileViewConverter, LogicNP.FolderView.Design")]
        [DefaultValueAttribute(null)]
        [DescriptionAttribute("Gets the FileView control which is associated with this FolderView")]
        [CategoryAttribute("FolderView Properties")]
        public Control FileView
        {
            get
            {
                return expandTarget;
            }
            set
            {
                // Assigning the same control again is a no-op, so it is not detached and
                // re-attached.
                if (expandTarget == value) return;
                // The old control is detached first by calling its public SetFolderView with null
                // through reflection, then the cached method is dropped.
                if (expandTarget != null)
                {
                    Type fileViewClass = expandTarget.GetType();
                    cachedCheckMethod = fileViewClass.GetMethod("SetFolderView");
                    object[] fvArgs = new object[1];
                    fvArgs[0] = null;
                    // SetFolderView is invoked with a single argument array holding null, so the
                    // old control stops referring to this folder view.
                    cachedCheckMethod.Invoke(expandTarget, fvArgs);
                    cachedCheckMethod = null;
                }

                // The new control is stored before being told about this folder view; assigning
                // null leaves cachedCheckMethod null.
                expandTarget = value;
                if (expandTarget != null)
                {
                    Type fileViewClass = expandTarget.GetType();
                    cachedCheckMethod = fileViewClass.GetMethod("SetFolderView");
                    object[] fvArgs = new object[1];
                    fvArgs[0] = this;
                    // The new control receives this instance through its SetFolderView method.
                    cachedCheckMethod.Invoke(expandTarget, fvArgs);
                    // The SetPIDL method of the linked control is looked up once and kept in
                    // cachedCheckMethod for later calls, so each later use skips the reflection
                    // lookup.
                    cachedCheckMethod = fileViewClass.GetMethod("SetPIDL");
                }
            }
        } // FileView

        #endregion

        #region PIDLs

        /// <summary>
        /// Gets/Sets the root PIDL
        /// </summary>
        [BrowsableAttribute(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public PIDL RootPidl2
        {
            get
            {
                // A new PIDL wrapper is built around rootPidl on every read.
                return new PIDL(rootPidl);
            }
            set
            {
                // A null value is ignored. Otherwise a copy of the PIDL is stored and the previous
                // root is freed, so the control owns exactly one root PIDL.
                if (value == null) return;
                // The copy is made before the old root is freed, so assigning a value that wraps
                // the current root still clones valid memory.
                IntPtr rootCopy = CloneItemIdList(value.lpi);
                HandleHelper.Free(rootPidl);
                rootPidl = rootCopy;
            }
        } // RootPidl2

        /// <summary>
        /// ILClone from shell32 returns a new copy of the item ID list, which the caller then owns
        /// and must free.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "ILClone")]
        private static extern IntPtr CloneItemIdList(IntPtr pidl);

        private bool HasRoot()
        {
            // The zero pointer stands for no root; InsertRoot stores it when the desktop is
            // picked.
            return rootPidl != NativeMethods.ZeroPointer;
        }

        /// <summary>
        /// Sets the currently selected PIDL
        /// </summary>
        /// <param name="lpi">The new PIDL</param>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public void SetPIDL(object lpi)
        {
            // Without a native window there is no tree to select in, so the call is ignored.
            if (!IsHandleCreated) return;

            // pidlChanging stays true for the whole SelectItem call, so code reading it can tell
            // this selection came through SetPIDL.
            pidlChanging = true;
            // The object is unboxed to IntPtr, so anything other than a boxed IntPtr throws
            // InvalidCastException.
            IntPtr pidlToSet = (IntPtr)lpi;
            // Selection is by PIDL only (empty path), using lastExpandedNode and showRoot as the
            // remaining arguments.
            SelectItem(string.Empty, pidlToSet, true, lastExpandedNode, showRoot);
            pidlChanging = false;
        } // SetPIDL
        #endregion
        #endregion
        #endregion
    }
}
