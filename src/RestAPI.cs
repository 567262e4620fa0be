/*
 * Fetches the backend service name from a config server and falls back to "parse". Awake stores
 * the component as a static instance. GetServerURL calls back "parse" at once if no instance has
 * awoken yet. Otherwise it runs a coroutine on that instance, which requests the config URL with
 * game, platform and version parameters. The coroutine then stores the response text, or "parse"
 * on error, and passes it to the callback.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Manages our Rest calls.
/// </summary>
public class RestAPI : MonoBehaviour
{
    private static RestAPI instance;
    [SerializeField]
    private string backendService;

    [SerializeField]
    private string configServerUrl;

    public static string Platform
    {
        get
        {
            return "android";
        }
    }

    private static string Version
    {
        get
        {
            // Dots are stripped for the query string, so "1.2.3" becomes "123".
            return CurrentBundleVersion.version.Replace(".", string.Empty);
        }
    }

    void Awake()
    {
        instance = this;
    }

    public static void GetServerURL(System.Action<string> callback)
    {
        if (instance == null)
        {
            callback("parse");
        }else
        {
            instance.StartCoroutine(instance.GetServerURLHelper(callback));
        }
    }

    IEnumerator GetServerURLHelper(System.Action<string> callback)
    {
        string fullUrl = configServerUrl + "?game=grimm&platform=" + Platform + "&version=" + Version;
        Debug.Log("GetServerUrl Full Url: " + fullUrl);

        WWW www = new WWW(fullUrl);
        // The coroutine suspends here until the request finishes, so the callback runs on a later
        // frame.
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            Debug.Log("GetServerUrl Success: " + www.text);
            instance.backendService = www.text;
        }
        else
        {
            Debug.Log("GetServerUrl Error: " + www.error);
            instance.backendService = "parse";
        }
        callback(instance.backendService);
    }
}
