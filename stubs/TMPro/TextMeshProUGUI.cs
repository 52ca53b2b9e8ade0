// Stand-in for TextMesh Pro's UI text: keeps its text and color, reads <link> tags out of the rich
// text into textInfo, and finds the link under a screen point with a plain layout (the visible
// characters in one line of equal cells across the text's rect, nothing drawn). The TMPro types
// already in src/TMPro are not repeated here.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_FontAsset : UnityEngine.Object { }

	public struct TMP_LinkInfo
	{
		internal string linkId;
		internal int linkTextfirstCharacterIndex;
		internal int linkTextLength;

		public string GetLinkID() { return linkId; }
	}

	public class TMP_TextInfo
	{
		internal int characterCount;
		internal int linkCount;
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		static readonly Regex tag = new Regex("<(/?)([a-zA-Z]+)(?:=\"?([^\">]*)\"?)?[^>]*>");

		[SerializeField] string textValue = "";
		TMP_TextInfo info;

		public virtual string text {
			get { return textValue; }
			set { textValue = value ?? ""; info = null; }
		}

		public TMP_TextInfo textInfo { get { return info ?? (info = Parse(textValue)); } }

		// Rich-text tags take no room; each <link="id">...</link> covers the characters between.
		static TMP_TextInfo Parse(string source) {
			var links = new List<TMP_LinkInfo>();
			var visible = new StringBuilder();
			int at = 0;
			foreach (Match m in tag.Matches(source)) {
				visible.Append(source, at, m.Index - at);
				at = m.Index + m.Length;
				if (m.Groups[2].Value.ToLowerInvariant() != "link") continue;
				if (m.Groups[1].Value.Length == 0) {
					links.Add(new TMP_LinkInfo { linkId = m.Groups[3].Value, linkTextfirstCharacterIndex = visible.Length });
				} else if (links.Count > 0) {
					var last = links[links.Count - 1];
					last.linkTextLength = visible.Length - last.linkTextfirstCharacterIndex;
					links[links.Count - 1] = last;
				}
			}
			visible.Append(source, at, source.Length - at);
			return new TMP_TextInfo { characterCount = visible.Length, linkCount = links.Count, linkInfo = links.ToArray() };
		}
	}

	public class TextMeshProUGUI : TMP_Text { }

	public static class TMP_TextUtilities
	{
		// Nothing is rendered, so the screen point stands for the world point on the text's canvas.
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) {
			var info = text.textInfo;
			Rect area = text.rectTransform.rect;
			Vector3 local = text.rectTransform.InverseTransformPoint(position);
			if (info.characterCount == 0 || !area.Contains(new Vector2(local.x, local.y))) return -1;
			int character = (int)((local.x - area.xMin) / area.width * info.characterCount);
			for (int i = 0; i < info.linkCount; i++) {
				var link = info.linkInfo[i];
				if (character >= link.linkTextfirstCharacterIndex && character < link.linkTextfirstCharacterIndex + link.linkTextLength) return i;
			}
			return -1;
		}
	}
}
