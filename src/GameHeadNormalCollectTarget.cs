/*
 * Drives one collect-target slot in the game header: a cloned character object with a
 * remaining-count label, a finished icon, fly points and its own stage-target icon. The
 * constructor clones the template, registers the count label and collect image with ScreenObjects,
 * and fills a small pool of fly images. LoadCharacter creates or reuses the character animation
 * and UnloadCharacter releases it. The stage-target icon is placed by ResetCollectTipImg or
 * FlyFormStageTarget and then sent to the character by CollectTargetFly. Items leaving the
 * character go through FlyToDestination, which borrows a pooled Animation and returns it after a
 * delay.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 收集一般物品角色
/// </summary>
public class GameHeadNormalCollectTarget
{
    public GameHeadNormalCharacter characterAnim;   //角色动画组件
    public GameHeadNormalCharacter.UICharacterState state;  //角色状态
    public UILabel num; //收集剩余数目
    public UILabel numBoader;
    /// <summary>
    /// Handle returned by ScreenObjects.Instance.Add for the count label; PlayCollectFinishAnim
    /// passes it to MoveOut.
    /// </summary>
    public int numIndex;
    public UISprite uiState;   //保护状态
    public Animation collectAnim;   //收集动画

    public UISprite uiCollectImg;  //收集头部图片
    /// <summary>
    /// Handle for uiCollectImg in ScreenObjects; the constructor and UnloadCharacter both move it
    /// out.
    /// </summary>
    public int uiCollectImgIndex;  // 图片Index
    public UISprite uiCollectFinished;  //完成目标图标
    public Transform collectImgFlyTag;  //物品飞行去角色点
    public Transform trans;
    private int m_index;    //角色编号

    private UISprite m_collectTargetImg;    //关卡目标图标
    /// <summary>
    /// Local y of the template icon, read in the constructor; the positioning methods place this
    /// slot's icon 10 units above it.
    /// </summary>
    private float m_collectImgY;
    private UISprite m_flyCollectTargetImg; //飞行效果用的头部图片， 一次性
    /// <summary>
    /// Index 0, 1 and 2 hold the left, middle and right fly points; GetFlyTargetTrans picks one
    /// from the slot's x position.
    /// </summary>
    private Transform[] m_flyTargetTrans = new Transform[3];   //飞行目标路径点
    /// <summary>
    /// Idle fly animations; starts with four clones and grows by one whenever FlyToDestination
    /// finds it empty.
    /// </summary>
    private BirzzleLinkedList<Animation> m_freeFlyTargets = new BirzzleLinkedList<Animation>();

    /// <summary>
    /// -999 means no base order is recorded; SetSort stores the first value it gets after
    /// construction or ClearSort, and ResetSort and BringToBack offset from it.
    /// </summary>
    private int m_sort = -999; 

    public bool WaittingDropEnd;    //等待下落结束
    public bool canCollect;     //可以收集

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="copyObject">复制物体</param>
    /// <param name="index">第几角色</param>
    public GameHeadNormalCollectTarget(Transform copyObject, int index, UISprite copyCollectTargetImg)
    {
        // Read before any cloning, so every slot measures from the template icon's original
        // height.
        m_collectImgY = copyCollectTargetImg.transform.localPosition.y;
        m_index = index;
        // The clone takes the template's parent, scale and local position, so it sits where the
        // template is until LoadCharacter moves it.
        var go = GameObject.Instantiate(copyObject.gameObject) as GameObject;
        go.transform.parent = copyObject.parent;
        go.transform.localScale = copyObject.localScale;

        go.transform.localPosition = copyObject.localPosition;
        go.transform.name = "Character" + index;
        go.gameObject.SetActive(true);
        trans = go.transform;
        WaittingDropEnd = false;

        m_flyTargetTrans[0] = trans.FindChild("FlyTaget");
        m_flyTargetTrans[1] = trans.FindChild("FlyTagetMiddle");
        m_flyTargetTrans[2] = trans.FindChild("FlyTagetRight");
        m_flyCollectTargetImg = trans.FindChild<UISprite>("FlyCollectTagetImg");
        // The template fly image stays hidden; it is only copied by AddFreeFlyTargets.
        m_flyCollectTargetImg.gameObject.SetActive(false);

        collectAnim = go.transform.FindComponent<Animation>("Collect");
        num = go.transform.FindComponent<UILabel>("CollectNum");
        numIndex = ScreenObjects.Instance.Add(num.transform); //添加到ScreenObject中
        numBoader = go.transform.FindComponent<UILabel>("CollectNum_boder");
        uiCollectImg = go.transform.FindComponent<UISprite>("Collect");
        uiCollectFinished = go.transform.FindComponent<UISprite>("Finished");
        uiCollectImg.name = "Collect" + index;

        uiCollectImgIndex = ScreenObjects.Instance.Add(uiCollectImg.transform); //添加到ScreenObject中
        // Registered and moved out at once, so the collect image starts off screen.
        ScreenObjects.Instance.MoveOut(uiCollectImgIndex);

        state = GameHeadNormalCharacter.UICharacterState.None;
        // The whole slot stays inactive until LoadCharacter turns it on.
        trans.gameObject.SetActive(false);

        collectImgFlyTag = go.transform.FindComponent<Transform>("FlyTag");

        // Slot 0 uses the given stage-target icon itself; later slots get a clone under the same
        // parent named with index+1, e.g. index 1 gives "NextCollect2".
        if (index > 0)
        {
            var copyUIImg = GameObject.Instantiate(copyCollectTargetImg.gameObject) as GameObject;
            copyUIImg.transform.parent = copyCollectTargetImg.transform.parent;
            copyUIImg.transform.localScale = copyCollectTargetImg.transform.localScale;
            copyUIImg.transform.localPosition = copyCollectTargetImg.transform.localPosition;
            copyUIImg.transform.name = "NextCollect" + (index+1);
            m_collectTargetImg = copyUIImg.GetComponent<UISprite>();
        }
        else
        {
            m_collectTargetImg = copyCollectTargetImg;
        }

        for (int i = 0; i < 4; i++)
        {
            AddFreeFlyTargets();
        }
    }
    /// <summary>
    /// 置于顶端
    /// </summary>
    public void BringToFront()
    {
        SetSort(-10);
    }
    /// <summary>
    /// 重置排序
    /// </summary>
    public void ResetSort()
    {
        SetSort(m_sort - 10);
    }

    /// <summary>
    /// Sets the order on every SpriteRenderer and MeshRenderer found under trans; only the first
    /// call after a clear records the base. Example: SetSort(5) first stores 5, then ResetSort
    /// applies -5 and BringToBack applies -28, while m_sort stays 5.
    /// </summary>
    public void SetSort(int sort)
    {
        var spriteSet = new List<SpriteRenderer>();
        trans.FindComponents(spriteSet);
        for (int i = 0; i < spriteSet.Count; i++)
        {
            spriteSet[i].sortingOrder = sort;
        }

        var list = new List<MeshRenderer>();
        trans.FindComponents(list);
        for (int i = 0; i < list.Count; i++)
        {
            list[i].sortingOrder = sort;
        }

        if (m_sort == -999)
        {
            m_sort = sort;
        }
    }

    /// <summary>
    /// 置于底端
    /// </summary>
    public void BringToBack()
    {
        SetSort(-33 + m_sort);
    }

    public void ClearSort()
    {
        m_sort = -999;
    }

    /// <summary>
    /// 设置层次
    /// </summary>
    /// <param name="depth"></param>
    public void SetCollectTargetImgDepth(int depth)
    {
        m_collectTargetImg.depth = depth;
    }

    /// <summary>
    /// 播放收集效果动画
    /// </summary>
    public void PlayCollectAnim()
    {
        collectAnim.Rewind();
        collectAnim.Play();
    }

    /// <summary>
    /// 播放收集角色动作
    /// </summary>
    public void PlayCollectFinishAnim()
    {
        // The count label leaves the screen so only the finished icon and its effects show.
        ScreenObjects.Instance.MoveOut(numIndex);

        uiCollectFinished.gameObject.SetActive(true);
        var scale = uiCollectFinished.GetComponent<TweenScale>();
        // Reset before PlayForward so the pop tween restarts from its beginning on each call.
        scale.ResetToBeginning();
        scale.PlayForward();
        ParticleSystem partical = uiCollectFinished.transform.FindComponent<ParticleSystem>("CollectFinish");
        partical.Play();

        // With no character loaded, only the icon, particles and sound play.
        if (characterAnim != null)
        {
            if (GameEnviroment.Instance.VictoryFailAnimation)
            {
                characterAnim.PlayAnim(GameHeadNormalCharacter.CharacterAnimState.Victory);
            }
            else
            {
                characterAnim.PlayAnim(GameHeadNormalCharacter.CharacterAnimState.Walk2);
            }
        }
        AudioController.Play("GetReward", 1, 0.3f, 0);
    }

    /// <summary>
    /// 加载角色
    /// </summary>
    public void LoadCharacter(int index, GameHeadNormalCharacter.NormalAnimType type, TBlockColor color)
    {
        state = GameHeadNormalCharacter.UICharacterState.None;
        trans.gameObject.SetActive(true);
        WaittingDropEnd = false;
        // Each load starts the slot at local y -320.
        trans.LocalPositionY(-320);

        // The character is built once per load cycle; UnloadCharacter sets it to null, so the next
        // load creates a fresh one, while a reused one only has its spine transform re-zeroed.
        if (characterAnim == null)
        {
            characterAnim = GameHeadNormalCharacter.Create(type, color, Vector3.zero, trans, index);
        }
        else
        {
            characterAnim.spineAnimTrans.localPosition = Vector3.zero;
        }

        // With 3 display collects: index 2 is shown and collectable, index 3 is shown but
        // canCollect is left unchanged, index 4 is hidden.
        if (index <= GlobalVars.CurStageData.DisplayCollects.Count)
        {
            characterAnim.trans.gameObject.SetActive(true);
            if (index < GlobalVars.CurStageData.DisplayCollects.Count)
                canCollect = true;
        }
        else
        {
            characterAnim.trans.gameObject.SetActive(false);
        }
        // The character starts at x equal to the application width, y 4.
        characterAnim.trans.localPosition = new Vector3(BaseApplication.BaseSingleton.Width, 4, 0);
        uiCollectImg.spriteName = "Collectccard" + TypeExtend.ToInt(color);
        SetBoarderColor(numBoader, color);
    }

    /// <summary>
    /// Shared by other callers through the static form; several colors map to the same value, and a
    /// color not listed leaves the label's color unchanged.
    /// </summary>
    public static void SetBoarderColor(UILabel numBoader, TBlockColor color)
    {
        switch (color)
        {
            case TBlockColor.Flower:
                numBoader.color = NGUIMath.IntToColor(-392801281);
                break;
            case TBlockColor.Nut:
                numBoader.color = NGUIMath.IntToColor(-1301003521);
                break;

            case TBlockColor.Rune1:
            case TBlockColor.Red:
                numBoader.color = NGUIMath.IntToColor(-82241025);
                break;
            case TBlockColor.Rune2:
            case TBlockColor.Yellow:
                numBoader.color = NGUIMath.IntToColor(-392801281);
                break;
            case TBlockColor.Rune3:
            case TBlockColor.White:
                numBoader.color = NGUIMath.IntToColor(-289896193);
                break;
            case TBlockColor.Rune4:
            case TBlockColor.Blue:
                numBoader.color = NGUIMath.IntToColor(1284964351);
                break;
            case TBlockColor.Rune5:
            case TBlockColor.Pink:
                numBoader.color = NGUIMath.IntToColor(-10630401);
                break;
            case TBlockColor.Rune6:
            case TBlockColor.Purple:
                numBoader.color = NGUIMath.IntToColor(-392801281);
                break;
        }
    }

    /// <summary>
    /// 设置角色状态
    /// </summary>
    /// <param name="stateEnd"></param>
    public void SetStateEnd(System.Action<GameHeadNormalCharacter, GameHeadNormalCharacter.CharacterAnimState> stateEnd, System.Action<int, float> passCardPoint)
    {
        // Needs a loaded character; before LoadCharacter or after UnloadCharacter, characterAnim
        // is null and this throws NullReferenceException.
        characterAnim.SetStateEnd(stateEnd, passCardPoint);
    }

    public void UnloadCharacter()
    {
        // Runs even when no character is loaded, so the collect image always ends off screen.
        ScreenObjects.Instance.MoveOut(uiCollectImgIndex);
        if (characterAnim != null)
        {
            if (characterAnim.spineAnimTrans != null)
            {
                // Only the spine object is destroyed; the slot object itself is kept for the next
                // LoadCharacter.
                GameObject.Destroy(characterAnim.spineAnimTrans.gameObject);
            }
            characterAnim = null;
            canCollect = false;
            state = GameHeadNormalCharacter.UICharacterState.None;
            // Clears the base order so the next SetSort records a new one.
            ClearSort();
        }
    }

    /// <summary>
    /// 重置关卡目标图标
    /// </summary>
    /// <param name="depthindex">层次</param>
    /// <param name="starx">参考起始点</param>
    /// <param name="progressPos">起始飛行位置</param>
    public void ResetCollectTipImg(int depthindex, int starx, Vector3 progressPos)
    {
        m_collectTargetImg.alpha = 1;
        TweenPosition tweenPos = m_collectTargetImg.GetComponent<TweenPosition>();
        TweenScale tweenScale = m_collectTargetImg.GetComponent<TweenScale>();
        TweenAlpha tweenAlpha = m_collectTargetImg.GetComponent<TweenAlpha>();
        // 设置初始值
        m_collectTargetImg.transform.localScale = new Vector3(0.8f,0.8f,0.8f);
        tweenPos.worldSpace = true;
        // Tweens are stopped so none of them moves or fades the icon while it is being placed.
        tweenPos.enabled = false;
        tweenAlpha.enabled = false;
        tweenScale.enabled = false;
        tweenPos.duration = 0.3f;
        m_collectTargetImg.gameObject.SetActive(true);
        // The world position sets the plane from progressPos, then local x and y are overwritten;
        // e.g. starx 280 with m_index 2 gives local x 290.
        m_collectTargetImg.transform.position = new Vector3(progressPos.x, progressPos.y);
        m_collectTargetImg.transform.LocalPositionX(starx + 5 * m_index);
        m_collectTargetImg.transform.LocalPositionY(m_collectImgY + 10);
        // Captured in world space to match worldSpace = true, as the starting point for
        // CollectTargetFly.
        tweenPos.from = m_collectTargetImg.transform.position;
        // The sprite comes from this slot's entry in CollectTargets, with the "-s" suffix added.
        m_collectTargetImg.spriteName = "Collectccard" + TypeExtend.ToInt(GameLogic.Singleton.PlayingStageData.CollectTargets[m_index].BlockColor) + "-s";
        m_collectTargetImg.MakePixelPerfect();
        m_collectTargetImg.depth = depthindex;
    }

    /// <summary>
    /// 从关卡目标区域飞出
    /// </summary>
    /// <param name="starty">他出发的y轴位置</param>
    /// <param name="flyEnd">结束回掉事件</param>
    public void FlyFormStageTarget(float starty, System.Action flyEnd)
    {
        // The row start moves left 5 units per target; with 3 targets startx is 275, so slot 1
        // lands at x 280.
        int startx = 290 - GameLogic.Singleton.PlayingStageData.CollectTargets.Count * 5;
        TweenPosition tweenPos = m_collectTargetImg.GetComponent<TweenPosition>();
        Vector3 from = new Vector3(5 * m_index, starty, 0);
        Vector3 to = new Vector3(startx + 5 * m_index, m_collectImgY + 10, 0);
        m_collectTargetImg.transform.localPosition = from;
        // Local space here, because from and to are local positions, unlike ResetCollectTipImg.
        tweenPos.worldSpace = false;
        tweenPos.from = from;
        tweenPos.to = to;
        tweenPos.enabled = true;
        tweenPos.duration = 0.5f;
        tweenPos.ResetToBeginning();
        tweenPos.PlayForward();
        m_collectTargetImg.alpha = 1;
        m_collectTargetImg.gameObject.SetActive(true);
        // EventDelegate.Set replaces the finish handlers; with a null flyEnd the earlier handlers
        // stay in place.
        if (flyEnd != null)
        {
            EventDelegate.Set(tweenPos.onFinished, () => 
                {
                    flyEnd();
                });
        }
    }

    /// <summary>
    /// 设置目标图片显示
    /// </summary>
    /// <param name="b"></param>
    public void SetCollectTargetImgActive(bool b)
    {
        m_collectTargetImg.gameObject.SetActive(b);
    }

    /// <summary>
    /// 目标图片飞行
    /// </summary>
    public void CollectTargetFly()
    {
        TweenPosition tweenPos = m_collectTargetImg.GetComponent<TweenPosition>();
        TweenScale tweenScale = m_collectTargetImg.GetComponent<TweenScale>();
        TweenAlpha tweenAlpha = m_collectTargetImg.GetComponent<TweenAlpha>();
        // Only the end point is set here; from keeps what ResetCollectTipImg or FlyFormStageTarget
        // last set, so one of them should run first.
        tweenPos.to = collectImgFlyTag.position;
        tweenPos.ResetToBeginning();
        tweenAlpha.ResetToBeginning();
        tweenScale.ResetToBeginning();
        tweenScale.PlayForward();
        tweenAlpha.PlayForward();
        tweenPos.PlayForward();
        tweenPos.enabled = true;
        tweenScale.enabled = true;
        tweenAlpha.enabled = true;
        // Clearing drops any flyEnd handler from FlyFormStageTarget; this flight just hides the
        // icon when it arrives.
        tweenPos.onFinished.Clear();
        EventDelegate.Set(tweenPos.onFinished, () =>
        {
            m_collectTargetImg.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// 添加空闲飞行图片对象
    /// </summary>
    private void AddFreeFlyTargets()
    {
        // The clone copies the inactive template, so it starts hidden until FlyToDestination
        // activates it.
        GameObject go = GameObject.Instantiate(m_flyCollectTargetImg.gameObject) as GameObject;
        go.transform.parent = m_flyCollectTargetImg.transform.parent;
        go.transform.localPosition = m_flyCollectTargetImg.transform.localPosition;
        go.transform.localScale = Vector3.one;
        m_freeFlyTargets.AddLast(go.GetComponent<Animation>());
    }

    /// <summary>
    /// 从角色身上飞出物品
    /// </summary>
    /// <param name="collectindex">角色收集目标计数</param>
    /// <param name="spriteName">收集目标图片名字</param>
    public void FlyToDestination(int collectindex, string spriteName)
    {
        // If every pooled image is in flight, one more is made rather than waiting.
        if (m_freeFlyTargets.Count == 0)
        {
            AddFreeFlyTargets();
        }

        // The pool is a free list: the head item is taken out here and returned by AddLast when its
        // delay ends, so a second call within 0.32 s gets another object.
        var ani = m_freeFlyTargets.First;   //拿出第一个可用图片对象
        m_freeFlyTargets.RemoveFirst();
        ani.GetComponent<UISprite>().spriteName = spriteName;   
        ani.gameObject.SetActive(true);
        Vector3 localpos = trans.localPosition;
        // The clip side follows the slot's x: below -50 left, above 50 right, otherwise middle;
        // e.g. x 0 plays the middle clip and x 120 the right one.
        if (localpos.x < -50)
        {
            ani.clip = ani.GetClip("CollectTargetFly"); //左边角色目标飞行动画
        }
        else if (trans.localPosition.x > 50)
        {
            ani.clip = ani.GetClip("CollectTargetFlyright"); //右边角色目标飞行动画
        }
        else
        {
            ani.clip = ani.GetClip("CollectTargetFlymiddle"); // 正中间角色目标飞行动画
        }
        ani.Rewind();
        ani.Play();

        // After 0.32 s the sound, the header collect animation for collectindex and the target
        // display update run, then the image is hidden and returned to the pool.
        Timer.AddDelayFunc(0.32f, () =>
        {
            GamePool.Instance.PlaySoundNextFrame("CollectAnyTarget");
            UIWindowManager.Singleton.GetUIWindow<UIGameHeadNormal>().PlayNormalCollectAnim(collectindex);
            GameHead.Instance.DisplayTarget();

            ani.gameObject.SetActive(false);
            m_freeFlyTargets.AddLast(ani);
        });

    }

    /// <summary>
    /// 获取飞行目标点位置
    /// </summary>
    /// <returns></returns>
    public Transform GetFlyTargetTrans()
    {
        // Uses the same ±50 limits as FlyToDestination, so the point matches the clip side; e.g. x
        // -200 returns the left point.
        Vector3 localpos = trans.localPosition;
        if (localpos.x < -50)
        {
            return m_flyTargetTrans[0];
        }
        else if (trans.localPosition.x > 50)
        {
            return m_flyTargetTrans[2];
        }
        else
        {
            return m_flyTargetTrans[1];
        }
    }
}
