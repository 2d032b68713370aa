using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The challenge ranking of the player's room: loads it from the cloud (or, for the local
/// challenge, builds it from the player's own best), keeps it for a few minutes, and gives the
/// player's rank, the number of players and the rows the rank lists show.
/// </summary>
public class RankManager
{
    public enum LoadingState
    {
        Idle,
        Loading,
        Succeed,
        Failed,
    }

    /// <summary>
    /// Challenge scores put the stage reached above ten million, e.g. stage 3 with 4200 points is
    /// 30004200.
    /// </summary>
    private const int LevelScoreUnit = 10000000;
    private const float CacheSeconds = 300f;
    private const int ListRows = 20;
    private const int TopRows = 10;

    private List<CloudChallenge> m_rankList = new List<CloudChallenge>();
    private bool m_cached;
    private float m_cacheTime;

    /// <summary>
    /// Only one instance may exist.
    /// </summary>
    public RankManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
        }
        else
        {
            throw new Exception();
        }
    }

    public static RankManager Singleton { get; private set; }

    public LoadingState CurLoadingState { get; set; }

    /// <summary>
    /// 1-based place of the player in the ranking; 0 while the player has no score in it.
    /// </summary>
    public int MyRank { get; private set; }

    /// <summary>
    /// Players in the ranking.
    /// </summary>
    public int CurrChallengeUserCount
    {
        get { return m_rankList.Count; }
    }

    /// <summary>
    /// Drops the kept ranking once it is older than the cache time, so the next showing loads it
    /// again.
    /// </summary>
    public void Update()
    {
        if (m_cached && Time.realtimeSinceStartup - m_cacheTime > CacheSeconds)
        {
            m_cached = false;
        }
    }

    public bool IsCachedDataAvailable()
    {
        return m_cached;
    }

    public bool IsLoadingRank()
    {
        return CurLoadingState == LoadingState.Loading;
    }

    public void ClearCache()
    {
        m_cached = false;
        m_rankList.Clear();
        MyRank = 0;
    }

    /// <summary>
    /// Loads the ranking of the player's room. With markLoading the state turns Loading first
    /// (callers that already set it pass false). It ends Succeed, with the ranking kept and
    /// onFinished called, or Failed.
    /// </summary>
    public void InitChallengeData(Action onFinished, bool markLoading)
    {
        if (markLoading)
        {
            CurLoadingState = LoadingState.Loading;
        }
        CloudStore.Instance.GetChallengeRoomRankList(CloudStore.Instance.CurrentUser.ChallengeRoomId, (list) =>
        {
            SetRankList(list, CloudLoginManager.Instance.CurrentUser.UserId);
            CurLoadingState = LoadingState.Succeed;
            if (onFinished != null)
            {
                onFinished();
            }
        }, () =>
        {
            CurLoadingState = LoadingState.Failed;
        });
    }

    /// <summary>
    /// The local challenge ranks the player alone, with the best score kept in DB.
    /// </summary>
    public void InitChallengeLocalData(Action onFinished)
    {
        List<CloudChallenge> list = new List<CloudChallenge>();
        int bestScore = DB.GetInt("LocalChallengeScore");
        if (bestScore > 0)
        {
            CloudChallenge me = new CloudChallenge();
            me.ChallengeName = LocalUser.Current.DisplayName;
            me.ChallengeScore = bestScore;
            me.HeadUrl = LocalUser.Current.LocalHead;
            list.Add(me);
        }
        SetRankList(list, null);
        CurLoadingState = LoadingState.Succeed;
        if (onFinished != null)
        {
            onFinished();
        }
    }

    /// <summary>
    /// Rows for a 20-row list: the top 20, or, for a player below 20th, the top 10 followed by the
    /// ten places from five above the player to four below.
    /// </summary>
    public List<CloudChallenge> GetRankList()
    {
        if (MyRank <= ListRows)
        {
            return m_rankList.Take(ListRows).ToList();
        }
        List<CloudChallenge> rows = m_rankList.Take(TopRows).ToList();
        rows.AddRange(m_rankList.Skip(MyRank - 6).Take(ListRows - TopRows));
        return rows;
    }

    /// <summary>
    /// Leaving an online run: the kept ranking no longer holds the run's score, so it is dropped.
    /// </summary>
    public void QuitChallenge()
    {
        ClearCache();
        CurLoadingState = LoadingState.Idle;
    }

    /// <summary>
    /// Leaving a local run keeps its score when it beats the best.
    /// </summary>
    public void QuitLocalChallenge()
    {
        int score = ChallengeManager.CurrChallengeProgress * LevelScoreUnit + ChallengeManager.CurrChallengeScore;
        if (score > DB.GetInt("LocalChallengeScore"))
        {
            DB.SetInt("LocalChallengeScore", score);
        }
        ClearCache();
        CurLoadingState = LoadingState.Idle;
    }

    /// <summary>
    /// Sorts by score, highest first. The player is found by user id (the local list holds only
    /// the player) and is ranked only with a score above zero.
    /// </summary>
    private void SetRankList(List<CloudChallenge> list, string myUserId)
    {
        m_rankList = list.OrderByDescending(p => p.ChallengeScore).ToList();
        int index = myUserId == null ? (m_rankList.Count > 0 ? 0 : -1) : m_rankList.FindIndex(p => p.UserId == myUserId);
        MyRank = index >= 0 && m_rankList[index].ChallengeScore > 0 ? index + 1 : 0;
        m_cached = true;
        m_cacheTime = Time.realtimeSinceStartup;
    }
}
