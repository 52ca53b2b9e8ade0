/*
 * Sends game analytics to the Omniata SDK and adds shared device, session and player-profile
 * fields to events. The constructor builds the global property set and subscribes to device
 * registration. AppDidLaunch starts the SDK session. Registration and launch can finish in either
 * order: a registration that arrives first is stored and replayed at launch. Once both have
 * happened, the registration handler adds device ids, loads the persisted player profile and can
 * send session_start. Each Track method builds a string dictionary of its own fields, then hands
 * it to TrackOmniataEventInternal, which merges the global and volatile properties before calling
 * TrackOm.
 */
using OmniataSDK;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DravaRio
{
    /// <summary>
    /// Implements IAnalyticsTracker on top of the Omniata singleton; all event values are sent as
    /// strings.
    /// </summary>
    public class OmniataTracker : IAnalyticsTracker
    {
        /// <summary>
        /// Set to true only at the end of the constructor, so it is true once the global properties
        /// dictionary exists.
        /// </summary>
        public bool TrackerInitialized { get; private set;}

        /// <summary>
        /// Set to true only by AppDidLaunch, after the SDK's appDidLaunch call. It blocks a second
        /// launch and decides whether a registration result is handled now or stored for later.
        /// </summary>
        public bool TrackerStarted { get; private set;}
        
        /// <summary>
        /// Stays -1 until an Open store action records the real time. A non-Open action with no
        /// earlier Open subtracts -1, so the reported time is realtimeSinceStartup plus one.
        /// </summary>
        private float _storeOpenTime = -1f;

        /// <summary>
        /// A snapshot of DravaRioSDK.IsFirstLaunch taken in AppDidLaunch; used for the om_alias
        /// decision and the session_start first_time_launch field.
        /// </summary>
        private bool _firstTimeLaunch = false;

        /// <summary>
        /// Merged into every enriched event and overwrites keys with the same name. It starts with
        /// gaid, aid and tp_sdk_version; tpdid and test_device are added after registration.
        /// </summary>
        private Dictionary<string, string> _globalEventProps;

        /// <summary>
        /// Null until ReadPersistedPlayerProfile runs inside the post-launch registration path;
        /// methods that read it must handle the null case before then.
        /// </summary>
        public PlayerProfile playerProfile;

        /// <summary>
        /// Holds a registration result that arrived before AppDidLaunch, so that AppDidLaunch can
        /// replay it.
        /// </summary>
        private RegistrationResponse _regResponse;

        public OmniataTracker() 
        {

            // Subscribing in the constructor catches a registration that completes before launch;
            // the handler unsubscribes itself once it runs with the tracker started.
            DravaRioSDK.OnDeviceRegistrationComplete += OnDeviceRegistrationComplete;

            _globalEventProps = new Dictionary<string, string>();
            _globalEventProps["gaid"] = TPDeviceInfo.Gaid;
            _globalEventProps["aid"] = TPDeviceInfo.AndroidId;
            _globalEventProps["tp_sdk_version"] = TPSDKVersion.version;

            TrackerInitialized = true;
        }

        /// <summary>
        /// Builds a new dictionary on every read, so total_game_time is the real time since startup
        /// at the moment each event is sent.
        /// </summary>
        private Dictionary<string, string> VolatileProps {
            get{
                Dictionary<string, string> props =  new Dictionary<string,string>();
                props.Add("total_game_time", Time.realtimeSinceStartup.ToString());
                return props;
            }
        }
        

        /// <summary>
        /// Runs only once; any later call logs a message and returns without starting the SDK
        /// again.
        /// </summary>
        public void AppDidLaunch(string userId) 
        {
            if (TrackerStarted)
            {
                TPLogger.Log("[Omniata] OmniataTracker already intialized", true);
                return;
            }

            _firstTimeLaunch = DravaRioSDK.IsFirstLaunch;

            // Sandbox mode gives verbose SDK logging; otherwise only errors are logged.
            Omniata.LogLevel omniataLogLevel = DravaRioSDK.Instance.SandboxMode ? Omniata.LogLevel.VERBOSE : Omniata.LogLevel.ERROR;

            OmniataSDK.Omniata.Instance.appDidLaunch(
                DravaRioSDK.Instance.AppConfig.OmniataApiKey, 
                userId, 
                DravaRioSDK.Instance.AppConfig.OmOrg, 
                omniataLogLevel);

            // Must be set before the replay below, or OnDeviceRegistrationComplete would store the
            // response again instead of handling it.
            TrackerStarted = true;
            
            // Replays a registration that finished before launch, so tpdid and session_start are
            // still sent.
            if (_regResponse != null)
            {
                OnDeviceRegistrationComplete(_regResponse);
            }

            // Registers for iOS push notifications only when a token is present.
            if (DravaRioSDK.Instance.IosPushToken != null)
            {
                OmniataSDK.Omniata.Instance.EnablePushNotificationsFromTokenBytes(DravaRioSDK.Instance.IosPushToken);
            }

            // Enables Android push notifications through the configured GCM sender id only when a
            // registration id is present.
            if (DravaRioSDK.Instance.GcmRegistrationId != null)
            {
                OmniataSDK.Omniata.Instance.AutoEnableOmPushNotifications(DravaRioSDK.Instance.AppConfig.GCMSenderId);
            }
        }
            
        /// <summary>
        /// Called either by the SDK event or by the replay in AppDidLaunch. Before launch it only
        /// stores the response; after launch it does the full handling once.
        /// </summary>
        private void OnDeviceRegistrationComplete(RegistrationResponse regResponse)
        {
            if (!TrackerStarted)
            {
                _regResponse = regResponse;
                return;
            }

            // Unsubscribing means a later registration event cannot send a second session_start.
            DravaRioSDK.OnDeviceRegistrationComplete -= OnDeviceRegistrationComplete;

            // The device id and the test flag come from the SDK instance, not from the response
            // object.
            _globalEventProps["tpdid"] = DravaRioSDK.Instance.Tpdid;
            _globalEventProps["test_device"] = DravaRioSDK.Instance.IsTestDevice.ToString();

            // The alias event is sent only on a first launch when the config enables it, and it
            // goes out before session_start.
            if (_firstTimeLaunch  &&  DravaRioSDK.Instance.AppConfig.SendOmniataOmAlias)
            {
                TrackOmAlias();
            }

            // The profile must be loaded before session_start, because
            // EnrichDictionaryWithPlayerProfile reads playerProfile without a null check.
            ReadPersistedPlayerProfile();
            if (playerProfile != null) 
            {
                DravaRioSDK.AddPlayerMetadata(playerProfile.ToDictionary());
            }
            
            if (DravaRioSDK.Instance.AppConfig.SendOmniataSessionStart) {
                // first_time_launch is "1" or "0"; platform and the "Android " os prefix are fixed
                // strings on this path.
                Dictionary<string, string> dict = new Dictionary<string, string>() {
                    { "first_time_launch",      _firstTimeLaunch ? 1.ToString() : 0.ToString() },
                    { "device_family",          TPDeviceInfo.AndroidNativeInfo.deviceFamily},
                    { "sys_os",                 "Android " + TPDeviceInfo.AndroidNativeInfo.osVersionRelease},
                    { "system_language",        Application.systemLanguage.ToString()},
                    { "platform",               "android"},
                    { "client_version",         TPDeviceInfo.GameVersion},
                    { "client_build_number",    TPDeviceInfo.GameBuildNumber},
                    { "bundle_id",              TPDeviceInfo.BundleId },
                    { "install_mode",           Application.installMode.ToString()},
                };
                // The replayed path passes the stored response, so registration_duration is added
                // whenever the caller supplied a response.
                if (regResponse != null) {
                    dict["registration_duration"] = regResponse.duration.ToString();
                }
                EnrichDictionaryWithPlayerProfile(ref dict);
                // Profile fields go in first; the global and volatile properties merged inside
                // TrackOmniataEventInternal then win on any shared key.
                TrackOmniataEventInternal("session_start", dict, true);
            }

            // Writes 0 to the tp.omniata.firstlaunch preference after the first-launch session has
            // been handled.
            if (DravaRioSDK.IsFirstLaunch) {
                PlayerPrefs.SetInt("tp.omniata.firstlaunch", 0);
            }
        }
        
        /// <summary>
        /// A missing or empty stored string gives a new default profile; otherwise the JSON is read
        /// back with JsonUtility. Either way, the custom properties are then loaded onto it.
        /// </summary>
        private void ReadPersistedPlayerProfile()
        {
            var playerProfileSerialized = PlayerPrefs.GetString("tp.omniata.playerprofile", string.Empty);
            if (string.IsNullOrEmpty(playerProfileSerialized))
            {
                playerProfile = new PlayerProfile();
            }
            else
            {
                playerProfile = JsonUtility.FromJson<PlayerProfile>(playerProfileSerialized);
            }
            playerProfile.ReadPersistedCustomProfileProps();
        }
        
        /// <summary>
        /// Does nothing before the profile has been loaded, so it cannot overwrite the stored
        /// profile with an empty one.
        /// </summary>
        public void WritePersistedPlayerProfile()
        {
            if (playerProfile != null)
            {
                string jsonProfile = JsonUtility.ToJson(playerProfile);
                PlayerPrefs.SetString("tp.omniata.playerprofile", jsonProfile);
            }
        }

        /// <summary>
        /// Copies the entries into the target dictionary in argument order, so later sources
        /// overwrite earlier ones and the target's own keys. Example: target {a:1} with source
        /// {a:2,b:3} becomes {a:2,b:3}. The target object is changed in place.
        /// </summary>
        private static void EnrichDictionary(ref Dictionary<string, string> targetDictionary, params Dictionary<string, string>[] dictionaries)
        {
            for (var i=0; i< dictionaries.Length; ++i)
            {
                foreach (var kvp in dictionaries[i])
                {
                    targetDictionary[kvp.Key] = kvp.Value;
                }
            }
        }

        /// <summary>
        /// Needs a non-null playerProfile. It skips unset fields, with -1 meaning no age and None
        /// meaning no gender. language_code is always written. Custom properties are applied last,
        /// so they can replace any field written earlier.
        /// </summary>
        private void EnrichDictionaryWithPlayerProfile(ref Dictionary<string, string> eventData)
        {
            if (!String.IsNullOrEmpty(playerProfile.PlayerName))
            {
                eventData["ingame_name"] = playerProfile.PlayerName;
            }
            if (playerProfile.Age != -1)
            {
                eventData["age"] = playerProfile.Age.ToString();
            }
            if (!String.IsNullOrEmpty(playerProfile.Dob))
            {
                eventData["dob"] = playerProfile.Dob;
            }
            if (playerProfile.Gender != PlayerProfile.eGender.None)
            {
                eventData["gender"] = playerProfile.Gender.ToString();
            }
            if (!String.IsNullOrEmpty(playerProfile.Country))
            {
                eventData["country"] = playerProfile.Country;
            }
            if (!String.IsNullOrEmpty(playerProfile.City))
            {
                eventData["city"] = playerProfile.City;
            }
            if (!String.IsNullOrEmpty(playerProfile.FirstName))
            {
                eventData["first_name"] = playerProfile.FirstName;
            }
            if (!String.IsNullOrEmpty(playerProfile.LastName))
            {
                eventData["last_name"] = playerProfile.LastName;
            }
            if (!String.IsNullOrEmpty(playerProfile.Email))
            {
                eventData["email"] = playerProfile.Email;
            }
            eventData["language_code"] = LanguageHelper.Get2LetterISOCodeFromSystemLanguage();
            
            if (!String.IsNullOrEmpty(playerProfile.GoogleplayId))
            {
                eventData["googleplay_id"] = playerProfile.GoogleplayId;
            }
            if (!String.IsNullOrEmpty(playerProfile.FbId))
            {
                eventData["fb_id"] = playerProfile.FbId;
            }
            if (!String.IsNullOrEmpty(playerProfile.MaxLevelReached))
            {
                eventData["max_level_reached"] = playerProfile.MaxLevelReached;
            }
            
            if (playerProfile.CustomProperties != null)
            {
                foreach (var kvp in playerProfile.CustomProperties)
                {
                    eventData[kvp.Key] = kvp.Value;
                }
            }
        }


        /// <summary>
        /// Sent straight through TrackOm, so it carries only the two device ids and no global or
        /// volatile properties.
        /// </summary>
        private void TrackOmAlias()
        {
            var aliasData = new Dictionary<string, string>
            {
                { "om_google_aid",     TPDeviceInfo.Gaid },
                { "om_android_id",     TPDeviceInfo.AndroidId}
            };
		
            Omniata.Instance.TrackOm("om_alias", aliasData);
        }
        
        /// <summary>
        /// Merges global properties, then volatile ones, so total_game_time beats a global key of
        /// the same name, and both overwrite the event's own keys. The caller's dictionary is
        /// changed in place, so a dictionary passed in by a public caller gains these keys. With
        /// enrichment off, the data is sent as given.
        /// </summary>
        public void TrackOmniataEventInternal(string eventName, Dictionary<string, string> eventData, bool enrichWithGlobalProps = true)
        {
            if (enrichWithGlobalProps)
            {
                EnrichDictionary(ref eventData, _globalEventProps);
                EnrichDictionary(ref eventData, VolatileProps);
                
                OmniataSDK.Omniata.Instance.TrackOm(eventName, eventData);
            }
            else
            {
                OmniataSDK.Omniata.Instance.TrackOm(eventName, eventData);
            }
        }

        /// <summary>
        /// Times are epoch values kept in PlayerPrefs. The first call stores the start time and
        /// sends no time_since_start. Every call sends time_since_last when an earlier step exists,
        /// then updates the stored value. Example: start 1000, last 1030, now 1045 gives
        /// time_since_start 45 and time_since_last 15.
        /// </summary>
        public void TrackFtueStep(string step, int stepNumber, int ftueVersion, Dictionary<string, string> customData = null)
        {
            string ftueStartTimeString = PlayerPrefs.GetString("tp.omniata.ftuestarttime", string.Empty);
            string ftueLastProgressTimeString = PlayerPrefs.GetString("tp.omniata.ftuelastrogresstime", string.Empty);

            Dictionary<string, string> eventData = new Dictionary<string,string>
            {
                {"step", step},
                {"step_number", stepNumber.ToString()},
                {"ftue_version", ftueVersion.ToString()}
            };
            // Custom data goes in before the timing fields, so time_since_start and
            // time_since_last cannot be replaced by it.
            if (customData != null && customData.Count > 0)
            {
                EnrichDictionary(ref eventData, customData);
            }
            if (!String.IsNullOrEmpty(ftueStartTimeString))
            {
                double ftueStartTime = Double.Parse(ftueStartTimeString);
                eventData["time_since_start"] = (TPUtils.GetCurrentEpocTime() - ftueStartTime).ToString();
            }
            else
            {
                PlayerPrefs.SetString("tp.omniata.ftuestarttime", TPUtils.GetCurrentEpocTime().ToString());
            }

            if (!String.IsNullOrEmpty(ftueLastProgressTimeString))
            {
                double lastProgressTime = Double.Parse(ftueLastProgressTimeString);
                eventData["time_since_last"] = (TPUtils.GetCurrentEpocTime() - lastProgressTime).ToString();
            }
                
            // Written after time_since_last has been computed from the previous value; writing it
            // first would always give a gap of about zero.
            PlayerPrefs.SetString("tp.omniata.ftuelastrogresstime", TPUtils.GetCurrentEpocTime().ToString());
            TrackOmniataEventInternal("om_ftue", eventData, enrichWithGlobalProps: true);
        }
        
        /// <summary>
        /// A null argument becomes an empty dictionary, so the event still carries the global and
        /// volatile properties.
        /// </summary>
        public void TrackFtueCompleted(Dictionary<string, string> customData)
        {
            if (customData == null)
            {
                customData = new Dictionary<string, string>();
            }
            TrackOmniataEventInternal("ftue_completed", customData, enrichWithGlobalProps: true);
        }
        
        /// <summary>
        /// Sent under the event name helpshift_ticket, with the enum name as action. Name and email
        /// are added from the profile only once it has loaded.
        /// </summary>
        public void TrackCSEvent(DravaRioSDK.CSEventNames eventType, Dictionary<string, string> customData = null)
        {
            var eventDict = new Dictionary<string, string> {
                {"action", eventType.ToString()},
            };
            if (customData != null && customData.Count > 0)
            {
                EnrichDictionary(ref eventDict, customData);
            }
            if (playerProfile != null)
            {
                if (!string.IsNullOrEmpty(playerProfile.FirstName))
                {
                    // FirstName "X" with LastName "Y" gives "X, Y"; with an empty last name it
                    // gives just "X".
                    var nameString = playerProfile.FirstName + 
                        (string.IsNullOrEmpty(playerProfile.LastName) ? string.Empty : ", " + playerProfile.LastName);
                    eventDict["name"] = nameString;
                }
                if (!string.IsNullOrEmpty(playerProfile.Email))
                {
                    eventDict["email"] = playerProfile.Email;
                }
            }
            
            TrackOmniataEventInternal("helpshift_ticket", eventDict, enrichWithGlobalProps: true);
        }
        
        /// <summary>
        /// -1 and empty strings mean a field was not given. A non-null customData is used as the
        /// event dictionary itself, not copied, so these fields and the global properties are
        /// written into the caller's dictionary, and action overwrites any action key it had.
        /// </summary>
        public void TrackGameCurrencyChange(string action, int hcGained = -1, int scGained = -1, string locationInGame = "", string rewardName = "", string rewardId = "", Dictionary<string, string> customData = null)
        {
            Dictionary<string, string> eventDict = new Dictionary<string, string>();
            if (customData != null)
            {
                eventDict = customData;
            }
            
            eventDict["action"] = action;
            
            if (hcGained != -1)
            {
                eventDict["hc_gained"] = hcGained.ToString();
            }
            if (scGained != -1)
            {
                eventDict["sc_gained"] = scGained.ToString();
            }
            if (!string.IsNullOrEmpty(locationInGame))
            {
                eventDict["location"] = locationInGame;
            }
            if (!string.IsNullOrEmpty(rewardName))
            {
                eventDict["reward_name"] = rewardName;
            }
            if (!string.IsNullOrEmpty(rewardId))
            {
                eventDict["reward_id"] = rewardId;
            }

            TrackOmniataEventInternal("currency_change", eventDict, enrichWithGlobalProps: true);
        }

        
        /// <summary>
        /// Custom data is merged first, so the fixed optional fields after it override matching
        /// keys. Global and volatile properties are added here directly because the TrackOmRevenue
        /// branches do not go through TrackOmniataEventInternal.
        /// </summary>
        public void TrackIAP(DravaRioSDK.IapTrackingMode trackingType, float localRevAmount, string currencyIsoCode, string sku, int status, 
            string receiptData, string transactionId, float usdRevAmount = 0, string storeCountry = "", string locationInGame = "",
            int hcGained = -1, int scGained = -1, Dictionary<string,string> customData = null)
        {
            var revenueData = new Dictionary<string, string> {
                { "price_local", localRevAmount.ToString()},
                {"currency_code", currencyIsoCode},
                {"sku", sku},
                {"iap_status", status.ToString()},
                {"receipt", receiptData},
                {"transaction_id", transactionId},
            };

            if (customData != null && customData.Count > 0)
            {
                EnrichDictionary(ref revenueData, customData);
            }
            
            // Zero is treated as no USD amount, so a real 0 price_usd is never sent.
            if (usdRevAmount != 0)
            {
                revenueData["price_usd"] = usdRevAmount.ToString();
            }
            if (!string.IsNullOrEmpty(storeCountry))
            {
                revenueData["store_country"] = storeCountry;
            }
            if (!string.IsNullOrEmpty(locationInGame))
            {
                revenueData["location"] = locationInGame;
            }
            if (hcGained != -1)
            {
                revenueData["hc_gained"] = hcGained.ToString();
            }
            if (scGained != -1)
            {
                revenueData["sc_gained"] = scGained.ToString();
            }
            
            // always enrich revenue and revenue_test
            EnrichDictionary(ref revenueData, _globalEventProps);
            EnrichDictionary(ref revenueData, VolatileProps);

            // Routing: auto-determine mode sends om_revenue on a normal device and revenue_test on
            // a test device; Success always sends om_revenue; VerificationFailed sends
            // revenue_fail; any other mode sends revenue_test.
            if (trackingType == DravaRioSDK.IapTrackingMode.SuccessWithAutoDetermineTestMode)
            {
                if (!DravaRioSDK.Instance.IsTestDevice)
                {
                    // Converting through the float's string form keeps the short decimal: 0.99f
                    // becomes 0.99 rather than the widened value 0.9900000095.
                    OmniataSDK.Omniata.Instance.TrackOmRevenue(
                        double.Parse(localRevAmount.ToString()), // price 
                        currencyIsoCode, // currency
                        revenueData);
                    
                    TPLogger.Log(string.Format("[Omniata] Purchase tracked as {0} event", "om_revenue"), true);
                }
                else
                {
                    // The properties are merged again here; the values are the same except
                    // total_game_time, which is read anew.
                    TrackOmniataEventInternal("revenue_test", revenueData, enrichWithGlobalProps: true);
                    TPLogger.Log(string.Format("[Omniata] Purchase tracked as {0} event", "revenue_test"), true);
                }
            }
            else if (trackingType == DravaRioSDK.IapTrackingMode.Success)
            {
                OmniataSDK.Omniata.Instance.TrackOmRevenue(
                    double.Parse(localRevAmount.ToString()), // price 
                    currencyIsoCode, // currency
                    revenueData);
                
                TPLogger.Log(string.Format("[Omniata] Purchase tracked as {0} event", "om_revenue"), true);
            }
            else if (trackingType == DravaRioSDK.IapTrackingMode.VerificationFailed)
            {
                TrackOmniataEventInternal("revenue_fail", revenueData, enrichWithGlobalProps: true);
                TPLogger.Log(string.Format("[Omniata] Purchase tracked as {0} event", "revenue_fail"), true);
            }
            else
            {
                TrackOmniataEventInternal("revenue_test", revenueData, enrichWithGlobalProps: true);
                TPLogger.Log(string.Format("[Omniata] Purchase tracked as {0} event", "revenue_test"), true);
            }
            
            return;
        }

        /// <summary>
        /// The network enum name is lowercased. Custom data is merged first, so the reward, action
        /// and currency fields after it override matching keys.
        /// </summary>
        public void TrackConnect(DravaRioSDK.ConnectedNetworks network, string rewardName, string rewardId, string action = "", int hcGain = -1, int scGain = -1, Dictionary<string, string> customData = null)
        {
            var eventData = new Dictionary<string, string>
            {
                { "network", network.ToString().ToLower() }
            };
            if (customData != null && customData.Count > 0)
            {
                EnrichDictionary(ref eventData, customData);
            }
            
            if (!string.IsNullOrEmpty(rewardName))
            {
                eventData["reward_name"] = rewardName;
            }
            if (!string.IsNullOrEmpty(rewardId))
            {
                eventData["reward_id"] = rewardId;
            }
            if (!string.IsNullOrEmpty(action))
            {
                eventData["action"] = action;
            }
            if (hcGain != -1)
            {
                eventData["hc_gained"] = hcGain.ToString();
            }
            if (scGain != -1)
            {
                eventData["sc_gained"] = scGain.ToString();
            }
            
            // playerProfile is set only in OnDeviceRegistrationComplete after launch; before that
            // the event goes without the profile.
            if (playerProfile != null)
            {
                EnrichDictionaryWithPlayerProfile(ref eventData);
            }
                
            TrackOmniataEventInternal("connect", eventData, enrichWithGlobalProps: true);

        }

        /// <summary>
        /// -1 means energy or consecutive days were not given; rewardId is always sent as its
        /// decimal string.
        /// </summary>
        public void TrackClaimedReward(string rewardType, string itemName, string rewardName, int rewardId, 
            int energyGained = -1, int consecutiveDays = -1, Dictionary<string, string> customData = null)
        {
            var eventData = new Dictionary<string, string>
            {
                { "type", rewardType },
                { "item_name", itemName },
                { "reward_name", rewardName },
                { "id", rewardId.ToString() },
            };
            
            if (customData != null && customData.Count > 0)
            {
                EnrichDictionary(ref eventData, customData);
            }
                    
            if (energyGained != -1)
            {
                eventData["energy_gained"] = energyGained.ToString();
            }
            if (consecutiveDays != -1)
            {
                eventData["consecutive_days"] = consecutiveDays.ToString();
            }
            
            TrackOmniataEventInternal("claim_reward", eventData, enrichWithGlobalProps: true);
        }

        /// <summary>
        /// An Open action records the start time and returns -1. Any other action sends and returns
        /// the seconds since the last Open. Example: Open at 12.5 and Close at 20.0 gives
        /// time_spent "7.5" and returns 7.5. Repeated closes all measure from the same Open.
        /// </summary>
        public float TrackIapStore(DravaRioSDK.IapStoreActions action, string locationInGame, Dictionary<string, string> customData = null)
        {
            var eventData = new Dictionary<string, string> {
                { "action",     action.ToString().ToLower() },
                { "location",   locationInGame }
            };
            if (customData != null && customData.Count > 0)
            {
                EnrichDictionary(ref eventData, customData);
            }
            
            if (action == DravaRioSDK.IapStoreActions.Open)
            {
                _storeOpenTime = Time.realtimeSinceStartup;
                TrackOmniataEventInternal("iap_store", eventData, enrichWithGlobalProps: true);
                return -1;
            }
            else
            {
                var timeSpent = Time.realtimeSinceStartup - _storeOpenTime;
                eventData["time_spent"] = timeSpent.ToString();
                TrackOmniataEventInternal("iap_store", eventData, enrichWithGlobalProps: true);
                return timeSpent;
            }
        }
        
        /// <summary>
        /// Passes customData on without copying it, so the caller's dictionary gains the global and
        /// volatile keys.
        /// </summary>
        public void TrackCustomEvent(string eventName, Dictionary<string, string> customData)
        {
            TrackOmniataEventInternal(eventName, customData, enrichWithGlobalProps: true);
        }
        
        /// <summary>
        /// An empty dictionary means the event carries only the global and volatile properties.
        /// </summary>
        public void TrackCustomEvent(string eventName)
        {
            TrackCustomEvent(eventName, new Dictionary<string, string>());
        }
    }
}
