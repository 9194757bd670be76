/*
 * Walks the children of one tree node. The first MoveNext asks the parent for a child through
 * GetChild, passing enumAllDescendants, and each later call steps to that node's NextSibling until
 * it is null. GetEnumerator returns the instance itself, so each object holds one cursor and needs
 * Reset before it is walked again.
 */
using System;
using System.Collections;
using LogicNP.FolderViewControl;

namespace App.Interop
{
	/// <summary>
	/// Enumerates nodes at a certain level in the tree
	/// </summary>
	internal class ChildNodeEnumerator : IEnumerable, IEnumerator
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parentNode">parent node</param>
		/// <param name="enumAllDescendants">whether to enumerate all descendants</param>
		internal ChildNodeEnumerator(FOVTreeNode parentNode, bool enumAllDescendants)
		{
			this.parentNode = parentNode;
			first = true;
			this.enumAllDescendants = enumAllDescendants;
		}

		#region IEnumerator Members

		/// <summary>
		/// Returns the current object
		/// </summary>
		object IEnumerator.Current
		{
			get 
			{
				// node is null before the first MoveNext and after the last one, so Current throws
				// in both cases.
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
			if (first) {
				node = (FOVTreeNode)parentNode.GetChild(enumAllDescendants);
				first = false;
			}
			else if (node != null)
				node = (FOVTreeNode)node.NextSibling;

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
		private FOVTreeNode	parentNode;
		private FOVTreeNode	node;
		private bool		enumAllDescendants;
		private bool		first;
		#endregion
	}
}
