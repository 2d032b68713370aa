using GameAnalyticsSDK.Wrapper;
using Newtonsoft.Json;
using System;
using System.Linq;
using UnityEngine;

public class UIServerNotice : UIWindow
{
    private UILabel m_message;
    private NoticeItem m_notice;
    private UITexture m_noticeTexture;
    private Transform m_waitingObj;

    public override void OnCreate()
    {
        base.OnCreate();
        this.AddChildComponentMouseClick("CloseBtn", delegate
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
        this.AddChildComponentMouseClick("OKBtn", delegate
        {
            if (this.m_notice == null)
            {
                LoginState.Instance.ClosePopUpWindow(true, false);
            }
            else if (this.m_notice.OKType == "url")
            {
                Application.OpenURL(this.m_notice.OKContent);
                // After opening the link, the window stays open and shows the next unread notice
                // if one remains; otherwise it stays on this notice.
                if ((from p in CloudStore.Instance.LocalNotice
                    where !p.IsRead
                    select p).Count<NoticeItem>() > 0)
                {
                    this.ShowNotice(false);
                }
            }
            else if (this.m_notice.OKType == "ui")
            {
                if (this.m_notice.OKContent == "UIStore")
                {
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddDesignEvent("OpenShop:Notice");
                    }
                    LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
                    if ((from p in CloudStore.Instance.LocalNotice
                        where !p.IsRead
                        select p).Count<NoticeItem>() > 0)
                    {
                        this.ShowNotice(false);
                    }
                }
            }
            else if ((from p in CloudStore.Instance.LocalNotice
                where !p.IsRead
                select p).Count<NoticeItem>() > 0)
            {
                this.ShowNotice(false);
            }
            else
            {
                LoginState.Instance.ClosePopUpWindow(true, false);
            }
        });
        this.m_message = base.GetChildComponent<UILabel>("MessageLabel");
        this.m_noticeTexture = base.GetChildComponent<UITexture>("NoticePic");
        this.m_waitingObj = base.GetChildComponent<Transform>("WaittingPic");
    }

    public void ShowNotice(bool pop = true)
    {
        // While a download is still running, the call does nothing and the current notice stays on
        // screen.
        if (NetResourceManager.Singleton.IsDownloading)
        {
            return;
        }
        this.m_notice = (from p in CloudStore.Instance.LocalNotice
            where !p.IsRead
            select p).FirstOrDefault<NoticeItem>();
        // FirstOrDefault returns null when no notice is unread, so callers must make sure one
        // exists first; the click handler checks the unread count before each call with pop false.
        this.m_notice.IsRead = true;
        if (this.m_notice.DialogType == "word")
        {
            this.m_message.text = this.m_notice.DialogContent;
			if(this.m_message.gameObject.activeSelf == false) {
				this.m_message.gameObject.SetActive (true);
			}
			if(this.m_noticeTexture.gameObject.activeSelf) {
				this.m_noticeTexture.gameObject.SetActive (false);
			}
        }
        else if (this.m_notice.DialogType == "pic")
        {
			if(this.m_message.gameObject.activeSelf) {
				this.m_message.gameObject.SetActive (false);
			}
			if(this.m_waitingObj.gameObject.activeSelf == false) {
				this.m_waitingObj.gameObject.SetActive (true);
			}
           
            NetResourceManager.Singleton.LoadNetImage(this.m_noticeTexture, this.m_notice.DialogContent, delegate
            {
				if(this.m_noticeTexture.gameObject.activeSelf == false) {
					this.m_noticeTexture.gameObject.SetActive (true);
				}
				if(this.m_waitingObj.gameObject.activeSelf) {
					this.m_waitingObj.gameObject.SetActive (false);
				}
            });
        }
        // The whole notice list, including the read flag set above, is saved as gzipped JSON so
        // read state survives a restart.
        string value = ZipHelper.GZipCompressString(JsonConvert.SerializeObject(CloudStore.Instance.LocalNotice));
        DB.SetString("ServerNotice", value);
        if (pop)
        {
            LoginState.Instance.PopUpWindow(this);
        }
        // Notices with frequency 1 store today's short date under a key built from their name;
        // notices with the same name share one key.
        if (this.m_notice.Frequency == 1)
        {
            DB.SetString("ServerNotice_" + this.m_notice.Name, DateTime.Today.ToShortDateString());
        }
    }

    public override void OnShow()
    {
        base.OnShow();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }
}
