using System;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

/// <summary>
/// One achievement entry. currentProgress is the index of the active tier in targets, and the same
/// index picks the reward from rewards.Items. getNum holds the latest statistic compared against
/// targets[currentProgress].
/// </summary>
public class ArchivementData
{
  public ArchivementIDEnum id;

  /// <summary>
  /// targets.Count = rewards.Count
  /// </summary>
  public List<int> targets;
  /// <summary>
  /// Read from config column 3, where the value 1 means true and anything else means false.
  /// </summary>
  public bool showProgress;
  public GameRewards rewards;
  public string targetImg;
  /// <summary>
  /// Tier index, starting at 0. LoadLocalSave and LoadServerData clamp it to targets.Count - 1, so
  /// targets[currentProgress] stays in range.
  /// </summary>
  public int currentProgress = 0;
  /// <summary>
  /// Overwritten by RefreshArchivement from player statistics for the ids and colors it tracks. It
  /// is persisted as the third field of each save record.
  /// </summary>
  public int getNum = 0;

  public int order;
  public ArchivementType type;
  /// <summary>
  /// When not None, LoadLocalSave indexes this entry by its color id, so eaten-block totals for
  /// that color drive it.
  /// </summary>
  public TBlockColor Color;
  public ArchivementState state = ArchivementState.Collecting;

  public ArchivementData()
  {
  }
}

/// <summary>
/// Singleton that loads achievement definitions from a text config, merges saved and server
/// progress, promotes achievements to CanGetReward from player statistics, and grants tier rewards.
/// Each achievement is persisted as "id,progress,getNum,state", and records are joined with "/".
/// </summary>
public class ArchivementManager: BaseManager
{
  public static ArchivementManager Instance { get; set; }

  /// <summary>
  /// Per-stage eaten-block counts, indexed by color id minus one. LoadLocalSave fills it with 48
  /// zeros, so AddEatBlock must not run before that or the index throws.
  /// </summary>
  public List<int> m_eatBlocksInStage = new List<int>();
  /// <summary>
  /// Set true only after both asynchronous stages of InitArchivement have run.
  /// </summary>
  public static bool isInitFinished;
  /// <summary>
  /// Recounted from scratch at the end of every RefreshArchivement.
  /// </summary>
  public int CanGetRewardAchivementCount;

  /// <summary>
  /// Entries in config file order; Save and GetArchivementStr write records in this order.
  /// </summary>
  public List<ArchivementData> ArchivementList
    = new List<ArchivementData>();

  /// <summary>
  /// Keyed by integer achievement id. Add throws if the config contains the same id twice.
  /// </summary>
  private Dictionary<int, ArchivementData> m_archivement
    = new Dictionary<int, ArchivementData>();

  /// <summary>
  /// Keyed by integer color id. Add throws if two entries share a non-None color.
  /// </summary>
  private Dictionary<int, ArchivementData> m_colorToArchivement =
     new Dictionary<int, ArchivementData>();

  /// <summary>
  /// The base constructor runs first and registers the instance with BaseManager. A second
  /// construction while Instance is set throws, so Reload must clear Instance before constructing
  /// again.
  /// </summary>
  public ArchivementManager()
  {
    if (Instance == null)
    {
      Instance = this;
      InitArchivement();
    }
    else
    {
      throw new Exception();
    }
  }

  /// <summary>
  /// BaseManager keeps only the first instance of each type, so later ReloadAll calls still reach
  /// this method through that object. Reload touches only the static Instance, so which object it
  /// runs on does not matter.
  /// </summary>
  public override void Reload()
  {
    Instance = null;
    new ArchivementManager();
  }

  /// <summary>
  /// Resets the counts but keeps the list length, so color indexes stay valid.
  /// </summary>
  public void ClearStageRecord()
  {
    for (int i = 0; i < m_eatBlocksInStage.Count; i++)
    {
      m_eatBlocksInStage[i] = 0;
    }
  }

