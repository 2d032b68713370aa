/*
 * Builds the settings popup. It finds and caches its child widgets, hides the push, level-comment
 * and reward-code controls, and wires click handlers. The effect, music and sound handlers each
 * set a runtime flag, swap the button sprite and store 1 or 0 under a DB key. Each time the window
 * opens, OnShow sets the switch sprites and visibility from the current flags. OnUpdate keeps the
 * user ID label filled while cloud login succeeds. OnCreate must run first because OnShow and
 * OnUpdate use the fields it assigns.
 */
using UnityEngine;
using System.Security.Cryptography;
using System;
using GameAnalyticsSDK.Wrapper;

public class UISetting : UIWindow
{
    public static int HasGetRewordCodeA = 0;
    public static int HasGetRewordCodeB = 0;
    public static string HasGetRewordCodeC = string.Empty;

    /// <summary>
    /// Each list is one comma-separated string that is split again on every lookup. Entries are
    /// compared whole with ordinal, case-sensitive equality, so a code with extra spaces or
    /// lowercase letters does not match.
    /// </summary>
    private static string m_CodeTypeA = "P8N8PDN4,Z6JZ0JRR,P824XJ68,4F0R4L22,BJX22N22,8ZBHD0DL,D664HNLJ,462ZF22P,4DLRDDJ0,8BHZJH4H,XL4F0V4D,Z4RBJ6JF,6RB0RT6V,040HR806,N40F6N04,8F0BH42N,Z6BN2N68,44FRF2DN,680BNJ2V,20T04F06,08P86ZB6,0P622H82,2ZJPJNR4,28L48BZ2,BX68J280,0P8648J6,N6VXT44T,42BNV8VL,T6F2ZT2F,86L284XL,NN82X40R,0FN604L6,6H2ZRBPT,B0RHPF4P,2688P8ND,H20F22D0,B8B82RFD,8N420BJ8,6088DR04,262FNT6L,HBD2DB48,LL60JXV6,4LDTP4NN,P2266D0T,22PTZTP0,2X2VT266,D0J2R2NV,FD4Z800Z,8622RBB4,NLDLZHD4,Z0LZD26D,T022JB86,B2VV44T2,0L44ZF66,0L44ZF66,0L44ZF66,4FBJ8Z0X,P0TJVV66,P0TJVV66,P0TJVV66,4FBJ8Z0X,6BX84DXP,V22DXHD2,ZN44R666,Z0HD420T,6LZ62FHX,N00XJN4L,TD26Z0R2,484208HJ,4P84L8L6,24JHLL4B,NDRF260F,XFZFTHX0,L60T6J6R,LJB28R66,JJ0H40ZV,86262V8F,F28826P6,DXZZ0PL4,ND2002R2,2286DLZ8,BL6X862D,680BNJ2V,20T04F06,V08B88P6,2488PJ02,XB4DZR2P,NJ80JDJ2,L2B266L0,20RXZ446,6D6JD2ZZ,HB2H8V8V,8J8FF688,26RTJ2XP,H0688HZN,XT202V4V,X2084ZBZ,NFZ8J2H0,N0D0PT6H,P2XT4F22";
    private static string m_CodeTypB_1 = "0T8B246Z,PPD404D4,06T6J820,R6ZX2F88,6640X8R2,42XTDNFL,6F4BPJ20,JL0T0J22,6FDJ4BVF,2B28BLLZ";
    private static string m_CodeTypB_2 = "0248F004,B44444HZ,FZ8F64HJ,V20F4RN8,P268P4TB,6Z0N0V4R,420BB68F,X2P6NV4R,64D64DX8,04HBBR2F";
    private static string m_CodeTypC_1 = "D6NHPDT0,XH66P84H,N8H42L84,D4HXZFD0,042BZRXJ,Z2X6FLNF,044VB2T6,060L0LF4,F8VP8ZNP,4F22NR2H,0HX00L06,0L2L20B0,R220VB0V,XZFH4NB8,Z8V4TVLJ,V0P00LTX,88X684J0,D8PPR660,B004HRD0,RLT86642,80Z266JP,VF6J6V6Z,4402NZFJ,86JDFDD8,6Z28PB8V,D22TP4RB,80RDXRZN,H8H8080N,8D2RV422,NBF4R0N8,6X426B08,JZV086D8,HD2TT686,R24RN668,XZ60XPV8,B2D4X8J8,Z2V206FZ,Z48JX662,06480VNZ,TB4V46TP,JF6PZ0VJ,6D00PR4L,HD6Z4XLH,0HX86L4R,N42D62FZ,48N40TDL,0F006LVB,244J2DT4,8826RJN4,LJJ28LBD";
    private static string m_CodeTypC_2 = "0BN08D6J,NJFT4NXL,V04H8ZVP,8R66B404,6VPHZ824,8V0H2FT0,TTLNP020,L0PFH6T4,PRH0P66R,68ZT6TR6,B66860VT,0ZFJN464,X6TB2VZF,J846VFZ2,FR066088,86X04NX2,PX6FH00Z,PN6R6P0J,LR8HXTD2,VDVX6LPL,F44046T8,PFN4XF8F,LF46BV6D,V6J26048,PL20TP0N,D228B8HP,2HF8L26V,H6ND4FL8,6F844TDL,02R884ZF,Z8JNN2J6,0208RL44,4B46V2NR,L888TBVH,008DZNZ8,B8482LXR,82R2Z8LF,00ZTX26X,0062V2B6,XRZ02HJN,4640XFF2,JDF4XND4,4JX0HX60,8T62D0VJ,LRDH6XX2,DN4L6ZH2,04466DXT,2R448NLD,NPTZV22X,88P6F022";

