using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LogicNP.FileViewControl;
using Microsoft.Win32;
namespace Application
{
internal class FileDetails
{
	internal ItemIdentity Category;
	internal int Size;
	internal string Path;
	internal int Attributes;
	internal int Priority;
	internal int Depth;
}
}
