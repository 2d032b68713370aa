/*
 * Drives one animated Spine character in the game header, from its creation through walking,
 * sitting, idling and the victory or failure animations. Create loads the prefab for the animal
 * type, instantiates it under the given parent (twice for Morse, whose second copy only plays a
 * victory overlay) and wraps it. SetMoveOut, SetMoveToWait and SetMoveToCollect set a target and a
 * goal state. The per-frame Update then slides the parent leftward until it arrives and acts on
 * that goal. PlayAnim turns a requested state into a Spine animation name. Spine events come back
 * through Animation_Event, which chains follow-up animations and notifies listeners through
 * OnStateEnd.
 */
using System;
using UnityEngine;
using System.Linq;
using Spine;
using Object = UnityEngine.Object;
using Spine.Unity;


public class GameHeadNormalCharacter
{
    /// <summary>
    /// The lowercased member name is used as the Spine animation name, so "walk1" for Walk1. The
    /// exceptions are Victory, whose name depends on the animal, and Failed, which plays "failed".
    /// </summary>
    public enum CharacterAnimState
    {
        None = 0,
        Idle1 = 1,
        Idle2 = 2,
        Walk1 = 3,
        Walk2 = 4,//出去
        Walk3 = 5,//力量出场的小动物
        Victory = 6,//胜利
        Failed = 7,//失败
        Sit = 8,//坐下
        Exit = 9,
        SitMid = 10, //sit坐下 播放一半 齿轮方块摆动
        FlyTag = 11,
    };

    public enum UICharacterState
    {
        None,
        Walk,
        Sit,
        PlayingFinished,
        Finished,
        WalkToWaitPoint,
        FinishedWalk
    };

    public enum NormalAnimType
    {
        Monkey,
        Mouse, //老鼠
        Rabbit, //兔子
        Pig,
        Morse,  //海象   
        Magic, //变相
    };
    /// <summary>
    /// Movement and outcome lifecycle. The Set* methods choose a MOVE_* state, Update turns it into
    /// OUT, COLLECTING or WAITING on arrival, and PlayAnim sets VICTROY or FAILED.
    /// </summary>
    enum ItemState
    {
        NONE,
        MOVE_TO_COLLECT,
        MOVE_OUT,
        MOVE_TO_WAIT,
        WAITING,
        COLLECTING,
        OUT,
        VICTROY,
        FAILED
    }

    /// <summary>
    /// Local x units per second. Update subtracts entranceSpeed * Time.deltaTime from the parent's
    /// local x each frame.
    /// </summary>
    public float entranceSpeed = 600.0f;
    private CharacterAnimState m_animationState;




    private Vector3 moveTo;

    private ItemState m_state = ItemState.NONE;
    private SkeletonAnimation m_animation;
    private SkeletonAnimation m_animation2;
    public TweenPosition downOrUpAnim;
    public Transform spineAnimTrans;
    /// <summary>
    /// The parent transform passed to Create. Update moves it, and it is deactivated when the
    /// character leaves.
    /// </summary>
    public Transform trans;

    public Transform parent;
    public int OrderIndex;

    /// <summary>
    /// Only the main skeleton's Spine events are subscribed. The second skeleton stays disabled
    /// until PlayAnim starts the Morse victory overlay on it.
    /// </summary>
    private GameHeadNormalCharacter(SkeletonAnimation anim, NormalAnimType animtype, TBlockColor color, SkeletonAnimation anim2)
    {
        m_state = ItemState.NONE;
        m_animation = anim;
        m_animation2 = anim2;
        if (m_animation2 != null)
        {
            m_animation2.enabled = false;
        }
        m_animation.state.Event += Animation_Event;
        m_collectColor = color;
        m_animType = animtype;
    }

    public event System.Action<GameHeadNormalCharacter, CharacterAnimState> OnStateEnd;
    public event Action<int, float> OnPassCardPoint;

