// Stand-in for UnityEngine.GameObject: a named node holding components, with SetActive and the
// component lookups. Every object carries a RectTransform (a Transform), since the game is UI.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		// Whether OnEnable has been sent for this object's being active in the hierarchy.
		internal bool liveInHierarchy;
		// True while Instantiate builds a copy: no messages until it is wired.
		internal bool isBeingBuilt;
		RectTransform transformValue;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false) {
			foreach (var type in components) AddComponent(type);
		}
		internal GameObject(string name, bool building) {
			this.name = name;
			isBeingBuilt = building;
			transformValue = new RectTransform();
			Attach(transformValue);
			EngineLoop.Register(this);
			liveInHierarchy = !building;
		}

		public Transform transform { get { return transformValue; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy {
			get {
				if (destroyed || !activeSelfValue) return false;
				var parent = transformValue.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public bool CompareTag(string value) { return tag == value; }

		public void SetActive(bool value) {
			if (activeSelfValue == value) return;
			activeSelfValue = value;
			RefreshActiveState();
		}

		internal void Attach(Component c) {
			c.gameObjectValue = this;
			components.Add(c);
			EngineLoop.Register(c);
		}

		// Sends Awake/OnEnable or OnDisable down the hierarchy where activeInHierarchy changed.
		internal void RefreshActiveState() {
			if (isBeingBuilt || destroyed) return;
			bool now = activeInHierarchy;
			bool changed = now != liveInHierarchy;
			liveInHierarchy = now;
			if (changed && now) foreach (var c in components.ToArray()) c.OnObjectActivated();
			if (changed && !now) foreach (var c in components.ToArray()) c.OnObjectDeactivated();
			var t = transformValue;
			for (int i = 0; i < t.childCount; i++) t.GetChild(i).gameObject.RefreshActiveState();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType) {
			if (typeof(Transform).IsAssignableFrom(componentType)) return transformValue;
			var c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (needed != null && GetComponent(needed) == null && !needed.IsAbstract) AddComponent(needed);
			SceneWiring.FillFields(c);
			if (!isBeingBuilt && activeInHierarchy) c.OnObjectActivated();
			return c;
		}

		public Component GetComponent(Type type) {
			foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

		public T[] GetComponents<T>() {
			var list = new List<T>();
			Collect(this, list, false, true);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) {
			var list = new List<T>();
			Collect(this, list, true, includeInactive);
			return list.Count > 0 ? list[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			var list = new List<T>();
			Collect(this, list, true, includeInactive);
			return list.ToArray();
		}

		public T GetComponentInParent<T>() {
			for (var t = transformValue as Transform; t != null; t = t.parent) {
				if (!t.gameObject.activeInHierarchy) continue;
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}
		public T[] GetComponentsInParent<T>() {
			var list = new List<T>();
			for (var t = transformValue as Transform; t != null; t = t.parent) Collect(t.gameObject, list, false, true);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> list, bool children, bool includeInactive) {
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (var c in go.components) if (c is T found && !c.destroyed) list.Add(found);
			if (!children) return;
			var t = go.transformValue;
			for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i).gameObject, list, true, includeInactive);
		}

		// Unity's name lookup of a root object; inactive objects are not found.
		public static GameObject Find(string name) {
			// This compares the whole name with every active object. Unity reads a name containing
			// '/' as a path down the hierarchy, which this stub does not do.
			foreach (var o in EngineLoop.AllObjectsOfType(typeof(GameObject), false)) {
				var go = (GameObject)o;
				if (go.name == name && go.activeInHierarchy) return go;
			}
			return null;
		}
	}
}
