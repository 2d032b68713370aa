/*
 * Lets the player pick one of eight avatar buttons and type a 3 to 8 character name, then saves
 * the head locally and sends head and name to the cloud login manager. OnCreate finds the widgets,
 * wires the input, OK, cancel and avatar clicks, and clones one template avatar into a two-by-four
 * grid stored in m_heads. OnShow preselects the saved head and fills in the name. SetHead keeps
 * exactly one avatar marked and records its 1-based number in m_headNum, and checkInput gates the
 * OK click. EntryUI is set by whoever opens the window and decides where CloseWindow returns after
 * a successful save.
 */
using GA = GameAnalyticsSDK.GameAnalytics;
using UnityEngine;
using System.Linq;

public class UIChangeName : UIWindow
{
    /// <summary>
    /// Chooses what CloseWindow does after a save; m_entryUI defaults to ChallengeList.
    /// </summary>
    public enum Entry
    {
        UserInfo,
        ChallengeList,
    }

    private UISprite m_headImg;
    /// <summary>
    /// Filled in OnCreate by the grid loop; its eight slots match the two rows of four avatars, and
    /// a head's number is its position here plus one.
    /// </summary>
    private UIButton[] m_heads = new UIButton[8];
    private UIInput m_nameTxt;
    /// <summary>
    /// 1-based number of the selected avatar, written by SetHead and saved as LocalHead on OK.
    /// </summary>
    private int m_headNum;
    private UIButton m_okBt;
    private UIButton m_socialLoginBtn;
    private UILabel m_messageLabel;
    private Entry m_entryUI = Entry.ChallengeList;

    private Transform m_uploadImage;

