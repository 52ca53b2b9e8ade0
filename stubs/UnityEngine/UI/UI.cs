// Stand-in for UnityEngine.UI: graphics and controls that keep the state the code reads back
// (colors, sprites, texts, slider values clamped to their range, clicks) and draw nothing.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

	// The mesh a graphic would fill; nothing is rendered, so it only counts what was added.
	public class VertexHelper
	{
		public int currentVertCount { get; private set; }
		public void Clear() { currentVertCount = 0; }
		public void AddVert(Vector3 position, Color32 color, Vector2 uv0) { currentVertCount++; }
	}

	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color graphicColor = Color.white;
		[SerializeField] Material graphicMaterial;
		[SerializeField] bool graphicRaycastTarget = true;
		protected bool useLegacyMeshGeneration { get; set; } = true;

		public virtual Color color { get { return graphicColor; } set { graphicColor = value; } }
		public virtual Material material { get { return graphicMaterial; } set { graphicMaterial = value; } }
		public virtual Material materialForRendering { get { return material; } }
		public virtual Texture mainTexture { get { return null; } }
		public virtual bool raycastTarget { get { return graphicRaycastTarget; } set { graphicRaycastTarget = value; } }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
		public virtual void SetLayoutDirty() { }
		public virtual void SetVerticesDirty() { UpdateGeometry(); }
		public virtual void SetMaterialDirty() { UpdateMaterial(); }
		public virtual void Rebuild(CanvasUpdate update) { }
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = color; c.a = alpha; color = c; }
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { color = targetColor; }

		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
		protected virtual void UpdateMaterial() { }
		protected virtual void UpdateGeometry() { OnPopulateMesh(new VertexHelper()); }
	}

	public abstract class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

		[SerializeField] Sprite imageSprite;
		[SerializeField] float imageFillAmount = 1f;
		public Sprite sprite { get { return imageSprite; } set { imageSprite = value; } }
		public Sprite overrideSprite { get; set; }
		public Type type { get; set; }
		public FillMethod fillMethod { get; set; }
		public float fillAmount { get { return imageFillAmount; } set { imageFillAmount = Mathf.Clamp01(value); } }
		public bool preserveAspect { get; set; }
		public override Texture mainTexture { get { return sprite == null ? null : sprite.texture; } }

		public void SetNativeSize() {
			if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture rawTexture;
		public Texture texture { get { return rawTexture; } set { rawTexture = value; } }
		public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
		public override Texture mainTexture { get { return rawTexture; } }
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class Text : MaskableGraphic
	{
		[SerializeField] string textValue = "";
		public virtual string text { get { return textValue; } set { textValue = value ?? ""; } }
		public int fontSize { get; set; } = 14;
		public bool supportRichText { get; set; } = true;
		public bool resizeTextForBestFit { get; set; }
		public TextAnchor alignment { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] bool selectableInteractable = true;
		public bool interactable { get { return selectableInteractable; } set { selectableInteractable = value; } }
		public Graphic targetGraphic { get; set; }
		public virtual bool IsInteractable() {
			if (!selectableInteractable) return false;
			foreach (var group in GetComponentsInParent<CanvasGroup>()) {
				if (!group.interactable) return false;
				if (group.ignoreParentGroups) break;
			}
			return true;
		}
		public virtual void Select() { EventSystem.current?.SetSelectedGameObject(gameObject); }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}

		void Press() {
			if (!IsActive() || !IsInteractable()) return;
			onClick.Invoke();
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float sliderMinValue;
		[SerializeField] float sliderMaxValue = 1f;
		[SerializeField] bool sliderWholeNumbers;
		[SerializeField] float sliderValue;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public float minValue { get { return sliderMinValue; } set { sliderMinValue = value; Set(sliderValue, true); } }
		public float maxValue { get { return sliderMaxValue; } set { sliderMaxValue = value; Set(sliderValue, true); } }
		public bool wholeNumbers { get { return sliderWholeNumbers; } set { sliderWholeNumbers = value; Set(sliderValue, true); } }
		public virtual float value { get { return sliderWholeNumbers ? Mathf.Round(sliderValue) : sliderValue; } set { Set(value, true); } }
		public float normalizedValue {
			get { return Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value); }
			set { this.value = Mathf.Lerp(minValue, maxValue, value); }
		}

		public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

		// Clamped to the range (and rounded for whole numbers); listeners hear only real changes.
		protected virtual void Set(float input, bool sendCallback) {
			float clamped = Mathf.Clamp(input, sliderMinValue, sliderMaxValue);
			if (sliderWholeNumbers) clamped = Mathf.Round(clamped);
			if (sliderValue == clamped) return;
			sliderValue = clamped;
			if (sendCallback) onValueChanged.Invoke(clamped);
		}
	}

	public class LayoutElement : UIBehaviour
	{
		public virtual bool ignoreLayout { get; set; }
		public virtual float minWidth { get; set; } = -1f;
		public virtual float minHeight { get; set; } = -1f;
		public virtual float preferredWidth { get; set; } = -1f;
		public virtual float preferredHeight { get; set; } = -1f;
		public virtual float flexibleWidth { get; set; } = -1f;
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
		public Vector2 velocity { get; set; }
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		public Vector2 normalizedPosition {
			get { return position; }
			set {
				var clamped = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
				if (clamped == position) return;
				position = clamped;
				onValueChanged.Invoke(position);
			}
		}
		public float horizontalNormalizedPosition { get { return position.x; } set { normalizedPosition = new Vector2(value, position.y); } }
		public float verticalNormalizedPosition { get { return position.y; } set { normalizedPosition = new Vector2(position.x, value); } }
		public void StopMovement() { velocity = Vector2.zero; }
	}
}