  /// <summary>
  /// The slot is the color value minus one, so color 1 uses slot 0. Example: eating 3 blocks of
  /// color 2 twice leaves slot 1 at 6. The cumulative mission receives 3 each time, while the
  /// in-stage mission receives the running totals 3 then 6.
  /// </summary>
  public void AddEatBlock(TBlockColor color, int count = 1)
  {
    m_eatBlocksInStage[(int)color - 1] += count;

    MissionManager.Instance.InvokeMissionCumulative(
        MissionManager.MissionCase.CollectColors,
        count,
        (int)color);

    // The per-stage mission only receives updates during normal stage play.
    if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
    {
      MissionManager.Instance.InvokeMissionOnce(
          MissionManager.MissionCase.CollectColorsInStage,
          m_eatBlocksInStage[(int)color - 1],
          GlobalVars.CurStageNum,
          (int)color);
    }

    // Lifetime totals are kept in GameStatistics; RefreshArchivement later reads them back as
    // TotalEatSomeBlocks.
    LocalUser.Current.GameStatistics.AddEatBlock(color, count);
    if (ActivityManager.Singleton != null)
    {
        ActivityManager.Singleton.AddEatBlock(color, count);
    }
    
  }

  /// <summary>
  /// Runs in two chained RunAsync stages. The second callback of each stage uses what the first
  /// produced: localArchivementStr from parsing, then the parsed save. isInitFinished is set only
  /// at the very end.
  /// </summary>
  public void InitArchivement()
  {
    string localArchivementStr = null;
    // The config text is loaded on the calling thread before any work is handed off.
    var archivementContent = ResourceManager.Singleton.LoadTextFile("Archivement");

    BaseApplication.BaseSingleton.RunAsync(() =>
    {
      localArchivementStr = LoadLocalArchivementString(archivementContent);
    }, () =>
    {
      // Only on first run is the default save, built from config with zero progress, written to
      // the DB. Later runs keep whatever was saved.
      if (!DB.HasKey("ArchivementData"))
      {
        DB.SetString("ArchivementData", localArchivementStr);
      }

      // Read back from the DB so a freshly seeded default and an existing save go through the same
      // load path.
      var archivementStr = DB.GetString("ArchivementData");

      BaseApplication.BaseSingleton.RunAsync(() =>
      {
        LoadLocalSave(archivementStr);
      }, () =>
      {
        isInitFinished = true;
      });
    });
  }

  /// <summary>
  /// load from local txt file, and save it into local xml.
  /// only at the first time to enter game finished in init phase.
  /// </summary>
  public string LoadLocalArchivementString(string archivementContent)
  {
    // Lines containing "//" anywhere are skipped, and so are empty lines. Other lines are split on
    // tabs and spaces. Column 1 is the id, 2 the comma-separated targets, 3 the progress flag, 4
    // the rewards, 5 the image, 6 the type, 7 the order and 8 the color; column 0 is not read.
    // Every kept entry is also registered in ArchivementList and m_archivement as a side effect.
    using (System.IO.StringReader reader = new System.IO.StringReader(archivementContent))
    {
      string readTarget = reader.ReadLine();

      string data = string.Empty;

      while (readTarget != null)
      {
        if (readTarget.Contains("//"))
        {
          readTarget = reader.ReadLine();
          continue;
        }
        else if (string.IsNullOrEmpty(readTarget))
        {
          readTarget = reader.ReadLine();
          continue;
        }
        else
        {
          string[] strs = readTarget.Split(new string[] { "\t", " " }, StringSplitOptions.RemoveEmptyEntries);

          if (strs.Length > 0)
          {
            ArchivementData archivement = new ArchivementData();
            archivement.id = (ArchivementIDEnum)strs[1].ToInt();
            // In offline mode these four ids are dropped entirely. They appear in neither the
            // list, the dictionary nor the returned save string, so GetArchivementById throws for
            // them.
            if (GameEnviroment.Instance.OffLineMode)
            {
              if (archivement.id == ArchivementIDEnum.StartChallengeCount ||
                  archivement.id == ArchivementIDEnum.PassChallengeCount ||
                  archivement.id == ArchivementIDEnum.SentimentCount||
                  archivement.id == ArchivementIDEnum.PetTotalLevelUp)
              {
                readTarget = reader.ReadLine();
                continue;
              }
            }

            // Example: "10,50,100" becomes [10, 50, 100], giving three tiers with indexes 0 to 2.
            archivement.targets = strs[2].Split(',').Select(TypeExtend.ToInt).ToList();
            archivement.showProgress = strs[3].ToInt() == 1;
            archivement.rewards = CapsConfig.TranslateStrToRewards(strs[4]);
            archivement.targetImg = strs[5];
            archivement.type = (ArchivementType)strs[6].ToInt();
            archivement.order = strs[7].ToInt();
            archivement.Color = (TBlockColor)strs[8].ToInt();

            ArchivementList.Add(archivement);
            m_archivement.Add((int)archivement.id, archivement);
            // The "/" separator goes only between records, so a single entry produces no
            // separator.
            if (data.Length > 0)
            {
              data += "/";
            }
            // Each fresh entry contributes "id,0,0,state" with its initial state as an integer.
            data += archivement.id.ToInt() + "," + archivement.currentProgress + "," + archivement.getNum + "," +
                    ((int)archivement.state).ToInt();
          }

          readTarget = reader.ReadLine();
        }
      }

      return data;
    }
  }

