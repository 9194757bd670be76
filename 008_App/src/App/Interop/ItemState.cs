/*
 * Three load states; Unset is zero, so a default-initialized value reads as Unset.
 */
namespace App.Interop
{
    internal enum ItemState
    {
        Unset = 0,
        
        Loaded = 1,
        
        Failed = 2,
    }
}
