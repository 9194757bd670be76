/*
 * Adapters for shell objects that come back without the expected COM interface: each member
 * calls the object's method of the same name with an Impl suffix through reflection and returns
 * its result; a missing method or a failure in it gives E_FAIL.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace LogicNP.FileViewControl
{
	internal class ComObjectImpl
	{
		internal object o;

		internal ComObjectImpl(object o)
		{
			this.o = o;
		}

		internal int Invoke(string name, params object[] args)
		{
			try
			{
				for (Type t = o.GetType(); t != null; t = t.BaseType)
				{
					MethodInfo m = t.GetMethod(name + "Impl", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
					if (m != null)
						return (int)m.Invoke(o, args);
				}
			}
			catch
			{
			}
			return Win32.E_FAIL;
		}
	}

	internal class ContextMenuImpl : ComObjectImpl, IContextMenu
	{
		internal ContextMenuImpl(object o) : base(o)
		{
		}

		int IContextMenu.QueryContextMenu(IntPtr hMenu, int indexMenu, int idCmdFirst, int idCmdLast, uint uFlags)
		{
			return Invoke("QueryContextMenu", hMenu, indexMenu, idCmdFirst, idCmdLast, uFlags);
		}

		int IContextMenu.InvokeCommand(IntPtr lpici)
		{
			return Invoke("InvokeCommand", lpici);
		}

		int IContextMenu.GetCommandString(IntPtr idCmd, int uType, IntPtr pwReserved, IntPtr pszName, int cchMax)
		{
			return Invoke("GetCommandString", idCmd, uType, pwReserved, pszName, cchMax);
		}
	}

	internal class ShellFolderImpl : ComObjectImpl, IShellFolder
	{
		internal ShellFolderImpl(object o) : base(o)
		{
		}

		int IShellFolder.ParseDisplayName(IntPtr hwnd, IntPtr pbc, IntPtr pwszDisplayName, IntPtr pchEaten, IntPtr ppidl, IntPtr attrs)
		{
			return Invoke("ParseDisplayName", hwnd, pbc, pwszDisplayName, pchEaten, ppidl, attrs);
		}

		unsafe int IShellFolder.EnumObjects(IntPtr hwnd, ChildrenType grfFlags, out IEnumIDList ppenumIDList)
		{
			IntPtr pv = IntPtr.Zero;
			int hr = Invoke("EnumObjects", hwnd, grfFlags, (IntPtr)(&pv));
			ppenumIDList = pv == IntPtr.Zero ? null : Marshal.GetObjectForIUnknown(pv) as IEnumIDList;
			if (pv != IntPtr.Zero) Marshal.Release(pv);
			return hr;
		}

		unsafe int IShellFolder.BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, IntPtr* ppv)
		{
			return Invoke("BindToObject", pidl, pbc, riid, (IntPtr)ppv);
		}

		unsafe int IShellFolder.BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv)
		{
			IntPtr pv = IntPtr.Zero;
			int hr = Invoke("BindToStorage", pidl, pbc, riid, (IntPtr)(&pv));
			ppv = pv;
			return hr;
		}

		int IShellFolder.CompareIDs(int lParam, IntPtr pidl1, IntPtr pidl2)
		{
			return Invoke("CompareIDs", lParam, pidl1, pidl2);
		}

		unsafe int IShellFolder.CreateViewObject(IntPtr hwndOwner, ref Guid riid, ref IntPtr ppv)
		{
			IntPtr pv = IntPtr.Zero;
			int hr = Invoke("CreateViewObject", hwndOwner, riid, (IntPtr)(&pv));
			ppv = pv;
			return hr;
		}

		unsafe int IShellFolder.GetAttributesOf(uint cidl, IntPtr pidl, ref ItemAttributes rgfInOut)
		{
			ItemAttributes attribs = rgfInOut;
			int hr = Invoke("GetAttributesOf", cidl, pidl, (IntPtr)(&attribs));
			rgfInOut = attribs;
			return hr;
		}

		unsafe int IShellFolder.GetUIObjectOf(IntPtr hwndOwner, uint cidl, IntPtr* apidl, ref Guid riid, IntPtr rgfReserved, IntPtr* ppv)
		{
			return Invoke("GetUIObjectOf", hwndOwner, cidl, (IntPtr)apidl, riid, rgfReserved, (IntPtr)ppv);
		}

		int IShellFolder.GetDisplayNameOf(IntPtr pidl, int uFlags, IntPtr pName)
		{
			return Invoke("GetDisplayNameOf", pidl, uFlags, pName);
		}

		int IShellFolder.SetNameOf(IntPtr hwnd, IntPtr pidl, string pszName, int uFlags, IntPtr ppidlOut)
		{
			return Invoke("SetNameOf", hwnd, pidl, pszName, uFlags, ppidlOut);
		}
	}
}
