/*
 * The other half of ComStreamWrapper: a clone reads and writes the same managed stream.
 */
namespace App.Interop
{
	internal partial class ComStreamWrapper
	{
		public IComStream Clone()
		{
			return new ComStreamWrapper(BaseStream);
		}
	}
}
