using System;
using UnityEngine;

/// <summary>
/// Tells that a newer version of the game is out and leads to it (GameEnviroment.AppUrl). Without
/// a forced update ("ForceUpdate" in DB) it can be closed, and it shows once a day at most.
/// </summary>
public class UINewVersion : UIWindow
{
    private UILabel m_versionText;
    private int m_newVersion;
    private int m_oldVersion;

    public override void OnCreate()
    {
        base.OnCreate();
        m_versionText = GetChildComponent<UILabel>("VersionText");
        AddChildComponentMouseClick("UpdateBtn", OnUpdateClicked);
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            AudioController.Play("Button");
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
    }

    /// <summary>
    /// The version out (newVersion) and the one running (oldVersion), as client version numbers.
    /// </summary>
    public void SetNewVersion(int newVersion, int oldVersion)
    {
        m_newVersion = newVersion;
        m_oldVersion = oldVersion;
    }

    public override void OnShow()
    {
        base.OnShow();
        m_versionText.text = string.Format(Localization.Get("UINewVersionText"), m_newVersion, m_oldVersion);
        GetChildComponent<UIButton>("CloseBtn").gameObject.SetActive(DB.GetInt("ForceUpdate") <= 0);
        DB.SetInt("LastShowNewVersionDay", DateTime.Today.DayOfYear);
    }

    private void OnUpdateClicked()
    {
        AudioController.Play("Button");
        Application.OpenURL(GameEnviroment.Instance.AppUrl);
    }
}
