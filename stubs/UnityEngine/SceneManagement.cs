// Stand-in for UnityEngine.SceneManagement: scenes are not written, so a loaded scene starts
// empty; the host fills it from the sceneLoaded event with MoveGameObjectToScene, as a scene's
// content would arrive. Loads take one frame and honour allowSceneActivation.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal readonly SceneData data;
		internal Scene(SceneData data) { this.data = data; }
		public int buildIndex { get { return data?.buildIndex ?? -1; } }
		public string name { get { return data?.name; } }
		public bool isLoaded { get { return data != null && SceneManager.loaded.Contains(data); } }
		public bool IsValid() { return data != null; }
		public int rootCount { get { return GetRootGameObjects().Length; } }

		public GameObject[] GetRootGameObjects() {
			var roots = new List<GameObject>();
			if (data == null) return roots.ToArray();
			if (data == SceneManager.loaded[0]) {
				// The first scene holds every root object not moved into another scene.
				foreach (var o in EngineLoop.AllObjectsOfType(typeof(GameObject), true)) {
					var go = (GameObject)o;
					if (go.transform.parent == null && !go.destroyed && SceneManager.SceneOf(go) == data) roots.Add(go);
				}
			} else {
				foreach (var go in data.roots) if (go != null && go.transform.parent == null) roots.Add(go);
			}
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

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static int sceneCount { get { return loaded.Count; } }
		public static Scene GetSceneAt(int index) { return new Scene(loaded[index]); }
		public static Scene GetActiveScene() { return new Scene(loaded[0]); }

		internal static void ResetScenes() {
			loaded.Clear();
			loaded.Add(new SceneData { buildIndex = 0, name = "Scene0" });
		}

		internal static SceneData SceneOf(GameObject go) {
			for (int i = 1; i < loaded.Count; i++) if (loaded[i].roots.Contains(go)) return loaded[i];
			return loaded[0];
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) {
			return new AsyncOperation(() => {
				var data = new SceneData { buildIndex = sceneBuildIndex, name = "Scene" + sceneBuildIndex };
				if (mode == LoadSceneMode.Single) {
					foreach (var scene in loaded.ToArray()) foreach (var root in new Scene(scene).GetRootGameObjects()) Object.DestroyImmediate(root);
					loaded.Clear();
				}
				loaded.Add(data);
				sceneLoaded?.Invoke(new Scene(data), mode);
			});
		}

		public static void MoveGameObjectToScene(GameObject go, Scene scene) {
			foreach (var s in loaded) s.roots.Remove(go);
			if (scene.data != loaded[0]) scene.data.roots.Add(go);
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
