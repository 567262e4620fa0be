using UnityEngine;

public class ReplayKitUtil : MonoBehaviour
{

    public static bool isAvailable()
    {
        bool result = false;
        return result;
    }

    public static bool isRecording()
    {
        bool result = false;
        return result;
    }

    public static void StartRecording(bool enableMic)
    {   
    }

    public static void StopRecording(bool showPreview)
    {   
    }
}
