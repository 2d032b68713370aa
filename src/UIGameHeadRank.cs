/*
 * Shows an in-game strip of player heads during a challenge, ordered by score, with the local
 * player's entry as the fixed reference point. Init must run first: it sets the local rank, builds
 * the score table and one cloned item per rank, finds the score range, builds ruler ticks over
 * that range, and then positions and layers everything. OnChangeProgress then adds score, moves
 * the local player up past entries it now beats, and repositions all items relative to the local
 * score. The static myRank and myScore outlive the window, and StartNewChallenge resets them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIGameHeadRank : UIWindow
{
	/// <summary>
	/// Links one cloned head item to the rank key it currently shows in m_rankDatas;
	/// OnChangeProgress rewrites the rank when entries swap.
	/// </summary>
	private class RankItem
	{
		public Transform trans;
		public int rank;
	}
	
	private Transform m_rankCrown;
	private UIPanel m_rankPanel;
	private UIPanel m_rankBottomPanel;
	private List<RankItem> m_rankItems = new List<RankItem>();
	public static int myRank;
	public static int myScore;
	private int m_maxScore;
	private int m_minScore;
	private int m_maxRank;
	
	// 积分刻度
	private List<Ruler> m_rulers = new List<Ruler>();
	private struct Ruler
	{
		public Transform trans;
		public float score;
	}
	
	private struct ChallengeRankItem {
		public CloudChallenge data;
		public int rank;
	}
	
	/// <summary>
	/// Keyed by rank; every RankItem.rank and every rank passed to RefreshItem must be a key here,
	/// because lookups use the indexer.
	/// </summary>
	private Dictionary<int, CloudChallenge> m_rankDatas = new Dictionary<int, CloudChallenge>();
	private readonly float SCORE_HEIGHT = 0.001f; // 一百积分 = n 像素
	private readonly float SCORE_RULER = 100000f; // n 个积分换一个刻度
	private readonly float MY_RANK_SCALE = 1.2f;
	
	#region UIWINDOW
	
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }
	
	public override UIWindow.WindowCamera GetDefaultCamera()
	{
		return UIWindow.WindowCamera.GameCamera;
	}
    
    public override void OnCreate()
    {
		m_rankCrown = GetChildComponent<Transform>("RankCrown");
		m_rankPanel = GetChildComponent<UIPanel>("RankPanel");
		m_rankBottomPanel = GetChildComponent<UIPanel>("RankBottomPanel");
    }
		
	public override void OnHide()
	{
		base.OnHide ();
		Release();
	}
	
	public static void StartNewChallenge()
	{
		myRank = 0;
		myScore = 0;
	}
	
	public void Init()
	{
		// With no progress yet, the player is placed one behind every other user in the challenge.
		if (ChallengeManager.CurrChallengeProgress == 0) {
			myRank = RankManager.Singleton.CurrChallengeUserCount + 1;
		}
		else {
			myRank = ChallengeManager.CurrChallengeRank;
		}
		InitRank ();
		InitScore ();
		InitRuler ();
		// The crown clone is shown only when the best kept rank has data; it displays that rank
		// without a rank number.
		if (m_rankDatas.ContainsKey (m_maxRank)) {
			m_rankCrown.gameObject.SetActive (true);
			RefreshItem (m_rankCrown, true, m_maxRank);
		}
		else {
			m_rankCrown.gameObject.SetActive (false);
		}
		RefreshItemOffset ();
		InitItemDepth ();
	}
	
	public void Release()
	{
		for (int i = 0; i < m_rankItems.Count; i++) {
			DestroyObject(m_rankItems[i].trans.gameObject);
		}
		m_rankItems.Clear();
		m_rankDatas.Clear();
	}
	
	#endregion
	
	#region RANK
	
	public void InitRank()
	{
		m_rankItems.Clear ();
		
		// 9999 acts as a marker meaning no other entry survived the filter, and it is replaced by
		// myRank below.
		m_maxRank = 9999;
		List<ChallengeRankItem> list = GetList ();
		for (int i = 0; i < list.Count; i++) {
			CloudChallenge data = new CloudChallenge();
			// Scores are taken modulo 10000000 before use, and entries scoring below the local
			// score are dropped, so only players at or ahead of the player get items.
			data.ChallengeScore = list[i].data.ChallengeScore % 10000000;
			if (data.ChallengeScore < myScore) continue;
			data.ChallengeName = list[i].data.ChallengeName;
			data.HeadUrl = list[i].data.HeadUrl;
			if (list[i].rank < m_maxRank) {
				m_maxRank = list[i].rank;
			}
			m_rankDatas[list[i].rank] = data;
		}
		
		CloudChallenge myData = new CloudChallenge();
		myData.ChallengeScore = myScore;
		myData.HeadUrl = LocalUser.Current.LocalHead;
		myData.ChallengeName = LocalUser.Current.DisplayName;
		// Written after the others, so the local entry replaces any other entry that landed on the
		// same rank key.
		m_rankDatas[myRank] = myData;
		
		if (m_maxRank == 9999) {
			m_maxRank = myRank;
		}
		
		foreach (KeyValuePair<int, CloudChallenge> pair in m_rankDatas) {
			// Each item is a clone of the crown template and starts in the top panel; RefreshItem
			// then moves it to its proper panel.
			Transform trans = ((GameObject)GameObject.Instantiate (m_rankCrown.gameObject)).transform;
			
			trans.parent = m_rankPanel.transform;
			trans.localScale = Vector3.one;
			trans.localPosition = Vector3.zero;
			
			trans.gameObject.SetActive (true);
			
			RankItem item = new RankItem ();
			item.trans = trans;
			item.rank = pair.Key;
			
			m_rankItems.Add (item);
		}
		
		for (int i = 0; i < m_rankItems.Count; i++) {
			RefreshItem (m_rankItems [i].trans, false, m_rankItems [i].rank);
		}
	}
	
	private List<UIGameHeadRank.ChallengeRankItem> GetList() {
		List<CloudChallenge> list = CloudStore.Instance.CurrLevelChallengeRankList;
		// List.Sort reorders the shared store list in place, highest score first.
		list.Sort (delegate(CloudChallenge c1, CloudChallenge c2) {
			int n1 = c1.ChallengeScore;
			int n2 = c2.ChallengeScore;
			if (n1 > n2) {
				return -1;
			} else if (n1 == n2) {
				return 0;
			}
			return 1;
		});
		
		List<ChallengeRankItem> dataList = new List<ChallengeRankItem> ();
		// Ranks are counted back from myRank, so the lowest-scoring entry sits just ahead of the
		// player; for example myRank 11 with 10 entries gives ranks 1 to 10.
		int rank = myRank - list.Count;
		int lastScore = 0;
		for (int i = 0; i < list.Count; i++) {
			// Keeps the top entry, entries tied with the local score, and entries more than 20000
			// below the last kept one, which thins out clusters; rank still advances for skipped
			// entries.
			if (i == 0 || list[i].ChallengeScore == myScore || i > 0 && list[i].ChallengeScore < lastScore - 20000) {
				ChallengeRankItem item;
				item.rank = rank;
				item.data = list[i];
				dataList.Add (item);
				lastScore = list[i].ChallengeScore;
			}
			
			rank ++;
		}
		
		return dataList;
	}
	
	#endregion
	
	#region SCORE
	
	private void InitScore()
	{
		// The initial minimum is above any score left after the modulo in InitRank, so any entry
		// replaces it.
		m_minScore = 100000000;
		m_maxScore = 0;
		foreach (KeyValuePair<int, CloudChallenge> pair in m_rankDatas) {
			int score = pair.Value.ChallengeScore;
			if (score < m_minScore) {
				m_minScore = score;
			}
			if (score > m_maxScore) {
				m_maxScore = score;
			}
		}
		{
			UIGameProgressChallenge window = UIWindowManager.Singleton.GetUIWindow<UIGameProgressChallenge>();
			window.OnChangeRank (myRank);
		}
	}
	
	#endregion
	
	#region RULER
	
	private void InitRuler()
	{
		for (int i = 0; i < m_rulers.Count; i++) {
			Ruler r = m_rulers[i];
			DestroyObject(r.trans.gameObject);
		}
		m_rulers.Clear ();
		
		Transform ruler = m_rankPanel.transform.FindChild("Ruler/Ruler");
		// Ticks run every 100000 points from one step below the lowest score to 400000 above the
		// highest; scores 250000 to 600000 give ticks at 150000, 250000 and so on up to 950000.
		int minRuler = m_minScore - (int)SCORE_RULER;
		int maxScore = m_maxScore + (int)SCORE_RULER + 300000;
		for (int i = minRuler; i <= maxScore; i += (int)SCORE_RULER) {
			GameObject obj = (GameObject)GameObject.Instantiate(ruler.gameObject);
			obj.transform.parent = ruler.parent;
			obj.transform.localPosition = ruler.transform.localPosition;
			obj.transform.localScale = Vector3.one;
			obj.SetActive(true);
			
			Ruler r;
			r.trans = obj.transform;
			r.score = i;
			m_rulers.Add(r);
		}
	}
	
	#endregion
	
	#region ITEM	
	
    public void RefreshItem (Transform trans, bool isCrown, int rank)
    {
		// The crown stays in its own place, so only rank items are moved between panels.
		if (!isCrown) {
			RefreshParent (trans, rank);
		}
		
		NumberDrawer numberDrawer1 = trans.FindChild<NumberDrawer> ("RankNum");
		numberDrawer1.gameObject.SetActive (!isCrown);

		NumberDrawer numberDrawer2 = trans.FindChild<NumberDrawer>("ScoreNum");

		Transform crown = trans.FindChild<Transform>("Crown");
		crown.gameObject.SetActive (isCrown);
		
		SocialHeadTexture head = trans.FindChild<SocialHeadTexture> ("SocialHead");
		
		Transform bg = trans.FindChild("MyRankBg");
		// The highlight follows myRank, so the old and new holders must both be refreshed after a
		// rank change.
		bg.gameObject.SetActive(rank == myRank);
		
		numberDrawer1.SetNumberRapid(rank);
		numberDrawer2.SetNumberRapid (m_rankDatas [rank].ChallengeScore);
		head.TryDisplayHead (m_rankDatas [rank].HeadUrl);
    }
	
	private void RefreshParent(Transform trans, int rank)
	{
		bool needRefrash = false;
		// Ranks ahead of the player and the player's own item go in the top panel, with the
		// player's item enlarged; ranks behind go in the bottom panel.
		if (rank < myRank) {
			if (trans.parent != m_rankPanel.transform) {
				trans.parent = m_rankPanel.transform;
				trans.localScale = Vector3.one;
				needRefrash = true;
			}
		}
		else if (rank == myRank) {
			if (trans.parent != m_rankPanel.transform) {
				trans.parent = m_rankPanel.transform;
				trans.localScale = Vector3.one * MY_RANK_SCALE;
				needRefrash = true;
			}
		}
		else {
			if (trans.parent != m_rankBottomPanel.transform) {
				trans.parent = m_rankBottomPanel.transform;
				trans.localScale = Vector3.one;
				needRefrash = true;
			}
		}
		
		// Turning the object off and on again after reparenting forces its widgets to reconnect to
		// the new panel.
		if (needRefrash) {
			trans.gameObject.SetActive(false);
			trans.gameObject.SetActive(true);
		}
	}
	
	private void RefreshItemOffset()
	{
		// Positions are relative to the local score, so the player's item sits at y 0; at 0.001
		// units per point, an entry with 350000 against a local 300000 sits 50 units higher.
		float offset = GetOffset (myRank);
		for (int i = 0; i < m_rankItems.Count; i++) {
			float itemOffset = GetOffset (m_rankItems[i].rank);
			m_rankItems[i].trans.LocalPositionY (itemOffset - offset);
			RefreshParent(m_rankItems[i].trans, m_rankItems[i].rank);
		}
		
		for (int i = 0; i < m_rulers.Count; i++) {
			Ruler r = m_rulers[i];
			float rulerOffset = r.score * SCORE_HEIGHT;
			// Ruler ticks use the same relative scale, shifted up by a fixed 48 units.
			m_rulers [i].trans.LocalPositionY (rulerOffset - offset + 48f);
		}
	}
	
	private void InitItemDepth()
	{
		for (int i = 0; i < m_rankItems.Count; i++) {
			InitItemComponentDepth(m_rankItems[i].trans, i);
		}
	}
	
	/// <summary>
	/// Children are handled before their parent; each sprite or texture keeps the ones digit of its
	/// depth and gets the item index in the tens, so depth 2 on item 3 becomes 32, keeping items
	/// layered apart.
	/// </summary>
	private void InitItemComponentDepth(Transform trans, int index)
	{
		for (int i = 0; i < trans.childCount; i++) {
			InitItemComponentDepth(trans.GetChild(i), index);
		}
		UIWidget widget = trans.GetComponent<UISprite>();
		if (widget == null) {
			widget = trans.GetComponent<UITexture>();
		}
		if (widget != null) {
			int depth = widget.depth % 10;
			int newDepth = index * 10 + depth;
			if (newDepth != depth) {
				widget.depth = newDepth;
			}
		}
	}
	
	#endregion
	
	private float GetOffset(int rank)
	{
		return m_rankDatas [rank].ChallengeScore * SCORE_HEIGHT;
	}
	
	public void OnChangeProgress(int change)
	{
		myScore += change;
		// The dictionary entry is updated first because the rank search below reads the local
		// score from it.
		m_rankDatas [myRank].ChallengeScore = myScore;
		
		int myProgress = m_rankDatas[myRank].ChallengeScore;
		int newRank = myRank;
		// Moves up while the rank above is empty or scores no more than the player, stopping at
		// the first existing entry that beats the player; with 500 at rank 10, nothing at 9, and
		// 700 at 8, a score of 600 from rank 11 stops at 9.
		while (newRank > 0) {
			if (m_rankDatas.ContainsKey (newRank - 1)) {
				int lastProgress = m_rankDatas[newRank - 1].ChallengeScore;
				if (myProgress < lastProgress)
					break;
			}
			newRank --;
		}
		// Passing every entry gives rank 0, which is mapped to one above the best kept rank, but
		// never below 1.
		if (newRank == 0) {
			newRank = m_maxRank - 1;
			if (newRank < 1) newRank = 1;
		}
		
		RankItem myItem = null;
		for (int i = 0; i < m_rankItems.Count; i++) {
			if (m_rankItems [i].rank == myRank) {
				myItem = m_rankItems [i];
			}
		}
		if (newRank != myRank) {
			CloudChallenge myData = m_rankDatas[myRank];
			CloudChallenge stampData;
			// An occupied target swaps data with the player's old rank; an empty one simply moves
			// the player's data to the new key.
			if (m_rankDatas.ContainsKey(newRank)) {
				stampData = m_rankDatas[newRank];
				m_rankDatas[myRank] = stampData;
				m_rankDatas[newRank] = myData;
			}
			else {
				m_rankDatas.Remove(myRank);
				m_rankDatas.Add(newRank, myData);
			}
			
			RankItem stampItem = null;
			for (int i = 0; i < m_rankItems.Count; i++) {
				if(m_rankItems[i].rank == newRank) {
					stampItem = m_rankItems[i];
				}
			}
			// Item ranks are swapped to match the swapped data before myRank changes, so each
			// RefreshItem reads the right entry.
			if (myItem != null) {
				myItem.rank = newRank;
			}
			if (stampItem != null) {
				stampItem.rank = myRank;
			}
			
			myRank = newRank;
			if (stampItem != null) {
				RefreshItem(stampItem.trans, false, stampItem.rank);
			}
			UIWindowManager.Singleton.GetUIWindow<UIGameProgressChallenge>().OnChangeRank (myRank);
		}
		
		if (myItem != null) {
			RefreshItem(myItem.trans, false, myRank);
		}
		// Once the player reaches the best rank, the crown shows the player's data.
		if (myRank <= m_maxRank) {
			RefreshItem(m_rankCrown, true, myRank);
		}
		
		RefreshItemOffset ();
	}
}
