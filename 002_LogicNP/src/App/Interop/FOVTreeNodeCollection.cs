/*
 * Three cursors over a FolderView's nodes. Each is its own enumerable and uses a first flag, so
 * the first MoveNext fetches a starting node and later calls step on from it.
 * VisibleNodeEnumerator follows the view's visible-item handles, AllNodeEnumerator goes forward
 * with GetFirstNode and GetNextNode, and ReverseNodeEnumerator goes backward with GetLastNode and
 * GetPreviousNode. Because GetEnumerator returns the same instance, a second foreach over one
 * object does not start again unless Reset is called.
 */
using System;
using System.Collections;
using LogicNP.FolderViewControl;

namespace App.Interop
{
	/// <summary>
	/// Enumerates the visible nodes of the folder view
	/// </summary>
	internal class VisibleNodeEnumerator : IEnumerable, IEnumerator
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="folder">folder view</param>
		internal VisibleNodeEnumerator(FolderView folder)
		{
			this.folder = folder;
			first = true;
		}

		#region IEnumerator Members

		/// <summary>
		/// Returns the current object
		/// </summary>
		object IEnumerator.Current
		{
			get 
			{
				// Before the first MoveNext or after the end, node is null and Current throws
				// InvalidOperationException.
				if (node == null)
					throw new System.InvalidOperationException();
				
				return node; 
			}
		}

		/// <summary>
		/// Move to the next visible node
		/// </summary>
		bool IEnumerator.MoveNext()
		{
			// Every handle is wrapped in a new FOVTreeNode; a node whose IsVisible is false ends
			// the walk instead of being skipped.
			if (first) {
				first = false;
				IntPtr item = folder.GetFirstVisibleItem();
				if (item != IntPtr.Zero) {
					node = new FOVTreeNode(folder, item);
					if (!node.IsVisible)
						node = null;
				}
				else
					node = null;
			}
			else if (node != null) {
				IntPtr item = folder.GetNextVisibleItem(node.NodeHandle);
				if (item != IntPtr.Zero) {
					node = new FOVTreeNode(folder, item);
					if (!node.IsVisible)
						node = null;
				}
				else
					node = null;
			}
			
			return (node != null);
		}

		/// <summary>
		/// Resets the enumerator
		/// </summary>
		void IEnumerator.Reset()
		{
			first		= true;
			node		= null;
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns the enumerator
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this;
		}

		#endregion
			
		#region Private
		private FolderView	folder;
		private FOVTreeNode	node;
		private bool		first;
		#endregion
	}


	/// <summary>
	/// Enumerates all nodes in the FOVTreeNode collection
	/// </summary>
	internal class AllNodeEnumerator : IEnumerable, IEnumerator
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="folder">folder view</param>
		internal AllNodeEnumerator(FolderView folder)
		{
			this.folder = folder;
			first = true;
		}

		#region IEnumerator Members

		/// <summary>
		/// Returns the current object
		/// </summary>
		object IEnumerator.Current
		{
			get 
			{
				if (node == null)
					throw new System.InvalidOperationException();
				
				return node; 
			}
		}

		/// <summary>
		/// Move to the next node
		/// </summary>
		bool IEnumerator.MoveNext()
		{
			// GetNextNode takes no argument, so after the first node the position is kept by the
			// folder view and not by this object.
			if (first) {
				node = folder.GetFirstNode();
				first = false;
			}
			else
				node = folder.GetNextNode();
			
			return (node != null);
		}

		/// <summary>
		/// Resets the enumerator
		/// </summary>
		void IEnumerator.Reset()
		{
			first		= true;
			node		= null;
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns the enumerator
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this;
		}

		#endregion
			
		#region Private
		private FolderView	folder;
		private FOVTreeNode	node;
		private bool		first;
		#endregion
	}


	/// <summary>
	/// Enumerates all nodes in the collection in reverse order
	/// </summary>
	internal class ReverseNodeEnumerator : IEnumerable, IEnumerator
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="folder">folder view</param>
		internal ReverseNodeEnumerator(FolderView folder)
		{
			this.folder = folder;
			first = true;
		}

		#region IEnumerator Members

		/// <summary>
		/// Returns the current object
		/// </summary>
		object IEnumerator.Current
		{
			get 
			{
				if (node == null)
					throw new System.InvalidOperationException();
				
				return node; 
			}
		}

		/// <summary>
		/// Move to the previous node
		/// </summary>
		bool IEnumerator.MoveNext()
		{
			// Mirrors AllNodeEnumerator from the last node backward, and a null node marks the
			// end.
			if (first) {
				node = folder.GetLastNode();
				first = false;
			}
			else
				node = folder.GetPreviousNode();
			
			return (node != null);
		}

		/// <summary>
		/// Resets the enumerator
		/// </summary>
		void IEnumerator.Reset()
		{
			first		= true;
			node		= null;
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns the enumerator
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this;
		}

		#endregion
			
		#region Private
		private FolderView	folder;
		private FOVTreeNode	node;
		private bool		first;
		#endregion
	}
}
