/*
 * Recycles CapBlock instances through a free list and defers game side effects to later Update
 * calls: queued sounds, delayed fly effects and particles, returned blocks and achievement counts.
 * Returned blocks are parked off-screen in a pending list, and each Update moves at most one of
 * them into the free list, where GetFreeCapBlock takes blocks back from the end. Achievement
 * entries also drain one per Update, while DealAllAchivementBlock and DeactiveAllSprite flush
 * their queues fully. The constructor publishes itself as Instance and fills the per-color name
 * tables, so it must run before those getters are used.
 */
using UnityEngine;
using System.Collections.Generic;

internal class GamePool
{
	/// <summary>
	/// Number of plain block colors; color values 1 to 6 map to table slots 0 to 5.
	/// </summary>
	private const int ColorNum = 6;
	/// <summary>
	/// Blocks handed back but not yet reset; DelayFreeBlocks drains them one per call.
	/// </summary>
	private BirzzleLinkedList<CapBlock> m_toFreeBlocks = new BirzzleLinkedList<CapBlock>();
	
	private BirzzleLinkedList<CapBlock> m_capBlockFreeList = new BirzzleLinkedList<CapBlock>();

    private BirzzleLinkedList<int> m_achievementPool = new BirzzleLinkedList<int> (); 

    /// <summary>
    /// Indexed by TBlockColor value and shared by every pool because it is static; the constructor
    /// marks five special colors.
    /// </summary>
    public static bool[] CanNotExchangeSpecial = new bool[15];

    private class FlyEffectWithAttractor
    {
        public int delayFrame;
        public FlyAttractor affector;
        public string name;
        public Vector2 fromPos;
        public System.Action callback;
    }

    struct Particle
    {
        public string name;
        public int x;
        public int y;
        public Transform trans;
    }

    List<string> m_playSoundNextFrame = new List<string>();
    List<FlyEffectWithAttractor> m_delayFlyEffectWithAttractor = new List<FlyEffectWithAttractor>();
    List<FlyEffectWithAttractor> m_delayFlyPartileWithAttractor = new List<FlyEffectWithAttractor>();

    BirzzleLinkedList<Particle> m_delayPartile = new BirzzleLinkedList<Particle>();

	public GamePool()
	{
		// Each construction replaces the static Instance, so the most recently built pool is the
		// one other code reaches.
		Instance = this;
		
		for(int i = 0; i < GamePool.ColorNum; i++)
		{
            m_flyBirdSpriteNames[i] = "FlyBird" + (i + 1);
            m_runeSpriteNames[i] = "Rune" + (i + 1);
            m_eatEffectNames[i] = CustomConfig.EatEffect + (i + 1);
		}

        CanNotExchangeSpecial[(int)TBlockColor.PaintBrush] = true;
        CanNotExchangeSpecial[(int)TBlockColor.ExWhirl] = true;
        CanNotExchangeSpecial[(int)TBlockColor.PowerUp] = true;
        CanNotExchangeSpecial[(int)TBlockColor.Star] = true;
        CanNotExchangeSpecial[(int)TBlockColor.Diamond] = true;
	}
	
	public static GamePool Instance{
		get;
		private set;
	}
	
