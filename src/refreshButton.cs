/*
 * Caches the Button and the child Text of this object when Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class refreshButton : MonoBehaviour {
    private Button rButton;
    private Text rTimerText;
	// Use this for initialization
	void Start () {
        rButton = GetComponent<Button>();
        rTimerText = GetComponentInChildren<Text>();
	}
}