  /// <summary>
  /// Merges saved records into the config entries already in m_archivement. Unknown ids are
  /// ignored, and config entries with no record keep their defaults. It also builds the color map
  /// and the per-stage counters, so it must run exactly once per instance.
  /// </summary>
  public void LoadLocalSave(string archivementStr)
  {
    if (!string.IsNullOrEmpty(archivementStr))
    {
      var valuegroup = archivementStr.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
      foreach (var value in valuegroup)
      {
        var achivementValues = value.Split(',');
        ArchivementData achivement;
        if (m_archivement.TryGetValue(achivementValues[0].ToInt(), out achivement))
        {
          achivement.currentProgress = achivementValues[1].ToInt();
          // Example: with 3 targets and a saved progress of 5, progress is clamped to 2 and the
          // state becomes Finished.
          if (achivement.currentProgress > achivement.targets.Count - 1)
          {
            achivement.currentProgress = achivement.targets.Count - 1;
            achivement.state = ArchivementState.Finished;
          }
          else
          {
            var state = (ArchivementState)(achivementValues[3].ToInt());
            // A saved Finished state that is not on the last tier is reset to Collecting.
            if (state == ArchivementState.Finished &&
                achivement.currentProgress != achivement.targets.Count - 1)
            {
              achivement.state = ArchivementState.Collecting;
            }
            else
            {
              // Otherwise the higher enum value of the saved and current states wins, so loading
              // never lowers the state numerically.
              achivement.state = (ArchivementState)Math.Max(achivementValues[3].ToInt(), achivement.state.ToInt());
            }
          }
          achivement.getNum = achivementValues[2].ToInt();
        }
      }
    }

    // Built after the save is merged, and only for entries that have a color.
    foreach (var achivement in ArchivementList.Where(p => p.Color != TBlockColor.None))
    {
      m_colorToArchivement.Add((int)achivement.Color, achivement);
    }

    // Appends 48 zeros, covering slots 0 to 47 for color ids 1 to 48.
    for (int i = 1; i < 49; i++)
    {
      m_eatBlocksInStage.Add(0);
    }
  }

