#define USEEASYTOUCH

using Spine.Unity;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using System.Linq;
using HedgehogTeam.EasyTouch;

public class UITree : UIWindow
{
	private const int BodyHeight = 140;
	public static UITree instance = null;

	private class TreeLayer
	{
		public Transform layerTrans = null;
		private SkeletonAnimation[,] m_leavesEffect = null;
		public Transform[] leaf = new Transform[2];
		public UISprite[] leafImg = new UISprite[2];
		public Transform[] leavesEffectTrans = new Transform[3];
		public UIButton[,] rewardButtons = new UIButton[2, 2];
		public SkeletonAnimation[] leafAnim = new SkeletonAnimation[2];
		public UIButton[] growButtons = new UIButton[2];
		private int m_layer = 0;
		public TreeLayer(Transform trans, int layer)
		{
			layerTrans = trans;
			m_layer = layer;

			growButtons[0] = trans.FindChild<UIButton>("GrowLeftBtn");
			growButtons[1] = trans.FindChild<UIButton>("GrowRightBtn");
			leaf[0] = trans.FindChild<Transform>("LeafLeft");
			leaf[1] = trans.FindChild<Transform>("LeafRight");
			leafImg[0] = leaf[0].FindChild<UISprite>("LeafImg");
			leafImg[1] = leaf[1].FindChild<UISprite>("LeafImg");
			leafAnim[0] = trans.FindChild<SkeletonAnimation>("TreeLeafLeft");
			leafAnim[1] = trans.FindChild<SkeletonAnimation>("TreeLeafRight");
			Transform leavesEffectTrans2 = trans.FindChild("LeavesEffect");
			for (int i = 0; i < 3; i++)
			{
				leavesEffectTrans[i] = leavesEffectTrans2.GetChild(i);
				if (null == m_leavesEffect)
				{
					m_leavesEffect = new SkeletonAnimation[3, leavesEffectTrans[i].childCount];
				}
				for (int j = 0; j < leavesEffectTrans[i].childCount; j++)
				{
					m_leavesEffect[i, j] = leavesEffectTrans[i].GetChild(j).GetComponent<SkeletonAnimation>();
				}
				leavesEffectTrans[i].gameObject.SetActive(false);
			}

			UIToolkits.AddChildComponentMouseClick(growButtons[0].gameObject, OnGrowLeftBtn);
			UIToolkits.AddChildComponentMouseClick(growButtons[1].gameObject, OnGrowRightBtn);

			ShowReward(0);
			ShowReward(1);
		}

		void OnGrowLeftBtn()
		{
			if (UITree.instance.m_isRebirthState)
			{
				if (m_layer == TreeManager.Singleton.CurrentLayer)
				{
					return;
				}

				UITreeRebirth.Show(m_layer, 0);
			}
			else
			{
				if (m_layer != TreeManager.Singleton.CurrentLayer)
				{
					return;
				}

				if (!TreeManager.Singleton.IsEnoughStar(m_layer))
				{
					return;
				}

				ClearEffects();

				UITreeSelectLeaf.Show(m_layer, 0, delegate
					{
						UITree.instance.DisablePointer();
						UITree.instance.m_isAnimating = true;
						CreateEffect(0, "LeafGrow", "stalkgrowingL");
						GrowLeaf(0);
						Timer.AddDelayFunc(1f, UITree.instance.GrowBody);
					});
			}
		}

		void OnGrowRightBtn()
		{
			if (UITree.instance.m_isRebirthState)
			{
				if (m_layer == TreeManager.Singleton.CurrentLayer)
				{
					return;
				}
				UITreeRebirth.Show(m_layer, 1);
			}
			else
			{
				if (m_layer != TreeManager.Singleton.CurrentLayer)
				{
					return;
				}
				if (!TreeManager.Singleton.IsEnoughStar(m_layer))
				{
					return;
				}

				ClearEffects();

				UITreeSelectLeaf.Show(m_layer, 1, delegate
					{
						UITree.instance.DisablePointer();
						UITree.instance.m_isAnimating = true;
						CreateEffect(1, "LeafGrow", "stalkgrowingR");
						GrowLeaf(1);
						Timer.AddDelayFunc(1f, UITree.instance.GrowBody);
					});
			}
		}


		public void GrowLeaf(int index)
		{
			leafAnim[index].Skeleton.SetToSetupPose();
			leafAnim[index].state.ClearTrack(0);
			leafAnim[index].state.SetAnimation(0, "RightGrow", false);
			leafAnim[index].Update();

			growButtons[index].isEnabled = false;
			leafImg[index].gameObject.SetActive(false);

			UITree.instance.HideIntro();
			UITree.instance.DisablePointer();

			Timer.AddDelayFunc(1, delegate
					{
						ShowLeavesEffect(index);
						RefreshReward(index, 0);
						RefreshReward(index, 1);
					});

			int otherIndex = (index == 0) ? 1 : 0;
			SetLeafVisible(otherIndex, false);

		}

