/*
 * Manages level and challenge comments on top of CloudStore. On creation it loads per-stage score
 * thresholds from config, the stored set of sentimented comment IDs, and the localized default
 * challenge comments. For a level it picks the highest-Sentiment comment not yet shown and stores
 * shown IDs per level in DB. It also decides when to invite a positive comment and whether
 * commenting is open. It keeps one Singleton: the constructor throws if one exists, and Reload
 * clears it before building a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class LevelCommentManager : BaseManager
{
    private HashSet<string> m_sentimentedComments = new HashSet<string>();
    /// <summary>
    /// Indexed by stage minus one, with TotalStageCount entries; a stage missing from the config
    /// keeps 0, so any non-negative score meets its threshold.
    /// </summary>
    private int[] m_levelCommentScores;
    private HashSet<string> m_defaultChallengeComments = new HashSet<string>();
    private readonly int DEFAULT_CHALLENGE_COMMENT_COUNT = 5;
    /// <summary>
    /// Set when the player posts a challenge comment that is not one of the defaults; the next
    /// progress-0 request then reads the local list instead of fetching, and clears the flag.
    /// </summary>
    private bool m_isSkipRefreshChallengeComment = false;

    public LevelCommentManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
            OnCreate();
        }
        else
        {
            // A second construction throws; Reload sets Singleton to null first so its new
            // instance can register.
            throw new Exception();
        }
    }

	public override void Reload()
	{
		Singleton = null;
		new LevelCommentManager ();
	}

    public static LevelCommentManager Singleton { get; private set; }

    public void OnCreate()
    {

        m_levelCommentScores = new int[CapsConfig.TotalStageCount];
        CapsConfig.LoadConfigFile("LevelCommentScore", (values) =>
        {
            var stage = values[0].ToInt();
            // Stage numbers are 1-based and rows outside 1..TotalStageCount are ignored; stage 3
            // is stored at index 2.
            if (stage > 0 && stage <= CapsConfig.TotalStageCount)
            {
                m_levelCommentScores[stage - 1] = values[1].ToInt();
            }
        });


        var sentimentedComments = DB.GetStringArray("LevelCommentSentimentedComments");
        for (int i = 0; i < sentimentedComments.Length; i++)
        {
            m_sentimentedComments.Add(sentimentedComments[i]);
        }

        for (int i = 0; i < DEFAULT_CHALLENGE_COMMENT_COUNT; i++)
        {
            // Reads the keys LevelCommentChallengeDefault1 through LevelCommentChallengeDefault5.
            m_defaultChallengeComments.Add(Localization.Get("LevelCommentChallengeDefault" + (i + 1)));
        }

    }

    public void GetCommentNum(int level, Action<int> callback)
    {
        // The error delegate is empty, so on failure the callback is never called.
        CloudStore.Instance.GetStageCommentCount(level, callback, () => { });
    }

    public void GetCommentList(int level, int targetNum, Action<List<CloudCommentData>> callback)
    {
        CloudStore.Instance.GetStageComment(level, targetNum, (data) =>
        {
            callback(data);
        });
    }

    public void GetLevelComment(int level, Action<CloudCommentData> callback, Action onError = null)
    {
        var showedComments = new HashSet<string>();
        // Shown IDs are kept per level, under a key with the level number appended.
        string[] commentStrs = DB.GetStringArray("LevelCommentShowdComments" + level);
        for (int i = 0; i < commentStrs.Length; i++)
        {
            showedComments.Add(commentStrs[i]);
        }

        CloudStore.Instance.GetAllStageComment(level,
            (data) =>
            {
                if (data == null || data.Count == 0)
                {
                    _ReturnEmptyComment(callback);
                }
                else
                {
                    string[] saveArray = null;
                    var index = 0;
                    List<CloudCommentData> orderedData = null;
                    // The first delegate sorts and picks; the second reads the orderedData, index
                    // and saveArray it set.
                    Match3Application.Singleton.RunAsync(() =>
                    {
                        // With sentiments 9, 5 and 2 and the 9 already shown, the loop picks the 5
                        // and adds its ID to the shown set.
                        orderedData = data.OrderByDescending(p => p.Sentiment).ToList();
                        for (int i = 0; i < orderedData.Count; i++)
                        {
                            if (!showedComments.Contains(orderedData[i].Id))
                            {
                                showedComments.Add(orderedData[i].Id);
                                // saveArray is set only when an unseen comment is found; if every
                                // comment was already shown it stays null and the empty
                                // placeholder is returned.
                                saveArray = showedComments.ToArray();
                                index = i;
                                break;
                            }
                        }
                    },
                    () =>
                    {
                        if (saveArray != null)
                        {
                            callback(orderedData[index]);
                            DB.SetStringArray("LevelCommentShowdComments" + level, saveArray);
                        }
                        else
                        {
                            _ReturnEmptyComment(callback);
                        }
                    });

                }
            },
            () =>
            {
                if (onError != null)
                {
                    onError();
                }
            }
            );

    }


    void _ReturnEmptyComment(Action<CloudCommentData> callback)
    {
        CloudCommentData comment = new CloudCommentData();
        comment.Comment = Localization.Get("LevelCommentEmpty");
        comment.DisplayName = Localization.Get("LevelCommentDefaultName");
        callback(comment);
    }



    public void GetChallengeComment(int progress, Action<CloudCommentData> callback)
    {
        // Only progress 0 fetches from the cloud, unless the skip flag is set; the fetched list is
        // not stored here, and later progress values read ChallengeManager.Comments.
        if (progress == 0 && !m_isSkipRefreshChallengeComment)
        {
            CloudStore.Instance.GetChallangeComments(CloudLoginManager.Instance.CurrentUser.ChallengeRoomId, (data) =>
            {
                if (progress >= data.Count)
                {
                    _ReturnEmptyChallegeComment(callback);
                }
                else
                {
                    callback(data[progress]);
                }
            });
        }
        else
        {
            if (progress == 0)
            {
                // The skip lasts for one progress-0 request.
                m_isSkipRefreshChallengeComment = false;
            }
            // A null list or a progress past its end gives the placeholder; with 3 comments,
            // progress 3 is empty.
            if (ChallengeManager.Comments == null || progress >= ChallengeManager.Comments.Count)
            {
                _ReturnEmptyChallegeComment(callback);
            }
            else
            {
                callback(ChallengeManager.Comments[progress]);
            }
        }
    }

    void _ReturnEmptyChallegeComment(Action<CloudCommentData> callback)
    {
        CloudCommentData comment = new CloudCommentData();
        comment.Comment = Localization.Get("LevelCommentChallengeEmpty");
        callback(comment);
    }

    public void Sentiment(int level, string commentId)
    {
        CloudStore.Instance.SentimentComment(level, commentId);
        m_sentimentedComments.Add(commentId);

        // The whole set is rewritten on every call; a repeated ID leaves the set unchanged but
        // still sends the cloud call.
        DB.SetStringArray("LevelCommentSentimentedComments", m_sentimentedComments.ToArray());
    }

    public bool IsSentimented(string id)
    {
        return m_sentimentedComments.Contains(id);
    }

    public void Comment(int level, string commentStr, Action<List<CloudCommentData>> successCallback, Action errorCallback)
    {
        CloudStore.Instance.UploadStageComment(commentStr, level, successCallback, errorCallback);
    }

    public void CommentChallenge(string commentStr, int rank, int score, Action successCallback, Action errorCallback)
    {
        // Posting one of the default phrases leaves the flag unset, so the next progress-0 request
        // still fetches from the cloud.
        if (!m_defaultChallengeComments.Contains(commentStr))
        {
            m_isSkipRefreshChallengeComment = true;
        }
        CloudStore.Instance.UploadChallangeComment(commentStr, CloudLoginManager.Instance.CurrentUser.ChallengeRoomId, rank, score, successCallback, errorCallback);
    }

    public bool CheckPositiveComment(int stage, int score)
    {
        if (LocalUser.Current.FinishedStageCount < CustomConfig.PositiveLevelCommentStage)
        {
            return false;
        }
        if (stage < 1 || stage > CapsConfig.TotalStageCount)
        {
            return false;
        }
        // The score must reach the configured threshold for that stage.
        if (m_levelCommentScores[stage - 1] > score)
        {
            return false;
        }

        var lastStage = DB.GetInt("LastLevelCommentStage");
        // With a stored value of 10, stage 13 returns true and stores 13, stage 11 or 12 returns
        // false, and stage 9 returns true without changing the stored value.
        if (stage > lastStage + 2)
        {
            DB.SetInt("LastLevelCommentStage", stage);
            return true;
        }
        if (stage < lastStage)
        {
            return true;
        }
        return false;
    }

    public bool CheckCommentOpen()
    {
        // Both the finished-stage count and the current stage number must reach
        // OpenLevelCommentStage.
        return LocalUser.Current.FinishedStageCount >= CustomConfig.OpenLevelCommentStage && GlobalVars.CurStageNum >= CustomConfig.OpenLevelCommentStage;
    }

}
