/*
 * Routes a UI button press to the parent loader according to the flags in its DebugPlayerData: a
 * player loads its cards, while a player card or a card marks a selection. The parent must be set
 * through PlayerData before any press.
 */
using UnityEngine;
using UnityEngine.UI;


public class DebugPlayerButton : MonoBehaviour {

    DebugPlayerData _data = new DebugPlayerData();
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () { 
    
    }

    

    /// <summary>
    /// Flags are checked in order, so only the first one set acts, and with none set the press does
    /// nothing.
    /// </summary>
    public void OnButtonPressLoadCards()
    {
        if (_data.isPlayer)
        {
            _data.parent.DebugOutput("Loading cards for player " + _data.id + " " + _data.name);
            _data.parent.SelectPlayer(_data.id, _data.name, _data.deviceId);
        }
        else if(_data.isPlayerCard)
        {
            OnButtonPressSelectPlayerCard();
        }
        else if (_data.isCard)
        {
            OnButtonPressSelectCard();
        }
    }


    void OnButtonPressSelectPlayerCard()
    {
        _data.parent.DebugOutput("Selected player card " + _data.name + " " + _data.id);
        _data.parent.ActivateButton(false, _data.id, _data.name);
    }

    public void OnButtonPressSelectCard()
    {
        _data.parent.DebugOutput("Selected card " + _data.name + " " + _data.id);
        // Passes true here, where player cards pass false.
        _data.parent.ActivateButton(true, _data.id, _data.name);
        _data.parent.cardsText.text = "Selected " + _data.name;

    }

    public DebugPlayerData PlayerData
    {
        get { return _data; }
        set { _data = value; }
    }

}
