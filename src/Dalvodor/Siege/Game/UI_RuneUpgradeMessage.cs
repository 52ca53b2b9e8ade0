/*
 * Builds and handles one row of a virtualized clan message list that announces a rune upgrade or
 * unlock. SetupItemData takes the clan message from the entry data and writes localized text for
 * it. It then finds the matching rune in the season ruleset to set up the rune widget and tint the
 * background with that rune's rank color. OnPress opens rune selection when the player's level
 * allows it, and otherwise shows a floating hint.
 */
using UnityEngine;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;
using System;
using TMPro;
using DG.Tweening;

namespace Dalvodor.Siege.Game
{
    public class RuneUpgradeEntryData : VirtualEntryData
    {
        public ClanMessage Message;
    }

    public class RuneUpgradeMessageUI : VirtualListEntry
    {
        public RectTransform tweenTransform;
        public Text messageLabel;
        public RuneProgressEntryUI rune;
        public Image background;

        public override void SetupItemData(VirtualEntryData data)
        {
            base.SetupItemData(data);

            // The `as` cast gives null for any other entry data type, and the next line would then
            // throw.
            RuneUpgradeEntryData entryData = data as RuneUpgradeEntryData;
            ClanMessage message = entryData.Message;

            MetaRuleset ruleset = GameMaster.instance.MetaRuleset;
            Player player = GameMaster.instance.pmc.player;

            string runeName = I2.Loc.ScriptLocalization.Get(String.Format("RuneName_{0}", entryData.Message.RuneId));
            // A level above 0 counts as an upgrade, and the text shows one more than the stored
            // level, so RuneLevel 2 reads as 3. Level 0 or below uses the unlock text instead.
            if (entryData.Message.RuneLevel > 0)
            {
                messageLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("RuneUpgradeMessage"), runeName, entryData.Message.RuneLevel + 1);
            }
            else
            {
                messageLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("ChestUnlocked"), runeName);
            }

            for (int i = 0; i < ruleset.SeasonRule.RuneInfo.Length; i++)
            {
                bool rankUnlocked = player.IsRuneRankUnlocked(ruleset, ruleset.SeasonRule.RuneInfo[i].Rank);

                if (ruleset.SeasonRule.RuneInfo[i].RuneId == entryData.Message.RuneId)
                {
                    rune.Initialize(ruleset.SeasonRule.RuneInfo[i], player, null, true, false);
                    // The rank is cast to an int and used as an index into runeRankColors, so that
                    // array needs an entry for every rank.
                    Color col = SpriteManager.instance.runeRankColors[(int)ruleset.SeasonRule.RuneInfo[i].Rank];
                    float h, s, v;
                    Color.RGBToHSV(col, out h, out s, out v);
                    // Hue and saturation are kept and brightness is cut to 75%, so a value of 0.8
                    // becomes 0.6.
                    background.color = Color.HSVToRGB(h, s, v*0.75f);
                    // Only the first rune with a matching id is used. If no rune matches, the rune
                    // widget and background are left unchanged.
                    break;
                }
            }
        }

        public void OnPress()
        {
            MainMenuUI mainMenu = GameMaster.instance.pmc.mainMenu;
            // Pressing the row does nothing beyond an error hint while a friendly battle is
            // pending.
            if (mainMenu.clanScreen.clanHub.waitingForFriendlyBattle)
            {
                mainMenu.ShowFloatingText(I2.Loc.ScriptLocalization.Get("FriendlyBattleWaitingError"), Color.white);
                return;
            }

            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            int RuneUnlockLevel = GameMaster.instance.MetaRuleset.RuneUnlockLevel;
            if(pmc.player.PlayerProgress.Level >= RuneUnlockLevel) {   
                pmc.mainMenu.runeSelectionUI.Show(false, null); 
            }
            else{
                // The hint shows the unlock level plus one, so a RuneUnlockLevel of 4 is shown as
                // 5.
                pmc.mainMenu.ShowFloatingText(String.Format(I2.Loc.ScriptLocalization.Get("UnlockRunes"), (RuneUnlockLevel + 1))); 
            }
        }
    }
}
