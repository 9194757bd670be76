using System;
using System.Collections;
using System.Windows.Forms;
using LogicNP.FileViewControl;
using Microsoft.Win32;
namespace Application
{
internal class SelectedItemEnumerator: IEnumerable, IEnumerator
{
	private LogicNP.FileViewControl.FileView fileView;
	private LogicNP.FileViewControl.ListItem currentItem;
	private bool isFirst;
	internal SelectedItemEnumerator(LogicNP.FileViewControl.FileView fileView)
	{
		this.fileView = fileView;
		isFirst = true;
	}
	object IEnumerator.Current
	{
		get
		{
			if (currentItem == null)
				throw new InvalidOperationException();
			return currentItem;
		}
	}
	bool IEnumerator.MoveNext()
	{
		if (isFirst) {
			currentItem = fileView.FirstSelectedItem;
			isFirst = false;
		} else
			currentItem = fileView.NextSelectedItem;
		return !(currentItem == null);
	}
	void IEnumerator.Reset()
	{
		isFirst = true;
		currentItem = null;
	}
	IEnumerator IEnumerable.GetEnumerator()
	{
		return this;
	}
}
}
