/*
 * Drives one opponent card tile in a PVP or tournament list. AssignCardData receives a CardData
 * plus the shared YesNoButton and Rematch_panel, then fills in the portrait, symbol, name/level
 * label and bonus badge. The fill runs as a coroutine that first waits until the card's meta id is
 * known. Clicking the tile opens the rematch panel's new-match dialog, and confirming sends the
 * stored card's ids to ValidatePVPBattle. Awake needs one of the two canvases in the scene,
 * because the blocker is taken from it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

public class PVP_cardUI : MonoBehaviour {

	private ServerData srvr;
    private CardData data;
	public Image cardUIImage;
    public Image symbolImage;
    public Image backgroundImage;
    public Text levelText;
    private YesNoButton yesNoButton;
    private Rematch_panel rematchPanel;
    private GameSound sounds;
    public GameObject blocker;
    private int tourId;
    public Image facebookIcon;
    public GameObject bonusPanel;
    public Text bonusText;
    public Button cardButton;
    public GameObject starPanel;
    public GameObject starObj;

    /// <summary>
    /// Looks for the PVP canvas first and falls back to the tournament canvas; if neither exists,
    /// go stays null and the FindChild call fails.
    /// </summary>
    void Awake () {
        srvr = ServerData.Instance;
        var go = GameObject.Find("PVPMain_Canvas");
        if (go == null) go = GameObject.Find("Tournament_Canvas");
        
        blocker = go.transform.FindChild("blocker").gameObject;
    }

	/// <summary>
	/// Does nothing until the coroutine has stored data with a non-empty player id, so clicks made
	/// while the card is still loading are ignored.
	/// </summary>
	public void OnClick(){
        UnityEngine.Events.UnityAction action = delegate {
            YesNoFunction();
        };
        
        if (data != null && !string.IsNullOrEmpty(data.playerObjectId))
        {
            rematchPanel.CreateNewMatchPanel(data, YesNoFunction, cardUIImage, symbolImage);
        }
	}

	/// <summary>
	/// Used as the confirm callback of the rematch panel; it clears pending input and then asks the
	/// server to validate a battle against the stored card, sending its points and the CardData
	/// itself. Disabling the yes button stops a second confirm from sending another request.
	/// </summary>
	private void YesNoFunction(){
        Input.ResetInputAxes ();
        Util.handleTouch ();
        srvr.pvpServerData.ValidatePVPBattle (data.playerObjectId, data.name, data.cardDataObjectId, tourId, data.points, data);
        yesNoButton.YesButton.interactable = false;
	}

	public void AssignCardData(CardData _data, YesNoButton _yesNoButton, Rematch_panel _rematchPanel, int tourID = -1){
        // The coroutine is started on the ServerData singleton rather than on this component, so
        // it runs on that object's coroutine scheduler.
        srvr.StartCoroutine(AssignCardDataHelper(_data, _yesNoButton, _rematchPanel, tourID));
    }

    IEnumerator AssignCardDataHelper(CardData _data, YesNoButton _yesNoButton, Rematch_panel _rematchPanel, int tourID = 1)
    {
        // The Facebook picture starts loading before the wait below, so it can appear while the
        // card meta is still missing.
        if(!string.IsNullOrEmpty(_data.facebookId))
        {
            facebookIcon.transform.parent.gameObject.SetActive(true);
            ServerData.Instance.FB_connect.FBUserPictureLoad(_data.facebookId, facebookIcon);
        }

        symbolImage.color = Color.clear;

        // Polls every 0.02 s until the card meta id is filled in. The loop also ends once this
        // component is disabled or its object is inactive, and the code below then runs in either
        // case.
        while (string.IsNullOrEmpty(_data.cardMetaId) && enabled && gameObject.activeSelf)
        {
            yield return new WaitForSeconds(0.02f);
        }

        // The fields are set only after the wait, which is what keeps OnClick inert until the card
        // is ready.
        yesNoButton = _yesNoButton;
        rematchPanel = _rematchPanel;
        data = _data;
        tourId = tourID;
        CardMeta cm = srvr.cardsMetaList[_data.cardMetaId];
        cm.loadImageToSprite (null, cardUIImage);
        string newText = string.Empty;
        // With name "Rook" and level 3 the label reads "Rook\nLevel 3"; at level 0 only the name
        // is shown.
        if (data.name != null) {
            newText = data.name.ToString();
        }
        if (data.level > 0) {
            newText += ("\nLevel " + data.level.ToString());
        }
        levelText.text = newText;
        int symbolType = srvr.cardsMetaList [_data.cardMetaId].symbolType;
        // symbolType is 1-based, so type 1 loads the sprite "i_" + symbolNames[0].
        Sprite sprite = Resources.Load<Sprite> ("Sprites/Match3Symbols/i_" + Values.symbolNames [symbolType - 1]);
        symbolImage.overrideSprite = sprite;
        symbolImage.color = Color.clear;

        // A positive tour id shows the tournament points as the bonus, and anything else shows
        // extraGold. Both cases need bonusPanel assigned and difficulty above 0; for example,
        // extraGold 50 shows "+50". The panel is only ever switched on here.
        if(tourID > 0)
        {
            if (_data.points > 0 && bonusPanel && _data.difficulty > 0)
            {
                bonusPanel.gameObject.SetActive(true);
                bonusText.text = "+" + _data.points.ToString();
            }
        }
        else
        {
            if (_data.extraGold > 0 && bonusPanel && _data.difficulty > 0)
            {
                bonusPanel.gameObject.SetActive(true);
                bonusText.text = "+" + _data.extraGold.ToString();
            }
        }
    }

    /// <summary>
    /// Fades the card image, background and label in together by raising alpha in 0.1 steps every
    /// 0.1 s, which takes roughly one second.
    /// </summary>
    IEnumerator AlphaChange()
    {
        float i = 0f;
        while(i <= 1f)
        {
            Color alpha = new Color(1f, 1f, 1f, i);
            cardUIImage.color = alpha;
            if(i < 8f)
            {
                backgroundImage.color = new Color (0.9f, 0.9f, 0.9f, i);
            }
            // Only the alpha channel changes; the RGB values stay those of the blood colour.
            levelText.color = new Color(Values.color_Blood.r, Values.color_Blood.g, Values.color_Blood.b, i);
            yield return new WaitForSeconds(0.1f);
            i += 0.1f;
        }
    }

    /// <summary>
    /// Makes all four visuals fully transparent without deactivating them.
    /// </summary>
    void DisableAll(){
        Color blank = Color.clear;
        cardUIImage.color = blank;
        symbolImage.color = blank;
        backgroundImage.color = blank;
        levelText.color = blank;
    }

    /// <summary>
    /// Instantiates one Star prefab per count under parent, so zero or a negative amount creates
    /// none. Passing false to SetParent keeps the prefab's local layout.
    /// </summary>
    void CreateStars(int amount, GameObject parent)
    {
        for (int i = 0; i < amount; i++)
        {
            GameObject inst = Instantiate(Resources.Load<GameObject>("Prefabs/PVPMain/Star")) as GameObject;
            inst.transform.SetParent(parent.transform, false);
        }
    }
}