		void ShowLeavesEffect(int index)
		{
			leavesEffectTrans[index].gameObject.SetActive(true);

			for (int i = 0; i < m_leavesEffect.GetLength(1); i++)
			{
				if (null == m_leavesEffect[index, i])
				{
					break;
				}
				string animName = m_leavesEffect[index, i].name;

				m_leavesEffect[index, i].gameObject.SetActive(true);
				m_leavesEffect[index, i].Skeleton.SetToSetupPose();
				m_leavesEffect[index, i].state.ClearTrack(0);
				m_leavesEffect[index, i].state.SetAnimation(0, animName, false);
				m_leavesEffect[index, i].Update();
			}

			if (!leavesEffectTrans[2].gameObject.activeSelf)
			{
				ShowLeavesEffect(2);
			}

			RandLeavesEffect(index);
		}

		public void RandLeavesEffect(int index)
		{
			int rand = UnityEngine.Random.Range(0, 4);
			if (rand == 0)
			{
				m_leavesEffect[index, 0].gameObject.SetActive(false);
				m_leavesEffect[index, 1].gameObject.SetActive(true);
			}
			else if (rand == 1)
			{
				m_leavesEffect[index, 0].gameObject.SetActive(true);
				m_leavesEffect[index, 1].gameObject.SetActive(false);
			}
		}
		public void ShowLeaf(int index)
		{
			leafAnim[index].Skeleton.SetToSetupPose();
			leafAnim[index].state.ClearTrack(0);
			leafAnim[index].state.SetAnimation(0, "Leaf2", false);
			leafAnim[index].Update();

			growButtons[index].isEnabled = false;
			leaf[index].gameObject.SetActive(false);
			leafImg[index].gameObject.SetActive(false);

			leavesEffectTrans[index].gameObject.SetActive(true);
			leavesEffectTrans[2].gameObject.SetActive(true);

			RandLeavesEffect(index);
		}

		void ShowReward(int leafIndex)
		{
			Transform tag1 = leaf[leafIndex].FindChild("ItemTag1");
			Transform tag2 = leaf[leafIndex].FindChild("ItemTag2");
			rewardButtons[leafIndex, 0] = ShowReward(tag1, leafIndex, 0);
			rewardButtons[leafIndex, 1] = ShowReward(tag2, leafIndex, 1);

		}

