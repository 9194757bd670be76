/*
 * Adapts an arbitrary object to the IShellFolder, IEnumIdList and IIdSource interfaces by
 * forwarding calls through reflection. Each forwarding method looks up a target method by a name
 * read from StringResources, packs its arguments into an object array, invokes it and casts the
 * result to an int status. Any exception, including the one raised when the lookup yields null, is
 * caught and turned into NativeMethods.MinValuePlusEight. EnumObjects wraps the interface pointer
 * it gets back in an EnumIdListProxy, so enumeration is forwarded reflectively as well.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using LogicNP.ShComboBoxControl;

namespace ComInterop
{
	class ComProxy : IShellFolder
	{
		internal object target;

		internal ComProxy(object target)
		{
			this.target = target;
		}

		/// <summary>
		/// Walks from the object's runtime type up through each base type and returns the first
		/// public or non-public instance method with that name, or null if none has it. The walk
		/// reaches private methods declared on base types, which one GetMethod call on the derived
		/// type does not return; a null object throws.
		/// </summary>
		internal static MethodInfo FindMethod(string szMethodName, object UnderlyingObject)
		{
			MethodInfo method = null;
			Type type = UnderlyingObject.GetType();
			while ((method == null) && ((type != null)))
			{
				method = type.GetMethod(szMethodName,
					BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if (method != null)
					break;
				type = type.BaseType;
			}
			return method;
		}

		public int ParseDisplayName(IntPtr handle, IntPtr param1, IntPtr param2, IntPtr param3, IntPtr param4, IntPtr param5)
		{
			try
			{
				MethodInfo pMethod = FindMethod(StringResources.ReadString(7631), target);
				object[] Params = { handle, param1, param2, param3, param4, param5 };
				// A null MethodInfo, an exception inside the target (wrapped by Invoke) or a
				// non-int result all throw here and land in the catch.
				return (int)pMethod.Invoke(target, Params);
			}
			catch
			{
				return NativeMethods.MinValuePlusEight;
			}
		}

		public unsafe int EnumObjects(IntPtr handle, ItemOptions options, out IEnumIdList enumerator)
		{
			enumerator = null;
			try
			{
				MethodInfo pMethod = FindMethod(StringResources.ReadString(7672), target);
				IntPtr ppv = IntPtr.Zero;
				// The address of the local ppv goes to the target as an IntPtr, so the target
				// writes the interface pointer straight into it during this synchronous call.
				object[] Params = { handle, options, (IntPtr)(&ppv) };
				int i = (int)pMethod.Invoke(target, Params);

				if (ppv != IntPtr.Zero)
				{
					// The wrapper from GetObjectForIUnknown keeps its own reference, so Release
					// balances the one handed back through ppv; a zero ppv leaves enumerator null.
					enumerator = new EnumIdListProxy(Marshal.GetObjectForIUnknown(ppv));
					Marshal.Release(ppv);
				}

				return i;
			}
			catch
			{
				return NativeMethods.MinValuePlusEight;
			}
		}

		public unsafe int BindToObject(IntPtr owner, IntPtr pidl, ref Guid riid, IntPtr* ppv)
		{
			try
			{
				MethodInfo pMethod = FindMethod(StringResources.ReadString(7703), target);
				object[] Params = { owner, pidl, riid, (IntPtr)ppv };
				return (int)pMethod.Invoke(target, Params);
			}
			catch
			{
				return NativeMethods.MinValuePlusEight;
			}
		}

		public int BindToStorage(IntPtr owner, IntPtr pidl, ref Guid riid, out IntPtr ppv)
		{
			// Storage binding does not reach the target: the out pointer is cleared and
			// MinValuePlusOne returned at once.
			ppv = IntPtr.Zero;
			return NativeMethods.MinValuePlusOne;
		}

		public int CompareIDs(int pointer, IntPtr first, IntPtr last)
		{
			try
			{
				MethodInfo pMethod = FindMethod(StringResources.ReadString(7736), target);
				object[] Params = { pointer, first, last };
				return (int)pMethod.Invoke(target, Params);
			}
			catch
			{
				return NativeMethods.MinValuePlusEight;
			}
		}

		public int CreateViewObject(IntPtr window, ref Guid riid, ref IntPtr ppv)
		{
			return NativeMethods.MinValuePlusOne;
		}

		public unsafe int GetAttributesOf(uint count, IntPtr owner, ref ItemAttributes attributes)
		{
			try
			{
				MethodInfo pMethod = FindMethod(StringResources.ReadString(7765), target);
				// The ref attributes are copied to a local whose address the target can read and
				// overwrite; the result is copied back only if Invoke returns, so on an exception
				// the caller's value stays as it was.
				int attribs = (int)attributes;
				object[] Params = { count, owner, (IntPtr)(&attribs) };
				int i = (int)pMethod.Invoke(target, Params);

				attributes = (ItemAttributes)attribs;

				return i;
			}
			catch
			{
				return NativeMethods.MinValuePlusEight;
			}
		}

		public unsafe int GetUIObjectOf(IntPtr window, uint count, IntPtr* pidls, ref Guid riid, IntPtr reserved, IntPtr* ppv)
		{
			try
			{
				MethodInfo pMethod = FindMethod(StringResources.ReadString(7804), target);
				object[] Params = { window, count, (IntPtr)pidls, riid, reserved, (IntPtr)ppv };
				return (int)pMethod.Invoke(target, Params);
			}
			catch
			{
				return NativeMethods.MinValuePlusEight;
			}
		}

		public int GetDisplayNameOf(IntPtr owner, int id, IntPtr value)
		{
			try
			{
				MethodInfo pMethod = FindMethod(StringResources.ReadString(7839), target);
				object[] Params = { owner, id, value };
				return (int)pMethod.Invoke(target, Params);
			}
			catch
			{
				return NativeMethods.MinValuePlusEight;
			}
		}

		public int SetNameOf(IntPtr handle, IntPtr owner, string name, int id, IntPtr result)
		{
			try
			{
				MethodInfo pMethod = FindMethod(StringResources.ReadString(7880), target);
				object[] Params = { handle, owner, name, id, result };
				return (int)pMethod.Invoke(target, Params);
			}
			catch
			{
				return NativeMethods.MinValuePlusEight;
			}
		}
	}

	class EnumIdListProxy : IEnumIdList
	{
		private object target;

		internal EnumIdListProxy(object target)
		{
			this.target = target;
		}

		unsafe int IEnumIdList.Next(uint count, IntPtr* items, IntPtr fetched)
		{
			try
			{
				MethodInfo pMethod = ComProxy.FindMethod(StringResources.ReadString(7907), target);
				// Unlike the ComProxy methods, a missing method here is caught explicitly and
				// answered with MinValuePlusOne rather than falling into the catch.
				if (pMethod == null)
					return NativeMethods.MinValuePlusOne;

				object[] Params = { count, (IntPtr)items, fetched };
				return (int)pMethod.Invoke(target, Params);
			}
			catch
			{
				return NativeMethods.MinValuePlusEight;
			}
		}

		void IEnumIdList.Skip(uint count)
		{
		}

		void IEnumIdList.Reset()
		{
		}

		void IEnumIdList.Clone(out IEnumIdList clone)
		{
			clone = null;
		}
	}

	/// <summary>
	/// Forwards IIdSource calls in the same reflective way, passing the raw pointers as IntPtr so
	/// the target writes results through them.
	/// </summary>
	class ShellItemProxy : IIdSource
	{
		private object target;

		internal ShellItemProxy(object target)
		{
			this.target = target;
		}

		unsafe int IIdSource.GetInfoTip(uint index, IntPtr* id)
		{
			try
			{
				MethodInfo pMethod = ComProxy.FindMethod(StringResources.ReadString(7924), target);
				object[] Params = { index, (IntPtr)id };
				return (int)pMethod.Invoke(target, Params);
			}
			catch
			{
				return NativeMethods.MinValuePlusEight;
			}
		}

		unsafe int IIdSource.GetInfoFlags(uint* id)
		{
			try
			{
				MethodInfo pMethod = ComProxy.FindMethod(StringResources.ReadString(7953), target);
				object[] Params = { (IntPtr)id };
				return (int)pMethod.Invoke(target, Params);
			}
			catch
			{
				return NativeMethods.MinValuePlusEight;
			}
		}
	}
}
