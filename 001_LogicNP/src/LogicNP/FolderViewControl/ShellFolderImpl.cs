/*
 * Adapts shell folder and ID-list enumerator objects that lack the current interfaces by calling
 * same-named methods with an Impl suffix through reflection. Each member packs its arguments into
 * an object array, invokes the found method on the wrapped object and returns its integer result.
 * Any exception, including one from a missing method, becomes E_FAIL. Members with no counterpart
 * to look up return E_NOTIMPL or do nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

namespace LogicNP.FolderViewControl {
	internal class ShellFolderImpl : IShellFolder {
		internal Object o;

		/// <summary>
		/// Searches the object's type and then each base type for an instance method of that name,
		/// public or not, and returns the first match or null.
		/// </summary>
		internal static MethodInfo GetMethod( String name, Object o ) {
			MethodInfo m = null;
			for ( Type t = o.GetType(); t != null; t = t.BaseType ) {
				m = t.GetMethod( name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
				if ( m != null )
					break;
			}
			return m;
		}

		internal ShellFolderImpl( Object o ) {
			this.o = o;
		}

		int IShellFolder.ParseDisplayName( IntPtr hwnd, IntPtr pbc, IntPtr pwszDisplayName, IntPtr pchEaten, IntPtr ppidl, IntPtr attrs ) {
			try {
				MethodInfo m = GetMethod( "ParseDisplayNameImpl", o );
				Object [] args = new Object[] { hwnd, pbc, pwszDisplayName, pchEaten, ppidl, attrs };
				// A missing method leaves m null, and the exception that follows is caught and
				// reported as E_FAIL.
				return (int) m.Invoke( o, args );
			} catch {
			}
			return Win32.E_FAIL;
		}

		unsafe int IShellFolder.EnumObjects ( IntPtr hwnd, ChildrenType grfFlags, out IEnumIDList ppenumIDList ) {
			ppenumIDList = null;
			try {
				MethodInfo m = GetMethod( "EnumObjectsImpl", o);
				IntPtr pv = IntPtr.Zero;
				Object [] args = new Object[] {hwnd, grfFlags, (IntPtr) (&pv) };
				int res = (int) m.Invoke( o, args );
				// The enumerator returned through pv is wrapped in EnumIDListImpl, so its calls
				// also go through reflection.
				if ( pv != IntPtr.Zero ) {
					ppenumIDList = new EnumIDListImpl( Marshal.GetObjectForIUnknown( pv ) );
					Marshal.Release( pv );
				}
				return res;
			} catch {
			}
			return Win32.E_FAIL;
		}

		unsafe int IShellFolder.BindToObject( IntPtr pidl, IntPtr pbc, [In] ref Guid riid, IntPtr* ppv ) { 
			try {
				MethodInfo m = GetMethod( "BindToObjectImpl", o );
				// riid is boxed into the array, so any change the callee makes to it is not copied
				// back.
				Object [] args = new Object[] { pidl, pbc, riid, (IntPtr)ppv };
				return (int) m.Invoke( o, args );
			} catch {
			}
			return Win32.E_FAIL;
		}

		int IShellFolder.BindToStorage( IntPtr pidl, IntPtr pbc, [In] ref Guid riid, out IntPtr ppv ) { 
			ppv = IntPtr.Zero; 
			return Win32.E_NOTIMPL;
		}

		int IShellFolder.CompareIDs( int lParam, IntPtr pidl1, IntPtr pidl2 ) {
			try {
				MethodInfo m = GetMethod( "CompareIDsImpl", o );
				Object [] args = new Object[] { lParam, pidl1, pidl2 };
				return (int) m.Invoke( o, args );
			} catch {
			}
			return Win32.E_FAIL;
		}

		int IShellFolder.CreateViewObject( IntPtr hwndOwner, ref Guid riid, ref IntPtr ppv ) {
			return Win32.E_NOTIMPL;
		}

		unsafe int IShellFolder.GetAttributesOf( uint cidl, IntPtr pidl, ref NodeAttributes rgfInOut) {
			try {
				MethodInfo m = GetMethod( "GetAttributesOfImpl", o );
				// The attribute flags go by address through a local int and are copied back to
				// rgfInOut after the call, so the callee can both read and update them.
				int t = (int) rgfInOut;
				Object [] args = new Object[] { cidl, pidl, (IntPtr) (&t) };
				int res = (int) m.Invoke( o, args );
				rgfInOut = (NodeAttributes) t;
				return res;
			} catch {
			}
			return Win32.E_FAIL;
		}

		unsafe int IShellFolder.GetUIObjectOf( IntPtr hwndOwner, uint cidl, IntPtr* apidl, [In] ref Guid riid, IntPtr rgfReserved, IntPtr* ppv ) {
			try {
				MethodInfo m = GetMethod( "GetUIObjectOfImpl", o);
				Object [] args = new Object[] { hwndOwner, cidl, (IntPtr)apidl, riid, rgfReserved, (IntPtr)ppv };
				return (int) m.Invoke( o, args );
			} catch {
			}
			return Win32.E_FAIL;
		}

		int IShellFolder.GetDisplayNameOf( IntPtr pidl, int uFlags, IntPtr pName ) {
			try {
				MethodInfo m = GetMethod( "GetDisplayNameOfImpl", o );
				Object [] args = new Object[] { pidl, uFlags, pName };
				return (int) m.Invoke( o, args );
			} catch {
			}
			return Win32.E_FAIL;
		}

		int IShellFolder.SetNameOf( IntPtr hwnd, IntPtr pidl, String pszName, int uFlags, IntPtr ppidlOut ) {
			try {
				MethodInfo m = GetMethod( "SetNameOfImpl", o );
				Object [] args = new Object[] { hwnd, pidl, pszName, uFlags, ppidlOut };
				return (int) m.Invoke( o, args );
			} catch {
			}
			return Win32.E_FAIL;
		}
	}

	internal class EnumIDListImpl : IEnumIDList {
		private Object o;

		internal EnumIDListImpl( Object o ) {
			this.o = o;
		}

		/// <summary>
		/// Unlike the folder wrapper, a missing NextImpl returns E_NOTIMPL instead of failing.
		/// </summary>
		unsafe int IEnumIDList.Next (uint celt, IntPtr* rgelt, IntPtr pceltFetched) {
			try {
				MethodInfo m = ShellFolderImpl.GetMethod( "NextImpl", o );
				if ( m != null ) {
					Object [] args = new Object[] {celt, (IntPtr)rgelt, pceltFetched};
					return (int) m.Invoke( o, args );
				} else {
					return Win32.E_NOTIMPL;
				}
			} catch {
			}
			return Win32.E_FAIL;
		}

		/// <summary>
		/// Skip, Reset and Clone do nothing here, and Clone always yields null.
		/// </summary>
		void IEnumIDList.Skip (uint celt) {
		}

		void IEnumIDList.Reset () {}

		void IEnumIDList.Clone (out IEnumIDList ppenum) {
			ppenum = null;
		}
	}
}