		public void SetRewardVisible(bool b)
		{
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					if (rewardButtons[i, j] != null)
					{
						rewardButtons[i, j].gameObject.SetActive(b);
					}
				}
			}
		}

		public void RefreshReward(int leafIndex, int index)
		{
			Transform tag = leaf[leafIndex].FindChild("ItemTag" + (index+1));
			if (rewardButtons[leafIndex, index] != null)
			{
				GameObject.Destroy(rewardButtons[leafIndex, index].gameObject);
			}
			if (m_countDowns[leafIndex, index] != null)
			{
				m_countDowns[leafIndex, index] = null;
			}
			rewardButtons[leafIndex, index] = ShowReward(tag, leafIndex, index);
		}

		UIButton ShowReward(Transform tag, int leafIndex, int index)
		{
			int[] rewards = TreeManager.Singleton.TreeRewards[m_layer][leafIndex];
			if (index >= rewards.Length)
			{
				return null;
			}
			int reward = rewards[index];
			TreeManager.TreeFunction treeFunction = TreeManager.Singleton.TreeFunctions[reward - 1];
			if (!TreeManager.Singleton.HasGotReward(m_layer, leafIndex, index)
					|| (treeFunction.type != TreeManager.TreeFunctionType.TimedItem
					&& treeFunction.type != TreeManager.TreeFunctionType.GetItem))
			{
				Transform trans = null;
				switch (treeFunction.type)
				{
					case TreeManager.TreeFunctionType.GetItem:
					case TreeManager.TreeFunctionType.TimedItem:
						{
							if (m_layer != TreeManager.Singleton.CurrentLayer)
							{
								//可以领取
								trans = AddGetItem(tag, treeFunction);
							}
							else
							{
								//查看功能
								trans = AddItem(tag, treeFunction);
							}
							UIToolkits.AddChildComponentMouseClick(trans.gameObject, delegate
								{
									//宝箱
									if (!TreeManager.Singleton.GetItemReward(tag, m_layer, leafIndex, index))
									{
										if (m_layer == TreeManager.Singleton.CurrentLayer)
										{
											if (leafIndex == 0)
											{
												OnGrowLeftBtn();
											}
											else
											{
												OnGrowRightBtn();
											}
										}
									}
									else
									{
										UITree.instance.RefreshPointer();
									}

								});
							break;
						}
					default:
						{
							if (m_layer == TreeManager.Singleton.CurrentLayer)
							{
								//查看功能
								trans = AddFunction((leafIndex == 0) ? UITree.instance.m_functionLeftButton.gameObject : UITree.instance.m_functionRightButton.gameObject, tag, treeFunction);
							}
							else
							{
								//可以领取
								trans = AddFunction((leafIndex == 0) ? UITree.instance.m_getFunctionLeftButton.gameObject : UITree.instance.m_getFunctionRightButton.gameObject, tag, treeFunction);
							}
							trans.gameObject.SetActive(true);
							UIToolkits.AddChildComponentMouseClick(trans.gameObject, delegate
								{
									if (m_layer == TreeManager.Singleton.CurrentLayer)
									{
										if (leafIndex == 0)
										{
											OnGrowLeftBtn();
										}
										else
										{
											OnGrowRightBtn();
										}
									}
									else
									{
										UITree.instance.ShowIntro(trans, reward);
									}
								});
							break;
						}
				}
				trans.name = string.Format("Item_layer{0}_leaf{1}_{2}", m_layer, leafIndex, index);
				Transform icon = trans.FindChild("Icon");
				if (icon != null)
				{
					icon.name = (trans.name) + "_icon";
				}
				return trans.GetComponent<UIButton>();
			}

			if (treeFunction.type != TreeManager.TreeFunctionType.TimedItem)
			{
				return null;
			}

			Transform timeTrans = null;
			if (TreeManager.Singleton.IsTimedRewardCanGet(m_layer, leafIndex, index))
			{
				timeTrans = AddGetItem(tag, treeFunction);
				UIToolkits.AddChildComponentMouseClick(timeTrans.gameObject, delegate
					{
						if (TreeManager.Singleton.GetTimedReward(tag, m_layer, leafIndex, index))
						{
							UITree.instance.RefreshPointer();
						}
					});
			}
			else
			{
				timeTrans = AddRewardIcon(UITree.instance.m_timeButton.gameObject, tag);
				timeTrans.gameObject.SetActive(true);
				UISprite icon = timeTrans.FindChild<UISprite>("Icon");
				UITree.SetFunctionIcon(icon, treeFunction);
				CountDown countDown = new CountDown();
				countDown.label = timeTrans.FindChild<UILabel>("Time");
				countDown.start = TreeManager.Singleton.GetRewardTime(m_layer, leafIndex, index);
				countDown.hours = treeFunction.param[0];
				m_countDowns[leafIndex, index] = countDown;
			}
			return timeTrans.GetComponent<UIButton>();
		}

		Transform AddGetItem(Transform tag, TreeManager.TreeFunction treeFunction)
		{
			return _AddItem(UITree.instance.m_getItemButton.gameObject, tag, treeFunction);
		}
		Transform AddItem(Transform tag, TreeManager.TreeFunction treeFunction)
		{
			return _AddItem(UITree.instance.m_itemButton.gameObject, tag, treeFunction);
		}

		Transform AddFunction(GameObject copyObject, Transform tag, TreeManager.TreeFunction treeFunction)
		{
			Transform item = AddRewardIcon(copyObject, tag);
			UISprite icon = item.FindChild<UISprite>("Icon");
			UITree.SetFunctionIcon(icon, treeFunction);
			return item;
		}

		Transform _AddItem(GameObject copyObject, Transform tag, TreeManager.TreeFunction treeFunction)
		{
			Transform item = AddRewardIcon(copyObject, tag);
			item.gameObject.SetActive(true);
			UISprite icon = item.FindChild<UISprite>("Icon");
			UITree.SetFunctionIcon(icon, treeFunction);
			return item;
		}

		private Transform AddRewardIcon(GameObject obj, Transform tag)
		{
			GameObject go = GameObject.Instantiate<GameObject>(obj);
			go.transform.parent = obj.transform.parent;
			go.transform.position = tag.position;
			go.transform.localScale = obj.transform.localScale;

			return go.transform;
		}

		class CountDown
		{
			public DateTime start = new DateTime();
			public UILabel label;
			public int hours;
		}

		public void UpdateTime()
		{
			for (int i = 0; i<2; i++)
			{
				for (int j = 0; j<2; j++)
				{
					if (m_countDowns[i, j] != null)
					{
						DateTime end = m_countDowns[i, j].start.AddHours(m_countDowns[i, j].hours);
						int reduceHours = TreeManager.Singleton.GetFunctionEffect(TreeManager.TreeFunctionType.ReduceRewardTime);
						if (reduceHours > 0)
						{
							end = end.AddHours(-reduceHours);
						}
						DateTime now = TreeManager.Singleton.Now();
						if (now.CompareTo(end) >= 0)
						{
							UITree.instance.RefreshReward(m_layer, i, j);
						}
						else
						{
							TimeSpan refreshSpan = end - now;
							m_countDowns[i, j].label.text = string.Format("{0:D2}:{1:D2}:{2:D2}",
								refreshSpan.Hours + refreshSpan.Days * 24, refreshSpan.Minutes, refreshSpan.Seconds);
						}
					}
				}
			}
		}

		public void RefreshTime()
		{
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					if (m_countDowns[i, j] != null)
					{
						m_countDowns[i, j].start = TreeManager.Singleton.GetRewardTime(m_layer, i, j);
					}
				}
			}
			UpdateTime();
		}

		private CountDown[,] m_countDowns = new CountDown[2, 2];

		public void SetLeafVisible(int index, bool b)
		{
			leaf[index].gameObject.SetActive(b);
			for (int j = 0; j < 2; j++)
			{
				if (rewardButtons[index, j] != null)
				{
					rewardButtons[index, j].gameObject.SetActive(b);
				}
			}
		}

		public void RefreshLeafLight(bool forceLight)
		{
			RefreshLeafLight(0, forceLight);
			RefreshLeafLight(1, forceLight);
		}

		void RefreshLeafLight(int index, bool forceLight)
		{
			if (m_layer < TreeManager.Singleton.CurrentLayer)
			{
				if (TreeManager.Singleton.GetTreeRebirth(m_layer))
				{
					return;
				}
				if (TreeManager.Singleton.GetTreeSelectedState(m_layer) == index)
				{
					return;
				}
			}

			bool isLight;

			if (m_layer < TreeManager.Singleton.CurrentLayer)
			{
				isLight = false;
			}
			else
			{
				int star = (m_layer + 1) * 50;
				isLight = LocalUser.Current.TotalStar >= star;
			}
			isLight |= forceLight;
			SetLeafLight(index, isLight);
		}

		public void SetLeafLight(int index, bool isLight)
		{
			leafAnim[index].Skeleton.SetToSetupPose();
			leafAnim[index].state.ClearTrack(0);
			leafAnim[index].state.SetAnimation(0, (!isLight) ? "RightDark" : "RightLight", false);
			leafAnim[index].Update();


			if (!isLight)
			{
				DestroyEffect(index, "BranchLight");
				DestroyEffect(index, "LeafLight");
			}
			else
			{
				CreateEffect(index, "BranchLight", "stocklighting");
				CreateEffect(index, "LeafLight", (index == 0) ? "stalklightingL" : "stalklightingR");
			}
		}

		public void DestroyEffect(int index, string key)
		{
			Transform effTrans = leaf[index].FindChild(key);
			if (null != effTrans)
			{
				for (int i = 0; i < m_effects.Count; i++)
				{
					if (m_effects[i].name == effTrans.name)
					{
						m_effects.RemoveAt(i);
						break;
					}
				}
				GameObject.Destroy(effTrans.gameObject);
			}
		}

		void CreateEffect(int index, string key, string effectName)
		{
			Transform effTrans = leaf[index].FindChild(key);
			if (null == effTrans)
			{
				Transform tagTrans = leaf[index].FindChild(key + "Tag");
				GameObject effObj = GameObject.Instantiate(Resources.Load("Effects/" + effectName)) as GameObject;
				effObj.transform.parent = tagTrans.parent;
				effObj.transform.position = tagTrans.position;
				effObj.transform.localScale = Vector3.one;
				effObj.name = key;
				m_effects.Add(effObj.transform);
			}
		}

		private List<Transform> m_effects = new List<Transform>();
		void ClearEffects()
		{
			for (int i = 0; i < m_effects.Count; i++)
			{
				GameObject.Destroy(m_effects[i].gameObject);
			}
			m_effects.Clear();
		}
	}

	private class Tree
	{
		public List<TreeLayer> treeLayers = new List<TreeLayer>();

		public TreeLayer AddLayer(Transform trans)
		{
			TreeLayer layer = new TreeLayer(trans, treeLayers.Count);
			treeLayers.Add(layer);
			return layer;
		}

		public void UpdateTime()
		{
			for (int i = 0; i < treeLayers.Count; i++)
			{
				treeLayers[i].UpdateTime();
			}
		}
	}

	private UIButton m_closeBtn;
	private UIButton m_rebirthBtn;
	private UIButton m_introduceBtn;
	private UIButton m_wateringBtn;
	private Transform m_treeTop;
	private Transform m_treeBody;
	private UILabel m_star;

	private NumberDrawer m_wateringCount;

	float m_timeDelta = 0;

	private Transform m_getItemButton;
	private Transform m_itemButton;
	Transform m_timeButton;
	private Transform m_getFunctionLeftButton;
	private Transform m_getFunctionRightButton;
	private Transform m_functionLeftButton;
	private Transform m_functionRightButton;

	List<UIButton> m_rewardButtons = new List<UIButton>();
	private Transform m_rebirthMask;

	private Transform m_intro;
	private Transform m_pointer1;
	private Transform m_pointer2;

	Transform m_pointerWartering;

	Tree m_tree = new Tree();

	bool m_isAccelerate = false;

	public bool m_isRebirthState = false;
	public bool m_isAnimating = false;
	int m_lastRand = 0;

	float m_treeOffset = 0;
	float m_treeSpeed = 0;
	Transform m_treeBoard;
	Transform m_treeBG;

	#region 数字动画

	bool m_isNumAnimating = false;
	float m_numAnimationTime = 0;
	int m_lastStar = 0;
	int m_numAnimationStartStar = 0;
	List<Animation> m_starAnims = new List<Animation>();
	Transform m_starAnimMoreThan10;

	#endregion

	public override UIWindowManager.Anchor GetDefaultAnchor()
	{
		return UIWindowManager.Anchor.Bottom;
	}

	int m_layer = 0;
	public override void OnCreate()
	{
		base.OnCreate();

		instance = this;

		m_closeBtn = GetChildComponent<UIButton>("CloseBtn");

		m_treeBoard = GetChildComponent<Transform>("TreeBoard");
		m_treeBG = GetChildComponent<Transform>("TreeBG");

		m_treeBody = GetChildComponent<Transform>("TreeBody");
		m_treeTop = GetChildComponent<Transform>("TreeTop");
		m_getItemButton = GetChildComponent<Transform>("GetItemButton");
		m_itemButton = GetChildComponent<Transform>("ItemButton");
		m_functionLeftButton = GetChildComponent<Transform>("FunctionButtonLeft");
		m_functionRightButton = GetChildComponent<Transform>("FunctionButtonRight");
		m_timeButton = GetChildComponent<Transform>("TimeButton");
		m_star = GetChildComponent<UILabel>("StarNum");
		m_rebirthMask = GetChildComponent<Transform>("RebirthMask");
		m_getFunctionLeftButton = GetChildComponent<Transform>("GetFunctionButtonLeft");
		m_getFunctionRightButton = GetChildComponent<Transform>("GetFunctionButtonRight");
		m_intro = GetChildComponent<Transform>("IntroTrans");
		m_pointer1 = GetChildComponent<Transform>("Pointer1");
		m_pointer2 = GetChildComponent<Transform>("Pointer2");
		m_pointerWartering = GetChildComponent<Transform>("PointerWartering");

		m_starAnimMoreThan10 = GetChildComponent<Transform>("StarFlyanimationmorethan10");
		m_rebirthBtn = GetChildComponent<UIButton>("RebornBtn");
		m_introduceBtn = GetChildComponent<UIButton>("IntroduceBtn");
		m_wateringBtn = GetChildComponent<UIButton>("WateringBtn");

		m_wateringCount = m_wateringBtn.transform.FindChild<NumberDrawer>("WateringCount");


		AddChildComponentMouseClick("RebornBtn", OnRebornBtn);
		AddChildComponentMouseClick("WateringBtn", OnWateringBtn);
		AddChildComponentMouseClick("IntroduceBtn", OnIntroduceBtn);
		AddChildComponentMouseClick("CloseBtn", OnCloseBtn);

		m_treeBody.gameObject.SetActive(false);
		m_rebirthMask.gameObject.SetActive(false);
		m_starAnimMoreThan10.gameObject.SetActive(false);

		m_layer = TreeManager.Singleton.CurrentLayer;


		int l = m_layer;
		if (l >= TreeManager.Singleton.TreeRewards.Count)
		{
			l = TreeManager.Singleton.TreeRewards.Count - 1;
		}
		m_treeTop.LocalPositionY(BodyHeight * l);

		for (int i = 0; i <= m_layer && i < TreeManager.Singleton.TreeRewards.Count; i++)
		{

			TreeLayer body = CreateTreeBody(i);

			if (i == 0)
			{
				GameObject.Destroy(body.layerTrans.FindChild("TreeBodyAni").gameObject);
			}

			if (i != m_layer)
			{
				int state = TreeManager.Singleton.GetTreeSelectedState(i);
				if (state == 0)
				{
					body.ShowLeaf(0);
					if (TreeManager.Singleton.GetTreeRebirth(i))
					{
						body.ShowLeaf(1);
					}
				}
				else
				{
					body.ShowLeaf(1);
					if (TreeManager.Singleton.GetTreeRebirth(i))
					{
						body.ShowLeaf(0);
					}
				}
			}
		}


		Transform trans = GetChildComponent<Transform>("CloseBtn");
		trans.LocalPositionY(Match3Application.Singleton.Height - 50);

		Transform ani = GetChildComponent<Transform>("StarFlyanimation");
		ani.gameObject.SetActive(false);
		m_starAnims.Add(ani.GetComponent<Animation>());
		for (int i = 0; i < 5; i++)
		{
			GameObject go = GameObject.Instantiate<GameObject>(ani.gameObject);
			go.transform.parent = ani.parent;
			go.transform.localScale = ani.localScale;
			go.transform.localPosition = ani.localPosition;
			m_starAnims.Add(go.GetComponent<Animation>());
		}


	}

	public override void OnShow()
	{
		base.OnShow();
		m_starAnimMoreThan10.gameObject.SetActive(false);
		HudManager.Instance.SetShowItem(false, false, false, false, false, false, false);

		m_isAnimating = false;
		m_isNumAnimating = false;

		GlobalVars.CurAppFlow = TAppFlow.TreeScreen;

		m_layer = TreeManager.Singleton.CurrentLayer;
		m_lastStar = DB.GetInt("UITreeLastStar");

		MapController.Instance.OpenFog(false, false);
		MapController.Instance.DeActiveMap();
		CameraEffectManager.Singleton.BlurGameArea(false, false, false);
		CameraEffectManager.Singleton.EndBlurRapid();
		if (null != GameState.Instance && GameState.Instance.GameArea != null)
		{
			GameState.Instance.GameArea.SetActive(false);
		}
		m_rebirthMask.gameObject.SetActive(false);
		m_isRebirthState = false;
		RefreshLeafVisible(false);
		RefreshStar();
		RefreshPointer();
		SetRebirthButtonState(false);
		m_isAccelerate = false;

#if USEEASYTOUCH
		EasyTouch.On_TouchStart += OnTouchBegin;
		EasyTouch.On_TouchUp += OnTouchEnd;
		EasyTouch.On_Swipe += OnTouchMove;
#endif

		if (LocalUser.Current.TotalStar - m_lastStar > 10)
		{
			m_isNumAnimating = true;
			m_numAnimationTime = 0;
			m_numAnimationStartStar = m_lastStar;
			m_starAnimMoreThan10.gameObject.SetActive(true);
		}
		else
		{
			ShowStar((LocalUser.Current.TotalStar - m_lastStar));
		}

		m_rebirthBtn.isEnabled = true;
		m_introduceBtn.isEnabled = true;
		m_wateringBtn.isEnabled = true;
		RefreshWateringCount();
	}

	public override void OnHide()
	{
		base.OnHide();

		MapController.Instance.OpenFog(true, false);

		GlobalVars.CurAppFlow = TAppFlow.Map;

		GlobalVars.BackToMap();

#if USEEASYTOUCH
		EasyTouch.On_TouchStart -= OnTouchBegin;
		EasyTouch.On_TouchUp -= OnTouchEnd;
		EasyTouch.On_Swipe -= OnTouchMove;
#endif

		for (int i = 0; i < m_starAnims.Count; i++)
		{
			m_starAnims[i].gameObject.SetActive(false);
		}

		DB.SetInt("UITreeLastStar", LocalUser.Current.TotalStar);
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		m_timeDelta += Time.deltaTime;
		if (m_timeDelta > 1)
		{
			m_tree.UpdateTime();

			int sec = (int)m_timeDelta;
			m_timeDelta -= sec;
		}

		if (m_isAccelerate)
		{
			TreeMove(m_treeSpeed * Time.deltaTime);

			if (m_treeSpeed > 0)
			{
				m_treeSpeed -= Time.deltaTime * 2000;
				if (m_treeSpeed < 0)
				{
					m_isAccelerate = false;
				}
			}
			else
			{
				m_treeSpeed += Time.deltaTime * 2000;
				if (m_treeSpeed > 0)
				{
					m_isAccelerate = false;
				}
			}
		}

		if (m_isNumAnimating)
		{
			float animationTime = 1.4f;
			float num = (LocalUser.Current.TotalStar - m_numAnimationStartStar) * m_numAnimationTime / animationTime;
			m_lastStar = (int)num + m_numAnimationStartStar;
			if (m_lastStar > LocalUser.Current.TotalStar)
			{
				m_lastStar = LocalUser.Current.TotalStar;
			}
			RefreshStar();
			m_numAnimationTime += Time.deltaTime;
			if(m_numAnimationTime > animationTime)
			{
				m_isNumAnimating = false;
				DB.SetInt("UITreeLastStar", LocalUser.Current.TotalStar);
			}
		}
	}

	TreeLayer CreateTreeBody(int layer)
	{
		GameObject treeBody = GameObject.Instantiate(m_treeBody.gameObject) as GameObject;
		treeBody.SetActive(true);
		treeBody.transform.parent = m_treeBody.parent;
		treeBody.transform.localPosition = new Vector3(0, BodyHeight * layer);
		treeBody.transform.localScale = Vector3.one;
		TreeLayer t = m_tree.AddLayer(treeBody.transform);
		return t;
	}

	public void RefreshReward(int layer, int leaf, int index)
	{
		m_tree.treeLayers[layer].RefreshReward(leaf, index);
	}

	void GrowBody()
	{
		if (m_layer + 1 >= TreeManager.Singleton.TreeRewards.Count)
		{
			//最后一层
			m_isAnimating = false;
			m_layer++;
			return;
		}

		m_treeTop.gameObject.SetActive(false);
		TreeLayer t = CreateTreeBody(m_layer + 1);
		t.leavesEffectTrans[0].gameObject.SetActive(false);
		t.leavesEffectTrans[1].gameObject.SetActive(false);
		GameObject treeBody = t.layerTrans.gameObject;
		m_tree.treeLayers[m_layer + 1].SetRewardVisible(false);
		for (int i = 0; i < m_treeBody.childCount; i++)
		{
			treeBody.transform.GetChild(i).gameObject.SetActive(false);
		}
		SkeletonAnimation anim = treeBody.transform.FindChild<SkeletonAnimation>("TreeBodyAni");
		anim.gameObject.SetActive(true);
		anim.Skeleton.SetToSetupPose();
		anim.state.ClearTrack(0);
		anim.state.SetAnimation(0, "Grow", false);
		anim.Update();

		Timer.AddDelayFunc(1, delegate
			{
				ShowBody(treeBody, anim);
			});
	}

	void ShowBody(GameObject treeBody, SkeletonAnimation anim)
	{

		for (int i = 0; i < m_treeBody.childCount; i++)
		{
			treeBody.transform.GetChild(i).gameObject.SetActive(true);
		}
		m_treeTop.LocalPositionY(BodyHeight * (m_layer + 1));
		m_treeTop.gameObject.SetActive(true);

		anim.Skeleton.SetToSetupPose();
		anim.state.ClearTrack(0);
		anim.state.SetAnimation(0, "Body", false);
		anim.Update();
		m_tree.treeLayers[m_layer + 1].SetRewardVisible(true);
		m_layer++;

		RefreshLeafVisible();
		RefreshStar();
		RefreshPointer();

		m_isAnimating = false;
	}

	void OnCloseBtn()
	{
		if (m_isAnimating)
		{
			return;
		}
		if (m_isRebirthState)
		{
			m_rebirthMask.gameObject.SetActive(false);
			m_isRebirthState = false;
			RefreshLeafVisible(false);
			SetRebirthButtonState(false);
			m_closeBtn.normalSprite = "Close1";
			m_rebirthBtn.isEnabled = true;
			m_introduceBtn.isEnabled = true;
			m_wateringBtn.isEnabled = true;
		}
		else
		{
			HideWindow(true);
		}
	}

	void OnRebornBtn()
	{
		if (m_isRebirthState)
		{
			return;
		}

		m_rebirthMask.gameObject.SetActive(true);
		m_isRebirthState = true;
		RefreshLeafVisible(true);
		SetRebirthButtonState(true);
		m_closeBtn.normalSprite = "Close2";

		m_rebirthBtn.isEnabled = false;
		m_introduceBtn.isEnabled = false;
		m_wateringBtn.isEnabled = false;
	}

	void OnWateringBtn()
	{
		LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UITreeWatering>());
	}

	void OnIntroduceBtn()
	{
		LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UITreeIntro>());
	}

	public void Rebirth(int layer, int leaf)
	{
		TreeLayer t = m_tree.treeLayers[layer];
		t.GrowLeaf(leaf);
		OnCloseBtn();
		t.DestroyEffect(leaf, "LeafLight");
		t.DestroyEffect(leaf, "BranchLight");
	}

	public void RefreshTime()
	{
		for (int i = 0; i < m_tree.treeLayers.Count; i++)
		{
			m_tree.treeLayers[i].RefreshTime();
		}
	}

	public void RefreshLeafVisible(bool isRebirth = false)
	{
		for (int i = 0; i < m_layer && i < TreeManager.Singleton.TreeRewards.Count; i++)
		{
			TreeLayer t = m_tree.treeLayers[i];

			int state = TreeManager.Singleton.GetTreeSelectedState(i);
			if (state == 0)
			{
				t.SetLeafVisible(0, true);
				if (!TreeManager.Singleton.GetTreeRebirth(i))
				{
					t.SetLeafVisible(1, isRebirth);
				}
			}
			else
			{
				t.SetLeafVisible(1, true);
				if (!TreeManager.Singleton.GetTreeRebirth(i))
				{
					t.SetLeafVisible(0, isRebirth);
				}
			}
			t.RefreshLeafLight(isRebirth);
		}

		if (m_layer >= TreeManager.Singleton.TreeRewards.Count)
		{
			return;
		}

		if (isRebirth)
		{
			m_tree.treeLayers[m_layer].SetLeafLight(0, false);
			m_tree.treeLayers[m_layer].SetLeafLight(1, false);
		}
		else
		{
			m_tree.treeLayers[m_layer].RefreshLeafLight(isRebirth);
			bool b = TreeManager.Singleton.IsEnoughStar(m_layer);
			m_tree.treeLayers[m_layer].SetLeafVisible(0, b);
			m_tree.treeLayers[m_layer].SetLeafVisible(1, b);
		}
	}

	private void RefreshStar()
	{
		int star = (m_layer + 1) * 50;
		if (LocalUser.Current.TotalStar >= star)
		{
			m_star.text = string.Format("[0d7305]{0}[-][000000]/{1}[-]", m_lastStar, star);
		}
		else
		{
			m_star.text = string.Format("[C84817FF]{0}[-][000000]/{1}[-]", m_lastStar, star);
		}

	}

	private void ShowIntro(Transform trans, int reward)
	{
		m_intro.gameObject.SetActive(true);
		m_intro.transform.position = trans.position;
		UILabel label = m_intro.FindChild<UILabel>("Intro");
		label.text = Localization.Get("TreeFunctionIntro" + reward);
	}

	private void HideIntro()
	{
		m_intro.gameObject.SetActive(false);
	}

	public void SetTreeVisible(bool b)
	{
		this.mUIObject.SetActive(b);
		if (!b)
		{
			m_starAnimMoreThan10.gameObject.SetActive(false);

		}
	}

	void DisablePointer()
	{
		m_pointer1.gameObject.SetActive(false);
		m_pointer2.gameObject.SetActive(false);
		m_pointerWartering.gameObject.SetActive(false);
	}

	public void RefreshPointer()
	{
		DisablePointer();

		if (FtueManager.Instance.CurrentFtue != null && !FtueManager.Instance.CurrentFtue.finished)
		{
			return;
		}

		if (m_layer >= TreeManager.Singleton.TreeRewards.Count)
		{
			return;
		}
		if (TreeManager.Singleton.IsEnoughStar(m_layer))
		{
			m_pointer1.gameObject.SetActive(true);
			m_pointer2.gameObject.SetActive(true);
			m_pointer1.transform.position = m_tree.treeLayers[m_layer].leaf[0].transform.position;
			m_pointer2.transform.position = m_tree.treeLayers[m_layer].leaf[1].transform.position;
		}
		else
		{
			int beginLeaf;
			int layer = TreeManager.Singleton.GetMinCanGetRewardLayer(out beginLeaf);
			if (layer >= 0 && layer < m_tree.treeLayers.Count)
			{
				m_pointer1.gameObject.SetActive(true);
				m_pointer1.transform.position = m_tree.treeLayers[layer].rewardButtons[beginLeaf, 0].transform.position;
			}
			else
			{
				if (TreeManager.Singleton.FreeWateringCount > 0)
				{
					m_pointerWartering.gameObject.SetActive(true);
				}
			}
		}
	}

	void SetRebirthButtonState(bool isRebirth)
	{
		if (isRebirth)
		{
			for (int i = 0; i < m_layer && i < TreeManager.Singleton.TreeRewards.Count; i++)
			{
				TreeLayer t = m_tree.treeLayers[i];
				int state = TreeManager.Singleton.GetTreeSelectedState(i);
				t.growButtons[state].gameObject.SetActive(false);
				if (state == 0)
				{
					t.growButtons[1].gameObject.SetActive(!TreeManager.Singleton.GetTreeRebirth(i));
				}
				else
				{
					t.growButtons[0].gameObject.SetActive(!TreeManager.Singleton.GetTreeRebirth(i));
				}
			}

			if (m_layer < TreeManager.Singleton.TreeRewards.Count)
			{
				m_tree.treeLayers[m_layer].growButtons[0].gameObject.SetActive(false);
				m_tree.treeLayers[m_layer].growButtons[1].gameObject.SetActive(false);
			}

		}
		else
		{
			for (int i = 0; i <= m_layer && i < TreeManager.Singleton.TreeRewards.Count; i++)
			{
				TreeLayer t = m_tree.treeLayers[i];
				t.growButtons[0].gameObject.SetActive(false);
				t.growButtons[1].gameObject.SetActive(false);
			}

			if (m_layer < TreeManager.Singleton.TreeRewards.Count)
			{
				m_tree.treeLayers[m_layer].growButtons[0].gameObject.SetActive(true);
				m_tree.treeLayers[m_layer].growButtons[1].gameObject.SetActive(true);
			}


		}
	}

