/*
 * Runs a loading overlay made of this object's Image and its child Text. LoadScreenOn starts a
 * fade that lowers alpha from 0.5 and raises it back in 0.05 steps every 0.1 s, and the fade
 * restarts itself while active. LoadScreenOff stops the fade and makes both elements fully clear.
 * LockScreen only stores a message and raises a flag; the next Update stops the fade and shows
 * that message in black over a half-transparent black image.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LoadingScript : MonoBehaviour {
    public Color loadingTextColor;
    public string loadText;
    public Sprite loadImageSprte;

    private Image loadI;
    private Text loadT;
    private bool isActive;

    /// <summary>
    /// Set by LockScreen and cleared by Update, so the lock appearance is applied on the next frame
    /// rather than inside the call.
    /// </summary>
    private bool lockScreen;

    void Awake()
    {
        loadI = GetComponent<Image>();
        loadT = GetComponentInChildren<Text>();
    }

    void Update()
    {
        if (lockScreen)
        {
            lockScreen = false;
            StopAllCoroutines();
            loadT.text = loadText;
            loadT.color = Color.black;
            loadI.color = new Color(0,0,0,0.5f);
        }
    }

	/// <summary>
	/// Runs after Awake, so loadI and loadT are already resolved here.
	/// </summary>
	void Start () {
        loadI.sprite = loadImageSprte;
        loadT.text = loadText;
        loadT.color = loadingTextColor;
	}

    public void LoadScreenOn()
    {
        isActive = true;
        StartCoroutine(animateLoadScreen());
    }
    public void LoadScreenOff()
    {
        isActive = false;
        StopAllCoroutines();
        loadI.color = Color.clear;
        loadT.color = Color.clear;
    }

    public void LockScreen(string message)
    {
        loadText = message;
        lockScreen = true;
    }
    /// <summary>
    /// The image keeps its own RGB while the text uses loadingTextColor's RGB; only alpha changes,
    /// over roughly 0.9 s each way.
    /// </summary>
    IEnumerator animateLoadScreen()
    {
        if (isActive)
        {
            for (float i = 0.5f; i > 0.05f; i -= 0.05f)
            {
                loadI.color = new Color(loadI.color.r, loadI.color.g, loadI.color.b, i);
                loadT.color = new Color(loadingTextColor.r, loadingTextColor.g, loadingTextColor.b, i);
                yield return new WaitForSeconds(0.1f);
            }
            for (float i = 0.05f; i < 0.5f; i += 0.05f)
            {
                loadI.color = new Color(loadI.color.r, loadI.color.g, loadI.color.b, i);
                loadT.color = new Color(loadingTextColor.r, loadingTextColor.g, loadingTextColor.b, i);
                yield return new WaitForSeconds(0.1f);
            }
            // Starts a fresh copy instead of looping. isActive is checked at entry, so
            // LoadScreenOff's flag together with StopAllCoroutines ends the chain.
            StartCoroutine(animateLoadScreen());
        }
    }
}
