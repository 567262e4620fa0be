/*
 * Shows the opponent picked for a card-stealing battle and lets the player confirm or decline it.
 * InitBattleForCards fills the avatar, name, level, cost and target card from
 * ServerData.cardsMetaList and wires the buttons; a null victim instead shows "No player found"
 * with only the X button usable. Yes leads to ValidateBattle, which checks blood points and
 * Values.IsReadyForBattle before asking pvpServerData to validate the battle, or else opens a
 * blood point purchase prompt. LoadBattle charges the blood points, updates the top bar, creates
 * PVP history and shields the victim on Parse. DestroyPanel clears my_player.chosenVictim only
 * when called with onX true.
 */
using UnityEngine;
using UnityEngine.UI;
using Parse;

public class BattleForCardsPanel : MonoBehaviour {

	public Image enemyAvatar;
	public Text enemyName;
	public Text enemyLevel;
	public Image card;
	public Button yesButton;
	public Button noButton;
	public Button xButton;
	public GameObject waitPanel;
	public ChosenVictimInfo victim;
	public Text buttonText;

	// Use this for initialization
	void Start () {
		// Until InitBattleForCards supplies a victim, the wait panel shows and Yes stays hidden,
		// so nothing can be confirmed without data.
		waitPanel.SetActive(true);
		yesButton.gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void InitBattleForCards(ChosenVictimInfo victimInfo){
		if(victimInfo!=null){
			victim = victimInfo;
			waitPanel.SetActive(false);
			yesButton.gameObject.SetActive(true);

			// The lookup is skipped when no avatar meta ID is set, and the prefab's avatar image
			// stays as it is.
			if(victimInfo.avatarMetaID != string.Empty){
				CardMeta avatarCard = ServerData.Instance.cardsMetaList[victimInfo.avatarMetaID];
				avatarCard.loadImageToSprite(null, enemyAvatar, 0);
			}
			enemyName.text = victimInfo.name;
			enemyLevel.text = "Level " + victimInfo.level.ToString();

			buttonText.text = Values.cardStealingBPCost.ToString();

			CardMeta chosenCardMeta = ServerData.Instance.cardsMetaList[victimInfo.chosenCardMetaID];
			// Stage is 1-based while the sprite index is 0-based, so a stage 2 card loads sprite
			// index 1.
			chosenCardMeta.loadImageToSprite(null, card, victimInfo.chosenCard.stage-1);
		
			noButton.onClick.AddListener(() => {
				DestroyPanel();
			});
			
			yesButton.onClick.AddListener(() => {
				// The closure captures victimInfo, so the handler validates the victim given to
				// this call.
				ValidateBattle(victimInfo);
			});
		}else{
			waitPanel.GetComponentInChildren<Text>().text = "No player found";
			xButton.interactable = true;
			xButton.onClick.AddListener(() => {
				DestroyPanel();
			});

		}
		// While an enabled CardCollectionTutorial is in the scene, No is hidden and the player
		// must accept or use X.
		CardCollectionTutorial cardTutorial = FindObjectOfType(typeof(CardCollectionTutorial)) as CardCollectionTutorial;
		if(cardTutorial!=null && cardTutorial.enabled){
			noButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Unity's Destroy takes effect at the end of the frame, so the remaining lines still run.
	/// </summary>
	public void DestroyPanel(bool onX = true){
		Destroy(gameObject);
		if(onX)
		{
			if(ServerData.Instance.my_player.chosenVictim!=null){
				ServerData.Instance.my_player.chosenVictim = null;
			}else{
				StopAllCoroutines();
				ServerData.Instance.my_player.chosenVictim = null;
			}	

			ServerData.Instance.my_player.chosenVictim = null;
		}
		Util.ResetPhysicalBackButton();
	}
	
	public void ValidateBattle(ChosenVictimInfo victim){
		Util.showLoading(null);
		if(ServerData.Instance.my_player.bloodPoints_current >= Values.cardStealingBPCost){
			
			if(Values.IsReadyForBattle()){
				
				CardCollectionsManager colMan = FindObjectOfType(typeof(CardCollectionsManager)) as CardCollectionsManager;
				
				if(colMan){
					// The blocker is turned on before the request so collection input is held
					// while the server validates.
					colMan.EnableDisableBlocker(true);
				}
				
				ServerData.Instance.pvpServerData.ValidatePVPBattle(victim.victimID, victim.name, victim.avatarCardID, -1, 1, null);
			}else{
				// Nothing is pending on this path, so the loading indicator is hidden right away.
				Util.hideLoading(null);
			}
		}else{
			Util.hideLoading(null);
			TopBar_Canvas topBarScript = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>();
			topBarScript.purchaseMessage.init(storePriceTypes.gold, storePackType.bp, Values.bp_refillCost, topBarScript.PurchaseBP);
			yesButton.interactable = true;
		}
		// This runs on every path and passes onX false, so my_player.chosenVictim is kept.
		DestroyPanel(false);
	}
	
	public void LoadBattle(ChosenVictimInfo victim){
		if(ServerData.Instance.my_player.bloodPoints_current >= Values.cardStealingBPCost){
			if(Values.IsReadyForBattle()){
				
				// Yes is disabled before blood points are subtracted so a second tap cannot charge
				// twice.
				yesButton.interactable = false;
				
				ServerData.Instance.my_player.SubtractBP(Values.cardStealingBPCost);
				TopBar_Canvas topBarScript = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>();
				Util.LogEvents(Values.al_stealBattle, null);
				
				topBarScript.ChangeBP();
				
				// The countdown starts only when the count is exactly one below max, e.g. max 10,
				// current 10, cost 1 leaves 9.
				if(ServerData.Instance.my_player.bloodPoints_current == (ServerData.Instance.my_player.bloodPoints_max-1)){
					topBarScript.TriggerBPCountDown();
				}
				
				ServerData.Instance.pvpServerData.CreateNewPVPHistory();
				
				// ShieldedUntil becomes server time plus 300 seconds and is saved asynchronously;
				// this method does not wait for the result.
				victim.victimPO["ShieldedUntil"] = ServerData.Instance.GetCurrentServerTime().AddSeconds(300);
				victim.victimPO.SaveAsync().ContinueWith(t =>
				                                         {
					if(sUtil.isNotParseError(t)){
						
					}
					return;
				});
			}
		}
		else{
			TopBar_Canvas topBarScript = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>();
			topBarScript.purchaseMessage.init(storePriceTypes.gold, storePackType.bp, Values.bp_refillCost, topBarScript.PurchaseBP);
			yesButton.interactable = true;
		}
		
	}


}
