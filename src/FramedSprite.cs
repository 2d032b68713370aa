using UnityEngine;

//逐帧图对象
public class FramedSprite : MonoBehaviour {
	//图片名称前缀
	public string prefix;

	//总帧数
	public int frameCount;

	//帧率
	public float frameRate;

	public bool bLoop = true;

	UISprite m_sprite;
	float m_lastFrameTime;
	int curFrame;
	int randFrameStart;
	string defaultSprite;
	void Start () {
		m_sprite = GetComponent<UISprite>();
		m_lastFrameTime = Timer.GetSysTimeSinceStartUp();
		// Looping copies start at a random frame from 0 to 7 so several copies are out of step.
		curFrame = bLoop ? Random.Range(0, 8) : 0;
		defaultSprite = prefix + "4";
	}

	public void ResetToBeginningPos(){
		curFrame = 0;
	}

	void Update () {
		// A non-looping animation holds on prefix+"4" after its last frame.
		if (!bLoop && curFrame + 1 >= frameCount) {
			m_sprite.spriteName = defaultSprite;
			return;
		}

		//分帧计算
		if(Timer.GetSysTimeSinceStartUp() - m_lastFrameTime > (1/frameRate))
		{
			m_lastFrameTime = Timer.GetSysTimeSinceStartUp();

			curFrame ++;
			// Frame numbers are 1-based, e.g. curFrame 8 with frameCount 8 gives frame 1 and
			// sprite prefix+"1".
			int frame = (curFrame + randFrameStart) % frameCount;
			m_sprite.spriteName = prefix + (frame + 1);
		}
	}
}
