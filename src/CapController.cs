/*
 * Swaps a bird's cap sprite to lean or bounce frames while the bird moves, then settles it back to
 * the base frame. Reset must run first, since it fetches the sprite and seeds the stored positions
 * and sample time that Update compares against. StartMove arms the animation by stamping a start
 * time. Update picks a tilt frame from the grandparent's z rotation, or else a vertical frame from
 * recent y movement. Once no frame applies and half a second has passed since StartMove, it
 * disarms itself. SetExplode and SetHide replace the sprite and stop Update while set.
 */
using UnityEngine;

public class CapController : MonoBehaviour
{
	public int BirdIndex;

	private UISprite m_sprite;

	private float m_lastGetPosTime;

	private bool m_bBasePos = true;

	private bool m_bBaseAngel = true;

	private bool m_bExplode;

	private bool m_bHide;

	/// <summary>
	/// Zero means idle: Update does nothing until StartMove sets it, and it is cleared again once
	/// motion stops.
	/// </summary>
	private float m_startMoveTime;

	/// <summary>
	/// These are the two most recent sampled positions. Update sums the y change against both, so
	/// motion is judged over two samples.
	/// </summary>
	private Vector3 m_lastPos0;

	private Vector3 m_lastPos1;

	public void Start()
	{
		if (m_sprite == null)
		{
			m_sprite = GetComponent<UISprite>();
		}
	}

	public void StartMove()
	{
		m_startMoveTime = Timer.GetGameTimeSinceStartUp();
	}

	public void Reset()
	{
		m_lastPos0 = base.transform.position;
		m_lastPos1 = base.transform.position;
		m_lastGetPosTime = Timer.GetGameTimeSinceStartUp();
		m_bBasePos = true;
		m_bBaseAngel = true;
		m_sprite = GetComponent<UISprite>();
		m_bExplode = false;
		m_bHide = false;
		m_sprite.spriteName = "Bird" + BirdIndex + "_Cap_Base";
	}

	public void SetExplode()
	{
		if (m_sprite != null)
		{
			m_bExplode = true;
			m_sprite.spriteName = "Bird" + BirdIndex + "_Cap_Exploded";
		}
	}

	public void SetHide(bool bVal)
	{
		m_bHide = bVal;
		if (m_bHide)
		{
			m_sprite.spriteName = string.Empty;
		}
		else
		{
			m_sprite.spriteName = "Bird" + BirdIndex + "_Cap_Base";
		}
	}

	private void Update()
	{
		if (m_startMoveTime == 0f || m_bExplode || m_bHide || !(Timer.GetGameTimeSinceStartUp() > m_lastGetPosTime + 0.05f))
		{
			return;
		}
		bool flag = false;
		bool flag2 = false;
		// Euler z comes in the range 0..360. Folding values over 180 gives a signed angle, e.g.
		// 350 becomes -10, which picks Right1.
		float num = base.transform.parent.parent.rotation.eulerAngles.z;
		if (num > 180f)
		{
			num -= 360f;
		}
		if (num > 5f && num < 25f)
		{
			m_sprite.spriteName = "Bird" + BirdIndex + "_Cap_Left1";
			flag = true;
			m_bBaseAngel = false;
		}
		else if (num > 25f)
		{
			m_sprite.spriteName = "Bird" + BirdIndex + "_Cap_Left2";
			flag = true;
			m_bBaseAngel = false;
		}
		else if (num < -5f && num > -25f)
		{
			m_sprite.spriteName = "Bird" + BirdIndex + "_Cap_Right1";
			flag = true;
			m_bBaseAngel = false;
		}
		else if (num < -25f)
		{
			m_sprite.spriteName = "Bird" + BirdIndex + "_Cap_Right2";
			flag = true;
			m_bBaseAngel = false;
		}
		if (!flag)
		{
			// E.g. y 1.02 with samples 1.01 and 1.005 gives 0.025, which picks Up1. The down
			// thresholds are wider than the up ones.
			float num2 = base.transform.position.y - m_lastPos0.y;
			num2 += base.transform.position.y - m_lastPos1.y;
			if (Mathf.Abs(num2) > 0.005f)
			{
				if (num2 > 0.01f && num2 < 0.03f)
				{
					m_sprite.spriteName = "Bird" + BirdIndex + "_Cap_Up1";
					m_bBasePos = false;
					flag2 = true;
				}
				else if (num2 > 0.03f)
				{
					m_sprite.spriteName = "Bird" + BirdIndex + "_Cap_Up2";
					m_bBasePos = false;
					flag2 = true;
				}
				else if (num2 < -0.015f && num2 > -0.05f)
				{
					m_sprite.spriteName = "Bird" + BirdIndex + "_Cap_Down1";
					m_bBasePos = false;
					flag2 = true;
				}
				else if (num2 < -0.05f)
				{
					m_sprite.spriteName = "Bird" + BirdIndex + "_Cap_Down2";
					m_bBasePos = false;
					flag2 = true;
				}
			}
		}
		if (!flag && !flag2)
		{
			if (!m_bBaseAngel || !m_bBasePos)
			{
				m_sprite.spriteName = "Bird" + BirdIndex + "_Cap_Base";
				m_bBasePos = true;
				m_bBaseAngel = true;
			}
			if (Timer.GetGameTimeSinceStartUp() - m_startMoveTime > 0.5f)
			{
				m_startMoveTime = 0f;
			}
		}
		else
		{
			// Positions and sample time only advance when a frame was chosen. While the cap is at
			// rest, Update therefore rechecks every frame rather than every 0.05 s.
			m_lastPos1 = m_lastPos0;
			m_lastPos0 = base.transform.position;
			m_lastGetPosTime = Timer.GetGameTimeSinceStartUp();
		}
	}
}
