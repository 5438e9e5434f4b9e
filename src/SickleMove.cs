/*
 * Each frame, moves the object to the world point under the first touch. Between touches it stays
 * at the last touched point, starting at the origin.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SickleMove : MonoBehaviour
{
        private Vector3 m_pos;
		
		
		void Start ()
		{
			m_pos = default(Vector3);
		}
		
		void Update ()
		{
			if(Input.touchCount > 0)
			{
				if(Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(0).phase == TouchPhase.Moved)
				{
					m_pos = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
				}
			}
			transform.position = m_pos;
		}
}
