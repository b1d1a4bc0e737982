/*
 * Shows the next friend score the player must beat during a run, along with that friend's picture.
 * At Start it builds a list of friends who have a score for the current level, adds an entry for
 * the player's own high score, sorts the list from highest to lowest score, and downloads each
 * picture in a coroutine. During a run, the index starts at the lowest entry and moves up each
 * time the run score reaches the current target. Once past the top, it shows the player's own
 * picture and current score instead. Without a login, or with no entries, the indicator hides
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using strange.extensions.mediation.impl;

namespace TabTale.RunnerCore.HollywoodRush
{
  public class NextFriendIndicator : GameView
  {
    [Inject] public RelationshipScoreStateModel scoreModel { get; set; }
    [Inject] public RelationshipStateModel      relationshipModel { get; set; }
    [Inject] public ISocialNetworkService       socialNetwork { get; set; }
    [Inject] public RemoteImageService          remoteImageService { get; set; }
    [Inject] public SocialStateModel            socialStateModel { get; set; }
      
    /// <summary>
    /// After GetAndShowImages this is sorted highest score first and includes the player's own
    /// entry.
    /// </summary>
    public List<FriendScoreData> friendScoreData = new List<FriendScoreData>();
    public Text scoreText;
    public Image image;
    public Sprite placeholder;
    private FriendScoreData _myData;
    /// <summary>
    /// Index of the entry whose score is the current target; it reaches -1 once every entry has
    /// been passed.
    /// </summary>
    private int currentIndex = 0;

    #region Override

    protected override void Awake()
    {
      base.Awake();
    }
      
    protected override void Start()
    {
      base.Start();
      OnGameInitialized();
    }

    protected override void OnRegister()
    {
      base.OnRegister();
    }

    #endregion

    #region Events

    private void OnScoreIncreased(float amount)
    {
      // Remaining points to the target; e.g. a target of 120 with a run score of 95 gives 25.
      int val = friendScoreData[currentIndex].score - (int)GameRuntime.Runtime.runScore;
      if ( val <= 0)
      {
        val = 0;
        // E.g. with scores 500, 300 and 120, the index goes from 2 to 1 once the run score reaches
        // 120, and the target becomes 300.
        currentIndex --;
        if(currentIndex >= 0)
        {
          image.sprite = friendScoreData[currentIndex].sprite;
        }
        // Past the highest entry: the player's own picture is shown, and the handler switches to
        // the one that prints the run's own score.
        if (currentIndex < 0)
        {
          image.sprite = _myData.sprite;
          CoreEventManager.Events.scoreIncreased -= OnScoreIncreased;
          CoreEventManager.Events.scoreIncreased += OnScoreIncreasedTop;
        }
      }
      
      // The custom "#" format prints nothing for zero, so a just-passed target shows empty text.
      scoreText.text = val.ToString("#");
    }
    
    private void OnScoreIncreasedTop(float amount)
    {
      scoreText.text = GameRuntime.Runtime.Score.ToString("#");
    }

    private void OnRunStart()
    {
      Debug.LogWarning("OnRunStart called");
      // Points back at the lowest-scoring entry at the start of each run, and leaves the top mode
      // that a previous run may have reached.
      currentIndex = friendScoreData.Count - 1;
      if(currentIndex >= 0)
      {
        image.sprite = friendScoreData[currentIndex].sprite;
        // Removing both handlers first leaves exactly one OnScoreIncreased attached, whatever mode
        // the last run ended in.
        CoreEventManager.Events.scoreIncreased -= OnScoreIncreasedTop;
        CoreEventManager.Events.scoreIncreased -= OnScoreIncreased;
        CoreEventManager.Events.scoreIncreased += OnScoreIncreased;
      }
      else
      {
        CoreEventManager.Events.scoreIncreased -= OnScoreIncreased;
        CoreEventManager.Events.scoreIncreased += OnScoreIncreasedTop;
      }
    }

    #endregion

    #region Methods

    void OnGameInitialized()
    {
      try
      {
        GetAndShowImages();
      }
      catch (System.Exception e)
      {
        gameObject.SetActive(false);    //In case of exception hide indicator
        Debug.LogError(e.Message);
      }
    }

    private void GetAndShowImages()
    {
      Debug.LogWarning("GetAndShowImages for friend Indicator coroutine!");
      if (socialNetwork.IsLoggedIn)
      {
        Debug.LogWarning("Friend Indicator coroutine is loged in");
        IEnumerable<RelationshipStateData> states = relationshipModel.GetAllSharedState();

        if (states == null)
        {
          gameObject.SetActive(false);    //In case we don't have data related to any friends state we will hide this obj.
          Debug.LogWarning("*** NO RELATIONSHIP STATE DATA: HIDDING PANEL. ***");
          return;
        }

        List<RelationshipStateData> allStates = states as List<RelationshipStateData>;

        for (int i = 0, stateCount = allStates.Count; i < stateCount; i++)
        {
          RelationshipStateData stateData = allStates[i];

          // Each friend starts with score -1, which marks no score on this level.
          FriendScoreData friendData = new FriendScoreData();
          friendData.data = stateData;
          friendScoreData.Add(friendData);
        }

        List<ScoreData> scores = scoreModel.GetScores(GameRuntime.Runtime.currentLevelConfig.id) as List<ScoreData>;
        if (scores != null)
        {
          for (int i = 0, scoresCount = scores.Count; i < scoresCount; ++i)
          {
            ScoreData scoreData = scores[i];

            // Each level score is matched to a friend by id, and the first match takes the score.
            for (int j = 0, friendsScoreDataCount = friendScoreData.Count; j < friendsScoreDataCount; j++)
            {
              var friend = friendScoreData[j];

              if (friend.data.id == scoreData.playerId)
              {
                friend.score = scoreData.score;
                break;
              }
            }
          }
        }

        // Drops friends who have no score for this level.
        friendScoreData.RemoveAll(x => (x.score == -1));

        for (int i = 0, count = friendScoreData.Count; i < count; i++)
        {
          var friend = friendScoreData[i];
          // The placeholder stays until GetCachedImages replaces it.
          friend.sprite = placeholder;
          friend.url = relationshipModel.GetFriendImage(friend.data.id);
        }

        FriendScoreData myData = new FriendScoreData();
        // The player's own entry uses the stored high score and carries no relationship data.
        myData.score = GameRuntime.Runtime.highScore;
        myData.sprite = placeholder;
        myData.url = socialStateModel.GetProfileImage().value;
        myData.data = null;
        _myData = myData;
        friendScoreData.Add(myData);
        // Sorting descending by score makes the last index the lowest target; List.Sort leaves the
        // order of tied entries unspecified.
        friendScoreData.Sort((x, y) =>
        {
          if (x.score > y.score)
          {
            return -1;
          }
          else if (x.score < y.score)
          {
            return 1;
          }
          else
          {
            return 0;
          }
        });

        // The coroutine gets an array copy, but the entries are the same objects, so sprites set
        // there also show up in the list.
        StartCoroutine(GetCachedImages(friendScoreData.ToArray()));
      }
      else
      {
        image.gameObject.SetActive(false);
        gameObject.SetActive(false);
      }

      // This runs after both branches; an empty list hides the indicator and subscribes nothing.
      currentIndex = friendScoreData.Count - 1;
      if (currentIndex == -1)
      {
        gameObject.SetActive(false);
      }
      else
      {
        CoreEventManager.Events.scoreIncreased += OnScoreIncreased;
        CoreEventManager.Events.runStart += OnRunStart;
      }
    }
      
    private IEnumerator GetCachedImages(FriendScoreData[] friends)
    {
      for (int i = 0, friendsLength = friends.Length; i < friendsLength; i++)
      {
        FriendScoreData friend = friends[i];
        Debug.LogWarningFormat("******1 URL IS: {0}", friend.url);
        WWW www = remoteImageService.getCachedWWW(friend.url);

        // Waits for the request to finish before its texture is read.
        yield return www;
        Debug.LogWarningFormat("******2 URL IS: {0}", friend.url);
        if (www != null)
        {
          // Each read of www.texture makes a new texture, so it is read once.
          Texture2D texture = www.texture;
          texture.filterMode = FilterMode.Point;
          // Only textures wider than 10 pixels replace the placeholder sprite.
          if (texture.width > 10)
          {
            friend.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
          }
          Debug.LogWarning("friend Indicator coroutine - Creating image!");
          // The shown picture is refreshed after each download, since the current target's sprite
          // may just have changed.
          if(currentIndex >= 0) 
          {
            image.sprite = friendScoreData[currentIndex].sprite;
          }
        }        
        Debug.LogWarningFormat("******3 URL IS: {0}", friend.url);
      }
    }

    public void Show()
    {
      // Stays hidden when not logged in, or when currentIndex is -1, which happens with an empty
      // list and after the top entry has been passed.
      if (socialNetwork.IsLoggedIn && currentIndex != -1)
      {
        gameObject.SetActive(true);
      }
    }
    
    public void Hide()
    {
      gameObject.SetActive(false);
    }
      
    #endregion
  }

  #region Auxiliary Classes

  public class FriendScoreData
  {
    public Sprite sprite;
    public RelationshipStateData data;
    /// <summary>
    /// -1 marks no score; such entries are removed when the list is built.
    /// </summary>
    public int score = -1;
    public string url = string.Empty;
  }

  #endregion
}
