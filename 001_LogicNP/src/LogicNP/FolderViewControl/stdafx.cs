/*
 * Holds the build label, product name, and resource, key-path, URL and value-name strings used by
 * the licensing code. The dialog stores the license under the literal "License", which equals
 * LICENSE_VALUENAME, so the two must change together.
 */
using System.ComponentModel.Design;


using System.Drawing.Drawing2D;

using System.Drawing.Imaging;





using System.Runtime.CompilerServices;


using System.Windows.Forms;

using System.Windows.Forms.Design;

using Microsoft.Win32;

using Microsoft.Win32.SafeHandles;



namespace LogicNP.FolderViewControl

{
	internal class stdafx

	{

		internal const string BUILD_STR = "Build : 632004";



		internal const int NAGSCREEN_FREQUENCY = 5;



		internal const string ATOM_NAME		= "Uttappa";



		internal const string VALUENAME		= "ThreadingModel70";



		internal const string LICENSE_VALUENAME = "License";

		/// <summary>
		/// Null rather than empty, so code reading it has to handle null.
		/// </summary>
		internal const string CONTNAME		= null;



		internal const string ORDER_URL = "http://www.vendor.example/megapack/order_wpf.htm";



		internal const string productName			= "FolderView.WPF";

		internal const string PUBLICKEY_RESOURCENAME		= "LogicNP.FolderViewControl.FolderViewWPFPublicKey.key";

		internal const string LICENSE_KEYPATH 		= "Software\\LogicNPSoftware\\FolderViewWPF2012";

	}

}