  /// <summary>
  /// Merges a server string in the save format. With equal progress, differing states take the
  /// higher enum value, and matching states take the higher getNum. A server that is ahead supplies
  /// its state, while local keeps its state when ahead. Progress becomes the maximum of the two,
  /// then is clamped as in LoadLocalSave.
  /// </summary>
  public void LoadServerData(string dataStr)
  {
    if (!string.IsNullOrEmpty(dataStr))
    {
      var valuegroup = dataStr.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);

      foreach (var value in valuegroup)
      {
        var achivementValues = value.Split(',');
        ArchivementData achivement;
        if (m_archivement.TryGetValue(achivementValues[0].ToInt(), out achivement))
        {
          int localProgress = achivement.currentProgress;
          int serverProgress = achivementValues[1].ToInt();
          var serverState = (ArchivementState)achivementValues[3].ToInt();
          var localState = achivement.state;

          if (serverProgress == localProgress)
          {
            if (serverState != localState)
            {
              // Example: local Collecting and server CanGetReward at the same tier yields
              // whichever has the larger enum value.
              achivement.state = (ArchivementState)Math.Max(serverState.ToInt(), localState.ToInt());
            }
            else
            {
              achivement.getNum = Math.Max(achivement.getNum, achivementValues[2].ToInt());
            }
          }
          else if (serverProgress > localProgress)
          {
            achivement.state = serverState;
          }
          else
          {
            achivement.state = localState;
          }
          // Example: local tier 1 and server tier 2 give tier 2 with the server's state. If 2 is
          // the last index, a Finished state is kept; otherwise Finished is reset to Collecting
          // below.
          achivement.currentProgress = Math.Max(localProgress, serverProgress);
          if (achivement.currentProgress > achivement.targets.Count - 1)
          {
            achivement.currentProgress = achivement.targets.Count - 1;
            achivement.state = ArchivementState.Finished;
          }
          else if (achivement.state == ArchivementState.Finished &&
                   achivement.currentProgress != achivement.targets.Count - 1)
          {
            achivement.state = ArchivementState.Collecting;
          }
        }
      }
      // The statistics are re-applied after the merge so getNum and claimable states reflect the
      // current player before the merged result is written to the DB.
      RefreshArchivement();
      Save();
    }
  }

  public ArchivementData GetArchivementById(ArchivementIDEnum id)
  {
    // The indexer throws for ids that were never loaded, such as the ones skipped in offline mode.
    return m_archivement[(int)id];
  }

  /// <summary>
  /// Copies current statistics into getNum and promotes Collecting to CanGetReward when getNum
  /// reaches the active tier's target. It never lowers a state. Promotions set m_needUploadData so
  /// Update saves later. Color achievements are promoted without an in-game notice, while the
  /// id-specific ones below also raise a notice.
  /// </summary>
  public void RefreshArchivement()
  {
    // Proceeds when the login succeeded, or when running in offline mode regardless of login
    // state.
    if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess &&
       //当cloud是离线登陆的时候也需要允许继续刷新成就
       GameEnviroment.Instance.OffLineMode == false)
    {
      return;
    }

    if (LocalUser.Current.GameStatistics == null)
    {
      return;
    }

    // Index i in TotalEatSomeBlocks corresponds to color id i + 1, the same offset AddEatBlock
    // uses.
    for (int i = 0; i < LocalUser.Current.GameStatistics.TotalEatSomeBlocks.Count; i++)
    {
      int colorId = i + 1;
      ArchivementData archivement = null;
      m_colorToArchivement.TryGetValue(colorId, out archivement);
      if (archivement == null)
      {
        continue;
      }

      int totalEatSomeBlocks = LocalUser.Current.GameStatistics.TotalEatSomeBlocks[i];
      archivement.getNum = totalEatSomeBlocks;
      // Example: targets [10, 50], tier 0, total 12 and Collecting gives CanGetReward. A total of
      // 8 leaves the state unchanged.
      if (totalEatSomeBlocks >= archivement.targets[archivement.currentProgress] &&
          archivement.state == ArchivementState.Collecting)
      {
        archivement.state = ArchivementState.CanGetReward;
        m_needUploadData = true;
      }
    }

    // Each block below applies the same rule for one fixed id, and only when that id was loaded
    // from config.
    ArchivementData tempArchivement = null;

    if (m_archivement.ContainsKey(0))
    {
      // Finish stage
      tempArchivement = m_archivement[0];
      tempArchivement.getNum = LocalUser.Current.FinishedStageCount;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(1))
    {
      // Get total star
      tempArchivement = m_archivement[1];
      tempArchivement.getNum = LocalUser.Current.TotalStar;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(2))
    {
      // Login successfully
      tempArchivement = m_archivement[2];
      tempArchivement.getNum = LocalUser.Current.GameStatistics.ContinuousLoginCount;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(14))
    {
      // Get top challenge banner
      tempArchivement = m_archivement[14];
      tempArchivement.getNum = LocalUser.Current.GameStatistics.ChallengeStageFinished[5];
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(16))
    {
      // Total P's level up times
      tempArchivement = m_archivement[16];
      tempArchivement.getNum = LocalUser.Current.GameStatistics.PetTotalLevel;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(15))
    {
      // Total Tease count
      tempArchivement = m_archivement[15];
      tempArchivement.getNum = LocalUser.Current.GameStatistics.TotalSentiment;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }


    if (m_archivement.ContainsKey(13))
    {
      // Total pass challenge level
      tempArchivement = m_archivement[13];
      // This achievement counts the sum over every entry of ChallengeStageFinished.
      var challengeFinishedList = LocalUser.Current.GameStatistics.ChallengeStageFinished;
      tempArchivement.getNum = 0;
      for (int i = 0; i < challengeFinishedList.Count; i++)
      {
        tempArchivement.getNum += challengeFinishedList[i];
      }
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(19))
    {
      // Any level get 50k
      tempArchivement = m_archivement[19];
      // Enumerable.Max throws on an empty sequence, so StageScores must hold at least one score
      // here.
      tempArchivement.getNum = LocalUser.Current.StageScores.Max();
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(20))
    {
      // Continuous eating block 50
      tempArchivement = m_archivement[20];
      tempArchivement.getNum = LocalUser.Current.GameStatistics.MaxCombo;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(17))
    {
      // Consume RMB
      tempArchivement = m_archivement[17];
      // The boolean is mapped to 0 or 1, so a target of 1 is met by any payment.
      tempArchivement.getNum = LocalUser.Current.GameStatistics.HasPayment == true ? 1 : 0;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(18))
    {
      // file piggy bank
      tempArchivement = m_archivement[18];
      tempArchivement.getNum = LocalUser.Current.GameStatistics.HasPayment == true ? 1 : 0;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(21))
    {
      // cost 5000 gold
      tempArchivement = m_archivement[21];
      tempArchivement.getNum = LocalUser.Current.GameStatistics.TotalCostGold;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(29))
    {
      // use four hammer in level
      tempArchivement = m_archivement[29];
      tempArchivement.getNum = LocalUser.Current.GameStatistics.MaxUseHammerInGame;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(27))
    {
      // one step eat 3 bottles
      tempArchivement = m_archivement[27];
      tempArchivement.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatBottle;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(25))
    {
      // one step eat 3 cage
      tempArchivement = m_archivement[25];
      tempArchivement.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatCage;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(24))
    {
      // one step eat 3 color bomb
      tempArchivement = m_archivement[24];
      tempArchivement.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatColorBomb;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(23))
    {
      // one step eat 3 cream
      tempArchivement = m_archivement[23];
      tempArchivement.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatCream;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(22))
    {
      // one step eat 3 ice
      tempArchivement = m_archivement[22];
      tempArchivement.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatIce;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(26))
    {
      // one step eat 3 time bomb
      tempArchivement = m_archivement[26];
      tempArchivement.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatTimeBomb;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    if (m_archivement.ContainsKey(28))
    {
      // cross zero step
      tempArchivement = m_archivement[28];
      tempArchivement.getNum = LocalUser.Current.GameStatistics.LeftZeroStepInGame;
      if (tempArchivement.getNum >= tempArchivement.targets[tempArchivement.currentProgress]
          && tempArchivement.state == ArchivementState.Collecting)
      {
        tempArchivement.state = ArchivementState.CanGetReward;
        InGameNoticeManager.Instance.AddAchivement(tempArchivement);
        m_needUploadData = true;
      }
    }

    // Counts every entry that is claimable, not only the ones promoted in this call.
    CanGetRewardAchivementCount = 0;
    for (int i = 0; i < ArchivementList.Count; i++)
    {
      if (ArchivementList[i].state == ArchivementState.CanGetReward)
      {
        CanGetRewardAchivementCount++;
      }
    }
  }
  /// <summary>
  /// Set when RefreshArchivement promotes a state; Update consumes it.
  /// </summary>
  private bool m_needUploadData = false;
  /// <summary>
  /// Deferred persistence: saves only on the map screen and not while loading, then clears the
  /// flag. Save writes only the local DB string.
  /// </summary>
  public void Update()
  {
    if (GlobalVars.IsLoading)
    {
      return;
    }

    if (GlobalVars.CurAppFlow == TAppFlow.Map && m_needUploadData)
    {
      Save();
      m_needUploadData = false;
    }
  }

  // return the progress index before refreshing
  private int RefreshArchivementState(ArchivementIDEnum id)
  {
    // Advances an achievement after a claim. At or past the last tier it becomes Finished and
    // keeps its index; otherwise it becomes Collecting and moves to the next tier. The refresh
    // lets the new tier become claimable at once. Example: targets [10, 50, 100], tier 0 with
    // getNum 60 returns 0, moves to tier 1, and the refresh promotes it again because 60 >= 50.
    var archivement = m_archivement[(int)id];

    var oldProgress = archivement.currentProgress;

    if (archivement.currentProgress >= archivement.targets.Count - 1)
    {
      archivement.state = ArchivementState.Finished;
    }
    else
    {
      archivement.state = ArchivementState.Collecting;
    }

    if (archivement.state != ArchivementState.Finished)
    {
      archivement.currentProgress++;
    }

    RefreshArchivement();

    return oldProgress;
  }

  /// <summary>
  /// Works only in the CanGetReward state, and otherwise returns false with a null reward. The
  /// state is advanced first so the returned old index selects both the granted and the reported
  /// reward. The result is then saved and uploaded.
  /// </summary>
  public bool GetArchivementReward(ArchivementIDEnum id, out GameRewards.RewardValue reward)
  {
    var archivement = GetArchivementById(id);

    if (archivement.state == ArchivementState.CanGetReward)
    {
      var index = RefreshArchivementState(id);
      AddReward(id, index);
      reward = archivement.rewards.Items[index];
      Save();
      CloudLoginManager.Instance.UploadUserData(null, null);
      return true;
    }
    reward = null;
    return false;
  }

  /// <summary>
  /// Grants gold or pet points for the reward at the given tier index and logs analytics events
  /// when analytics are enabled.
  /// </summary>
  private void AddReward(ArchivementIDEnum id, int rewardindex)
  {
    var archivement = m_archivement[(int)id];
    var item = archivement.rewards.Items[rewardindex];

    var rewardType = item.Type;

    switch (rewardType)
    {
      case GameRewardType.Gold:
        PaymentManager.GetInstance().AddCoins(item.Value, true);

        if (GameEnviroment.Instance.EnableGA)
        {
          GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", item.Value, "Archivement", id.ToString());
          GA_Wrapper.AddDesignEvent("Archivement:Gold_" + archivement.id, item.Value);
        }

        break;

      case GameRewardType.Item:
        break;

      case GameRewardType.PetPoint:
        PetManager.Singleton.AddPetPoint(item.Value);
        if (GameEnviroment.Instance.EnableGA)
        {
          GA_Wrapper.AddDesignEvent("Archivement:PetPoint_" + archivement.id, item.Value);
          GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", item.Value, "Archivement", archivement.id.ToString());
        }

        break;
      default:
        break;
    }
  }

  /// <summary>
  /// Writes the same record format that LoadLocalSave parses, in ArchivementList order.
  /// </summary>
  public void Save()
  {
    string data = string.Empty;
    foreach (ArchivementData archivement in ArchivementList)
    {
      if (data.Length > 0)
      {
        data += "/";
      }
      data += archivement.id.ToInt() + "," + archivement.currentProgress + "," + archivement.getNum + "," + ((int)archivement.state).ToInt();
    }
    DB.SetString("ArchivementData", data);
  }

  /// <summary>
  /// Builds the same string as Save but returns it instead of writing it to the DB.
  /// </summary>
  public string GetArchivementStr()
  {
    string data = string.Empty;
    foreach (ArchivementData archivement in ArchivementList)
    {
      if (data.Length > 0)
      {
        data += "/";
      }
      data += archivement.id.ToInt() + "," + archivement.currentProgress + "," + archivement.getNum + "," + ((int)archivement.state).ToInt();
    }
    return data;
  }
}

