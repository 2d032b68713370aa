/*
 * A popup listing every unlocked stage with fewer than three stars, as buttons cloned from the
 * template "Level" child into a four-column grid. Clicking a button highlights it and enables
 * Play. Play closes the popup, and the hide callback sets the chosen stage and enters it. Clear,
 * the default hide callback, destroys the clones and empties both lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGetMoreStar : UIWindow
{
	private UIButton m_levelItem;

	private UIScrollView m_levelList;

	private UIButton m_curSelect;

	private UIButton m_playButton;

	/// <summary>
	/// -1 means nothing is selected, and OnPlay ignores clicks in that state.
	/// </summary>
	private int m_curSelectIndex;

	/// <summary>
	/// Filled in step with m_availableLevels, so index k in both lists refers to the same stage.
	/// m_availableLevels holds 1-based stage numbers.
	/// </summary>
	private List<UIButton> m_levels = new List<UIButton>();

	private List<int> m_availableLevels = new List<int>();

	public override void OnCreate()
	{
		SetHideWindowCallback(Clear);
		AddChildComponentMouseClick("CancelBtn", delegate
		{
			LoginState.Instance.ClosePopUpWindow(true, false);
		});
		AddChildComponentMouseClick("PlayBtn", OnPlay);
		m_levelList = GetChildComponent<UIScrollView>("ListLevel");
		m_playButton = GetChildComponent<UIButton>("PlayBtn");
		m_levelItem = m_levelList.transform.Find("Level").GetComponent<UIButton>();
	}

	public override void OnShow()
	{
		int num = 0;
		for (int i = 0; i < LocalUser.Current.StageAvailableCount; i++)
		{
			// Stage indexes here are 0-based.
			if (LocalUser.Current.StageStars[i] < 3)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(m_levelItem.gameObject);
				gameObject.transform.parent = m_levelItem.transform.parent;
				gameObject.transform.localPosition = m_levelItem.transform.localPosition;
				gameObject.transform.localScale = m_levelItem.transform.localScale;
				// num counts only the listed stages. The column is num % 4 at 120 units, and the
				// row is num / 4 at 200 units down; for example, num 5 lands at +120 x, -200 y.
				gameObject.transform.LocalPositionX(m_levelItem.transform.localPosition.x + (float)(num % 4 * 120));
				gameObject.transform.LocalPositionY(m_levelItem.transform.localPosition.y - (float)(num / 4 * 200));
				gameObject.SetActive(true);
				UIButton component = gameObject.GetComponent<UIButton>();
				InitItem(component, i);
				m_availableLevels.Add(i + 1);
				m_levels.Add(component);
				num++;
			}
		}
		m_curSelect = null;
		m_curSelectIndex = -1;
		m_playButton.isEnabled = false;
	}

	private void Clear()
	{
		for (int i = 0; i < m_levels.Count; i++)
		{
			UnityEngine.Object.Destroy(m_levels[i].gameObject);
		}
		m_levels.Clear();
		m_availableLevels.Clear();
	}

	private void OnPlay()
	{
		if (m_curSelectIndex != -1)
		{
			LoginState.Instance.ClosePopUpWindow(true, false);
			// The stage number is read before Clear empties the list, so this order is required.
			// The callback then puts Clear back as the hide callback for later hides.
			SetHideWindowCallback(delegate
			{
				GlobalVars.CurStageNum = m_availableLevels[m_curSelectIndex];
				HeartManager.EnterStage();
				Clear();
				SetHideWindowCallback(Clear);
				// The game is loaded only when the flow is none of normal, challenge or riddle. In
				// that case the flow is switched to normal and UsingItem is cleared.
				if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal && GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
				{
					AudioController.StopMusic();
					HudManager.Instance.HideAllItem(false);
					UILoading.ShowLoading(delegate
					{
						BaseApplication.BaseSingleton.ChangeStateNextFrame(StateEnum.Game);
						CameraEffectManager.Singleton.EndBlurRapid();
						GlobalVars.EnterGame();
					});
					GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
					GlobalVars.UsingItem = PurchasedItem.None;
				}
			});
		}
	}

	private void InitItem(UIButton button, int index)
	{
		UISprite component = button.transform.Find("LevelFrame").GetComponent<UISprite>();
		component.gameObject.SetActive(false);
		UILabel component2 = button.transform.Find("LevelTxt").GetComponent<UILabel>();
		component2.text = string.Format("{0}", index + 1);
		// The sprite name carries the star count, for example "ReplayStar2" for two stars.
		button.transform.FindChild<UISprite>("Star").spriteName = "ReplayStar" + LocalUser.Current.StageStars[index];
		// Stage types not listed here keep the template's sprite.
		StageType stageType = (StageType)CapsConfig.StageTypeArray[index];
		UISprite component3 = button.transform.GetComponent<UISprite>();
		switch (stageType)
		{
		case StageType.Boss:
			component3.spriteName = "ReplayLevelBoss";
			break;
		case StageType.Fish:
			component3.spriteName = "ReplayLevelFish";
			break;
		case StageType.Gift:
			component3.spriteName = "ReplayLevelFruit";
			break;
		case StageType.Normal:
			component3.spriteName = "ReplayLevelNormal";
			break;
		}
		button.gameObject.AddChildComponentMouseClick(delegate
		{
			if (m_curSelect != null)
			{
				// Hides the previous highlight so that only one frame shows at a time.
				m_curSelect.transform.Find("LevelFrame").gameObject.SetActive(false);
			}
			m_curSelect = button;
			// The index is looked up at click time, and it matches the button's position in
			// m_availableLevels.
			m_curSelectIndex = m_levels.IndexOf(button);
			m_curSelect.transform.Find("LevelFrame").gameObject.SetActive(true);
			m_playButton.isEnabled = true;
		});
	}
}
