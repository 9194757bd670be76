using System ;
using System.Runtime.InteropServices ; 
using System.Windows.Forms ;
using LogicNP.FolderViewControl ;

namespace App.Interop
{
	internal class FolderViewDropSource : IDropSourceNative 
	{
		private const int MK_LBUTTON = 0x0001;
		private const int MK_RBUTTON = 0x0002;
		private const int MK_MBUTTON = 0x0010;
		private const int DRAGDROP_S_DROP = 0x00040100;
		private const int DRAGDROP_S_CANCEL = 0x00040101;
		private const int DRAGDROP_S_USEDEFAULTCURSORS = 0x00040102;

		private FolderView folderView;

		public FolderViewDropSource(FolderView folderView)
		{
			this.folderView = folderView;
		}

		/// Called by OLE during a drag-and-drop operation when we should give the user feedback on the status of the drag-and-drop operation.
		/// In this case, we will use the preset, suggested sets of cursors.
		public int GiveFeedback(int effect) 
		{
			return DRAGDROP_S_USEDEFAULTCURSORS;
		}

		/// Called by OLE during a drag-and-drop operation when the state of the mouse buttons or shift keys has changed
		public int QueryContinueDrag(int fEscapeKey, int grfKeyState) 
		{
			QueryContinueDragEventArgs e = null;

			bool escapePressed = fEscapeKey != 0;

			DragAction action = DragAction.Continue;

			if (escapePressed) 
			{
				action = DragAction.Cancel;
			}
			else if ((grfKeyState & MK_LBUTTON) == 0 &&
					(grfKeyState & MK_RBUTTON) == 0 &&
					(grfKeyState & MK_MBUTTON) == 0 ) 
			{
					action = DragAction.Drop;
			}

			e = new QueryContinueDragEventArgs(grfKeyState, escapePressed, action);

			folderView.RaiseQueryContinueDrag( e ) ;
			
			int retval = 0;

			switch (e.Action) 
			{
				case DragAction.Drop:
					retval = DRAGDROP_S_DROP;
					break;
				case DragAction.Cancel:
					retval = DRAGDROP_S_CANCEL;
					break;
			}

			return retval;
		}

	}//class FolderViewDropSource 

	
}//namespace App.Interop
