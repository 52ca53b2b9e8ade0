using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// One side's battle screen: the opening gates, the mana bar, the hand of cards the deck dealer
	/// deals (a card dropped on the field is played there through the command forwarder), the rune
	/// the player took along (played once, shown active while it lasts), emotes, and the battle's
	/// result at its end.
	/// </summary>
	public class GameplayUI : MonoBehaviour
	{
		public GameObject gates;
		public Slider manaBar;
		public TextMeshProUGUI manaText;
		public Transform hand;
		public HandCardUI cardTemplate;
		public GameObject runeButton;
		public GameObject runeActive;
		public GameObject[] playerEmotes;
		public GameObject[] opponentEmotes;
		public GameObject endGamePanel;
		public TextMeshProUGUI resultText;
		public TextMeshProUGUI battleTimeText;
		public TextMeshProUGUI destructionPointsText;
		/// <summary>
		/// The main menu's reward popup, handed over by the coordinator.
		/// </summary>
		[NonSerialized]
		public VictoryRewardUI victoryRewardUI;

		GameSimulationContext context;
		CommandForwarder commandForwarder;
		Camera gameCamera;
		readonly List<HandCardUI> handCards = new List<HandCardUI>();
		long runeExpirationFrame;

		public void InitializeGameUI(CommandForwarder commandForwarder, Camera gameCamera, GameSimulationContext context)
		{
			this.commandForwarder = commandForwarder;
			this.gameCamera = gameCamera;
			this.context = context;
			runeExpirationFrame = 0;
			context.runeFactory.RuneActivated += (playerIndex, expirationFrame) => {
				if (playerIndex == commandForwarder.playerIndex) {
					runeExpirationFrame = expirationFrame;
				}
			};
			gameObject.SetActive(true);
			endGamePanel.SetActive(false);
			cardTemplate.gameObject.SetActive(false);
			UpdateManaUI();
		}

		/// <summary>
		/// The battle is gone: the screen forgets it and hides.
		/// </summary>
		public void OnContextRemoved()
		{
			context = null;
			commandForwarder = null;
			foreach (var card in handCards) {
				Destroy(card.gameObject);
			}
			handCards.Clear();
			gameObject.SetActive(false);
		}

		void Update()
		{
			if (context == null) {
				return;
			}
			UpdateManaUI();
			runeButton.SetActive(context.playerProfiles[commandForwarder.playerIndex].ActiveDeck.RuneId != 0 && !context.runeFactory.runePlayed[commandForwarder.playerIndex]);
			runeActive.SetActive(context.lockstepSimulation.SimulationFrame < runeExpirationFrame);
			List<CardStat> held = context.deckDealer.GetHand(commandForwarder.playerIndex);
			for (int i = 0; i < held.Count; i++) {
				if (i == handCards.Count) {
					handCards.Add(Instantiate(cardTemplate, hand));
				}
				handCards[i].Show(this, held[i].spellId, held[i].manaCost);
			}
			for (int i = held.Count; i < handCards.Count; i++) {
				handCards[i].gameObject.SetActive(false);
			}
		}

		public void UpdateManaUI()
		{
			long milliMana = context.manaManager.GetMilliMana(commandForwarder.playerIndex);
			manaBar.maxValue = GameConstants.MaximumMana;
			manaBar.value = milliMana / 1000f;
			manaText.text = (milliMana / 1000).ToString();
		}

		public void StartGameGates()
		{
			gates.SetActive(true);
		}

		public void RemoveGameGates()
		{
			gates.SetActive(false);
		}

		/// <summary>
		/// A card dropped at a screen point is played on the field point under it, seen through
		/// this side's camera: player 1's looks from the other end. Nothing is played before the
		/// gates open or after the end.
		/// </summary>
		public void PlayCard(int cardId, Vector2 screenPosition)
		{
			if (context == null || !context.gameRunning) {
				return;
			}
			Vector3 viewport = gameCamera.ScreenToViewportPoint(screenPosition);
			long x = (long)((viewport.x - 0.5f) * 2f * GameConstants.FieldHalfWidth);
			long y = (long)((viewport.y - 0.5f) * 2f * GameConstants.FieldHalfLength);
			if (commandForwarder.playerIndex == 1) {
				x = -x;
				y = -y;
			}
			commandForwarder.PlayCard(cardId, new Vector2Fixed(x, y));
		}

		// The rune button: the simulation plays the rune once, when its time and the mana allow.
		public void RuneButtonClick()
		{
			if (context != null && context.gameRunning) {
				commandForwarder.PlayRune();
			}
		}

		public void ShowEmote(bool mine, int emoteIndex)
		{
			var emotes = mine ? playerEmotes : opponentEmotes;
			for (int i = 0; i < emotes.Length; i++) {
				emotes[i].SetActive(i == emoteIndex);
			}
		}

		// The end panel's button.
		public void LeaveButtonClick()
		{
			GameCoordinator.instance.LeaveBattle();
		}

		public void EndGame(GameSimulationContext context, bool won, float battleSeconds, PlayerBattleRewardPayload rewardPayload)
		{
			endGamePanel.SetActive(true);
			resultText.text = ScriptLocalization.Get(context.winner == WinningPlayer.Draw ? "BattleDraw" : (won ? "BattleVictory" : "BattleDefeat"));
			battleTimeText.text = UIStringUtils.TimeStringForSeconds(TimeSpan.FromSeconds(battleSeconds), true);
			destructionPointsText.text = rewardPayload.DestructionPoints.ToString();
			if (victoryRewardUI != null) {
				victoryRewardUI.ShowRewards(rewardPayload);
			}
		}
	}
}
