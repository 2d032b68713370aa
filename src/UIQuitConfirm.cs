/*
 * Asks whether to leave the application: confirm shows the loading screen and quits the
 * application from its callback, while cancel closes the popup through the current game state.
 */
using UnityEngine;

[UIWindow(UIWindowType.POPUP, "SubPageUI/UIQuitConfirm", UIUIInitMode.InitOnStart, UIUIMemoryMode.Reserve, UIWindowStackMode.NoStack)]
public class UIQuitConfirm : UIWindow
{
	public override void OnCreate()
	{
		base.OnCreate();
		this.AddChildComponentMouseClick("ConfirmBtn", delegate()
		{
			UILoading.ShowLoading(delegate()
			{
				Application.Quit();
			}, 0f, null);
		});
		this.AddChildComponentMouseClick("CancelBtn", delegate()
		{
			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
		});
	}

	public override void OnCloseWindow()
	{
		base.OnCloseWindow();
	}
}
