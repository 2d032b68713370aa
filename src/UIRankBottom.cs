/*
 * Shows a rank panel for the current stage with a friend page and a world page. OnCreate copies
 * the friend panel into a world panel and builds 20 rank slots in each. OnShow returns to the
 * friend page and sets m_isRefreshRank so the next OnUpdate calls RefreshFriendsRank once. The two
 * buttons flip m_displayFriend, refresh, and slide the world panel in or out with its
 * TweenPosition, while m_isRankMoving ignores clicks until the tween duration has passed. The
 * friend page is filled from the signed-in user's friend data, the world page from a CloudStore
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[UIWindow(UIWindowType.MAIN, "UIRankBottom", UIUIInitMode.InitOnStart, UIUIMemoryMode.Reserve, UIWindowStackMode.NoStack)]
public class UIRankBottom : UIWindow
{
	/// <summary>
	/// Twenty slots per page; slot i shows rank i + 1.
	/// </summary>
	private List<UIRankBottom.ListItem> m_friendItems = new List<UIRankBottom.ListItem>();

	private List<UIRankBottom.ListItem> m_worldItems = new List<UIRankBottom.ListItem>();

	private Transform m_friendRank;

	private Transform m_worldRank;

	private UIScrollView m_friendList;

	private UIScrollView m_worldList;

	/// <summary>
	/// Loading indicators found inside each panel, toggled by WindowHelper.LoadingData while data
	/// is unavailable.
	/// </summary>
	private List<LoadingConnector> m_loadingFriendList = new List<LoadingConnector>();

	private List<LoadingConnector> m_loadingWorldList = new List<LoadingConnector>();

	private UIButton m_friendRankBtn;

	private UIButton m_worldRankBtn;

	/// <summary>
	/// Chooses which page RefreshFriendsRank fills.
	/// </summary>
	private bool m_displayFriend;

	private List<CloudFriendData> m_listFriendData;

	private bool m_isRankMoving;

	/// <summary>
	/// Set by OnShow and cleared by OnHide and OnUpdate, so a refresh requested on showing runs at
	/// most once.
	/// </summary>
	private bool m_isRefreshRank;

	public override void OnCreate()
	{
		base.OnCreate();
		this.m_friendRankBtn = base.GetChildComponent<UIButton>("FriendRankBtn");
		this.m_worldRankBtn = base.GetChildComponent<UIButton>("WorldRankBtn");
		this.m_friendRank = base.GetChildComponent<Transform>("FriendRank");
		this.AddChildComponentMouseClick("FriendRankBtn", new EventDelegate.Callback(this.OnFriendRankBtnClick));
		this.AddChildComponentMouseClick("WorldRankBtn", new EventDelegate.Callback(this.OnWorldRankBtnClick));
		// Gathered before the copy is made; the world panel's indicators are gathered separately
		// from the copy, so each list controls only its own panel.
		UIToolkits.FindComponents<LoadingConnector>(this.m_friendRank, this.m_loadingFriendList);
		// The world panel is a copy of the friend panel, so both share child names such as
		// RankTitle and DragView and only the title text differs.
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_friendRank.gameObject);
		gameObject.name = "WorldRank";
		this.m_worldRank = gameObject.transform;
		this.m_worldRank.parent = this.m_friendRank.parent;
		this.m_worldRank.localPosition = this.m_friendRank.localPosition;
		this.m_worldRank.localScale = this.m_friendRank.localScale;
		UIToolkits.FindComponents<LoadingConnector>(this.m_worldRank, this.m_loadingWorldList);
		this.m_friendRank.FindChild<UILabel>("RankTitle").text = Localization.Get("UITextFriendRank", true);
		this.m_worldRank.FindChild<UILabel>("RankTitle").text = Localization.Get("UITextAllRank", true);
		this.m_friendList = this.m_friendRank.FindChild<UIScrollView>("DragView");
		this.m_worldList = this.m_worldRank.FindChild<UIScrollView>("DragView");
		// The copy is taken before InitList, so each panel builds its slots from its own RankItem1
		// template.
		this.InitList(this.m_friendList, this.m_friendItems);
		this.InitList(this.m_worldList, this.m_worldItems);
		this.m_worldRankBtn.gameObject.SetActive(true);
		this.m_friendRankBtn.gameObject.SetActive(false);
		this.m_worldRank.gameObject.SetActive(false);
	}

	public override void OnShow()
	{
		GGManager.Log("UIRankBottom OnShow");
		base.OnShow();
		this.m_displayFriend = true;
		this.m_worldRank.gameObject.SetActive(false);
		this.m_friendRank.gameObject.SetActive(true);
		this.m_worldRankBtn.gameObject.SetActive(true);
		this.m_friendRankBtn.gameObject.SetActive(false);
		this.m_isRankMoving = false;
		this.m_isRefreshRank = true;
		// The display state is reset each time the window opens.
	}

	public override void OnHide()
	{
		base.OnHide();
		this.m_isRefreshRank = false;
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		if (this.m_isRefreshRank)
		{
			this.m_isRefreshRank = false;
			this.RefreshFriendsRank();
		}
	}

	private void InitList(UIScrollView list, List<UIRankBottom.ListItem> itemList)
	{
		// RankItem1 becomes slot 0 and the template for the other 19 slots.
		Transform item = list.transform.FindChild<Transform>("RankItem1");
		for (int i = 0; i < 20; i++)
		{
			Transform transform;
			if (i > 0)
			{
				transform = UIToolkits.Instantiate(item.gameObject).transform;
			}
			else
			{
				transform = item;
			}
			transform.gameObject.SetActive(false);
			Transform transform2 = transform.transform;
			Vector3 localPosition = item.localPosition;
			// Slots are laid out horizontally 220 units apart, e.g. slot 3 at the template's x
			// plus 660; all start hidden until RefreshData fills them.
			transform2.LocalPositionX(localPosition.x + 220f * (float)i);
			UIRankBottom.ListItem item2;
			item2.trans = transform;
			item2.socialHead = transform.FindChild<SocialHeadTexture>("SocialHead");
			item2.rank = transform.FindChild<NumberDrawer>("Rank");
			item2.playerName = transform.FindChild<UILabel>("PlayerName");
			item2.score = transform.FindChild<UILabel>("Score");
			item2.myBackBoard = transform.FindChild<UISprite>("MyBackboard");
			// ListItem is a struct, so the list stores copies, but its fields point at the same
			// scene components.
			itemList.Add(item2);
		}
	}

	private void OnFriendRankBtnClick()
	{
		if (this.m_isRankMoving)
		{
			return;
		}
		this.m_isRankMoving = true;
		this.m_displayFriend = !this.m_displayFriend;
		this.RefreshFriendsRank();
		this.m_friendRank.gameObject.SetActive(true);
		// The friend panel is shown beneath while the world panel tweens back in reverse; after
		// the tween's duration the world panel is hidden and clicks are accepted again.
		TweenPosition component = this.m_worldRank.GetComponent<TweenPosition>();
		component.direction = AnimationOrTween.Direction.Reverse;
		component.ResetToBeginning();
		component.PlayReverse();
		Timer.AddDelayFunc(component.duration, delegate()
		{
			this.m_worldRank.gameObject.SetActive(false);
			this.m_isRankMoving = false;
		});
	}

	private void OnWorldRankBtnClick()
	{
		if (this.m_isRankMoving)
		{
			return;
		}
		this.m_isRankMoving = true;
		this.m_displayFriend = !this.m_displayFriend;
		this.RefreshFriendsRank();
		// Both buttons stay disabled while the world panel slides forward; the delayed callback
		// hides the friend panel and re-enables them.
		this.m_friendRankBtn.isEnabled = false;
		this.m_worldRankBtn.isEnabled = false;
		this.m_worldRank.gameObject.SetActive(true);
		TweenPosition component = this.m_worldRank.GetComponent<TweenPosition>();
		component.direction = AnimationOrTween.Direction.Forward;
		component.ResetToBeginning();
		component.PlayForward();
		Timer.AddDelayFunc(component.duration, delegate()
		{
			this.m_friendRank.gameObject.SetActive(false);
			this.m_friendRankBtn.isEnabled = true;
			this.m_worldRankBtn.isEnabled = true;
			this.m_isRankMoving = false;
		});
	}

	public void RefreshFriendsRank()
	{
		// Does nothing while hidden; OnShow's flag triggers the refresh later.
		if (!base.Visible)
		{
			return;
		}
		// Until cloud login succeeds, the friend page's loading indicators stay shown and neither
		// list is touched.
		if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
		{
			WindowHelper.LoadingData(this, this.m_loadingFriendList, true, null);
			return;
		}
		WindowHelper.LoadingData(this, this.m_loadingFriendList, false, null);
		if (this.m_displayFriend)
		{
			this.RefreshFriendList();
		}
		else
		{
			this.RefreshWorldList();
		}
	}

	private void RefreshFriendList()
	{
		this.m_worldRankBtn.gameObject.SetActive(true);
		this.m_friendRankBtn.gameObject.SetActive(false);
		// Keeps friends who finished the current stage, orders them by that stage's score (Scores
		// is indexed by stage number minus 1, so stage 5 reads Scores[4]) and takes 19, leaving
		// the twentieth slot for the local player.
		this.m_listFriendData = (from p in CloudLoginManager.Instance.CurrentUser.Friends
		where p.FinishedStage >= GlobalVars.CurStageNum
		orderby p.Scores[GlobalVars.CurStageNum - 1] descending
		select p).Take(19).ToList<CloudFriendData>();
		// The local player is added only once the current stage is available to them; the entry
		// carries the current user's id so RefreshData highlights it.
		if (LocalUser.Current.StageAvailableCount >= GlobalVars.CurStageNum)
		{
			this.m_listFriendData.Add(new CloudFriendData
			{
				FinishedStage = LocalUser.Current.FinishedStageCount,
				DisplayName = CloudLoginManager.Instance.CurrentUser.DisplayName,
				Scores = LocalUser.Current.StageScores,
				HeadUrl = CloudLoginManager.Instance.CurrentUser.HeadUrl,
				FriendUserId = CloudLoginManager.Instance.CurrentUser.UserId
			});
		}
		// Sorting again places the local player at their rank among the friends.
		this.m_listFriendData = (from p in this.m_listFriendData
		orderby p.Scores[GlobalVars.CurStageNum - 1] descending
		select p).ToList<CloudFriendData>();
		for (int i = 0; i < 20; i++)
		{
			if (i < this.m_listFriendData.Count)
			{
				CloudFriendData fd = this.m_listFriendData[i];
				this.RefreshData(this.m_friendItems[i], fd, i);
				UIRankBottom.ListItem item = this.m_friendItems[i];
				// The click handler is set again on each refresh and replaces the slot's earlier one.
				UIToolkits.AddChildComponentMouseClick(item.trans.gameObject, delegate()
				{
					UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(fd.FriendUserId, string.Empty, string.Empty);
				});
			}
			else
			{
				// Slots past the end of the list are hidden so entries from an earlier refresh do
				// not linger.
				this.m_friendItems[i].trans.gameObject.SetActive(false);
			}
		}
	}

	private void RefreshWorldList()
	{
		this.m_worldRankBtn.gameObject.SetActive(false);
		this.m_friendRankBtn.gameObject.SetActive(true);
		WindowHelper.LoadingData(this, this.m_loadingWorldList, true, null);
		string prefix;
		// Riddle flows request scores under the "Riddle" prefix; other flows use an empty prefix.
		if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
		{
			prefix = "Riddle";
		}
		else
		{
			prefix = string.Empty;
		}
		CloudStore.Instance.GetLevelScoreData(GlobalVars.CurStageNum, prefix, delegate(List<CloudLevelData> list)
		{
			// Hides the world indicators shown before the request; at most 20 entries are
			// displayed.
			WindowHelper.LoadingData(this, this.m_loadingWorldList, false, null);
			for (int i = 0; i < 20; i++)
			{
				if (i < list.Count)
				{
					CloudLevelData ld = list[i];
					this.RefreshData(this.m_worldItems[i], ld, i);
					UIRankBottom.ListItem item = this.m_worldItems[i];
					UIToolkits.AddChildComponentMouseClick(item.trans.gameObject, delegate()
					{
						UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(ld.UserId, string.Empty, string.Empty);
					});
				}
				else
				{
					this.m_worldItems[i].trans.gameObject.SetActive(false);
				}
			}
		}, null);
	}

	/// <summary>
	/// Fills one slot from friend data; the backboard marks the current user's own entry.
	/// </summary>
	private void RefreshData(UIRankBottom.ListItem item, CloudFriendData fd, int index)
	{
		item.trans.gameObject.SetActive(true);
		item.rank.SetNumberRapid(index + 1);
		item.socialHead.TryDisplayHead(fd.HeadUrl);
		item.playerName.text = fd.DisplayName;
		item.score.text = fd.Scores[GlobalVars.CurStageNum - 1].ToString();
		if (fd.FriendUserId == CloudLoginManager.Instance.CurrentUser.UserId)
		{
			item.myBackBoard.gameObject.SetActive(true);
		}
		else
		{
			item.myBackBoard.gameObject.SetActive(false);
		}
	}

	private void RefreshData(UIRankBottom.ListItem item, CloudLevelData ld, int index)
	{
		item.trans.gameObject.SetActive(true);
		item.rank.SetNumberRapid(index + 1);
		item.socialHead.TryDisplayHead(ld.Head);
		item.playerName.text = ld.DisplayName;
		// The shown score is Score minus Star times 10000000, e.g. Score 30012345 with Star 3
		// shows 12345.
		item.score.text = (ld.Score - ld.Star * 10000000).ToString();
		if (ld.UserId == CloudLoginManager.Instance.CurrentUser.UserId)
		{
			item.myBackBoard.gameObject.SetActive(true);
		}
		else
		{
			item.myBackBoard.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// One rank slot's transform and the components RefreshData writes to.
	/// </summary>
	private struct ListItem
	{
		public Transform trans;

		public SocialHeadTexture socialHead;

		public NumberDrawer rank;

		public UILabel playerName;

		public UILabel score;

		public UISprite myBackBoard;
	}
}
