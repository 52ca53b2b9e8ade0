// Stand-in for UnityEngine.SceneManagement: scenes are not written, so a loaded scene is blank
// unless the host registered what it holds (RegisterScene: the root objects made while its
// builder runs are the scene's); every other root object belongs to the first loaded scene.
// Loads take one frame and honour allowSceneActivation.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal readonly SceneData data;
		internal Scene(SceneData data) { this.data = data; }
		public string name { get { return data?.name; } }

		public GameObject[] GetRootGameObjects() {
			if (data == null) return new GameObject[0];
			if (data != SceneManager.loaded[0]) return data.roots.FindAll(go => go.transform.parent == null && !go.destroyed).ToArray();
			var roots = SceneManager.AllRoots();
			foreach (var scene in SceneManager.loaded) if (scene != data) roots.RemoveAll(scene.roots.Contains);
			return roots.ToArray();
		}
	}

	internal sealed class SceneData
	{
		public int buildIndex;
		public string name;
		public readonly List<GameObject> roots = new List<GameObject>();
	}

	public static class SceneManager
	{
		internal static readonly List<SceneData> loaded = new List<SceneData> { new SceneData { buildIndex = 0, name = "Scene0" } };
		static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();

		// The host's part: what the scene with this build index holds, made when it loads.
		public static void RegisterScene(int sceneBuildIndex, Action build) { builders[sceneBuildIndex] = build; }

		internal static List<GameObject> AllRoots() {
			var roots = new List<GameObject>();
			foreach (var o in EngineLoop.AllObjectsOfType(typeof(GameObject), false))
				if (((GameObject)o).transform.parent == null) roots.Add((GameObject)o);
			return roots;
		}

		public static int sceneCount { get { return loaded.Count; } }
		public static Scene GetSceneAt(int index) { return new Scene(loaded[index]); }

		internal static void ResetScenes() {
			loaded.Clear();
			loaded.Add(new SceneData { buildIndex = 0, name = "Scene0" });
			builders.Clear();
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) {
			return new AsyncOperation(() => {
				var data = new SceneData { buildIndex = sceneBuildIndex, name = "Scene" + sceneBuildIndex };
				if (mode == LoadSceneMode.Single) {
					foreach (var scene in loaded.ToArray()) foreach (var root in new Scene(scene).GetRootGameObjects()) Object.DestroyImmediate(root);
					loaded.Clear();
				}
				Action build;
				if (builders.TryGetValue(sceneBuildIndex, out build)) {
					var before = new HashSet<GameObject>(AllRoots());
					build();
					foreach (var root in AllRoots()) if (!before.Contains(root)) data.roots.Add(root);
				}
				loaded.Add(data);
			});
		}

		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) {
			var data = loaded.Find(s => s.buildIndex == sceneBuildIndex);
			return UnloadSceneAsync(new Scene(data));
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene) {
			return new AsyncOperation(() => {
				if (scene.data == null || !loaded.Contains(scene.data)) return;
				foreach (var root in scene.GetRootGameObjects()) Object.DestroyImmediate(root);
				loaded.Remove(scene.data);
			});
		}
	}
}
