// Node types that the folder tree's files use under other names, joined to the ones in AboutDlg.cs
// (same layout or same job); this file builds together with AboutDlg.cs.
global using NodeRecord = LogicNP.FolderViewControl.TVITEMDATA;
global using ShellItemData = LogicNP.FolderViewControl.TVITEMDATA;
global using NodeEntry = LogicNP.FolderViewControl.NodeInfo;
global using CheckedNodeCollection = LogicNP.FolderViewControl.CheckedNodesEnumerator;
