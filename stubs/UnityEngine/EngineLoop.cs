// Stand-in for Unity's player loop, driven by the host: EngineLoop.Run advances frames (Time,
// Start, Update, coroutines, LateUpdate, end-of-frame coroutines, destroys), EngineLoop.Reset
// clears the scene. Also Time, coroutines and their yield instructions, and message dispatch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static readonly List<Object> objects = new List<Object>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly List<AsyncOperation> operations = new List<AsyncOperation>();

		public static void Run(int frames, float frameSeconds = 1f / 60f) {
			// Each frame here runs only Update, coroutines, LateUpdate, end-of-frame coroutines
			// and destroys. No FixedUpdate is ever sent, unlike Unity's player loop, which also
			// runs physics steps between frames.
			for (int frame = 0; frame < frames; frame++) {
				Time.Advance(frameSeconds);
				foreach (var op in operations.ToArray()) if (op.Advance()) operations.Remove(op);
				var snapshot = behaviours.ToArray();
				foreach (var b in snapshot) b.EnsureStarted();
				foreach (var b in snapshot) {
					if (b.destroyed || !b.isActiveAndEnabled) continue;
					b.EnsureStarted();
					Messages.Send(b, "Update");
				}
				StepCoroutines(false);
				foreach (var b in snapshot) {
					if (b.destroyed || !b.isActiveAndEnabled || !b.started) continue;
					Messages.Send(b, "LateUpdate");
				}
				StepCoroutines(true);
				ProcessDestroys();
				objects.RemoveAll(o => o.destroyed);
				behaviours.RemoveAll(o => o.destroyed);
			}
		}

		public static void Reset() {
			foreach (var o in objects.ToArray())
				if (o is GameObject go && !go.destroyed && go.transform.parent == null) DestroyNow(go);
			foreach (var o in objects.ToArray()) if (!o.destroyed) DestroyNow(o);
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroys.Clear();
			operations.Clear();
			Time.ResetClock();
			SceneManagement.SceneManager.ResetScenes();
			PlayerPrefs.DeleteAll();
			Input.ResetState();
		}

		// The player losing or regaining focus (sent to every active script, as Unity does).
		public static void SetApplicationFocus(bool focused) { SendToAll("OnApplicationFocus", focused); }

		internal static void SendToAll(string message, params object[] args) {
			foreach (var b in behaviours.ToArray())
				if (!b.destroyed && b.gameObject.activeInHierarchy) Messages.Send(b, message, args);
		}

		internal static void Register(Object o) {
			objects.Add(o);
			if (o is MonoBehaviour b) behaviours.Add(b);
		}

		internal static IEnumerable<Object> AllObjectsOfType(Type type, bool includeDestroyed) {
			foreach (var o in objects.ToArray())
				if (type.IsInstanceOfType(o) && (includeDestroyed || !o.destroyed)) {
					if (o is Component c && (c.gameObject == null || !c.gameObject.activeInHierarchy)) continue;
					yield return o;
				}
		}

		internal static void AddCoroutine(Coroutine c) { coroutines.Add(c); }
		internal static void AddOperation(AsyncOperation op) { operations.Add(op); }

		// Each coroutine steps at most once a phase; one waiting on another that just finished
		// resumes in the same phase.
		static void StepCoroutines(bool endOfFrame) {
			var stepped = new HashSet<Coroutine>();
			for (bool progress = true; progress;) {
				progress = false;
				foreach (var c in coroutines.ToArray())
					if (!c.done && !stepped.Contains(c) && c.Ready(endOfFrame)) {
						stepped.Add(c);
						c.Step();
						progress = true;
					}
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void ScheduleDestroy(Object o, float at) { pendingDestroys.Add(new KeyValuePair<Object, float>(o, at)); }

		static void ProcessDestroys() {
			var due = pendingDestroys.FindAll(p => p.Value <= Time.time);
			pendingDestroys.RemoveAll(p => p.Value <= Time.time);
			foreach (var p in due) if (!p.Key.destroyed) DestroyNow(p.Key);
		}

		internal static void DestroyNow(Object o) {
			if (o.destroyed) return;
			if (o is GameObject go) {
				SendDestroyed(go);
				go.transform.DetachFromParent();
				MarkDestroyed(go);
			} else if (o is Component c) {
				if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
				c.OnObjectDestroyed();
				c.gameObject?.components.Remove(c);
				c.destroyed = true;
			} else {
				o.destroyed = true;
			}
		}

		static void SendDestroyed(GameObject go) {
			foreach (var c in go.components.ToArray()) c.OnObjectDestroyed();
			var t = go.transform;
			for (int i = 0; i < t.childCount; i++) SendDestroyed(t.GetChild(i).gameObject);
		}

		static void MarkDestroyed(GameObject go) {
			go.destroyed = true;
			foreach (var c in go.components) c.destroyed = true;
			var t = go.transform;
			for (int i = 0; i < t.childCount; i++) MarkDestroyed(t.GetChild(i).gameObject);
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeScale { get; set; } = 1f;
		/// <summary>
		/// This is internal here, so game scripts cannot read it, whereas Unity's Time.frameCount
		/// is public.
		/// </summary>
		internal static int frameCount { get; private set; }

		internal static void Advance(float frameSeconds) {
			frameCount++;
			deltaTime = frameSeconds * timeScale;
			time += deltaTime;
			unscaledTime += frameSeconds;
			// This advances by the fixed frame length, so it always equals unscaledTime. In Unity,
			// realtimeSinceStartup follows the wall clock, whatever the frame timing.
			realtimeSinceStartup += frameSeconds;
		}

		internal static void ResetClock() {
			time = deltaTime = unscaledTime = realtimeSinceStartup = 0f;
			timeScale = 1f;
			frameCount = 0;
		}
	}

	// Finds a script's message methods by name (private ones too, on any class of the script).
	internal static class Messages
	{
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		internal static MethodInfo Find(Type type, string name, int argumentCount) {
			var key = new KeyValuePair<Type, string>(type, name + "/" + argumentCount);
			if (cache.TryGetValue(key, out var found)) return found;
			for (var t = type; found == null && t != null && t != typeof(Object); t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == argumentCount && !m.IsGenericMethodDefinition) { found = m; break; }
			cache[key] = found;
			return found;
		}

		// Unity logs an exception thrown by a message and carries on with the frame.
		internal static object Send(Object target, string name, params object[] args) {
			var method = Find(target.GetType(), name, args.Length);
			if (method == null) return null;
			try {
				return method.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame { }
	/// <summary>
	/// A coroutine yielding this resumes on the next frame in the Update phase, just as for null.
	/// Unity resumes it after the next FixedUpdate step.
	/// </summary>
	public sealed class WaitForFixedUpdate { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float waitTime;
		float waitUntil = -1f;
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting {
			get {
				if (waitUntil < 0f) waitUntil = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < waitUntil) return true;
				waitUntil = -1f;
				return false;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}

	// A scene load or other background work; EngineLoop moves it on once a frame.
	public class AsyncOperation
	{
		readonly Action finish;
		int framesRun;
		public bool isDone { get; private set; }
		public float progress { get; private set; }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
		/// <summary>
		/// This is a plain event, so a handler added after the operation finished is never called.
		/// Unity calls a handler registered after completion at once.
		/// </summary>
		public event Action<AsyncOperation> completed;

		internal AsyncOperation(Action finish) {
			this.finish = finish;
			EngineLoop.AddOperation(this);
		}

		// Loads over one frame; holds at 0.9 until activation is allowed, as Unity does.
		internal bool Advance() {
			framesRun++;
			progress = 0.9f;
			if (framesRun < 1 || !allowSceneActivation) return false;
			finish?.Invoke();
			progress = 1f;
			isDone = true;
			completed?.Invoke(this);
			return true;
		}
	}

	public sealed class Coroutine
	{
		readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		readonly IEnumerator routine;
		internal bool done;
		int resumeFrame;
		float resumeTime = float.MinValue;
		bool atEndOfFrame;
		Coroutine waitingFor;
		AsyncOperation waitingOperation;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			this.routine = routine;
			stack.Push(routine);
		}

		internal bool Runs(IEnumerator r) { return ReferenceEquals(routine, r); }

		internal void Stop() {
			done = true;
			owner.coroutines.Remove(this);
		}

		internal bool Ready(bool endOfFramePhase) {
			if (atEndOfFrame != endOfFramePhase) return false;
			if (atEndOfFrame) return true;
			if (Time.frameCount < resumeFrame || Time.time < resumeTime) return false;
			if (waitingFor != null && !waitingFor.done) return false;
			return waitingOperation == null || waitingOperation.isDone;
		}

		// Runs the routine up to its next yield and records what that yield waits for.
		internal void Step() {
			atEndOfFrame = false;
			waitingFor = null;
			waitingOperation = null;
			resumeTime = float.MinValue;
			resumeFrame = Time.frameCount + 1;
			while (!done) {
				var top = stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					Stop();
					return;
				}
				if (!more) {
					stack.Pop();
					if (stack.Count == 0) Stop();
					continue;
				}
				var current = top.Current;
				if (current is WaitForSeconds seconds) {
					resumeTime = Time.time + seconds.seconds;
				} else if (current is WaitForEndOfFrame) {
					atEndOfFrame = true;
				} else if (current is Coroutine other) {
					if (other.done) continue;
					waitingFor = other;
				} else if (current is AsyncOperation operation) {
					if (operation.isDone) continue;
					waitingOperation = operation;
				} else if (current is IEnumerator nested) {
					stack.Push(nested);
					continue;
				}
				// null, WaitForFixedUpdate or any other value: resume next frame.
				return;
			}
		}
	}
}
