// Stand-in for Unity's assets: ScriptableObject, Texture/Texture2D (size read from PNG/JPEG bytes,
// no pixels), Sprite, Material and Shader (named properties kept), AudioClip, TextAsset. A blank
// one is the placeholder art that the scene wiring hands to a serialized field.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type) {
			var instance = (ScriptableObject)Activator.CreateInstance(type, true);
			SceneWiring.FillFields(instance);
			Messages.Send(instance, "Awake");
			Messages.Send(instance, "OnEnable");
			return instance;
		}
	}

	public class Texture : Object
	{
		internal int widthValue, heightValue;
		public virtual int width { get { return widthValue; } set { widthValue = value; } }
		public virtual int height { get { return heightValue; } set { heightValue = value; } }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { widthValue = width; heightValue = height; }
		internal Texture2D() { }

		public byte[] encodedData { get; private set; }

		// Only the image size is decoded (PNG header or JPEG frame); the bytes are kept as given.
		public bool LoadImage(byte[] data) {
			// Unity decodes the pixels into the texture; in this stub nothing but the width and
			// height changes.
			if (data == null || data.Length < 24) return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') {
				widthValue = BigEndian(data, 16, 4);
				heightValue = BigEndian(data, 20, 4);
				encodedData = data;
				return true;
			}
			if (data[0] == 0xFF && data[1] == 0xD8) {
				for (int i = 2; i + 9 < data.Length;) {
					if (data[i] != 0xFF) { i++; continue; }
					byte marker = data[i + 1];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
						heightValue = BigEndian(data, i + 5, 2);
						widthValue = BigEndian(data, i + 7, 2);
						encodedData = data;
						return true;
					}
					i += 2 + BigEndian(data, i + 2, 2);
				}
			}
			return false;
		}

		/// <summary>
		/// Does nothing in this stub; Unity uploads the texture's pixel changes to the GPU.
		/// </summary>
		public void Apply() { }

		static int BigEndian(byte[] data, int offset, int count) {
			int v = 0;
			for (int i = 0; i < count; i++) v = (v << 8) | data[offset + i];
			return v;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture?.name ?? "" };
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		public static int PropertyToID(string name) {
			if (!propertyIds.TryGetValue(name, out int id)) propertyIds[name] = id = propertyIds.Count + 1;
			return id;
		}

		// Every shader the project names exists; the same name gives the same shader.
		public static Shader Find(string name) {
			// Unity's Shader.Find returns null for a shader it cannot find; this stub never does.
			if (!shaders.TryGetValue(name, out var shader) || shader == null) shaders[name] = shader = new Shader { name = name };
			return shader;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
		readonly Dictionary<int, float> floats = new Dictionary<int, float>();

		public Shader shader { get; set; }

		public Material() { }
		public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
		public Material(Material source) {
			shader = source.shader;
			name = source.name;
			foreach (var p in source.colors) colors[p.Key] = p.Value;
			foreach (var p in source.floats) floats[p.Key] = p.Value;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { colors[nameID] = value; }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		public Color GetColor(int nameID) { return colors.TryGetValue(nameID, out var c) ? c : Color.white; }
		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { floats[nameID] = value; }
		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { return floats.TryGetValue(nameID, out var f) ? f : 0f; }
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
		public string text { get { return Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
	}
}

namespace UnityEngine
{
	// Resources: no asset is packed into Resources folders here, so every load finds nothing and
	// the caller falls back to its plain look.
	public static class Resources
	{
		/// <summary>
		/// Always null in this stub; Unity returns the asset found at that path inside a Resources
		/// folder, and null only when none matches.
		/// </summary>
		public static T Load<T>(string path) where T : Object { return null; }
	}
}
