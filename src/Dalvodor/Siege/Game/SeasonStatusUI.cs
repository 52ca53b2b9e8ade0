/*
 * Shows the current season number and how many days are left, and animates a progress slider
 * toward the share of the season already elapsed. Initialize computes the target and resets the
 * slider to 0. Afterwards DoSliderTween animates to the target or SnapSliderToEnd jumps there, so
 * either call must follow Initialize.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using DG.Tweening;

namespace Dalvodor.Siege.Game {
    public class SeasonStatusUI : MonoBehaviour {
        public TextMeshProUGUI seasonTitle;
        public TextMeshProUGUI seasonDaysRemaining;
        public Color daysRemainingColor;
        public Color delayedColor;

        public Slider daysRemainingSlider;

        private bool seasonChanged;

        private float daysRemainingSliderValue;
        private float daysRemainingPercent;

        public void Initialize() {
            MetaRuleset rule = GameMaster.instance.MetaRuleset;
            // Counts whole calendar days between the client's UTC date and the season end; the
            // result is negative once the end date has passed.
            int daysRemaining = (rule.SeasonRule.ActiveSeasonEndDate.Date - GameMaster.instance.ClientTimeUTC().Date).Days;
            // The panel stays hidden unless the active season ends after the previous one.
            bool showSeasonInfo = rule.SeasonRule.ActiveSeasonEndDate.Date > rule.SeasonRule.PreviousSeasonEndDate.Date;
            gameObject.SetActive(showSeasonInfo);

            int seasonTime = (rule.SeasonRule.ActiveSeasonEndDate.Date - rule.SeasonRule.PreviousSeasonEndDate.Date).Days;
            if (seasonTime > 0) {
                // Elapsed share: a 30-day season with 12 days left gives 1 - 12/30 = 0.6.
                daysRemainingSliderValue = 1.0f - ((float)daysRemaining / (float)seasonTime);
            } else {
                daysRemainingSliderValue = 1.0f;
            }

            daysRemainingPercent = 0f;
            daysRemainingSlider.value = 0f;
            seasonTitle.text = string.Format(ScriptLocalization.Get("Season"), rule.SeasonRule.SeasonId);
            seasonDaysRemaining.color = daysRemainingColor;
            if (daysRemaining == 0) {
                seasonDaysRemaining.text = ScriptLocalization.Get("Today");
            } else if (daysRemaining < 0) {
                seasonDaysRemaining.text = ScriptLocalization.Get("Delayed");
                seasonDaysRemaining.color = delayedColor;
            } else {
                seasonDaysRemaining.text = string.Format(ScriptLocalization.Get("CountdownDays"), daysRemaining);
            }
        }

        /// <summary>
        /// Returns the tweener so a caller can place it in its own sequence. It runs 0.6 s from the
        /// current value to the target with OutQuad easing.
        /// </summary>
        public Tweener DoSliderTween() {
            return DOTween.To(() => daysRemainingPercent, x => daysRemainingPercent = x, daysRemainingSliderValue, 0.6f)
            .SetEase(Ease.OutQuad)
            .OnUpdate(() => {
                daysRemainingSlider.value = daysRemainingPercent;
            });
        }

        public void SnapSliderToEnd() {
            daysRemainingPercent = daysRemainingSliderValue;
            daysRemainingSlider.value = daysRemainingPercent;
        }
    }
}
