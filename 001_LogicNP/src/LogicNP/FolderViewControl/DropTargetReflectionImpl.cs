/*
 * Adapts a drop target object that lacks the drop target interface, as ContextMenuImpl does for
 * context menus: each member invokes the same-named method with an Impl suffix (DragEnterImpl,
 * DragOverImpl, DragLeaveImpl, DropImpl) on the wrapped object through reflection, with the
 * effect passed as a pointer, and returns its integer result. Any exception, including one from a
 * missing method, becomes E_FAIL.
 */
using System;
using System.Reflection;

namespace LogicNP.FolderViewControl {
	internal class DropTargetReflectionImpl : IOleDropTarget {
		internal Object o;

		internal DropTargetReflectionImpl( Object o ) {
			this.o = o;
		}

		private int Invoke( String name, Object [] args ) {
			try {
				return (int) ShellFolderImpl.GetMethod( name, o ).Invoke( o, args );
			} catch {
			}
			return Win32.E_FAIL;
		}

		unsafe int IOleDropTarget.ReadSection( IntPtr data, uint keyState, POINT point, uint* effect ) {
			return Invoke( "DragEnterImpl", new Object[] { data, keyState, point, (IntPtr) effect } );
		}

		unsafe int IOleDropTarget.WriteSection( uint keyState, POINT point, uint* effect ) {
			return Invoke( "DragOverImpl", new Object[] { keyState, point, (IntPtr) effect } );
		}

		int IOleDropTarget.Flush() {
			return Invoke( "DragLeaveImpl", new Object[0] );
		}

		unsafe int IOleDropTarget.ReadAll( IntPtr data, uint keyState, POINT point, uint* effect ) {
			return Invoke( "DropImpl", new Object[] { data, keyState, point, (IntPtr) effect } );
		}
	}
}
