// Stand-in for the Jet framework's Singleton<T>: one lazily created instance per type, dropped by UnityEngine.EngineHost.Reset.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Jet
{
	/// <summary>
	/// Instance() creates the one instance on its first call, also through a private constructor.
	/// The instance is stored before its constructor runs, so a constructor that reaches
	/// T.Instance() again gets the instance being built instead of recursing.
	/// EngineHost.Reset drops every instance; the next Instance() builds a fresh one.
	/// </summary>
	public class Singleton<T> where T : class
	{
		private static T s_Instance = null;

		public static T Instance()
		{
			if (s_Instance == null)
			{
				ConstructorInfo ctor = typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (ctor == null)
				{
					throw new MissingMethodException(typeof(T).FullName + " has no parameterless constructor");
				}

				T instance = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
				s_Instance = instance;
				SingletonResets.Register(typeof(T), Drop);
				try
				{
					ctor.Invoke(instance, null);
				}
				catch (TargetInvocationException e)
				{
					if (s_Instance == instance)
					{
						s_Instance = null;
					}
					ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
				}
				return instance;
			}

			return s_Instance;
		}

		public static bool IsInstanced()
		{
			return s_Instance != null;
		}

		private static void Drop()
		{
			s_Instance = null;
		}
	}

	/// <summary>
	/// The drop actions of every Singleton type that has been instanced, run on EngineHost.Reset.
	/// </summary>
	internal static class SingletonResets
	{
		private static Dictionary<Type, Action> s_Drops = new Dictionary<Type, Action>();
		private static bool s_Hooked = false;

		public static void Register(Type type, Action drop)
		{
			lock (s_Drops)
			{
				if (!s_Hooked)
				{
					s_Hooked = true;
					UnityEngine.EngineHost.OnReset += DropAll;
				}
				s_Drops[type] = drop;
			}
		}

		private static void DropAll()
		{
			Action[] drops;
			lock (s_Drops)
			{
				drops = new Action[s_Drops.Count];
				s_Drops.Values.CopyTo(drops, 0);
				s_Drops.Clear();
			}
			foreach (Action drop in drops)
			{
				drop();
			}
		}
	}
}
