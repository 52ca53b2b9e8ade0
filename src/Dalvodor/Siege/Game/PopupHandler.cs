using DG.Tweening;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Shows and hides a popup's root (the object it sits on) with a fade of a CanvasGroup on that
	/// root. IsDisplayed follows the calls, not the fade, so a popup that is fading out already
	/// counts as closed.
	/// </summary>
	public class PopupHandler : MonoBehaviour
	{
		public float fadeDuration = 0.25f;

		public bool IsDisplayed { get; private set; }

		private CanvasGroup canvasGroup;

		private Tweener fade;

		public void Show()
		{
			IsDisplayed = true;
			gameObject.SetActive(true);
			CanvasGroup group = Group();
			StopFade();
			group.interactable = true;
			group.blocksRaycasts = true;
			group.alpha = 0f;
			fade = group.DOFade(1f, fadeDuration);
		}

		public void Hide()
		{
			IsDisplayed = false;
			CanvasGroup group = Group();
			StopFade();
			// Input is cut at once so nothing is pressed while the popup fades out.
			group.interactable = false;
			group.blocksRaycasts = false;
			if (!gameObject.activeInHierarchy)
			{
				gameObject.SetActive(false);
				return;
			}
			fade = group.DOFade(0f, fadeDuration).OnComplete(delegate
			{
				gameObject.SetActive(false);
			});
		}

		private CanvasGroup Group()
		{
			if (canvasGroup == null)
			{
				canvasGroup = GetComponent<CanvasGroup>();
				if (canvasGroup == null)
				{
					canvasGroup = gameObject.AddComponent<CanvasGroup>();
				}
			}
			return canvasGroup;
		}

		private void StopFade()
		{
			if (fade != null)
			{
				fade.Kill();
				fade = null;
			}
		}
	}
}
