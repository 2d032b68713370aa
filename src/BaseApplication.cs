using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The app: made by the launcher (BaseAppLauncher.CreateApp), which then drives its Init, its
/// DoUpdate and DoFixedUpdate every frame, its pause and its quit, and runs its coroutines. It
/// holds the states (StateEnum), made through DoCreateState on first use, and switches between
/// them; the current one gets the frame updates. It also knows the UI's size in UI units and the
/// player's total play time.
/// </summary>
public class BaseApplication
{
    /// <summary>
    /// Older name of a state switch (see ChangeStateNextFrame): loading a stage is the game state.
    /// </summary>
    public enum GameFlowState
    {
        StageLoading = StateEnum.Game,
    }

    /// <summary>
    /// The UI is laid out for this size; a taller screen gets more height, a wider one more width.
    /// </summary>
    private const int DesignWidth = 640;
    private const int DesignHeight = 1136;

    private BaseAppLauncher m_launcher;
    private Dictionary<int, State> m_states = new Dictionary<int, State>();
    private int m_curState = -1;
    private int m_nextState = -1;
    private float m_playTimeSavedAt;

    protected float m_startAppTime;
    protected float m_playTime;

    public BaseApplication()
    {
        BaseSingleton = this;
    }

    public static BaseApplication BaseSingleton { get; private set; }

    /// <summary>
    /// Width of the screen in UI units.
    /// </summary>
    public int Width { get; private set; }

    /// <summary>
    /// Height of the screen in UI units.
    /// </summary>
    public int Height { get; private set; }

    /// <summary>
    /// True on screens wider than the design's shape (tablets).
    /// </summary>
    public bool IsWideMode { get; private set; }

    /// <summary>
    /// Scale for particles shown in the UI, whose sizes were made for the design height.
    /// </summary>
    public float Factor3D { get; private set; }

    /// <summary>
    /// The current state; null before the first ChangeState.
    /// </summary>
    public State mCurGameState { get; private set; }

    public StateEnum CurStateEnum
    {
        get { return (StateEnum)m_curState; }
    }

    /// <summary>
    /// Reads the screen's size: the design width stays and the height follows the screen, unless
    /// the screen is wider than the design, then the design height stays and the width follows.
    /// </summary>
    public void CalcWH()
    {
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;
        if (screenHeight * DesignWidth >= screenWidth * DesignHeight)
        {
            IsWideMode = false;
            Width = DesignWidth;
            Height = (int)Math.Round(DesignWidth * screenHeight / screenWidth);
        }
        else
        {
            IsWideMode = true;
            Height = DesignHeight;
            Width = (int)Math.Round(DesignHeight * screenWidth / screenHeight);
        }
        Factor3D = (float)DesignHeight / Height;
    }

    /// <summary>
    /// Called by the launcher that made the app, before Init.
    /// </summary>
    internal void SetLauncher(BaseAppLauncher launcher)
    {
        m_launcher = launcher;
    }

    /// <summary>
    /// Starts the app: the play time of this session counts from here.
    /// </summary>
    public virtual void Init()
    {
        m_startAppTime = Time.realtimeSinceStartup;
        m_playTimeSavedAt = m_startAppTime;
    }

    /// <summary>
    /// The state for the number id (a StateEnum); null for a number that has none.
    /// </summary>
    protected virtual State DoCreateState(int stateId)
    {
        return null;
    }

    /// <summary>
    /// Leaves the current state and enters the one for stateId, made on first use.
    /// </summary>
    public void ChangeState(int stateId)
    {
        m_nextState = -1;
        State state;
        if (!m_states.TryGetValue(stateId, out state))
        {
            state = DoCreateState(stateId);
            if (state == null)
            {
                Debug.LogError("[BaseApplication] no state " + stateId);
                return;
            }
            m_states.Add(stateId, state);
        }
        // The new state is current before the old one is left, so code run while leaving sees it.
        State oldState = mCurGameState;
        m_curState = stateId;
        mCurGameState = state;
        if (oldState != null)
        {
            oldState.OnExit();
        }
        state.OnEnter();
    }

    /// <summary>
    /// Changes the state at the next frame's update, so the code asking finishes first.
    /// </summary>
    public void ChangeStateNextFrame(int stateId)
    {
        m_nextState = stateId;
    }

    public void ChangeStateNextFrame(StateEnum state)
    {
        ChangeStateNextFrame((int)state);
    }

    protected virtual void DoUpdate()
    {
        if (m_nextState >= 0)
        {
            ChangeState(m_nextState);
        }
        if (mCurGameState != null)
        {
            mCurGameState.DoUpdate();
        }
    }

    protected virtual void DoFixedUpdate()
    {
        if (mCurGameState != null)
        {
            mCurGameState.DoFixedUpdate();
        }
    }

    /// <summary>
    /// The launcher's frame: DoUpdate.
    /// </summary>
    internal void Update()
    {
        DoUpdate();
    }

    /// <summary>
    /// The launcher's fixed frame: DoFixedUpdate.
    /// </summary>
    internal void FixedUpdate()
    {
        DoFixedUpdate();
    }

    /// <summary>
    /// Keeps the play time when the app goes to the background.
    /// </summary>
    public virtual void OnApplicationPause(bool bPause)
    {
        if (bPause)
        {
            SavePlayTime();
        }
    }

    /// <summary>
    /// Keeps the play time when the app quits.
    /// </summary>
    public virtual void OnApplicationQuit()
    {
        SavePlayTime();
    }

    /// <summary>
    /// Adds the time played since the last save to "PlayTime", once the first run has created it.
    /// </summary>
    private void SavePlayTime()
    {
        float now = Time.realtimeSinceStartup;
        if (DB.HasKey("PlayTime"))
        {
            DB.SetFloat("PlayTime", DB.GetFloat("PlayTime") + now - m_playTimeSavedAt);
            DB.Save();
        }
        m_playTimeSavedAt = now;
    }

    /// <summary>
    /// Seconds played over all sessions: the time saved before ("PlayTime", read while loading)
    /// and this session's.
    /// </summary>
    public int GetPlayTime()
    {
        return (int)(m_playTime + Time.realtimeSinceStartup - m_startAppTime);
    }

    public void StartCoroutine(IEnumerator routine)
    {
        m_launcher.StartCoroutine(routine);
    }

    /// <summary>
    /// Runs work at the next frame, and then done the frame after, both on the main thread, so the
    /// caller goes on at once. When work fails the error is logged and done does not run.
    /// </summary>
    public void RunAsync(Action work, Action done)
    {
        StartCoroutine(RunAsyncRoutine(work, done));
    }

    private IEnumerator RunAsyncRoutine(Action work, Action done)
    {
        yield return null;
        try
        {
            work();
        }
        catch (Exception e)
        {
            Debug.LogError("[BaseApplication] RunAsync: " + e);
            yield break;
        }
        yield return null;
        done();
    }

    protected UnityEngine.Object Instantiate(UnityEngine.Object original)
    {
        return UnityEngine.Object.Instantiate(original);
    }
}
