/*
 * Popup shown during a stage that displays the current stage number and offers to quit or go back.
 * Quitting records statistics, quits the game, schedules the retry popup 1.3 seconds later and
 * checks the quit gift bag; going back only closes the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[UIWindow(UIWindowType.POPUP, "SubPageUI/UIQuitGame", UIUIInitMode.InitOnStart, UIUIMemoryMode.ReleaseOnHide, UIWindowStackMode.Stack)]
public class UIQuitGame : UIWindow
{
	public override void OnCreate()
	{
		base.OnCreate();
		this.AddChildComponentMouseClick("QuitBtn", delegate()
		{
			// QuitStep is the configured step limit minus the playing stage's current limit, e.g.
			// 25 and 7 give 18; QuitCount rises only in normal mode.
			LocalUser.Current.GameStatistics.GetStageStatistics().QuitStep = GlobalVars.CurStageData.StepLimit - GameLogic.Singleton.PlayingStageData.StepLimit;
			if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
			{
				LocalUser.Current.GameStatistics.GetStageStatistics().QuitCount++;
			}
			GameState.Instance.QuitGame();
			Timer.AddDelayFunc(1.3f, delegate()
			{
				GameState.Instance.PopUpRetryUI(true);
			});
			UIGift.CheckQuitGiftBag("UIQuitGame");
		});
		this.AddChildComponentMouseClick("GoBackBtn", delegate()
		{
			GameState.Instance.ClosePopUpWindow(true, false);
		});
	}

	public override void OnShow()
	{
		base.OnShow();
		UILabel childComponent = base.GetChildComponent<UILabel>("LevelBoardText");
		childComponent.text = string.Format(Localization.Get("UILevel", true), GlobalVars.CurStageNum);
	}
}
