/*
 * Keeps one Singleton alive across scene loads. Any later copy destroys its own GameObject in
 * Awake.
 */
using UnityEngine;

public class Singleton : MonoBehaviour {

	static Singleton instance = null;
	public static Singleton Instance { get { return Singleton.instance; } }

	void Awake() {
		if (instance != null && instance != this) { 
			Destroy(this.gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(this.gameObject);
	}

}
