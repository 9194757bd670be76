using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Reflection;
using LogicNP.ShellObjects;

using System;
using System.Runtime.InteropServices;

namespace App.Interop
{
	/// <summary>
	/// Used to notify the application when a second instance of the application is started.
	/// </summary>
	[LicenseProvider(typeof(TrialLicenseProvider))]
	[Description("Get notified when a second instance of your application is started and optionally prevent it from running.")]
	[Designer("LogicNP.ShellObjects.Design.ShellLinkDesigner, LogicNP.ShellObjects.Design")]
	internal class SingleInstanceApplication : Component
	{
		internal static Mutex InstanceMutex;
		internal static string ApplicationKey;
		internal static InstanceListenerWindow ListenerWindow;

		static SingleInstanceApplication()
		{
ApplicationKey = GetDefaultApplicationKey();		}

		public SingleInstanceApplication()
		{
		}

		/// <summary>
		/// Name to use for the single instance named mutex and for finding the
		/// running instance. By default this is the full name of the entry assembly.
		/// </summary>
		public static string ApplicationId
		{
			get
			{return ApplicationKey;}
			set
			{ApplicationKey = value;}
		}

		/// <summary><see cref="ApplicationId" /></summary>
		private static string GetDefaultApplicationKey() {
			Assembly entryAssembly = Assembly.GetEntryAssembly();
			if (entryAssembly != null) return entryAssembly.GetName().FullName;
			return System.Guid.NewGuid().ToString(StringTable.ReadString(1484));
		}

		public static void ReleaseResources() {
			if(InstanceMutex != null) InstanceMutex.Close();
			if(ListenerWindow != null) ListenerWindow.DestroyHandle();
		}

		/// <summary>
		/// Registers this process as the running instance, or else sends an object
		/// to the instance that is already running.
		/// </summary>
		/// <param name="argument">An object to send with the new instance event</param>
		/// <returns>True if this is the first instance or the running instance
		/// answered with a nonzero result, false otherwise.</returns>
		public static bool TryRegisterInstance(object argument) {
			InstanceMutex = new Mutex(false, ApplicationKey);
			if(InstanceMutex.WaitOne(1, true)) {
				ListenerWindow = new InstanceListenerWindow();
				return true;
			}
			else {
				IntPtr window = NativeMethods.FindWindow(null, ApplicationKey);
				if(window != IntPtr.Zero) {
					GCHandle handle = new GCHandle();
					try {
						HandleRecord record = new HandleRecord();
						if(argument != null) {
							byte[] data;
							data = Serialize2(argument);
							handle = GCHandle.Alloc(data, GCHandleType.Pinned);
							record.Target = IntPtr.Zero;
							record.Mode = data.Length;
							record.Extra = handle.AddrOfPinnedObject();
						}
						int result = NativeMethods.SendMessage(window, 74, IntPtr.Zero, ref record);
						return result != 0;
					}
					finally {
						if(handle.IsAllocated) handle.Free();
					}
				}
				else return false;
			}
		}

		internal static object Deserialize2(byte[] buffer) {
			MemoryStream stream = new MemoryStream(buffer);
			try {
				return new BinaryFormatter().Deserialize(stream);
			}
			finally {
				if(stream != null) ((IDisposable)stream).Dispose();
			}
		}

		internal static byte[] Serialize2(object value) {
			MemoryStream stream = new MemoryStream();
			try {
				new BinaryFormatter().Serialize(stream, value);
				return stream.ToArray();
			}
			finally {
				if(stream != null) ((IDisposable)stream).Dispose();
			}
		}

		/// <summary>Raised when another instance of the program is run.</summary>
		public static event NewInstanceEventHandler NewInstance {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				newInstanceHandler = (NewInstanceEventHandler)Delegate.Combine(newInstanceHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				newInstanceHandler = (NewInstanceEventHandler)Delegate.Remove(newInstanceHandler, value);
			}
		}

		protected internal static bool OnNewInstance(NewInstanceEventArgs e) {
			if(newInstanceHandler != null) {
				newInstanceHandler(null, e);
				return e.AllowInstance;
			}
			return false;
		}

		private static NewInstanceEventHandler newInstanceHandler;
	}
}
