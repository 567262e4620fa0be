/*
 * Shows one level-up reward card. Init picks the display from the type code (gold, an unlocked
 * collection, feature or season, or a season reward card) and then starts RevealCards to fade
 * everything in from zero alpha. For season rewards Init also grants the card, advances the
 * claimed counter and saves the player; RevealCards later reads that counter for its title. Burn
 * and BurnInBackground drive the fire particles that ActivateFireParticle set up. DestroyCard
 * cooperates with Burn through doneAnimating, so a burning card finishes its loop before being
 * destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class LevelUpCard : MonoBehaviour {

	public TextMesh goldText;
	public TextMesh otherText;
	public List<GameObject> goldImages;
	public Sprite frontImage;
	public GameObject fireParticle;
	public GameObject otherFireParticle;
	public GameObject sparkle;
	public List<GameObject> energyRefilled;
	public GameObject greenBar;
	public GameObject redBar;
	public bool doneAnimating;
	public Material lightMat;
	public Light spotLight;
	public TextMesh titleText;

	private SpriteRenderer spriteRenderer;
	private bool isBurning;
	private int type;


	void Start(){
		
    }

	/// <summary>
	/// seasonUnlockLevel is read only by the new season branch, as a key into seasonsDict.
	/// </summary>
	public void Init(int type, int goldAmount, List<string> collections, int seasonUnlockLevel = 2){
		spriteRenderer = GetComponent<SpriteRenderer>();
		this.type = type;
		if(type == Values.lU_gold){
			ChangeSprite();
			ActivateFireParticle();
			goldText.gameObject.SetActive(true);
			FlipObject(goldText.gameObject);
			goldText.text = goldAmount.ToString();
			otherText.gameObject.SetActive(false);
			EnableDisableGoldImages(true);
		}
		else if(type == Values.lU_newCollection){
			ChangeSprite();
			ActivateFireParticle();
			goldText.gameObject.SetActive(false);
			EnableDisableGoldImages(false);
			otherText.gameObject.SetActive(true);
			otherText.fontSize = 30;
			FlipObject(otherText.gameObject);

			otherText.text = "<size=50>New\nCollection(s)\nUnlocked:</size>";
			if(collections.Count > 0){
				foreach(string s in collections){
					string s2 = string.Empty;
					// Names of 23 characters or more with at least two spaces get a break before
					// the second-to-last word. For Ancient Forest Of Stones the last space is at
					// 17 and the one before it at 14; inserting there gives Ancient Forest, then a
					// line starting with a space and Of Stones.
					if(s.Length >= 23 && s.IndexOf(" ") != s.LastIndexOf(" ")){
						int lastIndexSpace = s.LastIndexOf(" ");
						string tempStr = string.Empty;
						tempStr = s.Substring(0, lastIndexSpace);
						int lastIndexSpace2 = tempStr.LastIndexOf(" ");
						s2 = s.Insert(lastIndexSpace2, "\n");
					} else {
						s2 = s;
					}
					otherText.text += "\n<color=red><size=40>" + s2 + "</size></color>\n";
				}
			}
		}
		else if(type == Values.lU_evolve){
			ChangeSprite();
			ActivateFireParticle();
			goldText.gameObject.SetActive(false);
			EnableDisableGoldImages(false);
			otherText.gameObject.SetActive(true);
			FlipObject(otherText.gameObject);
			otherText.text = "<size=60>New\nFeature\nUnlocked:</size>\n<color=red>EVOLVE</color>";
		}
		else if(type == Values.lU_enhance){
			ChangeSprite();
			ActivateFireParticle();
			goldText.gameObject.SetActive(false);
			EnableDisableGoldImages(false);
			otherText.gameObject.SetActive(true);
			FlipObject((otherText.gameObject));
			otherText.text = "<size=60>New\nFeature\nUnlocked:</size>\n<color=red>ENHANCE</color>";
		}
		else if(type == Values.lU_newSeason){
			ChangeSprite();
			ActivateFireParticle();
			goldText.gameObject.SetActive(false);
			EnableDisableGoldImages(false);
			otherText.gameObject.SetActive(true);
			FlipObject(otherText.gameObject);
			otherText.text = "<size=60>New\nSeason\nUnlocked:</size>\n<color=red>" 
			+ ServerData.Instance.seasonsDict[seasonUnlockLevel].myEpisodes[0].locationsList[0].subLocations[0].season_label + "</color>";
		}
		else if(type == Values.lU_seasonReward || type == Values.lU_seasonMiddleReward){
			ServerData srvr = ServerData.Instance;
			List<int> tempSeasonRewardList;
			if(type == Values.lU_seasonReward){
				tempSeasonRewardList = srvr.my_player.seasonRewardClaimed;
			} else {
				tempSeasonRewardList = srvr.my_player.seasonMiddleRewardClmd;
			}
			ActivateFireParticle();

			int playerSeason = srvr.my_player.seasonIdx;
			// Pads the claim list with zeros so index playerSeason - 1 exists; seasonIdx is taken
			// to start at 1.
			if(tempSeasonRewardList.Count < (playerSeason)){
				for(int i = tempSeasonRewardList.Count; i < playerSeason; i++){
					tempSeasonRewardList.Add(0);
				}
			}
			int currentSeasonReward = tempSeasonRewardList[playerSeason - 1];
			int seasonIdxReward = 0;
			// Each season owns three consecutive entries in Values.seasonRewards: in season 2 with
			// one reward claimed, the index is 3 + 1 = 4.
			seasonIdxReward = ((playerSeason - 1) * 3) + currentSeasonReward;
			CardMeta rewardCMeta;
			// A reward id missing from cardsMetaList falls back to the first artifact card.
			if(srvr.cardsMetaList.ContainsKey(Values.seasonRewards[seasonIdxReward])){
				rewardCMeta = srvr.cardsMetaList[Values.seasonRewards[seasonIdxReward]];
			} else {
				rewardCMeta = srvr.cardsMetaArtifactsList[0]; //init fist artifact card
			}
			rewardCMeta.loadImageToSprite(spriteRenderer, null);
			spriteRenderer.material = lightMat;
			spotLight.gameObject.SetActive(true);
			// The spotlight starts at z 1; RevealCards later sweeps it to z -1.
			spotLight.transform.localPosition = new Vector3(0f, 0f, 1f);
			srvr.my_player.initPlayerCard(rewardCMeta); //add season reward card
			// Trace for season 2 with [3, 0]: the entry becomes [3, 1], the length equals 2, so a
			// 0 is appended for season 3, giving [3, 1, 0].
			tempSeasonRewardList[playerSeason - 1] = currentSeasonReward + 1;
			if(tempSeasonRewardList.Count == playerSeason){ //after done with current season, add a 0 for the next season.
				tempSeasonRewardList.Add(0);
			}
			srvr.my_player.savePlayer();
		}
		// Everything starts invisible; RevealCards raises the alpha after a two second pause.
		AdjustAlpha(0.0f);
		StartCoroutine(RevealCards());
	}

	private void FlipObject(GameObject obj){
		obj.transform.localEulerAngles = new Vector3(0.0f,180.0f,0.0f);
	}

	private void EnableDisableGoldImages(bool enable){
		foreach(GameObject item in goldImages){
			item.SetActive(enable);
		}
		foreach(GameObject item in energyRefilled){
			item.SetActive(enable);
			if(enable){
				FlipObject(item);
			}
		}
	}

	/// <summary>
	/// Emits fire for one second, stops, waits one more second, then fades the sprite until alpha
	/// is at most 0.05 or DestroyCard sets doneAnimating, and destroys the card either way.
	/// </summary>
	public IEnumerator Burn(){
		isBurning = true;
		fireParticle.SetActive(true);
		foreach(Transform child in fireParticle.transform){
			child.particleEmitter.emit = true;
		}
		yield return new WaitForSeconds (1.0f);
		foreach(Transform child in fireParticle.transform){
			child.particleEmitter.emit = false;
		}
		yield return new WaitForSeconds (1.0f);
		
		while (!doneAnimating)
		{
            if (spriteRenderer.color.a > 0.05f)
			{
				// Lerp by deltaTime removes a share of the remaining alpha each frame, so the fade
				// slows as it nears zero.
				spriteRenderer.color = Color.Lerp(spriteRenderer.color, new Color(1.0f, 1.0f, 1.0f, 0.0f), 1f * Time.deltaTime);
				yield return null;
			} else {
				doneAnimating = true;
			}
		}
		Destroy(gameObject);
	}

	/// <summary>
	/// While Burn runs, destruction is left to its loop so the coroutine ends through its own
	/// Destroy.
	/// </summary>
	public void DestroyCard(){
		if(isBurning){
			doneAnimating = true;
		} else {
			Destroy(gameObject);
		}
	}

	public void BurnInBackground(){
		GameSound gmsound = FindObjectOfType(typeof(GameSound)) as GameSound;
		if(gmsound){
			gmsound.PlayBurningSound();
		}
		// Turns on otherFireParticle, unlike Burn, which uses fireParticle.
		foreach(Transform child in otherFireParticle.transform){
			child.particleEmitter.emit = true;
		}
	}

	public IEnumerator AnimateBars(){
		// Both bars move toward the same target scale at 2 units per second, one step per frame.
		Vector3 newScale = new Vector3(0.98f, 0.76f, 1f);
		while(greenBar.transform.localScale.x < 1.0f){
			greenBar.transform.localScale = Vector3.MoveTowards(greenBar.transform.localScale, newScale, 2.0f * Time.deltaTime);
			redBar.transform.localScale = Vector3.MoveTowards(redBar.transform.localScale, newScale, 2.0f * Time.deltaTime);
			yield return null;
		}
	}

	
	/// <summary>
	/// Applies one alpha to the card sprite and to every active text and image child; TextMesh
	/// children keep their RGB.
	/// </summary>
	private void AdjustAlpha(float value){
		spriteRenderer.color = new Color(1.0f, 1.0f, 1.0f, value);
		if(goldText.gameObject.activeInHierarchy){
			goldText.color = new Color(goldText.color.r, goldText.color.g, goldText.color.b, value);
		}
		if(otherText.gameObject.activeInHierarchy){
			// Rich text is off only while alpha is exactly 0 and comes back on at the first
			// visible step.
			if(value == 0.0){	//non rich text alpha value is 1
				otherText.richText = false;
			} else {
				otherText.richText = true;
			}
			otherText.color = new Color(otherText.color.r, otherText.color.g, otherText.color.b, value);
		}
		foreach(GameObject item in goldImages){
			if(item.activeInHierarchy){
				item.GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, value);
			}
		}
		foreach(GameObject item in energyRefilled){
			if(item.activeInHierarchy){
				SpriteRenderer tempSpriteRend = item.GetComponent<SpriteRenderer>();
				if(tempSpriteRend != null){
					tempSpriteRend.color = new Color(1.0f, 1.0f, 1.0f, value);
				} else {
					// energyRefilled items without a SpriteRenderer are treated as TextMesh
					// objects.
					TextMesh tempText = item.GetComponent<TextMesh>();
					tempText.color = new Color(tempText.color.r, tempText.color.g, tempText.color.b, value);
				}
			}
		}
	}

	private IEnumerator RevealCards(){
		yield return new WaitForSeconds (2.0f);
        // Alpha rises by 0.05 per frame, so the fade-in from 0 takes about 20 frames.
        while (spriteRenderer.color.a < 1.0f)
        {
            float newValue = spriteRenderer.color.a + 0.05f;
            AdjustAlpha(newValue);
            yield return null;
        }
		if(type == Values.lU_gold){
			StartCoroutine(AnimateBars());
		} else if(type == Values.lU_seasonReward || type == Values.lU_seasonMiddleReward){
			ServerData srvr = ServerData.Instance;
			string midSeasonText = string.Empty;
			List<int> tempSeasonRewardList;
			if(type == Values.lU_seasonReward){
				tempSeasonRewardList = srvr.my_player.seasonRewardClaimed;
			} else {
				midSeasonText = "Mid Season ";
				tempSeasonRewardList = srvr.my_player.seasonMiddleRewardClmd;
			}

			// From z 1 to z -1 at 2 units per second, the spotlight sweep takes about one second.
			while(spotLight.transform.localPosition.z > -1.0f){
				spotLight.transform.localPosition = Vector3.MoveTowards(spotLight.transform.localPosition, new Vector3(0f, 0f, -1f), 2.0f * Time.deltaTime);
				yield return null;
			}
			int playerSeason = ServerData.Instance.my_player.seasonIdx;
			string playerSeasonText = ServerData.Instance.seasonsDict[playerSeason].myEpisodes[0].locationsList[0].subLocations[0].season_label;

			FlipObject(titleText.gameObject);
			titleText.gameObject.SetActive(true);
			// Init already incremented the counter, so after the second mid-season claim this
			// shows the season label, then 2/3 Mid Season Rewards Completed.
			titleText.text = playerSeasonText + "\n " +  tempSeasonRewardList[playerSeason - 1] + "/3 " + midSeasonText + "Rewards Completed";
		}
	}

	private void ChangeSprite(){
		spriteRenderer.sprite = frontImage;
		spriteRenderer.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	}

	private void ActivateFireParticle(){
		fireParticle.SetActive(true);
		foreach(Transform child in fireParticle.transform){
			child.renderer.sortingLayerName = Util.sortingLayer9;
			child.renderer.sortingOrder = 50;
			// Emission starts off here; Burn turns it on later.
			child.particleEmitter.emit = false;
		}
		otherFireParticle.SetActive(true);
		foreach(Transform child in otherFireParticle.transform){
			child.renderer.sortingLayerName = Util.sortingLayer9;
			child.renderer.sortingOrder = 50;
		}
	}
}
