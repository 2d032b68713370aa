/*
 * Runs pooled "fly" effects, meaning sprites and particle systems that move across the game and UI
 * layers, and steps them each frame from Update. Each Add method takes a FlyEffectData from
 * GetFreeFlyEffect (a free list or a fresh clone of a template found in OnCreate), sets up
 * tweeners, attractor physics or a straight lerp, and appends it to m_effectList. Update advances
 * each entry by its EffectCase and queues finished entries; on the next Update, RemoveData
 * recycles or destroys them and then runs their callback. A separate pool keyed by resource name
 * feeds one-shot particles: AddPartileWithScale plays or schedules them, Update starts the delayed
 * ones, and FixedUpdate reclaims the stopped ones every three seconds. The constructor registers
 * the single instance and calls OnCreate, so UIWindowManager and the two NGUI roots must already
 * exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlyEffectManager
{
    /// <summary>
    /// Every effect that Update is stepping. Entries leave this list only through RemoveData, so an
    /// entry finished this frame is still counted until the next Update flushes dataToRemoveList.
    /// </summary>
    private List<FlyEffectData> m_effectList = new List<FlyEffectData>();

    /// <summary>
    /// Idle GameElemSprite entries ready for reuse. RemoveData returns only GameElemSprite entries
    /// here, and AddFreeFlySprite can prefill it; the other sprite kinds are destroyed instead of
    /// pooled.
    /// </summary>
    private List<FlyEffectData> m_freeSpriteEffectList = new List<FlyEffectData>();

    /// <summary>
    /// Idle particle entries. RemoveData moves an entry here when it still holds a particle, after
    /// sending that particle to m_freeParticleMap, so GetFreeFlyEffect must attach a fresh particle
    /// from GetAPartile when it reuses one.
    /// </summary>
    private List<FlyEffectData> m_freePartileEffectList = new List<FlyEffectData>();

    /// <summary>
    /// Set to true by the sprite attractor adds and to false by the particle attractor adds. It is
    /// public, and this class only writes it.
    /// </summary>
    public bool NeedWaitFlyingToCheckStageFinish;

    /// <summary>
    /// Inactive template under FlyPanel's "FlyObj". Game-layer sprite entries are cloned from it
    /// and parented beside it, and new particle entries are moved under its parent.
    /// </summary>
    private GameObject m_flyImgOnGameCamera;

    /// <summary>
    /// Inactive template under OverLayWindow's "FlyObj". UI-layer sprite entries are cloned from it
    /// and placed under the same parent.
    /// </summary>
    private GameObject m_flyImgOnUICamera;

    /// <summary>
    /// Cameras found in OnCreate by name. The sprite overload of AddTweenerAnim uses them to turn
    /// an attached transform into a screen position for the tween's start and end points.
    /// </summary>
    private Camera m_gameCamera;

    private Camera m_uiCamera;

    /// <summary>
    /// Instance of the CurvesManager prefab. OnCreate only scans its children for
    /// FlyEffectAnimationParameter and TweenAttchmentParameter components to fill the two lookup
    /// maps below.
    /// </summary>
    private GameObject m_curveManager;

    private TweenScale m_scale1;

    private TweenScale m_scale2;

    private TweenScale m_scale3;

    private TweenScale m_scale4;

    /// <summary>
    /// Curve presets keyed by lower-cased curveName. GetFlyEffectParameters lower-cases its
    /// argument to match and falls back to the "default" key.
    /// </summary>
    private Dictionary<string, FlyEffectAnimationParameter> m_animCurveMaps = new Dictionary<string, FlyEffectAnimationParameter>();

    /// <summary>
    /// Attachment presets keyed by lower-cased attachName. Both AddTweenerAnim paths throw when a
    /// name is not found here.
    /// </summary>
    private Dictionary<string, TweenAttchmentParameter> m_attchmentAnimMaps = new Dictionary<string, TweenAttchmentParameter>();

    /// <summary>
    /// Pooled particles that are playing now, grouped by resource name. Entries with startTime 0
    /// are those FixedUpdate checks, and it returns stopped ones to m_freeParticleMap.
    /// </summary>
    private Dictionary<string, List<DelayParticle>> m_particleMap = new Dictionary<string, List<DelayParticle>>();

    /// <summary>
    /// Idle particle instances per resource name. The lists are created on first use by
    /// AddParticleToFreeList or GetAPartile, and the recycling code indexes this map directly on
    /// that basis.
    /// </summary>
    private Dictionary<string, List<ParticleSystem>> m_freeParticleMap = new Dictionary<string, List<ParticleSystem>>();

    /// <summary>
    /// First instance made for each resource name, used as the clone source in GetAPartile. The
    /// stored object is one of the pooled or returned particles itself, not a separate hidden copy.
    /// </summary>
    private Dictionary<string, GameObject> m_partilceSamples = new Dictionary<string, GameObject>();

    /// <summary>
    /// Particles added with a positive delay and still waiting for their start time. Update
    /// activates each one once game time passes it and then moves it into m_particleMap.
    /// </summary>
    private List<DelayParticle> m_delayStartParticles = new List<DelayParticle>();

    /// <summary>
    /// Parent for UI-layer fly effects, built in OnCreate under the UI anchor.
    /// AddFlyPartileWithAttractorReverse also parents its particle here.
    /// </summary>
    public GameObject overlayWindow;

    /// <summary>
    /// Parent for game-layer fly effects, built in OnCreate under the game anchor.
    /// </summary>
    public GameObject flyPanel;

    /// <summary>
    /// Only one instance may exist. A second construction throws, so callers go through CheckInit.
    /// The Singleton assignment comes before OnCreate, so code reached from OnCreate already sees
    /// the instance.
    /// </summary>
    public FlyEffectManager()
    {
        if (FlyEffectManager.Singleton == null)
        {
            FlyEffectManager.Singleton = this;
            this.OnCreate();
        }
        else
        {
            throw new Exception();
        }
    }

    /// <summary>
    /// Includes entries already queued for removal this frame, because they leave m_effectList only
    /// at the start of the next Update.
    /// </summary>
    public int GetFlyingEffectCount()
    {
        return this.m_effectList.Count;
    }

    public static FlyEffectManager Singleton { get; private set; }

    /// <summary>
    /// Builds this manager together with an EffectAnimationManager the first time. Both
    /// constructions share the single null test on Singleton, so later calls build neither.
    /// </summary>
    public static void CheckInit()
    {
        if (FlyEffectManager.Singleton == null)
        {
            new FlyEffectManager();
            new EffectAnimationManager();
        }
    }

    /// <summary>
    /// Stops every pooled particle, whether scheduled or playing, deactivates it and puts it back
    /// in its free list by name. It does not touch effects in m_effectList. The direct indexer
    /// lookups rely on GetAPartile having created each name's free list.
    /// </summary>
    public void ReleasePartilePool()
    {
        for (int i = 0; i < this.m_delayStartParticles.Count; i++)
        {

            DelayParticle delayParticle = this.m_delayStartParticles[i];
            delayParticle.par.Stop();
            delayParticle.par.gameObject.SetActive(false);
            // The delayed list is drained first and cleared, so no pending particle can start on
            // the next Update after this release.
            this.m_freeParticleMap[delayParticle.name].Add(delayParticle.par);
        }
        this.m_delayStartParticles.Clear();
        // Only the inner lists change during the walk; the dictionary keeps its keys with empty
        // lists, so enumerating it here is valid.
        using (Dictionary<string, List<DelayParticle>>.Enumerator enumerator = this.m_particleMap.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, List<DelayParticle>> kv = enumerator.Current;
                List<DelayParticle> value = kv.Value;
                foreach (DelayParticle current in value)
                {
                    current.par.Stop();
                    current.par.gameObject.SetActive(false);
                    this.m_freeParticleMap[kv.Key].Add(current.par);
                }
                value.Clear();
            }
        }
    }

    /// <summary>
    /// Returns an existing particle to the pool as it is. Unlike the prewarm overload, it does no
    /// stopping, deactivation or Factor3D scaling, so the caller hands it over in a reusable state.
    /// </summary>
    public void AddParticleToFreeList(string name, ParticleSystem par)
    {
        List<ParticleSystem> list;
        if (!this.m_freeParticleMap.TryGetValue(name, out list))
        {
            list = new List<ParticleSystem>();
            this.m_freeParticleMap.Add(name, list);
        }
        list.Add(par);
    }

    /// <summary>
    /// Prewarms the free list for name up to count instances, loading "Effects/" + name once and
    /// cloning it. For example, count 5 with 2 already free creates 3. In low-memory mode nothing
    /// is created, and GetAPartile will load the resource at runtime instead.
    /// </summary>
    public void AddParticleToFreeList(string name, Transform trans, int count,bool resetScale = false)
    {
        if (GlobalVars.LowMemMode)
			return;
		
        List<ParticleSystem> list;
        if (!this.m_freeParticleMap.TryGetValue(name, out list))
        {
            list = new List<ParticleSystem>();
            this.m_freeParticleMap.Add(name, list);
        }
        // Holds the shortfall. It stays 0 when the list already holds count or more, and the
        // method then returns before loading the resource.
        int num2 =0;
        if (list.Count < count)
        {
            num2 = count - list.Count;
        }
        if (num2 == 0)
            return;
        GameObject gameObject = null;
        ParticleSystem item = null;
        UnityEngine.Object original = Resources.Load("Effects/" + name);
        for (int i = 0; i < num2; i++)
        {
            gameObject = (UnityEngine.Object.Instantiate(original) as GameObject);
            // resetScale undoes whatever scale the new parent would impose, so every instance
            // starts at unit local scale.
            gameObject.transform.parent = trans;
            if (resetScale)
			{
				gameObject.transform.localScale = Vector3.one;
			}
            GameObject gameObject2;
			// Only the first new instance can become the sample, and only when no sample exists
			// yet, so an earlier sample is kept.
			if (i == 0 && !this.m_partilceSamples.TryGetValue(name, out gameObject2))
			{
				this.m_partilceSamples.Add(name, gameObject);
			}
            ParticleSystem[] componentsInChildren = gameObject.GetComponentsInChildren<ParticleSystem>();
            // Every child system is scaled by Factor3D once here. Later clones of the sample
            // inherit these values, which is why GetAPartile skips rescaling them.
            foreach (ParticleSystem parSys in componentsInChildren)
            {
                parSys.startSize *= BaseApplication.BaseSingleton.Factor3D;
                parSys.startSpeed *= BaseApplication.BaseSingleton.Factor3D;
            }
			// The pooled handle is the root's ParticleSystem; Stop(true) also stops its children
			// before the object is deactivated.
			item = gameObject.GetComponent<ParticleSystem>();
			item.Stop(true);
            gameObject.SetActive(false);
            list.Add(item);
        }
    }

    /// <summary>
    /// Returns a stopped, inactive particle for name, taken from the free list first, then cloned
    /// from the sample, and as a last resort loaded from Resources. It returns null when the
    /// resource is missing. Clones of a sample already carry Factor3D scaling and are not scaled
    /// again here.
    /// </summary>
    public ParticleSystem GetAPartile(string name, Transform trans)
    {
        // Ensures a free list exists for name even when nothing is pooled yet, which the recycling
        // code later depends on.
        List<ParticleSystem> list;
        if (!this.m_freeParticleMap.TryGetValue(name, out list))
        {
            list = new List<ParticleSystem>();
            this.m_freeParticleMap.Add(name, list);
        }
        GameObject gameObject = null;
        ParticleSystem par = null;

        // A pooled instance is taken from the front. It is re-parented only when trans is given,
        // so otherwise it stays wherever it was last placed.
        if (list.Count > 0)
        {
            par = list[0];
            par.Stop(true);
            gameObject = list[0].gameObject;
            if (trans != null)
            {
                gameObject.transform.parent = trans;
            }
            list.RemoveAt(0);
        }
        else
        {
            GameObject sample;
            // fromSample decides below whether scaling is applied. A sample clone already carries
            // the scaled sizes and speeds.
            bool fromSample = this.m_partilceSamples.TryGetValue(name, out sample);
            if (fromSample)
            {
                gameObject = GameObject.Instantiate(sample);
                if (trans != null)
                {
                    gameObject.transform.parent = trans;
                }
            }
            else
            {
                UnityEngine.Object original = Resources.Load("Effects/" + name);
                UnityEngine.Debug.Log("Load Effect " + name + " In Runtime, will case lag!!!!!");
                if (original == null)
                {
                    UnityEngine.Debug.LogError("缺少效果:" + name);
                    return null;
                }
                gameObject = (UnityEngine.Object.Instantiate(original) as GameObject);
                // Unlike the branches above, this parent assignment also runs when trans is null,
                // which leaves the object at the scene root.
                gameObject.transform.parent = trans;
                // The freshly loaded instance becomes the sample and is also the object returned
                // to the caller.
                this.m_partilceSamples.Add(name, gameObject);
            }

            par = gameObject.GetComponent<ParticleSystem>();

            // New instances are stopped on every child system and deactivated, so callers always
            // receive an idle particle they must activate and play.
            ParticleSystem[] componentsInChildren = gameObject.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem parSys in componentsInChildren)
            {
                parSys.Stop();
                if (!fromSample)
                {
                    parSys.startSize *= BaseApplication.BaseSingleton.Factor3D;
                    parSys.startSpeed *= BaseApplication.BaseSingleton.Factor3D;
                }
            }
            gameObject.SetActive(false);
        }
        // The returned particle is in no list. Whoever asked for it holds it until it goes back
        // through a free list.
        return par;
    }

    /// <summary>
    /// Uses a uniform 580 × Factor3D scale in x and y with z 1; with a Factor3D of 1 the scale is
    /// (580, 580, 1).
    /// </summary>
    public ParticleSystem AddPartile(string name,string audio, int x, int y, Transform trans, float delay = 0f, int layer = 1)
    {
        Vector3 scale = new Vector3(580 * BaseApplication.BaseSingleton.Factor3D, 580* BaseApplication.BaseSingleton.Factor3D, 1f);
        return AddPartileWithScale(name, audio, x, y, trans, delay, layer, scale);
    } 

    /// <summary>
    /// Positions a pooled particle at (x, -y) in trans's local space and then plays it at once or
    /// schedules it. The y sign is flipped, so callers pass a downward-positive y.
    /// </summary>
    public ParticleSystem AddPartileWithScale(string name, string audio, int x, int y, Transform trans, float delay, int layer, Vector3 scale)
    {
        ParticleSystem particleSystem = this.GetAPartile(name, trans);
        if (particleSystem == null)
        {
            return null;
        }
        ParticleSystem.EmissionModule emissionModule = particleSystem.emission;
        emissionModule.enabled = true;
        particleSystem.gameObject.SetActive(true);
        // Depth is -200 by default and -150 for layer 0, which places layer-0 particles at a
        // different depth from all others.
        float z = -200f;
        if (layer == 0)
        {
            z = -150f;
        }
        particleSystem.transform.localPosition = new Vector3((float)x, (float)(-(float)y), z);
        particleSystem.transform.localScale = scale;
        List<DelayParticle> list;
        if (!this.m_particleMap.TryGetValue(name, out list))
        {
            list = new List<DelayParticle>();
            this.m_particleMap.Add(name, list);
        }
        DelayParticle delayParticle = new DelayParticle();
        delayParticle.name = name;
        delayParticle.par = particleSystem;
        // An immediate particle gets startTime 0, which is the mark FixedUpdate uses to reclaim it
        // once stopped. A delayed one keeps its absolute start time in game time until Update
        // starts it.
        if (delay == 0f)
        {
            particleSystem.gameObject.SetActive(true);
            particleSystem.Play();
			if (!string.IsNullOrEmpty(audio))
			{
				AudioController.Play (audio);
			}
            delayParticle.startTime = 0f;
            list.Add(delayParticle);
        }
        else
        {
            // This undoes the activation made a few lines above, so a delayed particle stays
            // hidden until Update reaches its start time. Its audio is stored and played then.
            particleSystem.gameObject.SetActive(false);
            delayParticle.startTime = Timer.GetGameTimeSinceStartUp() + delay;
            delayParticle.audio = audio;
            this.m_delayStartParticles.Add(delayParticle);
        }
        return particleSystem;
    }

    /// <summary>
    /// System time of the last reclaim pass in FixedUpdate.
    /// </summary>
    private float lastRemoveTime = 0f;

    /// <summary>
    /// Reclaims finished pool particles at most once every three seconds of system time. For
    /// example, with the last pass at 10.0, a call at 12.5 returns early and one at 13.1 runs and
    /// stores 13.1.
    /// </summary>
    public void FixedUpdate()
    {
        if (Timer.GetSysTimeSinceStartUp() - this.lastRemoveTime > 3f)
        {
            this.lastRemoveTime = Timer.GetSysTimeSinceStartUp();
        }
        else
        {
            return;
        }

        Dictionary<string, List<DelayParticle>>.Enumerator enumerator = this.m_particleMap.GetEnumerator();
        while (enumerator.MoveNext())
        {
            List<DelayParticle> value = enumerator.Current.Value;
            // The walk runs backwards so RemoveAt does not skip the next entry. Only started
            // particles (startTime 0) that have stopped on their own go back to the free list.
            for (int i = value.Count - 1; i >= 0; i--)
            {
                DelayParticle dp = value[i];
                if (dp.startTime == 0f && dp.par.isStopped)
                {
                    m_freeParticleMap[dp.name].Add(dp.par);
                    dp.par.Stop();
                    dp.par.gameObject.SetActive(false);
                    value.RemoveAt(i);
                }
            }
        }

    }

    /// <summary>
    /// Entries that finished during the last Update. They are removed at the start of the next one
    /// so that RemoveData, which edits m_effectList and runs callbacks, never runs inside the loop
    /// over m_effectList.
    /// </summary>
    private List<FlyEffectData> dataToRemoveList = new List<FlyEffectData>();
    /// <summary>
    /// Runs in three phases each frame: flush last frame's removals, step each active effect by its
    /// EffectCase, then start delayed pool particles whose time has come.
    /// </summary>
    public void Update()
    {
        if (dataToRemoveList.Count > 0)
        {
            // RemoveData can invoke callbacks that add new effects; those land in m_effectList and
            // are stepped in this same frame.
            for (int i = 0; i < dataToRemoveList.Count; i++)
            {
                RemoveData(dataToRemoveList[i]);
            }
            dataToRemoveList.Clear();
        }

        if (m_effectList.Count > 0)
        {
            for (int i = 0; i < m_effectList.Count; i++)
            {
                FlyEffectData data = m_effectList[i];
                // Attractor motion has two phases timed with Time.realtimeSinceStartup. During the
                // first startAttractWaitTime seconds a fading downward push acts on curSpeed;
                // after that curSpeed is damped and pulled toward the target point.
                if (data.effectCase == EffectCase.Attractor)
                {
                    // A particle that arrived earlier has effectWaitTime set to arrival + 0.8 s of
                    // game time. Once that passes, the entry is queued and skipped for this frame.
                    if (data.effectWaitTime > 0f && Timer.GetGameTimeSinceStartUp() > data.effectWaitTime)
                    {
                        data.effectWaitTime = 0f;
                        dataToRemoveList.Add(data);
                        continue;
                    }
                    Vector2 currentPos = new Vector2(data.trans.localPosition.x, data.trans.localPosition.y);
                    if (Time.realtimeSinceStartup > data.attractor.startTime + data.attractor.startAttractWaitTime)
                    {
                        //速度比
                        data.curSpeed *= 1 - Time.deltaTime * 2;

                        // Pull strength is 1.5 beyond 1500 units. Nearer, it is (1500 − distance)
                        // / 300, for example 1 at 1200, 4 at 300 and 5 at the target, so the pull
                        // grows as the effect closes in.
                        float ratio = 1.5f;
                        Vector2 dist = data.attractor.attractor - currentPos;
                        if (dist.magnitude < 1500)
                        {
                            ratio = (1500 - (data.attractor.attractor - currentPos).magnitude) / 300;
                        }

                        // Adds direction × ratio × attractorAcc × 2·dt. With attractorAcc 400,
                        // ratio 4 and dt 0.02 that adds 64 to the speed toward the target.
                        data.curSpeed += (data.attractor.attractor - currentPos).normalized * ratio * data.attractor.attractorAcc * Time.deltaTime * 2;
                    }
                    else
                    {
                        // The downward push is scaled by the fraction of the wait left, so it
                        // fades to zero when attraction starts. For example, gravity 100 with half
                        // the wait left and dt 0.02 subtracts 3 from the y speed.
                        data.curSpeed -= Vector2.up * data.attractor.gravity * ((data.attractor.startTime + data.attractor.startAttractWaitTime - Time.realtimeSinceStartup) / data.attractor.startAttractWaitTime) * Time.deltaTime * 3;
                    }

                    // Speed is capped at 600 units per second before the move, whichever phase
                    // produced it.
                    if (data.curSpeed.magnitude > 600)
                    {
                        data.curSpeed = data.curSpeed.normalized * 600;
                    }

                    // Moves by curSpeed × 2·dt in local space and keeps z, so the effect stays at
                    // its depth.
                    data.trans.localPosition = new Vector3(data.trans.localPosition.x + data.curSpeed.x * Time.deltaTime * 2, data.trans.localPosition.y + data.curSpeed.y * Time.deltaTime * 2, data.trans.localPosition.z);
                    currentPos = new Vector2(data.trans.localPosition.x, data.trans.localPosition.y);

                    // Arrival counts once the effect is above the target's y, so this case expects
                    // targets above the start.
                    if (currentPos.y > data.attractor.attractor.y)
                    {
                        // A particle is hidden and its emission stopped on first arrival, and its
                        // removal waits 0.8 s. Sprites are queued at once. Either way the callback
                        // runs in RemoveData, so for particles it comes 0.8 s later.
                        if (data.effectSprite == EffectSprite.Particle)
                        {
                            if (data.effectWaitTime == 0f)
                            {
                                data.effectWaitTime = Timer.GetGameTimeSinceStartUp() + 0.8f;
                                ParticleSystem.EmissionModule emission = data.particle.emission;
                                emission.enabled = false;
                                data.particle.gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            dataToRemoveList.Add(data);
                        }
                    }
                }
                else if (data.effectCase == EffectCase.AttractorReverse)
                {
                    // Uses the same timing, damping, pull and speed cap as the Attractor case;
                    // only the arrival test further down is mirrored.
                    if (data.effectWaitTime > 0f && Timer.GetGameTimeSinceStartUp() > data.effectWaitTime)
                    {
                        data.effectWaitTime = 0f;
                        dataToRemoveList.Add(data);
                        continue;
                    }
                    Vector2 currentPos = new Vector2(data.trans.localPosition.x, data.trans.localPosition.y);
                    if (Time.realtimeSinceStartup > data.attractor.startTime + data.attractor.startAttractWaitTime)
                    {
                        //速度比
                        data.curSpeed *= 1 - Time.deltaTime * 2;

                        float ratio = 1.5f;
                        Vector2 dist = data.attractor.attractor - currentPos;
                        if (dist.magnitude < 1500)
                        {
                            ratio = (1500 - (data.attractor.attractor - currentPos).magnitude) / 300;
                        }

                        data.curSpeed += (data.attractor.attractor - currentPos).normalized * ratio * data.attractor.attractorAcc * Time.deltaTime * 2;
                    }
                    else
                    {
                        data.curSpeed -= Vector2.up * data.attractor.gravity * ((data.attractor.startTime + data.attractor.startAttractWaitTime - Time.realtimeSinceStartup) / data.attractor.startAttractWaitTime) * Time.deltaTime * 3;
                    }

                    if (data.curSpeed.magnitude > 600)
                    {
                        data.curSpeed = data.curSpeed.normalized * 600;
                    }

                    data.trans.localPosition = new Vector3(data.trans.localPosition.x + data.curSpeed.x * Time.deltaTime * 2, data.trans.localPosition.y + data.curSpeed.y * Time.deltaTime * 2, data.trans.localPosition.z);
                    currentPos = new Vector2(data.trans.localPosition.x, data.trans.localPosition.y);

                    // Arrival counts once the effect is below the target's y, for targets beneath
                    // the start.
                    if (currentPos.y < data.attractor.attractor.y)
                    {
                        if (data.effectSprite == EffectSprite.Particle)
                        {
                            if (data.effectWaitTime == 0f)
                            {
                                data.effectWaitTime = Timer.GetGameTimeSinceStartUp() + 0.8f;
                                ParticleSystem.EmissionModule emission = data.particle.emission;
                                emission.enabled = false;
                                data.particle.gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            dataToRemoveList.Add(data);
                        }
                    }
                }
                else if (data.effectCase == EffectCase.Straight)
                {
                	// Reads the same clock the add methods used for startTime: system time for the
                	// two OnUI sprite kinds and game time otherwise. Mixing the clocks would shift
                	// every deadline in this branch.
                	float time;
					if (data.effectSprite == EffectSprite.UIBoardSpriteOnUI || data.effectSprite == EffectSprite.UISingleSpriteOnUI)
					{
						time = Timer.GetSysTimeSinceStartUp();
					}
					else
					{
						time=Timer.GetGameTimeSinceStartUp();
					}
					
                    if (time > data.startTime)
                    {
                        // A straight particle added with a start delay stays inactive until here,
                        // when its time comes and it is shown and played.
                        if (data.particle != null && !data.particle.gameObject.activeSelf)
                        {
                            data.particle.gameObject.SetActive(true);
                            data.particle.Play();
                        }
                        // Removal comes after lifeTime + effectWaitTime. For AddFlyPartile with
                        // duration 1 and no lifeTime, that is 1 + 0.3 = 1.3 s after the start.
                        // Vector3.Lerp clamps its factor, so the effect rests at the end point
                        // during the tail.
                        if (time > data.startTime + data.lifeTime + data.effectWaitTime)
                        {
                            dataToRemoveList.Add(data);
                        }
                        else
                        {
                            data.trans.localPosition = Vector3.Lerp(data.start, data.end, (time - data.startTime) / data.duration);
                            if (data.sprite != null)
                            {
                                // The sprite fades linearly over duration. AddFloatEffect's text
                                // goes from alpha 1 to 0 while it rises 100 units in 0.5 s.
                                data.sprite.alpha = 1f - (time - data.startTime) / data.duration;
                            }
                        }
                    }
                }
                else if (data.effectCase == EffectCase.TweenerFly)
                {
                   	// Timed events for curve flights. The else-if chain fires at most one event
                   	// per frame, in this order: removal, showing after the delay, audio, scheduled
                   	// callback, end-of-life hiding. Events due in the same frame therefore happen
                   	// on successive frames.
                   	float time;
					if (data.effectSprite == EffectSprite.UIBoardSpriteOnUI || data.effectSprite == EffectSprite.UISingleSpriteOnUI)
					{
						time = Timer.GetSysTimeSinceStartUp();
					}
					else
					{
						time=Timer.GetGameTimeSinceStartUp();
					}
                    if (time > data.startTime)
                    {
                        if (time > data.startTime + data.lifeTime + data.effectWaitTime)
                        {
                            dataToRemoveList.Add(data);
                        }
                        else if (data.displayDelyTime > 0f && time > data.startTime + data.displayDelyTime)
                        {
                            data.displayDelyTime = 0f;
                            data.trans.gameObject.SetActive(true);
                        }
                        else if (data.audioTime > 0f && time > data.startTime + data.audioTime)
                        {
                            if (!string.IsNullOrEmpty(data.audioName))
                            {
                                AudioController.Play(data.audioName);
                                data.audioName = null;
                            }
                            data.audioTime = 0f;
                        }
                        else if (data.callbackTime > 0f && data.action != null && time > data.startTime + data.callbackTime)
                        {
                            Action act = data.action;
                            act();
                            data.action = null;

                            // With a finishing tween, the shadow and trailing are hidden at
                            // callback time. The widgets and particles are hidden too only if this
                            // frame is also past the finishing tween's length and a tail wait
                            // exists.
                            if (data.finishedTweenerLifeTime > 0f)
                            {
                                data.shadow.gameObject.SetActive(false);
                                if (data.trailing != null)
                                    data.trailing.gameObject.SetActive(false);
                                if (time > data.startTime + data.callbackTime + data.finishedTweenerLifeTime && data.effectWaitTime > 0f)
                                {
                                    List<UISprite> sprites = new List<UISprite>();
                                    UIToolkits.FindComponents(data.trans, sprites);
                                    List<ParticleSystem> particles = new List<ParticleSystem>();
                                    UIToolkits.FindComponents(data.trans, particles);
                                    foreach (UISprite sp in sprites)
                                    {
                                        sp.enabled = false;
                                    }
                                    foreach (ParticleSystem par in particles)
                                    {
                                        ParticleSystem.EmissionModule emissionModule = par.emission;
                                        emissionModule.enabled = false;
                                    }
                                }
                            }
                            else if (data.effectWaitTime > 0f)
                            {
                                List<UISprite> sprites = new List<UISprite>();
                                UIToolkits.FindComponents(data.trans, sprites);
                                List<ParticleSystem> particles = new List<ParticleSystem>();
                                UIToolkits.FindComponents(data.trans, particles);
                                foreach (UISprite sp in sprites)
                                {
                                    sp.enabled = false;
                                }
                                foreach (ParticleSystem par in particles)
                                {
                                    ParticleSystem.EmissionModule emissionModule = par.emission;
                                    emissionModule.enabled = false;
                                }
                            }

                            data.callbackTime = -1f;
                        }
                        else if (data.callbackTime == 0f && data.effectWaitTime > 0f && time > data.startTime + data.lifeTime)
                        {
                            if (data.action != null)
                            {
                                Action act = data.action;
                                act();
                                data.action = null;
                            }

                            List<UISprite> sprites = new List<UISprite>();
                            UIToolkits.FindComponents(data.trans, sprites);
                            List<ParticleSystem> particles = new List<ParticleSystem>();
                            UIToolkits.FindComponents(data.trans, particles);
                            foreach (UISprite sp in sprites)
                            {
                                sp.enabled = false;
                            }
                            foreach (ParticleSystem par in particles)
                            {
                                ParticleSystem.EmissionModule emissionModule = par.emission;
                                emissionModule.enabled = false;
                            }
                            data.callbackTime = -1f;
                        }

                    }
                }
                else if (data.effectCase == EffectCase.TweenerAttach)
                {
					// Same event chain as TweenerFly, plus a step that activates tweenParticle and
					// steps that keep the original attached object hidden while the copy plays.
					float time;
					if (data.effectSprite == EffectSprite.UIBoardSpriteOnUI || data.effectSprite == EffectSprite.UISingleSpriteOnUI)
					{
						time = Timer.GetSysTimeSinceStartUp();
					}
					else
					{
						time=Timer.GetGameTimeSinceStartUp();
					}
                    if (time > data.startTime)
                    {
						if (time > data.startTime + data.lifeTime + data.effectWaitTime)
						{
							dataToRemoveList.Add(data);
						}
						else if (data.displayDelyTime > 0f && time > data.startTime + data.displayDelyTime)
						{
							// When the copy becomes visible, the source object it was made from is
							// hidden, so only one of the two shows. RemoveData makes the source
							// active again.
							data.displayDelyTime = 0f;
							data.trans.gameObject.SetActive(true);
							if (data.tweenAttachTrans != null && data.tweenAttachTrans.gameObject.activeSelf)
							{
								data.tweenAttachTrans.gameObject.SetActive(false);
							}
						}
						else if (data.audioTime > 0f && time > data.startTime + data.audioTime)
						{
							if (!string.IsNullOrEmpty(data.audioName))
							{
								AudioController.Play(data.audioName);
								data.audioName = null;
							}
							data.audioTime = 0f;
						}
						else if (data.tweenParticleTime > 0f && data.tweenParticle != null && time > data.startTime + data.tweenParticleTime)
						{
							data.tweenParticle.gameObject.SetActive(true);
							data.tweenParticleTime = 0f;
						}
						else if (data.callbackTime > 0f && data.action != null && time > data.startTime + data.callbackTime)
						{
							// Here the callback is marked as used before it runs, so this branch
							// cannot fire again.
							data.callbackTime = -1f;
							Action act = data.action;
							act();
							data.action = null;
							if (data.effectWaitTime > 0f)
							{
								List<UISprite> sprites = new List<UISprite>();
								UIToolkits.FindComponents(data.trans, sprites);
								List<ParticleSystem> particles = new List<ParticleSystem>();
								UIToolkits.FindComponents(data.trans, particles);
								foreach (UISprite sp in sprites)
								{
									sp.enabled = false;
								}
								foreach (ParticleSystem par in particles)
								{
									ParticleSystem.EmissionModule emissionModule = par.emission;
									emissionModule.enabled = false;
								}
							}
						}
						else if (data.callbackTime == 0f && data.effectWaitTime > 0f && time > data.startTime + data.lifeTime)
                        {
                            data.callbackTime = -1f;
                            if (data.action != null)
                            {
                                Action act = data.action;
                                act();
                                data.action = null;
                            }

                            List<UISprite> sprites = new List<UISprite>();
                            UIToolkits.FindComponents(data.trans, sprites);
                            List<ParticleSystem> particles = new List<ParticleSystem>();
                            UIToolkits.FindComponents(data.trans, particles);
                            foreach (UISprite sp in sprites)
                            {
                                sp.enabled = false;
                            }
                            foreach (ParticleSystem par in particles)
                            {
                                ParticleSystem.EmissionModule emissionModule = par.emission;
                                emissionModule.enabled = false;
                            }
                            continue;
                        }
                        else if (data.displayDelyTime == 0f && time < data.startTime + data.lifeTime
                                 && data.tweenAttachTrans != null && data.tweenAttachTrans.gameObject.activeSelf)
                        {
                            data.tweenAttachTrans.gameObject.SetActive(false);

                        }
                    }
                }
            }
        }

        // The walk runs backwards because entries are removed. A started particle gets startTime 0
        // and moves to m_particleMap, where FixedUpdate can reclaim it once it stops; its stored
        // audio plays at the same moment.
        for (int i = this.m_delayStartParticles.Count - 1; i >= 0; i--)
        {

            DelayParticle dp = this.m_delayStartParticles[i];
            if (Timer.GetGameTimeSinceStartUp() > dp.startTime)
            {
                dp.par.gameObject.SetActive(true);
                dp.par.Play();

				dp.startTime = 0f;

				if (!string.IsNullOrEmpty(dp.audio))
				{
                    AudioController.Play(dp.audio);
				}
				
                this.m_delayStartParticles.RemoveAt(i);
                this.m_particleMap[dp.name].Add(dp);
            }
        }
    }

    /// <summary>
    /// Ends an effect: stops its tweeners, recycles or marks its objects for destruction, takes it
    /// out of m_effectList, restores the attached source and finally runs its callback. flag marks
    /// sprite kinds that are destroyed instead of pooled.
    /// </summary>
    private void RemoveData(FlyEffectData data)
    {
        data.startTime = 0f;
        bool flag = false;

        // onFinished is cleared so the closure set by AddFlyEffect cannot fire on a later reuse of
        // a pooled entry. Disabling the tweeners stops any still running.
        if (data.scaleTweener != null)
        {
            data.scaleTweener.onFinished.Clear();
            data.scaleTweener.enabled=false;
        }
        if (data.posTweener != null)
        {
            data.posTweener.onFinished.Clear();
            data.posTweener.enabled = false;
        }
        if (data.alphaTweener != null)
        {
            data.alphaTweener.onFinished.Clear();
            data.alphaTweener.enabled = false;
        }
        if (data.rotationTweener != null)
        {
            data.rotationTweener.onFinished.Clear();
            data.rotationTweener.enabled = false;
        }
        if (data.curvePosTweener != null)
        {
            data.curvePosTweener.onFinished.Clear();
            data.curvePosTweener.enabled = false;
        }

        // A particle entry goes to the free entry list, and its particle goes back to the name
        // pool. The reference is dropped so the entry gets a new particle when reused.
        if (data.particle != null)
        {
            this.m_freePartileEffectList.Add(data);
            data.particle.Stop();
            data.particle.gameObject.SetActive(false);
            this.m_freeParticleMap[data.partileName].Add(data.particle);
            data.particle = null;
        }
        else if (data.trans != null)
        {
            // Children added under the sprite, such as trailing and arrival instances, are
            // destroyed before the sprite is pooled or dropped.
            if (data.sprite != null && data.sprite.transform.childCount > 0)
            {
                NGUITools.DestroyChildren(data.sprite.transform);
            }
            // Only GameElemSprite entries are pooled. They are deactivated so the next add starts
            // from a hidden object.
            if (data.effectSprite == EffectSprite.GameElemSprite)
            {
                if (data.sprite != null)
                {
                    data.sprite.gameObject.SetActive(false);
                }
                data.trans.gameObject.SetActive(false);
                this.m_freeSpriteEffectList.Add(data);
            }
            else
            {
                flag = true;
            }
        }
        // Each matching occurrence in m_effectList is removed.
        for (int i = 0; i < this.m_effectList.Count; i++)
        {
            if (this.m_effectList[i] == data)
            {
                this.m_effectList.RemoveAt(i);
            }
        }
        // Reactivates the source object that TweenerAttach kept hidden and drops the reference so
        // a reused entry carries no stale link.
        if (data.tweenAttachTrans != null)
        {
            if (!data.tweenAttachTrans.gameObject.activeSelf)
            {
                data.tweenAttachTrans.gameObject.SetActive(true);
            }
            data.tweenAttachTrans = null;
        }
        // The callback is cleared before it runs so it cannot be invoked twice for this entry. It
        // runs after the list removal, so the callback no longer sees this effect as active.
        if (data.action != null)
        {
            Action del = data.action;

            data.action = null;
            del();
        }
        if (data.trailing != null)
            GameObject.Destroy(data.trailing.gameObject);
        data.effectWaitTime = 0f;
        if (data.tweenParticle != null)
        {
            GameObject.Destroy(data.tweenParticle.gameObject);
            data.tweenParticle = null;
        }

        // Destruction comes last because the steps above still go through data.trans and its
        // children.
        if (flag)
        {
            GameObject.Destroy(data.trans.gameObject);
        }
    }

    /// <summary>
    /// Builds the two fly parents under anchor index 1 of the UI and game roots, instantiates the
    /// curves prefab, finds the hidden FlyObj templates and the two cameras by name, then indexes
    /// every curve and attachment preset by lower-cased name.
    /// </summary>
    public void OnCreate()
    {
        this.overlayWindow = (UnityEngine.Object.Instantiate(Resources.Load("StartObjects/OverLayWindow")) as GameObject);
        this.overlayWindow.transform.parent = UIWindowManager.Singleton.UIAnchorObject[1].transform;
        this.overlayWindow.name = "OverLayWindow";
        this.overlayWindow.transform.localPosition = Vector3.zero;
        this.overlayWindow.transform.localScale = Vector3.one;

        this.flyPanel = (UnityEngine.Object.Instantiate(Resources.Load("StartObjects/FlyPanel")) as GameObject);
        this.flyPanel.transform.parent = UIWindowManager.Singleton.GameAnchorObject[1].transform;
        this.flyPanel.name = "FlyPanel";
        this.flyPanel.transform.localPosition = Vector3.zero;
        this.flyPanel.transform.localScale = Vector3.one;


        this.m_curveManager = (UnityEngine.Object.Instantiate(Resources.Load("StartObjects/CurvesManager")) as GameObject);

        Transform trans = UIToolkits.FindComponent<Transform>(this.flyPanel.transform, "FlyObj");
        this.m_flyImgOnGameCamera = trans.gameObject;
        this.m_flyImgOnGameCamera.SetActive(false);
        Transform trans2 = UIToolkits.FindComponent<Transform>(this.overlayWindow.transform, "FlyObj");
        this.m_flyImgOnUICamera = trans2.gameObject;
        this.m_flyImgOnUICamera.gameObject.SetActive(false);
        this.m_gameCamera = UIToolkits.FindComponent<Camera>(GameObject.Find("NGUIRootGameArea").transform, "Camera");
        this.m_uiCamera = UIToolkits.FindComponent<Camera>(GameObject.Find("NGUIRootUI").transform, "CameraUI");

        #region FlyImgAnimCurveMaps
        List<FlyEffectAnimationParameter> parameters = new List<FlyEffectAnimationParameter>();
        UIToolkits.FindComponents(this.m_curveManager.transform, parameters);
        foreach (FlyEffectAnimationParameter param in parameters)
        {
            if (string.IsNullOrEmpty(param.curveName))
            {
                UnityEngine.Debug.LogError("物件 CurvesManager/AnimationCurves 中有动画的CurveName未设定!");
            }
            // Lookups are case-insensitive because keys are lower-cased. When two presets share a
            // name, the first found is kept and the later one is logged.
            if (!this.m_animCurveMaps.ContainsKey(param.curveName.ToLower()))
            {
                this.m_animCurveMaps.Add(param.curveName.ToLower(), param);
            }  
            else
            {
                UnityEngine.Debug.LogError("物件 CurvesManager/AnimationCurves 中有重复的动画配置! " + param.curveName);
            }
        }
        #endregion

        #region AttachmentAnimCurveMaps

        List<TweenAttchmentParameter> tweenAttPars = new List<TweenAttchmentParameter>();
        UIToolkits.FindComponents(this.m_curveManager.transform, tweenAttPars);
        foreach (TweenAttchmentParameter param in tweenAttPars)
        {
            if (string.IsNullOrEmpty(param.attachName))
            {
                UnityEngine.Debug.LogError("物件 CurvesManager/AttachmentCurves 中有动画的attachName未设定!");
            }
            if (!this.m_attchmentAnimMaps.ContainsKey(param.attachName.ToLower()))
            {
                this.m_attchmentAnimMaps.Add(param.attachName.ToLower(), param);
            }
            else
            {
                UnityEngine.Debug.LogError("物件 CurvesManager/AttachmentCurves 中有重复的动画配置! " + param.attachName);
            }
        }

        #endregion
    }

    /// <summary>
    /// Prefills the free sprite pool with num GameElemSprite entries cloned from the game-layer
    /// template. Cloning an inactive template yields inactive objects, so these stay hidden until
    /// an add method activates them.
    /// </summary>
    public void AddFreeFlySprite(int num, Transform parent)
    {
        for (int i = 0; i < num; i++)
        {
            FlyEffectData item = new FlyEffectData();
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_flyImgOnGameCamera);
            gameObject.transform.parent = this.m_flyImgOnGameCamera.transform.parent;
            gameObject.transform.localScale = Vector3.one;
            gameObject.transform.localPosition = Vector3.zero;
            item.trans = gameObject.transform;
            item.sprite = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UISingle");
            item.shadow = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UISingleShadow");
            item.shadowScaleTweener = item.shadow.GetComponent<TweenScale>();
            item.posTweener = gameObject.GetComponent<TweenPosition>();
            item.curvePosTweener = item.sprite.GetComponent<TweenPosition>();
            item.scaleTweener = item.sprite.GetComponent<TweenScale>();
            item.alphaTweener = item.sprite.GetComponent<TweenAlpha>();
            item.rotationTweener = item.sprite.GetComponent<TweenRotation>();
            item.effectSprite = EffectSprite.GameElemSprite;
            this.m_freeSpriteEffectList.Add(item);
        }
    }

    /// <summary>
    /// Hands out an effect entry of the given kind. Only GameElemSprite and Particle entries come
    /// from a pool; every other kind is cloned fresh each time and destroyed by RemoveData. The
    /// sprite is set to name, and for particles name picks the pool resource.
    /// </summary>
    private FlyEffectData GetFreeFlyEffect(EffectSprite flyCase, string name, Transform parent)
    {
        if (flyCase == EffectSprite.GameElemSprite)
        {
            if (this.m_freeSpriteEffectList.Count != 0)
            {
                // Reuse takes the most recently freed entry. The callback is cleared and each
                // tweener is reset to play once, because curve and attachment presets may have set
                // other styles.
                FlyEffectData flyEffectData = this.m_freeSpriteEffectList[this.m_freeSpriteEffectList.Count - 1];
                flyEffectData.action = null;
                this.m_freeSpriteEffectList.RemoveAt(this.m_freeSpriteEffectList.Count - 1);
                flyEffectData.sprite.spriteName = name;
                flyEffectData.posTweener.style = UITweener.Style.Once;
                flyEffectData.curvePosTweener.style = UITweener.Style.Once;
                flyEffectData.scaleTweener.style = UITweener.Style.Once;
                flyEffectData.alphaTweener.style = UITweener.Style.Once;
                flyEffectData.rotationTweener.style = UITweener.Style.Once;
                return flyEffectData;
            }
        }
        else if (flyCase == EffectSprite.Particle && this.m_freePartileEffectList.Count != 0)
        {
            FlyEffectData flyEffectData = this.m_freePartileEffectList[this.m_freePartileEffectList.Count - 1];
            flyEffectData.action = null;
            this.m_freePartileEffectList.RemoveAt(this.m_freePartileEffectList.Count - 1);
            // A reused particle entry draws a new particle from the name pool, and that particle
            // keeps the parent handed to GetAPartile.
            flyEffectData.particle = GetAPartile(name, parent);
            flyEffectData.trans = flyEffectData.particle.transform;
            flyEffectData.partileName = name;
            return flyEffectData;
        }
        FlyEffectData flyEffectData2 = new FlyEffectData();
        if (flyCase != EffectSprite.Particle)
        {
            GameObject gameObject = null;
            // GameElemSprite, GameElemSprite1 and UISIngleSprite clone the game-layer template.
            // The two OnUI kinds, and any other kind, clone the UI-layer template.
            if (flyCase == EffectSprite.GameElemSprite || flyCase == EffectSprite.GameElemSprite1)
            {
                gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_flyImgOnGameCamera);
                gameObject.transform.parent = this.m_flyImgOnGameCamera.transform.parent;
            }
            else if (flyCase == EffectSprite.UISIngleSprite)
            {
                gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_flyImgOnGameCamera);
                gameObject.transform.parent = this.m_flyImgOnGameCamera.transform.parent;
            }
            else if (flyCase == EffectSprite.UISingleSpriteOnUI)
            {
                gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_flyImgOnUICamera);
                gameObject.transform.parent = this.m_flyImgOnUICamera.transform.parent;
            }
            else if (flyCase == EffectSprite.UIBoardSpriteOnUI)
            {
                gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_flyImgOnUICamera);
                gameObject.transform.parent = this.m_flyImgOnUICamera.transform.parent;
            }
            else
            {
                gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_flyImgOnUICamera);
                gameObject.transform.parent = this.m_flyImgOnUICamera.transform.parent;
            }
            gameObject.transform.localScale = Vector3.one;
            gameObject.transform.localPosition = Vector3.zero;
            // The kind also picks which child pair becomes sprite and shadow: UISingle for the
            // single kinds, UIBoard for UIBoardSpriteOnUI and UIGameElement for GameElemSprite1.
            if (flyCase == EffectSprite.GameElemSprite || flyCase == EffectSprite.UISIngleSprite || flyCase == EffectSprite.UISingleSpriteOnUI)
            {
                flyEffectData2.sprite = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UISingle");
                flyEffectData2.shadow = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UISingleShadow");
            }
            if (flyCase == EffectSprite.UIBoardSpriteOnUI)
            {
                flyEffectData2.sprite = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UIBoard");
                flyEffectData2.shadow = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UIBoardShadow");
            }
            if (flyCase == EffectSprite.GameElemSprite1)
            {
                flyEffectData2.sprite = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UIGameElement");
                flyEffectData2.shadow = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UIGameElementShadow");
            }
            flyEffectData2.sprite.gameObject.SetActive(true);
            // A new entry starts with the sprite shown and the shadow hidden; AddFlyEffect turns
            // the shadow on only when its preset names a shadow image.
            flyEffectData2.shadow.gameObject.SetActive(false);
            flyEffectData2.trans = gameObject.transform;
            flyEffectData2.trans.gameObject.SetActive(true);
            flyEffectData2.posTweener = gameObject.GetComponent<TweenPosition>();
            flyEffectData2.curvePosTweener = flyEffectData2.sprite.GetComponent<TweenPosition>();
            flyEffectData2.scaleTweener = flyEffectData2.sprite.GetComponent<TweenScale>();
            flyEffectData2.alphaTweener = flyEffectData2.sprite.GetComponent<TweenAlpha>();
            flyEffectData2.rotationTweener = flyEffectData2.sprite.GetComponent<TweenRotation>();
            flyEffectData2.shadowScaleTweener = flyEffectData2.shadow.GetComponent<TweenScale>();
            flyEffectData2.posTweener.style = UITweener.Style.Once;
            flyEffectData2.curvePosTweener.style = UITweener.Style.Once;
            flyEffectData2.scaleTweener.style = UITweener.Style.Once;
            flyEffectData2.alphaTweener.style = UITweener.Style.Once;
            flyEffectData2.rotationTweener.style = UITweener.Style.Once;
            flyEffectData2.sprite.spriteName = name;
        }
        else if (flyCase == EffectSprite.Particle)
        {
            // A new particle entry is moved under the game-layer fly parent at unit scale whatever
            // parent was passed, unlike the reused entry above.
            flyEffectData2.particle = GetAPartile(name, parent);
            flyEffectData2.trans = flyEffectData2.particle.transform;
            flyEffectData2.partileName = name;
            flyEffectData2.trans.parent = this.m_flyImgOnGameCamera.transform.parent;
            flyEffectData2.trans.localScale = Vector3.one;
        }
        flyEffectData2.effectSprite = flyCase;
        return flyEffectData2;
    }

    /// <summary>
    /// Starts a sprite flying under attractor physics from startPos in the template parent's local
    /// space, at a uniform scale. The callback runs from RemoveData once the sprite passes the
    /// target's y.
    /// </summary>
    public void AddFlyEffectWithAttractor(FlyAttractor attractor, EffectSprite flyEffectCase, string name, Vector2 startPos, Action action, float scale = 1f)
    {
        FlyEffectData freeFlyEffect = this.GetFreeFlyEffect(flyEffectCase, name, null);

        freeFlyEffect.trans.gameObject.SetActive(true);
        freeFlyEffect.sprite.gameObject.SetActive(true);
        freeFlyEffect.sprite.enabled = true;
        freeFlyEffect.sprite.MakePixelPerfect();
        freeFlyEffect.trans.localPosition = new Vector3(startPos.x, startPos.y, 0f);
        freeFlyEffect.trans.localScale = new Vector3(scale, scale, 1f);
        freeFlyEffect.attractor = attractor;
        freeFlyEffect.curSpeed = attractor.startSpeed;
        freeFlyEffect.action = action;
        freeFlyEffect.effectCase = EffectCase.Attractor;
        this.m_effectList.Add(freeFlyEffect);
        this.NeedWaitFlyingToCheckStageFinish = true;
    }

    /// <summary>
    /// GameElemSprite shorthand for the attractor flight.
    /// </summary>
    public void AddFlyEffectWithAttractor(FlyAttractor attractor, string name, Vector2 startPos, Action action, float scale = 1f)
    {
        this.AddFlyEffectWithAttractor(attractor, EffectSprite.GameElemSprite, name, startPos, action, scale);
    }

    /// <summary>
    /// UISIngleSprite shorthand; that kind is still cloned from the game-layer template.
    /// </summary>
    public void AddFlyEffectOnSingleUIWithAttractor(FlyAttractor attractor, string name, Vector2 startPos, Action action, float scale = 1f)
    {
        this.AddFlyEffectWithAttractor(attractor, EffectSprite.UISIngleSprite, name, startPos, action, scale);
    }

    /// <summary>
    /// Particle form of the attractor flight under the given parent at unit scale. Arrival hides it
    /// and removal waits 0.8 s, so the callback runs that much later.
    /// </summary>
    public void AddFlyPartileWithAttractor(FlyAttractor attractor, string name, Vector2 startPos, Action action, Transform parent)
    {
        FlyEffectData freeFlyEffect = this.GetFreeFlyEffect(EffectSprite.Particle, name, parent);

        freeFlyEffect.particle.gameObject.SetActive(true);
        ParticleSystem.EmissionModule emissionModule = freeFlyEffect.particle.emission;
        emissionModule.enabled = true;
        freeFlyEffect.particle.transform.localScale = Vector3.one;
        freeFlyEffect.particle.transform.localPosition = new Vector3(startPos.x, startPos.y, 0f);
        freeFlyEffect.attractor = attractor;
        freeFlyEffect.curSpeed = attractor.startSpeed;
        freeFlyEffect.action = action;
        freeFlyEffect.effectCase = EffectCase.Attractor;
        this.m_effectList.Add(freeFlyEffect);
        this.NeedWaitFlyingToCheckStageFinish = false;
    }

    /// <summary>
    /// Like the overload above but with no parent, and a 580 × Factor3D scale in x and y with 200
    /// in z.
    /// </summary>
    public void AddFlyPartileWithAttractor(FlyAttractor attractor, string name, Vector2 startPos, Action action)
    {
        FlyEffectData freeFlyEffect = this.GetFreeFlyEffect(EffectSprite.Particle, name, null);

        freeFlyEffect.particle.gameObject.SetActive(true);
        ParticleSystem.EmissionModule emissionModule = freeFlyEffect.particle.emission;
        emissionModule.enabled = true;
        freeFlyEffect.particle.transform.localScale = new Vector3(580 * BaseApplication.BaseSingleton.Factor3D, 580* BaseApplication.BaseSingleton.Factor3D, 200f);
        freeFlyEffect.particle.transform.localPosition = new Vector3(startPos.x, startPos.y, 0f);
        freeFlyEffect.attractor = attractor;
        freeFlyEffect.curSpeed = attractor.startSpeed;
        freeFlyEffect.action = action;
        freeFlyEffect.effectCase = EffectCase.Attractor;
        this.m_effectList.Add(freeFlyEffect);
        this.NeedWaitFlyingToCheckStageFinish = false;
    }

    /// <summary>
    /// UIBoardSpriteOnUI attractor flight. Scale is left as the template made it, and pixel-perfect
    /// sizing happens only on request.
    /// </summary>
    public void AddFlyEffectWithAttractorOnUI(FlyAttractor attractor, string name, Vector2 startPos, Action action, bool isPixelPerfect = false)
    {
        FlyEffectData freeFlyEffect = this.GetFreeFlyEffect(EffectSprite.UIBoardSpriteOnUI, name, null);
        freeFlyEffect.sprite.gameObject.SetActive(true);
        if (isPixelPerfect)
        {
            freeFlyEffect.sprite.MakePixelPerfect();
        }
        freeFlyEffect.trans.localPosition = new Vector3(startPos.x, startPos.y, 0f);
        freeFlyEffect.attractor = attractor;
        freeFlyEffect.curSpeed = attractor.startSpeed;
        freeFlyEffect.action = action;
        freeFlyEffect.effectCase = EffectCase.Attractor;
        this.m_effectList.Add(freeFlyEffect);
        this.NeedWaitFlyingToCheckStageFinish = true;
    }

    /// <summary>
    /// Board-sprite form of the reverse attractor flight.
    /// </summary>
    public void AddFlyEffectWithAttractorOnUIReverse(FlyAttractor attractor, string name, Vector2 startPos, Action action, bool isPixelPerfect = false)
    {
        this.AddFlyEffectWithAttractorReverse(attractor, EffectSprite.UIBoardSpriteOnUI, name, startPos, action, isPixelPerfect);
    }

    /// <summary>
    /// Single-sprite form of the reverse attractor flight.
    /// </summary>
    public void AddFlyEffectWithAttractorOnUISingleReverse(FlyAttractor attractor, string name, Vector2 startPos, Action action, bool isPixelPerfect = false)
    {
        this.AddFlyEffectWithAttractorReverse(attractor, EffectSprite.UISingleSpriteOnUI, name, startPos, action, isPixelPerfect);
    }

    /// <summary>
    /// Reverse attractor flight for any sprite kind. It ends when the sprite drops below the
    /// target's y. The live entry is returned to the caller.
    /// </summary>
    public FlyEffectData AddFlyEffectWithAttractorReverse(FlyAttractor attractor, EffectSprite flyEffectCase, string name, Vector2 startPos, Action action, bool isPixelPerfect = false)
    {
        FlyEffectData freeFlyEffect = this.GetFreeFlyEffect(flyEffectCase, name, null);
        freeFlyEffect.sprite.gameObject.SetActive(true);
        if (isPixelPerfect)
        {
            freeFlyEffect.sprite.MakePixelPerfect();
        }
        freeFlyEffect.trans.localPosition = new Vector3(startPos.x, startPos.y, 0f);
        freeFlyEffect.attractor = attractor;
        freeFlyEffect.curSpeed = attractor.startSpeed;
        freeFlyEffect.action = action;
        freeFlyEffect.effectCase = EffectCase.AttractorReverse;
        this.m_effectList.Add(freeFlyEffect);
        this.NeedWaitFlyingToCheckStageFinish = true;

        return freeFlyEffect;
    }

    /// <summary>
    /// Particle reverse flight under overlayWindow, so it draws on the UI layer, with a 580 ×
    /// Factor3D scale in x and y.
    /// </summary>
    public void AddFlyPartileWithAttractorReverse(FlyAttractor attractor, string name, Vector2 startPos, Action action)
    {
        FlyEffectData freeFlyEffect = this.GetFreeFlyEffect(EffectSprite.Particle, name, this.overlayWindow.transform);
        freeFlyEffect.particle.gameObject.SetActive(true);
        ParticleSystem.EmissionModule emissionModule = freeFlyEffect.particle.emission;
        emissionModule.enabled = true;
        freeFlyEffect.particle.transform.localScale = new Vector3(580 * BaseApplication.BaseSingleton.Factor3D, 580* BaseApplication.BaseSingleton.Factor3D, 200f);
        freeFlyEffect.particle.transform.localPosition = new Vector3(startPos.x, startPos.y, 0f);
        freeFlyEffect.attractor = attractor;
        freeFlyEffect.curSpeed = attractor.startSpeed;
        freeFlyEffect.action = action;
        freeFlyEffect.effectCase = EffectCase.AttractorReverse;
        // The wait starts at zero; Update sets the tail on arrival so the particle trail fades
        // before removal.
        freeFlyEffect.effectWaitTime = 0f;
        this.m_effectList.Add(freeFlyEffect);
        this.NeedWaitFlyingToCheckStageFinish = false;
    }

    /// <summary>
    /// Floats a UI sprite 100 units upward over 0.5 s of system time while fading it out. With no
    /// callback and no tail, it is queued for removal once 0.5 s have passed.
    /// </summary>
    public void AddFloatEffect(string spriteName, Vector2 pos)
    {
        FlyEffectData freeFlyEffect = this.GetFreeFlyEffect(EffectSprite.UISingleSpriteOnUI, spriteName, null);
        freeFlyEffect.sprite.MakePixelPerfect();
        freeFlyEffect.sprite.gameObject.SetActive(true);
        freeFlyEffect.start = pos;
        freeFlyEffect.end = new Vector2(pos.x, pos.y + 100f);
        freeFlyEffect.effectSprite = EffectSprite.UISingleSpriteOnUI;
        freeFlyEffect.startTime = Timer.GetSysTimeSinceStartUp();
        freeFlyEffect.effectCase = EffectCase.Straight;
        freeFlyEffect.duration = 0.5f;
        freeFlyEffect.lifeTime = 0.5f;
        freeFlyEffect.attractor = null;
        this.m_effectList.Add(freeFlyEffect);
    }

    public struct CollectWaittingAnim
    {
        public Vector3 posfrom;
        public Vector3 posto;
        public Vector3 scalefrom;
        public Vector3 scaleto;
        public string spname;
        public float duration;
        public Action aciton;

    }

    #region Tweener fly effect

    /// <summary>
    /// Copy-based tween with no start delay.
    /// </summary>
    public Transform AddTweenerAnim(string attachName, Transform attachTrans, Camera camera, Action callback = null)
    {
        return AddTweenerAnim(attachName, attachTrans, camera, 0f, callback);
    }

    /// <summary>
    /// Case-insensitive preset lookup. It throws when the name is unknown instead of returning
    /// null.
    /// </summary>
    public TweenAttchmentParameter GetTweenerAttachmentParameter(string attachName)
    {
        if (this.m_attchmentAnimMaps.ContainsKey(attachName.ToLower()))
        {
            return this.m_attchmentAnimMaps[attachName.ToLower()];
        }
        else
        {
            throw new System.Exception("not found attach anim " + attachName);
        }
    }

    /// <summary>
    /// Plays a preset tween on a clone of attachTrans and returns the clone's transform. The clone
    /// gets each missing tweener, has its buttons disabled, and is stepped as TweenerAttach on the
    /// system clock. dely holds back its display, callback and lifetime by that many seconds.
    /// </summary>
    public Transform AddTweenerAnim(string attachName, Transform attachTrans, Camera camera, float dely = 0f, Action callback = null)
    {
        TweenAttchmentParameter parameters = GetTweenerAttachmentParameter(attachName);
        if (parameters == null)
            return null;

        if (parameters.hideSelfOnPlay)
        {
            attachTrans.gameObject.SetActive(false);
        }

        GameObject drawTarget = UIToolkits.Instantiate(attachTrans.gameObject);
        Vector3 uiFrom = Vector3.zero;
        Vector3 uiTo = Vector3.zero;
        FlyEffectData data = new FlyEffectData();
        data.tweenAttachTrans = attachTrans;
        data.posTweener = drawTarget.GetComponent<TweenPosition>();
        if (data.posTweener == null)
        {
            data.posTweener = drawTarget.AddComponent<TweenPosition>();
        }
        data.scaleTweener = drawTarget.GetComponent<TweenScale>();
        if (data.scaleTweener == null)
        {
            data.scaleTweener = drawTarget.AddComponent<TweenScale>();
        }
        data.alphaTweener = drawTarget.GetComponent<TweenAlpha>();
        if (data.alphaTweener == null)
        {
            data.alphaTweener = drawTarget.AddComponent<TweenAlpha>();
        }
        data.rotationTweener = drawTarget.GetComponent<TweenRotation>();
        if (data.rotationTweener == null)
        {
            data.rotationTweener = drawTarget.AddComponent<TweenRotation>();
        }

        // Every tweener is disabled here; only those the preset uses are started below, and
        // starting a tweener turns it back on.
        data.posTweener.ignoreTimeScale = false;
        data.scaleTweener.ignoreTimeScale = false;
        data.alphaTweener.ignoreTimeScale = false;
        data.rotationTweener.ignoreTimeScale = false;
        data.posTweener.enabled = false;
        data.scaleTweener.enabled = false;
        data.alphaTweener.enabled = false;
        data.rotationTweener.enabled = false;

        data.trans = drawTarget.transform;

        // TweenAlpha needs an NGUI widget on the object to affect, so one is added when absent.
        if (drawTarget.GetComponent<UIWidget>() == null)
        {
            drawTarget.AddComponent<UIWidget>();
        }

        uiFrom = attachTrans.localPosition;
        uiTo = attachTrans.localPosition;

        // Buttons on the copy are disabled so the copy does not answer input while it plays.
        List<UIButton> btns = new List<UIButton>();
        UIToolkits.FindComponents(drawTarget.transform, btns);
        foreach (UIButton btn in btns)
        {
            btn.enabled = false;
        }

        float time = 0f;
        float dely2 = 0f;
        float startTwwenerDely = 0f;
        data.action = callback;

        if (parameters.particle != null)
        {
            GameObject ob = UIToolkits.Instantiate(parameters.particle);
            ob.transform.parent = data.trans;
            ob.transform.localScale = Vector3.one;
            ob.transform.localPosition = parameters.particlePos;
            data.tweenParticle = ob;
            data.tweenParticleTime = parameters.particleTime;
            data.effectWaitTime = 1f;
        }

        // time keeps the longest duration and dely2 the longest delay among the tweens in use.
        // Together with dely, they set the lifetime unless the preset gives totalTime.
        if (parameters.useAlpha)
        {
            time = Mathf.Max(time, parameters.alphaDuration);
            dely2 = Mathf.Max(dely2, parameters.alphaDely);
            startTwwenerDely = Mathf.Min(dely2,parameters.alphaDely);

            data.alphaTweener.style = parameters.alphaType;
            data.alphaTweener.from = parameters.alphaFrom;
            data.alphaTweener.to = parameters.alphaTo;
            data.alphaTweener.duration = parameters.alphaDuration;
            data.alphaTweener.delay = parameters.alphaDely;
            data.alphaTweener.animationCurve = parameters.alphaCure;

            data.alphaTweener.ResetToBeginning();
            data.alphaTweener.PlayForward();
        }


        if (parameters.usePos)
        {
            time = Mathf.Max(time, parameters.posDuration);
            dely2 = Mathf.Max(dely2, parameters.posDely);
            startTwwenerDely = Mathf.Min(dely2, parameters.posDely);

            data.posTweener.style = parameters.posType;
            // posReverse swaps the ends: the copy starts at the offset point and moves back to the
            // source's position instead of moving away from it.
            if (parameters.posReverse)
            {
                data.posTweener.from = new Vector3(uiFrom.x + parameters.posMoveOffset.x, uiFrom.y + parameters.posMoveOffset.y, uiFrom.y + parameters.posMoveOffset.z);
                data.posTweener.to = uiTo;
            }
            else
            {
                data.posTweener.from = uiFrom;
                data.posTweener.to = new Vector3(uiTo.x + parameters.posMoveOffset.x, uiTo.y + parameters.posMoveOffset.y, uiTo.y + parameters.posMoveOffset.z);
            }

            data.posTweener.duration = parameters.posDuration;
            data.posTweener.delay = parameters.posDely;
            data.posTweener.animationCurve = parameters.posCure;

            data.posTweener.ResetToBeginning();
            data.posTweener.PlayForward();
        }

        if (parameters.useScale)
        {
            time = Mathf.Max(time, parameters.scaleDuration);
            dely2 = Mathf.Max(dely2, parameters.scaleDely);
            startTwwenerDely = Mathf.Min(dely2, parameters.scaleDely);

            data.scaleTweener.style = parameters.scaleType;
            // Scale presets are relative: scaleFrom (2,2,1) on a source scaled (0.5,0.5,1) gives
            // (1,1,1).
            data.scaleTweener.from = new Vector3(parameters.scaleFrom.x * attachTrans.localScale.x, parameters.scaleFrom.y * attachTrans.localScale.y, parameters.scaleFrom.z * attachTrans.localScale.z);
            data.scaleTweener.to = new Vector3(parameters.scaleTo.x * attachTrans.localScale.x, parameters.scaleTo.y * attachTrans.localScale.y, parameters.scaleTo.z * attachTrans.localScale.z);
            data.scaleTweener.duration = parameters.scaleDuration;
            data.scaleTweener.delay = parameters.scaleDely;
            data.scaleTweener.animationCurve = parameters.scaleCure;

            data.scaleTweener.ResetToBeginning();
            data.scaleTweener.PlayForward();
        }

        if (parameters.useRotation)
        {
            time = Mathf.Max(time, parameters.rotationDuration);
            dely2 = Mathf.Max(dely2, parameters.rotationDely);
            startTwwenerDely = Mathf.Min(dely2, parameters.rotationDely);

            data.rotationTweener.style = parameters.rotationType;
            // Rotation presets are added to the copy's current Euler angles, so they describe a
            // turn from where the object already points.
            data.rotationTweener.from = new Vector3(parameters.rotationFrom.x + data.trans.localEulerAngles.x, parameters.rotationFrom.y + data.trans.localEulerAngles.y, parameters.rotationFrom.z + data.trans.localEulerAngles.z);
            data.rotationTweener.to = new Vector3(parameters.rotationTo.x + data.trans.localEulerAngles.x, parameters.rotationTo.y + data.trans.localEulerAngles.y, parameters.rotationTo.z + data.trans.localEulerAngles.z);
            data.rotationTweener.duration = parameters.rotationDuration;
            data.rotationTweener.delay = parameters.rotationDely;
            data.rotationTweener.animationCurve = parameters.rotationCure;

            data.rotationTweener.ResetToBeginning();
            data.rotationTweener.PlayForward();
        }
        data.startTime = Timer.GetSysTimeSinceStartUp();

        data.callbackTime = parameters.callbackTime + dely;
        data.displayDelyTime = dely;
        data.effectSprite = EffectSprite.UISingleSpriteOnUI;

		// With totalTime 0, lifetime is longest delay + longest duration + dely. For example,
		// alpha 0.3 s after 0.1 s and position 0.5 s after 0.2 s, with dely 0.4, give 0.2 + 0.5 +
		// 0.4 = 1.1 s.
		if (parameters.totalTime>0)
		{
			data.lifeTime = parameters.totalTime + dely;
		}
		else
		{
        data.lifeTime = dely2 + time+dely;
		}
        data.effectCase = EffectCase.TweenerAttach;

        // A delayed copy starts hidden; Update shows it and hides the source once displayDelyTime
        // passes.
        data.trans.gameObject.SetActive(data.displayDelyTime == 0f);
        data.attractor = null;
        this.m_effectList.Add(data);

        return drawTarget.transform;
    }

    /// <summary>
    /// Plays a preset tween on a pooled sprite of the given kind showing imgName, placed at
    /// attachTrans's world position. Unlike the copy-based overload, callbackTime here is the
    /// preset value without dely added, and no source object is kept hidden.
    /// </summary>
    public void AddTweenerAnim(EffectSprite flyCase, string imgName, string attachName, Transform attachTrans, float dely = 0f, Action callback = null)
    {
        TweenAttchmentParameter parameters = null;
        if (this.m_attchmentAnimMaps.ContainsKey(attachName.ToLower()))
        {
            parameters = this.m_attchmentAnimMaps[attachName.ToLower()];
        }
        else
        {
            throw new System.Exception("not found attach anim " + attachName);
        }

        if (parameters.hideSelfOnPlay)
        {
            attachTrans.gameObject.SetActive(false);
        }

        FlyEffectData data = GetFreeFlyEffect(flyCase, imgName, null);
        Vector3 uiFrom = Vector3.zero;
        Vector3 uiTo = Vector3.zero;

        // Tween end points come from the attached object's screen position through the camera that
        // matches the sprite's layer: the game camera for the game-layer kinds and the UI camera
        // for the rest.
        if (data.effectSprite == EffectSprite.GameElemSprite || data.effectSprite == EffectSprite.UISIngleSprite || data.effectSprite == EffectSprite.GameElemSprite1)
        {
            uiFrom = UIToolkits.GetUIObjectScreenPos(attachTrans, m_gameCamera);
            uiTo = UIToolkits.GetUIObjectScreenPos(attachTrans, m_gameCamera);
        }
        else
        {
            uiFrom = UIToolkits.GetUIObjectScreenPos(attachTrans, m_uiCamera);
            uiTo = UIToolkits.GetUIObjectScreenPos(attachTrans, m_uiCamera);
        }

        float time = 0f;
        float dely2 = 0f;
        float startTwwenerDely = 0f;
        data.action = callback;

        data.sprite.spriteName = imgName;
        data.sprite.gameObject.SetActive(true);
        data.sprite.alpha = 1f;

        data.action = callback;
        data.trans.position = attachTrans.position;

        if (parameters.particle != null)
        {
            GameObject ob = UIToolkits.Instantiate(parameters.particle);
            ob.transform.parent = data.trans;
            ob.transform.localScale = Vector3.one;
            ob.transform.localPosition = parameters.particlePos;
            data.tweenParticle = ob;
            data.tweenParticleTime = parameters.particleTime;
            data.effectWaitTime = 1f;
        }

        if (parameters.useAlpha)
        {
            time = Mathf.Max(time, parameters.alphaDuration);
            dely2 = Mathf.Max(dely2, parameters.alphaDely);
            startTwwenerDely = Mathf.Min(dely2, parameters.alphaDely);

            data.alphaTweener.style = parameters.alphaType;
            data.alphaTweener.from = parameters.alphaFrom;
            data.alphaTweener.to = parameters.alphaTo;
            data.alphaTweener.duration = parameters.alphaDuration;
            data.alphaTweener.delay = parameters.alphaDely;
            data.alphaTweener.animationCurve = parameters.alphaCure;

            data.alphaTweener.ResetToBeginning();
            data.alphaTweener.PlayForward();
        }


        if (parameters.usePos)
        {
            time = Mathf.Max(time, parameters.posDuration);
            dely2 = Mathf.Max(dely2, parameters.posDely);
            startTwwenerDely = Mathf.Min(dely2, parameters.posDely);

            data.posTweener.style = parameters.posType;
            if (parameters.posReverse)
            {
                data.posTweener.from = new Vector3(uiFrom.x + parameters.posMoveOffset.x, uiFrom.y + parameters.posMoveOffset.y, uiFrom.y + parameters.posMoveOffset.z);
                data.posTweener.to = uiTo;
            }
            else
            {
                data.posTweener.from = uiFrom;
                data.posTweener.to = new Vector3(uiTo.x + parameters.posMoveOffset.x, uiTo.y + parameters.posMoveOffset.y, uiTo.y + parameters.posMoveOffset.z);
            }

            data.posTweener.duration = parameters.posDuration;
            data.posTweener.delay = parameters.posDely;
            data.posTweener.animationCurve = parameters.posCure;

            data.posTweener.ResetToBeginning();
            data.posTweener.PlayForward();
        }

        if (parameters.useScale)
        {
            time = Mathf.Max(time, parameters.scaleDuration);
            dely2 = Mathf.Max(dely2, parameters.scaleDely);
            startTwwenerDely = Mathf.Min(dely2, parameters.scaleDely);

            data.scaleTweener.style = parameters.scaleType;
            data.scaleTweener.from = new Vector3(parameters.scaleFrom.x * attachTrans.localScale.x, parameters.scaleFrom.y * attachTrans.localScale.y, parameters.scaleFrom.z * attachTrans.localScale.z);
            data.scaleTweener.to = new Vector3(parameters.scaleTo.x * attachTrans.localScale.x, parameters.scaleTo.y * attachTrans.localScale.y, parameters.scaleTo.z * attachTrans.localScale.z);
            data.scaleTweener.duration = parameters.scaleDuration;
            data.scaleTweener.delay = parameters.scaleDely;
            data.scaleTweener.animationCurve = parameters.scaleCure;

            data.scaleTweener.ResetToBeginning();
            data.scaleTweener.PlayForward();
        }

        if (parameters.useRotation)
        {
            time = Mathf.Max(time, parameters.rotationDuration);
            dely2 = Mathf.Max(dely2, parameters.rotationDely);
            startTwwenerDely = Mathf.Min(dely2, parameters.rotationDely);

            data.rotationTweener.style = parameters.rotationType;
            data.rotationTweener.from = new Vector3(parameters.rotationFrom.x + data.trans.localEulerAngles.x, parameters.rotationFrom.y + data.trans.localEulerAngles.y, parameters.rotationFrom.z + data.trans.localEulerAngles.z);
            data.rotationTweener.to = new Vector3(parameters.rotationTo.x + data.trans.localEulerAngles.x, parameters.rotationTo.y + data.trans.localEulerAngles.y, parameters.rotationTo.z + data.trans.localEulerAngles.z);
            data.rotationTweener.duration = parameters.rotationDuration;
            data.rotationTweener.delay = parameters.rotationDely;
            data.rotationTweener.animationCurve = parameters.rotationCure;

            data.rotationTweener.ResetToBeginning();
            data.rotationTweener.PlayForward();
        }
        // The clock matches the one Update reads for this kind: system time for the OnUI kinds and
        // game time otherwise.
        if (flyCase == EffectSprite.UISingleSpriteOnUI||flyCase == EffectSprite.UIBoardSpriteOnUI)
        {
			data.startTime = Timer.GetSysTimeSinceStartUp();
        }
        else
        {
			data.startTime = Timer.GetGameTimeSinceStartUp();
        }

        data.callbackTime = parameters.callbackTime;
        data.displayDelyTime = dely;
        data.effectSprite = flyCase;

		if (parameters.totalTime>0)
		{
			data.lifeTime = parameters.totalTime + dely;
		}
		else
		{
			data.lifeTime = dely2 + time+dely;
		}
        data.effectCase = EffectCase.TweenerAttach;

        data.trans.gameObject.SetActive(data.displayDelyTime == 0f);
        data.attractor = null;
        this.m_effectList.Add(data);
    }

    #endregion

    #region Curves fly effect

    /// <summary>
    /// Shorthand using the "default" curve preset and the preset's own audio.
    /// </summary>
    public float AddFlyEffect(EffectSprite flyCase, string flyImgName, Vector3 from, Vector3 to, float duration = 0f, float startDelay = 0f, Action callback = null)
    {
        return AddFlyEffect(flyCase, flyImgName, "default", string.Empty, from, to, duration, startDelay, callback);
    }

    /// <summary>
    /// Named preset with the preset's own audio.
    /// </summary>
    public float AddFlyEffect(EffectSprite flyCase, string flyImgName, string parameterName, Vector3 from, Vector3 to, float duration = 0f, float startDelay = 0f, Action callback = null)
    {
        return AddFlyEffect(flyCase, flyImgName, parameterName, string.Empty, from, to, duration, startDelay, callback);
    }

    /// <summary>
    /// Unknown names fall back to the "default" preset. A missing "default" throws
    /// KeyNotFoundException.
    /// </summary>
    public FlyEffectAnimationParameter GetFlyEffectParameters(string parameterName)
    {
        if (this.m_animCurveMaps.ContainsKey(parameterName.ToLower()))
        {
            return this.m_animCurveMaps[parameterName.ToLower()];
        }
        else
        {
            return this.m_animCurveMaps["default"];
        }
    }

    /// <summary>
    /// Flies a sprite from from to to using a curve preset and returns when the caller can expect
    /// it: the callback time if positive, else the full lifetime. A duration or startDelay of 0
    /// takes the preset's value, so an explicit zero cannot be asked for.
    /// </summary>
    public float AddFlyEffect(EffectSprite flyCase, string flyImgName, string parameterName, string audio, Vector3 from, Vector3 to, float duration = 0f, float startDelay = 0f, Action callback = null)
    {
        FlyEffectData data = GetFreeFlyEffect(flyCase, flyImgName, null);

        FlyEffectAnimationParameter anim = GetFlyEffectParameters(parameterName);
        if (anim == null)
        {
            return -1f;
        }

        if (duration == 0f)
        {
            duration = anim.flyDuration;
        }
        if (startDelay == 0f)
        {
            startDelay = anim.flyDely;
        }

        // Base lifetime before finishing tweens. With a 0.6 s flight after a 0.2 s delay it is 0.8
        // s.
        float lifeTime = duration + startDelay;
        data.displayDelyTime = startDelay;

        data.trans.localPosition = from;

        if (anim.useMoving)
        {
            data.sprite.gameObject.SetActive(true);
            data.sprite.alpha = 1f;
            data.sprite.enabled = true;
            // A zero flySize keeps the image's native pixel size; otherwise the sprite is forced
            // to the preset's width and height.
            if (anim.flySize == Vector2.zero)
            {
                data.sprite.MakePixelPerfect();
            }
            else
            {
                data.sprite.width = (int)anim.flySize.x;
                data.sprite.height = (int)anim.flySize.y;
            }
            // Draw depth is the base lifetime × 100, truncated, so a 0.75 s flight gets depth 75
            // and draws above shorter ones.
            int depth = (int)(lifeTime * 100);
            if(data.sprite.depth != depth)
            {
                data.sprite.depth = depth;
            }
            // Reset for pooled entries so Update does not apply a previous flight's
            // finishing-tween hiding.
            data.finishedTweenerLifeTime = 0f;
            data.sprite.transform.localScale = Vector3.one;
            data.sprite.spriteName = flyImgName;
            data.posTweener.from = from;
            data.posTweener.to = to;
            data.posTweener.duration = duration;
            data.posTweener.animationCurve = anim.movingPos;
            // The previous flight's completion hook is dropped so only this call's hook, if any,
            // runs on arrival.
            data.posTweener.onFinished.Clear();

            if (anim.withCurveFly)
            {
                data.curvePosTweener.duration = duration;
                data.curvePosTweener.animationCurve = anim.curvePos;

                // Clock adds a curved offset on the inner sprite while the outer object moves
                // straight, which bends the path. XY splits the axes: from (0,0) to (300,200) the
                // outer object tweens to (300,0) and the inner one from 0 to (0,200), each on its
                // own curve.
                if (anim.curveFlyCase == CurveFlyCase.Clock)
                {
                    data.curvePosTweener.from = Vector3.zero;
                    data.curvePosTweener.to = anim.curvePosTo;
                }
                else if (anim.curveFlyCase == CurveFlyCase.XY)
                {
                    data.posTweener.to = new Vector3(to.x, from.y, 0f);
                    data.curvePosTweener.from = Vector3.zero;
                    data.curvePosTweener.to = new Vector3(0, to.y - from.y, 0);
                }
            }

            // The trailing object rides under the sprite. Its tail time keeps the entry alive
            // after the flight: 1 s by default or trailingDuration if set.
            if (anim.trailing != null)
            {
                GameObject trailing = UnityEngine.Object.Instantiate(anim.trailing) as GameObject;
                trailing.transform.parent = data.sprite.transform;
                trailing.transform.localScale = Vector3.one;
                trailing.transform.localPosition = Vector3.zero;
                trailing.name = "trailing";
                trailing.gameObject.SetActive(true);

                if (anim.trailingDuration == 0f)
                {
                    data.effectWaitTime = 1f;
                }
                else
                {
                    data.effectWaitTime = anim.trailingDuration;
                }
                data.trailing = trailing.transform;
            }

            if (anim.useMovingScale)
            {
                // A zero length here falls back to the preset's flyDuration, not to the duration
                // argument.
                if (anim.movingScaleDuration == 0)
                {
                    data.scaleTweener.duration = anim.flyDuration;
                }
                else
                {
                    data.scaleTweener.duration = anim.movingScaleDuration;
                }
                data.scaleTweener.animationCurve = anim.movingScale;
                data.scaleTweener.from = anim.movingScaleFrom;
                data.scaleTweener.to = anim.movingScaleTo;
                data.scaleTweener.style = anim.movingScaleType;
                data.scaleTweener.direction = AnimationOrTween.Direction.Forward;
                data.scaleTweener.ResetToBeginning();
                data.scaleTweener.PlayForward();
                data.scaleTweener.enabled = true;
            }

            if (anim.useMovingRatation)
            {
                if (anim.movingRotationDuration == 0)
                {
                    data.rotationTweener.duration = anim.flyDuration;
                }
                else
                {
                    data.rotationTweener.duration = anim.movingRotationDuration;
                }
                data.rotationTweener.animationCurve = anim.movingRatation;
                data.rotationTweener.from = anim.movingRotationFrom;
                data.rotationTweener.to = anim.movingRotationTo;
                data.rotationTweener.style = anim.movingRotationType;
                data.rotationTweener.direction = AnimationOrTween.Direction.Forward;
                data.rotationTweener.ResetToBeginning();
                data.rotationTweener.PlayForward();
                data.rotationTweener.enabled = true;
            }

            if (anim.useMovingAlpha)
            {
                if (anim.movingAlphaDuration == 0)
                {
                    data.alphaTweener.duration = anim.flyDuration;
                }
                else
                {
                    data.alphaTweener.duration = anim.movingAlphaDuration;
                }
                data.alphaTweener.animationCurve = anim.movingAlpha;
                data.alphaTweener.from = anim.movingAlphaFrom;
                data.alphaTweener.to = anim.movingAlphaTo;
                data.alphaTweener.style = anim.movingAlphaType;
                data.alphaTweener.direction = AnimationOrTween.Direction.Forward;
                data.alphaTweener.ResetToBeginning();
                data.alphaTweener.PlayForward();
                data.alphaTweener.enabled = true;
            }

            // Finishing tweens run when the position tween ends. Their longest delay plus longest
            // duration extends the lifetime: a 0.6 s flight with a 0.3 s finishing scale after 0.1
            // s lives 1.0 s. An arrival effect can also raise the tail wait to arrivedDuration.
            if (anim.useFinishedScale || anim.useFinishedAlpha || anim.useFinishedRotation || anim.arrivedEffect != null)
            {
                float finishedTime = System.Math.Max(anim.finishedAlphaDuration, anim.finishedScaleDuration);
                finishedTime = System.Math.Max(finishedTime, anim.finishedRotationDuration);
                finishedTime = System.Math.Max(finishedTime, anim.finishedRotationDuration);

                float finishedDely = System.Math.Max(anim.finishedAlphaDely, anim.finishedScaleDely);
                finishedDely = System.Math.Max(finishedDely, anim.finishedRotationDely);
                lifeTime += finishedDely + finishedTime;

                if (anim.arrivedEffect != null)
                {
                    data.effectWaitTime = System.Math.Max(anim.arrivedDuration, data.effectWaitTime);
                }

                data.finishedTweenerLifeTime = finishedTime;
                // EventDelegate.Set replaces any earlier hook. The closure sets the loopable
                // tweeners to play once, spawns the arrival effect under the sprite, and restarts
                // each finishing tween that is enabled.
                EventDelegate.Set(data.posTweener.onFinished, delegate()
                {
                    data.rotationTweener.style = UITweener.Style.Once;
                    data.scaleTweener.style = UITweener.Style.Once;
                    data.alphaTweener.style = UITweener.Style.Once;
                    if (anim.arrivedEffect != null)
                    {
                        GameObject arrived = UnityEngine.Object.Instantiate(anim.arrivedEffect) as GameObject;
                        arrived.transform.parent = data.sprite.transform;
                        arrived.transform.localScale = Vector3.one;
                        arrived.transform.localPosition = Vector3.zero;
                        arrived.name = "arrived";
                        arrived.gameObject.SetActive(true);
                    }

                    if (anim.useFinishedRotation)
                    {
                        data.rotationTweener.animationCurve = anim.finishedRotation;
                        data.rotationTweener.from = anim.finishedRotationFrom;
                        data.rotationTweener.to = anim.finishedRotationTo;
                        data.rotationTweener.duration = anim.finishedRotationDuration;
                        data.rotationTweener.delay = anim.finishedRotationDely;
                        data.rotationTweener.direction = AnimationOrTween.Direction.Forward;
                        data.rotationTweener.ResetToBeginning();
                        data.rotationTweener.PlayForward();
                        data.rotationTweener.enabled = true;
                    }
                    if (anim.useFinishedScale)
                    {
                        data.scaleTweener.animationCurve = anim.finishedScale;
                        data.scaleTweener.from = anim.finishedScaleFrom;
                        data.scaleTweener.to = anim.finishedScaleTo;
                        data.scaleTweener.duration = anim.finishedScaleDuration;
                        data.scaleTweener.delay = anim.finishedScaleDely;
                        data.scaleTweener.direction = AnimationOrTween.Direction.Forward;
                        data.scaleTweener.ResetToBeginning();
                        data.scaleTweener.PlayForward();
                        data.scaleTweener.enabled = true;
                    }
                    if (anim.useFinishedAlpha)
                    {
                        data.alphaTweener.animationCurve = anim.finishedAlpha;
                        data.alphaTweener.from = anim.finishedAlphaFrom;
                        data.alphaTweener.to = anim.finishedAlphaTo;
                        data.alphaTweener.duration = anim.finishedAlphaDuration;
                        data.alphaTweener.delay = anim.finishedAlphaDely;
                        data.alphaTweener.direction = AnimationOrTween.Direction.Forward;
                        data.alphaTweener.ResetToBeginning();
                        data.alphaTweener.PlayForward();
                        data.alphaTweener.enabled = true;
                    }
                });
            }
            // The position tween, and the curve tween if used, start only after all settings above
            // are in place.
            data.posTweener.direction = AnimationOrTween.Direction.Forward;

            data.posTweener.ResetToBeginning();
            data.posTweener.PlayForward();
            if (anim.withCurveFly)
            {
                data.curvePosTweener.direction = AnimationOrTween.Direction.Forward;
                data.curvePosTweener.ResetToBeginning();
                data.curvePosTweener.PlayForward();
            }

            // The shadow copies the scale tweener's current settings. These are this flight's
            // moving-scale values only when useMovingScale set them above.
            if (!string.IsNullOrEmpty(anim.shadowImg))
            {
                data.shadow.gameObject.SetActive(true);
                data.shadow.enabled = true;

                data.shadow.spriteName = anim.shadowImg;
                data.shadowScaleTweener.from = data.scaleTweener.from;
                data.shadowScaleTweener.to = data.scaleTweener.to;
                data.shadowScaleTweener.animationCurve = data.scaleTweener.animationCurve;
                data.shadowScaleTweener.duration = data.scaleTweener.duration;
                data.shadowScaleTweener.direction = AnimationOrTween.Direction.Forward;
                data.shadowScaleTweener.ResetToBeginning();
                data.shadowScaleTweener.PlayForward();
            }
        }
        else if (anim.useMovingObj)
        {
            if (anim.movingObj != null)
            {
                data.trans.localPosition = Vector3.zero;
                data.sprite.gameObject.SetActive(false);
                GameObject movingObj = UnityEngine.Object.Instantiate(anim.movingObj) as GameObject;
                movingObj.transform.parent = data.trans;
                movingObj.transform.localScale = Vector3.one;
                movingObj.transform.localPosition = Vector3.zero;
                movingObj.transform.name = "movingObj";
                TweenPosition movingPos = null;
                UISprite itemSprite = UIToolkits.FindComponent<UISprite>(movingObj.transform, "MoveItem");
                if (itemSprite == null)
                {
                    throw new System.Exception(anim.movingObj.name + "找不到 MoveItem!");
                }
                movingPos = movingObj.transform.GetChild(0).GetComponent<TweenPosition>();
                if (movingPos == null)
                {
                    throw new System.Exception(anim.movingObj.name + " 请保证 transform.GetChild(0) 可以获取到位移物件!");
                }
                movingPos.transform.localPosition = from;
                movingPos.from = from;
                // The first child's name picks the split. "Move-XY" tweens straight to to;
                // "Move-X" takes x and hands y to a child "Move-Y"; "Move-Y" does the reverse. A
                // "Target" child, if present, is placed at to.
                if (movingPos.name == "Move-XY")
                {
                    movingPos.to = to;
                }
                else if (movingPos.name == "Move-X")
                {
                    movingPos.to = new Vector3(to.x, 0f, 0f);
                    TweenPosition yMovingPos = UI_Extensions.FindChild<TweenPosition>(movingPos.transform, "Move-Y");
                    if (yMovingPos != null)
                    {
                        yMovingPos.from = Vector3.zero;
                        yMovingPos.to = new Vector3(0f, to.y, 0f);
                    }
                }
                else if (movingPos.name == "Move-Y")
                {
                    movingPos.to = new Vector3(0f, to.y, 0f);
                    TweenPosition xMovingPos = UI_Extensions.FindChild<TweenPosition>(movingPos.transform, "Move-X");
                    if (xMovingPos != null)
                    {
                        xMovingPos.from = Vector3.zero;
                        xMovingPos.to = new Vector3(to.x, 0f, 0f);
                    }
                }
                Transform target = UIToolkits.FindComponent<Transform>(movingObj.transform, "Target");
                if (target != null)
                {
                    target.localPosition = to;
                }
                itemSprite.spriteName = flyImgName;
            }
            else
            {
                throw new System.Exception(anim.curveName + "没有挂载任何位移动画资源!");
            }
        }
        else
        {
            // A preset with neither moving mode enabled is rejected with an exception.
            throw new System.Exception(anim.curveName + "没有勾选任何位移动画!");
        }


        data.effectSprite = flyCase;
        data.action = callback;

        data.audioTime = anim.audioTime;
        // A non-empty audio argument overrides the preset's sound, which plays audioTime seconds
        // after the start.
        if (string.IsNullOrEmpty(audio))
            data.audioName = anim.audioName;
        else
            data.audioName = audio;

        if (flyCase == EffectSprite.UISingleSpriteOnUI || flyCase == EffectSprite.UIBoardSpriteOnUI)
        {
            data.startTime = Timer.GetSysTimeSinceStartUp();
        }
        else
        {
            data.startTime = Timer.GetGameTimeSinceStartUp();
        }
        data.effectCase = EffectCase.TweenerFly;
        data.lifeTime = lifeTime;
        // The callback time counts from startTime and includes the display delay: a preset
        // callbackTime of 0.5 with a 0.2 s delay fires at 0.7 s.
        data.callbackTime = anim.callbackTime + data.displayDelyTime;
        data.attractor = null;

        m_effectList.Add(data);

        // A delayed flight starts hidden, and Update shows it once displayDelyTime has passed.
        data.trans.gameObject.SetActive(data.displayDelyTime == 0f);

        if (data.callbackTime > 0f)
        {
            return data.callbackTime;
        }

        return data.lifeTime;
    }

    /// <summary>
    /// Tweens one sprite's position, scale and alpha with one shared duration and delay. With no
    /// tail wait, the entry is removed and its callback runs at duration + startDelay.
    /// </summary>
    public void AddFlyEffectWithScale(EffectSprite flyCase, string name, Vector2 posFrom, Vector2 posTo, Vector2 scaleFrom, Vector2 scaleTo, float fromAlhpa, float toAlpha, float duration, float startDelay = 0f, Action callback = null)
    {
        FlyEffectData freeFlyEffect = this.GetFreeFlyEffect(flyCase, name, null);
        freeFlyEffect.sprite.gameObject.SetActive(true);
        freeFlyEffect.sprite.MakePixelPerfect();
        freeFlyEffect.posTweener.from = posFrom;
        freeFlyEffect.posTweener.to = posTo;
        freeFlyEffect.posTweener.duration = duration;
        freeFlyEffect.posTweener.delay = startDelay;
        freeFlyEffect.posTweener.ResetToBeginning();
        freeFlyEffect.posTweener.PlayForward();
        freeFlyEffect.scaleTweener.from = scaleFrom;
        freeFlyEffect.scaleTweener.to = scaleTo;
        freeFlyEffect.scaleTweener.duration = duration;
        freeFlyEffect.scaleTweener.ResetToBeginning();
        freeFlyEffect.scaleTweener.delay = startDelay;
        freeFlyEffect.scaleTweener.PlayForward();
        freeFlyEffect.alphaTweener.duration = duration;
        freeFlyEffect.alphaTweener.from = fromAlhpa;
        freeFlyEffect.alphaTweener.to = toAlpha;
        freeFlyEffect.alphaTweener.delay = startDelay;
        freeFlyEffect.alphaTweener.ResetToBeginning();
        freeFlyEffect.alphaTweener.PlayForward();
        freeFlyEffect.effectSprite = flyCase;
        freeFlyEffect.action = callback;
        freeFlyEffect.duration = duration;
        if (flyCase == EffectSprite.UISingleSpriteOnUI || flyCase == EffectSprite.UIBoardSpriteOnUI)
        {
            freeFlyEffect.startTime = Timer.GetSysTimeSinceStartUp();
        }
        else
        {
            freeFlyEffect.startTime = Timer.GetGameTimeSinceStartUp();
        }
        freeFlyEffect.effectCase = EffectCase.TweenerFly;
        freeFlyEffect.lifeTime = duration + startDelay;
        freeFlyEffect.attractor = null;
        this.m_effectList.Add(freeFlyEffect);
    }

    #endregion

    /// <summary>
    /// Moves a pooled particle in a straight line by game time. With a start delay it stays hidden
    /// until Update starts it. A lifeTime of 0 means duration. The audio plays right away whatever
    /// the delay. A 0.3 s tail follows before removal.
    /// </summary>
    public void AddFlyPartile(string name, Vector3 from, Vector3 to, float duration, Transform parant, float startDelay = 0f, float lifeTime = 0f, string audio = "")
    {
        FlyEffectData freeFlyEffect = this.GetFreeFlyEffect(EffectSprite.Particle, name, parant);
        if (startDelay == 0f)
        {
            freeFlyEffect.particle.gameObject.SetActive(true);
            freeFlyEffect.particle.Play();
        }
        if (lifeTime == 0f)
        {
            lifeTime = duration;
        }
        if (!string.IsNullOrEmpty(audio))
        {
            AudioController.Play(audio);
        }
        freeFlyEffect.duration = duration;
        freeFlyEffect.startTime = Timer.GetGameTimeSinceStartUp() + startDelay;
        freeFlyEffect.start = from;
        freeFlyEffect.end = to;
        freeFlyEffect.lifeTime = lifeTime;
        freeFlyEffect.effectWaitTime = 0.3f;
        freeFlyEffect.effectCase = EffectCase.Straight;
        this.m_effectList.Add(freeFlyEffect);
    }

    /// <summary>
    /// Immediate straight particle flight at unit scale, starting at from. The callback runs from
    /// RemoveData after duration plus the 0.3 s tail.
    /// </summary>
    public void AddFlyPartile(string name, Vector3 from, Vector3 to, float duration, Transform parant, Action callback)
    {
        FlyEffectData freeFlyEffect = this.GetFreeFlyEffect(EffectSprite.Particle, name, parant);
        freeFlyEffect.particle.gameObject.SetActive(true);
        freeFlyEffect.particle.Play();
        freeFlyEffect.duration = duration;
        freeFlyEffect.startTime = Timer.GetGameTimeSinceStartUp();
        freeFlyEffect.start = from;
        freeFlyEffect.end = to;
        freeFlyEffect.lifeTime = duration;
        freeFlyEffect.action = callback;
        freeFlyEffect.effectWaitTime = 0.3f;
        freeFlyEffect.effectCase = EffectCase.Straight;
        freeFlyEffect.particle.transform.localPosition = from;
        freeFlyEffect.particle.transform.localScale = Vector3.one;
        this.m_effectList.Add(freeFlyEffect);
    }

    /// <summary>
    /// Scatters several copies of the target sprite's image from from toward to under attractor
    /// physics. Each copy's arrival calls callback with the total count and a 1-based index, then
    /// replays the target's Animation if it has one. A moveCase other than the two attractor cases
    /// adds nothing.
    /// </summary>
    public void PlayFlyEffectWithCount(Camera camera, Transform from, Transform to, int addnum, Action<int, int> callback, EffectCase moveCase, EffectSprite flyCase = EffectSprite.UIBoardSpriteOnUI)
    {
        Vector2 fromPos = UIToolkits.GetUIObjectScreenPos(from, camera);
        int flyCount = 0;
        UISprite effectTarget = null;
        Vector2 toPos = Vector2.zero;
        toPos = UIToolkits.GetUIObjectScreenPos(to, camera);

        effectTarget = to.GetComponent<UISprite>();
        // Copy count: above 100 it is addnum / 10 capped at 20, so 150 gives 15 and 500 gives 20.
        // Otherwise it is addnum / 2 but at least 1, so 7 gives 3 and 0 gives 1.
        if (addnum > 100)
        {
            flyCount = System.Math.Min(addnum / 10, 20);
        }
        else
        {
            flyCount = System.Math.Max(1, addnum / 2);
        }
        string resIcon = effectTarget.spriteName;

        int halfWidth = BaseApplication.BaseSingleton.Width / 2;
        float xOffset = 0f;
        float xSpanOffset = 0f;
        // Starting x speeds fan out across 500 units. From the right half they begin at fromPos.x
        // and fall by 500 / count; from the left they begin at −fromPos.x and rise. With 5 copies
        // from x 100 on a 720-wide screen that gives −100, 0, 100, 200, 300.
        if (fromPos.x > halfWidth)
        {
            xOffset = fromPos.x;
            xSpanOffset = -500f;
        }
        else
        {
            xOffset = -fromPos.x;
            xSpanOffset = 500f;
        }

        float xSpan = xSpanOffset / flyCount;
        for (int i = 0; i < flyCount; i++)
        {
            FlyAttractor attractor = new FlyAttractor();
            // flyIndex is declared inside the loop, so each closure captures its own 1-based
            // value.
            int flyIndex = i + 1;

            // Attractor copies start with a y speed of −100, use pull 400 and gravity 100, and
            // begin attracting after a random 0.2–0.4 s.
            if (moveCase == EffectCase.Attractor)
            {
                attractor.attractor = toPos;
                attractor.attractorAcc = 400f;
                attractor.gravity = 100f;
                attractor.startTime = Time.realtimeSinceStartup;
                attractor.startAttractWaitTime = UnityEngine.Random.Range(0.2f, 0.4f);
                attractor.startSpeed = new Vector2(xOffset + i * xSpan, -100f);
                this.AddFlyEffectWithAttractor(
                               attractor,
                               flyCase,
                               resIcon,
                               fromPos,
                               delegate
                               {
                                   if (callback != null)
                                   {
                                       callback(flyCount, flyIndex);
                                   }
                                   if (effectTarget == null)
                                   {
                                       return;
                                   }
                                   Animation component = effectTarget.GetComponent<Animation>();
                                   if (component != null)
                                   {
                                       component.Rewind();
                                       component.Play();
                                   }
                               },
                               1f
                           );
            }
            else if (moveCase == EffectCase.AttractorReverse)
            {
                // Reverse copies get a random x speed from −150 up to but not including 150, and
                // an upward y speed of 200, or 300 when starting from the right half. They use
                // pull 500 and gravity 100.
                float ys = 200f;
                if (fromPos.x > halfWidth)
                {
                    ys = 300f;
                }

                attractor.attractor = toPos;
                attractor.attractorAcc = 500f;
                attractor.gravity = 100f;
                attractor.startTime = Time.realtimeSinceStartup;
                attractor.startAttractWaitTime = UnityEngine.Random.Range(0.2f, 0.4f);
                attractor.startSpeed = new Vector2(UnityEngine.Random.Range(-150, 150), ys);
                this.AddFlyEffectWithAttractorReverse(
                               attractor,
                               flyCase,
                               resIcon,
                               fromPos,
                               delegate
                               {

                                   if (callback != null)
                                   {
                                       callback(flyCount, flyIndex);
                                   }
                                   if (effectTarget == null)
                                   {
                                       return;
                                   }
                                   Animation component = effectTarget.GetComponent<Animation>();
                                   if (component != null)
                                   {
                                       component.Rewind();
                                       component.Play();
                                   }
                               }, false
                           );
            }
        }
    }

}
