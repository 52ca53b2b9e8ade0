/*
 * Tests OpenHyperlinks on a TextMeshPro label whose text holds one link tag. The helper builds the
 * label under a canvas, with or without a world camera, and places the mouse at known x positions.
 * A click inside the link's span must record the link's address in Application.openedURLs, and a
 * click outside it must record nothing, whether or not the canvas has a camera.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Siege.Tests.PluginScripts
{
	public class OpenHyperlinksTests
	{
		/// <summary>
		/// Resets the engine loop and the recorded addresses, so each test sees only the links it
		/// opened.
		/// </summary>
		public OpenHyperlinksTests() { EngineLoop.Reset(); Application.openedURLs.Clear(); }

		static OpenHyperlinks MakeLinkedText(bool canvasHasCamera) {
			var canvas = new GameObject("Canvas").AddComponent<Canvas>();
			// Only with a camera; the second test checks an overlay canvas with none.
			if (canvasHasCamera) canvas.worldCamera = new GameObject("Camera").AddComponent<Camera>();
			var label = new GameObject("Label");
			label.transform.SetParent(canvas.transform);
			// 20 visible characters over 200 units from x 0: "the rules" covers x 50 to 140.
			label.transform.localPosition = new Vector3(100f, 10f, 0f);
			var text = label.AddComponent<TextMeshProUGUI>();
			text.rectTransform.sizeDelta = new Vector2(200f, 20f);
			// The address inside the link tag is what a click on "the rules" opens.
			text.text = "Read <link=\"https://example.com/rules\">the rules</link> first";
			return label.AddComponent<OpenHyperlinks>();
		}

		[Fact]
		public void ClickOnLinkOpensItsAddressAndElsewhereNothing() {
			var links = MakeLinkedText(true);

			// x 20 falls on "Read", outside the link's 50 to 140.
			Input.mousePosition = new Vector3(20f, 10f, 0f);
			links.OnPointerClick(new PointerEventData(null));
			Assert.Empty(Application.openedURLs);

			// x 75 is inside the link.
			Input.mousePosition = new Vector3(75f, 10f, 0f);
			links.OnPointerClick(new PointerEventData(null));
			Assert.Equal(new[] { "https://example.com/rules" }, Application.openedURLs);
		}

		[Fact]
		public void OverlayCanvasWithoutCameraOpensLinksToo() {
			var links = MakeLinkedText(false);
			Input.mousePosition = new Vector3(75f, 10f, 0f);
			links.OnPointerClick(new PointerEventData(null));
			Assert.Equal(new[] { "https://example.com/rules" }, Application.openedURLs);
		}
	}
}