	public void Update()
	{
		// Only one pending block and one achievement entry are handled per call, spreading that
		// work over frames.
		DelayFreeBlocks();
        DelayAchivementBlock();

        if (m_playSoundNextFrame.Count > 0)
        {
            for (int i = 0; i < m_playSoundNextFrame.Count; ++i)
            {
                AudioController.Play(m_playSoundNextFrame[i]);
            }
            m_playSoundNextFrame.Clear();
        }

        if (m_delayFlyEffectWithAttractor.Count > 0)
        {
            // Walks backward so RemoveAt does not shift entries not yet visited. With delayFrame
            // set to 2 when queued, the first Update lowers it to 1 and the second to 0, so the
            // effect starts on the second Update after it was added.
            for(int i = m_delayFlyEffectWithAttractor.Count - 1; i >= 0; --i)
            {
                --m_delayFlyEffectWithAttractor[i].delayFrame;
                FlyEffectWithAttractor f = m_delayFlyEffectWithAttractor[i];
                if (f.delayFrame <= 0)
                {
                    FlyEffectManager.Singleton.AddFlyEffectWithAttractor(f.affector, f.name, f.fromPos, f.callback);
                    m_delayFlyEffectWithAttractor.RemoveAt(i);
                }
            }
        }

        if (m_delayFlyPartileWithAttractor.Count > 0)
        {
            for (int i = m_delayFlyPartileWithAttractor.Count - 1; i >= 0; --i)
            {
                --m_delayFlyPartileWithAttractor[i].delayFrame;
                FlyEffectWithAttractor f = m_delayFlyPartileWithAttractor[i];
                if (f.delayFrame <= 0)
                {
                    FlyEffectManager.Singleton.AddFlyPartileWithAttractor(f.affector, f.name, f.fromPos, f.callback);
                    m_delayFlyPartileWithAttractor.RemoveAt(i);
                }
            }
        }

        if (m_delayPartile.Count > 0)
        {
            for (int i = 0; i < m_delayPartile.Count; ++i)
            {
                Particle p = m_delayPartile[i];
                FlyEffectManager.Singleton.AddPartile(p.name, string.Empty, p.x, p.y, p.trans);
            }
            m_delayPartile.Clear();
        }
	}
	
	public CapBlock GetFreeCapBlock()
	{
		// When nothing is free, one pending block is reset and moved in first; a new CapBlock is
		// created only if none is pending either.
		if(m_capBlockFreeList.Count == 0)
		{
			DelayFreeBlocks();
		}

        CapBlock block = null;
		if(m_capBlockFreeList.Count == 0)
		{
			block = new CapBlock();
			m_capBlockFreeList.AddLast(block);
		}
		

		// Takes from the end, so the most recently freed block is reused first; state, visibility,
		// eat settings and scale are restored because a free block may have been hidden by
		// DeactiveAllSprite.
		block = m_capBlockFreeList.Last;
		block.CurState = BlockState.Normal;
		if(!block.m_blockTransform.gameObject.activeSelf)
		{
			block.m_blockTransform.gameObject.SetActive(true);
		}
		
		block.PlayEatEffectImmediately = false;
		block.EatDuration = CapsConfig.Instance.EatTime;

		m_capBlockFreeList.RemoveLast();
        block.SetScale(Vector3.one);
		return block;
	}
	
	public void CheckFreeCapBlock()
	{
		// Adds ten new blocks whenever fewer than ten are free, so 3 free becomes 13.
		if(m_capBlockFreeList.Count < 10) {
            for (int i = 0; i < 10; ++i)
            {
			    CapBlock block = new CapBlock();
			    m_capBlockFreeList.AddLast(block);
            }
        }
	}
	
	public void MakeSpriteFree(CapBlock block)
	{
		m_toFreeBlocks.AddLast(block);
		// The block is parked far outside the view instead of being deactivated; its reset happens
		// later in DelayFreeBlocks.
		block.m_blockTransform.localPosition = new Vector3(100000,100000);
	}
	
	public void DeactiveAllSprite()
	{
        // Moves every pending block into the free list first, so those are hidden as well.
        FreeAllDelayBlocks();
		for(int i = 0; i < m_capBlockFreeList.Count; ++i)
		{
            m_capBlockFreeList[i].m_blockTransform.gameObject.SetActive(false);
		}
	}

    private void FreeAllDelayBlocks()
    {
        while (DelayFreeBlocks()) { }
    }
	
