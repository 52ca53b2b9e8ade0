using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A card of the hand on the battle screen: dragged onto the field and dropped, it is played
	/// where it lands.
	/// </summary>
	public class HandCardUI : MonoBehaviour, IEndDragHandler
	{
		public TextMeshProUGUI cardName;
		public TextMeshProUGUI manaCost;
		public int cardId;

		GameplayUI gameplayUI;

		public void Show(GameplayUI gameplayUI, int cardId, int cost)
		{
			this.gameplayUI = gameplayUI;
			this.cardId = cardId;
			cardName.text = ScriptLocalization.Get(cardId + "_Name");
			manaCost.text = cost.ToString();
			gameObject.SetActive(true);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			gameplayUI.PlayCard(cardId, eventData.position);
		}
	}
}
