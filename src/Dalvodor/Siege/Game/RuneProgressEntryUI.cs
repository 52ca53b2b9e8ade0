/*
 * Builds and updates one rune entry in a rune selection list. Initialize reads the rulesets, the
 * player's season runes and the clan's season runes from GameMaster. From these it sets the clan
 * progress bar, the rank tint, the grayscale materials, the level blips, the icon and the labels.
 * While the rune is cooling down and details are shown, a coroutine refreshes the time left and
 * then restores the entry's buttons. RefreshSelection highlights the selected rune, and
 * OnRuneProgressPress resets and opens the owning RuneSelectionUI's info popup for this rune.
 */
namespace Dalvodor.Siege.Game {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using DG.Tweening;
  using I2.Loc;
  using Dalvodor.Siege.SharedDataDefinitions;
  using TMPro;
  using UnityEngine;
  using UnityEngine.UI;

	public class RuneProgressEntryUI : MonoBehaviour {
    public Slider progressBar;
    public Image runeIcon;
    public Image[] visuals;
    public Image[] rankColorImages;
    public RawImage[] rankColorRawImages;
    public ParticleSystem[] rankColorParticles;
    public ParticleSystem cooldownCompleteEffect;
    public RectTransform contentParent;
    public GameObject buttonContainer;

    public GameObject[] blips;
    public GameObject[] blipCenters;
    public GameObject runeSelectedGlow;
    public ParticleSystem runeSelectedEffect;

    public TextMeshProUGUI nameLabel;
    public TextMeshProUGUI descriptionLabel;
    public TextMeshProUGUI timeLeftLabel;
    public TextMeshProUGUI manaCostLabel;
    public CanvasGroup mainCanvasGroup;
    public string selectedSound;

    private RuneSelectionUI runeUI;

    /// <summary>
    /// A fully funded level sets the slider to this value rather than to 1.
    /// </summary>
    private const float MAX_PROGRESS_FILL = .41666666f;
    /// <summary>
    /// Angle in degrees between neighbouring level blips.
    /// </summary>
    private const float BLIP_DEGREE_SPACING = 20;
    private const int MAX_ROW_SIZE = 4;

    public Transform runeIconRoot { get; private set; }

    private SeasonRuneInfo runeInfo;
    private bool inCooldown;
    private bool popupEnabledTrigger = true;
    private bool donateBarTrigger = true;
    private bool donateSlideTrigger = true;

    /// <summary>
    /// A countdown stopped here does not resume when the object is enabled again; only a new
    /// Initialize call starts it.
    /// </summary>
    public void OnDisable() {
      StopAllCoroutines();
    }

