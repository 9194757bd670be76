/*
 * Acts as the OLE drop source for drags started by the FileView. The system draws the default
 * cursors. On each poll, the Escape key and the mouse buttons decide between continue, drop and
 * cancel. The FileView can change that choice before it becomes the result code.
 */
using System;
using System.Windows.Forms;


namespace LogicNP.FileViewControl
{
			#region DropSource class

	internal class DropSource:IOleDropSource
	{
		FileView peer;

		public DropSource(FileView peer)
		{
			this.peer = peer;
		}
		public int OleGiveFeedback(int dwEffect)
		{
			// let the system show the default drag cursors
			return Win32.DRAGDROP_S_USEDEFAULTCURSORS;
		}

		public int OleQueryContinueDrag(int fEscapePressed, int grfKeyState)
		{
			QueryContinueDragEventArgs qcdevent = null;
			
			bool escapePressed = (fEscapePressed != 0);
			DragAction action = DragAction.Continue;

			// Escape wins over everything; otherwise, once the left, right and middle buttons are
			// all released, the drag ends with a drop.
			if (escapePressed)
			{
				action = DragAction.Cancel;
			}
			else if (((grfKeyState & 0x0001) == 0) &&	// MK_LBUTTON
					((grfKeyState & 0x0002) == 0) &&	// MK_RBUTTON
					((grfKeyState & 0x0010) == 0))		// MK_MBUTTON
			{
				action = DragAction.Drop;
			}

			qcdevent = new QueryContinueDragEventArgs(grfKeyState, escapePressed, action);

			// the FileView handles the OnQueryContinueDrag notification
			// and may reset the Action property as needed
			peer.OnQueryContinueDragInt(qcdevent);

			switch (qcdevent.Action)
			{
				case DragAction.Drop:
					return Win32.DRAGDROP_S_DROP;
				case DragAction.Cancel:
					return Win32.DRAGDROP_S_CANCEL;
				default:
					return Win32.S_OK;
			}
		}

	}

			#endregion
}
