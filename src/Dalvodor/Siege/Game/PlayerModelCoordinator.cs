using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Holds the local copy of the player. Every server reply that carries the player replaces it
	/// through RefreshRemotePlayer, which also refreshes the main menu.
	/// </summary>
	public class PlayerModelCoordinator : MonoBehaviour
	{
		public Player player;
		public MainMenuUI mainMenu;
		public GameplayUI gameplayUI;
		public string sessionToken;
		public Clan playerClan;
		public string deviceLinkString;
		/// <summary>The rune the player takes into the next battle; 0 for none.</summary>
		public int selectedRuneId;

		/// <summary>
		/// The login hand-off, called for every login result. A normal login goes on with the rest
		/// of the login chain: the challenge rules, then the battle rules, which finish it.
		/// </summary>
		public void GotRemotePlayer(Player p)
		{
			// WebServiceAPI stores the token of this login before it hands the player over.
			sessionToken = PlayerPrefs.GetString("lastKnownSessionToken", string.Empty);
			var loginState = WebServiceAPI.instance.loginState;
			if (loginState != LoginState.LoggedIn)
			{
				var message = loginState == LoginState.Banned
					? string.Format(I2.Loc.ScriptLocalization.Get("BannedMessage"), WebServiceAPI.instance.banDays)
					: I2.Loc.ScriptLocalization.Get("LoggedInOtherDevice");
				DravaRio.DravaRioSDK.Instance.ShowNativeAlert(I2.Loc.ScriptLocalization.Get("ServerStatus"), message, I2.Loc.ScriptLocalization.Get("ServerStatusButton"), GameMaster.instance.TryARestart);
				return;
			}
			new CurrentChallengeRulesWebRequest(new LoginPayload { Player = p, sessionToken = sessionToken }).Send(true);
		}

		public void RefreshRemotePlayer(Player p, bool refreshUI = true)
		{
			player = p;
			if (refreshUI && mainMenu != null)
			{
				mainMenu.RefreshGold();
				mainMenu.RefreshGems();
			}
		}

		public void PlayerNameUpdated(Player p, string newName)
		{
			RefreshRemotePlayer(p);
		}

		/// <summary>
		/// The server's error code is the localization key of the reason.
		/// </summary>
		public void PlayerNameRejected(string errorCode)
		{
			InfoPopupUI.instance.ShowInfo(I2.Loc.ScriptLocalization.Get(errorCode), I2.Loc.ScriptLocalization.Get("NameRejectedTitle"));
		}

		public void GotDeviceLinkString(string link)
		{
			deviceLinkString = link;
		}

		public void GotDeviceLinkError()
		{
			InfoPopupUI.instance.ShowInfo(I2.Loc.ScriptLocalization.Get("DeviceLinkError"), I2.Loc.ScriptLocalization.Get("DeviceLinkTitle"));
		}

		public void AddProgressToAchievement(AchievementId id)
		{
			WebServiceAPI.instance.AddProgToAchievement(id, 1, this);
		}

		/// <summary>
		/// A completed achievement credits its reward with the player the server sent back.
		/// </summary>
		public void AchievementProgressUpdated(AchievementReportPayload payload)
		{
			if (payload == null || !payload.Succeeded || !payload.JustCompleted)
			{
				return;
			}
			if (payload.Player != null)
			{
				RefreshRemotePlayer(payload.Player);
			}
			if (mainMenu != null)
			{
				mainMenu.ShowFloatingText(string.Format(I2.Loc.ScriptLocalization.Get("AchievementComplete"), I2.Loc.ScriptLocalization.Get(payload.AchievementId.ToString() + "_Name")));
			}
		}

		/// <summary>
		/// Fetches the player's clan: its arrival replaces the clan, reaches the rune info screen and
		/// then the caller, and redraws the rune screen when it is open.
		/// </summary>
		public void RefreshClan(System.Action arrived)
		{
			if (string.IsNullOrEmpty(player.ClanID))
			{
				return;
			}
			new ClanInfoWebRequest().Send(player.ClanID, info => {
				playerClan = info.clan;
				RuneSelectionUI runeUI = mainMenu.runeSelectionUI;
				runeUI.runeInfoPopup.OnClanInfoUpdated(info);
				if (arrived != null)
				{
					arrived();
				}
				if (runeUI.popupHandler.IsDisplayed)
				{
					runeUI.RefreshRunes();
				}
			}, WebRequestErrorHandling.ClanChatRetry);
		}

		/// <summary>
		/// Gives rune points to one of the clan's runes.
		/// </summary>
		public void SendSpendRunePointsMessage(int runeId, int points)
		{
			new SpendRunePointsWebRequest().Send(runeId, points);
		}

		public void ReportAchievements(List<AchievementReportPayload> payloads)
		{
			foreach (var payload in payloads)
			{
				AchievementProgressUpdated(payload);
			}
		}
	}
}
