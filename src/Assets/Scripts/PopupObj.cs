using UnityEngine;
using UnityEngine.UI;

public class PopupObj : MonoBehaviour {

	public TextMesh heading;
	public TextMesh rewards;
	public SpriteRenderer [] rewardsImgs;
	public btnWobble playButtonWobble;
	
	public Quests q;
	public BuildingObj buildingObj;

	//here's the only thing we need to know about the ins and outs of a quest
	public SubLocationMeta subLocationData;
	public LocationMeta locationData;
	
	PlayerQuestData playerQuestData;
	ServerData srvr;
		public SpriteRenderer locImg;
	
	Vector3 moveTo;
	Vector3 finalSize;
	public Vector3 startPos;
	public bool moving;
	float speed;
	float totalDistance;
	
	// moved from Quests Class:
	TopBar_Canvas topBar;
	int curPageIdx;
	private GameSound sounds;
	public int pages = 1;

	private int maxStars = 3;
	private SpriteRenderer [] stars = new SpriteRenderer[3];
	public SpriteRenderer [] checkMark;
	public TextMesh energyCostText;

	
	#region MonoBehaviour Methods
	void Start () {
		topBar = GameObject.Find ("TopBar_Canvas").GetComponent<TopBar_Canvas>();
	}

	// Update is called once per frame
	void Update () {
		// -------------------------- POPUP OBJ MOVES TO FINAL POSITION -- UNITY3D -------------------------
		if(moving){
			transform.position = Vector3.MoveTowards(transform.position, moveTo, speed);
			float curDistance = Vector3.Distance(transform.position,moveTo);
			float newPercentage = ( totalDistance - curDistance ) / totalDistance;
			Util.logD ("moving and scaling popup totalDistance="+totalDistance+" curDistance="+curDistance+" %="+newPercentage);
		
			transform.localScale = new Vector3(newPercentage*finalSize.x, newPercentage*finalSize.y, 1);
			speed += speed*0.1f;
		
			if(curDistance == 0){
				moving = false;
				playButtonWobble.init();
			}
		}
	}
	#endregion
	
	void initChildren() {
		for (int i = 1; i <= maxStars; i++) {
			stars[i-1] = transform.Find ("starBG").gameObject.transform.Find("star"+i).GetComponent<SpriteRenderer>();
		}
	}
	
	void initSubLocationData () {
		subLocationData = locationData.subLocations[curPageIdx];

		energyCostText.text = ""+subLocationData.energy_req;
		if(srvr.my_player.questsDict.ContainsKey (subLocationData.questMapObjectId)){
			playerQuestData = srvr.my_player.questsDict[subLocationData.questMapObjectId];
		}
		else {
			playerQuestData = null;
		}
		
		string numRewardsEarned = "0";
		if(playerQuestData!=null){
			numRewardsEarned = ""+playerQuestData.rewardsArray.Count;
			//sync the star count with the main quest scripts star count
			for (int i = 0; i < maxStars; i++) {
				if(i < playerQuestData.numStars) {
					stars[i].color = new Color(1,1,1,1);
				} else {
					stars[i].color = new Color(0,0,0,1);
				}
			}
		}
		else {
			for (int i = 0; i < maxStars; i++) {
				stars[i].color = new Color(0,0,0,1);
			}
		}
		//set the proper index on the popup number
		q.srvr.my_player.subLocationIdx = curPageIdx;

		heading.text = Values.gameTypes[subLocationData.gameTypeID-1];
		rewards.text = "Rewards: "+numRewardsEarned+"/"+subLocationData.rewardsList.Count;

		for (int i = 0; i < rewardsImgs.Length; i++) {
			CardMeta cm = srvr.cardsMetaList[subLocationData.rewardsList[i]];
			cm.loadImageToSprite( rewardsImgs[i], null );
		}

	}

