/*
 * Lets a program detect another running copy of itself and hand that copy an object. The first
 * process to take a mutex named by AppKey creates a hidden window captioned with the same key. A
 * later process finds that window by caption and sends it the serialized object in a WM_COPYDATA
 * message. The message result carries back the NewInstance handlers' verdict. AppKey must be set
 * before NotifyExistingInstance, because both the mutex name and the caption read it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AppBar;
using App.Interop;

namespace LogicNP.ShellObjects
{
	#region Public Classes

	[DescriptionAttribute ("Get notified when a second instance of your application is started and optionally prevent it from running.")]
	[DesignerAttribute ("LogicNP.ShellObjects.Design.ShellLinkDesigner, LogicNP.ShellObjects.Design")]
	[LicenseProvider(typeof(TrialLicenseProvider))]
	public class SingleInstanceComponent : Component
	{
		#region Public Methods

		public static string ApplicationID
		{
			get
			{
				return AppKey;
			}
			set
			{
				AppKey = value;
			}
		}

		/// <summary>
		/// Copies of the same executable share a key built from the entry assembly's full name.
		/// Without an entry assembly, a new 32-hex-digit GUID is made, which differs in every
		/// process.
		/// </summary>
		private static string GetDefaultApplicationID()
		{
			Assembly assembly = Assembly.GetEntryAssembly();

			if (assembly != null)
				return assembly.GetName ().FullName;

			// Not running from within EXE, return UUID.

			Guid guid = Guid.NewGuid();
			return guid.ToString ("N");
		}

		/// <summary>
		/// Releases the mutex handle and message window that NotifyExistingInstance created; either
		/// may still be null.
		/// </summary>
		public static void InstanceExit()
		{
			if (InstanceMutex != null) InstanceMutex.Close();

			if (MessageWindow != null) MessageWindow.DestroyHandle();
		}

		/// <summary>
		/// Returns true when this process took the mutex, or when the existing instance's handlers
		/// allowed it to run. Returns false when they declined or no window with the key exists.
		/// </summary>
		public static bool NotifyExistingInstance(object data)
		{
			InstanceMutex = new Mutex(false, AppKey);

			// Success within 1 ms means no other live process holds the mutex.
			if (InstanceMutex.WaitOne(1, true))
			{
				MessageWindow = new InstanceMessageWindow();

				return true;
			}

			// Second instance is starting. Find existing instance.

			IntPtr hWnd = NativeMethods.FindWindow(null, AppKey);

			if(hWnd != IntPtr.Zero)
			{
				GCHandle bufferHandle = new GCHandle();

				try
				{
					HandleRecord message = new HandleRecord();

					if (data == null)
					{
						message.Mode = 0;
					}
					else
					{
						byte[] buffer = SerializeData (data);
						// Pinned so the address in Extra stays fixed while the receiver copies
						// from it. SendMessage blocks until the receiver returns, so freeing the
						// handle in finally comes only after that.
						bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);

						message.Target = IntPtr.Zero;
						// Mode holds the byte count; 0 signals no payload.
						message.Mode = buffer.Length;
						message.Extra = bufferHandle.AddrOfPinnedObject();
					}

					int reply = NativeMethods.SendMessage(
						hWnd,
						CopyDataWindowMessage,
						IntPtr.Zero,
						ref message);

					return reply != 0;
				}
				finally
				{
					if (bufferHandle.IsAllocated)
						bufferHandle.Free();
				}
			}

			// Existing instance not found.

			return false;
		}

		#endregion

		#region Public Events

		public static event NewInstanceEventHandler NewInstance
		{
			// Synchronized on a static accessor locks on the type, so concurrent subscribe and
			// unsubscribe calls don't lose handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				newInstance += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				newInstance -= value;
			}
		}

		/// <summary>
		/// All handlers share one args object, so AllowInstance as left by the last handler
		/// decides. With no subscribers, the new instance is refused.
		/// </summary>
		protected internal static bool OnNewInstance(NewInstanceEventArgs e)
		{
			if (newInstance != null)
			{
				newInstance(null, e);
				return e.AllowInstance;
			}

			return false;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Converts a byte array to an object.
		/// </summary>
		internal static object DeserializeData (byte[] buffer)
		{
			using (MemoryStream stream = new MemoryStream (buffer))
			{
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Binder = new DataBinder ();

				return formatter.Deserialize (stream);
			}
		}

		/// <summary>
		/// Converts an object to a byte array.
		/// </summary>
		internal static byte[] SerializeData (object message)
		{
			using (MemoryStream stream = new MemoryStream ())
			{
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Serialize (stream, message);

				return stream.ToArray ();
			}
		}

		#endregion

		#region Private Fields

		internal const int CopyDataWindowMessage = 0x004A;

		internal static Mutex InstanceMutex;
		internal static InstanceMessageWindow MessageWindow;
		internal static string AppKey;

		private static NewInstanceEventHandler newInstance;

		static SingleInstanceComponent()
		{
			SingleInstanceComponent.AppKey = GetDefaultApplicationID();
		}
		#endregion
	}
	#endregion

}

namespace AppBar
{
	internal class ProductConstants
	{
		internal const string BuildVersion = "Build : 632004";
		internal const string Publisher = "Uttappa";
		internal const string ThreadingModel = "ThreadingModel70";
		internal const string LicenseLabel = "License";
		internal const string NoDescription = null;
		internal const string OrderUrl = "http://www.shop.example/shlobj/order_net.htm";
		internal const string ProductName = "ShellObjects.Net";
		internal const string PublicKeyResource = "LogicNP.ShellObjects.ShellObjectsNetPublicKey.key";
		internal const string RegistryKeyPath = "Software\\LogicNPSoftware\\ShellObjectsNet2012";

		public ProductConstants()
		{ }
	}
}

namespace AppBar
{
	using App.Interop;

	internal class InstanceMessageWindow : NativeWindow
	{
		public InstanceMessageWindow()
		{
			System.Windows.Forms.CreateParams createParams = new System.Windows.Forms.CreateParams();
			// FindWindow in NotifyExistingInstance matches this caption, so it must equal the
			// mutex's key.
			createParams.Caption = LogicNP.ShellObjects.SingleInstanceComponent.AppKey;

			this.CreateHandle(createParams);
		}

		public override void DestroyHandle()
		{
			NativeMethods.DestroyNativeWindow(this);
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == LogicNP.ShellObjects.SingleInstanceComponent.CopyDataWindowMessage)
			{
				HandleRecord wm =
					(HandleRecord)Marshal.PtrToStructure(
						m.LParam,
						typeof(HandleRecord));

				object data = null;

				// A zero length or null pointer leaves data null, matching a null object sent by
				// the other side.
				if (wm.Mode > 0)
				{
					if (wm.Extra != IntPtr.Zero)
					{
						byte[] buffer = new byte[wm.Mode];
						// The sender's pointer is only valid during this message, so the bytes are
						// copied before deserializing.
						Marshal.Copy(wm.Extra, buffer, 0, buffer.Length);
						data = LogicNP.ShellObjects.SingleInstanceComponent.DeserializeData (buffer);
					}
				}

				LogicNP.ShellObjects.NewInstanceEventArgs e = new LogicNP.ShellObjects.NewInstanceEventArgs (false, data);

				// The 1 or 0 becomes SendMessage's return value in the waiting process.
				m.Result = LogicNP.ShellObjects.SingleInstanceComponent.OnNewInstance (e) ? (IntPtr) 1 : (IntPtr) 0;
			}
			else
			{
				base.WndProc(ref m);
			}
		}
	}
}
