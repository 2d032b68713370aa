/*
 * Moves an object down at moveSpeed while easing its z rotation toward rotationTo. Below moveToY
 * it either stops (stopWhenEnd) or restarts from the pose saved in Start.
 */
using UnityEngine;

public class FruitMove : MonoBehaviour {
	public float moveSpeed;
	public float rotationSpeed;
	
	public float rotationTo;
	public float moveToY;
	
	public bool stopWhenEnd;
	
	Vector3 m_startPos;
	Vector3 m_startRotation;
	// Use this for initialization
	public void Start () 
	{
		m_startPos = transform.localPosition;
		m_startRotation = transform.localEulerAngles;
	}
	
	bool m_update = true;
	// Update is called once per frame
	public void Update () 
	{
		// With stopWhenEnd false, movement is re-enabled every frame.
		if(!stopWhenEnd)
			m_update = true;
		
		if(m_update)
		{
			transform.LocalPositionY(transform.localPosition.y - moveSpeed * Time.deltaTime);
			
			transform.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(transform.localEulerAngles.z, rotationTo, rotationSpeed * Time.deltaTime));
			
			if(transform.transform.localPosition.y < moveToY)
			{
				if(stopWhenEnd)
					m_update = false;
				else
					Restart();
			}
		}
	}
	
	public void Restart()
	{
		m_update = true;
		// Restart clears stopWhenEnd, so a restarted object loops from then on.
		stopWhenEnd = false;
		transform.localPosition = m_startPos;
		transform.localEulerAngles = m_startRotation;
	}
}