	public void init( BuildingObj activeBlding, LocationMeta locationData, Quests quest, int curPageIdx) {
		if(GameObject.Find("soundObj")!=null){
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();	
		}

		q = quest;
		srvr = ServerData.Instance;

		gameObject.SetActive(false);
		// quest scripts sent us the building we're using
		buildingObj = activeBlding;
		buildingObj.init( locationData );
		this.curPageIdx = curPageIdx;

		this.locationData = locationData;

		pages = locationData.subLocations.Count;

		// start doing the heavy lifting to set up this popup structure based on locationId
		initChildren();
		initSubLocationData();
		if(locationData.posX != 0 || locationData.posY != 0){
			buildingObj.transform.position = new Vector3(locationData.posX, locationData.posY);
		}

		startPos = transform.position;
	}

	public void show() {
		if(sounds){
			sounds.PlayTabSound();
		}
		q.srvr.my_player.locationIdx = buildingObj.locationData.locationIdx;
		gameObject.SetActive(true);

		Vector3 curFinalPopupPos = Util.CopyVec(startPos);

		finalSize = transform.localScale;

		//if the building is on the right side of the camera
		if(buildingObj.transform.position.x > 0){

			curFinalPopupPos = Util.AssignVec(gameObject, curFinalPopupPos.x * -1);

		}
			transform.position = buildingObj.transform.position;
		transform.localScale = Vector3.zero;
		moveToPos(curFinalPopupPos);
		
		//initialize the speed and distance counter
		transform.position = Vector3.MoveTowards(transform.position, moveTo, speed);
		totalDistance = Vector3.Distance(transform.position,moveTo);
		
		// now show it on the next call to update()
		moving = true;
	}

	public void moveToPos(Vector3 pos){
		moveTo = pos;
		speed = 0.1f;
	}

	public bool checkPopupCollision(RaycastHit hit) {
		Util.logD("checkPopupCollision="+hit.collider.tag);
		if(hit.collider.tag == "arrowRight") {
			curPageIdx++;
			initSubLocationData();
			
			q.handleTutorialMode2ArrowPush();
			
			return true;
		}
		
		if (hit.collider.tag == "arrowLeft") {
			curPageIdx--;
			initSubLocationData();
			return true;
		}
		
		// ------------------------------- POPUP ELEMENTS PRESSED -- UNITY3D ------------------------------------
		if(hit.collider.tag == "playBtn") {
			if(sounds)	sounds.PlayButtonSound();
			
			if(srvr.my_player.energy_current >= subLocationData.energy_req){
			// close prop popup
			closePopup();
			
			// on determine what they are playing.
			// if quest, based on the card type OR based on an "special" options.
			srvr.my_player.SubtractEnergy(subLocationData.energy_req);
			topBar.ChangeEnergy();
			if(srvr.my_player.energy_current==srvr.my_player.energy_max-1) {
				topBar.TriggerEnergyCountDown();
			}
			//see if tutorial mode 2 even needs to be queried next time
			if (q.tutorial2Mode == 1) {
				PlayerPrefs.SetInt ("tutorial2Mode", 0);
			}
			//send locId or the locationIdx to ServerManager to create pqd
			srvr.my_player.saveOrCreatePlayerQuestDataOnStart(subLocationData.questMapObjectId);
			if (subLocationData.gameTypeID-1 == Values.scn_battle) {
				// Check if shields are activated before entering a battle scene: 
				if(Values.IsReadyForBattle()) {
					Util.loadBattleScene(false);

				} 
			}
			else {
				Util.loadScene( Values.scenes[subLocationData.gameTypeID-1] );
			}
			} else {
				topBar.LoadSpecialStoreMessage();
			}
			//we may have clicked on the popup, but not one of its btns
			return true;
		}

		// for new backgrounds on popup
		if(hit.collider.tag == "popupBG"){
			return true;
		}
		
		return false;
	}
	
	public void closePopup(){
		gameObject.SetActive(false);
		// make the popup small again
		transform.localScale = finalSize;
		transform.position = moveTo;
		// let the quests main class know the popup is gone 
		q.activePopup = null;

		// Reset Back Button function
		Util.ResetPhysicalBackButton();

		q.setState( Quests.s_map );
	}
}
