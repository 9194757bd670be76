/*
 * Turns native tree-item handles into FOVTreeNode wrappers for the control's events, and keeps a
 * tri-state check scheme in the tree's state images. The Raise methods each build event args, call
 * the handler if one is attached, and pass any changes the handler made back to the native caller.
 * SetNodeCheck changes one item's check image, then pushes the state down to its children or
 * re-derives it from them, and finally updates every ancestor through UpdateCheckState.
 * SynchronizeNodes finds cached tree items that match a shell ID list, or the parent of that list,
 * and reloads their children.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Collections;
using System.Windows.Forms.Design;

namespace LogicNP.FolderViewControl
{
    public partial class FolderView : System.Windows.Forms.Control
    {
    /// <summary>
    /// Returns true when the command should run: the result is the inverse of args.Cancel, so a
    /// handler cancels by setting Cancel.
    /// </summary>
    internal bool RaiseBeforeShellCommandExecute(string command, IntPtr item)
    {
      FOVTreeNode node;
      node = new FOVTreeNode(this, item);
      BeforeShellCommandExecuteEventArgs args;
      args = new BeforeShellCommandExecuteEventArgs(command, ParseShellCommand(command), node);
      if ((beforeShellCommandExecute != null))
      {
        beforeShellCommandExecute(this, args);
      }

      bool ReturnValue;
      ReturnValue = (!args.Cancel);
      return ReturnValue;

    }

    internal ShellCommands ParseShellCommand(string command)
    {
      // The lowered command is compared with == against resource strings, which is an ordinal,
      // case-sensitive test, so only a resource string that is itself lowercase can match. The
      // tests run in order and the first match wins; a command that matches none gives
      // ShellCommands.Unknown.
      command = command.ToLowerInvariant();
      if ((command == FlagEditors.ResourceStringTable.ReadString(1636)))
      {
        return ShellCommands.Open;
      }

      if ((command == FlagEditors.ResourceStringTable.ReadString(1645)))
      {
        return ShellCommands.Explore;
      }

      if ((command == FlagEditors.ResourceStringTable.ReadString(1406)))
      {
        return ShellCommands.Properties;
      }

      if ((command == FlagEditors.ResourceStringTable.ReadString(1460)))
      {
        return ShellCommands.Cut;
      }

      if ((command == FlagEditors.ResourceStringTable.ReadString(1451)))
      {
        return ShellCommands.Copy;
      }

      if ((command == FlagEditors.ResourceStringTable.ReadString(1427)))
      {
        return ShellCommands.Paste;
      }

      if ((command == FlagEditors.ResourceStringTable.ReadString(1438)))
      {
        return ShellCommands.Delete;
      }

      if ((command == FlagEditors.ResourceStringTable.ReadString(1660)))
      {
        return ShellCommands.CreateShortcut;
      }

      if ((command == FlagEditors.ResourceStringTable.ReadString(1669)))
      {
        return ShellCommands.Find;
      }

      if ((command == FlagEditors.ResourceStringTable.ReadString(1678)))
      {
        return ShellCommands.Print;
      }

      if ((command == FlagEditors.ResourceStringTable.ReadString(1467)))
      {
        return ShellCommands.Rename;
      }

      return ShellCommands.Unknown;

    }

    /// <summary>
    /// Returns the passed infoTip unchanged unless an attached handler replaces args.InfoTip.
    /// </summary>
    internal string GetInfoTip2(IntPtr item, string infoTip)
    {
      FOVTreeNode node;
      node = new FOVTreeNode(this, item);
      GetInfoTipEventArgs args;
      args = new GetInfoTipEventArgs(node, infoTip);
      if ((getInfoTipHandler != null))
      {
        getInfoTipHandler(this, args);
      }

      return args.InfoTip;

    }

    /// <summary>
    /// The native effects value is cast to DragDropEffects for the handler and cast back into the
    /// ref parameter. The bool returned is args.Cancel, so here true means cancel, which is the
    /// opposite sense to RaiseBeforeShellCommandExecute.
    /// </summary>
    internal bool RaiseDragStart(FOVDataObject dataObject, ref uint effects, int keyState, IntPtr item)
    {
      FOVTreeNode node;
      node = new FOVTreeNode(this, item);
      FolderViewDragStartEventArgs args;
      args = new FolderViewDragStartEventArgs(dataObject, ((System.Windows.Forms.DragDropEffects) effects), keyState, node);
      if ((dragStartHandler != null))
      {
        dragStartHandler(this, args);
      }

      effects = ((uint) args.Effects);
      return args.Cancel;

    }

    internal void RaiseDragOver(FOVDataObject dataObject, ref uint effects, uint keyState, int x, int y, IntPtr item)
    {
      FOVTreeNode node;
      // A zero item handle gives the handler a null node rather than a wrapper around a zero
      // handle.
      node = null;
      if ((item != IntPtr.Zero))
      {
        node = new FOVTreeNode(this, item);
      }

      FolderViewDragOverEventArgs args;
      args = new FolderViewDragOverEventArgs(dataObject, ((System.Windows.Forms.DragDropEffects) effects), ((int) keyState), x, y, node);
      if ((dragOverHandler != null))
      {
        dragOverHandler(this, args);
      }

      effects = ((uint) args.Effects);
    }

    internal bool RaiseDragDrop(FOVDataObject dataObject, ref uint effects, uint keyState, int x, int y, IntPtr item)
    {
      FOVTreeNode node;
      node = null;
      if ((item != IntPtr.Zero))
      {
        node = new FOVTreeNode(this, item);
      }

      FolderViewDragDropEventArgs args;
      args = new FolderViewDragDropEventArgs(dataObject, ((System.Windows.Forms.DragDropEffects) effects), ((int) keyState), x, y, node);
      if ((dragDropHandler != null))
      {
        dragDropHandler(this, args);
      }

      // The outgoing effect comes from args.Effect. The return value tells the caller whether the
      // default shell drop action should still run.
      effects = ((uint) args.Effect);
      return args.DoDefaultShellDropAction;

    }

    private void RaiseAfterSelect(IntPtr item)
    {
      FOVTreeNode node;
      node = new FOVTreeNode(this, item);
      FolderViewEventArgs args;
      args = new FolderViewEventArgs(node);
      if ((afterSelectHandler != null))
      {
        afterSelectHandler(this, args);
      }

    }

    private void RaiseAfterExpand(IntPtr item)
    {
      FOVTreeNode node;
      node = new FOVTreeNode(this, item);
      FolderViewEventArgs args;
      args = new FolderViewEventArgs(node);
      if ((afterExpandHandler != null))
      {
        afterExpandHandler(this, args);
      }

    }

    /// <summary>
    /// Walks every descendant depth-first and sets each one's state image to 1 when check is false,
    /// or 2 when check is true. It does not call UpdateCheckState on the children or raise
    /// QueryNodeCheckState for them.
    /// </summary>
    private void SetChildrenCheckState(IntPtr parent, bool check)
    {
      for (IntPtr child = GetChildItem(parent); child != IntPtr.Zero; child = GetNextItem(child, 1))
      {
        IntPtr current;
        current = child;
        int image;
        if ((check == false))
        {
          image = 1;
        }
        else
        {
          image = 2;
        }

        IntPtr result;
        // 61440 is 0xF000, the bit mask passed with the state-image index, so only those bits of
        // the item change.
        result = SetItemImages(current, FlagEditors.NativeMethods.IndexToStateImageMask(image), 61440);
        SetChildrenCheckState(child, check);
      }
    }

    /// <summary>
    /// Two passes over the direct children. The first keeps allChecked only if every child is
    /// exactly Checked, so a CheckedPartial child counts as not checked. The second keeps
    /// allUnchecked only if every child is Unchecked or Disabled. Example: Checked,Checked gives
    /// AllChecked; Disabled,Unchecked gives AllUnchecked; Checked,CheckedPartial gives SomeChecked.
    /// </summary>
    internal ChildrenCheckState GetChildrenCheckState(IntPtr item)
    {
      if ((GetChildItem(item) == IntPtr.Zero))
      {
        return ChildrenCheckState.NoChildren;
      }

      IntPtr child;
      child = IntPtr.Zero;
      bool allChecked;
      allChecked = true;
      FlagEditors.NodeFileKind state;
      child = GetChildItem(item);
      while ((child != IntPtr.Zero))
      {
        // Masking with 0xF000 and shifting right by 12 turns the state-image bits into a small
        // index. For example, 0x2000 becomes 2.
        state = ((FlagEditors.NodeFileKind) (GetItemState(child, 61440) >> 12));
        if ((state != FlagEditors.NodeFileKind.Checked))
        {
          allChecked = false;
          break;
        }

        child = GetNextSiblingItem(child);
      }

      bool allUnchecked;
      allUnchecked = true;
      child = GetChildItem(item);
      while ((child != IntPtr.Zero))
      {
        state = ((FlagEditors.NodeFileKind) (GetItemState(child, 61440) >> 12));
        if ((state != FlagEditors.NodeFileKind.Unchecked && state != FlagEditors.NodeFileKind.Disabled))
        {
          allUnchecked = false;
          break;
        }

        child = GetNextSiblingItem(child);
      }

      if ((allChecked == false && allUnchecked == false))
      {
        return ChildrenCheckState.SomeChecked;
      }

      if (allChecked)
      {
        return ChildrenCheckState.AllChecked;
      }

      if (allUnchecked)
      {
        return ChildrenCheckState.AllUnchecked;
      }

      return ChildrenCheckState.AllUnchecked;

    }

    /// <summary>
    /// Re-derives an item's state from its children. An item whose state index is None is left
    /// alone and gets no QueryNodeCheckState event.
    /// </summary>
    internal void UpdateCheckState(IntPtr item)
    {
      FlagEditors.NodeFileKind state;
      state = ((FlagEditors.NodeFileKind) (GetItemState(item, 61440) >> 12));
      if (state == FlagEditors.NodeFileKind.None)
      {
        return;
      }

      ChildrenCheckState childrenState;
      childrenState = GetChildrenCheckState(item);
      FlagEditors.NodeFileKind newState;
      newState = state;
      // A leaf cannot be partial, so CheckedPartial becomes Checked and UncheckedPartial becomes
      // Unchecked.
      if ((childrenState == ChildrenCheckState.NoChildren))
      {
        if ((state == FlagEditors.NodeFileKind.CheckedPartial))
        {
          newState = FlagEditors.NodeFileKind.Checked;
        }
        else if ((state == FlagEditors.NodeFileKind.UncheckedPartial))
        {
          newState = FlagEditors.NodeFileKind.Unchecked;
        }

      }
      else if ((state == FlagEditors.NodeFileKind.Checked))
      {
        // A Checked parent whose children are not all Checked becomes CheckedPartial, so it keeps
        // its checked side. An Unchecked parent with any child not unchecked becomes
        // UncheckedPartial in the same way.
        if (childrenState != ChildrenCheckState.AllChecked)
        {
          newState = FlagEditors.NodeFileKind.CheckedPartial;
        }
      }
      else if ((state == FlagEditors.NodeFileKind.Unchecked))
      {
        if ((childrenState != ChildrenCheckState.AllUnchecked))
        {
          newState = FlagEditors.NodeFileKind.UncheckedPartial;
        }

      }
      else if ((state == FlagEditors.NodeFileKind.UncheckedPartial))
      {
        if ((childrenState == ChildrenCheckState.AllUnchecked))
        {
          newState = FlagEditors.NodeFileKind.Unchecked;
        }

      }
      else if ((state == FlagEditors.NodeFileKind.CheckedPartial))
      {
        if (childrenState == ChildrenCheckState.AllChecked)
        {
          newState = FlagEditors.NodeFileKind.Checked;
        }

      }

      // The image is written only when the state changes, but the query event below is raised
      // either way.
      if ((state != newState))
      {
        IntPtr result;
        result = SetItemImages(item, FlagEditors.NativeMethods.IndexToStateImageMask(((int) newState)), 61440);
      }

      RaiseQueryNodeCheckState(item);
    }

        /// <summary>
        /// The Synchronized accessors lock on the instance, so concurrent add and remove calls
        /// cannot lose a delegate while combining.
        /// </summary>
        public event FolderViewEventHandler QueryNodeCheckState
        {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        queryNodeCheckStateHandler = ((FolderViewEventHandler) (((FolderViewEventHandler) queryNodeCheckStateHandler + value)));
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        queryNodeCheckStateHandler = ((FolderViewEventHandler) (((FolderViewEventHandler) queryNodeCheckStateHandler - value)));
      }

        }

    internal void RaiseQueryNodeCheckState(IntPtr item)
    {
      FOVTreeNode node;
      node = new FOVTreeNode(this, item);
      FolderViewEventArgs args;
      args = new FolderViewEventArgs(node);
      if ((queryNodeCheckStateHandler != null))
      {
        queryNodeCheckStateHandler(this, args);
      }

    }

    /// <summary>
    /// Returns false only for a zero handle. Check or Uncheck on an item already on that side,
    /// partial included, returns at once without touching children or ancestors. Toggle from any
    /// state other than the four checked or unchecked states leaves the state as it is, but still
    /// writes it and runs the propagation below.
    /// </summary>
    internal bool SetNodeCheck(IntPtr item, FlagEditors.CheckAction action)
    {
      if ((item == IntPtr.Zero))
      {
        return false;
      }

      FlagEditors.NodeFileKind state;
      state = ((FlagEditors.NodeFileKind) (GetItemState(item, 61440) >> 12));
      if ((action == FlagEditors.CheckAction.Check))
      {
        if (((state == FlagEditors.NodeFileKind.Checked) | (state == FlagEditors.NodeFileKind.CheckedPartial)))
        {
          return true;
        }

        state = FlagEditors.NodeFileKind.Checked;
      }
      else if ((action == FlagEditors.CheckAction.Uncheck))
      {
        if (((state == FlagEditors.NodeFileKind.Unchecked) | (state == FlagEditors.NodeFileKind.UncheckedPartial)))
        {
          return true;
        }

        state = FlagEditors.NodeFileKind.Unchecked;
      }
      else if ((action == FlagEditors.CheckAction.Toggle))
      {
        if (((state == FlagEditors.NodeFileKind.Unchecked) | (state == FlagEditors.NodeFileKind.UncheckedPartial)))
        {
          state = FlagEditors.NodeFileKind.Checked;
        }
        else if (((state == FlagEditors.NodeFileKind.Checked) | (state == FlagEditors.NodeFileKind.CheckedPartial)))
        {
          state = FlagEditors.NodeFileKind.Unchecked;
        }

      }
      else if ((action == FlagEditors.CheckAction.Refresh))
      {
        // Refresh only re-derives this item from its children and leaves the ancestors as they
        // are.
        UpdateCheckState(item);
        return true;
      }

      IntPtr result;
      result = SetItemImages(item, FlagEditors.NativeMethods.IndexToStateImageMask(((int) state)), 61440);
      // With propagation on, the descendants are forced to match, so the item needs no
      // re-derivation. Without propagation, the item is re-derived from its existing children,
      // which can turn a new Checked into CheckedPartial.
      if ((propagateCheckState))
      {
        SetChildrenCheckState(item, (state == FlagEditors.NodeFileKind.Checked));
      }
      else
      {
        UpdateCheckState(item);
      }

      // Ancestors are updated bottom-up, so each parent reads states its child has already
      // settled.
      while ((item = GetParentItem(item)) != IntPtr.Zero)
      {
        UpdateCheckState(item);
      }

      return true;

    }

    /// <summary>
    /// Returns false when the click hit bit 64 and was handled here, true otherwise. 70 is 64+4+2.
    /// For example, hitFlags 2 only triggers the simulated mouse down and returns true, while
    /// hitFlags 64 triggers both the mouse down and the toggle.
    /// </summary>
    private bool ProcessTreeClick(uint message, FlagEditors.NativePoint point)
    {
      uint hitFlags;
      hitFlags = default(uint);
      IntPtr item;
      item = HitTest(point, ref hitFlags);
      if (((hitFlags & 70) != 0))
      {
        SimulateMouseDown(1048576, point.X, point.Y);
      }

      if (((hitFlags & 64) != 0))
      {
        bool cancel;
        // The check toggle and the AfterSelect event both depend on RaiseBeforeCollapse not
        // cancelling. The method returns false whether or not it was cancelled.
        cancel = RaiseBeforeCollapse(item);
        if ((cancel == false))
        {
          bool changed;
          changed = SetNodeCheck(item, FlagEditors.CheckAction.Toggle);
          RaiseAfterSelect(item);
        }

        return false;
      }

      return true;

    }

    private void HandleTreeMouseDown(uint message, FlagEditors.NativePoint point)
    {
      FlagEditors.HitTestRequest request;
      request = default(FlagEditors.HitTestRequest);
      request.Point = point;
      IntPtr item;
      item = HitTest(ref request);
      // When bit 64 is set, a mouse up and a click are simulated to complete the sequence for that
      // point.
      if (((request.Flags & 64) != 0))
      {
        SimulateMouseUp(1048576, point.X, point.Y);
        SimulateClick();
      }

    }

    /// <summary>
    /// Returns 0 after refreshing the whole tree for an empty ID list, otherwise 1. depth is the
    /// number of item IDs. A one-ID list is relative to the desktop folder. Longer lists are split
    /// into a parent list plus the last ID, and the desktop is bound to the parent folder. For
    /// example, a list of 3 IDs gives a 2-ID parent, and cached nodes at level 2 that match it are
    /// searched for a child with the last ID.
    /// </summary>
    internal unsafe int SynchronizeNodes(IntPtr pidl)
    {
      int depth;
      depth = FlagEditors.ShellApi.GetItemIdCount(pidl);
      FlagEditors.ResourceHandle info;
      IntPtr relativePidl;
      relativePidl = IntPtr.Zero;
      IntPtr parentPidl;
      parentPidl = IntPtr.Zero;
      FlagEditors.ShellFolder parentFolder;
      parentFolder = null;
      try
      {
        // The finally block still runs on this early return. parentPidl is still IntPtr.Zero, so
        // nothing is freed.
        if ((depth == 0))
        {
          RefreshNodeRecursive(GetRootItem());
          return 0;
        }

        if ((depth == 1))
        {
          relativePidl = pidl;
          parentPidl = FlagEditors.NativeMethods.NullPointer;
          parentFolder = desktopFolder;
        }
        else if ((depth == 2))
        {
            int splitResult = FlagEditors.ShellApi.SplitPidl(ref parentPidl, ref relativePidl, pidl, nodeFactory);
          int bindResult = FlagEditors.ShellApi.BindToObject(desktopFolder, parentPidl, FlagEditors.NativeMethods.NullPointer, ref FlagEditors.NativeMethods.ShellFolderGuid, out parentFolder);
        }
        else
        {
            int splitResult = FlagEditors.ShellApi.SplitPidl(ref parentPidl, ref relativePidl, pidl, nodeFactory);
          int bindResult = FlagEditors.ShellApi.BindToObject(desktopFolder, parentPidl, FlagEditors.NativeMethods.NullPointer, ref FlagEditors.NativeMethods.ShellFolderGuid, out parentFolder);
        }

        ArrayList pending;
        pending = new ArrayList(5);
        IntPtr child;
        IntPtr node;
        FlagEditors.NativeBuffer* nodeInfo;
        IntPtr staleNode;
        IntPtr candidate;
        FlagEditors.NativeBuffer* candidateInfo;
        FlagEditors.NativeBuffer* childInfo;
        IntPtr reloadNode;
        IEnumerator keys;
        // First pass: collect every cached, non-dummy node whose ID list equals pidl. The desktop
        // node is compared using a zero handle with level 0. The nodes are collected first and
        // reloaded only after the key walk ends.
        keys = ((System.Collections.IEnumerable) nodeCache.Keys).GetEnumerator();
        try
        {
          while (keys.MoveNext())
          {
            node = ((IntPtr) keys.Current);
            nodeInfo = ((FlagEditors.NativeBuffer*) (void*) (IntPtr) GetItemData(node));
            if (((IntPtr) nodeInfo != new IntPtr()))
            {
              if ((IsDummyItem(nodeInfo) == false))
              {
                if (IsDesktopItem(nodeInfo))
                {
                  info = new FlagEditors.ResourceHandle(IntPtr.Zero, 0, node);
                }
                else
                {
                  info = new FlagEditors.ResourceHandle((*nodeInfo).Target, FlagEditors.ShellApi.GetItemIdCount((*nodeInfo).Target), node);
                }

                if (((desktopFolder.CompareIDs(0, pidl, info.Handle) == 0) | (((depth == 0) & (info.Kind == 0)))))
                {
                  pending.Add(node);
                }

              }

            }

          }

        }
        finally
        {
          if ((object)keys is IDisposable) ((IDisposable)(object) keys).Dispose();
        }

        IEnumerator items;
        items = pending.GetEnumerator();
        try
        {
          while (items.MoveNext())
          {
            staleNode = ((IntPtr) items.Current);
            LoadNodeChildren(staleNode);
          }

        }
        finally
        {
          if ((object)items is IDisposable) ((IDisposable)(object) items).Dispose();
        }

        // Second pass: exact matches are queued again. Nodes one level above the target, whose ID
        // list equals parentPidl (or, for a one-ID list, the desktop node with a zero handle), are
        // searched for the child whose relative ID equals the last ID.
        pending.Clear();
        keys = ((System.Collections.IEnumerable) nodeCache.Keys).GetEnumerator();
        try
        {
          while (keys.MoveNext())
          {
            candidate = ((IntPtr) keys.Current);
            candidateInfo = ((FlagEditors.NativeBuffer*) (void*) (IntPtr) GetItemData(candidate));
            if (((IntPtr) candidateInfo != new IntPtr()))
            {
              if ((IsDummyItem(candidateInfo) == false))
              {
                if (IsDesktopItem(candidateInfo))
                {
                  info = new FlagEditors.ResourceHandle(IntPtr.Zero, 0, candidate);
                }
                else
                {
                  info = new FlagEditors.ResourceHandle((*candidateInfo).Target, FlagEditors.ShellApi.GetItemIdCount((*candidateInfo).Target), candidate);
                }

                if (((desktopFolder.CompareIDs(0, pidl, info.Handle) == 0) | (((depth == 0) & (info.Kind == 0)))))
                {
                  pending.Add(candidate);
                }
                else if ((info.Kind + 1 == depth))
                {
                  if ((((info.Handle == IntPtr.Zero) && (parentPidl == IntPtr.Zero)) || (desktopFolder.CompareIDs(0, parentPidl, info.Handle) == 0)))
                  {
                    child = GetChildItem(info.Reserved);
                    while (child != FlagEditors.NativeMethods.NullPointer)
                    {
                      childInfo = ((FlagEditors.NativeBuffer*) (void*) (IntPtr) GetItemData(child));
                      if ((((IntPtr) childInfo != new IntPtr()) && (IsDummyItem(childInfo) == false) && (parentFolder.CompareIDs(0, relativePidl, (*childInfo).Source) == 0)))
                      {
                        break;
                      }

                      child = GetNextSiblingItem(child);
                    }

                    // The matching child is queued only if it has no children yet. If no child
                    // matches, child ends as zero and nothing is queued.
                    if (!((child == IntPtr.Zero)))
                    {
                      if (!((GetChildItem(child) != IntPtr.Zero)))
                      {
                        pending.Add(child);
                      }

                    }

                  }

                }

              }

            }

          }

        }
        finally
        {
          if ((object)keys is IDisposable) ((IDisposable)(object) keys).Dispose();
        }

        items = pending.GetEnumerator();
        try
        {
          while (items.MoveNext())
          {
            reloadNode = ((IntPtr) items.Current);
            LoadNodeChildren(reloadNode);
          }

        }
        finally
        {
          if ((object)items is IDisposable) ((IDisposable)(object) items).Dispose();
        }

      }
      finally
      {
        // parentPidl was allocated through nodeFactory by SplitPidl for lists of two or more IDs,
        // so it is freed here when non-zero. The folder reference is dropped either way.
        if ((depth == 2))
        {
          parentFolder = null;
          if (parentPidl != IntPtr.Zero) nodeFactory.Free(parentPidl);
        }
        else
        {
          parentFolder = null;
          if (parentPidl != IntPtr.Zero) nodeFactory.Free(parentPidl);
        }

      }

      return 1;

    }

    }
}
