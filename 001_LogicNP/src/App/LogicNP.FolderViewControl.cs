/*
 * Bridges native tree-view callbacks to the control's .NET events and keeps check states
 * consistent across the tree. The info-tip, drag and expansion callbacks each wrap the native item
 * handle in an FOVTreeNode, raise the matching handler, and copy the handler's answers back
 * through ref parameters or return values. Checking goes through CheckNode, which writes a node's
 * state, pushes it down to the children when checkChildren is set, and then walks up every
 * ancestor through SwitchCheck, which recomputes each parent from GetChildrenCheckState.
 * RefreshShellItem reloads the child nodes of tree items that match a shell item ID list.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using LogicNP.FolderViewControl;

namespace App
{
  internal partial class FolderBrowserControl : Control
  {
    internal ShellCommands StringToShellCommand(string strCommand)
    {
      // Lowercasing first makes the match case-insensitive, so the table strings are compared
      // against lowercase input; anything that matches none of them falls through to Unknown.
      strCommand = strCommand.ToLowerInvariant();
      if (strCommand == StringTable.ReadPackedString(5188))
        return ShellCommands.Open;
      if (strCommand == StringTable.ReadPackedString(5920))
        return ShellCommands.Explore;
      if (strCommand == StringTable.ReadPackedString(5212))
        return ShellCommands.Properties;
      if (strCommand == StringTable.ReadPackedString(5233))
        return ShellCommands.Cut;
      if (strCommand == StringTable.ReadPackedString(5240))
        return ShellCommands.Copy;
      if (strCommand == StringTable.ReadPackedString(5249))
        return ShellCommands.Paste;
      if (strCommand == StringTable.ReadPackedString(5260))
        return ShellCommands.Delete;
      if (strCommand == StringTable.ReadPackedString(5273))
        return ShellCommands.CreateShortcut;
      if (strCommand == StringTable.ReadPackedString(5282))
        return ShellCommands.Find;
      if (strCommand == StringTable.ReadPackedString(5291))
        return ShellCommands.Print;
      if (strCommand == StringTable.ReadPackedString(5302))
        return ShellCommands.Rename;
      return ShellCommands.Unknown;
    }

    internal string OnGetInfoTip(IntPtr htreeitem, string strInfotip)
    {
      FOVTreeNode node = new FOVTreeNode(this, htreeitem);
      GetInfoTipEventArgs e = new GetInfoTipEventArgs(node, strInfotip);
      if (this.infoTipHandler != null)
        this.infoTipHandler((object) this, e);
      // A handler may replace the tip on the event args, and whatever the args hold after the
      // handlers run is what goes back to the native side.
      return e.InfoTip;
    }

    internal bool OnDragStart(FOVDataObject pDataObject, ref uint lpdwEffect, int nItemIndex, IntPtr htreeitem)
    {
      FOVTreeNode node = new FOVTreeNode(this, htreeitem);
      FolderViewDragStartEventArgs e = new FolderViewDragStartEventArgs(pDataObject, (DragDropEffects) (int) lpdwEffect, nItemIndex, node);
      if (this.dragStartEvent != null)
        this.dragStartEvent((object) this, e);
      // The ref effect is both input and output: the native value seeds the args and the handler's
      // Effects value is written back.
      lpdwEffect = (uint) e.Effects;
      // The return value is the handler's Cancel flag.
      return e.Cancel;
    }

    internal void OnDragOver(FOVDataObject pDataObject, ref uint lpdwEffect, uint grfKeyState, int absoluteX, int absoluteY, IntPtr htreeitem)
    {
      FOVTreeNode node = (FOVTreeNode) null;
      // A zero handle leaves node null, so handlers must accept a null node.
      if (htreeitem != IntPtr.Zero)
        node = new FOVTreeNode(this, htreeitem);
      FolderViewDragOverEventArgs e = new FolderViewDragOverEventArgs(pDataObject, (DragDropEffects) (int) lpdwEffect, (int) grfKeyState, absoluteX, absoluteY, node);
      if (this.dragOverEvent != null)
        this.dragOverEvent((object) this, e);
      lpdwEffect = (uint) e.Effects;
    }

    internal bool OnDragDrop(FOVDataObject pDataObject, ref uint lpdwEffect, uint grfKeyState, int absoluteX, int absoluteY, IntPtr htreeitem)
    {
      FOVTreeNode node = (FOVTreeNode) null;
      if (htreeitem != IntPtr.Zero)
        node = new FOVTreeNode(this, htreeitem);
      FolderViewDragDropEventArgs e = new FolderViewDragDropEventArgs(pDataObject, (DragDropEffects) (int) lpdwEffect, (int) grfKeyState, absoluteX, absoluteY, node);
      if (this.dragDropEvent != null)
        this.dragDropEvent((object) this, e);
      // This writes back Effect, the singular property, and the return value tells the caller
      // whether to run the default shell drop action.
      lpdwEffect = (uint) e.Effect;
      return e.DoDefaultShellDropAction;
    }

    private void OnItemExpanding(IntPtr htreeitem)
    {
      FOVTreeNode node = new FOVTreeNode(this, htreeitem);
      FolderViewEventArgs e = new FolderViewEventArgs(node);
      if (this.nodeExpandingHandler != null)
        this.nodeExpandingHandler((object) this, e);
    }

    private void OnItemExpanded(IntPtr htreeitem)
    {
      FOVTreeNode node = new FOVTreeNode(this, htreeitem);
      FolderViewEventArgs e = new FolderViewEventArgs(node);
      if (this.nodeExpandedHandler != null)
        this.nodeExpandedHandler((object) this, e);
    }

    private void DoCheckChildNodes(IntPtr htreeitemParent, bool blnCheck)
    {
      // Visits every descendant depth-first and writes the raw value 2 (check) or 1 (uncheck),
      // shifted left by 12, into the masked state bits.
      for (IntPtr htreeitemChild = this.GetChild(htreeitemParent); htreeitemChild != IntPtr.Zero; htreeitemChild = this.GetNextSibling(htreeitemChild, 1U))
      {
        this.SetItemCheckedState(htreeitemChild, NativeMethods.ShiftLeft12(blnCheck ? 2 : 1), 61440);
        this.DoCheckChildNodes(htreeitemChild, blnCheck);
      }
    }

    internal ChildrenCheckState GetChildrenCheckState(IntPtr htreeitem)
    {
      if (this.GetChild(htreeitem) == IntPtr.Zero)
        return ChildrenCheckState.NoChildren;
      // Set when every child has the state Active; a single non-Active child clears it.
      bool flag1 = true;
      for (IntPtr child = this.GetChild(htreeitem); child != IntPtr.Zero; child = this.GetNextSibling(child))
      {
        ItemState itemRetMask = (ItemState) (this.GetItemRetMask(child, 61440) >> 12);
        if (itemRetMask != ItemState.Active)
        {
          flag1 = false;
          break;
        }
      }
      // Set when every child is Pending or None; any other state clears it.
      bool flag2 = true;
      for (IntPtr child = this.GetChild(htreeitem); child != IntPtr.Zero; child = this.GetNextSibling(child))
      {
        switch ((ItemState) (this.GetItemRetMask(child, 61440) >> 12))
        {
          case ItemState.Pending:
            continue;
          case ItemState.None:
            continue;
          default:
            flag2 = false;
            break;
        }
        if (!flag2)
          break;
      }
      // Both flags false means the children are mixed. Otherwise Active children give AllChecked,
      // and Pending or None children give AllUnchecked.
      if (!flag1 && !flag2)
        return ChildrenCheckState.SomeChecked;
      if (flag1)
        return ChildrenCheckState.AllChecked;
      return ChildrenCheckState.AllUnchecked;
    }

    internal void SwitchCheck(IntPtr htreeitem)
    {
      ItemState itemRetMask1 = (ItemState) (this.GetItemRetMask(htreeitem, 61440) >> 12);
      // A node whose state bits are zero is left alone and raises no AfterSelect.
      if ((int) itemRetMask1 == 0)
        return;
      ChildrenCheckState childrenCheckState = this.GetChildrenCheckState(htreeitem);
      ItemState itemMask = itemRetMask1;
      // A leaf flips between Failed and Active, or between Complete and Pending. A parent moves
      // between Active and Failed, or between Pending and Complete, depending on how its children
      // are checked.
      if (childrenCheckState == ChildrenCheckState.NoChildren)
      {
        if (itemRetMask1 == ItemState.Failed)
          itemMask = ItemState.Active;
        else if (itemRetMask1 == ItemState.Complete)
          itemMask = ItemState.Pending;
      }
      else if (itemRetMask1 == ItemState.Active)
      {
        if ((int) childrenCheckState != 0)
          itemMask = ItemState.Failed;
      }
      else if (itemRetMask1 == ItemState.Pending)
      {
        if (childrenCheckState != ChildrenCheckState.AllUnchecked)
          itemMask = ItemState.Complete;
      }
      else if (itemRetMask1 == ItemState.Complete)
      {
        if (childrenCheckState == ChildrenCheckState.AllUnchecked)
          itemMask = ItemState.Pending;
      }
      else if (itemRetMask1 == ItemState.Failed && (int) childrenCheckState == 0)
        itemMask = ItemState.Active;
      // The state is written only if it changed, but AfterSelect is raised in every case that gets
      // past the zero-state return.
      if (itemRetMask1 != itemMask)
        this.SetItemCheckedState(htreeitem, NativeMethods.ShiftLeft12((int) itemMask), 61440);
      this.OnAfterSelect(htreeitem);
    }

    public event FolderViewEventHandler AfterSelect
    {
      // Synchronized accessors lock on the control instance, so adding and removing handlers from
      // different threads are serialized.
      [MethodImpl(MethodImplOptions.Synchronized)] add => this.afterSelectHandler += value;
      [MethodImpl(MethodImplOptions.Synchronized)] remove => this.afterSelectHandler -= value;
    }

    internal void OnAfterSelect(IntPtr htreeitem)
    {
      FOVTreeNode node = new FOVTreeNode(this, htreeitem);
      FolderViewEventArgs e = new FolderViewEventArgs(node);
      if (this.afterSelectHandler != null)
        this.afterSelectHandler((object) this, e);
    }

    internal bool CheckNode(IntPtr htreeitem, ItemSizeMode enumCheckedState)
    {
      // A zero handle is rejected before any state is read.
      if (htreeitem == IntPtr.Zero)
        return false;
      ItemState itemRetMask = (ItemState) (this.GetItemRetMask(htreeitem, 61440) >> 12);
      // In mode zero an item that is already Active or Failed is left unchanged and reported as
      // success; any other item becomes Active.
      if ((int) enumCheckedState == 0)
      {
        if (itemRetMask == ItemState.Active || itemRetMask == ItemState.Failed)
          return true;
        itemRetMask = ItemState.Active;
      }
      else if (enumCheckedState == ItemSizeMode.Compact)
      {
        if (itemRetMask == ItemState.Pending || itemRetMask == ItemState.Complete)
          return true;
        itemRetMask = ItemState.Pending;
      }
      else if (enumCheckedState == ItemSizeMode.Expanded)
      {
        // Expanded mode toggles the item: Pending or Complete becomes Active, and Active or Failed
        // becomes Pending. Any other state is written back unchanged.
        switch (itemRetMask)
        {
          case ItemState.Pending:
          case ItemState.Complete:
            itemRetMask = ItemState.Active;
            break;
          case ItemState.Active:
          case ItemState.Failed:
            itemRetMask = ItemState.Pending;
            break;
        }
      }
      else if (enumCheckedState == ItemSizeMode.Custom)
      {
        // Custom mode only recomputes this node from its children and skips the writes and the
        // ancestor walk below.
        this.SwitchCheck(htreeitem);
        return true;
      }
      this.SetItemCheckedState(htreeitem, NativeMethods.ShiftLeft12((int) itemRetMask), 61440);
      // With checkChildren set, every descendant gets the new checked state. Otherwise the node is
      // recomputed from its existing children.
      if (this.checkChildren)
        this.DoCheckChildNodes(htreeitem, itemRetMask == ItemState.Active);
      else
        this.SwitchCheck(htreeitem);
      // Each ancestor is recomputed bottom-up, so a parent sees its child's new state. Each
      // SwitchCheck call can also raise AfterSelect once per ancestor.
      while ((htreeitem = this.GetParent(htreeitem)) != IntPtr.Zero)
        this.SwitchCheck(htreeitem);
      return true;
    }

    private bool OnSpaceBar(uint dwItemPos, BlockDescriptor htinfo)
    {
      uint pdwStyles = 0;
      IntPtr intPtr = this.GetItemState(htinfo, ref pdwStyles);
      // If any of the bits in 70 are set on the item under the hit point, a mouse-down is
      // simulated at that point.
      if (((int) pdwStyles & 70) != 0)
        this.SimulateMouseDown(1048576, htinfo.X, htinfo.Y);
      if (((int) pdwStyles & 64) != 0)
      {
        // When the before-check raise returns true the toggle is skipped, and false is still
        // returned.
        if (!this.RaiseBeforeCheck(intPtr))
        {
          this.CheckNode(intPtr, ItemSizeMode.Expanded);
          this.RaiseAfterCheck(intPtr);
        }
        return false;
      }
      // Returns true only when bit 64 was not set, meaning no check toggle was attempted.
      return true;
    }

    private void OnBeginDrag(uint dwItemPos, BlockDescriptor htinfo)
    {
      ItemRecord itemRecord = new ItemRecord();
      itemRecord.Spec = htinfo;
      this.GetItemStruct(ref itemRecord);
      // Items without bit 64 in Kind ignore the drag; for the others it is turned into a mouse-up
      // plus a Click event.
      if ((itemRecord.Kind & 64) == 0)
        return;
      this.SimulateMouseUp(1048576, htinfo.X, htinfo.Y);
      this.RaiseClick();
    }

    internal unsafe int RefreshShellItem(IntPtr pidl)
    {
      int itemCount = PidlHelper.GetItemCount(pidl);
      IntPtr childPidl = IntPtr.Zero;
      IntPtr parentPidl = IntPtr.Zero;
      IFolderCore parentFolder = (IFolderCore) null;
      try
      {
        // An empty ID list refreshes the whole tree from the root and returns 0 instead of 1.
        if (itemCount == 0)
        {
          this.LoadNodesRecursive(this.GetRootItem());
          return 0;
        }
        if (itemCount == 1)
        {
          // A single-item list is its own child part, so it is resolved against the desktop folder
          // with no parent list.
          childPidl = pidl;
          parentPidl = NativeMethods.ZeroPointer;
          parentFolder = this.desktopFolder;
        }
        else
        {
          // For longer lists the last item is split off, and the parent list is bound to a folder
          // so child items can be compared within it.
          PidlHelper.SplitItemIdList(ref parentPidl, ref childPidl, pidl, this.shellAllocator);
          PidlHelper.BindToFolder(this.desktopFolder, parentPidl, NativeMethods.ZeroPointer, ref NativeMethods.GuidIShellView, out parentFolder);
        }
        ArrayList arrayList = new ArrayList(5);
        // First pass: every real tree item whose absolute list compares as zero against the target
        // is queued. The root uses a zero list at level 0.
        foreach (IntPtr key in (IEnumerable) this.itemTable.Keys)
        {
          ShellItemData* itemData = (ShellItemData*) (void*) (IntPtr) this.GetItemData(key);
          if (itemData == null || this.IsDummyItem(itemData))
            continue;
          PathEntry entry;
          if (this.IsRootItem(itemData))
            entry = new PathEntry(IntPtr.Zero, 0, key);
          else
            entry = new PathEntry((*itemData).AbsolutePidl, PidlHelper.GetItemCount((*itemData).AbsolutePidl), key);
          if (this.desktopFolder.SetNameMode(0, pidl, entry.Pidl) == 0)
            arrayList.Add((object) key);
        }
        // Loading happens after the loop ends, so the item table's key enumeration finishes before
        // any children are loaded.
        foreach (IntPtr item in arrayList)
          this.LoadChildNodes(item);
        arrayList.Clear();
        foreach (IntPtr key in (IEnumerable) this.itemTable.Keys)
        {
          ShellItemData* itemData = (ShellItemData*) (void*) (IntPtr) this.GetItemData(key);
          if (itemData == null || this.IsDummyItem(itemData))
            continue;
          PathEntry entry;
          if (this.IsRootItem(itemData))
            entry = new PathEntry(IntPtr.Zero, 0, key);
          else
            entry = new PathEntry((*itemData).AbsolutePidl, PidlHelper.GetItemCount((*itemData).AbsolutePidl), key);
          // Second pass: exact matches are queued again. Items one level above the target that
          // match the parent list, or the root when both it and rootPidl are zero, are searched
          // for the child.
          if (this.desktopFolder.SetNameMode(0, pidl, entry.Pidl) == 0)
          {
            arrayList.Add((object) key);
          }
          else if (entry.Level + 1 == itemCount && (entry.Pidl == IntPtr.Zero && this.rootPidl == IntPtr.Zero || this.desktopFolder.SetNameMode(0, parentPidl, entry.Pidl) == 0))
          {
            IntPtr childItem = this.GetChild(entry.TreeItem);
            // Scans the siblings for the child whose relative list compares as zero in the parent
            // folder. For a three-item target, this searches under the tree item at level 2.
            for (; childItem != NativeMethods.ZeroPointer; childItem = this.GetNextSibling(childItem))
            {
              ShellItemData* childData = (ShellItemData*) (void*) (IntPtr) this.GetItemData(childItem);
              if (childData != null && !this.IsDummyItem(childData) && parentFolder.SetNameMode(0, childPidl, (*childData).RelativePidl) == 0)
                break;
            }
            // The found child is queued only if it has no child nodes yet.
            if (childItem != IntPtr.Zero && this.GetChild(childItem) == IntPtr.Zero)
              arrayList.Add((object) childItem);
          }
        }
        foreach (IntPtr item in arrayList)
          this.LoadChildNodes(item);
      }
      finally
      {
        parentFolder = (IFolderCore) null;
        // Only a parent list that is non-zero is freed, and it is freed through the same allocator
        // that the split used.
        if (parentPidl != IntPtr.Zero)
          this.shellAllocator.Free(parentPidl);
      }
      return 1;
    }
  }
}
