/*
 * Counts down to a collection's expiry on this object's Text and notifies its CollectionDetail
 * when time runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TimerScript : MonoBehaviour {
    public bool isTimer;
    public System.DateTime timer;
    public CollectionDetail collDetail;
    void Start () {

    }
	
	// Update is called once per frame
	void Update () {
		
	}
    void OnEnable() {



    }

    void OnDisable() {

 
    }

    /// <summary>
    /// Takes the remaining seconds from expiredAt minus server time, then starts Util.CountDown
    /// with an "Expires in: " prefix and HandleExpiredCollections as the completion callback.
    /// </summary>
    public void InitTimer(CollectionsMeta collMeta,CollectionDetail collectionDetail)
    {
        isTimer = true;
        timer = collMeta.expiredAt;
        collDetail = collectionDetail;
        if (isTimer)
        {
            System.TimeSpan differenceInTimeSpan = timer.Subtract(ServerData.Instance.GetCurrentServerTime());
            float differenceInTime = (float)differenceInTimeSpan.TotalSeconds;
            StartCoroutine(Util.CountDown(differenceInTime, GetComponent<Text>(), () => {
                collDetail.HandleExpiredCollections();
            }, "Expires in: ", false, null, true));
        }
    }

}
