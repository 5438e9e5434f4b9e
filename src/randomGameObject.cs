/*
 * On wake, deactivates element 0 of objectPool and activates one element picked at random.
 */
using UnityEngine;


	public class randomGameObject : MonoBehaviour 
	{
		public GameObject[] objectPool;

		int currentIndex;

		private void Awake()
		{
			int newIndex = Random.Range(0, objectPool.Length);

			objectPool[currentIndex].SetActive(false);
			currentIndex = newIndex;	
			objectPool[currentIndex].SetActive(true);
		}
	}
