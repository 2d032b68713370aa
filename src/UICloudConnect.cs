/*
 * Shows a top-anchored cloud connection indicator that reacts to login state changes and upload
 * results. OnCreate subscribes to CloudLoginManager and wires the indicator as a retry button, and
 * ShowWifiState opens the window in a connecting or saving look. m_displayTime is shared by all
 * paths: a non-zero start time makes OnUpdate hide the window after more than one second, while
 * zero keeps it open, as after a failed login. OnUpdate also hides the indicator during normal,
 * challenge and riddle play.
 */
using UnityEngine;

public class UICloudConnect : UIWindow
{
    private TweenAlpha m_connecting;
    private UISprite m_state;
    private BoxCollider m_reconnectBtn;
    private Transform m_connectLbl;

    private float m_displayTime = 0;

    /// <summary>
    /// Makes the login analytics event fire only for the first success or failure seen by this
    /// instance.
    /// </summary>
    private bool m_firstTry = true;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        CloudLoginManager.Instance.OnLoginStateChange += Instance_OnLoginStateChange;

        m_connecting = GetChildComponent<TweenAlpha>("CloudState");
        m_state = GetChildComponent<UISprite>("CloudState");
        m_reconnectBtn = GetChildComponent<BoxCollider>("CloudLoading");
        m_connectLbl = GetChildComponent<Transform>("ConnectLbl");

        AddChildComponentMouseClick("CloudLoading", delegate()
        {
            // Retry disables the button until the next failure re-enables it; ShowWifiState then
            // reactivates the sprite in its connecting look before the login is retried.
            m_reconnectBtn.enabled = false;
            m_state.gameObject.SetActive(false);
            ShowWifiState();
            CloudLoginManager.Instance.RetryAutoLogin();
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        
    }

    void Instance_OnLoginStateChange(KiiLoginState state)
    {
        // Events that arrive while the window is hidden are ignored, so the indicator does not
        // change until it is shown again.
        if (!Visible)
            return;

        if (state == KiiLoginState.LoginSuccess)
        {
            if (GameEnviroment.Instance.EnableGA && m_firstTry)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Login To Kii Suc");
                m_firstTry = false;
            }

            // Stops the pulsing tween and shows the connected sprite; the start time makes the
            // window hide itself about a second later.
            m_connecting.enabled = false;
            m_state.alpha = 255;

            m_state.spriteName = "pic-netindicater-connected";
            m_displayTime = Timer.GetSysTimeSinceStartUp();
        }

        if (state == KiiLoginState.LoginFailed)
        {
            if (GameEnviroment.Instance.EnableGA && m_firstTry)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Login To Kii Failed");
                m_firstTry = false;
            }

            m_connecting.enabled = false;
            m_state.alpha = 255;

            m_state.spriteName = "pic-netindicater-savefailed";
            m_reconnectBtn.enabled = true;
            // Zero keeps the failure icon up until the player retries; the connect label appears
            // only outside normal, challenge and riddle play.
            m_displayTime = 0;

            if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal && GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
            {
                m_connectLbl.gameObject.SetActive(true);
            }
            else
            {
                m_connectLbl.gameObject.SetActive(false);
            }
        }
    }

    public void ShowWifiState()
    {
        if (GameEnviroment.Instance.OffLineMode)
            return;

        ShowWindow();

        m_state.gameObject.SetActive(true);
        // Resets the timer so the window stays open until a login or upload result sets a new
        // start time.
        m_displayTime = 0;
        m_connecting.enabled = true;
        m_connectLbl.gameObject.SetActive(false);
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            m_state.spriteName = "pic-netindicater-connecting";
        }
        else
        {
            m_state.spriteName = "pic-netindicater-save";
        }
    }

    public void UploadSuccess()
    {
        m_state.spriteName = "pic-netindicater-save";
        m_displayTime = Timer.GetSysTimeSinceStartUp();
    }
    public void UploadFailed()
    {
        m_state.spriteName = "pic-netindicater-savefailed";
        m_displayTime= Timer.GetSysTimeSinceStartUp();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Checked every frame: in the three game modes both sprite and label are hidden whatever
        // the login state, and outside them the sprite is forced on only while not logged in.
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
	    {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                m_state.gameObject.SetActive(false);
                m_connectLbl.gameObject.SetActive(false);
            }
            else
            {
                m_state.gameObject.SetActive(true);                
            }
        }
        else
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                m_state.gameObject.SetActive(false);
                m_connectLbl.gameObject.SetActive(false);
            }
        }


        // Example: a start time of 10.0 hides the window on the first frame after 11.0.
        if (m_displayTime > 0 && Timer.GetSysTimeSinceStartUp() - m_displayTime > 1)
        {
            HideWindow(true);
        }
    }

    public override void OnHide()
    {
        base.OnHide();
    }
}
