/*
 * Routes in-game header calls to the header window that fits the current mode and stage type. Init
 * hides whichever header windows earlier calls left in the fields, then picks new ones. In
 * challenge mode, one UIGameHeadChallenge serves as all four header roles, alongside a rank window
 * and a challenge progress bar. Otherwise, Init picks a progress bar plus one window chosen by
 * StageType. Most other methods forward to m_curUI, so Init must run before them. The nested
 * UIGameHeadBossBase drives the boss skill icon, including a looping time-bomb sprite.
 */
using System;
using UnityEngine;

public class GameHead
{
	public abstract class UIGameHead : UIWindow
	{
		public virtual void RestAnimToIdel()
		{
		}

		public abstract void SetTableY(float y);

		public abstract void Reset();

		public virtual void FlyTarget()
		{
		}

		public abstract void DisplayTarget();

		public abstract bool PlayFailedAnim();

		public abstract void HideTable(Action callback = null);
	}

	public abstract class UIGameHeadBossBase : UIGameHead
	{
		protected bool m_isBossUseTimeBomb;

		/// <summary>
		/// Current time-bomb frame, cycling from 1 to 6.
		/// </summary>
		private int m_timeBombNum;

		private float m_bossUseTimeBombTime;

		protected TweenAlpha m_bossskillImg;

		/// <summary>
		/// Advances only when called. Each 0.4 s of accumulated deltaTime moves one frame, and the
		/// loop catches up on long frames, e.g. 0.9 s steps twice and keeps 0.1 s. Frame 6 wraps to
		/// 1.
		/// </summary>
		protected void UpdateTimeBomb()
		{
			if (m_isBossUseTimeBomb)
			{
				m_bossUseTimeBombTime += Time.deltaTime;
				while (m_bossUseTimeBombTime > 0.4f)
				{
					m_timeBombNum++;
					if (m_timeBombNum > 6)
					{
						m_timeBombNum = 1;
					}
					m_bossskillImg.GetComponent<UISprite>().spriteName = "Timebomb" + m_timeBombNum;
					m_bossUseTimeBombTime -= 0.4f;
				}
			}
		}

		public void HideSkillImg()
		{
			m_bossskillImg.gameObject.SetActive(false);
			m_isBossUseTimeBomb = false;
		}

		protected void SetBossSkillImage(StageBoss boss)
		{
			// Clearing onFinished before replaying keeps handlers from an earlier play from firing
			// for this one.
			m_bossskillImg.onFinished.Clear();
			m_bossskillImg.gameObject.SetActive(true);
			string spriteName = boss.UsePowerDown.ToString();
			int powerDown = (int)boss.UsePowerDown;
			// Power-down values 1 to 6 name a stone sprite with matching HP, e.g. 3 gives
			// "Stone3HP3". Other values use the enum name, and TimeBomb starts the frame loop at
			// Timebomb1.
			if (powerDown >= 1 && powerDown <= 6)
			{
				spriteName = "Stone" + powerDown + "HP" + powerDown;
			}
			if (boss.UsePowerDown == PowerDownEnum.TimeBomb)
			{
				spriteName = "Timebomb1";
				m_isBossUseTimeBomb = true;
				m_timeBombNum = 1;
				m_bossUseTimeBombTime = 0f;
			}
			m_bossskillImg.GetComponent<UISprite>().spriteName = spriteName;
			m_bossskillImg.ResetToBeginning();
			m_bossskillImg.PlayForward();
			m_bossskillImg.enabled = true;
		}
	}

	private IGameHeadNormal m_normal;

	private IGameHeadBoss m_boss;

	private IGameHeadFish m_fish;

	private IGameHeadFruit m_fruit;

	private IGameProgress m_progress;

	private UIGameHeadRank m_rank;

	/// <summary>
	/// Set by each constructor call, so Instance returns the most recently created GameHead.
	/// </summary>
	private static GameHead gameHead;

	private UIGameHead m_curUI;

	private StageType m_stageType;

	public IGameHeadNormal Normal => m_normal;

	public IGameHeadBoss Boss => m_boss;

	public IGameHeadFish Fish => m_fish;

	public IGameHeadFruit Fruit => m_fruit;

	public IGameProgress Progress => m_progress;

	public UIGameHeadRank Rank => m_rank;

	public static GameHead Instance => gameHead;

