/*
 * Shows a victory-point reset number and fades the marker in or out by tweening a CanvasGroup's
 * alpha. Initialize sets the number, and FadeIn and FadeOut each replace any fade still running.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

namespace Dalvodor.Siege.Game
{
    public class SeasonResetMarkerUI : MonoBehaviour
    {
        public bool isShowing { get; set; }

		public TextMeshProUGUI vpLabel;
		public int victoryPointReset { get; set; }

		public RectTransform trans;
		public CanvasGroup canvG;
		public float fadeDuration;
		public Ease fadeEase;

		private Tweener fadeTween;

		public void Initialize(int victoryPointReset)
		{
			this.victoryPointReset = victoryPointReset;
			// "N0" formats with group separators and no decimals, so 12500 shows as "12,500" under
			// an en-US culture.
			vpLabel.text = victoryPointReset.ToString("N0");
		}

		public void FadeIn()
		{
			// Killing the running tween first stops a half-finished opposite fade from fighting
			// the new one over the alpha.
			if (fadeTween != null)
			{
				fadeTween.Kill();
				fadeTween = null;
			}

            // The flag flips when the fade starts, not when it finishes.
            isShowing = true;
			fadeTween = canvG.DOFade(1, fadeDuration).SetEase(fadeEase);
		}

		public void FadeOut()
		{
			if (fadeTween != null)
			{
				fadeTween.Kill();
				fadeTween = null;
			}

            isShowing = false;
			fadeTween = canvG.DOFade(0, fadeDuration).SetEase(fadeEase);
		}
    }
}
