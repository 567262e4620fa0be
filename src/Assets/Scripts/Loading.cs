/*
 * Loading indicator whose show method simply activates its game object.
 */
using UnityEngine;
public class Loading : MonoBehaviour
{

	public bool useCustomOpenScale = true;

	void Start ()
	{

	}

	public void show ()
	{

		gameObject.SetActive (true);
	}
}