	/// <summary>
	/// Returns true when one block was moved, letting callers loop until the pending list is empty.
	/// </summary>
	private bool DelayFreeBlocks()
	{
		if(m_toFreeBlocks.Count > 0)
		{
			CapBlock block = m_toFreeBlocks.First;
			block.Reset();
			block.m_blockTransform.name = "BlockNull";
			m_capBlockFreeList.AddLast(block);
			
			m_toFreeBlocks.RemoveFirst();

            return true;
        }

        return false;
	}

    public void AddEatBlock(TBlockColor color)
    {
        m_achievementPool.AddLast((int)color);
    }

    public void DealAllAchivementBlock()
    {
        while (DelayAchivementBlock()) { }
    }

    private bool DelayAchivementBlock()
    {
        if (m_achievementPool.Count > 0)
        {
            // Each queued entry reports one eaten block of its color.
            ArchivementManager.Instance.AddEatBlock((TBlockColor)m_achievementPool.First, 1);
            m_achievementPool.RemoveFirst();
            return true;

        }
        return false;
    }

    string[] m_flyBirdSpriteNames = new string[ColorNum];
    public string GetFlyBirdSpriteName(TBlockColor color)
    {
        int colorIndex = (int)color;
        // Accepts only color values 1 to 6; value 3 yields "FlyBird3", and any other value gives
        // an empty string.
        if (colorIndex > 0 && colorIndex <= ColorNum)
            return m_flyBirdSpriteNames[colorIndex - 1];

        return string.Empty;
    }

    string[] m_runeSpriteNames = new string[ColorNum];
    public string GetRuneSpriteName(TBlockColor color)
    {
        int colorIndex = (int)color;
        if (colorIndex > 0 && colorIndex <= ColorNum)
            return m_runeSpriteNames[colorIndex - 1];

        return string.Empty;
    }

    string[] m_eatEffectNames = new string[ColorNum];
    /// <summary>
    /// Takes a zero-based index, unlike the color getters: index 0 returns the eat effect name
    /// ending in 1.
    /// </summary>
    public string GetEatEffectName(int i)
    {
        if (i >= 0 && i < m_eatEffectNames.Length)
        {
            return m_eatEffectNames[i];
        }

        return string.Empty;
    }

    public void PlaySoundNextFrame(string audioName)
    {
        if (!GlobalVars.UseSFX)
        {
            return;
        }

        if (string.IsNullOrEmpty(audioName))
        {
            Debug.LogError("audioName is empty");
            return;
        }

        // A name already queued is skipped, so one sound plays at most once per Update however
        // many callers ask for it.
        for (int i = 0, c = m_playSoundNextFrame.Count; i < c; ++i)
        {
            if (m_playSoundNextFrame[i].Equals(audioName))
            {
                return;
            }
        }
        m_playSoundNextFrame.Add(audioName);
    }

    public void AddFlyEffectWithAttractor(FlyAttractor affector, string name, Vector2 fromPos, System.Action callback)
    {
        FlyEffectWithAttractor f = new FlyEffectWithAttractor();
        // Two frames of delay, counted down in Update.
        f.delayFrame = 2;
        f.affector = affector;
        f.name = name;
        f.fromPos = fromPos;
        f.callback = callback;
        m_delayFlyEffectWithAttractor.Add(f);
    }

    public void AddFlyPartileWithAttractor(FlyAttractor affector, string name, Vector2 fromPos, System.Action callback)
    {
        FlyEffectWithAttractor f = new FlyEffectWithAttractor();
        f.delayFrame = 2;
        f.affector = affector;
        f.name = name;
        f.fromPos = fromPos;
        f.callback = callback;
        m_delayFlyPartileWithAttractor.Add(f);
    }

    /// <summary>
    /// Queued particles are all started on the next Update, then the queue is cleared.
    /// </summary>
    public void AddPartile(string name, int x, int y, Transform trans)
    {
        Particle p = new Particle();
        p.name = name;
        p.x = x;
        p.y = y;
        p.trans = trans;
        m_delayPartile.AddLast(p);
    }
}
