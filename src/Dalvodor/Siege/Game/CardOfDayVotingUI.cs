/*
 * Runs a once-a-day card vote popup. ShowVotingUI takes card ids and does nothing but hide the
 * popup if a vote or skip is already stored for today's client UTC date; otherwise it shuffles the
 * ids into display slots, fills each slot and plays a staged DOTween intro. Vote maps the clicked
 * slot back to its position in the original array, sends that index and, when VotingComplete is
 * called back, stores today's date and fades out. NoVote stores the date at once without a
 * request. The date string in PlayerPrefs is the only state kept between sessions.
 */
using DG.Tweening;
using Dalvodor.Siege;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One display slot of the voting screen: the card view plus the vote button, checkmark, scale
    /// target and control strip that AnimateOpen and Vote drive.
    /// </summary>
    [System.Serializable]
    public class CardVotingOpions
    {
        public DeckBuildingCardUI cardUI;
        public GameObject voteButton;
        public GameObject checkmark;
        public RectTransform scaleRect;
        public RectTransform voteControls;

        /// <summary>
        /// Looks the id up in both rulesets, then hides the name, vote button and checkmark so the
        /// intro animation can reveal the name and button when the card lands.
        /// </summary>
        public void Setup(int cardId)
        {
            var metaData = GameMaster.instance.MetaRuleset.GetCardRule(cardId);
            var rule = GameMaster.instance.BattleRuleset.GetCardRule(cardId);

            cardUI.Initialize(GameMaster.instance.pmc, metaData, rule, 0, DeckBuildingCardUI.DisplayLocation.CardOfDay);

            cardUI.displayNameText.gameObject.SetActive(false);

            voteButton.SetActive(false);
            checkmark.SetActive(false);
        }
    }

    public class CardOfDayVotingUI : MonoBehaviour
    {
        public CardVotingOpions[] votingOptions;
        public GameObject noVoteButton;
        public CanvasGroup fader;
        public PopupHandler popupHandler;
        /// <summary>
        /// PlayerPrefs key holding the short date string of the last vote or skip.
        /// </summary>
        public static string lastVotedDayPrefKey = "lastVotedDate";

        public RectTransform titleRect;
        public float titleFadeDuration;
        public float titlePauseDuration;
        public float titleMoveDuration;
        public float titleStartY;
        public Vector2 cardStartPos;
        public float cardStartRot;

        public float cardMoveDuration;
        public float cardMoveOffset;
        public AnimationCurve cardMoveCurveX;
        public AnimationCurve cardMoveCurveY;
        public float cardVotePunchScale;

        public float voteControlsStartX;
        public AnimationCurve controlsMoveCurve;
        public AnimationCurve controlsFadeCurve;
        public float controlsMoveDuration;
        public float controlsMoveDelay;

        public string titleAppearSound;
        public string cardFlipSound;
        public string voteButtonMoveSound;
        public string castVoteSound;
        public string castNoVoteSound;
        Sequence openSequence;

        /// <summary>
        /// Card ids in shuffled display order; entry i is shown in votingOptions[i].
        /// </summary>
        List<int> _cardOptions;
        /// <summary>
        /// Ids in the order received, kept so a display slot can be mapped back to its original
        /// index.
        /// </summary>
        int[] _originalOptions;

        public void ShowVotingUI(int[] intArrayCardOptions)
        {
            _originalOptions = intArrayCardOptions;

            // The options are stored before this check, but nothing is set up or shown when today
            // is already recorded.
            if (VotedToday())
            {
                popupHandler.Hide();
                return;
            }

            _cardOptions = new List<int>();
            foreach(int opt in intArrayCardOptions)
            {
                _cardOptions.Add(opt);
            }

            fader.alpha = 1.0f;
            popupHandler.Show();

            RandomizeOrder();

            // Only as many slots as ids are filled, so votingOptions must hold at least that many;
            // extra slots are not set up but AnimateOpen still animates them.
            for (int i = 0; i < _cardOptions.Count; i++)
            {
                votingOptions[i].Setup(_cardOptions[i]);
            }

            noVoteButton.SetActive(false);

            AnimateOpen();
        }

        /// <summary>
        /// Swaps each position, from the end down, with a random index at or below it.
        /// </summary>
        private void RandomizeOrder()
        {
            // Fisher-Yates shuffle
            int n = _cardOptions.Count;
            while (n > 1)
            {
                n--;
                // Random.Range with ints excludes the upper bound, so k lies in 0..n; with 3 cards
                // the first pass picks k from 0 to 2 and swaps it into slot 2.
                int k = Random.Range(0, n + 1);
                int value = _cardOptions[k];
                _cardOptions[k] = _cardOptions[n];
                _cardOptions[n] = value;
            }
        }

        /// <summary>
        /// cardIndex is the display slot clicked, not the position in the original array.
        /// </summary>
        public void Vote(int cardIndex)
        {
            // update UI
            for(int i = 0; i < votingOptions.Length; i++)
            {
                votingOptions[i].checkmark.SetActive(i == cardIndex);
                votingOptions[i].voteButton.SetActive(false);

                if (i == cardIndex)
                {
                    votingOptions[i].scaleRect.DOPunchScale(Vector3.one * cardVotePunchScale, 0.3f, 10, 1);
                }
            }

            noVoteButton.SetActive(false);

            AudioManager.instance.PlayUISound(castVoteSound, 1f);

            // Searches the original array for the shown id; if the id appears more than once the
            // last match wins, and -1 is sent if none matches.
            int realCardIndex = -1;
            for (int i = 0; i < _originalOptions.Length; i++)
            {
                if (_originalOptions[i] == _cardOptions[cardIndex])
                {
                    realCardIndex = i;
                }
            }

            // The date is stored only when VotingComplete runs, and it is passed here as the
            // request's callback.
            new VoteForCardOfDayWebRequest().Send(realCardIndex, VotingComplete);
        }

        public void VotingComplete()
        {
            // save vote date to not show card again
            PlayerPrefs.SetString(lastVotedDayPrefKey, GetDateString());
            FadeAndHide();
        }

        /// <summary>
        /// Skipping counts as today's vote: the date is stored immediately and no request is sent.
        /// </summary>
        public void NoVote()
        {
            foreach(var option in votingOptions)
            {
                option.checkmark.SetActive(false);
                option.voteButton.SetActive(false);
            }
            noVoteButton.SetActive(false);

            // save the vote date
            PlayerPrefs.SetString(lastVotedDayPrefKey, GetDateString());
            AudioManager.instance.PlayUISound(castNoVoteSound, 1f);
            FadeAndHide();
        }

        /// <summary>
        /// Fades the whole popup to zero over one second with an accelerating curve and hides it
        /// only after the fade finishes.
        /// </summary>
        public void FadeAndHide()
        {
            // fadeout
            Sequence seq = DOTween.Sequence();

            Tween fadeOut = fader.DOFade(0, 1.0f).SetEase(Ease.InCubic);

            seq.Append(fadeOut);
            seq.AppendCallback(() => {
                popupHandler.Hide();
            });
        }

        /// <summary>
        /// The day rolls over at UTC midnight; the short-date format follows the current culture,
        /// and VotedToday compares strings made by this same method.
        /// </summary>
        private string GetDateString()
        {
            return GameMaster.instance.ClientTimeUTC().ToShortDateString();
        }

        /// <summary>
        /// True only when a stored date exists and equals today's string exactly.
        /// </summary>
        public bool VotedToday()
        {
            if (!PlayerPrefs.HasKey(lastVotedDayPrefKey))
                return false;

            return PlayerPrefs.GetString(lastVotedDayPrefKey) == GetDateString();
        }

        /// <summary>
        /// Builds one sequence: the title pops from quarter scale to 1.2, settles at 1.0 and
        /// pauses, then each card flies in on a staggered schedule, followed by its controls.
        /// </summary>
        void AnimateOpen()
        {
            openSequence = DOTween.Sequence();

            titleRect.localScale = Vector3.one * 0.25f;

            openSequence.AppendCallback(()=> {
                AudioManager.instance.PlayUISound(titleAppearSound, 1f);
            });
            Tween appear = titleRect.DOScale(1.2f, titleFadeDuration * 0.5f).SetEase(Ease.InSine);
            openSequence.Append(appear);
            Tween shrink = titleRect.DOScale(1.0f, titleFadeDuration * 0.5f).SetEase(Ease.OutSine);
            openSequence.Append(shrink);
            openSequence.AppendInterval(titlePauseDuration);

            // Title grow and shrink each take half of titleFadeDuration, so this is when the pause
            // ends. With titleFadeDuration 1, titlePauseDuration 0.5 and cardMoveOffset 0.2, cards
            // 0, 1 and 2 start at 1.5, 1.7 and 1.9 seconds.
            float cardStartTime = titleFadeDuration + titlePauseDuration;
            for (int i = 0; i < votingOptions.Length; i++)
            {
                float localCardStartTime = cardStartTime + cardMoveOffset * i;

                RectTransform cardRect = votingOptions[i].cardUI.GetComponent<RectTransform>();
                RectTransform scaleRect = votingOptions[i].scaleRect;
                CanvasGroup cardGroup = votingOptions[i].cardUI.GetComponent<CanvasGroup>();
                // The layout position is read as the target before the card is moved to its start
                // pose, so the card must be at rest when this runs.
                Vector2 cardEndPos = cardRect.anchoredPosition;
                cardRect.anchoredPosition = cardStartPos;
                cardRect.localEulerAngles = new Vector3(0, 0, cardStartRot);
                cardGroup.alpha = 0;

                var cardName = votingOptions[i].cardUI.displayNameText.gameObject;
                var voteButton = votingOptions[i].voteButton;

                // The name and vote button, hidden by Setup, appear only when the horizontal move
                // finishes.
                var moveX = cardRect.DOAnchorPosX(cardEndPos.x, cardMoveDuration).SetEase(cardMoveCurveX).OnComplete(() => {
                    cardName.SetActive(true);
                    voteButton.SetActive(true);
                });
                openSequence.Insert(localCardStartTime, moveX);
                var moveY = cardRect.DOAnchorPosY(cardEndPos.y, cardMoveDuration).SetEase(cardMoveCurveY);
                openSequence.Insert(localCardStartTime, moveY);
                var rotate = cardRect.DORotate(Vector3.zero, cardMoveDuration, RotateMode.Fast).SetEase(Ease.InSine);
                openSequence.Insert(localCardStartTime, rotate);
                scaleRect.localScale = Vector3.one * 0.25f;
                var scaleCard = scaleRect.DOScale(1.25f, cardMoveDuration);
                openSequence.Insert(localCardStartTime, scaleCard);

                var fadeIn = cardGroup.DOFade(1, cardMoveDuration);
                openSequence.Insert(localCardStartTime, fadeIn);

                openSequence.InsertCallback(localCardStartTime, ()=> {
                    AudioManager.instance.PlayUISound(cardFlipSound, 1f);
                });

                // Once the move ends, the card, grown to 1.25, springs back to normal size over a
                // quarter second.
                var endPop = scaleRect.DOScale(1.0f, 0.25f);
                openSequence.Insert(localCardStartTime + cardMoveDuration, endPop);

                // card controls popup
                RectTransform controlsRect = votingOptions[i].voteControls;
                Vector2 controlsEndPos = controlsRect.anchoredPosition;
                // Controls slide in horizontally from voteControlsStartX while keeping their own
                // height.
                controlsRect.anchoredPosition = new Vector2(voteControlsStartX, controlsRect.anchoredPosition.y);

                var controlMove = controlsRect.DOAnchorPos(controlsEndPos, controlsMoveDuration).SetEase(controlsMoveCurve);
                // Controls start cardMoveDuration plus controlsMoveDelay after their card starts.
                openSequence.Insert(localCardStartTime + cardMoveDuration + controlsMoveDelay, controlMove);
                CanvasGroup controlsGroup = votingOptions[i].voteControls.GetComponent<CanvasGroup>();
                controlsGroup.alpha = 0;
                var controlsFade = controlsGroup.DOFade(1, controlsMoveDuration).SetEase(controlsFadeCurve);
                openSequence.Insert(localCardStartTime + cardMoveDuration + controlsMoveDelay, controlsFade);

                openSequence.InsertCallback(localCardStartTime + cardMoveDuration + controlsMoveDelay, ()=> {
                    AudioManager.instance.PlayUISound(voteButtonMoveSound, 1f);
                });
            }

            // Appended after the latest inserted tween, so the skip button appears one stagger
            // step after the last animation ends.
            openSequence.AppendInterval(cardMoveOffset);
            openSequence.OnComplete(()=> {
                noVoteButton.SetActive(true);
            });
            openSequence.Play();
        }
    }
}
