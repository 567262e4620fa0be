using System;
using UnityEngine;
using UnityEngine.UI;
using Parse;

/// <summary>
/// Episode value script show the episode value and also handles timer component if needed.
/// </summary>
public class EpisodeValue : MonoBehaviour {
	/// <summary>
	/// The episode value.
	/// </summary>
	public int episodeValue;
	/// <summary>
	/// Episode lock timer text
	/// </summary>
	public Text episodeTimeText;
	// Use this for initialization
	void Start () 
	{
	}

	public void setEpisodeTimerText(DateTime endDate) {
		float ts = Util.GetRemainingTimeInSeconds(endDate);
		if(ts > 0) {
			episodeTimeText.transform.parent.gameObject.SetActive(true);
			StartCoroutine(Util.CountDown(ts, episodeTimeText, disableLockOnExpire));
		}else{
			disableLockOnExpire();
		}
	}
	
	private void disableLockOnExpire() {
		episodeTimeText.transform.parent.gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
