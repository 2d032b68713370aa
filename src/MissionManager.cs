/*
 * Loads a mission table from the text resource "Mission" into a map keyed by ID and tracks one
 * current mission plus a progress counter. The current ID lives in LocalUser.Current.CurMission,
 * and the ID and counter are handed to DB.SetInt under CurMission and CurMissionProgress, then
 * read back in Init. Game code reports events through InvokeMission, InvokeMissionCumulative or
 * InvokeMissionOnce. The last two first forward every event to ActivityManager, then advance the
 * current mission when its type and filter values match. Finishing sets a flag and calls
 * InGameNoticeManager.AddMission, and StartNewMission moves to the next ID. SkipOfflineMission is
 * looped after each change of mission to pass over types unusable in offline, no-challenge or
 * no-riddle modes.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using System.IO;

public class MissionManager : BaseManager {

	/// <summary>
	/// One row of the mission table. Values[0] is usually the target and Values[1], Values[2]
	/// optional filters matched against an event's value1 and value2, though some types read them
	/// differently, as GetMissionTargetProgress and GetMissionProgress show.
	/// </summary>
	public class MissionData
	{
		public int ID;
		public int Type;
		public int[] Values;
		public GameRewards Rewards;
	}
	
	/// <summary>
	/// Each member's numeric value is compared with MissionData.Type read from the table, so the
	/// order of members fixes what each type number means.
	/// </summary>
	public enum MissionCase
	{
		CollectColorsInStage = 0,
		CollectColors,
		FinishStageWithStar,
		FinishStage,
		UseItem,
		Challenge,
		FinishChallengeStage,
		GetStars,
		UpgragePet,
		UnlockPet,
		UsePetSkill,
		FriendsCount,
		RiddleStageClear,
		RiddleBoxOpen,
		RiddleSubLevelPass,
		ChallengeRankByDay,
	}
	
	public enum MissionJumpTo
	{
		None = 0,
		Stage,
		Challenge,
		UserInfo,
		Social,
	}
	
	public static MissionManager Instance{get;set;}
	/// <summary>
	/// Largest ID loaded; a saved CurMission above it leaves no current mission after Init.
	/// </summary>
	int m_MaxMissionID = 0;
	/// <summary>
	/// Counter for event-counted mission types; types that derive progress from user state ignore
	/// it.
	/// </summary>
	int m_curMissionProgress = 0;
	bool m_curMissionFinished = false;
	MissionData m_curMission = null;
	Dictionary<int,MissionData>  m_missionMap = new Dictionary<int, MissionData>();
	
	/// <summary>
	/// A second construction while Instance is set throws, so Reload clears Instance before
	/// building the replacement.
	/// </summary>
	public MissionManager()
	{
		if (Instance == null)
		{
			Instance = this;
			Init();
		}
		else
		{
			throw new Exception();
		}
	}
	
	public override void Reload()
	{
		Instance = null;
		new MissionManager();
	}
	
	/// <summary>
	/// Replaces m_curMission only when the ID has a row in the table, but always writes the ID to
	/// LocalUser.Current.
	/// </summary>
	public void ChangeMission(int missionID)
	{
		LocalUser.Current.CurMission = missionID;
		if (m_missionMap.ContainsKey(LocalUser.Current.CurMission))
			m_curMission = m_missionMap[LocalUser.Current.CurMission];
		
		while (SkipOfflineMission()){};
		
		// Progress resets after the skip loop above, so the ID written next is the mission
		// actually landed on.
		m_curMissionProgress = 0;
		m_curMissionFinished = false;
		DB.SetInt("CurMissionProgress", m_curMissionProgress);
		DB.SetInt("CurMission", LocalUser.Current.CurMission);
	}
	
	public MissionData CurMission { get { return m_curMission; } }
	
	/// <summary>
	/// Needs LocalUser.Current in place, since the saved mission ID is written into it.
	/// </summary>
	public void Init()
	{
		string data = ResourceManager.Singleton.LoadTextFile("Mission");
		if(data != string.Empty)
		{
			using (StringReader reader = new StringReader(data))
			{
			
				string line = reader.ReadLine();
				while (line != null)
				{
					// Lines starting with // and empty lines are skipped; every other line must
					// hold at least ID, Type and values, separated by tabs or spaces.
					if (line.StartsWith("//"))
					{
						line = reader.ReadLine();
						continue;
					}
					if (string.IsNullOrEmpty(line))
					{
						line = reader.ReadLine();
						continue;
					}
					string[] strs = line.Split(new string[]{"\t", " "}, StringSplitOptions.RemoveEmptyEntries);
					if (strs.Length > 0)
					{
						MissionData i = ReadMissionData(strs);
						// Dictionary.Add throws on a repeated ID, so each ID may appear only once
						// in the file.
						m_missionMap.Add(i.ID, i);
						if (i.ID > m_MaxMissionID)
						{
							m_MaxMissionID = i.ID;
						}
					}
					line = reader.ReadLine();
				}
			}
		}
		LocalUser.Current.CurMission = DB.GetInt("CurMission");
		m_curMissionProgress = DB.GetInt("CurMissionProgress");
		// Resolved after the whole table is read; an ID above m_MaxMissionID leaves m_curMission
		// null, meaning no mission is current.
		if (LocalUser.Current.CurMission <= m_MaxMissionID)
		{
			m_curMission = m_missionMap[LocalUser.Current.CurMission];
		}
		
		while (SkipOfflineMission()){};
		
		// A derived-progress mission can already be met on load; for example FinishStage with
		// target 20 and 25 finished stages starts out finished.
		if (m_curMission != null)
			if (GetCurMissionProgress() < GetCurMissionTargetProgress())
			{
				m_curMissionFinished = false;
			}
			else
			{
				m_curMissionFinished = true;
			}
	}
	
	/// <summary>
	/// Field 0 is the ID, field 1 the Type, field 2 the values split on ',' or '|', and an optional
	/// field 3 the rewards. Example: "7 2 3,12" gives ID 7, Type 2 (FinishStageWithStar) and Values
	/// [3, 12]. Fewer than three fields throws IndexOutOfRangeException.
	/// </summary>
	public static MissionData ReadMissionData(string[] values)
	{
		if (values.Length > 0)
		{
			MissionData mission = new MissionData();
			int missionID = Convert.ToInt32(values[0]);
			mission.ID = missionID;
			mission.Type = Convert.ToInt32(values[1]);
			string valueStr = values[2];
			string[] strArray = valueStr.Split(new char[] {',','|'});
			mission.Values = new int[strArray.Length];
			for (int i = 0; i < mission.Values.Length; ++i)
			{
				mission.Values[i] = Convert.ToInt32(strArray[i]);
			}
			if (values.Length > 3)
			{
				mission.Rewards = CapsConfig.TranslateStrToRewards(values[3]);
			}
			return mission;
		}
		return null;
	}
	
	/// <summary>
	/// Moves to the next ID and resets the counter, returning false with no current mission when
	/// that ID has no row. A mission whose derived progress already meets its target is marked
	/// finished at once and announced.
	/// </summary>
	public bool StartNewMission()
	{
		LocalUser.Current.CurMission += 1;
		m_curMissionProgress = 0;
		DB.SetInt("CurMission", LocalUser.Current.CurMission);
		DB.SetInt("CurMissionProgress", m_curMissionProgress);
		if (m_missionMap.TryGetValue(LocalUser.Current.CurMission, out m_curMission))
		{
			while (SkipOfflineMission()){};

			if (GetCurMissionProgress() < GetCurMissionTargetProgress())
			{
				m_curMissionFinished = false;
			}
			else
			{
				InGameNoticeManager.Instance.AddMission();
				m_curMissionFinished = true;
			}
			
			return true;
		}
		else
		{
			m_curMission = null;
			return false;
		}
	}
	
	/// <summary>
	/// For types whose progress is read from user state, only the type must match; true comes back
	/// only on the call that first sees progress reach the target.
	/// </summary>
	public bool InvokeMission(MissionCase invokeCase)
	{
		if (!MissionAvailable())
			return false;
		if (m_curMissionFinished)
			return false;
		if ((int)invokeCase != m_curMission.Type)
			return false;
		if (GetCurMissionProgress() >= GetCurMissionTargetProgress())
		{
			m_curMissionFinished = true;
			InGameNoticeManager.Instance.AddMission();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// ActivityManager hears every event first, even with no current mission or a finished one; a
	/// matching event then adds count to the counter.
	/// </summary>
	public bool InvokeMissionCumulative(MissionCase invokeCase, int count = 1, int value1 = 0, int value2 = 0)
	{
		ActivityManager.Singleton.InvokeMissionActivityCumulative(invokeCase, count, value1, value2);
		
		if (!MissionAvailable())
			return false;
		
		if (m_curMissionFinished)
			return false;

		 if (IsMatchMission(m_curMission, invokeCase, value1,value2))
			return AddCurMissionProgress(count);
		return false;
	}
	
	/// <summary>
	/// Values[1] and Values[2], when present, must equal value1 and value2, while absent ones match
	/// anything. Example: Values [50, 2] matches value1 2 with any value2, but not value1 3.
	/// </summary>
	public static bool IsMatchMission(MissionData missionData, MissionCase invokeCase, int value1, int value2)
	{
		if (missionData == null)
			return false;
		
		if ((int)invokeCase == missionData.Type)
		{
			if (missionData.Values.Length > 1)
				if (missionData.Values[1] != value1)
					return false;
			if (missionData.Values.Length > 2)
				if (missionData.Values[2] != value2)
					return false;
			return true;
		}
			
		return false;
	}
	
	/// <summary>
	/// Invokes the mission once. once one of the missions matched, complete this mission
	/// </summary>
	/// <returns>
	/// if the mission if finished
	/// </returns>
	public bool InvokeMissionOnce(MissionCase invokeCase, int count = 1, int value1 = 0, int value2 = 0)
	{
		ActivityManager.Singleton.InvokeActivityMissionOnce(invokeCase, count, value1, value2);
		if (!MissionAvailable())
			return false;
		
		if (m_curMissionFinished)
			return false;
		
		if (IsMatchMission(m_curMission, invokeCase, value1,value2))
		{
			// The counter becomes the larger of itself and count, so count acts as a best result
			// rather than an increment. With progress 3, count 5 adds 2, while count 2 changes
			// nothing and returns false.
			int totalCount = UnityEngine.Mathf.Max(count, m_curMissionProgress);
            
			if (totalCount > m_curMissionProgress)
            {
                
                return AddCurMissionProgress(totalCount-m_curMissionProgress);
            }
		}
		return false;
	}
	
	/// <summary>
	/// Compares against Values[0] directly. Example: counter 8 plus 4 with Values[0] 10 stores 12,
	/// marks the mission finished, sets LocalUser.Current.CurMissionProgress to 10 and returns
	/// true.
	/// </summary>
	bool AddCurMissionProgress(int count)
	{
		m_curMissionProgress += count;
        
        
		DB.SetInt("CurMissionProgress", m_curMissionProgress);
		if (m_curMissionProgress >= m_curMission.Values[0])
		{
			m_curMissionFinished = true;
            LocalUser.Current.CurMissionProgress = m_curMission.Values[0];
            InGameNoticeManager.Instance.AddMission();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Most getters below dereference m_curMission without a check, so callers test this first.
	/// </summary>
	public bool MissionAvailable()
	{
		return m_curMission != null;
	}
	
	/// <summary>
	/// Text keys are built from the mission ID, e.g. ID 7 looks up TxtMissionTitle7.
	/// </summary>
	public string GetCurMissionTitle()
	{
		return Localization.Get("TxtMissionTitle"+m_curMission.ID);
	}
	
	public string GetCurMissionContent()
	{
		return Localization.Get("TxtMissionContent"+m_curMission.ID);
	}
    
    public string GetCurMissionDiscribe()
    {
        return Localization.Get("TxtMissionDiscribe"+m_curMission.ID);
    }

	public GameRewards GetCurMissionReward()
	{
		return m_curMission.Rewards;
	}
	
	/// <summary>
	/// Read from LocalUser.Current, so it can name an ID past the table when no mission is current.
	/// </summary>
	public int GetCurMissionID()
	{
		return LocalUser.Current.CurMission;
	}
	
	public int GetCurMissionTargetProgress()
	{
		return GetMissionTargetProgress(m_curMission);
	}
	
	/// <summary>
	/// UnlockPet and RiddleStageClear keep a pet or riddle index in Values[0], so their targets are
	/// fixed at 1 and 3; all other types use Values[0].
	/// </summary>
	public static int GetMissionTargetProgress(MissionData mission)
	{
		if (mission.Type == (int)MissionCase.UnlockPet)
			return 1;
		if (mission.Type == (int)MissionCase.RiddleStageClear)
			return 3;
		return mission.Values[0];
	}
	
	public int GetCurMissionProgress()
	{
		if (m_curMission == null)
			return 0;
		return GetMissionProgress(m_curMission, m_curMissionProgress);
	}
	
	/// <summary>
	/// Event-counted types return the stored counter; the rest read live state, so their progress
	/// can change without any event.
	/// </summary>
	public static int GetMissionProgress(MissionData mission, int missionProgress)
	{
		MissionCase missionCase = (MissionCase)mission.Type;
		switch(missionCase)
		{
		case MissionCase.CollectColorsInStage:
			{
				return missionProgress;
			}
		case MissionCase.CollectColors:
			{
				return missionProgress;
			}
		case MissionCase.FinishStageWithStar:
			{
				// Values[1] is a 1-based stage number: Values [3, 12] reads StageStars[11] against
				// target 3.
				return LocalUser.Current.StageStars[mission.Values[1]-1];
			}
		case MissionCase.FinishStage:
			{
				return LocalUser.Current.FinishedStageCount;
			}
		case MissionCase.FriendsCount:
			{
				if (CloudLoginManager.Instance.CurrentUser.Friends == null)
					return 0;
				return CloudLoginManager.Instance.CurrentUser.Friends.Count;
			}
		case MissionCase.UseItem:
			{
				return missionProgress;
			}
		case MissionCase.Challenge:
			{
				return missionProgress;
			}
		case MissionCase.FinishChallengeStage:
			{
				return missionProgress;
			}
		case MissionCase.GetStars:
			{
				return LocalUser.Current.TotalStar;
			}
		case MissionCase.UpgragePet:
			{
				// Values[1] names the pet and its level is the progress, 0 when the pet object is
				// absent.
				PetObj pet = PetManager.Singleton.GetPetObj((PetEnum)mission.Values[1]);
				if (pet == null)
					return 0;
				return pet.level;
			}
		case MissionCase.UnlockPet:
			{
				PetObj pet = PetManager.Singleton.GetPetObj((PetEnum)mission.Values[0]);
				if (pet == null)
					return 0;
				if (pet.level > 0)
					return 1;
				else
					return 0;
			}
		case MissionCase.UsePetSkill:
			{
				return missionProgress;
			}
		case MissionCase.RiddleStageClear:
		{
			if(LocalUser.Current == null || LocalUser.Current.RiddleProgress == null)
			{
				return 0;
			}
			// Values[0] is a 1-based riddle index, and out-of-range indexes give 0. Example: index
			// 2 returns RiddleProgress[1], measured against the fixed target 3.
			int index = mission.Values[0];
			if(index < 1 || index > LocalUser.Current.RiddleProgress.Length)
			{
				return 0;
			}
			return LocalUser.Current.RiddleProgress[index-1];
		}
		case MissionCase.RiddleBoxOpen:
		{
			if(LocalUser.Current == null || LocalUser.Current.RiddleRewardProgress == null)
			{
				return 0;
			}
			// Counts reward entries at or beyond slot Values[1]; e.g. [2, 0, 3] with slot 2 gives
			// 2.
			int rewardSlot = mission.Values[1];
			int count = 0;
			for(int i = 0; i < LocalUser.Current.RiddleRewardProgress.Length;++i)
			{
				if(LocalUser.Current.RiddleRewardProgress[i] >= rewardSlot)
				{
					count++;
				}
			}
			return count;
		}
		case MissionCase.RiddleSubLevelPass:
		{
			if(LocalUser.Current == null || LocalUser.Current.RiddleProgress == null)
			{
				return 0;
			}
			// Sum over all riddles, e.g. [3, 1, 0] gives 4.
			int count = 0;
			for(int i = 0; i < LocalUser.Current.RiddleProgress.Length;++i)
			{
				count += LocalUser.Current.RiddleProgress[i];
			}
			return count;
		}
		case MissionCase.ChallengeRankByDay: {
			return missionProgress;
		}
		}
		// Type numbers outside the enum fall back to the stored counter.
		return missionProgress;
	}
	
	/// <summary>
	/// Types not listed, such as ChallengeRankByDay, return an empty string. CollectColorsInStage
	/// takes its colour from Values[2] because Values[1] there holds the stage.
	/// </summary>
	public string GetCurMissionIconName()
	{
		switch((MissionCase)m_curMission.Type)
		{
		case MissionCase.CollectColorsInStage:
			{
				return "UISingle:" + CapBlock.CollectColorToIcon((TBlockColor)m_curMission.Values[2]);
			}
		case MissionCase.CollectColors:
			{
				return "UISingle:" + CapBlock.CollectColorToIcon((TBlockColor)m_curMission.Values[1]);
			}
		case MissionCase.FinishStageWithStar:
			{
				return "UIBoard:IconStar";
			}
		case MissionCase.FinishStage:
			{
				return "UISingle:pic-userdetails-levels";
			}
		case MissionCase.FriendsCount:
			{
				return "UIBoard:mail";
			}
		case MissionCase.UseItem:
			{
				return "UISingle:"+ ((PurchasedItem)m_curMission.Values[1]).ToString();
			}
		case MissionCase.Challenge:
			{
				return "UIBoard:Campain";
			}
		case MissionCase.FinishChallengeStage:
			{
				return "UIBoard:Campain";
			}
		case MissionCase.GetStars:
			{
				return "UIBoard:IconStar";
			}
		case MissionCase.UpgragePet:
			{
				return "UIBackground:Block"+ m_curMission.Values[1];
			}
		case MissionCase.UnlockPet:
			{
				return "UIBackground:Block" + m_curMission.Values[0];
			}
		case MissionCase.UsePetSkill:
			{
			return "UIBackground:Block" + m_curMission.Values[1];
			}
		case MissionCase.RiddleStageClear:
		case MissionCase.RiddleBoxOpen:
		case MissionCase.RiddleSubLevelPass:
		{
			return "UIRiddle:Riddle4";
		}
		}
		return string.Empty;
	}
	
	public MissionJumpTo GetCurMissionJumpTo(out int stageNumber)
	{
		// stageNumber stays 1 unless a stage case sets it, and a stage jump needs that stage to be
		// available; e.g. FinishStage with Values[0] 30 and 25 available stages gives None.
		stageNumber = 1;
		switch((MissionCase)m_curMission.Type)
		{
		case MissionCase.CollectColorsInStage:
			{
				stageNumber = m_curMission.Values[1];
				if (LocalUser.Current.StageAvailableCount >= stageNumber)
				{
					return MissionJumpTo.Stage;
				}
				else
					return MissionJumpTo.None;
			}
		case MissionCase.CollectColors:
			{
				return MissionJumpTo.None;
			}
		case MissionCase.FinishStageWithStar:
			{
				stageNumber = m_curMission.Values[1];
				if (LocalUser.Current.StageAvailableCount >= stageNumber)
				{
					return MissionJumpTo.Stage;
				}
				else
					return MissionJumpTo.None;
			}
		case MissionCase.FriendsCount:
			{
				return MissionJumpTo.Social;
			}
		case MissionCase.FinishStage:
			{
				stageNumber = m_curMission.Values[0];
				if (LocalUser.Current.StageAvailableCount >= stageNumber)
				{
					return MissionJumpTo.Stage;
				}
				else
					return MissionJumpTo.None;
			}
		case MissionCase.UseItem:
			{
				return MissionJumpTo.None;
			}
		case MissionCase.Challenge:
			{
				return MissionJumpTo.Challenge;
			}
		case MissionCase.FinishChallengeStage:
			{
				return MissionJumpTo.Challenge;
			}
		case MissionCase.GetStars:
			{
				return MissionJumpTo.None;
			}
		case MissionCase.UpgragePet:
			{
				return MissionJumpTo.UserInfo;
			}
		case MissionCase.UnlockPet:
			{
				return MissionJumpTo.UserInfo;
			}
		case MissionCase.UsePetSkill:
			{
				return MissionJumpTo.Challenge;
			}
		}
		return MissionJumpTo.None;
	}
    
    public bool CurrentIsRiddleMission()
    {
        MissionCase missionCase = (MissionCase)m_curMission.Type;
        if(missionCase == MissionCase.RiddleBoxOpen ||
			missionCase == MissionCase.RiddleStageClear ||
			missionCase == MissionCase.RiddleSubLevelPass)
        {
            return true;
        }
        return false;
    }
	
	/// <summary>
	/// Advances at most one mission per call and returns true when it did, so callers loop until
	/// false. The loop also ends when the next ID has no row, leaving m_curMission null. Only the
	/// in-memory ID changes here, and the counter is untouched.
	/// </summary>
	private bool SkipOfflineMission()
	{
		// Offline or with challenges off, challenge, pet and friend missions are passed over.
		if(GameEnviroment.Instance.OffLineMode || !GameEnviroment.Instance.UseChallenge)
		{
			if(m_curMission != null)
			{
				if(m_curMission.Type == (int)MissionCase.FinishChallengeStage || 
					m_curMission.Type == (int)MissionCase.UpgragePet 
					|| m_curMission.Type == (int)MissionCase.UnlockPet
					|| m_curMission.Type == (int)MissionCase.Challenge
					|| m_curMission.Type == (int)MissionCase.UsePetSkill
					|| m_curMission.Type == (int)MissionCase.FriendsCount
				)
				{
					LocalUser.Current.CurMission += 1;

					if (m_missionMap.ContainsKey(LocalUser.Current.CurMission))
						m_curMission = m_missionMap[LocalUser.Current.CurMission];
					else
						m_curMission = null;
					return true;
				}
			}
		}
		// With riddle stages off, the three riddle types are passed over; this is checked only
		// when the first block did not advance.
		if(!GameEnviroment.Instance.EnableRiddleStage)
		{
			if(m_curMission != null)
			{
				if(m_curMission.Type == (int)MissionCase.RiddleSubLevelPass || 
					m_curMission.Type == (int)MissionCase.RiddleBoxOpen 
					|| m_curMission.Type == (int)MissionCase.RiddleStageClear
				)
				{
					LocalUser.Current.CurMission += 1;

					if (m_missionMap.ContainsKey(LocalUser.Current.CurMission))
						m_curMission = m_missionMap[LocalUser.Current.CurMission];
					else
						m_curMission = null;
					return true;
				}
			}
		}
		return false;
	}
}
