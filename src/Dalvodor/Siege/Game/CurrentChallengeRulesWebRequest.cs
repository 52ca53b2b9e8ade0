/*
 * Fetches the current challenge rules from the server and hands them to GameMaster. The
 * constructor loads any rules saved earlier in PlayerPrefs. Send puts the saved set's hash in the
 * URL, or "nocache" when there is none. The response replaces the saved set only when it lists at
 * least one challenge. Whichever set is then current goes to GameMaster, and if a login payload
 * was supplied the battle ruleset request is started next.
 */
using System;
using BestHTTP;
using Framework;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class CurrentChallengeRulesWebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Loaded from PlayerPrefs in the constructor and replaced in onRequestFinished only when
        /// the server returns a non-empty challenge list.
        /// </summary>
        private string currentChallengeRules;
        /// <summary>
        /// When non-null, a CurrentBattleRulesetWebRequest is sent with it after the rules arrive.
        /// </summary>
        private LoginPayload pendingLoginPayload;
        private CurrentChallengesPayload cachedChallenges;
        /// <summary>
        /// Set by Send and read again in the callback, so the splash progress updates only happen
        /// during the loading sequence.
        /// </summary>
        private bool isLoadingSequence;

        public CurrentChallengeRulesWebRequest(LoginPayload payload)
        {
            pendingLoginPayload = payload;
            cachedChallenges = null;
            // If the stored string fails to deserialize, the empty catch leaves cachedChallenges
            // null, and Send then takes the "nocache" path.
            string cachedChallengeRules = PlayerPrefs.GetString("CachedChallengeRules", string.Empty);
            if (!string.IsNullOrEmpty(cachedChallengeRules))
            {
                try
                {
                    cachedChallenges = JsonConvert.DeserializeObject<CurrentChallengesPayload>(cachedChallengeRules);
                }
                catch (System.Exception)
                {
                }
            }
        }

        public void Send(bool isLoading)
        {
            isLoadingSequence = isLoading;
            if (isLoadingSequence)
            {
                SplashLoadingUI.instance.ShowInitialLoad(0.29f, "sending challenge rules request");
            }
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            // A cached payload with no hash counts the same as having no cache.
            if (cachedChallenges == null || string.IsNullOrEmpty(cachedChallenges.challengeRulesHash))
            {
                request = CreateNewRequest(serverPaths.APIUrl + string.Format("currentchallengerules/{0}", "nocache"), HTTPMethods.Post, onRequestFinished, 5d, 20d);
            }
            else
            {
                request = CreateNewRequest(serverPaths.APIUrl + string.Format("currentchallengerules/{0}", cachedChallenges.challengeRulesHash), HTTPMethods.Post, onRequestFinished, 5d, 20d);
            }
            AddPostData(request, "buildRegion", "global");
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            if (isLoadingSequence)
            {
                SplashLoadingUI.instance.ShowInitialLoad(0.30f, "got challenge rules response");
            }
            CurrentChallengesPayload payload = JsonConvert.DeserializeObject<CurrentChallengesPayload>(resp.DataAsText);
            // An empty list keeps the previous set and its saved string. GameMaster then receives
            // the old rules, or null if nothing was ever cached.
            if (payload.Challenges.Count > 0)
            {
                cachedChallenges = payload;
                PlayerPrefs.SetString("CachedChallengeRules", JsonConvert.SerializeObject(payload));
            }
            // Runs whether or not the response replaced the cache.
            GameMaster.instance.GotCurrentChallengeRules(cachedChallenges);
            if (pendingLoginPayload != null)
            {
                new CurrentBattleRulesetWebRequest(pendingLoginPayload).Send();
            }
        }
    }
}
