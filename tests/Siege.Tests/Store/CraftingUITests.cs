/*
 * Drives the crafting screen for card 1 in a logged-in store scene. The screen reads the client's
 * player, while a craft or salvage changes the server's stored player. Give sets level, dust and
 * gold on both copies so they agree until a test makes them differ on purpose. Open builds the
 * screen, wires each slider to its update method and initialises it with the client's card. The up
 * buttons move the sliders and the press buttons send the request, so each test waits for the
 * totals text and for the process effects to end before checking results.
 */
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Siege.Tests.Store
{
	public class CraftingUITests
	{
		const int CardId = 1; // common: 10 dust and 20 gold a copy, salvaged for 1-2 dust

		/// <summary>
		/// The server's copy of this session's player, looked up again by session token on every
		/// call.
		/// </summary>
		static Player Stored(GameRun run) { return run.Server.Players[run.Pmc.sessionToken]; }

		// The player as both sides hold it, at a level where crafting is unlocked.
		static void Give(GameRun run, int dust, int gold)
		{
			foreach (var player in new[] { run.Pmc.player, Stored(run) })
			{
				player.PlayerProgress.Level = 3;
				player.PlayerProgress.CraftingDust = dust;
				player.PlayerProgress.Gold = gold;
			}
		}

		static CraftingUI Open(GameRun run)
		{
			var craft = StoreScene.Screen<CraftingUI>("Crafting");
			craft.craftingProcessEffects.AddComponent<Image>();
			// These listeners make each slider move refresh the cost and dust texts, which the
			// asserts read right after the up presses.
			craft.craftSlider.onValueChanged.AddListener(v => craft.UpdateCraftSlider());
			craft.salvageSlider.onValueChanged.AddListener(v => craft.UpdateSalvageSlider());
			craft.InitializeCraftingUI(run.Pmc.player.GetCardById(CardId, false));
			return craft;
		}

		[Fact]
		public void CraftingCopiesSpendsDustAndGoldOnTheServerAndShowsTheNewTotals()
		{
			using (var run = StoreScene.LoggedIn())
			{
				Give(run, 100, 1000);
				int copies = Stored(run).GetCardById(CardId, false).Quantity;
				var craft = Open(run);
				Assert.True(craft.disabler.IsDisplayed);
				Assert.Equal("10", craft.dustCostPer.text);
				Assert.Equal("1-2", craft.dustPerCard.text);
				Assert.Equal("100", craft.totalDust.text);
				Assert.Equal(10f, craft.craftSlider.maxValue); // 100 dust / 10 a copy

				// Two up presses choose two copies: 2 x 10 = 20 dust and 2 x 20 = 40 gold.
				craft.OnCraftUpPress();
				craft.OnCraftUpPress();
				Assert.Equal("20", craft.dustCost.text);
				Assert.Equal("40", craft.goldCost.text);
				craft.OnCraftPress();
				// 100 - 20 = 80 dust is shown once the server has answered and the effects have
				// stopped.
				Assert.True(run.RunUntil(() => craft.totalDust.text == "80" && !craft.craftingProcessEffects.activeSelf, 300));
				Assert.Equal(copies + 2, Stored(run).GetCardById(CardId, false).Quantity);
				// 1000 - 40 = 960 gold remains on the client.
				Assert.Equal(960, run.Pmc.player.PlayerProgress.Gold);
				craft.DisableUI();
				Assert.False(craft.disabler.IsDisplayed);
			}
		}

		[Fact]
		public void CraftTheServerFindsUnaffordableIsRefusedAndTheScreenCanClose()
		{
			using (var run = StoreScene.LoggedIn())
			{
				Give(run, 100, 1000);
				var craft = Open(run);
				// Only the server's dust is zeroed, so the client still offers the craft, the
				// server refuses it, and the client then takes the server's zero.
				Stored(run).PlayerProgress.CraftingDust = 0;
				craft.OnCraftUpPress();
				craft.OnCraftPress();
				Assert.True(run.RunUntil(() => run.Pmc.player.PlayerProgress.CraftingDust == 0 && craft.totalDust.text == "0", 300));
				Assert.Equal("Not enough dust or gold.", run.Pmc.mainMenu.floatingText.text);
				// With zero dust, the craft slider's maximum drops to 0 copies.
				Assert.Equal(0f, craft.craftSlider.maxValue);
				craft.DisableUI();
				Assert.False(craft.disabler.IsDisplayed);

				// A refused salvage hides the card its animation showed.
				run.Pmc.player.GetCardById(CardId, false).Quantity = 2;
				Stored(run).GetCardById(CardId, false).Quantity = 0;
				craft.InitializeCraftingUI(run.Pmc.player.GetCardById(CardId, false));
				craft.OnSalvageUpPress();
				craft.OnSalvagePress();
				Assert.True(craft.salvageCard.gameObject.activeSelf);
				Assert.True(run.RunUntil(() => craft.totalDust.text == "0" && !craft.craftingProcessEffects.activeSelf, 300));
				Assert.False(craft.salvageCard.gameObject.activeSelf);
			}
		}

		[Fact]
		public void SalvageCountsTheDustGainedUpFromTheOldTotal()
		{
			using (var run = StoreScene.LoggedIn())
			{
				Give(run, 100, 0);
				foreach (var player in new[] { run.Pmc.player, Stored(run) })
				{
					player.GetCardById(CardId, false).Quantity = 5;
				}
				var craft = Open(run);
				// Five copies allow at most five to be salvaged.
				Assert.Equal(5f, craft.salvageSlider.maxValue);
				craft.OnSalvageUpPress();
				craft.OnSalvageUpPress();
				// Two copies at 1-2 dust each give 2-4 dust.
				Assert.Equal("2-4", craft.dustQuantity.text);
				craft.OnSalvagePress();
				Assert.True(run.RunUntil(() => !string.IsNullOrEmpty(craft.salvageDustCount.text) && !craft.craftingProcessEffects.activeSelf, 300));
				// The dust gained is random within 2-4, so the test reads it from the count text
				// and checks that the total is 100 plus that amount.
				int gained = int.Parse(craft.salvageDustCount.text);
				Assert.InRange(gained, 2, 4);
				Assert.Equal((100 + gained).ToString(), craft.totalDust.text);
				// 5 - 2 = 3 copies remain on the server.
				Assert.Equal(3, Stored(run).GetCardById(CardId, false).Quantity);
			}
		}
	}
}
