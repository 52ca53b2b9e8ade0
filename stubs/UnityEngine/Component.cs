// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the life-cycle messages
// (Awake, OnEnable, Start, OnDisable, OnDestroy, found by name, private ones too) and coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject gameObjectValue;

		public GameObject gameObject { get { return gameObjectValue; } }
		public Transform transform { get { return gameObjectValue?.transform; } }
		public override string name { get { return gameObjectValue?.name; } set { if (gameObjectValue != null) gameObjectValue.name = value; } }
		public string tag { get { return gameObjectValue.tag; } set { gameObjectValue.tag = value; } }
		public bool CompareTag(string value) { return gameObjectValue.CompareTag(value); }

		public Component GetComponent(System.Type type) { return gameObjectValue.GetComponent(type); }
		public T GetComponent<T>() { return gameObjectValue.GetComponent<T>(); }
		public bool TryGetComponent<T>(out T component) { return gameObjectValue.TryGetComponent(out component); }
		public T[] GetComponents<T>() { return gameObjectValue.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObjectValue.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObjectValue.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObjectValue.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectValue.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObjectValue.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>() { return gameObjectValue.GetComponentsInParent<T>(); }

		// Engine hooks: the owning object became active / inactive in the hierarchy, or is destroyed.
		internal virtual void OnObjectActivated() { }
		internal virtual void OnObjectDeactivated() { }
		internal virtual void OnObjectDestroyed() { }
	}

	public class Behaviour : Component
	{
		internal bool enabledValue = true;

		public bool enabled {
			get { return enabledValue; }
			set {
				if (enabledValue == value) return;
				enabledValue = value;
				OnEnabledChanged();
			}
		}
		public bool isActiveAndEnabled { get { return enabledValue && gameObjectValue != null && gameObjectValue.activeInHierarchy; } }

		internal virtual void OnEnabledChanged() { }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, onEnableSent;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		internal override void OnObjectActivated() {
			if (!awoken) {
				awoken = true;
				Messages.Send(this, "Awake");
			}
			if (enabledValue && !onEnableSent && !destroyed && gameObjectValue.activeInHierarchy) {
				onEnableSent = true;
				Messages.Send(this, "OnEnable");
			}
		}

		internal override void OnObjectDeactivated() {
			// Unity stops every coroutine of an object that goes inactive.
			StopAllCoroutines();
			if (onEnableSent) {
				onEnableSent = false;
				Messages.Send(this, "OnDisable");
			}
		}

		internal override void OnEnabledChanged() {
			if (!awoken || destroyed || gameObjectValue == null || !gameObjectValue.activeInHierarchy) return;
			if (enabledValue && !onEnableSent) {
				onEnableSent = true;
				Messages.Send(this, "OnEnable");
			} else if (!enabledValue && onEnableSent) {
				onEnableSent = false;
				Messages.Send(this, "OnDisable");
			}
		}

		internal override void OnObjectDestroyed() {
			if (onEnableSent) {
				onEnableSent = false;
				Messages.Send(this, "OnDisable");
			}
			StopAllCoroutines();
			if (awoken) Messages.Send(this, "OnDestroy");
		}

		// Runs Start once, before the first Update; an IEnumerator Start runs as a coroutine.
		internal void EnsureStarted() {
			if (started || !awoken || destroyed || !isActiveAndEnabled) return;
			started = true;
			if (Messages.Send(this, "Start") is IEnumerator routine) StartCoroutine(routine);
		}

		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null) throw new System.NullReferenceException("routine is null");
			if (gameObjectValue == null || !gameObjectValue.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var coroutine = new Coroutine(this, routine);
			coroutines.Add(coroutine);
			EngineLoop.AddCoroutine(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public Coroutine StartCoroutine(string methodName) {
			return StartCoroutine(Messages.Send(this, methodName) as IEnumerator);
		}

		public void StopCoroutine(Coroutine routine) {
			if (routine != null) routine.Stop();
		}
		public void StopCoroutine(IEnumerator routine) {
			foreach (var c in coroutines.ToArray()) if (c.Runs(routine)) c.Stop();
		}
		public void StopAllCoroutines() {
			foreach (var c in coroutines.ToArray()) c.Stop();
		}

	}
}
