using System;
using System.Collections;
using System.Windows.Forms;
using LogicNP.FileViewControl;
using Microsoft.Win32;
namespace Application
{
internal class IndexedItemEnumerator:IEnumerable, IEnumerator
{
	private LogicNP.FileViewControl.FileView fileView;
	private LogicNP.FileViewControl.ListItem currentItem;
	private int index;
	internal IndexedItemEnumerator(LogicNP.FileViewControl.FileView fileView)
	{
		this.fileView = fileView;
		index = 0;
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
		if (index == 0) {
			index++;
			currentItem = fileView.GetListItem(index);
		} else {
			index++;
			currentItem = fileView.GetListItem(index);
		}
		return !(currentItem == null);
	}
	void IEnumerator.Reset()
	{
		index = 0;
		currentItem = null;
	}
	IEnumerator IEnumerable.GetEnumerator()
	{
		return this;
	}
}
}
