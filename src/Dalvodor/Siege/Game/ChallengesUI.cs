using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// The challenge page of the main menu: the list of current challenges, the details popup that
    /// joins one, and the progress screen of the challenge the player is in.
    /// </summary>
    public class ChallengesUI : MonoBehaviour {
        public static ChallengesUI instance;

        public GameObject selectionScreen;
        public Transform entryContainer;
        // A template row kept inactive; each challenge gets a copy.
        public ChallengeEntryUI entryTemplate;
        public ChallengeInfoPopup infoPopup;
        public ChallengeProgressUI challengeProgressUI;

        private readonly List<ChallengeEntryUI> entries = new List<ChallengeEntryUI>();
        private bool rowsPending;

        void Awake() {
            instance = this;
            entryTemplate.gameObject.SetActive(false);
            // The page opens on the list; the progress screen waits for a challenge to show.
            challengeProgressUI.gameObject.SetActive(false);
        }

        /// <summary>
        /// Acts only on what was asked for: the progress screen once the request that asked for it
        /// (a join, a leave) has its answer and the player is in the challenge, or the rows.
        /// </summary>
        void Update() {
            PlayerModelCoordinator pmc = GameMaster.instance == null ? null : GameMaster.instance.pmc;
            if (pmc == null || pmc.player == null || GameMaster.instance.CurrentChallenges == null) {
                return;
            }
            if (challengeProgressUI.openPending && ButtonLimiter.ServerButtonsEnabled && !string.IsNullOrEmpty(pmc.player.ChallengeState.id)) {
                ShowChallengeProgress(true);
            } else if (rowsPending) {
                rowsPending = false;
                FillRows(pmc.player);
            }
        }

        /// <summary>
        /// The rows are filled on the next frame, with the player as it is then.
        /// </summary>
        public void ShowChallengeSelectionScreen() {
            ShowSelection();
            rowsPending = true;
        }

        private void ShowSelection() {
            challengeProgressUI.gameObject.SetActive(false);
            selectionScreen.SetActive(true);
        }

        private void FillRows(Player player) {
            List<ChallengeRule> challenges = GameMaster.instance.CurrentChallenges.Challenges;
            string currentId = player.ChallengeState.id;
            for (int i = 0; i < challenges.Count; i++) {
                if (i == entries.Count) {
                    entries.Add(Instantiate(entryTemplate, entryContainer));
                }
                entries[i].gameObject.SetActive(true);
                entries[i].Initialize(challenges[i]);
                // While the player is in one challenge, the others cannot be entered.
                entries[i].SetDisabled(!string.IsNullOrEmpty(currentId) && currentId != challenges[i].Id);
            }
            for (int i = challenges.Count; i < entries.Count; i++) {
                entries[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shows the progress of the challenge the player is in; animate plays the opening tween.
        /// </summary>
        public void ShowChallengeProgress(bool animate) {
            ChallengeRule rule = GameMaster.instance.CurrentChallenges.FindChallenge(GameMaster.instance.pmc.player.ChallengeState.id);
            challengeProgressUI.openPending = false;
            if (rule == null) {
                ShowChallengeSelectionScreen();
                return;
            }
            selectionScreen.SetActive(false);
            challengeProgressUI.gameObject.SetActive(true);
            challengeProgressUI.Show(rule, animate);
        }
    }
}
