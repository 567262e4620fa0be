using UnityEngine;

// An animated hint of the hidden-object game (the hand that shows how to zoom): shown while it plays.
public class AnimateComponent : MonoBehaviour {

	/// <summary>
	/// Playing and stopping only toggle this object's active state.
	/// </summary>
	public void Play()
	{
		gameObject.SetActive(true);
	}

	public void Stop()
	{
		gameObject.SetActive(false);
	}
}
