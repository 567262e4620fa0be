/*
 * Shows a "you need more" popup for a store pack type, choosing its picture, message and button
 * label. The button leads to the store, the deck builder or the PvP menu, depending on the label
 * init chose. While the popup is open, the top bar's blocker is on; both the store button and the
 * close button turn it off and hide the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreMessage : MonoBehaviour {
    private TopBar_Canvas topBar;

	public Sprite[] itemSprites;
	public Text text;
	public Text altText;
	public Image itemImage;
    public Text buttonText;

    /// <summary>
    /// The button label also serves as the mode marker that OnButtonPressStore compares against.
    /// </summary>
    private string myCardText = "MY CARDS";
    private string battleText = "BATTLE";
	
	public void init(storePackType _storePackType ,int amountRequired = 1){
		//back button = close button
		Util.AddCloseDialogToBackButton( () => OnButtonPressClose() );

		gameObject.SetActive(true);
		text.gameObject.SetActive(true);
		altText.gameObject.SetActive(false);
		itemImage.gameObject.SetActive(true);
		// The pack type's integer value indexes itemSprites; a value of 0 or one past the array's
		// end hides the image.
		if((int)_storePackType > 0 && (int)_storePackType < itemSprites.Length){
			itemImage.overrideSprite = itemSprites[(int)_storePackType];
		}else{
			itemImage.gameObject.SetActive(false);
		}
        buttonText.text = "STORE";
		// This is the default text for types with no special case below.
		text.text = "You need more";
		text.alignment = TextAnchor.UpperRight;
		if(_storePackType == storePackType.powerUp){
			text.gameObject.SetActive(false);
			altText.gameObject.SetActive(true);
			altText.text = "Need stronger cards? \n earn more gold by battling other players";
            buttonText.text = battleText;
		}
		if(_storePackType == storePackType.hidden){
			text.gameObject.SetActive(false);
			altText.gameObject.SetActive(true);
			altText.text = "Losing too often? \n Try evolving or enhancing your cards to be more powerful";
            buttonText.text = myCardText;
		}
		// weakall changes the message but keeps the "STORE" label.
		if(_storePackType == storePackType.weakall){
			text.gameObject.SetActive(false);
			altText.gameObject.SetActive(true);
			altText.text = "Having trouble? \nBuy more powerful cards!";
		}
		// The requirement comes from the current sub-location; when it is zero, the text stays
		// "You need more".
		if(_storePackType == storePackType.energy && ServerData.Instance.getCurSubLocation().energy_req > 0){
			text.text = "You need "+ServerData.Instance.getCurSubLocation().energy_req;
		}
        if (_storePackType == storePackType.bp)
        {
            // 1 is the default value, so it shows Values.bp_pvpCost: init(bp) gives "You need "
            // plus that cost, and init(bp, 3) gives "You need 3".
            if(amountRequired == 1)
            {
                text.text = "You need " + Values.bp_pvpCost;
            }
            else
            {
                text.text = "You need " + amountRequired;
            }
        }
        // The top bar is cached here so that both exits can release its blocker.
        topBar = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>();
        if(topBar)
        {
            topBar.blocker.SetActive(true);
        }
	}
	
	public void OnButtonPressStore(){
        if(topBar)
        {
            topBar.blocker.SetActive(false);
        }
		// In the battle scene, an open reward window is advanced before the popup acts.
		if(Application.loadedLevelName == Values.scenes[Values.scn_battle] && GameObject.Find("rewardWindow")){
			GameObject.Find("rewardWindow").GetComponent<RewardsPF>().OnNextButtonPressed();
		}
		
		// Inside the store, this switches to the tab stored in Values.currStoreTab and ignores the
		// button label.
		if(Application.loadedLevelName == Values.scenes[Values.scn_storeScreen]){
			Store_Canvas storeC = GameObject.Find("Canvas").GetComponent<Store_Canvas>();
			storeC.OnButtonPressTab(storeC.tabButtons[Values.currStoreTab]);
		}
        else if(buttonText.text == myCardText)
		{
            Util.loadScene(Values.scenes[Values.scn_deckBuilder]);
		}
        else if (buttonText.text == battleText)
        {
            Util.loadScene(Values.scenes[Values.scn_pvpMenu]);
        }
        else
        {
            Util.loadScene(Values.scenes[Values.scn_storeScreen]);
        }
		gameObject.SetActive(false);
	}
	
	public void OnButtonPressClose(){
        if (topBar)
        {
            topBar.blocker.SetActive(false);
        }
		// Found by type; if present, its top bar is hidden as well.
		GetCard getCard = FindObjectOfType(typeof(GetCard)) as GetCard;
		if(getCard != null)
		{
			getCard.HideTopBar();
		}
        Util.ResetPhysicalBackButton();
		gameObject.SetActive(false);
	}
}
