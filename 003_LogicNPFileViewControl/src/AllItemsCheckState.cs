namespace LogicNP.FileViewControl
{
    /// <summary>
    /// Specifies the result of calling the GetCheckStateAll() method of FileView
    /// </summary>
    public enum AllItemsCheckState
    {
        /// <summary>
        /// No items exist in the currently displayed list
        /// </summary>
        NoItems = 3,
        /// <summary>
        /// No items are checked in the currently displayed list
        /// </summary>
        AllUnchecked = 1,
        /// <summary>
        /// All items are checked in the currently displayed list
        /// </summary>
        AllChecked = 0,
        /// <summary>
        /// Atleast one item is checked and an atleast another item is not checked returning a tristate check of intermediate
        /// </summary>
        SomeChecked = 2
    }
}
