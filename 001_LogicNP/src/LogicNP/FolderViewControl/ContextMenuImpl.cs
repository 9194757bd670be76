/*
 * Adapts a context menu object that lacks the current interface, as ShellFolderImpl does for
 * folders: each member packs its arguments into an object array and invokes the same-named method
 * with an Impl suffix on the wrapped object through reflection, returning its integer result. Any
 * exception, including one from a missing method, becomes E_FAIL.
 */
using System;
using System.Reflection;

namespace LogicNP.FolderViewControl {
	internal class ContextMenuImpl : IContextMenu {
		internal Object o;

		internal ContextMenuImpl( Object o ) {
			this.o = o;
		}

		private int Invoke( String name, Object [] args ) {
			try {
				MethodInfo m = ShellFolderImpl.GetMethod( name, o );
				return (int) m.Invoke( o, args );
			} catch {
			}
			return Win32.E_FAIL;
		}

		int IContextMenu.QueryContextMenu( IntPtr hMenu, int indexMenu, int idCmdFirst, int idCmdLast, uint uFlags ) {
			return Invoke( "QueryContextMenuImpl", new Object[] { hMenu, indexMenu, idCmdFirst, idCmdLast, uFlags } );
		}

		int IContextMenu.InvokeCommand( IntPtr lpici ) {
			return Invoke( "InvokeCommandImpl", new Object[] { lpici } );
		}

		int IContextMenu.GetCommandString( IntPtr idCmd, int uType, IntPtr pwReserved, IntPtr pszName, int cchMax ) {
			return Invoke( "GetCommandStringImpl", new Object[] { idCmd, uType, pwReserved, pszName, cchMax } );
		}
	}
}
