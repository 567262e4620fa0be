/*
 * Shows or hides an event-quest button and runs its click action. Start caches the server data and
 * positions the button. Update then waits until the server is ready and checks the button's
 * visibility once. checkShowButton shows a countdown to the first season-0 sublocation's end date.
 * When that date passes, it sets Values.seasonExpiredOffset and hides the button. init supplies
 * the click callback that OnMouseDown calls.
 */
using UnityEngine;
using System;

public class EventQuests : MonoBehaviour {
    
    private System.Action btnAction;
    ServerData srvr;

    int state = 0;

    TextMesh eventQuestText;



	// Use this for initialization
	void Start () {
        srvr = ServerData.Instance;



        Util.aspectPos(this.gameObject,false,true, false);
	}

    public void init(System.Action action) {
        btnAction = action;
    }

    void Update () {

        if (state == 0) {
            if (!Values.serverInitComplete()) {
                return;
            }

            if (!srvr.seasonsDict.ContainsKey(0) || !srvr.my_player.questTutDone) {
                gameObject.SetActive(false);
            }

            // Incrementing state makes this check run only once, on the first frame after the
            // server is ready.
            state += 1;
        }
    }

    public void disableButtonOnExpire() {
        gameObject.SetActive(false);

        Values.seasonExpiredOffset = 1;
    }
        
    public void checkShowButton() {
        // The server data is fetched again here because this may be called before Start has run.
        srvr = ServerData.Instance;
        float secondsToEnd = -1;
        eventQuestText = GetComponentInChildren<TextMesh>();
        if (eventQuestText != null) {
            eventQuestText.text = "EVENT QUESTS";
            if (srvr.seasonsDict.ContainsKey(0)) {
                // This assumes season 0 has at least one episode, location and sublocation. A
                // MinValue end date means there is no timer.
                SubLocationMeta tmp = srvr.seasonsDict[0].myEpisodes[0].locationsList[0].subLocations[0];

                if (tmp.eventEndDate != DateTime.MinValue) {
                    
                    secondsToEnd = Util.GetRemainingTimeInSeconds(tmp.eventEndDate);

                    // An end time already past flags the season as expired, so the check below
                    // hides the button.
                    if (secondsToEnd <= 0) {
                        Values.seasonExpiredOffset = 1;
                    }

                    StartCoroutine(Util.CountDown(secondsToEnd, null, disableButtonOnExpire, eventQuestText.text + Environment.NewLine, true, eventQuestText, true, false));
                }
            }
        }

        if (srvr.my_player.seasonIdx == 0 || !srvr.seasonsDict.ContainsKey(0) || !srvr.my_player.questTutDone || Values.seasonExpiredOffset == 1) {
            gameObject.SetActive(false);
        }
        else {
            gameObject.SetActive(true);
        }
    }


    void OnMouseDown() {

        if (GameObject.Find("soundObj") != null) {
            GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
        }

        // Throws if init was never called, since btnAction is then null.
        btnAction();
    }
}
