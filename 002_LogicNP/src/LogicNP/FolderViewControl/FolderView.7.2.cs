/*
 * Manages the native tree view that FolderView wraps: building and refreshing shell-folder nodes,
 * exposing tree settings through properties, and handling custom-draw and sort callbacks. Child
 * loading goes LoadNodeChildren → EnumerateChildren → MergeExistingChildren → InsertChildNodes,
 * and then a sort message whose comparer comes from the BeforeNodeSort event. Several instance
 * fields act as state shared between calls. pendingFocusHandle carries the node produced by
 * insertion. comboHandle carries the cursor for GetLastNode and GetPreviousNode. shellIcons and
 * selectedItem hold the folder while a sort runs. Static handlers at the end open dialogs, URLs or
 * help files.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using FlagEditors;

namespace LogicNP.FolderViewControl {
    ///<summary>Represents a Windows-Explorer style FolderView control</summary>
    public partial class FolderView:Control{
        /// <summary>
        /// Walks index siblings from the root to check that the slot exists, then inserts either
        /// the desktop node (null pidl) or the pidl's node and initialises it; returns zero without
        /// a window handle or when the walk runs off the end.
        /// </summary>
        nint GetNodeHandleAt(System.IntPtr pidl, int index){
            nint result=System.IntPtr.Zero;
            if(!IsHandleCreated) return(IntPtr.Zero);
            int position=0;
            // index 0 leaves the cursor at TviFirst and index -1 starts at TviLast; in both cases
            // the loop body never runs. For index 2, the first pass moves to the root and the
            // second to the root's next sibling.
            pendingFocusHandle=NativeMethods.TviFirst;
            if(index==-1)
                pendingFocusHandle=NativeMethods.TviLast;
            while(position<index){
                if(pendingFocusHandle==NativeMethods.TviFirst)
                    pendingFocusHandle=GetRootNode();
                else pendingFocusHandle=GetNextSiblingNode(pendingFocusHandle);
                // A missing sibling means the requested index is past the last root, so nothing is
                // inserted.
                if(pendingFocusHandle==NativeMethods.NullHandle) return(IntPtr.Zero);
                position++;}
            if(pidl==NativeMethods.NullHandle){
                result=InsertDesktopNode();
                InitializeNode(desktopFolder,NativeMethods.NullHandle,result);}
            else{
                ShellFolder folder=null;
                nint parentPidl=System.IntPtr.Zero;
                nint childPidl=System.IntPtr.Zero;
                // The pidl is split into parent and last child; the cloned child and the parent
                // are freed right after insertion, so InsertNode must not keep them.
                folder=ShellApi.GetParentFolder(ref parentPidl,pidl);
                int splitResult=ShellApi.SplitPidl(ref parentPidl,ref childPidl,pidl,nodeFactory);
                childPidl=ShellApi.ClonePidl(nodeFactory,childPidl);
                int insertResult=InsertNode(folder,parentPidl,childPidl,NativeMethods.TviRoot);
                ShellApi.ReleaseComObject(folder);
                folder=null;
                nodeFactory.Free(parentPidl);
                nodeFactory.Free(childPidl);
                // The returned handle is whatever pendingFocusHandle holds after InsertNode, not
                // the value the sibling walk left there.
                result=pendingFocusHandle;
                int bindResult=ShellApi.BindToObject(desktopFolder,pidl,NativeMethods.NullHandle,ref NativeMethods.ShellFolderGuid,out folder);
                InitializeNode(folder,pidl,pendingFocusHandle);}
            return(result);}
        /// <summary>
        /// Sets or clears state bit 4 on a node, using mask 8 and a state mask of 4 so that other
        /// state bits stay as they are.
        /// </summary>
        internal void UpdateNodeState(nint node,bool ghosted){
            NativeTreeItemData item=new NativeTreeItemData();
            item.Item=node;
            item.Mask=8;
            int state;
            if(!ghosted)
                state=0;
            else state=4;
            item.State=state;
            item.StateMask=4;
            SetItem(ref item);
        }
        /// <summary>
        /// isHandleCreated is set only around the redraw call, and the call's result is stored in
        /// editHandle.
        /// </summary>
        internal void RedrawTreeView(){
            isHandleCreated=true;
            editHandle=NativeMethods.RedrawWindow(Handle);
            isHandleCreated=false;}
        /// <summary>
        /// Binary search of a pidl list ordered by folder.CompareIDs. Returns the match index with
        /// found set, or the insertion index. An empty list returns 0. With four items all smaller
        /// than pidl, low moves 0→2→3→4 and 4 is returned.
        /// </summary>
        private int FindInsertionIndex(System.Collections.ArrayList pidls,nint pidl,
            ShellFolder folder,ref bool found){
            found=false;
            int low=0;
            int high=pidls.Count-1;
            while(low<=high){
                int middle=(low+high)/2;
                int hresult=folder.CompareIDs(0,pidl,(nint)pidls[middle]);
                // The sign of the comparison lives in the low 16 bits of the HRESULT code, so the
                // cast to short turns values such as 0xFFFF into -1.
                int comparison=(short)NativeMethods.HResultCode(hresult);
                if(comparison==0){
                    found=true;
                    return(middle);}
                else if(comparison<0)
                    high=middle-1;
                else low=middle+1;}
            return(low);}
        /// <summary>
        /// Rebuilds a node's children from its shell folder. The desktop node reuses desktopFolder,
        /// and any other node binds its Target pidl from the desktop. Nodes with empty data, or
        /// whose folder cannot be bound, are left untouched.
        /// </summary>
        internal unsafe void LoadNodeChildren(nint node){
            System.Collections.ArrayList children=new System.Collections.ArrayList();
            NativeBuffer* data=(NativeBuffer*)(void*)GetNodeData(node);
            if(IsNodeDataEmpty(data))return;
            ShellFolder folder=null;
            if(IsDesktopNode(data))
                folder=desktopFolder;
            else{
                int bindResult=ShellApi.BindToObject(desktopFolder,(*data).Target,NativeMethods.NullHandle,ref NativeMethods.ShellFolderGuid,out folder);}
            if(folder==null)return;
            EnumerateChildren(folder,children);
            MergeExistingChildren(node,folder,children);
            InsertChildNodes(node, folder, children);
            folder=null;
            // With autoExpandEnabled, the check state is recomputed for this node and then for
            // each ancestor up to the root, so that parents reflect the new children.
            if(autoExpandEnabled){
                nint parent=node;
                do{
                    UpdateCheckState(parent);
                    parent=GetParentNode(parent);}
                while(parent!=NativeMethods.NullHandle);
            }
            // The node's has-children flag follows the real result, so an empty folder loses its
            // expand button.
            bool hasChildren=GetFirstChildNode(node)!=NativeMethods.NullHandle;
            SetNodeChildrenVisible(node,hasChildren);}
        /// <summary>
        /// Inserts each pidl under node and frees each one straight after, so the caller must not
        /// reuse the list's pidls. Then it asks the control to sort the children with the comparer
        /// chosen by RaiseBeforeNodeSort. An empty list does nothing.
        /// </summary>
        private unsafe void InsertChildNodes(nint node,
            ShellFolder folder,System.Collections.ArrayList pidls){
            int count=pidls.Count;
            if(count!=0){
                pendingFocusHandle=NativeMethods.NullHandle;
                NativeBuffer* data=(NativeBuffer*)(void*)GetNodeData(node);
                // A folder is kept in selectedItem only for non-desktop nodes, and only when it
                // implements ICustomSortable; it is released after the sort.
                if((*data).Target!=System.IntPtr.Zero)
                    selectedItem=(object)folder as ICustomSortable;
                // Reads state bits 12–15 (mask 61440 shifted down by 12), a value from 0 to 15.
                // Values 2 and 4 set hasPendingRefresh, but only while propagateCheckState is on.
                int checkState=GetNodeState(node,61440)>>12;
                hasPendingRefresh=(checkState==2||checkState==4)&&propagateCheckState;
                for(int i=0; i<count; i++){
                    nint childPidl=(nint)pidls[i];
                    InsertNode(folder, (*data).Target,
                        childPidl, node);
                    nodeFactory.Free(childPidl); }
                NativeTreeItemRequest request=new NativeTreeItemRequest();
                request.Parent=node;
                // shellIcons holds the folder only while the sort message runs and is cleared
                // afterwards. A null comparer skips the sort entirely.
                shellIcons=folder;
                request.Compare=RaiseBeforeNodeSort(node);
                if((object)request.Compare!=null){
                    nint sortResult = SendTreeItemMessage(ref request); }
                shellIcons=null;
                if(selectedItem!=null){
                    ShellApi.ReleaseComObject(selectedItem);
                    selectedItem=null;}
            }
        }
        /// <summary>
        /// Reloads only nodes that already have children, so collapsed or never-loaded leaves are
        /// not enumerated, and then recurses into the freshly loaded children.
        /// </summary>
        internal void RefreshNodeRecursive(nint node){
            nint child=GetFirstChildNode(node);
            if(child==IntPtr.Zero)return;
            LoadNodeChildren(node);
            child=GetFirstChildNode(node);
            while(child!=IntPtr.Zero){
                RefreshNodeRecursive(child);
                child=GetNextSiblingNode(child);}}
        /// <summary>
        /// Sends a mask-64 update so the control shows or hides the expand button for node.
        /// </summary>
        private void SetNodeChildrenVisible(nint node,bool hasChildren){
            NativeTreeItemData item=new NativeTreeItemData();
            item.Item=node;
            int children;
            if(!hasChildren)
                children=0;
            else children=1;
            item.Children=children;
            item.Mask=64;
            nint setResult=SetItem(ref item);}
        /// <summary>
        /// Fills the children fields of an existing item structure without sending it, for callers
        /// that set other fields in the same update.
        /// </summary>
        private void SetNodeChildrenVisible(ref NativeTreeItemData item,bool hasChildren){
            item.Children=hasChildren ? 1 : 0;
            item.Mask=64;}
        ///<summary>Forces window to refresh from root</summary>
        public void RefreshTree(){
            // Walks every top-level node, so that each root subtree is refreshed.
            for (nint node = GetRootNode();
                node != System.IntPtr.Zero;
                node = GetNextSiblingNode(node))
            {
                RefreshNodeRecursive(node);
            }
        }
        ///<summary>Navigates to the parent folder of current selection</summary>
        public void GoUp(){
            // Without a handle, or when the selection is a root, nothing happens; otherwise the
            // parent is selected with flags 9.
            if(IsHandleCreated){
                nint parent=GetParentNode(GetSelectedNode());
                if(parent!=IntPtr.Zero) 
                    SelectNodeHandle(parent,9u);}}
        [Category("FolderView Properties"),Description("Gets/Sets whether nodes can selected by clicking anywhere inside its row"),DefaultValue(typeof(bool), "false")]
        public bool FullRowSelect{
            // The state is kept in isTopLevelDrag. The setter toggles style bit 4096 at once when
            // the handle exists, and otherwise only stores the value.
            get{return isTopLevelDrag;}
            set{
                if(isTopLevelDrag!=value){
                    isTopLevelDrag=value;
                    if(IsHandleCreated)
                        UpdateStyle(value?0:4096,
                            value?4096:0,0);}}}
        [Description("Gets/Sets the color of lines")]
        public Color LineColor{
            get{return(ColorTranslator.FromWin32(backgroundColorArgb));}
            set{
                // The opaque-black ARGB value is stored as it is rather than converted, and
                // ShouldSerializeLineColor and ResetLineColor treat it as the default; any other
                // color is stored as a Win32 color.
                int color=value.ToArgb();
                if(color!=unchecked((int)0xff000000))
                    color=ColorTranslator.ToWin32(value);
                backgroundColorArgb=color;
                if(IsHandleCreated)
                    NativeMethods.SendMessage(base.Handle,4392,System.IntPtr.Zero,(IntPtr)backgroundColorArgb);
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeLineColor(){
            return(backgroundColorArgb != unchecked((int)0xff000000)); }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetLineColor(){
            LineColor=Color.FromArgb(unchecked((int)0xff000000)); }
        [Browsable(false)]
        public int VisibleCount { 
            get{
                int count= 0;
                if(IsHandleCreated)
                    count=(int)NativeMethods.SendMessage(Handle,4368,System.IntPtr.Zero,System.IntPtr.Zero);
                return(count);}}
        [Browsable(false)]
        public System.Collections.IEnumerable VisibleNodes { 
            // Each read returns a new enumerator bound to this control.
            get{return(new VisibleNodeEnumerator(this));}}
        ///<summary>Retrieves last node in tree</summary>
        public FOVTreeNode GetLastNode(){
            comboHandle = GetLastNodeHandle(System.IntPtr.Zero);
            if (comboHandle == System.IntPtr.Zero) return(null);
            return(new FOVTreeNode(this, comboHandle));}
        ///<summary>Retrieves previous node in tree</summary>
        public FOVTreeNode GetPreviousNode(){
            // Returns null until GetLastNode has set the cursor, and again once the walk passes
            // the first node.
            if(comboHandle==IntPtr.Zero) return(null);
            comboHandle=GetPreviousNodeHandle(comboHandle);
            if(comboHandle==IntPtr.Zero) return(null);
            return(new FOVTreeNode(this,comboHandle));}
        [DefaultValue(typeof(FolderViewDrawMode), "Normal")]
        public FolderViewDrawMode DrawMode { get
            {
                return(drawMode);
            } set
            {
                // Repaints only when the mode actually changes.
                if(drawMode!=value){
                    drawMode=value;
                    Invalidate(); }
            }
        }
        public event DrawNodeEventHandler DrawNode {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                drawNodeHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                drawNodeHandlers -= value;
            }
        }
        private nint customDrawFontHandle;
        /// <summary>
        /// Deletes the font handle kept from the previous custom-draw item, if any, and clears the
        /// field so it is never deleted twice.
        /// </summary>
        private void ReleaseCustomDrawFont()
        {
            if (customDrawFontHandle != System.IntPtr.Zero)
            {
                NativeMethods.DeleteObject(customDrawFontHandle);
                customDrawFontHandle = System.IntPtr.Zero;
            }
        }
        private unsafe void HandleCustomDraw(DrawItemInfo* info, ref nint result)
        {
            // At draw stage 1, the font left from the last cycle is released and the current
            // drawMode is returned as the result.
            if ((*info).Custom.DrawStage == 1u)
            {
                ReleaseCustomDrawFont();
                result = (System.IntPtr)(int)drawMode;
            }
            else if ((*info).Custom.DrawStage == 65537u)
            {
                // With no DrawNode handlers, the result stays 0 and the item is drawn normally.
                if (drawNodeHandlers != null)
                {
                    DrawNodeEventArgs a = new DrawNodeEventArgs(new FOVTreeNode(this, (*info).Custom.ItemSpec),
                        (System.IntPtr)info);
                    drawNodeHandlers(this, a);
                    // The font is selected into the control's DC and its HFONT is kept until the
                    // next item or paint cycle, when the previous one is deleted. The
                    // value 2 tells the control that a new font was selected. 4 is added when the
                    // handler asked to skip default drawing.
                    ReleaseCustomDrawFont();
                    if (a.font != null)
                    {
                        nint hFont=a.font.ToHfont();
                        NativeMethods.SelectObject((*info).Custom.Hdc, hFont);
                        customDrawFontHandle=hFont;
                        result = (System.IntPtr)((a.drawDefault ? 0 : 4) | 2);
                    }
                    else result = (System.IntPtr)(a.drawDefault ? 0 : 4);
                }
                else result = (System.IntPtr)0;
            }
            else
            {
                // Any other draw stage returns 0.
                result = (System.IntPtr)0;
            }
        }
        public event BeforeNodeSortEventHandler BeforeNodeSort {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                beforeNodeSortHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                beforeNodeSortHandlers -= value;
            }
        }
        /// <summary>
        /// Chooses the comparer for a sort. With no handlers it uses primaryCompareCallback, Custom
        /// uses secondaryCompareCallback, DirBeforeFilesAlpha uses the primary one, and any other
        /// SortMethod returns null, so InsertChildNodes skips sorting.
        /// </summary>
        internal CompareCallbackHost RaiseBeforeNodeSort(nint node){
            if(beforeNodeSortHandlers!=null){
                BeforeNodeSortEventArgs args=new BeforeNodeSortEventArgs(new FOVTreeNode(this, node));
                beforeNodeSortHandlers(this,args);
                if(args.SortMethod==SortMethods.Custom) return(secondaryCompareCallback);
                if(args.SortMethod==SortMethods.DirBeforeFilesAlpha) return(primaryCompareCallback);
                return(null);}
            return(primaryCompareCallback);}
        /// <summary>
        /// selectedIndexCache holds the node height, and -1 means none was set, so nothing is
        /// serialized.
        /// </summary>
        private bool ShouldSerializeNodeHeight() {
            return(selectedIndexCache != -1);}
        private void ResetNodeHeight() {
            NodeHeight=-1;}
        public int NodeHeight { get
            {
                // Fallback order is the explicit value, then the height the control reports, then
                // FontHeight+3; a font height of 13 with no handle gives 16.
                if(selectedIndexCache!=-1)
                    return(selectedIndexCache);
                if(IsHandleCreated)
                    return ((int)NativeMethods.SendMessage(base.Handle,4380,System.IntPtr.Zero,System.IntPtr.Zero));
                return(FontHeight+3);
            } set
            {
                if(selectedIndexCache!=value){
                    selectedIndexCache=value;
                    if(IsHandleCreated){
                        NativeMethods.SendMessage(base.Handle,4379,(System.IntPtr)value,System.IntPtr.Zero);
                        // After a non-default height is sent, the cache is refilled from the
                        // control's reply, so the getter returns what the control reports.
                        if(selectedIndexCache!=-1)
                            selectedIndexCache=(int)NativeMethods.SendMessage(base.Handle,4380,System.IntPtr.Zero,System.IntPtr.Zero);
                    }
                }
            }
        }
        [Browsable(false)]
        public System.Collections.IEnumerable NodesInReverse { 
            get {
                // Each read returns a new enumerator bound to this control.
                return(new ReverseNodeEnumerator(this));}
        }
        public event System.EventHandler Reload {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Handlers for Reload are stored in handleCreatedHandlers.
                handleCreatedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                handleCreatedHandlers -= value;
            }
        }
        /// <summary>
        /// Counts node itself plus, only if state bit 32 is set, each child subtree counted the
        /// same way. An expanded root with two collapsed children gives 3.
        /// </summary>
        internal int CountExpandedNodes(nint node)
        {
            int count=1;
            if((GetNodeState(node,32) & 32)!=0)
            {
                for (nint child = GetFirstChildNode(node); child != System.IntPtr.Zero; child = GetNextSiblingNode(child)) count += CountExpandedNodes(child);
            }
            return(count);
        }
        [Browsable(false)]
        public int ExpandedCount { get{
            // Returns 0 without a handle; otherwise it sums the counts over all top-level nodes.
            if(!IsHandleCreated)
                return(0);
            int count=0;
            for (nint root = GetRootNode(); root != System.IntPtr.Zero; root = GetNextSiblingNode(root)) count += CountExpandedNodes(root);
            return(count);}}
        public System.Drawing.Size GetImageListIconSize()
        {
            int width=0;
            int height=0;
            // The success value is not checked, so the size is whatever the call wrote into width
            // and height, which both start at 0.
            int success=NativeMethods.GetIconSize(customIconListHandle, ref width, ref height);
            return(new Size(width, height));}
        [Category("FolderView Properties"),DefaultValue(typeof(bool), "true"),Description("Gets/Sets whether synchronization between FolderView, FileView and ShComboBox uses fast-mode(uses SelectNode method overload method with 'fastmode' parameter")]
        public bool FastModeSynchronization { get
            {
                // The value is kept in navigateOnSet.
                return(navigateOnSet); }
            set
            {
                navigateOnSet=value;
            }
        }
        [Category("FolderView Properties"),DefaultValue(typeof(bool), "false"),Description("Gets/Sets whether a drop on the background (below last node) is allowed")]
        public bool AllowDropOnBackground { get
            {
                // The value is kept in useDoubleBuffer.
                return(useDoubleBuffer);
            } set
            {
                useDoubleBuffer=value;
            }
        }
        protected override void OnVisibleChanged(System.EventArgs e)
        {
            base.OnVisibleChanged(e);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OnAbout(object sender, System.EventArgs e)
        {
            // The dialog is disposed when the using block ends.
            using (NoticeForm a=new NoticeForm(ResourceStringTable.ReadString(2288)))
            {
                a.ShowDialog();
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OnRegister(object sender, System.EventArgs e)
        {
            RegisterForm a=new RegisterForm();
            DialogResult b=a.ShowDialog();
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OnContact(object sender, System.EventArgs e)
        {
            ShellApi.OpenUrl(ResourceStringTable.ReadString(461));
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OnOpenHelp(object sender, System.EventArgs e)
        {
            string helpPath=ShellApi.GetHelpPath();
            // When there is no help path, nothing is opened.
            if(helpPath==null || helpPath==String.Empty) return;
            helpPath=Path.Combine(helpPath,ResourceStringTable.ReadString(3274));
            ShellApi.OpenFile(helpPath);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OnOpenSamples(object sender, System.EventArgs e)
        {
            string helpPath=ShellApi.GetHelpPath();
            // When there is no help path, nothing is opened.
            if(helpPath==null || helpPath==String.Empty) return;
            helpPath=Path.Combine(helpPath,ResourceStringTable.ReadString(3319));
            ShellApi.OpenFile(helpPath);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void OnViewOrderInfo(object sender, System.EventArgs e)
        {
            ShellApi.OpenUrl(ResourceStringTable.ReadString(886));
        }        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnRootFolder()
        {
            // Selects the root folder.
            this.SelectRootFolder();
        }
    }
}
