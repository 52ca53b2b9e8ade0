/*
 * Drives one special-offer panel in a carousel for the offer track named by trackId.
 * UpdateSpecialOffer reads the player's current offer for that track, works out the button label,
 * link text and countdown end, and calls EnableSpecialOffer. That starts SetUpSpecialOffer on the
 * main menu, which fills in the labels, loads the offer image from the cache or the web, and then
 * shows the panel or hides it. An update that arrives while the shop is inactive or the carousel
 * is hiding is stored in carousel.specialOfferUpdatePending, and the next UIUpdate call replays
 * it. Otherwise UIUpdate refreshes the countdown and hides expired or imageless offers. Button
 * presses start gold, gem, free or in-app purchases and set carousel.specialOfferPurchasePending,
 * which blocks further updates until it is cleared.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Dalvodor.Siege.Game
{
    public class SpecialOfferUI : MonoBehaviour
    {
        /// <summary>
        /// Key passed to OfferState.GetCurrentOffer in every lookup here; the value "launch" also
        /// changes how OnLinkPress behaves.
        /// </summary>
        public string trackId;
        public SpecialOfferCarouselUI carousel;
        public GameObject specialOfferEndsContainer;
        public GameObject specialOfferButton;
        public GameObject specialOfferLinkButton;
        public TextMeshProUGUI specialOfferEndsLabel;
        public TextMeshProUGUI specialOfferButtonLabel;
        public TextMeshProUGUI specialOfferLinkButtonLabel;
        public LayoutElement specialOfferImageLayout;
        public Image specialOfferImage;
        public RectTransform specialOfferImageShine;
        public Image specialOfferGoldIcon;
        public Image specialOfferGemIcon;
        /// <summary>
        /// Handle to the running SetUpSpecialOffer. It is started and stopped on the main menu, not
        /// on this component, so it can run while this panel's GameObject is inactive.
        /// </summary>
        public Coroutine specialOfferCoroutine;
        public RectTransform soImageRect;
        public RectTransform soTimerRect;
        public CanvasGroup soTimerCanvas;
        public CanvasGroup soImageCanvas;
        public CanvasGroup soImageShineCanvas;
        public RectTransform soButtonRect;
        public CanvasGroup soButtonCanvas;
        public RectTransform soLinkButtonRect;
        public CanvasGroup soLinkButtonCanvas;

        /// <summary>
        /// Link target parsed from the offer's ButtonText. OnLinkPress treats a value containing
        /// '.' as a URL, any other non-empty value as an in-app navigation key, and an empty value
        /// as "close the carousel".
        /// </summary>
        private string buttonLink = string.Empty;

        /// <summary>
        /// Id of the offer most recently set up. UpdateSpecialOffer skips setup when it matches and
        /// the carousel is active; setting it to null forces the next update to rebuild the panel.
        /// </summary>
        public string LastOffer
        {
            get;
            set;
        }

        /// <summary>
        /// True from the start of SetUpSpecialOffer until the cache lookup or download finishes,
        /// including across its yields.
        /// </summary>
        public bool ImageLoadPending
        {
            get;
            set;
        }

        /// <summary>
        /// Caches the layout and fade components. The button rects come from each button's parent,
        /// while their CanvasGroups come from the buttons themselves.
        /// </summary>
        private void Init()
        {
            soTimerRect = specialOfferEndsContainer.GetComponent<RectTransform>();
            soTimerCanvas = specialOfferEndsContainer.GetComponent<CanvasGroup>();

            soImageRect = specialOfferImageLayout.GetComponent<RectTransform>();
            soImageCanvas = specialOfferImageLayout.GetComponent<CanvasGroup>();
            soImageShineCanvas = specialOfferImageShine.GetComponent<CanvasGroup>();

            soButtonRect = specialOfferButton.transform.parent.GetComponent<RectTransform>();
            soButtonCanvas = specialOfferButton.GetComponent<CanvasGroup>();

            soLinkButtonRect = specialOfferLinkButton.transform.parent.GetComponent<RectTransform>();
            soLinkButtonCanvas = specialOfferLinkButton.GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// Replays a deferred UpdateSpecialOffer if one is waiting. Otherwise, while the container
        /// is visible and not hiding, it refreshes the countdown or hides the panel.
        /// </summary>
        public void UIUpdate()
        {
            if (carousel.specialOfferUpdatePending)
            {
                carousel.specialOfferUpdatePending = false;
                UpdateSpecialOffer();
            }
            else if (carousel.specialOfferContainer.activeSelf && !carousel.specialOfferHiding)
            {
                CurrentOffer co = GameMaster.instance.pmc.player.OfferState.GetCurrentOffer(trackId);
                DateTime? timerEnd = null;

                // UpdateScrollSize runs only when the panel actually goes from active to inactive,
                // so repeated calls on a hidden panel do not resize the carousel again.
                if (co == null || ImageLoadFailed())
                {
                    bool wasActive = gameObject.activeSelf;
                    gameObject.SetActive(false);
                    if (wasActive)
                    {
                        carousel.UpdateScrollSize();
                    }
                }
                else
                {
                    // Timer mode picks the date to count down to: End uses co.End, Maximum uses
                    // DropAfter, Minimum uses KeepUntil, and Off shows no timer.
                    // UpdateSpecialOffer and DisableIfNotShowable repeat this mapping, so change
                    // all three together; an unknown mode throws.
                    switch (co.TimerMode)
                    {
                        case CurrentOffer.OfferTimerMode.Off:
                            break;
                        case CurrentOffer.OfferTimerMode.End:
                            timerEnd = co.End;
                            break;
                        case CurrentOffer.OfferTimerMode.Maximum:
                            timerEnd = co.DropAfter;
                            break;
                        case CurrentOffer.OfferTimerMode.Minimum:
                            timerEnd = co.KeepUntil;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    if (timerEnd.HasValue)
                    {
                        TimeSpan ts = timerEnd.Value - GameMaster.instance.ClientTimeUTC();
                        // A remaining time of exactly zero still shows the label. Only a negative
                        // span counts as expired here, while DisableIfNotShowable already hides at
                        // zero.
                        if (ts.TotalSeconds >= 0)
                        {
                            specialOfferEndsLabel.text = string.Format("{0} <color=#F2DC8BFF>{1}</color>", ScriptLocalization.Get("OfferEnds"), UIStringUtils.TimeStringForSeconds(ts, true, true));
                        }
                        else if (gameObject.activeInHierarchy)
                        {
                            // On expiry the panel is disabled and LastOffer is cleared so the next
                            // offer is set up again. At most one CheckNewOffersRequest is
                            // outstanding, because OfferInRoute is only cleared at the start of
                            // UpdateSpecialOffer.
                            carousel.DisableSpecialOffer();
                            LastOffer = null;
                            if (!CheckNewOffersRequest.OfferInRoute)
                            {
                                new CheckNewOffersRequest().Send();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// If the shop is not in the hierarchy or the carousel is hiding, the update is deferred
        /// through specialOfferUpdatePending. During a pending purchase or a reward animation it is
        /// dropped instead, with nothing stored.
        /// </summary>
        public void UpdateSpecialOffer()
        {
            if (!GameMaster.instance.pmc.mainMenu.Shop.gameObject.activeInHierarchy || carousel.specialOfferHiding)
            {
                carousel.specialOfferUpdatePending = true;
                return;
            }
            if (carousel.specialOfferPurchasePending || carousel.specialOfferRewardAnimating) return;

            CheckNewOffersRequest.OfferInRoute = false;

            Player player = GameMaster.instance.pmc.player;
            OfferState os = player.OfferState;

            CurrentOffer co = os.GetCurrentOffer(trackId);
            // With no offer or an empty offer id, the panel is disabled only if it is active, and
            // LastOffer is forgotten.
            if (co == null || string.IsNullOrEmpty(co.Offer))
            {
                if (gameObject.activeSelf)
                {
                    carousel.DisableSpecialOffer();
                    LastOffer = null;
                }
            }
            else
            {
                // Cutoff is the earlier of DropAfter and End, minus one minute. Example: DropAfter
                // in 30 minutes and End in 10 minutes gives a cutoff 9 minutes from now. With
                // neither set, the cutoff stays near DateTime.MaxValue and the offer is never
                // dropped here.
                DateTime compareTime = DateTime.MaxValue;
                if (co.DropAfter.HasValue)
                {
                    compareTime = co.DropAfter.Value;
                }
                if (co.End.HasValue)
                {
                    if (co.End.Value < compareTime)
                    {
                        compareTime = co.End.Value;
                    }
                }
                compareTime -= new TimeSpan(0, 1, 0);
                // Past the cutoff, the method only logs and returns; the panel and LastOffer are
                // left as they were.
                if (GameMaster.instance.ClientTimeUTC() > compareTime)
                {
                    Debug.LogWarning("Not showing offer " + co.Offer);
                    Debug.LogWarning("DropAfter " + co.DropAfter);
                    if (co.End.HasValue)
                    {
                        Debug.LogWarning("End.Vale " + co.End.Value);
                    }
                    return;
                }

                // Setup is rebuilt only for a new offer id or when the carousel's GameObject is
                // inactive.
                if (co.Offer != LastOffer || !carousel.gameObject.activeSelf)
                {
                    DateTime? timerEnd = null;
                    switch (co.TimerMode)
                    {
                        case CurrentOffer.OfferTimerMode.Off:
                            break;
                        case CurrentOffer.OfferTimerMode.End:
                            timerEnd = co.End;
                            break;
                        case CurrentOffer.OfferTimerMode.Maximum:
                            timerEnd = co.DropAfter;
                            break;
                        case CurrentOffer.OfferTimerMode.Minimum:
                            timerEnd = co.KeepUntil;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    string buttonText = null;
                    string linkText = null;
                    string linkButtonText = null;
                    // With a leading '#', "#Key#target" splits into "", "Key" and "target": the
                    // label is the localized Key and the link is "target". With a '#' later on,
                    // "Label#target" uses "Label" as written. With no '#', the whole text is the
                    // label and the link stays null.
                    if (!string.IsNullOrEmpty(co.ButtonText) && co.ButtonText[0] == '#')
                    {
                        string[] split = co.ButtonText.Split('#');
                        linkButtonText = split.Length > 1 ? ScriptLocalization.Get(split[1]) : string.Empty;
                        linkText = split.Length > 2 ? split[2] : string.Empty;
                    }
                    else if (!string.IsNullOrEmpty(co.ButtonText) && co.ButtonText.Contains('#'))
                    {
                        string[] split = co.ButtonText.Split('#');
                        linkButtonText = split.Length > 0 ? split[0] : string.Empty;
                        linkText = split.Length > 1 ? split[1] : string.Empty;
                    }
                    else if (!string.IsNullOrEmpty(co.ButtonText))
                    {                        
                        linkButtonText = co.ButtonText;
                    }

                    // Sets the main button text: Free uses the localized "Free", Gem and Coin use
                    // the quantity digits, and NONE leaves it null so the main button is hidden.
                    switch (co.Type)
                    {
                        case CurrentOffer.OfferPurchaseType.Free:
                            buttonText = ScriptLocalization.Get("Free");
                            break;
                        case CurrentOffer.OfferPurchaseType.IAP:
                            // LastOffer is set before the price is known. If gemStorePrices never
                            // has this SKU, the callback shows nothing, and the matching LastOffer
                            // stops retries until the offer changes or the carousel is inactive.
                            LastOffer = co.Offer;

                            IAPManager.AddNewSKU(co.IAPSKU, () =>
                            {
                                if (GameMaster.instance.gemStorePrices.ContainsKey(co.IAPSKU))
                                {
                                    buttonText = GameMaster.instance.gemStorePrices[co.IAPSKU];
                                    // will not show if it's an IAP w/o a buttonText
                                    EnableSpecialOffer(
                                        co.ImageURL,
                                        buttonText,
                                        linkButtonText,
                                        linkText,
                                        timerEnd,
                                        co.Type,
                                        co.quantity);
                                }
                            });

                            // Return skips the shared EnableSpecialOffer below, because the IAP
                            // path shows the offer only from the price callback.
                            return;
                        case CurrentOffer.OfferPurchaseType.Gem:
                            buttonText = co.quantity.ToString();
                            break;
                        case CurrentOffer.OfferPurchaseType.Coin:
                            buttonText = co.quantity.ToString();
                            break;
                        case CurrentOffer.OfferPurchaseType.NONE:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // will not show if it's an IAP w/o a buttonText
                    EnableSpecialOffer(
                        co.ImageURL,
                        buttonText,
                        linkButtonText,
                        linkText,
                        timerEnd,
                        co.Type,
                        co.quantity);

                    LastOffer = co.Offer;
                }
            }
        }

        /// <summary>
        /// Does nothing without a GameMaster, pmc or player. Any setup coroutine already running is
        /// stopped first, so the latest call's arguments win.
        /// </summary>
        public void EnableSpecialOffer(
            string imageUrl,
            string buttonText,
            string linkButtonText,
            string buttonLink,
            DateTime? offerEnds,
            CurrentOffer.OfferPurchaseType purchaseType,
            int cost = 0)
        {
            if (GameMaster.instance == null
                || GameMaster.instance.pmc == null
                || GameMaster.instance.pmc.player == null)
            {
                return;
            }
            MainMenuUI mm = GameMaster.instance.pmc.mainMenu;
            if (specialOfferCoroutine != null)
            {
                mm.StopCoroutine(specialOfferCoroutine);
                specialOfferCoroutine = null;
            }

            specialOfferCoroutine = mm.StartCoroutine(
                SetUpSpecialOffer(
                    imageUrl,
                    buttonText,
                    linkButtonText,
                    buttonLink,
                    offerEnds,
                    purchaseType,
                    cost));
        }

        /// <summary>
        /// Runs in three stages: labels, then image, then deciding whether to show the panel. Each
        /// early check below waits a single frame; it does not loop until the condition clears.
        /// </summary>
        private IEnumerator SetUpSpecialOffer(
            string imageUrl,
            string buttonText,
            string linkButtonText,
            string buttonLink,
            DateTime? offerEnds,
            CurrentOffer.OfferPurchaseType purchaseType,
            int cost = 0)
        {
            GameMaster gm = GameMaster.instance;
            Player player = GameMaster.instance.pmc.player;

            #region Setup SpecialOfferUI Labels
            ShopUI shopUI = GameMaster.instance.pmc.mainMenu.Shop;
            
            ImageLoadPending = true;

            
            if (carousel.specialOfferPurchasePending || carousel.specialOfferRewardAnimating)
            {
                yield return null;
            }

            if (carousel.soContainerLayout.enabled || carousel.specialOfferRewardAnimating)
            {
                yield return null;
            }
            // Each button is shown only when its label text is non-empty.
            specialOfferButton.SetActive(!string.IsNullOrEmpty(buttonText));
            specialOfferButtonLabel.text = buttonText;

            specialOfferLinkButton.SetActive(!string.IsNullOrEmpty(linkButtonText));
            specialOfferLinkButtonLabel.text = linkButtonText;

            specialOfferEndsContainer.SetActive(offerEnds.HasValue);
            this.buttonLink = buttonLink;
            if (offerEnds.HasValue)
            {
                // Countdown text is written once here; UIUpdate keeps it current afterwards.
                specialOfferEndsLabel.text = string.Format("{0} <color=#F2DC8BFF>{1}</color>", ScriptLocalization.Get("OfferEnds"), UIStringUtils.TimeStringForSeconds(offerEnds.Value - gm.ClientTimeUTC(), true, true));
            }
           
            // Coin compares cost with Gold and Gem compares it with Gems, choosing the currency
            // icon and label colour. Example: cost 500 with 400 Gems gives cantAffordColor. Other
            // types show no icon and always use canAffordColor. OnShopRefresh repeats this check
            // using co.quantity.
            switch (purchaseType)
            {
                case CurrentOffer.OfferPurchaseType.Coin:
                    specialOfferGemIcon.gameObject.SetActive(false);
                    specialOfferGoldIcon.gameObject.SetActive(true);
                    if (cost <= player.PlayerProgress.Gold)
                    {
                        specialOfferButtonLabel.color = shopUI.canAffordColor;
                    }
                    else
                    {
                        specialOfferButtonLabel.color = shopUI.cantAffordColor;
                    }
                    break;

                case CurrentOffer.OfferPurchaseType.Gem:
                    specialOfferGemIcon.gameObject.SetActive(true);
                    specialOfferGoldIcon.gameObject.SetActive(false);
                    if (cost <= player.PlayerProgress.Gems)
                    {
                        specialOfferButtonLabel.color = shopUI.canAffordColor;
                    }
                    else
                    {
                        specialOfferButtonLabel.color = shopUI.cantAffordColor;
                    }
                    break;

                default:
                    specialOfferGemIcon.gameObject.SetActive(false);
                    specialOfferGoldIcon.gameObject.SetActive(false);
                    specialOfferButtonLabel.color = shopUI.canAffordColor;
                    break;
            }
            #endregion
            #region Load Texture

            // On a cache miss the image is downloaded, its bytes are saved to the cache, and it is
            // read back from the cache, so hits and misses produce the texture the same way. A
            // failed download leaves tex null.
            WebAPIRequest.ClearOldImageRecords();

            Texture2D tex = WebAPIRequest.LoadImageFromCache(imageUrl);
            if (tex == null)
            {
                // Image Download fresh & cache it
                WWW www = new WWW(imageUrl);
                yield return www;
                if (string.IsNullOrEmpty(www.error) && www.texture != null)
                {
                    WebAPIRequest.SaveImageToCache(imageUrl, www.bytes);
                    tex = WebAPIRequest.LoadImageFromCache(imageUrl);
                }
                www.Dispose();
            }

            WebAPIRequest.ClearOversizedImageRecords();

            #endregion

            // Cleared before the outcome is known, so callers see false whether the load succeeded
            // or failed.
            ImageLoadPending = false;

            // The panel is shown only with a texture, and for IAP offers only with a price label
            // as well.
            if (tex != null && (purchaseType != CurrentOffer.OfferPurchaseType.IAP || !string.IsNullOrEmpty(buttonText)))
            {
                Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                float width = soImageRect.sizeDelta.x;
                // Keeps the image's aspect ratio at the current width. Example: a 512×256 texture
                // at width 600 gives a preferred height of 300.
                specialOfferImageLayout.preferredHeight = ((float)tex.height / tex.width) * width;
                specialOfferImage.sprite = s;
                // The offer is looked up again because it may have changed or disappeared during
                // the download.
                CurrentOffer co = GameMaster.instance.pmc.player.OfferState.GetCurrentOffer(trackId);
                if (co != null)
                {
                    // Tab marks the menu tab. GoStore scrolls to the shop once per offer id, and
                    // only when the current page is not HOME. If a "launch" offer exists, the
                    // scroll is deferred through shopScrollPending and GoStoreLastOffer is left
                    // unset, so it can fire again later.
                    switch (co.Promo)
                    {
                        case CurrentOffer.PromoMode.Tab:
                            GameMaster.instance.pmc.mainMenu.SetHasSpecialOffer(true, trackId);
                            break;
                        case CurrentOffer.PromoMode.GoStore:
                            if (GameMaster.instance.pmc.mainMenu.currentTierPage != MainMenuUI.MainMenuTiers.HOME &&
                                ShopUI.GoStoreLastOffer != co.Offer)
                            {
                                CurrentOffer launchOffer = player.OfferState.GetCurrentOffer("launch");
                                if (launchOffer != null)
                                {
                                    GameMaster.instance.pmc.mainMenu.shopScrollPending = true;
                                }
                                else
                                {
                                    ShopUI.GoStoreLastOffer = co.Offer;
                                    GameMaster.instance.pmc.mainMenu.ScrollToShopPage();
                                }

                            }
                            break;
                    }
                    gameObject.SetActive(true);
                    // Shows immediately when on HOME with no page change and no carousel animation
                    // in progress. The launch carousel is also shown immediately on its first
                    // appearance. Otherwise the show is queued (unless the carousel is already
                    // showing or animating) and only the scroll size is updated.
                    if (GameMaster.instance.pmc.mainMenu.currentTierPage == MainMenuUI.MainMenuTiers.HOME &&
                        !GameMaster.instance.pmc.mainMenu.changingPages &&
                        !carousel.specialOfferHiding &&
                        !carousel.specialOfferAnimating && !carousel.specialOfferShowing)
                    {
                        carousel.ShowSpecialOffer();
                    }
                    else if (carousel == GameMaster.instance.pmc.mainMenu.launchCarousel && !carousel.shownOnce)
                    {
                        carousel.ShowSpecialOffer();
                    }
                    else
                    {
                        if (!carousel.specialOfferShowing && !carousel.specialOfferAnimating)
                        {
                            carousel.showSpecialOfferPending = true;
                        }
                        carousel.UpdateScrollSize();
                    }
                }
                else
                {
                    gameObject.SetActive(false);
                    carousel.UpdateScrollSize();

                    Debug.LogError("Current offer went missing: " + trackId);
                }
                yield break;
            }
            else if (purchaseType == CurrentOffer.OfferPurchaseType.IAP && string.IsNullOrEmpty(buttonText))
            {
                gameObject.SetActive(false);
                carousel.UpdateScrollSize();

                Debug.LogError("Special offer button text missing: " + trackId);
                yield break;
            }

            // Reached only when the texture failed to load.
            gameObject.SetActive(false);
            carousel.UpdateScrollSize();

            Debug.LogError("Special offer image failed to load texture: " + imageUrl);

        }

        /// <summary>
        /// Coin and Gem purchases send a PurchaseOfferWebRequest directly when the balance covers
        /// co.quantity. Short on gold, a popup offers gems for the missing gold and sends the
        /// request with the final flag true on confirm. Short on gems, the popup appears only when
        /// YellowSun is 0; otherwise nothing happens. NONE does nothing.
        /// </summary>
        public void OnSpecialOfferButtonPress()
        {
            if (GameMaster.instance == null
                || GameMaster.instance.pmc == null
                || GameMaster.instance.pmc.player == null)
            {
                return;
            }
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            Player player = GameMaster.instance.pmc.player;

            CurrentOffer co = player.OfferState.GetCurrentOffer(trackId);
            switch (co.Type)
            {
                case CurrentOffer.OfferPurchaseType.Coin:
                    if (player.PlayerProgress.Gold >= co.quantity)
                    {
                        new PurchaseOfferWebRequest().Send(co.Track, co.Offer, string.Empty, this, false);
                        carousel.specialOfferPurchasePending = true;
                    }
                    else
                    {
                        PurchaseCoinsForGemsPopup.instance.ShowPopup(
                            GameMaster.instance.MetaRuleset.StoreRules.GemsRequiredForGoldBalance(co.quantity, pmc.player.PlayerProgress),
                            () =>
                            {
                                new PurchaseOfferWebRequest().Send(co.Track, co.Offer, string.Empty, this, true);
                                carousel.specialOfferPurchasePending = true;
                            },
                            pmc);
                    }
                    break;

                case CurrentOffer.OfferPurchaseType.Gem:
                    if (player.PlayerProgress.Gems >= co.quantity)
                    {
                        new PurchaseOfferWebRequest().Send(co.Track, co.Offer, string.Empty, this, false);
                        carousel.specialOfferPurchasePending = true;
                    }
                    else if (pmc.player.StoreContents.YellowSun == 0)
                    {
                        NotEnoughGemsPopup.instance.ShowPopup(pmc);
                    }
                    break;

                case CurrentOffer.OfferPurchaseType.IAP:
                    // Registers this panel and its track with the IAP manager before
                    // BeginPurchase.
                    GameMaster.instance.iapManager.pendingOfferSource = this;
                    IAPManager.currentPurchaseTrack = trackId;
                    GameMaster.instance.iapManager.BeginPurchase(co.IAPSKU, "OFFER", co.Offer);
                    carousel.specialOfferPurchasePending = true;
                    break;

                case CurrentOffer.OfferPurchaseType.Free:
                    new PurchaseOfferWebRequest().Send(co.Track, co.Offer, string.Empty, this, false);
                    carousel.specialOfferPurchasePending = true;
                    break;

            }
        }

        /// <summary>
        /// A non-empty link without '.' is used as an in-app navigation key, and the launch track
        /// also closes its carousel afterwards. A link containing '.' opens externally. An empty
        /// link just closes the carousel.
        /// </summary>
        public void OnLinkPress()
        {
            if (!string.IsNullOrEmpty(buttonLink) && !buttonLink.Contains("."))
            {
                GameMaster.instance.DoAppNavigation(buttonLink);
                if (trackId == "launch")
                {
                    carousel.DisableSpecialOffer();
                }
            }
            else if (!string.IsNullOrEmpty(buttonLink) && buttonLink.Contains("."))
            {
                Application.OpenURL(buttonLink);
            }
            else
            {
                carousel.DisableSpecialOffer();
            }
        }

        /// <summary>
        /// Only recolours the price label for the current balance; icons and text are left
        /// unchanged. Does nothing when there is no current offer.
        /// </summary>
        public void OnShopRefresh()
        {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            Player player = GameMaster.instance.pmc.player;

            CurrentOffer co = player.OfferState.GetCurrentOffer(trackId);
            if (co != null)
            {
                switch (co.Type)
                {
                    case CurrentOffer.OfferPurchaseType.Coin:
                        if (co.quantity <= pmc.player.PlayerProgress.Gold)
                        {
                            specialOfferButtonLabel.color = pmc.mainMenu.Shop.canAffordColor;
                        }
                        else
                        {
                            specialOfferButtonLabel.color = pmc.mainMenu.Shop.cantAffordColor;
                        }
                        break;

                    case CurrentOffer.OfferPurchaseType.Gem:
                        if (co.quantity <= pmc.player.PlayerProgress.Gems)
                        {
                            specialOfferButtonLabel.color = pmc.mainMenu.Shop.canAffordColor;
                        }
                        else
                        {
                            specialOfferButtonLabel.color = pmc.mainMenu.Shop.cantAffordColor;
                        }
                        break;

                    default:
                        specialOfferButtonLabel.color = pmc.mainMenu.Shop.canAffordColor;
                        break;
                }
            }
        }

        /// <summary>
        /// Reports failure only for an active panel whose offer has an id but whose sprite is null
        /// or has a name containing "Whitefill". An inactive panel always returns false.
        /// </summary>
        public bool ImageLoadFailed()
        {
            CurrentOffer co = GameMaster.instance.pmc.player.OfferState.GetCurrentOffer(trackId);

            bool spriteIsNull = specialOfferImage.sprite == null || specialOfferImage.sprite.name.Contains("Whitefill");

            if (gameObject.activeSelf &&
                co != null &&
                !string.IsNullOrEmpty(co.Offer) &&
                spriteIsNull)
            {
                Debug.Log(String.Format("Offer {0} image not available. Canceling carousel activation", trackId));
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Applies the same checks as UIUpdate, but counts zero remaining time as expired. It only
        /// hides the panel: it does not clear LastOffer or request new offers, and it resizes the
        /// carousel only if the panel was active.
        /// </summary>
        public void DisableIfNotShowable()
        {
            bool showable = true;
            CurrentOffer co = GameMaster.instance.pmc.player.OfferState.GetCurrentOffer(trackId);
            DateTime? timerEnd = null;
            if (co == null || ImageLoadFailed())
            {
                showable = false;
            }
            else
            {
                switch (co.TimerMode)
                {
                    case CurrentOffer.OfferTimerMode.Off:
                        break;
                    case CurrentOffer.OfferTimerMode.End:
                        timerEnd = co.End;
                        break;
                    case CurrentOffer.OfferTimerMode.Maximum:
                        timerEnd = co.DropAfter;
                        break;
                    case CurrentOffer.OfferTimerMode.Minimum:
                        timerEnd = co.KeepUntil;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                if (timerEnd.HasValue)
                {
                    TimeSpan ts = timerEnd.Value - GameMaster.instance.ClientTimeUTC();
                    if (ts.TotalSeconds <= 0)
                    {
                        showable = false;
                    }
                }
            }
            if (!showable)
            {
                bool wasActive = gameObject.activeSelf;
                gameObject.SetActive(false);
                if (wasActive)
                {
                    carousel.UpdateScrollSize();
                }
            } 
        }
    }
}
