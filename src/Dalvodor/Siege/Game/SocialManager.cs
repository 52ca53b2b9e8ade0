using UnityEngine;
using System;
using Dalvodor.Siege.Requests;
using UnityEngine.Networking;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using DravaRio.Social;
using Dalvodor.Siege.Requests.Model.Api;
using Facebook.Unity;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Shape of a friend-list response, with the users in data.
    /// </summary>
    public class FBFriendListResponse
    {
        public List < FBUser > data;
    }
    /// <summary>
    /// Serializable so Unity can save it and show it in the Inspector.
    /// </summary>
    [System.Serializable]
    public class SocialUserProfile
    {
        public SocialSource source;
        public string socialId;
        public string socialName;
        public string gameName;
        public Sprite profilePic;
    }

    public class FBUser
    {
        /// <summary>
        /// The display name of the user via Facebook
        /// </summary>
        public string name;
        /// <summary>
        /// Each facebook user has a unique id
        /// </summary>
        public string id;
    }

    /// <summary>
    /// The player's social sign-in: the friends it brings for the friend leaderboard, and linking
    /// the social account to the player on the server.
    /// </summary>
    public class SocialManager : MonoBehaviour
    {
        public static SocialManager instance;
        public const string FacebookPlatform = "Facebook";

        public List<FBUser> friends = new List<FBUser>();

        // The social accounts signed in on this device, by platform: the ids the server links.
        private readonly Dictionary<string, string> socialIDs = new Dictionary<string, string>();

        void Awake()
        {
            instance = this;
        }

        public List<string> GetFriendIDs()
        {
            return friends.ConvertAll(friend => friend.id);
        }

        /// <summary>
        /// Signs in to Facebook and links the account to the player; a cancelled sign-in links
        /// nothing.
        /// </summary>
        public void FacebookLogin()
        {
            FB.LogInWithReadPermissions(new List<string>() { "public_profile", "user_friends" }, result => {
                if (result.Cancelled || !string.IsNullOrEmpty(result.Error) || result.AccessToken == null)
                {
                    return;
                }
                socialIDs[FacebookPlatform] = result.AccessToken.UserId;
                WebServiceAPI.instance.AsscoiateSocialID(result.AccessToken.UserId, FacebookPlatform);
                // The friends on Facebook make up the friend leaderboard.
                FB.API("/me/friends", HttpMethod.GET, friendList => {
                    if (string.IsNullOrEmpty(friendList.Error))
                    {
                        friends = JsonConvert.DeserializeObject<FBFriendListResponse>(friendList.RawResult).data;
                    }
                });
            });
        }

        /// <summary>
        /// The server answers the link with an AssociateSocialIDPayload: its ReturnCode is "OK" or
        /// the reason it refused. An account another character holds lets the player pick one.
        /// </summary>
        public void SocialAssociationComplete(string platform, string returnCode)
        {
            AssociateSocialIDPayload payload = JsonConvert.DeserializeObject<AssociateSocialIDPayload>(returnCode);
            if (payload.ReturnCode == "AlreadyAssociated")
            {
                AssociateDeviceUI.instance.Show(payload, platform);
            }
        }

        /// <summary>
        /// Keeps this device's character: the social account moves over to it.
        /// </summary>
        public void MoveSocialIDToPlayer(string platform)
        {
            new MoveSocialIDToPlayerWebRequest().Send(platform, socialIDs[platform]);
        }

        /// <summary>
        /// Takes the other character: this device joins the one holding the account, and the game
        /// restarts into it.
        /// </summary>
        public void AssociateDeviceUsingSocialID(string platform)
        {
            WebServiceAPI.instance.LinkDeviceToPlayerSocial(platform, socialIDs[platform]);
        }

        /// <summary>
        /// The tutorial is over: the social sign-in follows.
        /// </summary>
        public void TutorialFinished()
        {
            FacebookLogin();
        }
    }
}
