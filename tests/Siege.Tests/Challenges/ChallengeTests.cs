using System;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Siege.Tests.Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Siege.Tests.Challenges
{
	public class ChallengeTests
	{
		/// <summary>
		/// The logged-in game with what the menu scene holds for the challenge page: the art,
		/// the popups, and the slots of its prefabs.
		/// </summary>
		static ChallengesUI Scene(GameRun run)
		{
			run.Login();
			var sprites = SpriteManager.instance;
			sprites.challengeIcons = new[] { new Sprite(), new Sprite(), new Sprite() };
			sprites.challengesLightColors = sprites.challengesDarkColors = sprites.challengesDarkestColors = new[] { Color.white, Color.cyan, Color.red };
			sprites.cardRarityColor = new[] { Color.white, Color.green, Color.blue, Color.magenta, Color.yellow };
			sprites.cardSprites = Enumerable.Range(0, 100).Select(i => new Sprite()).ToArray();
			UnityEngine.Object.Destroy(run.Pmc.mainMenu.challengeUI.gameObject);
			var page = run.Pmc.mainMenu.challengeUI = new GameObject("Challenges").AddComponent<ChallengesUI>();
			page.entryTemplate.bannerSprites = new[] { new Sprite(), new Sprite(), new Sprite() };
			Nest(page.entryTemplate.gemImage);
			var popup = page.infoPopup;
			Nest(popup.joinButtonGemsContainer.transform);
			Nest(popup.topOneTimeRewardChest);
			Nest(page.challengeProgressUI.dividerTemplate.rewardChestPopup);
			popup.oneTimeRewardIcons = Enumerable.Range(0, 3).Select(i => Nest(new GameObject().AddComponent<Image>())).ToArray();
			popup.oneTimeRewardAmountLabels = Enumerable.Range(0, 3).Select(i => new GameObject().AddComponent<TextMeshProUGUI>()).ToArray();
			popup.oneTimeRewardAtWinsLabels = Enumerable.Range(0, 3).Select(i => new GameObject().AddComponent<TextMeshProUGUI>()).ToArray();
			page.ShowChallengeSelectionScreen();
			Assert.True(run.RunUntil(() => Rows(page).Length > 0, 300));
			return page;
		}

		// The prefabs hold these in a box of their own, which the scripts show and hide.
		static T Nest<T>(T part) where T : Component
		{
			var box = new GameObject("box").transform;
			box.SetParent(part.transform.parent);
			part.transform.SetParent(box);
			return part;
		}

		static ChallengeEntryUI[] Rows(ChallengesUI page)
		{
			return page.entryContainer.GetComponentsInChildren<ChallengeEntryUI>();
		}

		// A change on the server's player, brought over as the reply to a battle brings it.
		static void BattleResult(GameRun run, Action<Player> change)
		{
			var stored = run.Server.Players[run.Pmc.sessionToken];
			change(stored);
			run.Pmc.RefreshRemotePlayer(JsonConvert.DeserializeObject<Player>(JsonConvert.SerializeObject(stored)));
		}

		[Fact]
		public void AFreeEntryRunsToItsOneTimeRewardThenLeavingOpensTheChestAndTheNextEntryCostsGems()
		{
			using (var run = new GameRun())
			{
				var page = Scene(run);
				var row = Rows(page)[0];
				Assert.Equal("Weekend Challenge", row.title.text);
				Assert.Equal("First entry free", row.entryFeeLabel.text);

				row.OnEventPressed();
				Assert.True(page.infoPopup.popupHandler.IsDisplayed);
				Assert.Equal("Free", page.infoPopup.buttonGemsLabel.text);
				Assert.Equal("At 6 wins", page.infoPopup.oneTimeRewardAtWinsLabels[1].text);
				int gems = run.Pmc.player.PlayerProgress.Gems;
				page.infoPopup.OnJoinPress();
				var progress = page.challengeProgressUI;
				Assert.True(run.RunUntil(() => progress.gameObject.activeSelf));
				Assert.Equal(gems, run.Pmc.player.PlayerProgress.Gems);
				Assert.Equal("0/9", progress.winsLabel.text);
				var steps = progress.dividerContainer.GetComponentsInChildren<ChallengeProgressDivider>();
				Assert.Equal(9, steps.Length);
				Assert.Equal(ChallengeProgressDivider.RewardState.Unearned, steps[2].rewardState);

				// Three wins pay the first one-time reward: shown once as earned, with its popup, when
				// the player is back from the battle.
				BattleResult(run, p => { p.ChallengeState.Wins = 3; p.ChallengeHistory.ClaimedChallengeRewards.Add("weekend1/3"); });
				progress.openPending = true;
				Assert.True(run.RunUntil(() => progress.winsLabel.text == "3/9"));
				Assert.Equal(ChallengeProgressDivider.RewardState.Earned, steps[2].rewardState);
				Assert.True(progress.rewardPopupVisible);
				Assert.Equal("Gold", steps[2].nameLabel.text);
				// Another reply's player leaves the open popup alone, so the tap on the leave
				// button only closes the popup.
				BattleResult(run, p => { });
				run.RunFrames(2);
				Assert.True(progress.rewardPopupVisible);
				progress.OnLeavePress();
				Input.SetMouseButton(0, false, false, true);
				EngineLoop.Run(1);
				Input.SetMouseButton(0, false, false, false);
				Assert.False(progress.rewardPopupVisible);

				progress.OnLeavePress();
				Assert.True(run.RunUntil(() => progress.openChestButton.activeSelf));
				Assert.Equal(ChallengeProgressDivider.RewardState.Collected, steps[2].rewardState);

				int gold = run.Pmc.player.PlayerProgress.Gold;
				progress.OnOpenChestPress();
				Assert.True(run.RunUntil(() => page.selectionScreen.activeSelf && string.IsNullOrEmpty(run.Pmc.player.ChallengeState.id)));
				// The chest holds the base gold and one tier's more for each win, and drafts to
				// pick cards from; a first chest also completes an achievement worth 50.
				var chest = run.Pmc.mainMenu.chestPopupUI;
				Assert.Equal("Challenge Draft Chest", chest.chestNameText.text);
				Assert.True(chest.draftPanel.activeSelf);
				Assert.Equal("250", chest.goldText.text);
				Assert.True(run.RunUntil(() => run.Pmc.player.PlayerProgress.Gold == gold + 300));

				// The first entry was the free one.
				row = Rows(page)[0];
				Assert.Equal("10", row.entryFeeLabel.text);
				row.OnEventPressed();
				page.infoPopup.OnJoinPress();
				Assert.True(run.RunUntil(() => progress.gameObject.activeSelf));
				Assert.Equal(gems - 10, run.Pmc.player.PlayerProgress.Gems);
			}
		}

		[Fact]
		public void ChallengesRefuseTooLowALevelTooFewGemsAndAnEndedChallenge()
		{
			using (var run = new GameRun())
			{
				var page = Scene(run);
				var row = Rows(page)[0];
				run.Game.CurrentChallenges.minPlayerLevel = 4;
				row.OnEventPressed();
				Assert.Equal("Challenges unlock at level 5.", run.Pmc.mainMenu.floatingText.text);
				Assert.False(page.infoPopup.popupHandler.IsDisplayed);
				run.Game.CurrentChallenges.minPlayerLevel = 0;

				// Past the free entry, a player short of the fee is sent to the gem store.
				BattleResult(run, p => { p.ChallengeHistory.ChallengeEntryCount["weekend1"] = 1; p.PlayerProgress.Gems = 5; });
				row.OnEventPressed();
				Assert.Equal(run.Pmc.mainMenu.Shop.cantAffordColor, page.infoPopup.buttonGemsLabel.color);
				page.infoPopup.OnJoinPress();
				Assert.True(NotEnoughGemsPopup.instance.popupRoot.activeSelf);
				Assert.True(page.infoPopup.popupHandler.IsDisplayed);
				Assert.True(string.IsNullOrEmpty(run.Pmc.player.ChallengeState.id));

				// A timed challenge that has ended takes its row off the list, and the server
				// refuses to enter it.
				var ended = JsonConvert.DeserializeObject<ChallengeRule>(JsonConvert.SerializeObject(run.Game.CurrentChallenges.Challenges[0]));
				ended.Id = "ended";
				ended.isStandard = false;
				ended.EndDate = DateTime.UtcNow.AddMinutes(-1);
				var endedRow = UnityEngine.Object.Instantiate(page.entryTemplate, page.entryContainer);
				endedRow.gameObject.SetActive(true);
				endedRow.Initialize(ended);
				EngineLoop.Run(1);
				Assert.False(endedRow.gameObject.activeSelf);
				page.infoPopup.Show(ended);
				page.infoPopup.OnJoinPress();
				Assert.True(run.RunUntil(() => InfoPopupUI.instance.infoText.text == "This challenge is not running now."));
			}
		}
	}
}