    /// <summary>
    /// Must run before RefreshSelection or OnRuneProgressPress, since it sets runeInfo, runeUI and
    /// runeIconRoot. A false rankUnlocked turns every tint gray. A false showDetails brightens the
    /// tint and suppresses the timer and countdown.
    /// </summary>
    public void Initialize(SeasonRuneInfo runeInfo, Player player, RuneSelectionUI runeUI, bool rankUnlocked, bool showDetails = true) {
      this.runeInfo = runeInfo;
      this.runeUI = runeUI;

      DateTime clientTime = GameMaster.instance.ClientTimeUTC();
      Clan playerClan = GameMaster.instance.pmc.playerClan;
      BattleRuleset battleRules = GameMaster.instance.BattleRuleset;
      MetaRuleset metaRules = GameMaster.instance.MetaRuleset;
      MetaRuneRule metaRule = metaRules.GetRuneRule(runeInfo.RuneId);
      RuneRule runeRule = battleRules.GetRuneRule(runeInfo.RuneId);
      bool runeUpgradeable = player.IsRuneUpgradeable(metaRules, battleRules, runeInfo.RuneId);
      bool runeUnlocked = player.IsRuneUnlocked(runeInfo.RuneId);
      // Cooldown only counts for unlocked runes.
      bool inCooldown = !player.IsRuneReady(metaRule, runeInfo.RuneId, clientTime) && runeUnlocked;
      int displayLevel = player.GetRuneDisplayLevel(runeInfo.RuneId);
      int gemCostToBoost = player.GetGemCostToBoostRuneCooldown(metaRules, runeInfo.RuneId, clientTime);
      bool runeSelected = GameMaster.instance.pmc.selectedRuneId == runeInfo.RuneId;

      RuneStat playerRune = null;
      // There is no break, so if the list held duplicate IDs the last match would win.
      for (int i = 0; i < player.Season.Runes.Count; i++) {
        if (player.Season.Runes[i].RuneId == runeInfo.RuneId) {
          playerRune = player.Season.Runes[i];
        }
      }

      // Max level is the last level index; with 5 RuneLevels that is a stored Level of 4.
      bool runeMaxLevel = playerRune != null && playerRune.Level == battleRules.MatchRuleset.RuneLevels - 1;
      if(runeInfo.Rank == RuneRank.Clan && playerClan != null && !runeMaxLevel) {
        ClanRuneStat pmcRune = null;
        for (int i = 0; i < playerClan.Season.Runes.Count; i++) {
          if(playerClan.Season.Runes[i].RuneId == runeInfo.RuneId) {
            MetaRuneRule rule = metaRules.GetRuneRule(runeInfo.RuneId);
            SeasonRuneInfo info = null;
            for (int j = 0; j < metaRules.SeasonRule.RuneInfo.Length; j++) {
              if (metaRules.SeasonRule.RuneInfo[j].RuneId == runeInfo.RuneId) {
                info = metaRules.SeasonRule.RuneInfo[j];
                break;
              }
            }
            
            int displayedLevel = playerClan.Season.Runes[i].Level + (playerClan.Season.Runes[i].Unlocked ? 1 : 0);
            // Both indices are capped at the last Cost entry, so past the end of the table the step
            // cost is zero.
            int costOfLevel = info.Cost[Math.Min(displayedLevel, info.Cost.Length - 1)] - (displayedLevel == 0 ? 0 : info.Cost[Math.Min(displayedLevel, info.Cost.Length) - 1]); 
            // Cost is read as cumulative, so both values are measured from the start of the
            // current step. For example, Cost {100, 250, 450}, Level 1 unlocked and 300 spent
            // gives displayedLevel 2, costOfLevel 200 and rpSpentOnLevel 50. The bar is then 0.25
            // × 0.4167 ≈ 0.104.
            float rpSpentOnLevel = playerClan.Season.Runes[i].RunePointsSpent - (displayedLevel == 0 ? 0 : info.Cost[Math.Min(displayedLevel, info.Cost.Length) - 1]);
            // A step cost of zero or less leaves the bar empty instead of dividing by it.
            if(costOfLevel <= 0) {
              progressBar.value = 0f;
            } else {
              progressBar.value = Mathf.Clamp01(rpSpentOnLevel / costOfLevel) * MAX_PROGRESS_FILL;
            }
            break;
          }
        }
      }
      // The bar is shown only for clan runes below max level when the player has a team. Without
      // it the content moves up 10 units to fill the gap.
      if(runeInfo.Rank == RuneRank.Clan && !runeMaxLevel && playerClan != null) {
        progressBar.gameObject.SetActive(true);
        contentParent.anchoredPosition = Vector2.zero;
      } else {
        progressBar.gameObject.SetActive(false);
        contentParent.anchoredPosition = new Vector2(0, 10);
      }

      // Rank colors are indexed by the rank's enum value.
      Color color = SpriteManager.instance.runeRankColors[(int)runeInfo.Rank];
			
      // Halving the HSV value dims the tint, e.g. 0.8 becomes 0.4. Without details, (v + 1) / 2
      // moves the value halfway to full, e.g. 0.6 becomes 0.8.
      if (showDetails && (inCooldown || !runeUnlocked)) {
        float h, s, v;
        Color.RGBToHSV(color, out h, out s, out v);
        color = Color.HSVToRGB(h, s, v / 2f);
      } else if (!showDetails) {
        float h, s, v;
        Color.RGBToHSV(color, out h, out s, out v);
        color = Color.HSVToRGB(h, s, (v + 1) / 2f);        
			}

      color = rankUnlocked ? color : Color.gray;
      foreach (Image img in rankColorImages) {
        img.color = color;
      }
      foreach (RawImage img in rankColorRawImages) {
        img.color = color;
      }
      foreach (ParticleSystem ps in rankColorParticles) {
        ParticleSystem.MainModule main = ps.main;
        main.startColor = color;
      }
      foreach (Image visual in visuals) {
        // A null material gives default rendering; locked or cooling runes get the grayscale
        // material.
        visual.material = runeUnlocked && !inCooldown ? null : SpriteManager.instance.grayscaleMat;
      }

      // Centers for earned levels are lit and the rest up to RuneLevels are cleared. Centers past
      // RuneLevels are left as they were.
      for (int i = 0; i < displayLevel && i < blipCenters.Length; i++) {
        blipCenters[i].SetActive(true);
      }
      for (int i = displayLevel; i < battleRules.MatchRuleset.RuneLevels && i < blipCenters.Length; i++) {
        blipCenters[i].SetActive(false);
      }

      for (int i = 0; i < battleRules.MatchRuleset.RuneLevels && i < blips.Length; i++) {
        // The fan is centered on zero degrees. With 5 levels the first blip sits at -(4 × 20 / 2)
        // = -40, then -20, 0, 20 and 40.
        blips[i].transform.localEulerAngles = (Vector3.forward * (((battleRules.MatchRuleset.RuneLevels - 1) * -BLIP_DEGREE_SPACING / 2f) + (BLIP_DEGREE_SPACING * i)));
        blips[i].SetActive(true);
      }
      // Blips beyond the ruleset's level count are hidden.
      for (int i = battleRules.MatchRuleset.RuneLevels; i < blips.Length; i++) {
        blips[i].SetActive(false);
      }
      // RefreshSelection reads runeIconRoot, so it is set first.
      runeIconRoot = runeIcon.transform.parent;
      RefreshSelection();

      // Rune IDs start at 1 and the sprite array at 0.
      runeIcon.sprite = SpriteManager.instance.runeIcons[runeInfo.RuneId - 1];
      // The localization key is built from the ID, e.g. RuneName_3.
      nameLabel.text = ScriptLocalization.Get(string.Format("RuneName_{0}", runeInfo.RuneId));
      timeLeftLabel.gameObject.SetActive(inCooldown && showDetails);
      manaCostLabel.text = runeRule.ManaCost.ToString("N0");
      // The whole mana cost group is hidden for runes that cost no mana.
      manaCostLabel.transform.parent.gameObject.SetActive(runeRule.ManaCost > 0);

      // The object is activated first because coroutines cannot start on an inactive object.
      // activeInHierarchy also catches inactive parents.
      gameObject.SetActive(true);
      if (playerRune != null && inCooldown && showDetails && gameObject.activeInHierarchy) {
        StartCoroutine(CooldownCountdown());
      }
    }

