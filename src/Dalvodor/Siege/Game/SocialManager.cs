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
}
