/*
 * Shows the challenge leaderboard window: the ranked player rows, the player's own pinned row, the
 * daily stage rewards, the pet slots, the countdown and the start button. OnCreate clones the
 * template rows and level markers and wires the clicks. OnShow and OnFinishLoadingRank fill the
 * rows from RankManager; InitCloudData starts the load, joining a room first if the user has none.
 * OnUpdate keeps the pinned row inside the visible list and leaves the window once the countdown
 * reaches zero. Starting runs OnChallengeBtn, then TryToStartChallenge, then StartChallenge, and
 * m_isClick stops a second start while one is in progress.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


// 挑战月榜
public class UIChallengeList : UIWindow
{
	/// <summary>
	/// When true, InitCloudData loads local rank data, StartChallenge uses the first local stage,
	/// the room button is disabled and leaderboard rows ignore clicks; it is static so the static
	/// DisplayList can read it.
	/// </summary>
	public static bool isLocalChallenge;

	UILabel m_CountDown;
	UILabel m_sectionLabel;
	NumberDrawer m_chanceLeft;
	UIButton m_challengeBtn;
	TweenPosition m_chanceAim;
	Transform m_clipPanel;
	/// <summary>
	/// Set when a start attempt begins; it blocks a second TryToStartChallenge and the cancel
	/// button. OnShow clears it, and a failed coin payment clears it so the player can retry.
	/// </summary>
	bool m_isClick = false;
	/// <summary>
	/// Holds five stage markers: the scene's Level1 and four clones made in OnCreate; RefreshLevels
	/// indexes it in parallel with the reward arrays.
	/// </summary>
	Transform[] m_levelTrans = new Transform[5];
	Transform m_myRankItem;
	UIPanel m_darkpanel;
	NumberDrawer m_needGold;
	UIButton m_petListBtn;
	UIButton m_roomBtn;
	Transform m_petListBtnPointer;
	Transform m_petUpLevelHint;
	/// <summary>
	/// Counts pet list clicks made while the pointer was visible; it is stored in DB, and the
	/// pointer is shown only while the count is below 3.
	/// </summary>
	int m_petPointTime;
	List<UIButton> m_petPosBtns = new List<UIButton>();
	/// <summary>
	/// Set by OnBack so that OnUpdate, which sees a zero countdown every frame, does not start the
	/// exit again during the loading transition; OnShow clears it.
	/// </summary>
	bool m_isWaitingForExit;
	UIChallengePet m_uiChallengePet;

	public override WindowCamera GetDefaultCamera()
	{
		return WindowCamera.GameCamera;
	}

	public override void OnCreate()
	{
		base.OnCreate();
		m_CountDown = GetChildComponent<UILabel>("TimeTxt");
		m_challengeBtn = GetChildComponent<UIButton>("ChallengeBtn");
		m_chanceAim = GetChildComponent<TweenPosition>("Heart");
		m_chanceLeft = GetChildComponent<NumberDrawer>("ChanceTxt");
		m_myRankItem = GetChildComponent<Transform>("RankItemMySelf");
		m_clipPanel = GetChildComponent<Transform>("ClipPanel");
		m_darkpanel = GetChildComponent<UIPanel>("DarkPanel");
		m_sectionLabel = GetChildComponent<UILabel>("SectionLabel");
		m_needGold = GetChildComponent<NumberDrawer>("NeedGold");
		m_petListBtn = GetChildComponent<UIButton>("PetListBtn");
		m_roomBtn = GetChildComponent<UIButton>("RoomBtn");
		m_petUpLevelHint = m_petListBtn.transform.FindChild("Hint");
		m_petListBtnPointer = m_petListBtn.transform.FindChild("Pointer");

		// Scales the whole window by screen height against 1136; for example, a height of 960
		// gives a scale of about 0.845.
		float scale = BaseApplication.BaseSingleton.Height / 1136f;
		this.mUIObject.transform.localScale = new Vector3(scale,scale,scale);

		AddChildComponentMouseClick("RoomBtn", () =>
		{
			UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().ShowWindow();
		});
		AddChildComponentMouseClick("RuleBtn", () => {
			UIWindowManager.Singleton.GetUIWindow<UIChallengeRuleAndReward>().ShowWindow();
		});
		AddChildComponentMouseClick("ChallengeBtn", OnChallengeBtn);
		AddChildComponentMouseClick("CancelBtn", () => {
			if(m_isClick){
				return;
			}
			OnBack();
		});
		AddChildComponentMouseClick("PetListBtn", () => {
			// A click counts only while the pointer is shown; the third counted click makes
			// RefreshPetHint hide the pointer for good.
			if(m_petListBtnPointer.gameObject.activeSelf && m_petPointTime < 3){
				m_petPointTime ++;
				DB.SetInt("ChallengePetButtonHintTime",m_petPointTime);
				RefreshPetHint();
			}
			UIWindowManager.Singleton.GetUIWindow<UIPetList>().SetSortPetList();
			LoginState.Instance.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIPetList>());
		});
		// Copying i into index gives each of the three closures its own slot, 0 to 2. If the
		// closures captured i, every button would pass 3.
		for (int i = 0; i < 3; i++){
			var index = i;
			var tmpButton = GetChildComponent<UIButton>("Pet"+(i+1)+"Btn");
			m_petPosBtns.Add(tmpButton);
			AddChildComponentMouseClick(tmpButton.name, () => {
				OnPopPetList(index);
			});
		}

		// RankItem1 is the template; 19 clones named RankItem2 to RankItem20 are placed at its
		// position, and DisplayList later spaces them 80 units apart. The count of 20 matches
		// DisplayList and the lookup in OnUpdate.
		GameObject defaultLevelGo = GetChildComponent<Transform>("RankItem1").gameObject;
		for (int i = 2; i <= 20; i++) {
			GameObject go = GameObject.Instantiate(defaultLevelGo);
			go.transform.parent = defaultLevelGo.transform.parent;
			go.transform.localScale = defaultLevelGo.transform.localScale;
			go.transform.localPosition = defaultLevelGo.transform.localPosition;
			go.name = "RankItem" + i;
		}

		var DefaultLv = GetChildComponent<Transform>("Level1");
		m_levelTrans[0] = DefaultLv;
		// LevelTag2 to LevelTag5 only supply positions; each clone of Level1 is moved onto its
		// tag.
		for(int i = 1; i < 5; i++){
			var TagLv = GetChildComponent<Transform>("LevelTag"+(i+1));
			GameObject go = GameObject.Instantiate(DefaultLv.gameObject);
			go.transform.parent = DefaultLv.parent;
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = TagLv.localPosition;
			go.name = "Level"+(i+1);
			m_levelTrans[i] = go.transform;
		}

		m_petPointTime = DB.GetInt("ChallengePetButtonHintTime");
	}

	void OnPopPetList(int index){
		// Does nothing unless called while an NGUI button event is being handled.
		if(UIButton.current == null){
			return;
		}
		// Slots below ChallengeTakePetCount are unlocked and open the pet picker over the dark
		// panel; a higher slot starts the purchase flow for that slot instead.
		if(LocalUser.Current.ChallengeTakePetCount > index){
			if(m_uiChallengePet == null){
				m_uiChallengePet = UIWindowManager.Singleton.GetUIWindow<UIChallengePet>();
			}
			m_uiChallengePet.SetIndex(index);
		    m_uiChallengePet.ShowWindow();
		    SetDarkPanelVisible(true);
	    }else{
	    	UIWindowManager.Singleton.GetUIWindow<UIBuyPetPosition>().BuyPosition(index);
	    }
		
		m_petUpLevelHint.gameObject.SetActive(false);
	}

	public void RefreshPetPosition(){
		for (int i = 0; i < 3; i++){
			var tmpLock = UIToolkits.FindChild(m_petPosBtns[i].transform,"LockedImg");
			// Below the pet open level, all three slots stay locked and disabled.
			if(LocalUser.Current.StageAvailableCount >= CapsConfig.Instance.ChallengePetOpenLevel){
				var tmpBlink = GetChildComponent<Transform>("BlinkAnim"+(i+1));
				var tmpPet = GetChildComponent<Transform>("PetTrans"+(i+1));
				if(LocalUser.Current.ChallengeTakePetCount > i){
					// An id of 0 marks an unlocked but empty slot, which shows the blink
					// animation. Otherwise the sprite name is built from the pet id and the label
					// shows that pet's level.
					if(PetManager.Singleton.PetsUsedInChallenge[i] == 0){
						tmpLock.gameObject.SetActive(false);
						tmpPet.gameObject.SetActive(false);
						tmpBlink.gameObject.SetActive(true);
					}else{
						tmpLock.gameObject.SetActive(false);
						tmpPet.gameObject.SetActive(true);
						tmpBlink.gameObject.SetActive(false);
						var sprite = tmpPet.GetComponentInChildren<UISprite>();
						sprite.spriteName = "Block"+(int)PetManager.Singleton.PetsUsedInChallenge[i];
						var tmpLabel = tmpPet.GetComponentInChildren<UILabel>();
						tmpLabel.text = string.Format(Localization.Get("PetLevel"),PetManager.Singleton.GetPetObj(PetManager.Singleton.PetsUsedInChallenge[i]).level);
					}
				}else{
					tmpPet.gameObject.SetActive(false);
					tmpBlink.gameObject.SetActive(false);
					tmpLock.gameObject.SetActive(true);
					// Among the locked slots, only the first is clickable, so it can be bought;
					// for example, with one slot owned, slot index 1 is enabled and index 2 is
					// disabled.
					if(i - LocalUser.Current.ChallengeTakePetCount >= 1){
						m_petPosBtns[i].isEnabled = false;
					}else{
						m_petPosBtns[i].isEnabled = true;
					}
				}
			}else{
				m_petPosBtns[i].isEnabled = false;
				tmpLock.gameObject.SetActive(true);
			}
		}
	}

	// 界面类被手机返回事件调用
	public void OnBack(Action callback = null)
	{
		// Back closes the top layer first: the room list, then the pet window, and only then
		// leaves the screen.
		if (UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>() != null && 
		    UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().Visible)
		{
			UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().HideWindow();
			return;
		}
		if (m_uiChallengePet != null && m_uiChallengePet.Visible)
		{
			m_uiChallengePet.HideWindow();
			SetDarkPanelVisible(false);
			return;
		}
		m_isWaitingForExit = true;
		// The exit runs under the loading screen: it returns to the map, then 0.3 s later hides
		// this window, restores the HUD, runs the callback and removes the loading screen. The map
		// objects are shown right away while the loading screen covers them.
		UILoading.ShowLoading(new Action(()=>{
		GlobalVars.BackToMap();
			Timer.AddDelayFunc(0.3f,()=>{
				HideWindow();
				HudManager.Instance.SetShowItem(true, true, true, false, true, true, true); 
				if(callback!=null){
					callback();
				}
				UILoading.HideLoading(null);
			});
		}));
		MapController.Instance.ShowMapObj();
	}

	private void StartChallenge()
	{
		if(GameEnviroment.Instance.EnableGA){
			GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:ChallengEnter");
			if(GlobalVars.JoinChallengeTimes == 0){
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:TotalUser");
			}
			// A ChallengeLevel of -1 also counts this entry toward JoinChallengeDays, which is
			// saved in DB alongside the total count.
			if(CloudLoginManager.Instance.CurrentUser.ChallengeLevel == -1){
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:TodayUser");
				GlobalVars.JoinChallengeDays ++;
				DB.SetInt("JoinChallengeDays",GlobalVars.JoinChallengeDays);
			}
			GlobalVars.JoinChallengeTimes ++;
			DB.SetInt("JoinChallengeTimes",GlobalVars.JoinChallengeTimes);
		}
		
		GlobalVars.InvokeStarterStep(StarterStep.StartChallenge);
		// 随机挑战关卡
		var rank = RankManager.Singleton.MyRank <= 0 ? RankManager.Singleton.CurrChallengeUserCount + 1 : RankManager.Singleton.CurrChallengeUserCount;
		ChallengeManager.CurrChallengeRank = rank;
		ChallengeManager.SavedCurrChallengeRank = rank;
		if (isLocalChallenge)
		{
			GlobalVars.CurStageNum = CustomConfig.LocalChallengeStage[0];
		}
		else
		{
			GlobalVars.CurStageNum = ChallengeManager.GetChallengStage(true);
		}

		AudioController.StopMusic(1f);
		HudManager.Instance.HideAllItem(false);
		// The loading callback hides this window, loads the pets for play and switches the app to
		// LoadForGame on the next frame.
		UILoading.ShowLoading(new Action(() =>{
			HideWindow();
			PetManager.Singleton.LoadPetsForGame();
			BaseApplication.BaseSingleton.ChangeStateNextFrame((int)BaseAppState.LoadForGame);
			CameraEffectManager.Singleton.EndBlurRapid();
			GlobalVars.EnterGame();
		}), 20f);

		GlobalVars.CurAppFlow = TAppFlow.GameMode_Challenge;
		GlobalVars.UsingItem = PurchasedItem.None;
		ChallengeManager.CurrChallengeProgress = 0;
		RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Idle;
		MissionManager.Instance.InvokeMissionCumulative(MissionManager.MissionCase.Challenge, 1, 0, 0);
	}

	public void InitCloudData()
	{
		// In local mode, rank data comes from RankManager's local init, and no room join or cache
		// check is done.
		if (isLocalChallenge)
		{
			RankManager.Singleton.InitChallengeLocalData(OnFinishLoadingRank);
			return;
		}
		// A room id of 0 means the user has no room yet. The state is marked Loading, a room is
		// joined automatically, and the rank data loads on success or the state is marked Failed
		// otherwise.
		if (CloudStore.Instance.CurrentUser.ChallengeRoomId == 0)
		{
			
			RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Loading;

			CloudStore.Instance.AutoJoinRoom(
				()=>
				{
					RankManager.Singleton.InitChallengeData(OnFinishLoadingRank, false);
				},
				()=>{
					RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Failed;
				});
		}
		else if (!RankManager.Singleton.IsCachedDataAvailable())
		{
			RankManager.Singleton.InitChallengeData(OnFinishLoadingRank, true);
		}
	}

	public override void OnShow()
	{
		base.OnShow();
		GlobalVars.EnterChallengeScreen();
		CameraEffectManager.Singleton.EndBlurRapid();
		CameraEffectManager.Singleton.BlurGameArea(false, false, false);
		ChallengeManager.CurrChallengeProgress = -1;
		HudManager.Instance.HideAllItem(false);
		m_isWaitingForExit = false;
		m_chanceAim.ResetToBeginning();
		Timer.AddDelayFunc(0.5f,()=>{
			if(GlobalVars.UseMusic){
				AudioController.PlayMusic("ChallengeUI");
			}
		});
		m_isClick = false;
		var chanceCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge);
		m_chanceLeft.SetNumberRapid(chanceCount);
		// With no chances left, the cost to play is shown instead of the chance slot; it is 0
		// while the no-limit activity runs and the item price otherwise.
		if(chanceCount == 0){
			m_needGold.gameObject.SetActive(true);
			if(ActivityManager.Singleton.IsNoLimitChallengeAvailable()){
				m_needGold.SetNumberRapid(0);
			}else{
				m_needGold.SetNumberRapid(CapsConfig.GetItemPrice(PurchasedItem.Item_Challenge));
			}
			GetChildComponent<Transform>("ChallegePointSlot").gameObject.SetActive(false);
		}else{
			m_needGold.gameObject.SetActive(false);
			GetChildComponent<Transform>("ChallegePointSlot").gameObject.SetActive(true);
		}
		MapController.Instance.HideMapObj();
		m_sectionLabel.text = string.Format("{0:D2}", CloudStore.Instance.CurrentUser.ChallengeRoomId);
		// Rows and pet slots are drawn here only when data is ready. Otherwise ShowWindowRefresh
		// shows the loading indicator, and OnFinishLoadingRank draws them later.
		if (RankManager.Singleton.IsCachedDataAvailable() || isLocalChallenge)
		{
			RefreshList();
			RefreshPetPosition();
		}
		ShowWindowRefresh();

		RefreshLevels();
		RefreshPetHint();

		// Comparing DayOfYear fires these events once per day; a stored -1 means the window has
		// never been opened, which adds the first-open event.
		if(LocalUser.Current.LastOpenChallengeUIDay != DateTime.Now.DayOfYear){
			if(LocalUser.Current.LastOpenChallengeUIDay == -1 && GameEnviroment.Instance.EnableGA){
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:FirstOpenUI");
			}
			LocalUser.Current.LastOpenChallengeUIDay = DateTime.Now.DayOfYear;
			DB.SetInt("LastOpenChallengeUIDay", LocalUser.Current.LastOpenChallengeUIDay);
			if(GameEnviroment.Instance.EnableGA){
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:TodayFirstOpenUI");
				if(GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge) == 0){
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:TodayFirstOpenUINoChance");
				}
			}
		}
		if(GameEnviroment.Instance.EnableGA){
			GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:ShowChallengeUI");
		}
		GlobalVars.InvokeStarterStep(StarterStep.ShowChallengeNotice);
		GlobalVars.InvokeStarterStep(StarterStep.ClickNoticeBtn);
		GlobalVars.InvokeStarterStep(StarterStep.ShowChallengeUI);
	}

	public void ShowWindowRefresh()
	{
		GetChildComponent<NumberDrawer>("UserCount").SetNumberRapid(RankManager.Singleton.CurrChallengeUserCount);
		// The loading indicator is turned on only here; OnFinishLoadingRank turns it off.
		if (RankManager.Singleton.IsLoadingRank())
		{
			WindowHelper.LoadingData(this, true);
		}
	}

	public void OnFinishLoadingRank()
	{
		WindowHelper.LoadingData(this, false);
		// A result that arrives while the window is hidden is not drawn now; the next OnShow draws
		// it from the cache.
		if (uiWindowState == UIWindowStateEnum.Show)
		{
			RefreshList();
			RefreshPetPosition();
		}
	}

	public void RefreshList()
	{
		// 官方排行榜时，不能更换房间
		m_roomBtn.isEnabled = !isLocalChallenge;
		m_sectionLabel.text = string.Format("{0:D2}", CloudStore.Instance.CurrentUser.ChallengeRoomId);
		DisplayList(RankManager.Singleton.GetRankList(), m_myRankItem, m_clipPanel);
	}

	public void RefreshPetHint(){
		// Both indicators are cleared first, so they show only while some pet can level up, and
		// the pointer also needs fewer than 3 counted clicks.
		m_petUpLevelHint.gameObject.SetActive(false);
		m_petListBtnPointer.gameObject.SetActive(false);
		if(PetManager.Singleton.HasCanLevelUpPet()){
			m_petUpLevelHint.gameObject.SetActive(true);
			if(m_petPointTime < 3){
				m_petListBtnPointer.gameObject.SetActive(true);
			}
		}
	}


	public override void OnHide()
	{
		base.OnHide();
		ArchivementManager.Instance.RefreshArchivement();
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		// Row height; it must match the 80-unit spacing used in DisplayList.
		int itemHeight = 80;

		int myRank = RankManager.Singleton.MyRank;
		// Above rank 20, DisplayList puts the player's own rank on row 16, so the pinned row
		// follows that row. At MyRank 0, no row is found and only the panel offset is used.
		if (RankManager.Singleton.MyRank > 20)
		{
			myRank = 16;
		}
		Transform rankTrans = m_clipPanel.transform.FindChild("RankItem" + myRank);
		float posy = m_clipPanel.localPosition.y;
		if (rankTrans != null)
		{
			posy += rankTrans.transform.localPosition.y;
		}

		UIPanel panel = m_clipPanel.GetComponent<UIPanel>(); 
		// The limits are the clip panel's visible area inset by half a row, so the pinned row
		// sticks to the top or bottom edge when the player's real row is scrolled out of view.
		float max = m_clipPanel.localPosition.y + panel.GetViewSize().y / 2f + panel.clipOffset.y - itemHeight / 2;
		float min = m_clipPanel.localPosition.y - panel.GetViewSize().y / 2f + panel.clipOffset.y + itemHeight / 2;
		if (posy > max) 
		{
			posy = max;
		}
		if (posy < min)
		{
			posy = min;
		}

		UI_Extensions.LocalPositionY(m_myRankItem, posy);

		
		long leaveSecond = 0;
		bool isChanged = false;
		string strDay = StringHelper.GetTimeCountDownString(out leaveSecond, out isChanged);

		// A leaveSecond of zero means the period is over: the window exits once, then opens the
		// reward window if the player holds a rank.
		if( leaveSecond != 0 )
		{
			m_CountDown.text = strDay;
		}
		else
		{
			// refresh end
			if (!m_isWaitingForExit && !GlobalVars.IsLoading)
			{
				OnBack(()=>
				{
					if(RankManager.Singleton.MyRank > 0){
						LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChallengeReward>());
					}
				});
				return;
			}
			
		}

		// In offline mode, start stays disabled while the social login is still in one of its
		// in-progress states.
		if(GameEnviroment.Instance.OffLineMode){
			if(Social.Instance.CurrentPlatform.CurLoginState == SocialLoginingState.GettingSocialData ||
				 Social.Instance.CurrentPlatform.CurLoginState == SocialLoginingState.LoginingToSocialSuc ||
				  Social.Instance.CurrentPlatform.CurLoginState == SocialLoginingState.LoginingToSocial){
				m_challengeBtn.isEnabled = false;
			}else{
				m_challengeBtn.isEnabled = true;
			}
		}else{
			m_challengeBtn.isEnabled = true;
		}
	}

	public void SetDarkPanelVisible(bool b)
	{
		m_darkpanel.gameObject.SetActive(b);
	}

	public static void DisplayList(List<CloudChallenge> list, Transform myRankItem, Transform listTrans)
	{
		// A MyRank of 0 means the player has no entry, so the pinned row is hidden.
		if (RankManager.Singleton.MyRank == 0)
		{
			myRankItem.gameObject.SetActive(false);
		}
		else
		{
			myRankItem.gameObject.SetActive(true);
		}

		Transform defaultRankItemTrans = listTrans.FindChild("RankItem1");

		for (int i = 0; i < 20; i++)
		{
			Transform rankTrans = listTrans.FindChild("RankItem" + (i + 1));
			if (rankTrans == null)
			{
				continue;
			}
			// Rows past the end of the list are hidden; visible rows are placed 80 units apart
			// going down from RankItem1.
			if (i > (list.Count - 1))
			{
				rankTrans.gameObject.SetActive(false);
			}
			else
			{
				rankTrans.gameObject.SetActive(true);
				
				UI_Extensions.LocalPositionY(rankTrans, defaultRankItemTrans.localPosition.y - i * 80);
				if (list.Count > i)
				{
					var tmpindex = i;
					UIToolkits.AddChildComponentMouseClick(rankTrans.gameObject, () =>{
						if(isLocalChallenge){
							return;
						}
						UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(list[tmpindex].UserId,
						list[tmpindex].ChallengeName,
						list[tmpindex].HeadUrl);
					});
					int rank = 0;

					// Above rank 20, the rows from the 11th onward show ranks around the player's
					// own; for example, with MyRank 57, rows 11 to 20 show ranks 52 to 61, and row
					// 16 shows 57. The first ten rows keep ranks 1 to 10.
					if(RankManager.Singleton.MyRank > 20 && i > 9)
					{
						rank = RankManager.Singleton.MyRank - 15 + i;
					}
					else
					{
						rank = i + 1;
					}
					// Each level adds 10000000 to the stored score, so the shown score removes it;
					// for example, level 3 with a stored score of 30012345 shows 12345.
					RefreshRankItem(rankTrans, rank, list[i].ChallengeName, list[i].ChallengeLevel, list[i].ChallengeScore - 10000000 * list[i].ChallengeLevel, list[i].HeadUrl);
					// The pinned row copies this row when the rank is within three of MyRank and
					// the name equals the local display name, and it uses the local head image
					// string.
					if (rank >= RankManager.Singleton.MyRank && rank <= RankManager.Singleton.MyRank + 3
						&& list[i].ChallengeName == LocalUser.Current.DisplayName
						)
					{
						RefreshRankItem(myRankItem, rank, LocalUser.Current.DisplayName, list[i].ChallengeLevel, list[i].ChallengeScore - 10000000 * list[i].ChallengeLevel, CloudLoginManager.Instance.GetUserHeadStr());
						UIToolkits.AddChildComponentMouseClick(myRankItem.gameObject, () =>{
							UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(list[tmpindex].UserId,
							list[tmpindex].ChallengeName,
							list[tmpindex].HeadUrl);
						});
					}
					var bg = UIToolkits.FindComponent<UISprite>(rankTrans, "RankBg");
					// The first three rows by position get their own numbered backgrounds; all
					// others share the default one.
					if(i<3){
						bg.spriteName = "WT-List-PlayerBg-"+(i+1);
					}else{
						bg.spriteName = "WT-List-PlayerBg";
					}
				}
			}
		}
	}

	public static void RefreshRankItem(Transform rankitem, int rank, string name, int flagCount, int score, string headImg)
	{
		// A rank of 0 shows a question mark. The reward gold is looked up from the current user
		// count and this rank, and Progress shows flags out of 5.
		if (rank == 0)
		{
			UIToolkits.FindComponent<UILabel>(rankitem, "Rank").text = "？";
		}
		else
		{
			UIToolkits.FindComponent<UILabel>(rankitem, "Rank").text = rank.ToString();
		}
		UIToolkits.FindComponent<UILabel>(rankitem, "Name").text = name;
		UIToolkits.FindComponent<UILabel>(rankitem, "Score").text = score.ToString();
		var sprite = UIToolkits.FindComponent<UISprite>(rankitem, "LevelFlags");
		sprite.spriteName = "WT-Pic-Flag"+flagCount;
		var headTex = UIToolkits.FindComponent<SocialHeadTexture>(rankitem, "SocialHead");
		headTex.gameObject.SetActive(true);
		headTex.TryDisplayHead(headImg);
        UIToolkits.FindComponent<UILabel>(rankitem, "Progress").text = (flagCount) + "/5";
		NumberDrawer rewardGold = UI_Extensions.FindChild<NumberDrawer>(rankitem, "RewardGold");
		var gold = ChallengeManager.GetChallengeRewardGold(RankManager.Singleton.CurrChallengeUserCount, rank);
		rewardGold.SetNumberRapid(gold);
	}

	private void RefreshLevels(){
		for(int i = 0 ; i < m_levelTrans.Length; i++){
			var passedTrans = m_levelTrans[i].FindChild("Passed");
			var noPassTrans = m_levelTrans[i].FindChild("NotPass");
			// A nonzero entry means stage i is already passed today. Otherwise, only the first
			// reward item of that stage is shown, as gold or pet points; other reward types change
			// neither number.
			if(ChallengeManager.CanGetChallengeRewardLevelToday[i] != 0){
				passedTrans.gameObject.SetActive(true);
				noPassTrans.gameObject.SetActive(false);
			}else{
				passedTrans.gameObject.SetActive(false);
				noPassTrans.gameObject.SetActive(true);
				var gold = UI_Extensions.FindChild<NumberDrawer>(noPassTrans, "Gold");
				var pet = UI_Extensions.FindChild<NumberDrawer>(noPassTrans, "PetPoint");
				var levelImg = UI_Extensions.FindChild<UISprite>(noPassTrans, "LevelImg");
				var itemValue = CapsConfig.ChallengeStageRewards[i].Items[0];
				if(itemValue.Type == GameRewardType.Gold){
					gold.gameObject.SetActive(true);
					pet.gameObject.SetActive(false);
					gold.SetNumberRapid(itemValue.Value);
				}else if(itemValue.Type == GameRewardType.PetPoint){
					gold.gameObject.SetActive(false);
					pet.gameObject.SetActive(true);
					pet.SetNumberRapid(itemValue.Value);
				}
				levelImg.spriteName = "WT-List-Txt-Level"+(i+1);
			}
		}
	}

	void OnChallengeBtn(){
		if(LocalUser.Current.LastClickChallengeStartDay != DateTime.Now.DayOfYear){
			if(LocalUser.Current.LastClickChallengeStartDay == -1 && GameEnviroment.Instance.EnableGA){
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:FirstClickStartBtn");
			}
			LocalUser.Current.LastClickChallengeStartDay = DateTime.Now.DayOfYear;
			DB.SetInt("LastClickChallengeStartDay", LocalUser.Current.LastClickChallengeStartDay);
			if(GameEnviroment.Instance.EnableGA){
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:TodayFirstClickStartBtn");
			}
		}
		GlobalVars.InvokeStarterStep(StarterStep.ClickStartBtn);
		if(GameEnviroment.Instance.EnableGA){
			GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:ClickStartBtn");
		}
		// The first two entries start at once. After that, guests and users whose display name
		// contains "user" (any case) are sent to the rename window instead.
		if(GlobalVars.JoinChallengeTimes < 2){
			TryToStartChallenge();
		}else if(CloudLoginManager.Instance.CurrentUser.UserType == UserType.Guest || CloudLoginManager.Instance.CurrentUser.DisplayName.ToLower().IndexOf("user") > -1){
			BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIChangeName>());
		}else{
			TryToStartChallenge();
		}
	}

	void TryToStartChallenge(){
		if (m_isClick)
		{
			return;
		}
		m_isClick = true;
		UIGameHeadRank.StartNewChallenge();
		// Payment is tried in order: free during the no-limit activity, then one chance item, then
		// coins.
		if(ActivityManager.Singleton.IsNoLimitChallengeAvailable()){
			StartChallenge();
		}else if (GameUserItemManager.Instance.UseItem(PurchasedItem.Item_Challenge, 1))
		{
			// 开始挑战，扣除次数
			m_chanceAim.transform.parent.gameObject.SetActive(true);
			m_chanceAim.ResetToBeginning();
			m_chanceAim.PlayForward();
			m_chanceLeft.SetNumberRapid(GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge));
			// The challenge starts only after the heart tween finishes. The handler clears
			// onFinished so it cannot fire again the next time the tween plays.
			EventDelegate.Set(m_chanceAim.onFinished, new EventDelegate.Callback(() => {
				m_chanceAim.onFinished.Clear();
				m_chanceAim.transform.parent.gameObject.SetActive(false);
				StartChallenge();
			}));
		}
		else
		{
			// 非卡槽阶段挑战，需要花费金币
			// 魔石不足不能挑战
			int needGold = CapsConfig.GetItemPrice(PurchasedItem.Item_Challenge);
			// Coins spent are added to CostCoinsInChallenge, and the TalkingData and GameAnalytics
			// events are reported only when those SDKs are enabled.
			if (PaymentManager.GetInstance().ConsumeCoins(needGold))
			{
				if (GlobalVars.UseSFX)
				{
					AudioController.Play("Purchase");
				}
				ChallengeManager.CostCoinsInChallenge += needGold;
				if (GameEnviroment.Instance.EnableTD) {
					TDGAItem.OnPurchase(PurchasedItem.Item_Challenge.ToString(), 1, needGold);
					TDGAItem.OnUse(PurchasedItem.Item_Challenge.ToString(), 1);
				}
				if (GameEnviroment.Instance.EnableGA) {
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyChance" + PurchasedItem.Item_Challenge.ToString(), CapsConfig.GetItemPrice(PurchasedItem.Item_Challenge));
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", CapsConfig.GetItemPrice(PurchasedItem.Item_Challenge), "Challenge", PurchasedItem.Item_Challenge.ToString());
				}
				StartChallenge();
			}
			else
			{
				// m_isClick is reset so the player can try again. In Chinese, the no-coin popup
				// gets OnChallengeBtn as its retry action; in other languages, the store opens on
				// the coin tab.
				m_isClick = false;
				PaymentManager.GetInstance().CartType = "UIChallenge";
				if(GameEnviroment.Instance.CurLanguage == SupportLanguage.Chinese)
					UINoMoreCoin.Pop(needGold, "ChallengeChance", OnChallengeBtn);
				else
					LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
			}
		}

	}

}