#if USEEASYTOUCH
	public void OnTouchMove(Gesture ges)
	{
		TreeMove(ges.deltaPosition.y);
		m_treeSpeed = ges.deltaPosition.y / Time.deltaTime;
	}

	public void OnTouchBegin(Gesture ges)
	{
		HideIntro();
		m_isAccelerate = false;
	}

	public void OnTouchEnd(Gesture ges)
	{
		m_isAccelerate = true;
	}
#endif

	private void TreeMove(float y)
	{
		m_treeOffset += y * 1;
		if (m_treeOffset < -(m_layer * 150 - 350))
		{
			m_treeOffset = -(m_layer * 150 - 350);
		}
		if (m_treeOffset > 0)
		{
			m_treeOffset = 0;
		}
		m_treeBoard.LocalPositionY(m_treeOffset);
		m_treeBG.LocalPositionY(160 + m_treeOffset * 0.5f);
	}


	public static void SetFunctionIcon(UISprite icon, TreeManager.TreeFunction treeFunction)
	{
		if((treeFunction.type == TreeManager.TreeFunctionType.GetItem) ||
				(treeFunction.type == TreeManager.TreeFunctionType.TimedItem))
		{
			GameRewards.RewardValue reward = treeFunction.rewards.Items[0];
			if (reward.Type == GameRewardType.Gold)
			{
				icon.spriteName = "Coin";
			}
			else if (reward.Type == GameRewardType.PetPoint)
			{
				icon.spriteName = "Item_Pet";
			}
			else
			{
				icon.spriteName = reward.ItemId.ToString();
			}
		}
		else
			if ((treeFunction.type == TreeManager.TreeFunctionType.PlusScore) ||
					(treeFunction.type == TreeManager.TreeFunctionType.PlusColorScore))
			{
				icon.spriteName = treeFunction.type.ToString() + treeFunction.param[0];
			}
			else
			{
				icon.spriteName = treeFunction.type.ToString();
			}
	}

	void ShowStar(int num)
	{
		if (num <= 0)
		{
			DB.SetInt("UITreeLastStar", LocalUser.Current.TotalStar);
			return;
		}
		if (!this.Visible)
		{
			return;
		}

		ShowStar(m_starAnims[num % m_starAnims.Count]);
		Timer.AddDelayFunc(0.2f, delegate
			{
				m_lastStar++;
				RefreshStar();
				ShowStar(num - 1);
			});
	}

	void ShowStar(Animation anim)
	{
		anim.gameObject.SetActive(true);
		int angle = UnityEngine.Random.Range(0, 360);
		anim.transform.parent.localRotation = Quaternion.Euler(0, 0, angle);
		string starflyStr = "starfly1";
		anim[starflyStr].time = 0;
		anim.Sample();
		anim.Play(starflyStr);
		Timer.AddDelayFunc(0.5f, delegate
			{
				anim.gameObject.SetActive(false);
			});
	}

	public void RefreshWateringCount()
	{
		if (TreeManager.Singleton.FreeWateringCount > 0)
		{
			m_wateringCount.gameObject.SetActive(true);
			m_wateringCount.SetNumberRapid(TreeManager.Singleton.FreeWateringCount);
		}
		else
		{
			m_wateringCount.gameObject.SetActive(false);
		}
	}
}