    /// <summary>
    /// Redraws only the blip centers, one level lower than the player's display level.
    /// </summary>
    public void ShowDowngraded(SeasonRuneInfo runeInfo, Player player) {
      BattleRuleset battleRules = GameMaster.instance.BattleRuleset;
      int displayLevel = player.GetRuneDisplayLevel(runeInfo.RuneId) - 1;
      for (int i = 0; i < displayLevel && i < blipCenters.Length; i++) {
        blipCenters[i].SetActive(true);
      }
      for (int i = displayLevel; i < battleRules.MatchRuleset.RuneLevels && i < blipCenters.Length; i++) {
        blipCenters[i].SetActive(false);
      }
    }

    /// <summary>
    /// Each pass samples the remaining cooldown, writes the label and waits one real-time second,
    /// which ignores timeScale. The finishing block therefore runs up to a second after the
    /// cooldown ends.
    /// </summary>
    private IEnumerator CooldownCountdown() {
      TimeSpan timeRemaining;
      do {
        inCooldown = true;
        Player player = GameMaster.instance.pmc.player;
        MetaRuleset metaRules = GameMaster.instance.MetaRuleset;
        MetaRuneRule runeRule = metaRules.GetRuneRule(runeInfo.RuneId);
        timeRemaining = player.GetRuneCooldownRemaining(runeRule, runeInfo.RuneId, GameMaster.instance.ClientTimeUTC());
        TimeSpan maxCooldownReduction = new TimeSpan(0, runeRule.CooldownMinutes / 2, 0);
        TimeSpan boostBenefit = new TimeSpan(Math.Min(timeRemaining.Ticks, maxCooldownReduction.Ticks));
        timeLeftLabel.text = UIStringUtils.TimeStringForSeconds(timeRemaining, true, true);
        yield return new WaitForSecondsRealtime(1f);
      } while (timeRemaining.TotalSeconds > 0);
      {
        Player player = GameMaster.instance.pmc.player;
        BattleRuleset battleRules = GameMaster.instance.BattleRuleset;

        RuneStat playerRune = null;
        for (int i = 0; i < player.Season.Runes.Count; i++) {
          if (player.Season.Runes[i].RuneId == runeInfo.RuneId) {
            playerRune = player.Season.Runes[i];
          }
        }

        bool runeMaxLevel = playerRune != null && playerRune.Level == battleRules.MatchRuleset.RuneLevels - 1;
        bool isClanRune = runeInfo.Rank == RuneRank.Clan;

        // The buttons return unless the rune is at max level.
        buttonContainer.SetActive(!runeMaxLevel);
        timeLeftLabel.gameObject.SetActive(false);
        inCooldown = false;
      }
      // The completion effect is optional on the prefab.
      if (cooldownCompleteEffect != null) {
        cooldownCompleteEffect.Play();
      }
    }

    /// <summary>
    /// Does nothing until Initialize has supplied a runeUI. The popup's donate state is reset
    /// before its Initialize, and the open sequence starts from this entry's content.
    /// </summary>
    public void OnRuneProgressPress() {
      if (runeUI == null) {
        return;
      }
      runeUI.runeInfoPopup.lastDonateButtonPressed = -1;
      runeUI.runeInfoPopup.pendingRunePointAnimations = 0;
      runeUI.runeInfoPopup.SetContributeButtonsGreyscale();
      runeUI.runeInfoPopup.Initialize(runeInfo, runeUI);
      runeUI.runeInfoPopup.PlayOpenSequence(contentParent);
    }

    public void RefreshSelection() {
      // A rune counts as selected only while the selection UI has a battle pending and its ID
      // matches the stored selection.
      bool selected = 
        runeUI != null && 
        runeUI.battlePending && 
        runeInfo.RuneId == GameMaster.instance.pmc.selectedRuneId;
      runeSelectedGlow.SetActive(selected);
      if (selected) {
        runeSelectedEffect.Play();
        // The icon punches up by 15% over 0.2 seconds with 10 vibrations.
        runeIconRoot.DOPunchScale(Vector3.one * .15f, .2f, 10);
        AudioManager.instance.PlayUISound(selectedSound);
      }
    }
  }
}
