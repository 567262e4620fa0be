/*
 * Two coroutines start together in Start and drive a loading screen. Loading cycles the dots on a
 * label every half second for as long as the object runs. LoadingProcess moves a slider through
 * nine stages, each waiting on a loaded flag in ServerData.Instance. While a stage's flag is
 * false, the bar creeps forward slowly. Once the flag is true, it steps quickly up to that stage's
 * whole number. After stage nine it waits on the tournament flag before filling the bar.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LoadingText : MonoBehaviour
{
    /// <summary>
    /// Seconds each dot step stays on screen, so a full "." to "..." cycle takes 1.5 seconds.
    /// </summary>
    private const float timer = 0.5f;
    public Text loadingText;
    public Slider slider;
    public Text processText;

    void Start()
    {
        StartCoroutine(Loading());
        StartCoroutine(LoadingProcess());
    }

    IEnumerator Loading()
    {
        while (true)
        {
            loadingText.text = "LOADING.";
            yield return new WaitForSeconds(timer);
            loadingText.text = "LOADING..";
            yield return new WaitForSeconds(timer);
            loadingText.text = "LOADING...";
            yield return new WaitForSeconds(timer);
        }
    }

    IEnumerator LoadingProcess()
    {
        // One slider unit per stage. Stage N is done when the value reaches N, so nine stages fill
        // the bar.
        slider.maxValue = 9;

        processText.text = "Loading Config Data...";
        while (!ServerData.Instance.configLoaded)
        {
            moveSlider();
            yield return null;
        }
        // Catch-up step of 0.1 per frame. From 0.3 it takes about seven frames to reach 1. If
        // creeping already passed the mark, this loop ends at once.
        while (slider.value < 1)
        {
            moveSlider(0.1f);
            yield return null;
        }
        processText.text = "Loading Constants...";
        while (!ServerData.Instance.constantLoaded)
        {
            moveSlider();
            yield return null;
        }
        while (slider.value < 2)
        {
            moveSlider(0.1f);
            yield return null;
        }    

        processText.text = "Loading MetaData...";

        while (!ServerData.Instance.metaDataloaded)
        {
            moveSlider();
            yield return null;
        }
        while (slider.value < 3)
        {
            moveSlider(0.1f);
            yield return null;
        }
        processText.text = "Loading Player Data...";

        while (!ServerData.Instance.playerDataLoaded)
        {
            moveSlider();
            yield return null;
        }
        while (slider.value < 4)
        {
            moveSlider(0.1f);
            yield return null;
        }
        processText.text = "Loading Daily News...";
        while (!ServerData.Instance.doneLoadingDailyNews)
        {
            moveSlider();
            yield return null;
        }
        while (slider.value < 5)
        {
            moveSlider(0.1f);
            yield return null;
        }
        processText.text = "Loading Facebook...";
        while (!ServerData.Instance.doneLoadingFacebookInvites)
        {
            moveSlider();
            yield return null;
        }
        while (slider.value < 6)
        {
            moveSlider(0.1f);
            yield return null;
        }
        processText.text = "Loading Store...";
        while (!ServerData.Instance.store.storeLoaded)
        {
            moveSlider();
            yield return null;
        }
        while (slider.value < 7)
        {
            moveSlider(0.1f);
            yield return null;
        }
        processText.text = "Loading Featured Cards...";
        while (!ServerData.Instance.featureLoaded)
        {
            moveSlider();
            yield return null;
        }
        while (slider.value < 8)
        {
            moveSlider(0.1f);
            yield return null;
        }
        processText.text = "Loading Daily Quest...";
        while (!ServerData.Instance.dailyQuestLoaded)
        {
            moveSlider();
            yield return null;
        }
        while (slider.value < 9)
        {
            moveSlider(0.1f);
            yield return null;
        } 
        processText.text = "Done Loading";
 
        // The tournament wait creeps at the slow rate and shows no stage text of its own.
        while (!ServerData.Instance.tourServerData.doneLoadingTournament)
        {
            moveSlider(0.0001f);
            yield return null;
        }
        // Unity's Slider clamps to maxValue (9), so this leaves the bar full.
        slider.value = 10;
        processText.text = "Done Loading";
    }

    /// <summary>
    /// Moves the bar only while ServerData reports an internet connection. With no connection the
    /// value stays put, so the catch-up loops wait until the connection returns.
    /// </summary>
    void moveSlider(float speed=0.0001f)
    {
        if (ServerData.Instance.internetConnected)
        {
            slider.value += speed;
        }
    }

    private void OnDisable()
    {
        StopCoroutine(Loading());
        StopCoroutine(LoadingProcess());
    }
}
