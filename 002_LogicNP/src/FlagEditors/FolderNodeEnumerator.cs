using System;
using System.Collections;
using LogicNP.FolderViewControl;


namespace FlagEditors
{
  /// <summary>
  /// Enumerates nodes in the order given by two FolderView calls; it is its own enumerator, so only
  /// one foreach can run at a time.
  /// </summary>
  internal class FolderNodeEnumerator : IEnumerable, IEnumerator
  {
    private FolderView folderView;
    private FOVTreeNode currentNode;
    private bool atStart;

    internal FolderNodeEnumerator(FolderView folderView)
    {
      this.folderView = folderView;
      atStart = true;
    }

    object IEnumerator.Current
    {
      get
      {
        // Null before the first MoveNext and after the sequence ends.
        if (currentNode == null)
          throw new InvalidOperationException();
        return currentNode;
      }
    }

    bool IEnumerator.MoveNext()
    {
      // The first call fetches the starting node; later calls fetch the next one.
      if (atStart)
      {
        currentNode = folderView.GetFirstNode();
        atStart = false;
      }
      else
        currentNode = folderView.GetNextNode();
      return currentNode != null;
    }

    void IEnumerator.Reset()
    {
      atStart = true;
      currentNode = null;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      // Returns this without resetting, so a second enumeration continues from the current
      // position unless Reset is called.
      return (IEnumerator)this;
    }
  }
}