/// <summary>
/// Registry holding one instance per concrete manager type, added in the base constructor, so
/// ReloadAll can reload each type.
/// </summary>
public abstract class BaseManager
{
  private static List<BaseManager> m_managers = new List<BaseManager>();

  public BaseManager()
  {
    // Deduplicates by runtime type, so only the first instance of each subclass is kept.
    if (!m_managers.Exists(p => p.GetType() == this.GetType()))
    {
      m_managers.Add(this);
    }
  }

  /// <summary>
  /// Reloading constructs new instances, but their types are already registered, so the list length
  /// stays fixed during this loop.
  /// </summary>
  public static void ReloadAll()
  {
    for (int i = 0; i < m_managers.Count; i++)
    {
      m_managers[i].Reload();
    }
  }

  public abstract void Reload();
}

/// <summary>
/// Static state and helpers for the daily challenge. It picks challenge stages from a date-seeded
/// generator, maps rank and participant count to rewards, and checks login-dependent challenge and
/// reward status.
/// </summary>
public class ChallengeManager
{
  public static int CurrChallengeProgress = 0;
  public static int CurrChallengeRank = 0;
  public static int CurrChallengeRankChange = 0;
  public static int CurrChallengeScore = 0;

  public static int SavedCurrChallengeRank = 0;

