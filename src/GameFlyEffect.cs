/*
 * Queues fly-to-target effects for fish or gift icons. It is a single shared instance, and its
 * Update must be called repeatedly. Each request clones the hidden "FishEffect" template and adds
 * it to a list. Only the head item runs; later ones keep needWait set until earlier items finish
 * and Waitting is false. A clone waits in the FishIdel animator state, flies to the target's
 * screen position, and is destroyed once it reaches FishToHide. Its OnFlyEnd callback then runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GameFlyEffect{
	public static GameFlyEffect Instance;
	/// <summary>
	/// A second construction throws; CheckInit creates the instance only when none exists.
	/// </summary>
	public GameFlyEffect(){
		if (Instance == null) {
			Instance = this;
			OnCreate ();
		} else {
			throw new System.Exception ("重复的实例");
		}
	}

	public bool Waitting{ get; set;}

	public static void CheckInit(){
		if (Instance == null) {
			new GameFlyEffect ();
		}
	}

	GameObject m_flyobj;

	List<FlyEffect> m_dealingEffect = new List<FlyEffect>();

	public static float fishToHideWaitTime = 1f;
	public void OnCreate ()
	{
		// The scene needs a "FishEffect" object; it is hidden because it only serves as the
		// template for clones.
		m_flyobj = GameObject.Find ("FishEffect");
		m_flyobj.gameObject.SetActive (false);
	}

	public	void Update ()
	{
		System.Action OnFlyFinish = null;
		for(int i = 0; i < m_dealingEffect.Count; i++){
			var item = m_dealingEffect[i];
			if (item == null)
				continue;
			// Queued items are skipped, but starttime was set when they were added, so the idle
			// wait may already have elapsed once they are released.
			if (item.needWait){
				continue;
			}

			var state = item.anim.GetCurrentAnimatorStateInfo(0);

			//鱼到达指定位置后，启动时间

			if(!item.isStart && state.IsName("Base.FishIdel") && (Timer.GetGameTimeSinceStartUp() - item.starttime  > fishToHideWaitTime))
			{
				// Runs once per item (isStart): after FishIdel plus fishToHideWaitTime, the
				// animator moves to state 1 and the tween starts.
				item.starttime = Timer.GetGameTimeSinceStartUp();
				item.anim.SetInteger ("state", 1);
				item.posTween.ResetToBeginning ();
				item.posTween.PlayForward ();
				//飞行的时间持续长一点
				item.posTween.duration = 0.95f;
				// The target is read at launch through the given camera, so it reflects where
				// destTrans is at that moment.
				item.posTween.to = UIToolkits.GetUIObjectScreenPos (item.destTrans, item.camera);
				//飞行前的回调用
				if(item.OnBeforeFly != null)
				{
					item.OnBeforeFly();
				}
				item.OnBeforeFly = null;
				item.isStart = true;

			// 购买鱼到达目的地之后，回调
			}
			else if(state.IsName("Base.FishToHide") && (Timer.GetGameTimeSinceStartUp() - item.starttime > 1f))
			{
				// One second after launch in FishToHide the clone is destroyed. Its slot is nulled
				// rather than removed, so loop indices stay valid.
				item.starttime = Timer.GetGameTimeSinceStartUp();

				item.flyimg.gameObject.SetActive(false);

				GameObject.Destroy(item.flyimg.gameObject);
				// Only the last finished item's callback from this pass is kept. It runs after the
				// list is compacted.
				OnFlyFinish = item.OnFlyEnd;

				m_dealingEffect[i] = null;

			}
		}

		// E.g. with A running and B queued, A finishing nulls its slot. RemoveAll makes B the
		// head, and B's needWait clears, so B starts on a later Update.
		if (m_dealingEffect.Count > 0 && !Waitting){
			m_dealingEffect.RemoveAll (p => p == null);
			if (m_dealingEffect.Count > 0){
				m_dealingEffect [0].needWait = false;
			}
		}

		if(OnFlyFinish != null)
			OnFlyFinish ();
	}



	private class FlyEffect{
		public UISprite flyimg;
		public Animator anim;
		public TweenPosition posTween;
		public float starttime;
		public System.Action OnFlyEnd;
		public System.Action OnBeforeFly;
		public bool needWait;
		public int flyid;
		public Transform destTrans;
		public Camera camera;
		public bool isStart;
	}

	public void PlayFishOrGiftEffect (string spname, Vector2 spsize, Vector3 posfrom, Transform destTrans, Camera camera, System.Action flyEndCallback = null, System.Action beforeFlyCallback = null){

		var item = new FlyEffect ();
		var go = GameObject.Instantiate(m_flyobj);
		item.flyimg = go.GetComponent<UISprite>();
		item.anim = go.GetComponent<Animator>();
		item.flyimg.transform.parent = m_flyobj.transform.parent;
		item.flyimg.transform.localScale = m_flyobj.transform.localScale;
		item.flyimg.spriteName = spname;
		item.flyimg.MakePixelPerfect ();
		item.flyimg.transform.localPosition = posfrom;

		// A zero size keeps the MakePixelPerfect size; otherwise width and height are truncated to
		// ints.
		if (spsize != Vector2.zero) {
			item.flyimg.width = (int)spsize.x;
			item.flyimg.height = (int)spsize.y;
		}
	
		item.posTween = item.flyimg.GetComponent<TweenPosition>();
		item.posTween.enabled = false;
		item.posTween.from = posfrom;
		
		item.destTrans = destTrans;
		item.OnFlyEnd = flyEndCallback;
		item.OnBeforeFly = beforeFlyCallback;
		item.starttime = Timer.GetGameTimeSinceStartUp();


		item.camera = camera;
		item.flyimg.gameObject.SetActive(true);


		m_dealingEffect.Add(item);
		item.flyid = m_dealingEffect.Count - 1;
		// The first item plays at once unless Waitting is set; every later item starts queued.
		if (m_dealingEffect.Count > 1 || Waitting) {
			item.needWait = true;
		}
	}

	public int GetWaittingCount(){
		if (m_dealingEffect != null)
			return m_dealingEffect.Where (p => p != null).Count (p => p.needWait);
		return 0;
	}

	/// <summary>
	/// Destroys every live clone without calling any OnFlyEnd.
	/// </summary>
	public void Clear(){
		for(int i = 0; i < m_dealingEffect.Count; i++){
			var item = m_dealingEffect[i];
			if (item == null){
				continue;
			}
			GameObject.Destroy(item.flyimg.gameObject);

		}
		m_dealingEffect.Clear ();
	}
}
