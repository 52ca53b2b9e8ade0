// Stand-in for the scene and prefab data Unity would deserialize into a new script: each null
// serialized field (public or [SerializeField], not [HideInInspector]) gets what the scene would
// hold. A component field takes that component from the object or an ancestor, else a new child
// with it; a GameObject or Transform field a new child; an asset field a blank asset. Arrays and
// lists become empty, strings "", [Serializable] classes a new instance, as Unity's loader does.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	internal static class SceneWiring
	{
		// Components made for fields fill their own reference fields too, for this many levels
		// below the script being created; deeper ones keep theirs null.
		const int MaxLevels = 3;
		static int level;

		internal static void FillFields(Object target) {
			if (IsEngineType(target.GetType())) return;
			level++;
			try {
				foreach (var f in Object.SerializedFields(target.GetType())) {
					if (IsEngineType(f.DeclaringType) || f.IsDefined(typeof(HideInInspector), true)) continue;
					if (f.GetValue(target) != null) continue;
					bool reference = typeof(Object).IsAssignableFrom(f.FieldType);
					object value = !reference ? PlainValue(f.FieldType, 0) : level <= MaxLevels ? Blank(target as Component, f) : null;
					if (value != null) f.SetValue(target, value);
				}
			} finally {
				level--;
			}
		}

		// The stand-ins' own classes (Unity and its UI plug-ins) are not scene scripts.
		internal static bool IsEngineType(Type type) {
			var ns = type.Namespace ?? "";
			return type.Assembly == typeof(Object).Assembly
				&& (ns == "UnityEngine" || ns.StartsWith("UnityEngine.", StringComparison.Ordinal) || ns == "TMPro" || ns == "DG.Tweening");
		}

		static Object Blank(Component owner, FieldInfo field) {
			var type = field.FieldType;
			if (type == typeof(GameObject)) return owner == null ? null : NewChild(owner, field.Name);
			if (typeof(Transform).IsAssignableFrom(type)) return owner == null ? null : NewChild(owner, field.Name).transform;
			if (typeof(Component).IsAssignableFrom(type)) {
				if (owner == null) return null;
				for (var t = owner.transform; t != null; t = t.parent) {
					var found = t.gameObject.GetComponent(type);
					if (found != null && found != owner) return found;
				}
				// A field of the script's own kind is never filled with more of itself.
				if (type.IsAbstract || type.IsAssignableFrom(owner.GetType())) return null;
				return NewChild(owner, field.Name).AddComponent(type);
			}
			if (type.IsAbstract) return null;
			if (typeof(ScriptableObject).IsAssignableFrom(type)) {
				var instance = ScriptableObject.CreateInstance(type);
				instance.name = field.Name;
				return instance;
			}
			var asset = (Object)Activator.CreateInstance(type, true);
			asset.name = field.Name;
			return asset;
		}

		static GameObject NewChild(Component owner, string name) {
			var child = new GameObject(name);
			child.transform.SetParent(owner.transform, false);
			return child;
		}

		static object PlainValue(Type type, int depth) {
			if (type == typeof(string)) return "";
			if (type.IsArray) return type.GetArrayRank() == 1 ? Array.CreateInstance(type.GetElementType(), 0) : null;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) return Activator.CreateInstance(type);
			// Unity's serializer takes the project's own [Serializable] classes, not the BCL's.
			if (depth > 3 || type.IsValueType || type.Assembly == typeof(object).Assembly || (type.Namespace ?? "").StartsWith("System", StringComparison.Ordinal) || type.IsAbstract || typeof(Delegate).IsAssignableFrom(type)
				|| !type.IsDefined(typeof(SerializableAttribute), false) || type.GetConstructor(Type.EmptyTypes) == null) return null;
			var instance = Activator.CreateInstance(type);
			foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (Object.IsSerialized(f) && !typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(instance) == null) {
					var value = PlainValue(f.FieldType, depth + 1);
					if (value != null) f.SetValue(instance, value);
				}
			return instance;
		}
	}
}
