using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace App.Interop
{
	/// <summary>
	/// Limits the types that BinaryFormatter may read from data another process sent or placed:
	/// primitives, strings, their arrays and lists, and the types of the program itself.
	/// </summary>
	internal sealed class DataBinder : SerializationBinder
	{
		public override Type BindToType (string assemblyName, string typeName)
		{
			Type type = Type.GetType (typeName + ", " + assemblyName, false);

			if (type == null || !IsAllowedType (type))
				throw new SerializationException ("Type not allowed: " + typeName);

			return type;
		}

		private static bool IsAllowedType (Type type)
		{
			while (type.IsArray)
				type = type.GetElementType ();

			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
				type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
				return true;

			if (type.IsGenericType && type.GetGenericTypeDefinition () == typeof(List<>))
				return IsAllowedType (type.GetGenericArguments ()[0]);

			Assembly entry = Assembly.GetEntryAssembly ();
			return entry != null && type.Assembly == entry;
		}
	}
}
