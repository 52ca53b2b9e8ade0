// Stand-in for UnityEngine.UI: graphics and controls that keep the state the code reads back
// (colors, sprites, texts, slider values clamped to their range) and draw nothing.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

	// The mesh a graphic would fill; nothing is rendered, so it holds nothing.
	public class VertexHelper
	{
		public void Clear() { }
	}

	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color graphicColor = Color.white;
		[SerializeField] Material graphicMaterial;
		protected bool useLegacyMeshGeneration { get; set; } = true;

		public virtual Color color { get { return graphicColor; } set { graphicColor = value; } }
		public virtual Material material { get { return graphicMaterial; } set { graphicMaterial = value; } }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		/// <summary>
		/// Does nothing, while Unity's Graphic rebuilds its geometry and material here when they
		/// are dirty. As a result, overrides of OnPopulateMesh and UpdateMaterial are never reached
		/// through a canvas update.
		/// </summary>
		public virtual void Rebuild(CanvasUpdate update) { }

		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
		protected virtual void UpdateMaterial() { }
		/// <summary>
		/// The mesh is built into a new VertexHelper that is then thrown away, so nothing reaches a
		/// canvas renderer as it would in Unity.
		/// </summary>
		protected virtual void UpdateGeometry() { OnPopulateMesh(new VertexHelper()); }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }

		[SerializeField] Sprite imageSprite;
		public Sprite sprite { get { return imageSprite; } set { imageSprite = value; } }
		public Type type { get; set; }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture rawTexture;
		public Texture texture { get { return rawTexture; } set { rawTexture = value; } }
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string textValue = "";
		public virtual string text { get { return textValue; } set { textValue = value ?? ""; } }
		public int fontSize { get; set; } = 14;
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] bool selectableInteractable = true;
		public bool interactable { get { return selectableInteractable; } set { selectableInteractable = value; } }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float sliderMaxValue = 1f;
		[SerializeField] float sliderValue;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public float maxValue { get { return sliderMaxValue; } set { sliderMaxValue = value; Set(sliderValue); } }
		public virtual float value { get { return sliderValue; } set { Set(value); } }

		// Clamped to the range (from 0, as no caller sets a minimum); listeners hear only real changes.
		protected virtual void Set(float input) {
			float clamped = Mathf.Clamp(input, 0f, sliderMaxValue);
			if (sliderValue == clamped) return;
			sliderValue = clamped;
			onValueChanged.Invoke(clamped);
		}
	}

	public class LayoutElement : UIBehaviour
	{
		public virtual float preferredHeight { get; set; } = -1f;
		public virtual float flexibleHeight { get; set; } = -1f;
	}

	public class ScrollRect : UIBehaviour
	{
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		Vector2 position = Vector2.one * 0.5f;
		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		public float horizontalNormalizedPosition { get { return position.x; } set { SetPosition(new Vector2(value, position.y)); } }
		public float verticalNormalizedPosition { get { return position.y; } set { SetPosition(new Vector2(position.x, value)); } }

		void SetPosition(Vector2 value) {
			var clamped = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
			if (clamped == position) return;
			position = clamped;
			onValueChanged.Invoke(position);
		}
	}
}
