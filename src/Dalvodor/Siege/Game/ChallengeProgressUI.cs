using System.Collections.Generic;
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// The run of the challenge the player is in: wins and losses, one step per win with its
    /// one-time reward, and the way out: leaving early, then opening the chest the run has earned.
    /// </summary>
    public class ChallengeProgressUI : MonoBehaviour {
        // Set by whoever asks for this screen: it opens as soon as the player is in the challenge.
        public bool openPending;
        // Set while a step's reward popup is up; the tap that closes it presses nothing else.
        public bool rewardPopupVisible;

        public RectTransform content;
        public Text title;
        public TextMeshProUGUI winsLabel, lossesLabel;
        public Transform dividerContainer;
        // A template step kept inactive; each win of the challenge gets a copy.
        public ChallengeProgressDivider dividerTemplate;
        public GameObject openChestButton;
        public GameObject leaveButton;

        private const string SeenRewardsKey = "SeenChallengeRewards";
        private readonly List<ChallengeProgressDivider> dividers = new List<ChallengeProgressDivider>();
        private ChallengeRule rule;

        void Awake() {
            dividerTemplate.gameObject.SetActive(false);
        }

        public void Show(ChallengeRule challenge, bool animate) {
            rule = challenge;
            Player player = GameMaster.instance.pmc.player;
            ChallengeState state = player.ChallengeState;

            title.text = rule.GetDisplayName(I2.Loc.LocalizationManager.CurrentLanguageCode.ToLower());
            winsLabel.text = string.Format("{0}/{1}", state.Wins, rule.MaxWins);
            lossesLabel.text = string.Format("{0}/{1}", state.Losses, rule.MaxLosses);
            // A finished run (all wins, all losses, or left early) has only its chest to open.
            openChestButton.SetActive(state.Complete);
            leaveButton.SetActive(!state.Complete);

            // The server records a paid one-time reward as "challenge id/wins". One seen here for
            // the first time shows as earned, with its popup; after that as collected.
            List<string> claimed = player.ChallengeHistory.ClaimedChallengeRewards ?? new List<string>();
            var seen = new HashSet<string>(PlayerPrefs.GetString(SeenRewardsKey, string.Empty).Split('|'));
            rewardPopupVisible = false;
            for (int wins = 1; wins <= rule.MaxWins; wins++) {
                if (wins > dividers.Count) {
                    dividers.Add(Instantiate(dividerTemplate, dividerContainer));
                }
                OneTimeChallengeRewardRule reward = rule.OneTimeRewards == null ? null : rule.OneTimeRewards.Find(r => r.WinsRequired == wins);
                string key = rule.Id + "/" + wins;
                ChallengeProgressDivider.RewardState rewardState = ChallengeProgressDivider.RewardState.Hidden;
                if (reward != null) {
                    rewardState = !claimed.Contains(key) ? ChallengeProgressDivider.RewardState.Unearned
                        : seen.Add(key) ? ChallengeProgressDivider.RewardState.Earned : ChallengeProgressDivider.RewardState.Collected;
                }
                dividers[wins - 1].gameObject.SetActive(true);
                // The popups of the first and last steps move inwards to stay on screen.
                int popupOffset = Mathf.Clamp(3 - wins, 0, 2) + Mathf.Clamp(rule.MaxWins - 2 - wins, -2, 0);
                dividers[wins - 1].Initialize(wins < rule.MaxWins, reward, popupOffset, rewardState);
            }
            for (int i = rule.MaxWins; i < dividers.Count; i++) {
                dividers[i].gameObject.SetActive(false);
            }
            PlayerPrefs.SetString(SeenRewardsKey, string.Join("|", seen));

            if (animate) {
                content.localScale = Vector3.one * 0.85f;
                content.DOScale(1.0f, 0.25f).SetEase(Ease.OutBack);
            }
        }

        public void OnOpenChestPress() {
            if (rewardPopupVisible) {
                return;
            }
            new OpenChallengeChestWebRequest().Send(rule.ChestContents.Drafts > 0);
        }

        public void OnLeavePress() {
            if (rewardPopupVisible) {
                return;
            }
            // The screen shows the finished run once the server has answered.
            openPending = true;
            new LeaveChallengeWebRequest().Send();
        }
    }
}