	public override void OnCreate()
    {
        base.OnCreate();

		m_nameTxt = GetChildComponent<UIInput>("NameTxt");
		m_headImg = GetChildComponent<UISprite>("HeadImg");
		m_okBt = GetChildComponent<UIButton>("OKBtn");
        m_messageLabel = GetChildComponent<UILabel>("MessageLabel");
        m_socialLoginBtn = GetChildComponent<UIButton>("SocialLoginBtn");

        // The upload marker on the big head is hidden in offline mode, matching the HeadImg click,
        // which does nothing offline.
        m_uploadImage = m_headImg.transform.FindChild("UploadImage");
        m_uploadImage.gameObject.SetActive(!GameEnviroment.Instance.OffLineMode);

        UIToolkits.AddChildComponentMouseClick(m_socialLoginBtn.gameObject, delegate()
        {
            OnSocialBtnClick();
        });

        // Re-validates on every edit: lengths 3 to 8 inclusive enable OK and show the hint text,
        // and any other length disables OK and shows the count message.
        EventDelegate.Set(m_nameTxt.onChange, delegate()
        {
            m_nameTxt.enabled = true;
            if (m_nameTxt.value.Length >= 3 && m_nameTxt.value.Length <= 8)
            {
                m_okBt.isEnabled = true;
                m_messageLabel.text = Localization.Get("ChangeNameHint");
            }
            else
            {
                m_okBt.isEnabled = false;
                m_messageLabel.text = Localization.Get("ChangeNameCount");
            }
        });

        AddChildComponentMouseClick("OKBtn", delegate()
        {
            // The name is read before checkInput, which may clear the field; on any rejection the
            // handler returns before the name is used.
            string name = m_nameTxt.value;
            if (!checkInput()) return;
            m_okBt.isEnabled = false;
            // The chosen head is stored locally and in DB before any cloud call, so it is kept
            // even when neither cloud change reports success.
            LocalUser.Current.LocalHead = m_headNum.ToString();
            DB.SetString("LocalHead", LocalUser.Current.LocalHead);
            
            bool hasChanged = false;
            bool result = false;

            // ChangeHead and ChangeName both run every time; hasChanged is true if either returns
            // true, and only then is user data uploaded, once.
            result = CloudLoginManager.Instance.ChangeHead(LocalUser.Current.LocalHead.ToString());
            if (result)
                hasChanged = true;

            result = CloudLoginManager.Instance.ChangeName(name);
            if (result)
                hasChanged = true;

			if(hasChanged)
            	CloudLoginManager.Instance.UploadUserData();
			m_nameTxt.value = string.Empty;
			m_okBt.isEnabled = true;

            if(GameEnviroment.Instance.EnableGA)
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChangeName:NameChanged");
            CloseWindow();
        });

        AddChildComponentMouseClick("CancelBtn", delegate()
        {
            OnBack();
        });

        AddChildComponentMouseClick("HeadImg", delegate()
        {
            // The head picker opens only when logged in to the cloud and not offline; otherwise
            // the click is ignored.
            if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
                return;

			if(GameEnviroment.Instance.OffLineMode)
				return;

            UIWindowManager.Singleton.GetUIWindow<UIChangeHead>().ShowWindow();
        });
    
        //load avatar
        Transform trans = GetChildComponent<Transform>("Head1");
        UIAtlas atlas = trans.Find("Bg").GetComponent<UISprite>().atlas;

        int count = 0;
        // Two rows of four: slot = y*4 + j, shifted 70 units right per column and 80 down per row;
        // e.g. y=1, j=2 gives slot 6, sprite Head7, at x+140, y-80.
        for (int y = 0; y < 2; y++)
        {
            for (int j = 0; j < 4; j++)
            {
                GameObject head = null;
                if (y == 0 && j == 0)
                {
                    head = trans.gameObject;
                }
                else
                {
                    head = GameObject.Instantiate(trans.gameObject) as GameObject;
                    head.transform.parent = trans.parent;
                    head.transform.localScale = trans.localScale;
                    head.transform.localPosition = trans.localPosition;
                    head.transform.LocalPositionX(trans.localPosition.x + 70 * j);
                    head.transform.LocalPositionY(trans.localPosition.y - 80 * y);
                }
                m_heads[count] = head.GetComponent<UIButton>();
                // sprite_name is declared inside the loop, so each click handler captures its own
                // name.
                string sprite_name = "Head" + (count + 1);
                m_heads[count].normalSprite = sprite_name;
                UIToolkits.AddChildComponentMouseClick(m_heads[count].gameObject, delegate()
                {
                    AudioController.Play("Button");
                    UIButton head2 = UIButton.current;
                    // Selection changes only if the sprite exists in the atlas; OK is then enabled
                    // if the current name already has 3 to 8 characters, but it is never disabled
                    // here.
                    if (atlas.GetSprite(sprite_name) != null)
                    {
                        SetHead(head2, System.Array.IndexOf(m_heads, head2) + 1);
                    }

                    if (m_nameTxt.value.Length >= 3 && m_nameTxt.value.Length <= 8)
                    {
                        m_okBt.isEnabled = true;
                    }
                });

                count++;
            }
        }
    }


    private void OnSocialBtnClick()
    {
        // With no network a notice shows for 1.5 seconds and nothing else happens; otherwise the
        // popup is closed and the social login starts 0.4 seconds later.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InGameNoticeManager.Instance.AddNotice(Localization.Get("NoticeNeedInternet"), 1.5f);
            return;
        }

        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();


