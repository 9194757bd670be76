/*
 * Lets WPF code use a Windows Forms data object through the WPF IDataObject interface by
 * forwarding each member to the matching overload on the wrapped object. No data is copied or
 * converted here, so lookups, format lists and stored values come entirely from the wrapped
 * object, including any native fallback a FIVDataObject performs.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;

namespace LogicNP.FileViewControl
{
	/// <summary>
	/// Adapts a Windows Forms data object (a FIVDataObject among them) to the WPF IDataObject
	/// interface, for the WPF side; FIVDataObject itself needs no WPF type.
	/// </summary>
	internal class WPFDataObjectAdaptor : System.Windows.IDataObject
	{
		/// <summary>
		/// The constructor stores this without a null check, so it must be non-null before any
		/// member is called.
		/// </summary>
		private System.Windows.Forms.IDataObject ido;

		internal WPFDataObjectAdaptor(System.Windows.Forms.IDataObject ido)
		{
			this.ido = ido;
		}

		object System.Windows.IDataObject.GetData(string format, bool autoConvert)
		{
			return this.ido.GetData(format, autoConvert);
		}

		object System.Windows.IDataObject.GetData(System.Type format)
		{
			return this.ido.GetData(format);
		}

		object System.Windows.IDataObject.GetData(string format)
		{
			return this.ido.GetData(format);
		}

		bool System.Windows.IDataObject.GetDataPresent(string format, bool autoConvert)
		{
			return this.ido.GetDataPresent(format, autoConvert);
		}

		bool System.Windows.IDataObject.GetDataPresent(System.Type format)
		{
			return this.ido.GetDataPresent(format);
		}

		bool System.Windows.IDataObject.GetDataPresent(string format)
		{
			return this.ido.GetDataPresent(format);
		}

		string[] System.Windows.IDataObject.GetFormats(bool autoConvert)
		{
			return this.ido.GetFormats(autoConvert);
		}

		string[] System.Windows.IDataObject.GetFormats()
		{
			return this.ido.GetFormats();
		}

		void System.Windows.IDataObject.SetData(string format, object data, bool autoConvert)
		{
			// The two interfaces order these parameters differently, so autoConvert moves before
			// data here.
			this.ido.SetData(format, autoConvert, data);
		}

		void System.Windows.IDataObject.SetData(System.Type format, object data)
		{
			this.ido.SetData(format, data);
		}

		void System.Windows.IDataObject.SetData(string format, object data)
		{
			this.ido.SetData(format, data);
		}

		void System.Windows.IDataObject.SetData(object data)
		{
			this.ido.SetData(data);
		}
	}

}
