/*
 * Builds a logged-in game whose rune screens can run without the scene, the way the scene would
 * set them up. LoggedIn gives the client's player and the server's stored copy the same level,
 * gems, rune points and runes, so client checks and server calls see the same state. It then sets
 * up the sprite and audio managers, marks each rank's unlock and the rune help as seen, and
 * creates the selection screen and its info popup with every slot array they index. Entry finds a
 * rune's row on the selection screen by its localized name, and the tests press that row.
 */
using System;
using System.Linq;
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Siege.Tests.Runes
{
	/// <summary>
	/// The logged-in game with the rune screens filled in as the scene fills them: rank colours and
	/// rune icons, the per-rank slots of the selection screen, the info screen's buttons, rows and
	/// effects. Rank one is open (tier 2 reached) and each rank's unlock has been seen.
	/// </summary>
	static class RuneScene
	{
		/// <summary>
		/// The server's record of the logged-in player, looked up by its session token, where
		/// server-side changes can be checked.
		/// </summary>
		public static Player Stored(GameRun run) { return run.Server.Players[run.Pmc.sessionToken]; }

		public static RuneSelectionUI Screen(GameRun run) { return run.Pmc.mainMenu.runeSelectionUI; }

		/// <param name="runes">The player's runes on both sides, as (rune id, level, minutes since used).</param>
		public static GameRun LoggedIn(int runePoints, params (int id, int level, int usedMinutesAgo)[] runes)
		{
			var run = new GameRun();
			run.Login();
			// Both copies get the same values, so the client and the server agree before any
			// request.
			foreach (var player in new[] { run.Pmc.player, Stored(run) })
			{
				player.PlayerProgress.Level = 2;
				player.PlayerProgress.HighestTier = 1;
				player.PlayerProgress.Gems = 10;
				player.Season.RunePoints = runePoints;
				// LastUsed is counted back from the current time, so a rune's cooldown is measured
				// against the time the test actually runs.
				player.Season.Runes = runes.Select(r => new RuneStat() { RuneId = r.id, Level = r.level, LastUsed = DateTime.UtcNow.AddMinutes(-r.usedMinutesAgo) }).ToList();
			}
			var sprites = new GameObject("SpriteManager").AddComponent<SpriteManager>();
			sprites.runeRankColors = new[] { Color.cyan, Color.green, Color.blue, Color.magenta };
			// Ids 1 to 22 get an icon each, named by id.
			sprites.runeIcons = Enumerable.Range(1, 22).Select(i => new Sprite() { name = "rune" + i }).ToArray();
			sprites.cardSprites = Enumerable.Range(0, 100).Select(i => new Sprite()).ToArray();
			sprites.clanIcons = sprites.clanBorders = sprites.clanBackgrounds = new System.Collections.Generic.List<Sprite>() { new Sprite(), new Sprite() };
			sprites.cardRarityColor = sprites.cardHighlightColor = new[] { Color.white, Color.green, Color.blue, Color.magenta, Color.yellow };
			new GameObject("AudioManager").AddComponent<AudioManager>();
			for (int rank = 0; rank < 4; rank++)
			{
				// Each rank's unlock is marked as seen for the current season.
				PlayerPrefs.SetInt("Unlock" + rank + "Seen", run.Pmc.player.Season.SeasonId);
			}
			PlayerPrefs.SetInt("RuneHelpSeen", 1);

			var ui = new GameObject("RuneSelection").AddComponent<RuneSelectionUI>();
			ui.transform.SetParent(run.Pmc.mainMenu.transform);
			run.Pmc.mainMenu.runeSelectionUI = ui;
			ui.runeInfoButtons = Slots(4, () => new GameObject());
			ui.rankAwardContainer = Slots(4, () => new GameObject());
			ui.collectButton = Slots(4, () => new GameObject());
			ui.collectedLabel = Slots(4, () => new GameObject());
			// The award image sits two levels below a slot: award, then card, then slot.
			ui.rankAwardImage = Slots(4, () => {
				var image = new GameObject("award").AddComponent<Image>();
				image.transform.SetParent(new GameObject("card").transform);
				image.transform.parent.SetParent(new GameObject("slot").transform);
				return image;
			});
			ui.rankAwardGlowImage = Slots(4, () => new GameObject().AddComponent<Image>());
			ui.rankAwardIcon = Slots(4, () => new GameObject().AddComponent<Image>());
			ui.rankRewardAmount = Slots(4, () => new GameObject().AddComponent<TextMeshProUGUI>());
			ui.rankRewardNameLabel = Slots(4, () => new GameObject().AddComponent<TextMeshProUGUI>());
			ui.rankAwardScalers = Slots(4, () => new GameObject().AddComponent<UIScaler>());
			// Left empty; a test that needs a chest award puts it in its own slot.
			ui.chestAwards = new ChestUI[4];

			var info = ui.runeInfoPopup;
			info.contributeButtons = Slots(3, () => new GameObject().AddComponent<Image>());
			info.contributeButtonLabels = Slots(3, () => new GameObject().AddComponent<TextMeshProUGUI>());
			info.darkRowColors = new[] { Color.black, Color.black, Color.black, Color.black };
			info.upgradeEffects = Slots(3, () => new GameObject().AddComponent<ParticleSystem>());
			info.buttonContainer.AddComponent<LayoutElement>();
			info.runePointPrefab.gameObject.AddComponent<Image>();
			info.runePointPrefab.gameObject.AddComponent<TrailRenderer>();
			info.infoStatUiPrefab.gameObject.AddComponent<Image>();
			// Caps how many rune points are animated for one upgrade, and how long each one takes
			// to move, so the tests finish within a few frames.
			info.maxAnimatedPoints = 5;
			info.upgradeMoveDuration = 0.2f;
			// The info popup starts hidden and opens when a rune is pressed.
			info.gameObject.SetActive(false);
			return run;
		}

		/// <summary>
		/// Calls make once for each slot, so no two slots share an object.
		/// </summary>
		static T[] Slots<T>(int count, Func<T> make) { return Enumerable.Range(0, count).Select(i => make()).ToArray(); }

		/// <summary>The selection screen's entry of a rune, by its shown name.</summary>
		public static RuneProgressEntryUI Entry(GameRun run, int runeId)
		{
			string name = I2.Loc.ScriptLocalization.Get("RuneName_" + runeId);
			var ui = Screen(run);
			// Searches all four rank containers; First throws if no row shows that name, so a
			// missing rune fails the test at this point.
			return new[] { ui.clanRuneContainer, ui.rankOneRuneContainer, ui.rankTwoRuneContainer, ui.rankThreeRuneContainer }
				.SelectMany(container => container.GetComponentsInChildren<RuneProgressEntryUI>()).First(e => e.nameLabel.text == name);
		}
	}
}
