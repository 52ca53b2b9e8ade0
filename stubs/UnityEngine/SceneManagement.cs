// Stand-in for UnityEngine.SceneManagement: scenes are not written, so a loaded scene stays
// empty and every root object belongs to the first loaded scene. Loads take one frame and
// honour allowSceneActivation.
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
			var roots = new List<GameObject>();
			if (data == null || data != SceneManager.loaded[0]) return roots.ToArray();
			foreach (var o in EngineLoop.AllObjectsOfType(typeof(GameObject), true)) {
				var go = (GameObject)o;
				if (go.transform.parent == null && !go.destroyed) roots.Add(go);
			}
			return roots.ToArray();
		}
	}

	internal sealed class SceneData
	{
		public int buildIndex;
		public string name;
	}

	public static class SceneManager
	{
		internal static readonly List<SceneData> loaded = new List<SceneData> { new SceneData { buildIndex = 0, name = "Scene0" } };

		public static int sceneCount { get { return loaded.Count; } }
		public static Scene GetSceneAt(int index) { return new Scene(loaded[index]); }

		internal static void ResetScenes() {
			loaded.Clear();
			loaded.Add(new SceneData { buildIndex = 0, name = "Scene0" });
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) {
			return new AsyncOperation(() => {
				var data = new SceneData { buildIndex = sceneBuildIndex, name = "Scene" + sceneBuildIndex };
				if (mode == LoadSceneMode.Single) {
					foreach (var scene in loaded.ToArray()) foreach (var root in new Scene(scene).GetRootGameObjects()) Object.DestroyImmediate(root);
					loaded.Clear();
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