    /// <summary>
    /// For Morse a second copy is created at the same position, so the victory overlay lines up
    /// with the main skeleton.
    /// </summary>
    public static GameHeadNormalCharacter Create(NormalAnimType animtype, TBlockColor color, Vector3 initPos, Transform copytoParent, int orderindex)
    {
        SkeletonAnimation copyNormalModelAnimation = GetCopy(animtype, initPos, copytoParent);
        SkeletonAnimation copyNormalModelAnimation2 = null;
        if (animtype == NormalAnimType.Morse)
        {
            copyNormalModelAnimation2 = GetCopy(animtype, initPos, copytoParent);
        }
        GameHeadNormalCharacter obj = new GameHeadNormalCharacter(copyNormalModelAnimation, animtype, color, copyNormalModelAnimation2);
        obj.OrderIndex = orderindex;
        obj.trans = copytoParent;
        obj.downOrUpAnim = copyNormalModelAnimation.GetComponent<TweenPosition>();
        obj.spineAnimTrans = copyNormalModelAnimation.transform;
        return obj;
    }
    /// <summary>
    /// The clone first takes the prefab's own parent, scale and position. When copytoParent is
    /// given, it is re-parented and placed at pigInitPos in that parent's local space.
    /// </summary>
    static SkeletonAnimation GetCopy(NormalAnimType animtype, Vector3 pigInitPos, Transform copytoParent)
    {
        GameObject go = null;
        switch (animtype)
        {
            case NormalAnimType.Monkey:
                go = Resources.Load("UIPerfab/GameHeadMonkey") as GameObject;
                break;
            case NormalAnimType.Rabbit:
                go = Resources.Load("UIPerfab/GameHeadRabbit") as GameObject;
                break;
            case NormalAnimType.Mouse:
                go = Resources.Load("UIPerfab/GameHeadMouse") as GameObject;
                break;
            case NormalAnimType.Morse:
                go = Resources.Load("UIPerfab/GameHeadMorse") as GameObject;
                break;
            case NormalAnimType.Pig:
                go = Resources.Load("UIPerfab/GameHeadPig") as GameObject;
                break;
            case NormalAnimType.Magic:
                go = Resources.Load("UIPerfab/GameHeadMagic") as GameObject;
                break;
        }
        var temp = Object.Instantiate(go);
        temp.transform.name = animtype.ToString();
        temp.transform.parent = go.transform.parent;
        temp.transform.localScale = go.transform.localScale;
        temp.transform.localPosition = go.transform.localPosition;
        if (copytoParent != null)
        {
            temp.transform.parent = copytoParent;
            temp.transform.localScale = go.transform.localScale;
            temp.transform.localPosition = pigInitPos;
        }
        var animation = temp.GetComponent<SkeletonAnimation>();
        return animation;
    }

    public bool IsPlayedFailed()
    {
        return m_state == ItemState.FAILED;
    }

