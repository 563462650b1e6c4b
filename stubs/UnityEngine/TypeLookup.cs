// Helper of the stand-ins (no Unity counterpart): finds a class by its simple name, as prefab descriptions and menu views name them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class TypeLookup
	{
		static readonly Dictionary<string, Type> s_Found = new Dictionary<string, Type>();

		/// <summary>
		/// The non-abstract class of that simple name deriving from baseType in the loaded assemblies
		/// (global namespace first), or null. Assemblies load on first use, so when none is found the
		/// ones referenced by those loaded are loaded and searched again.
		/// </summary>
		internal static Type Find(string name, Type baseType)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			string key = baseType.FullName + ":" + name;
			Type found;
			if (s_Found.TryGetValue(key, out found))
			{
				return found;
			}
			found = SearchLoaded(name, baseType);
			if (found == null)
			{
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
					{
						try
						{
							Assembly.Load(reference);
						}
						catch (Exception)
						{
						}
					}
				}
				found = SearchLoaded(name, baseType);
			}
			if (found != null)
			{
				s_Found[key] = found;
			}
			return found;
		}

		static Type SearchLoaded(string name, Type baseType)
		{
			Type found = null;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type type in types)
				{
					if (type != null && type.Name == name && !type.IsAbstract && baseType.IsAssignableFrom(type) &&
						(found == null || (!string.IsNullOrEmpty(found.Namespace) && string.IsNullOrEmpty(type.Namespace))))
					{
						found = type;
					}
				}
			}
			return found;
		}
	}
}
