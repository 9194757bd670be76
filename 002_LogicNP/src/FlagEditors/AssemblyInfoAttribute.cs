using System;

namespace FlagEditors
{
	/// <summary>
	/// The argument is accepted and discarded; the attribute stores nothing.
	/// </summary>
	public class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
