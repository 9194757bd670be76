/*
 * Declares the event-handler delegate types for the folder view control, each taking the sender
 * and a control-specific argument object and returning nothing. Handlers named Before take
 * FolderViewCancelEventArgs, as does NodeRightClickHandler, while most handlers named After take
 * FolderViewEventArgs. The remaining delegates each pair with their own dedicated argument class,
 * such as drag, drawing, sorting, info-tip and context-menu arguments.
 */
using LogicNP.FolderViewControl;


namespace LogicNP.FolderViewControl
{
    /// <summary>
    /// BeforeCheckHandler shares its argument type with the collapse, expand, select and
    /// right-click Before handlers, while AfterCheckHandler further down takes FolderViewEventArgs.
    /// </summary>
    public delegate void BeforeCheckHandler(object sender, FolderViewCancelEventArgs e);
    public delegate void BeforeShellCommandExecuteHandler(object sender, BeforeShellCommandExecuteEventArgs e);
    public delegate void AfterCollapseHandler(
  object sender, FolderViewEventArgs e);
    public delegate void AfterExpandHandler(
      object sender, FolderViewEventArgs e);
    /// <summary>
    /// Both label-edit handlers take FolderViewNodeLabelEditEventArgs, so this is the one
    /// before/after pair whose two sides use the same argument type.
    /// </summary>
    public delegate void AfterLabelEditHandler(
      object sender, FolderViewNodeLabelEditEventArgs e);
    public delegate void AfterSelectHandler(
      object sender, FolderViewEventArgs e);
    public delegate void BeforeCollapseHandler(
      object sender, FolderViewCancelEventArgs e);
    public delegate void BeforeExpandHandler(
      object sender,FolderViewCancelEventArgs e);
    public delegate void BeforeLabelEditHandler(
      object sender, FolderViewNodeLabelEditEventArgs e);
    public delegate void NodeRightClickHandler(
        object sender, FolderViewCancelEventArgs e);
    public delegate void BeforeSelectHandler(
      object sender, FolderViewCancelEventArgs e);
    public delegate void CompareNodesEventHandler(
      object sender, CompareNodesEventArgs e);
    public delegate void DrawNodeEventHandler(
      object sender, DrawNodeEventArgs e);
    /// <summary>
    /// The three drag delegates each take their own argument class rather than one shared type.
    /// </summary>
    public delegate void FolderViewDragDropEventHandler(
      object sender, FolderViewDragDropEventArgs e);
    public delegate void FolderViewDragOverEventHandler(
      object sender, FolderViewDragOverEventArgs e);
    public delegate void FolderViewDragStartEventHandler(
      object sender, FolderViewDragStartEventArgs e);
    public delegate void FolderViewEventHandler(
      object sender, FolderViewEventArgs e);
    public delegate void GetInfoTipEventHandler(
      object sender, GetInfoTipEventArgs e);
    public delegate void InitializeEventHandler(
      object sender, InitializeEventArgs e);
    /// <summary>
    /// Node addition and deletion handlers take the same plain FolderViewEventArgs as the After
    /// handlers.
    /// </summary>
    public delegate void NodeAddHandler(
      object sender, FolderViewEventArgs e);
    public delegate void NodeDeleteHandler(
      object sender, FolderViewEventArgs e);
    public delegate void ContextMenuHintHandler(
      object sender, FolderViewContextMenuHintEventArgs e);
    public delegate void PopupContextMenuEventHandler(
      object sender, PopupContextMenuEventArgs e);
    public delegate void CustomContextMenuItemSelectHandler(
      object sender, FolderViewCustomContextMenuItemSelectEventArgs e);
    public delegate void AfterCheckHandler(
      object sender, FolderViewEventArgs e);
    public delegate void BeforeNodeSortEventHandler(
      object sender, BeforeNodeSortEventArgs e);
}