        Timer.AddDelayFunc(0.4f, () =>
          {
              SocialLoginManager.Instance.Login(null, null, -1);
          });

    }
    public void OnBack()
    {
        // Back first closes an open head picker above this window; only a second back closes the
        // popup itself and logs the cancel event.
        if (UIWindowManager.Singleton.IsVisible<UIChangeHead>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIChangeHead>().HideWindow(true);
            return;
        }

        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        if(GameEnviroment.Instance.EnableGA)
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:CancelChangeName");
    }

    public override void OnShow()
    {
        base.OnShow();
        if (GameEnviroment.Instance.EnableGA)
        {
            // The PlayerPrefs key makes the show event fire only while that key is absent, so it
            // is logged the first time and not on later showings.
            if (!PlayerPrefs.HasKey("HasShowChangeName"))
            {
                //设计事件 显示name界面
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChangeName:ShowChangeName");
                PlayerPrefs.SetInt("HasShowChangeName", 1);
            }
		}
		
        // Only a single-character LocalHead is parsed; values outside 1..8, or longer strings such
        // as "12", fall back to head 1. E.g. "3" selects m_heads[2].
        int index = 0;
        if (LocalUser.Current.LocalHead.Length == 1)
        {
            index = LocalUser.Current.LocalHead.ToInt();
        }
        if (index > 0 && index <= m_heads.Count())
        {
            SetHead(m_heads[index - 1], index);
        }
        else
        {
            SetHead(m_heads[0], 1);
        }

        m_nameTxt.value = LocalUser.Current.DisplayName;		
		m_nameTxt.isSelected = true;
        m_messageLabel.text = Localization.Get("ChangeNameHint");

        // Names containing "user" in any letter case are cleared so the player must type a new
        // one; here OK is enabled for any non-empty name, and the length is checked again on
        // click.
        if (m_nameTxt.value.ToLower().IndexOf("user") > -1)
        {
            m_nameTxt.value = string.Empty;
        }
        if (m_nameTxt.value.Length > 0)
        {
            m_okBt.isEnabled = true;
        }
        else
        {
            m_okBt.isEnabled = false;
        }

        m_socialLoginBtn.gameObject.SetActive(true);
        SocialLoginManager.Instance.RefreshLoginBtn(m_socialLoginBtn.gameObject);

    }

    private void CloseWindow()
    {
        AudioController.Play("UIClose");

        // UserInfo reopens the user info window through LoginState; ChallengeList just closes the
        // popup.
        switch (m_entryUI)
        {
            case Entry.UserInfo:
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIUserInfo>());
                break;
            case Entry.ChallengeList:
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                break;
        }
    }

    public Entry EntryUI
    {
        get { return m_entryUI; }
        set { m_entryUI = value; }
    }

    /// <summary>
    /// Re-enables every avatar and hides every selected marker, then disables and marks only
    /// currHead, so the current choice cannot be clicked again. m_headNum comes from the button's
    /// position in m_heads, and the big head shows that button's sprite.
    /// </summary>
    private void SetHead(UIButton currHead, int index)
    {
        for (int i = 0; i < m_heads.Length; i++)
        {
            var btn = m_heads[i];
            btn.isEnabled = true;
            UIToolkits.FindComponent<UISprite>(btn.transform, "selected").gameObject.SetActive(false);
        }
        currHead.isEnabled = false;

		m_headNum = System.Array.IndexOf(m_heads,currHead) + 1;
        m_headImg.spriteName = currHead.normalSprite;

        UIToolkits.FindComponent<UISprite>(currHead.transform, "selected").gameObject.SetActive(true);
        
    }

    /// <summary>
    /// Checks run in order: length 3 to 8, then the word filter, then the "user" rule; the last two
    /// also clear the field. Each failure disables OK, sets its own message and returns false.
    /// </summary>
    private bool checkInput()
    {
		if (m_nameTxt.value.Length < 3 || m_nameTxt.value.Length > 8)
        {
			m_okBt.isEnabled = false;
			m_messageLabel.text = Localization.Get("ChangeNameCount");
			return false;
        }
        // 非法
        if (FilterWord.Instance.IsIllegal(m_nameTxt.value))
        {
			m_nameTxt.value = string.Empty;
			m_messageLabel.text = Localization.Get("ChangeNameForbid");
			m_okBt.isEnabled = false;
            return false;
        }

        if (m_nameTxt.value.ToLower().IndexOf("user") > -1)
        {
			m_nameTxt.value = string.Empty;
			m_messageLabel.text = Localization.Get("ChangeNameNoDefault");
			m_okBt.isEnabled = false;
			return false;
        }
		return true;
    }
}
