using System;
using UnityEngine;

/// <summary>Where the sign-in to a social network (Facebook, WeChat, QQ) is.</summary>
public enum SocialLoginState
{
    UnLogin,
    Logining,
    Logined,
}

/// <summary>
/// Signs the player in to a social network. Social sign-in is not available to this build: each
/// attempt is refused (on the next Update, or when the game comes back to the front).
/// </summary>
public class SocialLoginManager
{
    /// <summary>DB key of the network the player last signed in to.</summary>
    private const string PlatformKey = "SocialLoginPlatform";
    private static readonly string[] s_platformNames = { "Facebook", "WeChat", "QQ" };

    private static SocialLoginManager s_instance;

    private SocialLoginState m_state = SocialLoginState.UnLogin;
    private int m_platform;
    private Action m_onFailed;
    private bool m_pausedWhileLogining;

    public static void Init()
    {
        s_instance = new SocialLoginManager();
    }

    public static SocialLoginManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                Init();
            }
            return s_instance;
        }
    }

    public SocialLoginState CurrentLoginState
    {
        get { return m_state; }
    }

    /// <summary>Whether a social network sign-in is kept from an earlier run.</summary>
    public bool HasLogined()
    {
        return DB.HasKey(PlatformKey);
    }

    /// <summary>
    /// Starts a sign-in to the network (0 Facebook, 1 WeChat, 2 QQ; below 0 the one used last).
    /// It is refused, so onFailed runs and onSuccess never does.
    /// </summary>
    public void Login(Action onSuccess, Action onFailed, int platform)
    {
        if (m_state == SocialLoginState.Logining)
        {
            return;
        }
        m_platform = platform >= 0 ? platform : DB.GetInt(PlatformKey);
        m_onFailed = onFailed;
        m_state = SocialLoginState.Logining;
    }

    /// <summary>Signs out of the social network: the kept sign-in is forgotten.</summary>
    public void Logout()
    {
        Debug.Log("[Social] signed out");
        m_state = SocialLoginState.UnLogin;
        m_onFailed = null;
        DB.DeleteKey(PlatformKey);
    }

    public void Update()
    {
        if (m_state == SocialLoginState.Logining)
        {
            Refuse();
        }
    }

    /// <summary>A network's sign-in page takes the game to the back; note that it left mid sign-in.</summary>
    public void OnPause()
    {
        m_pausedWhileLogining = m_state == SocialLoginState.Logining;
    }

    /// <summary>Back from the network's page: a sign-in still waiting ends now.</summary>
    public void OnResume()
    {
        if (m_pausedWhileLogining && m_state == SocialLoginState.Logining)
        {
            Refuse();
        }
        m_pausedWhileLogining = false;
    }

    private void Refuse()
    {
        string name = m_platform >= 0 && m_platform < s_platformNames.Length ? s_platformNames[m_platform] : m_platform.ToString();
        Debug.Log("[Social] sign-in to " + name + " refused: social sign-in is not available");
        m_state = SocialLoginState.UnLogin;
        DB.DeleteKey(PlatformKey);
        Action onFailed = m_onFailed;
        m_onFailed = null;
        if (onFailed != null)
        {
            onFailed();
        }
    }

    /// <summary>The sign-in button can't be pressed while a sign-in runs, and hides once signed in.</summary>
    public void RefreshLoginBtn(GameObject btn)
    {
        btn.GetComponent<UIButton>().isEnabled = m_state != SocialLoginState.Logining;
        btn.SetActive(!HasLogined());
    }
}
