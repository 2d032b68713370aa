using System;

/// <summary>Steps of signing in to the social network and loading the friends from it.</summary>
public enum SocialLoginingState
{
    None,
    LoginingToSocial,
    LoginingToSocialSuc,
    GettingSocialData,
}

/// <summary>The game's social network (the Facebook button of the stage window, the challenge list).</summary>
public class Social
{
    private static Social s_instance;

    private Social()
    {
        CurrentPlatform = new SocialPlatform(0);
    }

    public static Social Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new Social();
            }
            return s_instance;
        }
    }

    public SocialPlatform CurrentPlatform { get; private set; }
}

/// <summary>
/// One social network. Its sign-in goes through SocialLoginManager, which refuses it, so the state
/// goes back to None and the callback gets false.
/// </summary>
public class SocialPlatform
{
    private readonly int m_platform;

    public SocialPlatform(int platform)
    {
        m_platform = platform;
        CurLoginState = SocialLoginingState.None;
    }

    public SocialLoginingState CurLoginState { get; private set; }

    public void LoginToSocial(Action<bool> callback)
    {
        if (CurLoginState != SocialLoginingState.None)
        {
            return;
        }
        CurLoginState = SocialLoginingState.LoginingToSocial;
        SocialLoginManager.Instance.Login(null, () =>
        {
            CurLoginState = SocialLoginingState.None;
            if (callback != null)
            {
                callback(false);
            }
        }, m_platform);
    }
}
