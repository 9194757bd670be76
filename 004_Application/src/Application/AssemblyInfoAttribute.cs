using System;
namespace Application
{
public class AssemblyInfoAttribute : Attribute
{
	public AssemblyInfoAttribute(string str)
	{
	}
}
}
