/*
 * Plays a scripted hat-delivery scene on one configured stage, once per saved key. CheckHat opens
 * the window, and OnShow starts the Spine hat animation. When it completes, FlyEnd tweens the bird
 * down to the block at (3, 4), DropEnd plays the drop and swaps in the bird-with-hat animation,
 * and BirdHatAnimFinish closes the window, runs the FTUE check and reveals the block. The static
 * instance and the two flags expose whether the scene is playing and whether it may start again.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using Animation = UnityEngine.Animation;

public class UIBirdHat : UIWindow 
{
    /// <summary>
    /// Set in OnCreate; IsVisible and Reset work through it and return or do nothing while it is
    /// null.
    /// </summary>
    static UIBirdHat instance;
    public static UIBirdHat Instance
    {
        get { return UIBirdHat.instance; }
        // The setter discards its value, so only OnCreate sets the instance.
        set {  }
    }

    Transform m_birdAnim;
    Transform m_bird;
    SkeletonAnimation m_birdHatAnim;
    SkeletonAnimation m_hatAnim;
    bool m_isVisible = false;
    /// <summary>
    /// Cleared when the scene starts and set again only by Reset, so CheckHat can't start it twice
    /// in between.
    /// </summary>
    bool m_isAvailable = true;

    public static bool IsVisible()
    {
        if (instance == null)
            return false;
        return instance.m_isVisible;
    }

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
        instance = this;
        m_birdAnim = GetChildComponent<Transform>("BirdAnim");
        m_bird = GetChildComponent<Transform>("BirdController");
        m_hatAnim = GetChildComponent<SkeletonAnimation>("HatAnim");
        m_birdHatAnim = GetChildComponent<SkeletonAnimation>("BirdHatAnim");
        m_birdHatAnim.gameObject.SetActive(false);
        // The bird uses the game zone's bird scale so it matches birds on the board.
        m_bird.transform.localScale = new Vector3(GameZone.Singleton.BirdScale, GameZone.Singleton.BirdScale, 1);

        TweenPosition tween = m_bird.GetComponent<TweenPosition>();
        // Chains the scene: the bird tween's end calls DropEnd, and the two Spine completions call
        // FlyEnd and BirdHatAnimFinish.
        EventDelegate.Set(tween.onFinished, DropEnd);
        m_hatAnim.state.Complete += new Spine.AnimationState.CompleteDelegate(FlyEnd);
        m_birdHatAnim.state.Complete += new Spine.AnimationState.CompleteDelegate(BirdHatAnimFinish);
    }

    /// <summary>
    /// Returns true only when it opened the scene: on the configured stage, with the key not yet
    /// saved, and with the window available.
    /// </summary>
    public static bool CheckHat()
    {
        if (GlobalVars.CurStageNum != CustomConfig.BirdHatLevel)
            return false;
        string key = "Level3HatShow";
        // The key is saved before the availability check, so even a refused start counts as shown.
        if (!DB.HasKey(key))
        {
            DB.SetInt(key, 1);
            UIBirdHat birdHat = UIWindowManager.Singleton.GetUIWindow<UIBirdHat>();
            if (!birdHat.m_isAvailable)
                return false;
            birdHat.ShowWindow();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Hides the block at (3, 4) on that stage while the key is unsaved, so the hat's target stays
    /// hidden until the scene reveals it.
    /// </summary>
    public static void HideHatBlock()
    {
        if (GlobalVars.CurStageNum != CustomConfig.BirdHatLevel)
            return;
        string key = "Level3HatShow";
        if (!DB.HasKey(key))
        {
            GameLogic.Singleton.GetBlock(new Position(3, 4)).SetVisible(false);
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        HudManager.Instance.HideAllItem(false);
        // Blocks a second start until Reset; also hides the drop bird and the bird-with-hat
        // animation so the hat flight plays alone.
        m_isAvailable = false;
        m_bird.gameObject.SetActive(false);
        m_birdHatAnim.gameObject.SetActive(false);
        m_birdAnim.gameObject.SetActive(true);
        TweenPosition flyTween = m_birdAnim.GetComponent<TweenPosition>();

        m_isVisible = true;
        flyTween.ResetToBeginning();
        flyTween.PlayForward();
        m_hatAnim.Skeleton.SetToSetupPose();
        m_hatAnim.state.ClearTrack(0);
        m_hatAnim.gameObject.SetActive(true);
        // Plays ftue1 once with no loop; its completion starts FlyEnd. The Update call applies the
        // first frame right away.
        m_hatAnim.state.SetAnimation(0, "ftue1", false);
        m_hatAnim.Update();
    }

    public override void OnHide()
    {
        HudManager.Instance.JustShowMainMenu();
        base.OnHide();
    }

	/// <summary>
	/// Swaps the flying hat for the bird and aims the bird tween at the target block, 10 units
	/// above its y and keeping the tween's own x and z.
	/// </summary>
	void FlyEnd(Spine.AnimationState state, int trackIndex, int loopCount) 
    {
        m_bird.gameObject.SetActive(true);
        m_bird.FindChild("Bird/Body").gameObject.SetActive(true);
        m_bird.FindChild("Bird/Face").gameObject.SetActive(true);
        m_birdAnim.gameObject.SetActive(false);
        m_hatAnim.gameObject.SetActive(false);
        CapBlock block = GameLogic.Singleton.GetBlock(new Position(3, 4));
        TweenPosition posTween = m_bird.GetComponent<TweenPosition>();
        Vector3 end = block.GetPosition();
        posTween.to = new Vector3(posTween.to.x, end.y + 10, posTween.to.z);
        posTween.ResetToBeginning();
        posTween.enabled = false;
        posTween.PlayForward();
    }

    /// <summary>
    /// Plays DropDown, and after 0.75 seconds hides the plain bird and shows the bird-with-hat
    /// animation, whose end closes the scene.
    /// </summary>
    void DropEnd()
    {
        Animation anim = m_bird.FindChild<Animation>("Bird");
        anim.Play("DropDown");
        Timer.AddDelayFunc(0.75f, () =>
            {
                m_bird.FindChild("Bird/Body").gameObject.SetActive(false);
                m_bird.FindChild("Bird/Face").gameObject.SetActive(false);
                m_birdHatAnim.gameObject.SetActive(true);
            });
    }

    void BirdHatAnimFinish(Spine.AnimationState state, int trackIndex, int loopCount) 
    {
        HideWindow(true);
        m_isVisible = false;
        // The FTUE check runs after the window starts hiding, and then the block hidden by
        // HideHatBlock is shown again if it exists.
        GameLogic.Singleton.CheckFTUE();
        var block = GameLogic.Singleton.GetBlock(new Position(3, 4));
        if (block != null)
        {
            block.SetVisible(true);
        }
    }

    /// <summary>
    /// Allows CheckHat to start the scene again; the saved key still stops it once it is set.
    /// </summary>
    public static void Reset()
    {
        if (instance != null)
        {
            instance.m_isAvailable = true;
        }
    }
}
