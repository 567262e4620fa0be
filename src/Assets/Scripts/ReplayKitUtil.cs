/*
 * Reports recording as never available and never active; the start and stop calls do nothing.
 */
using UnityEngine;

public class ReplayKitUtil : MonoBehaviour
{

    public static bool isAvailable()
    {
        return false;
    }

    public static bool isRecording()
    {
        return false;
    }

    public static void StartRecording(bool enableMic)
    {   
    }

    public static void StopRecording(bool showPreview)
    {   
    }
}
