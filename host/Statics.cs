// The game keeps its state in static fields, which outlive a run. A new run in the same process (the
// tests start many) first puts every static field of the game back to the value it had at the start.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Host
{
	static class Statics
	{
		static List<KeyValuePair<FieldInfo, object>> initial;

		static object Copy(object v)
		{
			if (v is Array) return ((Array)v).Clone();
			if (v is IList || v is IDictionary) return Activator.CreateInstance(v.GetType(), v);
			return v;
		}

		public static void Restore()
		{
			if (initial == null)
			{
				initial = new List<KeyValuePair<FieldInfo, object>>();
				foreach (Type t in typeof(LevelManager).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition && !t.Name.Contains("<")))
					foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsLiteral && !f.IsInitOnly) initial.Add(new KeyValuePair<FieldInfo, object>(f, Copy(f.GetValue(null))));
				return;
			}
			foreach (KeyValuePair<FieldInfo, object> p in initial) p.Key.SetValue(null, Copy(p.Value));
		}
	}
}
