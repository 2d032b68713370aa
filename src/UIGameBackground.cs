/*
 * Full-screen game background that picks its texture and top strip from the playing stage's type,
 * and can shift them and fade them darker or lighter.
 */
using UnityEngine;

public class UIGameBackground : UIWindow
{

    public UITexture bg;
    /// <summary>
    /// 头像UI
    /// </summary>
    public UISprite top;

    /// <summary>
    /// 用于动画变暗和变亮
    /// </summary>
    UITweener dark;
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }
    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }
    public override void OnCreate()
    {
        base.OnCreate();
        bg = GetChildComponent<UITexture>("Background");
        top = GetChildComponent<UISprite>("BackgroundTop");
        dark = bg.GetComponent<UITweener>();
    }

    public override void OnShow()
    {
        base.OnShow();
        Refresh();
    }

    public void Refresh()
    {
        // The stage type number picks the asset names, for example type 1 loads
        // SingleImage/GameBackground1 with top sprite GameTopBg1.
        int type = (int)GameLogic.Singleton.PlayingStageData.GetStageType();

        string bgStr = string.Empty;
        // Extra stages reuse background 0 and top strip 2 rather than their own type number.
        if (type == (int)StageType.STAGETYPE_EXTRA)
        {
            //SingleImage / GameBackground0
            bgStr = "GameBackground0";
            top.spriteName = "GameTopBg" + 2;
        }
        else
        {
            bgStr = "GameBackground" + type;
            top.spriteName = "GameTopBg" + type;
        }

        bg.mainTexture = Resources.Load("SingleImage/" + bgStr) as Texture; ;
    }

    public void ShowGameBackground()
    {
        this.ShowWindow();
    }

    /// <summary>
    /// The top strip sits at -y and the background 30 units above it, for example y = 100 puts them
    /// at -100 and -70.
    /// </summary>
    public void SetSplitPos(float y)
    {
        top.transform.localPosition = new Vector3(0, -y, 0);
        bg.transform.localPosition = new Vector3(0, -y + 30, 0);
    }

    /// <summary>
    /// Plays the background's tweener forward, and ShowLight plays the same tweener back.
    /// </summary>
    public void ShowDark()
    {
        dark.PlayForward();
    }

    public void ShowLight()
    {
        dark.PlayReverse();
    }
}