    /// <summary>
    /// Events are acted on only when their integer payload is 1. Most branches queue the next
    /// animation before telling OnStateEnd listeners which state finished.
    /// </summary>
    void Animation_Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        string eventName = e.Data.name;
        //下蹲动作结束，回默认动作，通知角色可以开始走，执行移动方块
        if (eventName == "idle1end" && e.Int == 1)
        {
            // PlayAnim returns early if Idle1 is already current, so the looping idle is not
            // restarted.
            PlayAnim(CharacterAnimState.Idle1);
            if (OnStateEnd != null)
                OnStateEnd(this, CharacterAnimState.Idle1);
        }
        else if (eventName == "sitmid" && e.Int == 1)
        {
            if (OnStateEnd != null)
                OnStateEnd(this, CharacterAnimState.SitMid);
            //方块摆动还在坐下动画期间 游戏阻塞
            if (GameLogic.Singleton.IsMoveAble())
            {
                // Pulses the blocks that match this character's collect color, but only while
                // GameLogic reports that moves are allowed.
                GameLogic.Singleton.PlayScaleBlockByColor(m_collectColor);
            }
        }
        else if (eventName == "flytag" && e.Int == 1)
        {
            if (OnStateEnd != null)
            {
                OnStateEnd(this, CharacterAnimState.FlyTag);
            }
        }
        //等待动作事件结束，继续为下次等待做准备
        else if (eventName == "idle2end" && e.Int == 1)
        {
            PlayAnim(CharacterAnimState.Idle2);
            if (OnStateEnd != null)
                OnStateEnd(this, CharacterAnimState.Idle2);

        }
        //坐下动作事件结束，播放默认
        else if (eventName == "sitend" && e.Int == 1)
        {
            PlayAnim(CharacterAnimState.Idle1);
            if (OnStateEnd != null)
                OnStateEnd(this, CharacterAnimState.Sit);

        }
        //离开动作事件到达移出点，通知角色可以消失
        else if (eventName == "walk2end" && e.Int == 1)
        {
            // Sends the character off to the left by one screen width with index -1. SetMoveOut
            // also starts Walk1, so Update carries it off and hides it on arrival.
            if (m_animType != NormalAnimType.Magic)
                SetMoveOut(new Vector3(-BaseApplication.BaseSingleton.Width, 0, 0), -1);
            else
            {
                //变相做退出方向的动画，变相做隐藏处理
                Timer.AddDelayFunc(0.5f, () =>
                {
                    trans.gameObject.SetActive(false);
                });

            }
            if (OnStateEnd != null)
                OnStateEnd(this, CharacterAnimState.Walk2);
        }
        //胜利动作，通知gamelogic表现板子（火箭）
        else if (eventName == "victory_end" && e.Int == 1)
        {
            // Magic characters never report the end of Victory.
            if (OnStateEnd != null && m_animType != NormalAnimType.Magic)
            {
                OnStateEnd(this, CharacterAnimState.Victory);
            }
        }
        //失败动作，通知gamelogic恢复游戏
        else if (eventName == "failed_end" && e.Int == 1)
        {
            if (OnStateEnd != null)
            {
                OnStateEnd(this, CharacterAnimState.Failed);
            }
        }
    }
    /// <summary>
    /// At EffectLevel 0, Idle1 disables the main skeleton so it stays frozen, and any other state
    /// re-enables it.
    /// </summary>
    public void PlayAnim(CharacterAnimState animState)
    {
        if (GameEnviroment.Instance.EffectLevel == 0)
        {
            if (animState == CharacterAnimState.Idle1)
            {
                m_animation.enabled = false;
            }
            else
            {
                m_animation.enabled = true;
            }
        }
        // Starts the Morse overlay on the second skeleton with a sortingOrder one above the main
        // one. animState stays Victory, so the main skeleton still plays "haixiangvictory" below.
        if (animState == CharacterAnimState.Victory && m_animType == NormalAnimType.Morse)//海象
        {
            m_animation2.enabled = true;
            m_animation2.Skeleton.SetToSetupPose();
            m_animation2.state.ClearTrack(0);
            m_animation2.state.SetAnimation(0, "haixiangvictory1", false);
            m_animation2.transform.GetComponent<MeshRenderer>().sortingOrder = m_animation.transform.GetComponent<MeshRenderer>().sortingOrder + 1;
        }
        else if (animState == CharacterAnimState.Victory &&
            m_animType != NormalAnimType.Monkey &&
            m_animType != NormalAnimType.Pig &&
            m_animType != NormalAnimType.Magic &&
            m_animType != NormalAnimType.Rabbit)//除猴子兵和兔子胜利动画有站起来的动作，其他均从走跳
        {
            // For Mouse, Victory becomes Walk2. Example: with VictoryFailAnimation off, the next
            // check turns it into Walk3, so "walk3" plays.
            animState = CharacterAnimState.Walk2;
        }
        if (!GameEnviroment.Instance.VictoryFailAnimation && animState == CharacterAnimState.Walk2)
        {
            if (m_animType == NormalAnimType.Monkey ||
                m_animType == NormalAnimType.Mouse ||
                m_animType == NormalAnimType.Rabbit)
            {
                animState = CharacterAnimState.Walk3;
            }
        }



        // Requesting the state that is already current does nothing. The Morse overlay above has
        // already started by this point.
        if (m_animationState == animState)
        {
            return;
        }
        m_animationState = animState;
        string animation = m_animationState.ToString().ToLower();
        if (animState == CharacterAnimState.Victory)
        {
            m_state = ItemState.VICTROY;
            switch (m_animType)
            {
                case NormalAnimType.Monkey:
                    animation = "monkeyvictory";
                    break;
                case NormalAnimType.Pig:
                    animation = "pigvictory";
                    break;
                case NormalAnimType.Morse:
                    animation = "haixiangvictory";
                    break;
                case NormalAnimType.Magic:
                    animation = "magicvictory";
                    break;
                case NormalAnimType.Rabbit:
                    animation = "rabbitvictory";
                    break;
            }
        }
        if (animState == CharacterAnimState.Failed)
        {
            // Failure only plays while the character is collecting, that is after it has sat down.
            if (m_state != ItemState.COLLECTING)
            {
                return;
            }
            m_state = ItemState.FAILED;
            animation = "failed";
        }
        bool loop = false;
        // Only the idle and walk cycles loop. The other states play once and rely on their end
        // events.
        switch (m_animationState)
        {
            case CharacterAnimState.Idle1:
            case CharacterAnimState.Idle2:
            case CharacterAnimState.Walk1:
                loop = true;
                break;
            default:
                break;
        }
        // Resetting to the setup pose and clearing track 0 keeps bones and attachments from the
        // previous animation from carrying over.
        m_animation.Skeleton.SetToSetupPose();
        m_animation.state.ClearTrack(0);
        m_animation.state.SetAnimation(0, animation, loop);
        // Swaps the hat in slot "hatg" to match the collect color. Colors that are not listed
        // leave the current hat unchanged.
        switch (m_collectColor)
        {
            case TBlockColor.Rune1:
                m_animation.Skeleton.SetAttachment("hatg", "hat");
                break;
            case TBlockColor.Rune2:
                m_animation.Skeleton.SetAttachment("hatg", "hatg2");
                break;
            case TBlockColor.Rune3:
                m_animation.Skeleton.SetAttachment("hatg", "hatg3");
                break;
            case TBlockColor.Rune4:
                m_animation.Skeleton.SetAttachment("hatg", "hatg4");
                break;
            case TBlockColor.Rune5:
                m_animation.Skeleton.SetAttachment("hatg", "hatg5");
                break;
            case TBlockColor.Rune6:
                m_animation.Skeleton.SetAttachment("hatg", "hatg6");
                break;
        }
        //直接更新spine动画表现 否则变形时有可能会滞后一帧替换图片
        m_animation.Update();
    }

    /// <summary>
    /// The state changes even when SetMoveTo returns false. In that case the walk is not restarted,
    /// because the target is the same.
    /// </summary>
    public bool SetMoveOut(Vector3 moveto, int index)
    {
        m_state = ItemState.MOVE_OUT;
        return SetMoveTo(moveto, index);
    }

    public bool SetMoveToWait(Vector3 moveto, int index)
    {
        m_state = ItemState.MOVE_TO_WAIT;
        return SetMoveTo(moveto, index);
    }



    public bool SetMoveToCollect(Vector3 moveto, int index)
    {
        m_state = ItemState.MOVE_TO_COLLECT;
        return SetMoveTo(moveto, index);
    }
    NormalAnimType m_animType;
    /// <summary>
    /// The index is always stored and later passed to OnPassCardPoint. It returns true only when
    /// the target changed and Walk1 was started.
    /// </summary>
    bool SetMoveTo(Vector3 moveto, int index)
    {
        m_characterIndex = index;
        if (moveto != moveTo)
        {
            moveTo = moveto;
            m_moveEndPos = moveto;
            PlayAnim(CharacterAnimState.Walk1);
            return true;
        }
        return false;
    }
    int m_characterIndex = 0;
    TBlockColor m_collectColor;
    Vector3 m_moveEndPos;
    /// <summary>
    /// Set only to true here, so OnPassCardPoint fires at most once for each instance.
    /// </summary>
    bool m_ismoveToCardPoint = false; //标记是否走过最后一个选择卡点

    //update方法同时负责走动动画的播放
    public void Update()
    {
        // Skips characters that are hidden, such as those that have already left.
        if (!trans.gameObject.activeSelf)
        {
            return;
        }
        if (m_animationState == CharacterAnimState.Walk1)
        {
            // The step is clamped so it never passes the target. Example: x=400, speed 600,
            // deltaTime 0.1 and target 200 give max(340, 200) = 340.
            float value = Mathf.Max(trans.localPosition.x - entranceSpeed * Time.deltaTime, moveTo.x);

            // On the frame this first triggers, the position is not updated. Movement resumes on
            // the next frame.
            if (value <= 250 && !m_ismoveToCardPoint)
            {
                //到达最后倒数第二个点发出通知，大概100的距离
                m_ismoveToCardPoint = true;
                if (OnPassCardPoint != null)
                    OnPassCardPoint(m_characterIndex, entranceSpeed);

                moveTo = m_moveEndPos;
            }
            else if (value <= m_moveEndPos.x)
            {
                UI_Extensions.LocalPositionX(trans, moveTo.x);
                if (OnStateEnd != null)
                    OnStateEnd(this, CharacterAnimState.Walk1);
                switch (m_state)
                {
                    case ItemState.MOVE_OUT:
                        {
                            m_state = ItemState.OUT;
                            trans.gameObject.SetActive(false);
                        }
                        break;
                    case ItemState.MOVE_TO_COLLECT:
                        {
                            // Sitting here makes the character eligible to play Failed later.
                            AudioController.Play("CollectBird", 1, 0.7f);
                            PlayAnim(CharacterAnimState.Sit);
                            m_state = ItemState.COLLECTING;
                        }
                        break;
                    case ItemState.MOVE_TO_WAIT:
                        {
                            // At EffectLevel 0, Idle1 also freezes the skeleton, as PlayAnim
                            // disables it.
                            if (GameEnviroment.Instance.EffectLevel == 0)
                            {
                                PlayAnim(CharacterAnimState.Idle1);
                            }
                            m_state = ItemState.WAITING;
                        }
                        break;
                }
            }
            else
            {
                UI_Extensions.LocalPositionX(trans, value);
            }
        }
    }

    /// <summary>
    /// Removing each handler before adding it keeps repeated calls from registering the same
    /// delegate twice.
    /// </summary>
    public void SetStateEnd(Action<GameHeadNormalCharacter, CharacterAnimState> stateEnd, Action<int, float> passCardPoint)
    {
        OnStateEnd -= stateEnd;
        OnStateEnd += stateEnd;

        OnPassCardPoint -= passCardPoint;
        OnPassCardPoint += passCardPoint;
    }
}
