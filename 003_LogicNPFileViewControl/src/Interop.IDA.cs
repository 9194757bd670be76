/*
 * Start of a shell id-list array: the item count and the first offset.
 */
namespace LogicNP.FileViewControl
{
    internal struct IDA
    {
        internal int cidl;
        internal int aoffset;
    }
}