  public static int CostCoinsInChallenge = 0;

  public static int HasOpenChallenge = 0;
  public static bool HasGetChallengeReward = false;

  // Meaning of item in array
  // 0 - Got gold in this level
  // 1 - Come back after got gold in this level
  // 2 - Get gold garanteed, but not the first time to open challenge level yet
  //     when player get gold the first time, this value will become 1
  public static int[] CanGetChallengeRewardLevelToday;
  /// <summary>
  /// Stages already handed out since the last call with isStart, used to avoid repeats.
  /// </summary>
  private static List<int> m_challengeStageCache = new List<int>();

  public static List<CloudRoom> ChallengeRooms = new List<CloudRoom>();
  public static List<CloudCommentData> Comments = new List<CloudCommentData>();

  /// <summary>
  /// The seed is the sum of the server day of year, year and month, and a new generator is built on
  /// every call. Calls on the same day therefore start from the same first draw, and calls after
  /// the start rely on the cache to move on to a different stage. isStart clears the cache and
  /// picks from tier 0.
  /// </summary>
  public static int GetChallengStage(bool isStart = false)
  {
    int index = 0;
    int challengeStage = 0;

    MyRandom rand = new MyRandom(GlobalVars.ServerTime.DayOfYear +
        GlobalVars.ServerTime.Year + GlobalVars.ServerTime.Month);
    if (isStart)
    {
      m_challengeStageCache.Clear();
      index = rand.Next(0, CapsConfig.Instance.ChallengeLeve[0].Count);
      challengeStage = CapsConfig.Instance.ChallengeLeve[0][index];
      m_challengeStageCache.Add(challengeStage);
    }
    else
    {
      challengeStage = GetChallengeStage(rand);
    }
    return challengeStage;
  }