	public UIGameHead CurUI => m_curUI;

	public GameHead()
	{
		gameHead = this;
	}

	public void Init(StageData stageData)
	{
		GGManager.Log("GameHead Init");
		GGManager.Log("开始游戏");
		GGManager.hideBanner();
		GGManager.canShow = false;
		// Header windows chosen by a previous Init are still in the fields, so all four are hidden
		// before a new set is picked.
		if (m_boss != null)
		{
			m_boss.GetUIWindow().Visible = false;
		}
		if (m_fish != null)
		{
			m_fish.GetUIWindow().Visible = false;
		}
		if (m_fruit != null)
		{
			m_fruit.GetUIWindow().Visible = false;
		}
		if (m_normal != null)
		{
			m_normal.GetUIWindow().Visible = false;
		}
		UIWindowManager.Singleton.GetUIWindow<UIGameEndAnim>().HideWindow(bFadeActiveAnim: true);
		m_stageType = stageData.GetStageType();
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
		{
			GGManager.Log("GameHead Init2");
			m_rank = UIWindowManager.Singleton.GetUIWindow<UIGameHeadRank>();
			m_rank.Init();
			m_progress = UIWindowManager.Singleton.GetUIWindow<UIGameProgressChallenge>();
			// The same challenge window is stored under every header role, so calls through
			// Normal, Boss, Fish or Fruit all reach it.
			UIGameHeadChallenge uIWindow = UIWindowManager.Singleton.GetUIWindow<UIGameHeadChallenge>();
			m_boss = uIWindow;
			m_fish = uIWindow;
			m_fruit = uIWindow;
			m_normal = uIWindow;
			m_curUI = uIWindow;
		}
		else
		{
			GGManager.Log("GameHead Init3:" + m_stageType);
			m_progress = UIWindowManager.Singleton.GetUIWindow<UIGameProgress>();
			switch (m_stageType)
			{
			case StageType.Fish:
				m_fish = UIWindowManager.Singleton.GetUIWindow<UIGameHeadFish>();
				m_curUI = m_fish.GetUIWindow();
				break;
			case StageType.Normal:
				m_normal = UIWindowManager.Singleton.GetUIWindow<UIGameHeadNormal>();
				m_curUI = m_normal.GetUIWindow();
				break;
			case StageType.Boss:
				m_boss = UIWindowManager.Singleton.GetUIWindow<UIGameHeadBoss>();
				m_curUI = m_boss.GetUIWindow();
				break;
			case StageType.Gift:
				m_fruit = UIWindowManager.Singleton.GetUIWindow<UIGameHeadFruit>();
				m_curUI = m_fruit.GetUIWindow();
				break;
			}
		}
		m_curUI.Visible = true;
	}

	public void SetTableY(float y)
	{
		m_curUI.SetTableY(y);
	}

	public void Reset()
	{
		m_curUI.Reset();
		m_progress.Reset();
	}

	public void DisplayTarget()
	{
		m_curUI.DisplayTarget();
	}

	public void ShowWindow()
	{
		m_curUI.ShowWindow();
		m_progress.GetUIWindow().ShowWindow();
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
		{
			m_rank.ShowWindow();
		}
	}

	public void HideWindow(bool bShowEffect = true)
	{
		if (m_curUI != null)
		{
			m_curUI.HideWindow(bShowEffect);
		}
		if (m_progress.GetUIWindow() != null)
		{
			m_progress.GetUIWindow().HideWindow(true);
		}
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge && m_rank != null)
		{
			m_rank.HideWindow(true);
		}
	}

	public bool PlayFailedAnim()
	{
		return m_curUI.PlayFailedAnim();
	}

	public void Quit()
	{
		// The character is unloaded only for a normal stage, and only when a normal header was
		// ever obtained.
		if (m_stageType == StageType.Normal && m_normal != null)
		{
			m_normal.UnloadCharacter();
		}
		if (m_curUI != null)
		{
			m_curUI.HideTable();
		}
		if (m_progress != null)
		{
			m_progress.GetUIWindow().HideWindow(true);
		}
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge && m_rank != null)
		{
			m_rank.HideWindow(true);
		}
	}

	public virtual void RestAnimToIdel()
	{
		m_curUI.RestAnimToIdel();
	}

	public void FlyTarget()
	{
		m_curUI.FlyTarget();
	}
}
