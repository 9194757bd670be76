/*
 * Five enumerators walk the nodes of a FolderView control. Each one is its own IEnumerable, so
 * GetEnumerator returns the same object and a foreach shares one cursor with any other use of it.
 * On the first call MoveNext fetches the first node, tracked by isFirst, and later calls step on
 * from there. A null node ends the walk. Current throws until MoveNext has found a node, and again
 * after the end or after Reset. Four enumerators ask the control for each step, while
 * ChildNodeEnumerator follows sibling links from a parent node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using LogicNP.FolderViewControl;

#pragma warning disable 419

namespace App
{
/// <summary>
/// Walks nodes using FindFirstCheckedNode and then FindNextCheckedNode.
/// </summary>
internal class FirstLevelEnumerator : IEnumerable, IEnumerator
{
   private FolderView control;
   internal FirstLevelEnumerator(FolderView control)
   {
      this.control = control;
      // isFirst makes the first MoveNext start the walk rather than step on from a previous node.
      isFirst = true;
   }
   object IEnumerator.Current
   {

      get
      {
         // A null node means there is no node yet: before the first MoveNext, after the walk has
         // ended, or after Reset.
         if (current == null)
            throw new InvalidOperationException();
         return this.current;
      }
   }

   bool IEnumerator.MoveNext()
   {
      if (isFirst)
      {
         current = control.FindFirstCheckedNode();
         isFirst = false;
      }
      else
      {
         // No position is passed, so the control keeps track of how far the walk has gone, not
         // this object.
         current = control.FindNextCheckedNode();
      }
      return !(current == null);
   }

   void IEnumerator.Reset()
   {
      isFirst = true;
      current = null;
   }
   /// <summary>
   /// Returns itself, so a second foreach over the same instance carries on from where the first
   /// stopped unless Reset is called in between.
   /// </summary>
   IEnumerator IEnumerable.GetEnumerator()
   {
      return this;
   }
   private LogicNP.FolderViewControl.FOVTreeNode current;
   private bool isFirst;
}
internal class VisibleNodeEnumerator : IEnumerable, IEnumerator
{
   private FolderView control;
   internal VisibleNodeEnumerator(FolderView control)
   {
      this.control = control;
      isFirst = true;
   }
   object IEnumerator.Current
   {

      get
      {
         if (current == null)
            throw new InvalidOperationException();
         return this.current;
      }
   }

   /// <summary>
   /// Walks visible items by native handle and wraps each one in an FOVTreeNode. The walk ends on a
   /// zero handle or on the first node whose IsVisible is false.
   /// </summary>
   bool IEnumerator.MoveNext()
   {
      if (isFirst)
      {
         isFirst = false;
         IntPtr handle = control.GetFirstVisibleItem();
         if (handle != IntPtr.Zero)
         {
            current = new FOVTreeNode(control, handle);
            if (!current.IsVisible)
               current = null;
         }
         else
            current = null;
      }
      else
      {
         // Once current is null the walk stays ended, and later calls return false without asking
         // the control again.
         if (current != null)
         {
            // The next handle is found from the current node's handle, so this object holds the
            // position itself.
            IntPtr handle = control.GetNextVisibleItem(current.NodeHandle);
            if (handle != IntPtr.Zero)
            {
               current = new FOVTreeNode(control, handle);
               if (!current.IsVisible)
                  current = null;
            }
            else
               current = null;
         }
      }
      return !(current == null);
   }

   void IEnumerator.Reset()
   {
      isFirst = true;
      current = null;
   }
   IEnumerator IEnumerable.GetEnumerator()
   {
      return this;
   }
   private LogicNP.FolderViewControl.FOVTreeNode current;
   private bool isFirst;
}
/// <summary>
/// Steps with GetFirstNode and GetNextNode, and as in FirstLevelEnumerator the control keeps the
/// position.
/// </summary>
internal class SelectedNodeEnumerator : IEnumerable, IEnumerator
{
   private FolderView control;
   internal SelectedNodeEnumerator(FolderView control)
   {
      this.control = control;
      isFirst = true;
   }
   object IEnumerator.Current
   {

      get
      {
         if (current == null)
            throw new InvalidOperationException();
         return this.current;
      }
   }

   bool IEnumerator.MoveNext()
   {
      if (isFirst)
      {
         current = control.GetFirstNode();
         isFirst = false;
      }
      else
      {
         current = control.GetNextNode();
      }
      return !(current == null);
   }

   void IEnumerator.Reset()
   {
      isFirst = true;
      current = null;
   }
   IEnumerator IEnumerable.GetEnumerator()
   {
      return this;
   }
   private LogicNP.FolderViewControl.FOVTreeNode current;
   private bool isFirst;
}
/// <summary>
/// Uses the same GetFirstNode and GetNextNode calls, with the position held by the control.
/// </summary>
internal class CheckedNodeEnumerator : IEnumerable, IEnumerator
{
   private FolderView control;
   internal CheckedNodeEnumerator(FolderView control)
   {
      this.control = control;
      isFirst = true;
   }
   object IEnumerator.Current
   {

      get
      {
         if (current == null)
            throw new InvalidOperationException();
         return this.current;
      }
   }

   bool IEnumerator.MoveNext()
   {
      if (isFirst)
      {
         current = control.GetFirstNode();
         isFirst = false;
      }
      else
      {
         current = control.GetNextNode();
      }
      return !(current == null);
   }

   void IEnumerator.Reset()
   {
      isFirst = true;
      current = null;
   }
   IEnumerator IEnumerable.GetEnumerator()
   {
      return this;
   }
   private LogicNP.FolderViewControl.FOVTreeNode current;
   private bool isFirst;
}
internal class ChildNodeEnumerator : IEnumerable, IEnumerator
{
   private LogicNP.FolderViewControl.FOVTreeNode parentNode;
   /// <summary>
   /// childOption is passed unchanged to GetChild on the first MoveNext.
   /// </summary>
   internal ChildNodeEnumerator(LogicNP.FolderViewControl.FOVTreeNode parentNode, bool childOption)
   {
      this.parentNode = parentNode;
      isFirst = true;
      this.childOption = childOption;
   }
   object IEnumerator.Current
   {

      get
      {
         if (current == null)
            throw new InvalidOperationException();
         return this.current;
      }
   }

   bool IEnumerator.MoveNext()
   {
      if (isFirst)
      {
         current = parentNode.GetChild(childOption);
         isFirst = false;
      }
      else
      {
         // After the last sibling current stays null, so further calls keep returning false.
         if (current != null)
            current = current.NextSibling;
      }
      return !(current == null);
   }

   void IEnumerator.Reset()
   {
      isFirst = true;
      current = null;
   }
   IEnumerator IEnumerable.GetEnumerator()
   {
      return this;
   }
   private LogicNP.FolderViewControl.FOVTreeNode current;
   private bool childOption;
   private bool isFirst;
}
}