  /// <summary>
  /// 获取挑战关卡不重复的关卡
  /// </summary>
  /// <param name="seed"></param>
  /// <returns></returns>
  private static int GetChallengeStage(MyRandom seed)
  {
    // Draws from the list for the current challenge progress. On a repeat it recurses with the
    // same generator, so each retry takes the next number in its sequence.
    int index = seed.Next(0, CapsConfig.Instance.ChallengeLeve[CurrChallengeProgress].Count);
    int challengeStage = CapsConfig.Instance.ChallengeLeve[CurrChallengeProgress][index];
    if (m_challengeStageCache.Contains(challengeStage))
    {
      return GetChallengeStage(seed);
    }
    m_challengeStageCache.Add(challengeStage);
    return challengeStage;
  }

  /// <summary>
  /// Convenience wrapper that discards every output of GetChallengeReward except gold.
  /// </summary>
  public static int GetChallengeRewardGold(int userCount, int rank)
  {
    int gold = 0;
    int reputation = 0;
    int nextRank = 0;
    int nextGold = 0;
    int nextReputation = 0;
    GetChallengeReward(userCount, rank, out gold, out reputation, out nextRank, out nextGold, out nextReputation);
    return gold;
  }

  /// <summary>
  /// Picks a gold table by participant count: under 500, under 1000, 1000 to 9998, or larger. Ranks
  /// 1 to 5 use slots 0 to 4, the bands 6-10, 11-20, 21-50, 51-100 and 101-200 use slots 5 to 9,
  /// and higher ranks use slot 10. The next* outputs give the next better band and its best rank;
  /// rank 1 leaves them at 0.
  /// </summary>
  public static void GetChallengeReward(int userCount, int rank, out int gold, out int reputation, out int nextRank, out int nextGold, out int nextReputation)
  {
    gold = 0;
    reputation = 0;
    nextRank = 0;
    nextGold = 0;
    nextReputation = 0;

    int[] rankGold = null;
    if (userCount < 500)
    {
      rankGold = CapsConfig.ChallengeGold499;
    }
    else if (userCount < 1000)
    {
      rankGold = CapsConfig.ChallengeGold999;
    }
    else if (userCount > 999 && userCount < 9999)
    {
      rankGold = CapsConfig.ChallengeGold9999;
    }
    else
    {
      rankGold = CapsConfig.ChallengeGold99999;
    }

    // Rank 0 is treated as last place, or as rank 2 when there are no participants.
    if (rank == 0)
    {
      if (userCount == 0)
      {
        rank = 2;
      }
      else
      {
        rank = userCount;
      }
    }

    if (rank == 1)
    {
      gold = rankGold[0];
      reputation = CapsConfig.ChallengeReputation[0];
    }
    else if (rank == 2)
    {
      gold = rankGold[1];
      reputation = CapsConfig.ChallengeReputation[1];
      nextGold = rankGold[0];
      nextReputation = CapsConfig.ChallengeReputation[0];
      nextRank = 1;
    }
    else if (rank == 3)
    {
      gold = rankGold[2];
      reputation = CapsConfig.ChallengeReputation[2];
      nextGold = rankGold[1];
      nextReputation = CapsConfig.ChallengeReputation[1];
      nextRank = 2;
    }
    else if (rank == 4)
    {
      gold = rankGold[3];
      reputation = CapsConfig.ChallengeReputation[3];
      nextGold = rankGold[2];
      nextReputation = CapsConfig.ChallengeReputation[2];
      nextRank = 3;
    }
    else if (rank == 5)
    {
      gold = rankGold[4];
      reputation = CapsConfig.ChallengeReputation[4];
      nextGold = rankGold[3];
      nextReputation = CapsConfig.ChallengeReputation[3];
      nextRank = 4;
    }
    else if (rank > 5 && rank <= 10)
    {
      gold = rankGold[5];
      reputation = CapsConfig.ChallengeReputation[5];
      nextGold = rankGold[4];
      nextReputation = CapsConfig.ChallengeReputation[4];
      nextRank = 5;
    }
    else if (rank > 10 && rank <= 20)
    {
      gold = rankGold[6];
      reputation = CapsConfig.ChallengeReputation[6];
      nextGold = rankGold[5];
      nextReputation = CapsConfig.ChallengeReputation[5];
      nextRank = 10;
    }
    else if (rank > 20 && rank <= 50)
    {
      // Example: rank 37 falls in 21-50 and takes slot 7, with the next band at slot 6 and
      // nextRank 20.
      gold = rankGold[7];
      reputation = CapsConfig.ChallengeReputation[7];
      nextGold = rankGold[6];
      nextReputation = CapsConfig.ChallengeReputation[6];
      nextRank = 20;
    }
    else if (rank > 50 && rank <= 100)
    {
      gold = rankGold[8];
      reputation = CapsConfig.ChallengeReputation[8];
      nextGold = rankGold[7];
      nextReputation = CapsConfig.ChallengeReputation[7];
      nextRank = 50;
    }
    else if (rank > 100 && rank <= 200)
    {
      gold = rankGold[9];
      reputation = CapsConfig.ChallengeReputation[9];
      nextGold = rankGold[8];
      nextReputation = CapsConfig.ChallengeReputation[8];
      nextRank = 100;
    }
    else
    {
      gold = rankGold[10];
      reputation = CapsConfig.ChallengeReputation[10];
      nextGold = rankGold[9];
      nextReputation = CapsConfig.ChallengeReputation[9];
      nextRank = 200;
    }
  }