    /// <summary>
    /// Checks the lists in the fixed order A, B1, B2, C1, C2 and returns the category of the first
    /// exact match, so a code present in two lists reports the earlier one. Null or empty input
    /// returns None before any split. Unmatched input falls through all five loops and also returns
    /// None. For example, a code listed only in m_CodeTypC_1 fails three loops before returning C1.
    /// </summary>
    private CodeType GetCodeType(string code)
    {
        if (string.IsNullOrEmpty(code))
        {
            return CodeType.None;
        }

        foreach (string item in m_CodeTypeA.Split(','))
        {
            if (item == code)
            {
                return CodeType.A;
            }
        }

        foreach (string item in m_CodeTypB_1.Split(','))
        {
            if (item == code)
            {
                return CodeType.B1;
            }
        }
        foreach (string item in m_CodeTypB_2.Split(','))
        {
            if (item == code)
            {
                return CodeType.B2;
            }
        }
        foreach (string item in m_CodeTypC_1.Split(','))
        {
            if (item == code)
            {
                return CodeType.C1;
            }
        }
        foreach (string item in m_CodeTypC_2.Split(','))
        {
            if (item == code)
            {
                return CodeType.C2;
            }
        }
        return CodeType.None;
    }

    /// <summary>
    /// None covers both empty and unrecognised input, and each other member names the list that
    /// matched.
    /// </summary>
    enum CodeType
    {
        None,
        A,
        B1,
        B2,
        C1,
        C2,
    }

    private UILabel m_userId;
    private UIInput m_rewordCodeTxt;
    private UIButton m_openPush;
    private UIButton m_rewordCodeBtn;
    private UIButton m_socialBtn;
    private UIButton m_openEffect;
    private UIButton m_musicBtn;
    private UIButton m_soundBtn;
    private UIButton m_levelCommentBtn;
    private UIButton m_userIdBtn;

    private Transform m_mobileTrans;
    private UILabel m_qqGroup;
    private UILabel m_version;

