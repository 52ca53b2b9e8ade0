using UnityEngine;
using System;
using Dalvodor.Siege.Requests;
using UnityEngine.Networking;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using DravaRio.Social;
using Dalvodor.Siege.Requests.Model.Api;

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

        public List<FBUser> friends = new List<FBUser>();
        public string lastAssociationResult;
        public bool tutorialFinished;

        void Awake()
        {
            instance = this;
        }

        public List<string> GetFriendIDs()
        {
            return friends.ConvertAll(friend => friend.id);
        }

        /// <summary>
        /// The server's return code for linking a social id: "OK" or the reason it refused.
        /// </summary>
        public void SocialAssociationComplete(string platform, string returnCode)
        {
            lastAssociationResult = returnCode;
        }

        /// <summary>
        /// The player may be asked to sign in only once the tutorial is over.
        /// </summary>
        public void TutorialFinished()
        {
            tutorialFinished = true;
        }
    }
}
