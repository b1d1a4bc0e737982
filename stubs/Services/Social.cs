// Stand-in for the social sign-in service: signed in as one player whose friends and scores come from Services/social.json.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

namespace TabTale
{
	public interface ISocialNetworkService
	{
		bool IsLoggedIn { get; }
	}

	public interface ISocialService
	{
		bool IsAuthenticated { get; }
	}

	public class SocialFriend
	{
		public string id;
		public string name;
		public string pictureUrl;
		// Level id ("1", "2", ...) -> best score.
		public Dictionary<string, int> scores;
	}

	public class SocialService : ISocialNetworkService, ISocialService
	{
		public class Data
		{
			public string playerPictureUrl;
			public List<SocialFriend> friends;
		}

		public bool loggedIn = true;
		public string playerPictureUrl;
		public List<SocialFriend> friends = new List<SocialFriend>();

		public SocialService()
		{
			string path = Path.Combine(AppContext.BaseDirectory, "Services", "social.json");
			if (!File.Exists(path))
			{
				Debug.LogWarning("SocialService: no " + path + ", no friends");
				return;
			}
			Data data = JsonMapper.ToObject<Data>(File.ReadAllText(path));
			playerPictureUrl = data.playerPictureUrl;
			friends = data.friends ?? friends;
		}

		public bool IsLoggedIn
		{
			get { return loggedIn; }
		}

		public bool IsAuthenticated
		{
			get { return loggedIn; }
		}
	}
}
