// Stands in for Unity's Instantiate: a deep copy of the hierarchy, as Unity copies serialized data.
// Serialized fields (public or [SerializeField]; every field of a stand-in type) are copied, lists and
// arrays element by element, and references into the copied hierarchy point at the copies.
// Other fields keep what the new component's constructor gives them.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class Cloner
	{
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Instantiate(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (!Object.Alive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject source = original as GameObject;
			if (source == null && original is Component component)
				source = component.gameObject;
			if (source == null)
			{
				Object asset = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, asset, map, 0);
				asset.name = original.name + "(Clone)";
				return asset;
			}
			List<Component> sources = new List<Component>();
			GameObject copy = CopyTree(source, null, map, sources);
			copy.name = source.name + "(Clone)";
			foreach (Component c in sources)
				CopyFields(c, map[c], map, 0);
			if (place)
			{
				copy.transform.position = position;
				copy.transform.rotation = rotation;
			}
			Engine.Instantiated(copy);
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> sources)
		{
			GameObject go = new GameObject(source.name, false);
			go.tag = source.tag;
			go.SetActiveSilently(source.activeSelf);
			map[source] = go;
			foreach (Component c in source.components)
			{
				if (!Object.Alive(c))
					continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				map[c] = copy;
				sources.Add(c);
			}
			if (parent != null)
				parent.Adopt(go.transform);
			foreach (Transform child in source.transform.children)
				CopyTree(child.gameObject, go.transform, map, sources);
			return go;
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				bool standIn = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Members))
				{
					if (f.IsStatic || (f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly || f.IsLiteral)
						continue;
					if (!standIn && !Engine.Serialized(f))
						continue;
					object value;
					if (TryCopy(f.GetValue(source), map, depth, out value))
						f.SetValue(target, value);
				}
			}
		}

		// False where Unity wouldn't copy the value (delegates, unserializable classes).
		static bool TryCopy(object value, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = value;
			if (value == null || value is string)
				return true;
			if (value is Object o)
			{
				Object copy;
				if (map.TryGetValue(o, out copy))
					result = copy;
				return true;
			}
			if (value is Delegate)
				return false;
			Type t = value.GetType();
			if (t.IsValueType)
				return true;
			if (depth > 7)
				return false;
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					object e;
					if (TryCopy(array.GetValue(i), map, depth + 1, out e))
						copy.SetValue(e, i);
				}
				result = copy;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value)
				{
					object e;
					if (TryCopy(item, map, depth + 1, out e))
						copy.Add(e);
				}
				result = copy;
				return true;
			}
			// The copy takes the value's own runtime type, and a null field stays null; Unity
			// stores such a field as its declared type and fills a null one with a new default
			// instance.
			if ((t.Attributes & TypeAttributes.Serializable) != 0 && !t.FullName.StartsWith("System."))
			{
				object copy = t.GetConstructor(Members, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true)
					: RuntimeHelpers.GetUninitializedObject(t);
				CopyFields(value, copy, map, depth + 1);
				result = copy;
				return true;
			}
			return false;
		}
	}
}
