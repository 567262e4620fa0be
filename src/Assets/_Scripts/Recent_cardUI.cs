/*
 * Drives one row of the recent-battles history. AssignCardData works out whether the player
 * attacked or was attacked, shows the opponent's card, symbol, name and the result, and stores the
 * opponent's ids in the target fields. The add-friend request and the rematch confirm both read
 * those fields. Start finds the hosting canvas or tournament scene and the blocker, and Update
 * opens the add-friend window when the static friendAdded flag is raised. AssignCardData has to
 * run before OnClick or OnButtonAddFriend, since both read data, srvr and the target fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class Recent_cardUI : MonoBehaviour {
    private PVPServerData pvpSrvr;

	public Text playerNameText;
	public Text victoryText;
	public Text timeStampText;
	public Image playerSelectImage;
    public Button battleButton;
    public Image symbolImage;
    private PVPHistoryData data;
    private ServerData srvr;
    private Rematch_panel rematchPanel;
    public GameObject blocker;
    private bool isShielded;
    private string shieldTime;
    public GameObject shieldObject;
    public Text shieldTimerText;
    public Button addFriendButton;
    private GameSound sounds;
    private PVPMain_Canvas pvpMain_Canvas;
    private TournamentScene tournamentScene;
    private int tourId;
    /// <summary>
    /// Shared by every row. The first row whose Update sees the flag clears it and opens the window
    /// with its own targetName.
    /// </summary>
    public static bool friendAdded = false;
    public AudioClip friendAddedClip;

    /// <summary>
    /// The target fields always hold the opponent's side of the record, whichever side the player
    /// was on.
    /// </summary>
    private string targetId;
    private string targetName;
    private string targetCardMetaId;
    private string targetPlayerCardId;

    /// <summary>
    /// In the tournament scene there is no PVPMain_Canvas, so the TournamentScene component is read
    /// from the "Scripts" object instead. A missing sound object just leaves sounds null.
    /// </summary>
    void Start () {
        pvpSrvr = new PVPServerData();
        var go = GameObject.Find("PVPMain_Canvas");
        if(go != null)
        {
            pvpMain_Canvas = go.GetComponent<PVPMain_Canvas>();
        }
        else
        {
            go = GameObject.Find("Tournament_Canvas");
            tournamentScene = GameObject.Find("Scripts").GetComponent<TournamentScene>();
        }
        
        blocker = go.transform.FindChild("blocker").gameObject;
        if(GameObject.Find("soundObj") != null)
        {
            sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
        }
    }

    void Update()
    {
        if(friendAdded)
        {
            friendAdded = false;
            if (pvpMain_Canvas != null)
            {
                pvpMain_Canvas.AddFriendWindow(targetName);
            }
            else if(tournamentScene != null)
            {
                tournamentScene.AddFriendWindow(targetName);
            }
        }
    }

    /// <summary>
    /// Treats opponentLastAttacked, which AssignCardData moves forward one hour, as the shield
    /// expiry. If it has already passed, the battle button is shown; otherwise a mm:ss countdown is
    /// shown, so 25 min 7 s left reads "25:07".
    /// </summary>
    void TurnOnShield()
    {
        if (data.opponentLastAttacked < ServerData.Instance.GetCurrentServerTime())
        {
            isShielded = false;
            battleButton.gameObject.SetActive(true);
            shieldObject.SetActive(false);
        }
        else
        {
            System.TimeSpan difference = data.opponentLastAttacked.Subtract(ServerData.Instance.GetCurrentServerTime());
            battleButton.gameObject.SetActive(false);
            shieldObject.SetActive(true);
            shieldTimerText.text = difference.Minutes.ToString("00") + ":" + difference.Seconds.ToString("00");
        }
    }

    public void AssignCardData(PVPHistoryData _data, Rematch_panel _rematchPanel, bool hasBeenAttacked, int tourID = -1){
        friendAdded = false;
        srvr = ServerData.Instance;
        rematchPanel = _rematchPanel;
        data = _data;
        tourId = tourID;
		timeStampText.text = Util.CalculateTimeStamp (data.timeStamp);
        // This changes the passed record itself, so each further call with the same record adds
        // another hour.
        data.opponentLastAttacked = data.opponentLastAttacked.AddHours(1);
        // Starts with battle allowed and the shield hidden; the tournament checks below may still
        // hide the button.
        battleButton.gameObject.SetActive(true);
        shieldObject.SetActive(false);
        // As attacker, the row shows the defender's card, and the player won exactly when
        // attackerWon is true.
        if (data.playerIsAttacker) 
		{
			int symbolType = srvr.cardsMetaList[_data.targetMetaId].symbolType;
			Sprite sprite = Resources.Load<Sprite> ("Sprites/Match3Symbols/i_" + Values.symbolNames [symbolType-1]);
			symbolImage.overrideSprite = sprite;
			symbolImage.color = Color.clear;

			CardMeta cm = srvr.cardsMetaList[_data.targetMetaId];
			cm.loadImageToSprite (null, playerSelectImage);

			playerNameText.text = "You attacked <color=#C12B05ff>" + data.targetName + "</color>";
		
			if (data.attackerWon) {
				playerWon ();
			} else {
				playerLost();
			}			
            // In the tournament scene, battle is hidden for a blacklisted opponent or once the
            // tournament end date is at or before the current server time.
            if(Application.loadedLevelName == Values.scenes[Values.scn_tournament])
            {
                if (ServerData.Instance.tourServerData.tourUserMeta.blackListedPlayerIds.Contains(data.targetObjectId))
                {
                    battleButton.gameObject.SetActive(false);
                }
                if (ServerData.Instance.tourServerData.tourMeta.endDate.CompareTo(ServerData.Instance.GetCurrentServerTime()) <= 0)
                {
                    battleButton.gameObject.SetActive(false);
                }
            }
            targetId = _data.targetObjectId;
            targetName = _data.targetName;
            targetPlayerCardId = _data.targetPlayerCardId;
            targetCardMetaId = _data.targetMetaId;
        } else 
		{
			int symbolType = srvr.cardsMetaList[_data.attackerMetaId].symbolType;
			Sprite sprite = Resources.Load<Sprite> ("Sprites/Match3Symbols/i_" + Values.symbolNames [symbolType-1]);
			symbolImage.overrideSprite = sprite;
			symbolImage.color = Color.clear;

			CardMeta cm = srvr.cardsMetaList[_data.attackerMetaId];
			cm.loadImageToSprite (null, playerSelectImage);

            playerNameText.text = "You were attacked by <color=#C12B05ff>" + data.attackerName + "</color>";
            // While tutorialBlock is set, a defended battle always shows as a loss, whatever
            // attackerWon says.
            if (!PVPMain_Canvas.tutorialBlock)
            {
                if (data.attackerWon)
                {
                    playerLost();
                }
                else
                {
                    playerWon();
                }
            }
            else
            {
                playerLost();
            }
            if (Application.loadedLevelName == Values.scenes[Values.scn_tournament])
            {
                if (ServerData.Instance.tourServerData.tourUserMeta.blackListedPlayerIds.Contains(data.attackerObjectId))
                {
                    battleButton.gameObject.SetActive(false);
                }
                if (ServerData.Instance.tourServerData.tourMeta.endDate.CompareTo(ServerData.Instance.GetCurrentServerTime()) <= 0)
                {
                    battleButton.gameObject.SetActive(false);
                }
            }
            targetId = _data.attackerObjectId;
            targetName = _data.attackerName;
            targetCardMetaId = _data.attackerMetaId;
            targetPlayerCardId = _data.attackerPlayerCardId;
        }

        // Hides add-friend when the opponent's id is already in the friends list.
        foreach (CardData cd in srvr.pvpServerData.pvpFriendsData)
        {
            if(targetId == cd.playerObjectId)
            {
                addFriendButton.gameObject.SetActive(false);
            }
        }
        // NPC opponents never get the add-friend button.
        if(data.isNPC)
        {
            addFriendButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Opens the add-friend window right away and then sends the friend update. In the tournament
    /// scene pvpMain_Canvas is null when passed to UpdateFriendsList.
    /// </summary>
    public void OnButtonAddFriend()
    {
        if(sounds)
        {
            sounds.PlaySound(friendAddedClip);
        }
        Debug.Log("add friend");
        Debug.Log("adding " + targetId + " " + targetName + " " + targetCardMetaId + " " + targetPlayerCardId);
        if (pvpMain_Canvas != null)
        {
            pvpMain_Canvas.AddFriendWindow(targetName);
        }
        else if (tournamentScene != null)
        {
            tournamentScene.AddFriendWindow(targetName);
        }
        srvr.pvpServerData.UpdateFriendsList(pvpMain_Canvas, targetId, targetName, targetCardMetaId, targetPlayerCardId);
    }


    /// <summary>
    /// Shown both for a win as attacker and for a failed attack against the player.
    /// </summary>
    void playerWon(){
        victoryText.text = "You Won";
        victoryText.color = Values.color_Inactive;
    }

    void playerLost(){
        victoryText.text = "You Lost";
        victoryText.color = Values.color_Fail;
    }

    /// <summary>
    /// Shows the blocker before opening the rematch panel. The stolen card's meta id is passed only
    /// when the record has a stolen card object id, and null otherwise.
    /// </summary>
    public void OnClick(){
		UnityEngine.Events.UnityAction action = delegate {
			YesNoFunction();
		};
		blocker.SetActive (true);
        if (data.stolenCard.cardDataObjectId != string.Empty)
        {
            rematchPanel.CreateRematchPanel(data, action, playerSelectImage, symbolImage, data.stolenCard.cardMetaId);
        }
        else
        {
            rematchPanel.CreateRematchPanel(data, action, playerSelectImage, symbolImage, null);
        }
        
	}

    /// <summary>
    /// Requests a battle with the stored opponent ids and tour id, passing a fixed 1 as points and
    /// no CardData.
    /// </summary>
    private void YesNoFunction(){
        Input.ResetInputAxes ();
        Util.handleTouch ();
        srvr.pvpServerData.ValidatePVPBattle(targetId, targetName, targetPlayerCardId, tourId, 1, null);
	}
}
