/*
 * Drives the settings window. Start reads the volumes of the "soundObj" and "musicObj"
 * AudioSources into the sliders and sets the toggles from the player and ServerData. The slider
 * handlers then change those volumes live, and closing saves both slider values to PlayerPrefs.
 * Facebook login is started by a button. Update then polls until the player shows as logged in and
 * disables the button. Update also saves the player whenever ServerData raises its
 * facebookAddToUser flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsWindow : MonoBehaviour
{

    /// <summary>
    /// Cached in Start. Update and OnToggle_uniBill use it, so they rely on Start having run first.
    /// </summary>
    ServerData srvr;
    public Slider soundSlider;
    /// <summary>
    /// Stays null when no "soundObj" exists. Every handler checks it through Unity's object-to-bool
    /// test before use.
    /// </summary>
    AudioSource sound;
    public Slider musicSlider;
    AudioSource music;
    public Button facebookButton;
    public HomeScreenManager homeScreen;
    public Toggle uniBillToggle;

    /// <summary>
    /// Set when this window starts a Facebook connect, and cleared by Update once the player is
    /// logged in.
    /// </summary>
    bool loggedIntoFacebook = false;

    private TopBar_Canvas topBar;

    public GameObject messagePanel;

    public Toggle notificationToggle;

    void Start()
    {
        srvr = ServerData.Instance;

        if (GameObject.Find("soundObj"))
        {
            sound = GameObject.Find("soundObj").GetComponent<AudioSource>();
            soundSlider.value = sound.volume;
        }
        if (GameObject.Find("musicObj"))
        {
            music = GameObject.Find("musicObj").GetComponent<AudioSource>();
            musicSlider.value = music.volume;
        }

        if (ServerData.Instance.my_player.fb_loggedIn)
        {
            facebookButton.interactable = false;
        }

        // The notification toggle shows "on" when the player's isNotificationOff flag is false.
        uniBillToggle.isOn = srvr.isUniBillOn;
        notificationToggle.isOn = !ServerData.Instance.my_player.isNotificationOff;
    }

    void Update()
    {
        if (loggedIntoFacebook && ServerData.Instance.my_player.fb_loggedIn)
        {
            loggedIntoFacebook = false;
            facebookButton.interactable = false;
        }

        // The flag is consumed once, then the player is saved, so each raise causes one save.
        if (srvr.facebookAddToUser)
        {
            srvr.facebookAddToUser = false;
            srvr.my_player.savePlayer();
        }
    }

    /// <summary>
    /// Flips the stored flag instead of reading the toggle, so the two match only while every
    /// change comes through here.
    /// </summary>
    public void OnToggle_uniBill()
    {
        srvr.isUniBillOn = !srvr.isUniBillOn;
    }

    /// <summary>
    /// Puts the player's tutorial back to the main-menu state and deletes the four PlayerPrefs
    /// tutorial keys. It then asks the home screen to apply the tutorial states again.
    /// </summary>
    public void OnButton_ResetTutorial()
    {
        ServerData.Instance.my_player.setTutorialState(ServerData.Instance.my_player.t_mainMenu);
        if (PlayerPrefs.HasKey("ActivateCCTutorial"))
        {
            PlayerPrefs.DeleteKey("ActivateCCTutorial");
        }

        if (PlayerPrefs.HasKey("ActivateBFCTutorial"))
        {
            PlayerPrefs.DeleteKey("ActivateBFCTutorial");
        }

        if (PlayerPrefs.HasKey("ActivateEnhanceTutorial"))
        {
            PlayerPrefs.DeleteKey("ActivateEnhanceTutorial");
        }

        if (PlayerPrefs.HasKey("ActivateEvolveTutorial"))
        {
            PlayerPrefs.DeleteKey("ActivateEvolveTutorial");
        }

        homeScreen.TutorialStates();
    }

    public void OnButton_ShowCredits()
    {
    }

    /// <summary>
    /// Starts a connect only when not already logged in. The button itself is disabled later by
    /// Update.
    /// </summary>
    public void OnButton_Facebook()
    {
        if (!ServerData.Instance.my_player.fb_loggedIn)
        {
            ServerData.Instance.FB_connect.init();
            loggedIntoFacebook = true;
        }
    }

    public void OnSlider_AdjustSound()
    {
        if (sound)
        {

            sound.volume = soundSlider.value;
        }
    }

    public void OnButon_About()
    {
        if (sound)
        {
            sound.GetComponent<GameSound>().PlayButtonSound();
        }
    }

    public void OnSlider_AdjustMusic()
    {
        if (music)
        {
            music.volume = musicSlider.value;
        }
    }

    /// <summary>
    /// Saves both slider values under "soundSaved" and "musicSaved" and plays the button sound;
    /// nothing here hides the window.
    /// </summary>
    public void OnButton_Close()
    {
        PlayerPrefs.SetFloat("soundSaved", soundSlider.value);
        PlayerPrefs.SetFloat("musicSaved", musicSlider.value);
        if (sound)
        {
            sound.GetComponent<GameSound>().PlayButtonSound();
        }
    }

    public void OnButton_Support()
    {
        if (sound)
        {
            sound.GetComponent<GameSound>().PlayButtonSound();
        }
        homeScreen.SendSupportEmail(null, null);
    }

    public void OnButton_Showtime()
    {
        Application.OpenURL("http://www.sho.com/sho/penny-dreadful/home");
    }

    public void OnButton_Help()
    {
        Application.OpenURL(Values.tournamentRulesPage);
    }

    /// <summary>
    /// The toggle means "notifications on", so the stored flag is its inverse, and the player is
    /// saved right away.
    /// </summary>
    public void OnToggle_Notification()
    {
        if (notificationToggle != null)
        {
            ServerData.Instance.my_player.isNotificationOff = !notificationToggle.isOn;
            ServerData.Instance.my_player.savePlayer();
        }
    }
}
