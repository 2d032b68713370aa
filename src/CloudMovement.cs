/*
 * Drifts a cloud right, wrapping from x 35 back to -35. PlayCloudAnim scales it up, then starts
 * particles and a sound and freezes the drift for 5 to 15 seconds. When that time passes, Update
 * shrinks the cloud, sends it to -35 and resumes drifting.
 */
using UnityEngine;

public class CloudMovement : MonoBehaviour {


	private float speedX;
	static readonly int FromX = -35;
	static readonly int ToX = 35;
	public void Start () {
		// 1 plus 0.4 to 0.6, so 1.4 to 1.6 units per second.
		speedX = 1 + Random.Range(0.4f, 0.6f);
		m_scale = GetComponent<TweenScale> ();
		m_particle = GetComponentInChildren<ParticleSystem> ();
		m_seed = new System.Random ();
	}

	TweenScale m_scale;
	static System.Random m_seed;
	ParticleSystem m_particle;
	float m_displayCloudTime;
	public void Update () {
		// Zero means drifting; any other value is the time the display ends.
		if (m_displayCloudTime == 0) {
			Vector3 newPos = transform.localPosition;
			newPos.x += Time.deltaTime * speedX;
			if (newPos.x > ToX)
					newPos.x = FromX;
			transform.localPosition = newPos;
		} else {
			//粒子结束
			if (Timer.GetSysTimeSinceStartUp () > m_displayCloudTime) {
				m_scale.onFinished.Clear ();
				m_scale.PlayReverse ();
				transform.LocalPositionX (FromX);
				m_displayCloudTime = 0;
			}
		}
	}

	public void PlayCloudAnim(){
		m_scale.onFinished.Clear ();
		m_scale.direction = AnimationOrTween.Direction.Forward;
		m_scale.ResetToBeginning ();
		m_scale.PlayForward ();	
		EventDelegate.Set (m_scale.onFinished, delegate {
			//打开换毛的粒子
			m_particle.Play();
			// Next(5, 16) excludes 16, giving a whole 5 to 15 second display.
			AudioController.Play("CreateCream");
			//m_displayCloudTime设置为持续的结束时间
			m_displayCloudTime = Timer.GetSysTimeSinceStartUp () + (m_seed.Next (5, 16));
		});
	}
}