    public override void OnCreate()
    {
        base.OnCreate();
        // Most controls are looked up under Body. Music, sound, level-comment, QQ group and
        // version come from the window root through GetChildComponent.
        m_mobileTrans = GetChildComponent<Transform>("Body");
        m_mobileTrans.gameObject.SetActive(true);
        m_userId = m_mobileTrans.FindComponent<UILabel>("UserId");
        // The same child name, UserId, is queried for both a label and a button.
        m_userIdBtn = m_mobileTrans.FindComponent<UIButton>("UserId");
        m_openPush = m_mobileTrans.FindComponent<UIButton>("OpenPushBtn");
        m_openEffect = m_mobileTrans.FindComponent<UIButton>("OpenEffectBtn");
        m_rewordCodeTxt = m_mobileTrans.FindComponent<UIInput>("RewordCodeTxt");
        m_rewordCodeBtn = m_mobileTrans.FindComponent<UIButton>("RewordCodeBtn");
        m_socialBtn = m_mobileTrans.FindComponent<UIButton>("SocialLoginBtn");
        m_musicBtn = GetChildComponent<UIButton>("MusicBtn");
        m_soundBtn = GetChildComponent<UIButton>("SoundBtn");
        m_qqGroup = GetChildComponent<UILabel>("QQGroup");
        m_levelCommentBtn = GetChildComponent<UIButton>("OpenLevelCommentBtn");
        m_version = GetChildComponent<UILabel>("VersionTxt");
        m_version.text = string.Empty;

        // The push, level-comment and reward-code controls start hidden. The reward-code pair is
        // also scaled to zero, and OnShow reactivates them without restoring the scale, so they
        // stay invisible even when UseRewardCode is set.
        m_mobileTrans.FindComponent<UIButton>("OpenPushBtn").gameObject.SetActive(false);
        m_levelCommentBtn.gameObject.SetActive(false);
        m_rewordCodeBtn.gameObject.SetActive(false);
        m_rewordCodeBtn.transform.localScale = Vector3.zero;
        m_rewordCodeTxt.gameObject.SetActive(false);
        m_rewordCodeTxt.transform.localScale = Vector3.zero;

        // Logout requires a successful cloud login, and without it only a localized message box
        // appears. With cloud login but no social login, the click does nothing.
        m_mobileTrans.AddChildComponentMouseClick("SocialLoginBtn", () => 
        {
            if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
            {
                UIMessageBox.Show(Localization.Get("NeedServerAccessToLogout"), true);
                return;
            }

            if (SocialLoginManager.Instance.HasLogined())
            {
                BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UISocialLogout>());
            }
        });