  /// <summary>
  /// 重置0点到刷新时之间的所有记录
  /// </summary>
  public static void RefreshChallengeChance()
  {
    // Runs only when logged in. It zeroes today's per-level reward flags, persists them, and
    // resets the challenge item count to one plus the pet's extra chances.
    // CanGetChallengeRewardLevelToday must already be assigned.
    if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
    {
      return;
    }

    int base_pet = PetManager.Singleton.GetPetExtraChallengeChance();
    int chance = base_pet + 1;
    for (int i = 0; i < CanGetChallengeRewardLevelToday.Length; i++)
    {
      CanGetChallengeRewardLevelToday[i] = 0;
    }
    DB.SetIntArray("CanGetChallengeRewardLevelToday", CanGetChallengeRewardLevelToday);
    GameUserItemManager.Instance.RefreshItem(PurchasedItem.Item_Challenge, chance);
  }

  /// <summary>
  /// 今天已经进行过挑战了
  /// </summary>
  /// <returns></returns>
  public static bool HasChallengeToday()
  {
    if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
    {
      return false;
    }

    // A user who has never challenged has not challenged today.
    if (CloudLoginManager.Instance.CurrentUser.ChallengeCount == 0)
    {
      return false;
    }
    // True only when the stored challenge level is valid and the stored challenge day equals
    // today's server day.
    return CloudLoginManager.Instance.CurrentUser.ChallengeLevel > -1 && 
           CloudLoginManager.Instance.CurrentUser.ChallengeDay.Equals(TypeExtend.ToChallengeDay(GlobalVars.ServerTime));
  }

  public static bool HasChallengeBeforeNow()
  {
    if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
    {
      return false;
    }

    // True once the logged-in user has at least one recorded challenge.
    return (CloudLoginManager.Instance.CurrentUser.ChallengeCount > 0);
  }

  public static bool CanGetChallengeReward()
  {
    if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
    {
      return false;
    }

    // A reward is pending only for an earlier day's challenge. The user must have challenged
    // before but not today, must have a room id and a valid level, and must not have claimed the
    // reward yet.
    return (!HasGetChallengeReward &&
                CloudLoginManager.Instance.CurrentUser.ChallengeRoomId != 0 &&
                HasChallengeBeforeNow() &&
                HasChallengeToday() == false &&
                CloudLoginManager.Instance.CurrentUser.ChallengeLevel > -1);
  }

  public static void PopStartChallenge()
  {
    // Shows the reward window when a reward is pending, and otherwise shows the challenge notice.
    if (HasChallengeBeforeNow() && CanGetChallengeReward())
    {
      GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChallengeReward>());
    }
    else
    {
      GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChallengeNotice>());
    }
  }
}
