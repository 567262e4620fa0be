/*
 * Spins the object's RectTransform around its z axis by speed degrees every frame, in a coroutine
 * started at Start; without a RectTransform nothing turns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AutoRotate : MonoBehaviour {
	private RectTransform objRect;
	public float speed = 5;
	// Use this for initialization
	void Start () {
		objRect = gameObject.GetComponent<RectTransform> ();
		StartCoroutine (Rotate ());
	}
	
	IEnumerator Rotate () {
		if(objRect)
		{
			while (true)
			{
				objRect.localEulerAngles = new Vector3 (0.0f, 0.0f, objRect.localEulerAngles.z + speed); 
				yield return null;
			}
		}
		
	}
}
