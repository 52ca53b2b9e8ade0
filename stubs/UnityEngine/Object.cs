// Stand-in for UnityEngine.Object: names, instance ids, Unity's null/bool semantics for destroyed
// objects, Instantiate (deep copy of a hierarchy, references inside the copy point into the copy)
// and Destroy (at the end of the frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceId = 1;
		readonly int instanceId = nextInstanceId++;
		string objectName = "";
		// Set once the object is gone; == null then answers true, as in Unity.
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }

		public int GetInstanceID() { return instanceId; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }
		public override int GetHashCode() { return instanceId; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b) {
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float delay) {
			if (IsNull(obj)) return;
			EngineLoop.ScheduleDestroy(obj, Time.time + delay);
		}
		public static void DestroyImmediate(Object obj) {
			if (!IsNull(obj)) EngineLoop.DestroyNow(obj);
		}

		// Unity keeps such objects across scene loads; there is one scene here, so nothing to do.
		public static void DontDestroyOnLoad(Object target) { }

		public static T FindObjectOfType<T>() where T : Object {
			foreach (var o in EngineLoop.AllObjectsOfType(typeof(T), false)) return (T)o;
			return null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object {
			var list = new List<T>();
			foreach (var o in EngineLoop.AllObjectsOfType(typeof(T), false)) list.Add((T)o);
			return list.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original, null, false); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object {
			return (T)Instantiate((Object)original, parent, instantiateInWorldSpace);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return Instantiate(original, position, rotation, null);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
			var copy = Clone(original, parent, true, c => { c.position = position; c.rotation = rotation; });
			return (T)copy;
		}
		public static Object Instantiate(Object original) { return Instantiate(original, null, false); }
		public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) {
			return Clone(original, parent, instantiateInWorldSpace, null);
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			return Clone(original, null, true, c => { c.position = position; c.rotation = rotation; });
		}

		static Object Clone(Object original, Transform parent, bool worldSpace, Action<Transform> place) {
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceObject == null) {
				// An asset (Sprite, Material, ScriptableObject...): a field-for-field copy.
				var asset = (Object)Activator.CreateInstance(original.GetType(), true);
				var assetMap = new Dictionary<Object, Object> { { original, asset } };
				CopySerializedFields(original, asset, assetMap);
				asset.name = original.name + "(Clone)";
				return asset;
			}
			var map = new Dictionary<Object, Object>();
			var rootCopy = CopyHierarchy(sourceObject, map);
			rootCopy.name = sourceObject.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component && !(pair.Key is Transform)) CopySerializedFields(pair.Key, pair.Value, map);
			var t = rootCopy.transform;
			var source = sourceObject.transform;
			// The copy keeps the original's world placement, or its local one under a given parent.
			if (parent != null) t.SetParent(parent, false);
			if (parent == null || worldSpace) { t.position = source.position; t.rotation = source.rotation; }
			place?.Invoke(t);
			// Awake/OnEnable only once the whole copy is wired, as Unity does.
			foreach (var copied in map.Values)
				if (copied is GameObject go) { go.isBeingBuilt = false; go.liveInHierarchy = false; }
			rootCopy.RefreshActiveState();
			return map[original];
		}

		static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map) {
			var copy = new GameObject(source.name, true);
			copy.activeSelfValue = source.activeSelf;
			copy.layer = source.layer;
			copy.tag = source.tag;
			map[source] = copy;
			var st = source.transform;
			var ct = copy.transform;
			map[st] = ct;
			ct.localPosition = st.localPosition;
			ct.localRotation = st.localRotation;
			ct.localScale = st.localScale;
			if (st is RectTransform sr && ct is RectTransform cr) sr.CopyLayoutTo(cr);
			foreach (var c in source.components) {
				if (c is Transform) continue;
				var componentCopy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(componentCopy);
				if (c is Behaviour b) ((Behaviour)componentCopy).enabledValue = b.enabledValue;
				map[c] = componentCopy;
			}
			for (int i = 0; i < st.childCount; i++) {
				var child = CopyHierarchy(st.GetChild(i).gameObject, map);
				child.transform.SetParent(ct, false);
			}
			return copy;
		}

		// Unity copies what it serializes: public or [SerializeField] instance fields, not readonly,
		// not [NonSerialized].
		internal static bool IsSerialized(FieldInfo f) {
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		internal static IEnumerable<FieldInfo> SerializedFields(Type type) {
			for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f)) yield return f;
		}

		// A script's serialized fields are copied; the stand-in's own components copy all their
		// state but [NonSerialized] fields, as Unity serializes a built-in component whole.
		static void CopySerializedFields(Object from, Object to, Dictionary<Object, Object> map) {
			for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType) {
				bool engine = SceneWiring.IsEngineType(t);
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (engine ? !f.IsDefined(typeof(NonSerializedAttribute), false) : IsSerialized(f)) f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
			}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth) {
			if (value == null || depth > 8) return value;
			if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
			var type = value.GetType();
			// A delegate is handed over as the same instance here. Unity's serializer skips
			// delegate fields, so its copy keeps whatever the new object's constructor set.
			if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate) return value;
			// The copy gets a fresh event with no listeners, whereas Unity's Instantiate carries
			// over the persistent listeners set up in the Inspector.
			if (value is Events.UnityEventBase) return Activator.CreateInstance(type);
			if (value is Array array) {
				var copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
				return list;
			}
			// This gives a shallow copy with the same keys and values. Unity does not serialize
			// Dictionary fields, so in Unity the copy keeps its constructor-set value.
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return Activator.CreateInstance(type, value);
			if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute), false)) return value;
			// A [Serializable] plain class is copied by value, as Unity's serializer does.
			var clone = Activator.CreateInstance(type, true);
			foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (IsSerialized(f)) f.SetValue(clone, CopyValue(f.GetValue(value), map, depth + 1));
			return clone;
		}
	}
}
