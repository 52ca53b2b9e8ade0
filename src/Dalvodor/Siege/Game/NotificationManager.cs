/*
 * Schedules the player's local device notifications from their saved progress and clears them when
 * the app returns. When the app loses focus or quits after Initialize has run,
 * SchedulePlayerNotifications first cancels everything pending. It then queues one notification
 * per unlocking chest, a reminder when chests sit idle, and timers for the champion chest, the
 * clan donation request and each rune cooldown. Regaining focus cancels them all, so the
 * notifications are left in place only while the app is in the background.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using DravaRio;
using DravaRio.Notifications;
using System;

namespace Dalvodor.Siege.Game
{
    public class NotificationManager : MonoBehaviour
    {
        /// <summary>
        /// Instance Variables
        /// </summary>
        public static NotificationManager instance;
        /// <summary>
        /// Stays false until Initialize runs; the focus and quit handlers do nothing before then.
        /// </summary>
        public bool hasInitialized
        {
            get;
            set;
        }

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Run at start to prepare my stuff
        /// </summary>
        public void Initialize()
        {
            hasInitialized = true;
        }

        public void RegisterForNotification()
        {
   
        }

        /// <summary>
        /// Cancel all notifications to be rescheduled
        /// </summary>
        public void CancelAllNotifications()
        {
            // Skipped when the SDK instance is absent; the badge reset below runs either way.
            if(DravaRioSDK.Instance != null) {
                DravaRioSDK.Instance.ClearAllLocalNotifications();
                DravaRioSDK.Instance.CancelAllLocalNotifications();
            }
            ResetAppBadgeIcon();
        }

        private void ResetAppBadgeIcon()
        {
        }

        /// <summary>
        /// Run this method when we are re-scheduling notifications
        /// </summary>
        /// <param name="player"></param>
        public void SchedulePlayerNotifications(Player player)
        {
            // Pending notifications are cleared even when the null check below returns early.
            CancelAllNotifications();
			Debug.Log("SchedulePlayerNotifications called");
			if(player == null || GameMaster.instance == null) {
				Debug.Log("Player or Gamemaster instance is null");
				return;
			}
			bool foundLockedChests = false;
			bool foundUnlockingChests = false;
            //Chest Notifications
			Debug.Log("Checking chests");
			int i = 0;
            // Empty slots are null. Any non-null slot counts as a held chest, but only a slot with
            // IsUnlocking gets a timer, and its text uses the chest's localized "<ChestName>_Name"
            // key.
            foreach (ChestSlot slot in player.PlayerProgress.CurrentChests)
            {
				if(slot == null) {
					i++;
					continue;
				}
				foundLockedChests = true;
				if (slot.IsUnlocking)
                {
                    TimeSpan length = slot.TimeToOpen(GameMaster.instance.MetaRuleset, player, GameMaster.instance.ClientTimeUTC());
					ScheduleLocalNotification(length, string.Format(I2.Loc.ScriptLocalization.Get("ChestUnlocked"),I2.Loc.ScriptLocalization.Get(GameMaster.instance.MetaRuleset.GetChestById(slot.Rarity).ChestName + "_Name")));
					foundUnlockingChests = true;
                }
				i++;
            }
            //No consuming chest notifications
			Debug.Log("Checking forgot");
			// Fires 30 seconds out when chests are held but none is unlocking, for example two
			// locked chests and no unlock started.
			if(foundLockedChests && !foundUnlockingChests) {
				ScheduleLocalNotification(TimeSpan.FromSeconds(30),I2.Loc.ScriptLocalization.Get("ForgotUnlock"));
			}


			Debug.Log("Checking champion chests");
			//Champion Chest Notifications
			// A chest time already passed gives no notification, as in the donation case below.
			if(player.ChampionChestCount < 1 && player.NextChampionChest > GameMaster.instance.ClientTimeUTC()) {
				// The delay is the time left until the next champion chest; a chest due in 2 hours
				// gives a 2-hour notification.
				TimeSpan length = player.NextChampionChest - GameMaster.instance.ClientTimeUTC();
				ScheduleLocalNotification(length,I2.Loc.ScriptLocalization.Get("ChampionChestReady"));
			}
			
			Debug.Log("Checking donation requests");
			//Donation Notifications
			if(!String.IsNullOrEmpty(player.ClanName) && player.NextDonationRequestTime > GameMaster.instance.ClientTimeUTC()) {
				// Only players in a clan whose next request time is still ahead get this.
				TimeSpan length = player.NextDonationRequestTime - GameMaster.instance.ClientTimeUTC();
				ScheduleLocalNotification(length,I2.Loc.ScriptLocalization.Get("DonationRequestAvailable"));
			}
			
			Debug.Log("Checking runes");
			//Rune Notifications
			foreach(RuneStat playerRuneStat in player.Season.Runes) {
				MetaRuneRule runeRule = GameMaster.instance.MetaRuleset.GetRuneRule(playerRuneStat.RuneId);
				TimeSpan timeRemaining = player.GetRuneCooldownRemaining(runeRule, playerRuneStat.RuneId, GameMaster.instance.ClientTimeUTC());
				// A rune with no cooldown left, or zero remaining, gets no notification.
				if(timeRemaining > TimeSpan.Zero) {
					ScheduleLocalNotification(timeRemaining, string.Format(I2.Loc.ScriptLocalization.Get("RuneReadyNotif"),I2.Loc.ScriptLocalization.Get("RuneName_"+playerRuneStat.RuneId)));
				}
			}
        }

        public void ScheduleLocalNotification(TimeSpan span, string actualText) {
            Debug.Log("Scheduling notification: " + actualText);
            Debug.Log("in : " + span);
            NativeUtils.SetCustomPushNotificationIconResource("notification_icon");
            // The delay is truncated to whole seconds, so a span of 90.7 seconds schedules at 90.
            NativeUtils.ScheduleLocalNotification("Siege: Titan Wars", actualText, (int)span.TotalSeconds);
        }

        private void OnApplicationFocus(bool isFocused)
        {
            Debug.Log("Application gaining focus: " + isFocused);
            if (hasInitialized)
            {
                if (!isFocused)
                {
					// Returns without scheduling if GameMaster, its pmc or the player is missing.
					if(GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null) return;
					Debug.Log("Application not focused and initialized");
                    //Cancel and reschedule notifications
                    SchedulePlayerNotifications(GameMaster.instance.pmc.player);
                }
                else
                {
                    CancelAllNotifications();
                }
            }
        }

        private void OnApplicationQuit()
        {
			Debug.Log("Application quitting");
            if (hasInitialized)
            {
                SchedulePlayerNotifications(GameMaster.instance.pmc.player);
            }
        }


    }
}
