// Types that the folder tree's files use under other names, joined to ones that build only
// together with FolderView (AboutDlg.cs, App/Interop/DataObject.cs).
global using NodeRecord = LogicNP.FolderViewControl.TVITEMDATA;
global using NodeEntry = LogicNP.FolderViewControl.NodeInfo;
global using CheckedNodeCollection = LogicNP.FolderViewControl.CheckedNodesEnumerator;
global using FormatEtcEnumerator = App.Interop.FormatEnumerator;
global using TreeViewItemStruct = LogicNP.FolderViewControl.TVITEMDATA;
