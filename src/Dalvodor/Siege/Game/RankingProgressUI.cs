/*
 * Displays one leaderboard row and animates it when it first scrolls to the center. Init sets the
 * row's look from its zero-based rank. It compares that rank with a standing saved in PlayerPrefs
 * earlier to show an up or down change, then saves the current standing for the next comparison.
 * OnScrollCentered, reached through IInfiniteScrollChild, runs the count-up and punch sequence
 * once per Init and afterwards only replays the first-place shine. Init must run before centering,
 * because it sets finalVP and resets the state the sequence reads.
 */
using Dalvodor.Siege.Game;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Newtonsoft.Json;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.UI.Extensions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One leaderboard row. Init fills it with the final values but shows VP as 0; the count-up and
    /// punches run the first time the row is scroll-centered after each Init.
    /// </summary>
    public class RankingProgressUI : MonoBehaviour, IInfiniteScrollChild
    {
        public Text nameLabel;
        public TextMeshProUGUI vpLabel;
        public TextMeshProUGUI rankLabel;
        public TextMeshProUGUI diffLabel;

        public Image rankingBackground;
        public Sprite firstPlaceBackgroundSprite;
        public Sprite defaultBackgroundSprite;

        public GameObject firstPlaceIcon;
        public GameObject upArrow;
        public GameObject downArrow;
        public GameObject diffContainer;
        public Color firstPlaceColor;
        public Color defaultColor;

        public RectTransform firstPlaceShineRect;
        public ParticleSystem firstPlaceShineEffect;
        public AnimationCurve firstPlaceShineCurve;

        public float shineMoveDuration = 0.5f;
        public float shineStartPos = -120f;
        public float shineEndPos = 600f;

        public float vpCountDuration = 1f;
        public float punchDuration = 0.4f;
        public float vpPunchScale = 0.2f;
        public float namePunchScale = 0.3f;
        public float rankPunchScale = 0.4f;

        private bool firstScrollCenterComplete = false;
        private Sequence firstViewedSequence;
        private int currentVP;
        private int finalVP;

        /// <summary>
        /// rank is zero-based, so 0 is first place and the label shows rank + 1. previousKey
        /// decides both where the earlier standing is stored and how it is matched:
        /// "PreviousTopRanking" and "PreviousTopClan" hold a whole JSON leaderboard, and any other
        /// key holds a single int rank.
        /// </summary>
        public void Init(string name, int rank, int vp, string previousKey, bool seasonChanged, JArray lbData)
        {
            if (rank == 0) {
                firstPlaceIcon.SetActive(true);
                rankingBackground.sprite = firstPlaceBackgroundSprite;
                rankingBackground.color = firstPlaceColor;
            } else {
                firstPlaceIcon.SetActive(false);
                rankingBackground.sprite = defaultBackgroundSprite;
                rankingBackground.color = defaultColor;
            }

            // First place is marked by the icon, so the number is hidden for rank 0.
            if (rankLabel != null) {
                rankLabel.gameObject.SetActive(rank != 0);
                rankLabel.text = (rank + 1).ToString();
            }
            vpLabel.text = vp.ToString();
            nameLabel.text = name;

            rankingBackground.color = rank == 0 ? firstPlaceColor : defaultColor;
            
            if (diffContainer != null) {
                // The row's id is read from lbData at this rank, using the "PublicProfileID" field
                // for player rankings and "id" otherwise. An empty string is passed when lbData is
                // null, empty or shorter than rank + 1.
                int previousRank = GetPreviousRank(previousKey, name, lbData != null && lbData.Count > 0 && rank >=0 && rank < lbData.Count ? lbData[rank].Value<string>(previousKey == "PreviousTopRanking" ? "PublicProfileID" : "id") : string.Empty);
                // A smaller rank is better, so previous 5 and now 2 gives "+3", while previous 1
                // and now 4 gives "-3".
                string prevRankDiffStr = previousRank > rank ? "+" + (previousRank - rank).ToString() : (previousRank - rank).ToString();

                // -1 means no earlier standing was found; in that case, or when the rank is
                // unchanged, the text stays empty.
                diffLabel.text = previousRank != -1 && previousRank != rank ? prevRankDiffStr : string.Empty;
                upArrow.SetActive(false);
                downArrow.SetActive(false);
                // The arrow colour is copied to the text so both match. With previousRank -1 the
                // down arrow turns on, but the container below stays hidden.
                if (rank < previousRank) {
                    upArrow.SetActive(true);
                    diffLabel.color = upArrow.GetComponent<Image>().color;
                }
                if (rank > previousRank) {
                    downArrow.SetActive(true);
                    diffLabel.color = downArrow.GetComponent<Image>().color;
                }

                // After a season change the earlier standing is not comparable, so the change
                // indicator is hidden.
                diffContainer.SetActive(previousRank != -1 && previousRank != rank && !seasonChanged);
                // Saving happens after GetPreviousRank has read the old value, so the next Init
                // compares against this one.
                switch(previousKey) {
                    case "PreviousTopRanking":
                    case "PreviousTopClan":
                        PlayerPrefs.SetString(previousKey, JsonConvert.SerializeObject(lbData));
                        break;
                    default:
                        PlayerPrefs.SetInt(previousKey, rank);
                        break;
                }
            }

            // The count-up in OnFirstScrollCenter starts from currentVP, so it must be reset here
            // to run from 0 to finalVP, at the row's next centering.
            firstScrollCenterComplete = false;
            currentVP = 0;
            finalVP = vp;
            vpLabel.text = "0";
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Called by the scroll when this row reaches the center. The flag is set after the branch,
        /// so the first centering after Init gets the full sequence and later centerings only
        /// replay the shine.
        /// </summary>
        public void OnScrollCentered()
        {
            if (!firstScrollCenterComplete) {
                OnFirstScrollCenter();
            } else {
                if (firstPlaceIcon.activeSelf) {
                    ShowFirstPlaceShine();
                }
            }
            firstScrollCenterComplete = true;
        }

        /// <summary>
        /// Steps are appended in order: count-up, VP punch, name punch, then the rank punch. With
        /// the defaults a normal row runs 1 + 0.4 + 0.4 + 0.4 = 2.2 s.
        /// </summary>
        public void OnFirstScrollCenter()
        {
            firstViewedSequence = DOTween.Sequence();
            // The getter and setter work on currentVP, and OnUpdate copies it to the label, so the
            // text climbs from 0 to finalVP over vpCountDuration.
            Tweener vpTween = DOTween.To(()=> currentVP, x=> currentVP = x, finalVP, vpCountDuration).OnUpdate(()=> {
                vpLabel.text = currentVP.ToString();
            });
            firstViewedSequence.Append(vpTween);

            Tweener vpPunch = vpLabel.GetComponent<RectTransform>().DOPunchScale(Vector3.one * vpPunchScale, punchDuration, 5, 1f);
            firstViewedSequence.Append(vpPunch);

            Tweener namePunch = nameLabel.GetComponent<RectTransform>().DOPunchScale(Vector3.one * namePunchScale, punchDuration, 5, 1f);
            firstViewedSequence.Append(namePunch);

            if (firstPlaceIcon.activeSelf) {
                // The callback starts the particles at the point where the VP and name punches
                // end.
                firstViewedSequence.AppendCallback(()=>{
                    firstPlaceShineEffect.Play();
                });

                Tweener rankPunch = firstPlaceIcon.GetComponent<RectTransform>().DOPunchScale(Vector3.one * rankPunchScale, punchDuration, 5, 1f);
                firstViewedSequence.Append(rankPunch);

                // The shine is moved back to its start x so each run sweeps the same path. Join
                // starts the sweep together with the icon punch, so with defaults the first-place
                // sequence lasts 1 + 0.4 + 0.4 + max(0.4, 0.5) = 2.3 s.
                firstPlaceShineRect.anchoredPosition = new Vector2(shineStartPos, firstPlaceShineRect.anchoredPosition.y);
                Tweener shinePosTween = firstPlaceShineRect.DOAnchorPosX(shineEndPos, shineMoveDuration)
                .SetEase(firstPlaceShineCurve);
                firstViewedSequence.Join(shinePosTween);
            } else {
                Tweener rankPunch = rankLabel.GetComponent<RectTransform>().DOPunchScale(Vector3.one * rankPunchScale, punchDuration, 5, 1f);
                firstViewedSequence.Append(rankPunch);
            }
        }

        /// <summary>
        /// Replays the particles and the sweep outside any sequence, on each centering after the
        /// first one.
        /// </summary>
        private void ShowFirstPlaceShine(){
            firstPlaceShineEffect.Play();

            firstPlaceShineRect.anchoredPosition = new Vector2(shineStartPos, firstPlaceShineRect.anchoredPosition.y);
            firstPlaceShineRect.DOAnchorPosX(shineEndPos, shineMoveDuration)
            .SetEase(firstPlaceShineCurve);
        }

        /// <summary>
        /// For the two leaderboard keys, returns the index in the stored array whose id field
        /// equals id. It returns -1 when nothing is stored or no entry matches. For any other key
        /// it returns the stored int rank, or -1 if none is stored.
        /// </summary>
        private int GetPreviousRank(string key, string name, string id = "")
        {
            switch(key) {
                case "PreviousTopRanking": {
                    string prevStr = PlayerPrefs.GetString(key, string.Empty);
                    if (string.IsNullOrEmpty(prevStr)) {
                        return -1;
                    }
                    JArray prevArr = JsonConvert.DeserializeObject<JArray>(prevStr);
                    if (prevArr != null && prevArr.Count > 0) {
                        for (int i = 0; i < prevArr.Count; i ++) {
                            if (prevArr[i].Value<string>("PublicProfileID") == id) {
                                return i;
                            }
                        }
                    }
                    return -1;
                }
                case "PreviousTopClan": {
                    string prevStr = PlayerPrefs.GetString(key, string.Empty);
                    if (string.IsNullOrEmpty(prevStr)) {
                        return -1;
                    }
                    JArray prevArr = JsonConvert.DeserializeObject<JArray>(prevStr);
                    if (prevArr != null && prevArr.Count > 0) {
                        for (int i = 0; i < prevArr.Count; i ++) {
                            if (prevArr[i].Value<string>("id") == id) {
                                return i;
                            }
                        }
                    }
                    return -1;
                }
                default:
                    return PlayerPrefs.GetInt(key, -1);
            }
        }
    }
}