        m_mobileTrans.AddChildComponentMouseClick("CloseBtn",() =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });

        // The handler inverts the current flag, so sprite, runtime flag and the stored MoreEffect
        // value always move together.
        m_mobileTrans.AddChildComponentMouseClick("OpenEffectBtn", () =>
        {
            if (GameEnviroment.Instance.UseShaderEffects)
            {
                m_openEffect.normalSprite = "SwitchOff";
                GameEnviroment.Instance.UseShaderEffects = false;
                DB.SetInt("MoreEffect", 0);
            }
            else
            {
                m_openEffect.normalSprite = "SwitchOn";
                GameEnviroment.Instance.UseShaderEffects = true;
                DB.SetInt("MoreEffect", 1);
            }
        });

        // The music state is stored under the Music key as 1 for on and 0 for off, matching the
        // other toggles.
        AddChildComponentMouseClick("MusicBtn", () =>
        {
            if (GlobalVars.UseMusic)
            {
                m_musicBtn.normalSprite = "SwitchOff";
                GlobalVars.UseMusic = false;
                DB.SetInt("Music", 0);
            }
            else
            {
                m_musicBtn.normalSprite = "SwitchOn";
                GlobalVars.UseMusic = true;
                DB.SetInt("Music", 1);
            }

            // Audio is enabled or disabled only after the flag changes. Turning music on plays the
            // map track outside normal, challenge and riddle modes, and inside those modes
            // GameLogic picks the track.
            AudioController.EnableMusic(GlobalVars.UseMusic);
            if (GlobalVars.UseMusic)
            {
                if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal && GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
                {
                    AudioController.PlayMusic("MapMusic");
                }
                else
                {
                    GameLogic.Singleton.PlayMusic();
                }
            }
        });

        // The sound toggle only updates the flag, the sprite and the stored SFX value, and makes
        // no audio call here.
        AddChildComponentMouseClick("SoundBtn", () =>
        {
            if (GlobalVars.UseSFX)
            {
                m_soundBtn.normalSprite = "SwitchOff";
                GlobalVars.UseSFX = false;
                DB.SetInt("SFX", 0);
            }
            else
            {
                m_soundBtn.normalSprite = "SwitchOn";
                GlobalVars.UseSFX = true;
                DB.SetInt("SFX", 1);
            }
        });
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // The label is rewritten only while the state is LoginSuccess, so after a logout it keeps
        // showing the last ID.
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
        {
            m_userId.text = CloudLoginManager.Instance.CurrentUser.NumberId.ToString();
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        // The effect button is deactivated here and activated again further down, once its sprite
        // reflects the stored value.
        m_openEffect.gameObject.SetActive(false);
        // UsePush is an int where only 1 means on; any other value shows SwitchOff.
        if (GlobalVars.UsePush == 1)
        {
            m_openPush.normalSprite = "SwitchOn";
        }
        else
        {
            m_openPush.normalSprite = "SwitchOff";
        }

        if (GameEnviroment.Instance.UseRewardCode)
        {
            m_rewordCodeTxt.gameObject.SetActive(true);
            m_rewordCodeBtn.gameObject.SetActive(true);
            // Clearing the input means a code typed during an earlier opening does not carry over.
            m_rewordCodeTxt.value = string.Empty;
        }
        else
        {
            m_rewordCodeTxt.gameObject.SetActive(false);
            m_rewordCodeBtn.gameObject.SetActive(false);
        }

        // The level-comment button is visible only when the game is not in offline mode.
        if (!GameEnviroment.Instance.OffLineMode)
        {
            m_levelCommentBtn.gameObject.SetActive(true);
        }
        else
        {
            m_levelCommentBtn.gameObject.SetActive(false);
        }

        m_openEffect.gameObject.SetActive(true);
        // The stored value overrides the runtime flag on every show. Any value above 0 counts as
        // on, so a stored 2 shows SwitchOn and 0 shows SwitchOff.
        GameEnviroment.Instance.UseShaderEffects = DB.GetInt("MoreEffect") > 0;
        if (!GameEnviroment.Instance.UseShaderEffects)
        {
            m_openEffect.normalSprite = "SwitchOff";
        }
        else
        {
            m_openEffect.normalSprite = "SwitchOn";
        }

        if (GlobalVars.UseMusic)
        {
            m_musicBtn.normalSprite = "SwitchOn";
        }
        else
        {
            m_musicBtn.normalSprite = "SwitchOff";
        }

        if (GlobalVars.UseSFX)
        {
            m_soundBtn.normalSprite = "SwitchOn";
        }
        else
        {
            m_soundBtn.normalSprite = "SwitchOff";
        }

        // The social button is shown only while a social login is active, which is also what its
        // click handler requires.
        if (SocialLoginManager.Instance.HasLogined())
        {
            m_socialBtn.gameObject.SetActive(true);
        }
        else
        {
            m_socialBtn.gameObject.SetActive(false);
        }

        // The level-comment sprite follows GlobalVars.UseLevelCommmet, but no click handler here
        // changes that flag.
        if (GlobalVars.UseLevelCommmet)
        {
            m_levelCommentBtn.normalSprite = "SwitchOn";
        }
        else
        {
            m_levelCommentBtn.normalSprite = "SwitchOff";
        }

        // Passing true includes inactive children, so hidden labels count toward the indices.
        // Labels 4, 8, 9 and 11 in traversal order are scaled to zero. This depends on Body
        // keeping at least twelve labels in the same hierarchy order; with fewer, the indexing
        // throws IndexOutOfRangeException.
        UILabel[] allLabel = m_mobileTrans.GetComponentsInChildren<UILabel>(true);
        allLabel[4].transform.localScale = Vector3.zero;
        allLabel[8].transform.localScale = Vector3.zero;
        allLabel[9].transform.localScale = Vector3.zero;
        allLabel[11].transform.localScale = Vector3.zero;

    }
}
