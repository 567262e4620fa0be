/*
 * Runs the quest map screen. It waits for server data, then places one tappable building per
 * location of the current episode, each with its own popup, and decides which buildings are
 * locked. The integer state, changed through setState, steers Update: while it equals s_init, init
 * runs each frame until the server data is ready; s_lockAnim plays a staged unlock animation;
 * other states send touch raycast hits to the map, the open popup, the video popup or a message
 * box. updateEpisode is the rebuild path: it moves the episode and season indices, destroys the
 * old buildings and popups, and calls initEpisode. If initEpisode picked a building to animate,
 * updateEpisode switches to the lock animation. Progress is read from and written to the shared
 * ServerData player object and PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Quests : MonoBehaviour {
	
	/// <summary>
	/// Current screen mode, compared against the s_ codes below. It defaults to 0, which equals
	/// s_init, so init is what runs first.
	/// </summary>
	public int state;
	/// <summary>
	/// State codes held in state. Change them through setState so subState resets and the map
	/// buttons are toggled to match.
	/// </summary>
	static int s_init;
	static public int s_map = 1;
	static public int s_popup = 2;
	static int s_watchEpisode = 3;
	static int s_showMsg = 4;
	static int s_lockAnim = 5;
	/// <summary>
	/// The building last tapped on the map, or the one whose sublocation matches the suggested
	/// quest id found by initEpisode.
	/// </summary>
	BuildingObj activeBlding;
	public ArrowMover titleArrowLeft;
	public ArrowMover titleArrowRight;
	public PopupObj activePopup;
	public TextMesh titleText;
	RaycastHit hit;
	bool touchPressed;
	public ServerData srvr;
	PlayerData player;
	public SpriteRenderer bgImage;
	public WatchEpisode watchEpisodeBtn;
	public VideoPopupObj videoPopupObj;
	/// <summary>
	/// Location list of the displayed episode, assigned in initEpisode and passed to the video
	/// popup.
	/// </summary>
	List<LocationMeta> locations;
	/// <summary>
	/// One BuildingObj per location, in location order, so the list index equals the location index
	/// used by disableTutorialColliders.
	/// </summary>
	List<BuildingObj> buildingList = new List<BuildingObj>();
	/// <summary>
	/// Lock episode index for the current season; initEpisode and checkMapCollision treat episodes
	/// with a higher index as locked.
	/// </summary>
	public int episodeLockIdx;
	public GenericMsgScr genericMsgScr;
	string msgEpisodeLock = "To unlock this quest complete at least ";
	string msgEpisodeLock2 = "in previous episodes of ";
	string msgBuildingLock = "To unlock this mini game complete the ";
	/// <summary>
	/// Filled by initEpisode with the upper-cased name of the first incomplete location, then shown
	/// when a later locked building is tapped.
	/// </summary>
	string msgBuildingLock2;
	/// <summary>
	/// Rebuilt by updateEpisode with the level needed for the current season.
	/// </summary>
	string msgSeasonLock;
	/// <summary>
	/// Loaded from PlayerPrefs in init; a value of 1 selects the second tutorial step.
	/// </summary>
	public int tutorial2Mode;
		
	string tutorialMsgString = "Each episode has multiple mini-games. Tap on MATCH 3 for the first quest.";
	string tutorialMsgString2 = "Let's try a different game. Tap on the hidden object game to get details.";
	
	public NextMission nextQuestBtn;
	public GameObject topBarMask;
	public GameObject backBtn;
	public arrowBounce tutArrowImg;
	public Transform tutorial2ModePosition;
	bool debugMode;
	
	/// <summary>
	/// Set by initEpisode when the first incomplete building has not been animated before. While it
	/// is non-null, updateEpisode enters s_lockAnim and init skips setState(s_map). The last
	/// animation stage clears it.
	/// </summary>
	public BuildingObj animLockBuildObj;
	public TextMesh seasonText;
	/// <summary>
	/// scaleAmt, animAlpha, subState and buildingScaleAmt carry the lock animation between frames;
	/// buildingScaleAmt holds the scale the building returns to.
	/// </summary>
	float scaleAmt;
	float animAlpha = 1.0f;
	int subState;
	float buildingScaleAmt;
	/// <summary>
	/// Only one badge is tracked here; updateEpisode destroys it before the buildings are rebuilt.
	/// </summary>
	GameObject newBadge;
	float badgeX = -0.8f;
	float badgeY = 1.3f;
	bool isCheat;
	
	TopBar_Canvas topBar;
	
	public GameObject snowParticle;
	public GameObject cloudParticle;
	int questTutorial;
	/// <summary>
	/// Placeholder objects that give the position and scale for each location index; initEpisode
	/// hides each one it uses, so at least as many entries as locations are required.
	/// </summary>
	public BuildingObj[] bldArr_pos;
	public EventQuests eventQuests;

	public TextMesh episodeText;
	public GameObject episodeBanner;
	public TextMesh episodeTitleText;

	// Use this for initialization
	void Start () {
		// Cached because init, initEpisode and most handlers read the player and season data
		// through it.
		srvr = ServerData.Instance;
		
		// The event quest button jumps to season 0, episode 0 through eventQuestBtnCallback.
		eventQuests.init(eventQuestBtnCallback);
		
		Util.aspectPos(watchEpisodeBtn.gameObject, false, true, false);
		Util.aspectPos(bgImage.gameObject, true, true, false);	
		Util.aspectPos(nextQuestBtn.gameObject, false, true, false);
		Util.aspectPos(episodeText.gameObject, false, true, false);
		Util.aspectPos(episodeBanner.gameObject, true, true, false);

		hit = new RaycastHit();
		// With Values.music null, debugMode is set, and init then forces season 1 with rewards
		// filled for every episode.
		if(Values.music == null) {
			debugMode = true;
		}
		if(GameObject.Find("musicObj")!=null) {
			GameObject.Find("musicObj").GetComponent<GameMusic>().StartMusic(Values.musicNames.newMusic);
		}

		// Update reads this top bar to avoid closing a popup while its special store message is
		// shown.
		topBar = GameObject.FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
	}

	/// <summary>
	/// Calls updateEpisode with increment false, so the value argument is ignored and the
	/// already-set indices are rebuilt.
	/// </summary>
	void eventQuestBtnCallback() {
		player.seasonIdx = 0;
		player.episodeIdx = 0;
		updateEpisode(player.episodeIdx, false);
	}

	/// <summary>
	/// Opens the popup of the suggested quest, but only once the first location's episode unlock
	/// date has passed. Every building's sublocations are scanned, and the last match wins; without
	/// a match activeBlding keeps its previous value. The suggested id is cleared afterwards so the
	/// popup opens only once.
	/// </summary>
	public void showPopupOfCurrentQuest () {
		if(Util.GetRemainingTimeInSeconds(locations[0].subLocations[0].episodeUnlockDate) <= 0) {
			for(int i = 0; i < buildingList.Count; i++) {
				BuildingObj actBuildingobj = buildingList[i];
				if(srvr.my_player.suggestedQuestMapObjectId!=null){
					for(int j = 0; j < actBuildingobj.locationData.subLocations.Count; j++) {
						if(actBuildingobj.locationData.subLocations[j].questMapObjectId == srvr.my_player.suggestedQuestMapObjectId) {
							activeBlding = actBuildingobj;
							Debug.Log("found activeBlding"+activeBlding);
						}
					}
				}
			}
			activePopup = activeBlding.popUp;
			activePopup.show();
			setState(s_popup);
			srvr.my_player.suggestedQuestMapObjectId = null;
		} else {
			setState(s_map);
		}
	}

	void init() {
		// Returns until the server data is complete; Update keeps calling init each frame because
		// state is still s_init.
		if(!Values.serverInitComplete())
		{
			return;
		}
		player = srvr.my_player;

		// default
		if (debugMode) {
			player.seasonIdx = 1;
			for (int i = 0; i < srvr.seasonsDict[player.seasonIdx].myEpisodes.Count; i++) {
				unlockEpisodesQuests (i, 3);
			}
		}

		// The flag is consumed once. The episode advances only when it is not the last one in the
		// season, the current episode's lock location index equals its location count, and the
		// next episode's index is 0. Example: 4 locations, current returns 4 and next returns 0,
		// so episodeIdx 2 becomes 3.
		if (Values.checkEpisodeAdvanceNeeded) {
			Values.checkEpisodeAdvanceNeeded = false;
			SeasonMeta season = srvr.seasonsDict[player.seasonIdx];
			if (player.episodeIdx < season.myEpisodes.Count - 1) {

				EpisodeMeta episode = season.myEpisodes[player.episodeIdx];
				List<LocationMeta> locations = episode.locationsList;

				int current = srvr.getLockLocationIdx(player.seasonIdx,player.episodeIdx);
				int next = srvr.getLockLocationIdx(player.seasonIdx,player.episodeIdx+1);

				if (current == locations.Count && next == 0) {
					player.episodeIdx++;
				}
			}
		}

		// unlock previous episode quests for debug
		if (srvr.my_player.debugEpisodeUnlock > 0) {
			int seasonIdx = player.seasonIdx;
			player.seasonIdx = 1;
			for (int i = 0; i < srvr.my_player.debugEpisodeUnlock; i++) {
				unlockEpisodesQuests (i, 3);
			}

			player.seasonIdx = 2;
			for (int i = 0; i < srvr.my_player.debugEpisodeUnlock; i++) {
				unlockEpisodesQuests (i, 3);
			}

			player.seasonIdx = seasonIdx;
		}

		episodeLockIdx = srvr.getLockEpisodeIdx(player.seasonIdx);
		Debug.Log("episodeLockIdx=" +episodeLockIdx);
		
		videoPopupObj.init(this, watchEpisodeBtn.transform.position);
		
		updateEpisode(srvr.my_player.episodeIdx, false);
		
		// The suggested popup opens only when initEpisode matched a building and no lock animation
		// is pending.
		if(srvr.my_player.suggestedQuestMapObjectId!=null&&activeBlding!=null && animLockBuildObj == null){
			showPopupOfCurrentQuest ();

		}else{
			if(animLockBuildObj == null) {
				// setState(s_map) re-enables every building collider, so it must run before
				// disableTutorialColliders below.
				setState(Quests.s_map);
			}
			
			// The current field value is the default when nothing has been stored.
			tutorial2Mode = PlayerPrefs.GetInt("tutorial2Mode", tutorial2Mode);

			// First tutorial: only building 0 keeps its collider, and the arrow and message point
			// the player to it.
			if(!srvr.my_player.questTutDone) {
				tutorial2Mode = 0;
				tutArrowImg.setPositon (new Vector3(0.52f, 0.9f));
				disableTutorialColliders(0);
				genericMsgScr.init(tutorialMsgString, null);
				genericMsgScr.transform.position = Util.AssignVecY(genericMsgScr.transform.position, -2.09f);
				genericMsgScr.showButton(false);

			} else if(tutorial2Mode == 1) {
				tutArrowImg.setPositon (new Vector3(3.9f, -1.2f));
				disableTutorialColliders(1);
				genericMsgScr.init (tutorialMsgString2, null);
				genericMsgScr.transform.position = Util.AssignVecY(genericMsgScr.transform.position, 2.59f);
				genericMsgScr.showButton(false);
			}
		}

	}
	
	/// <summary>
	/// Pads each quest of the given episode in the player's current season to numRewards reward
	/// entries, all the same fixed id. Quest data is created first when it is missing. Example:
	/// numRewards 3 and an existing count of 1 adds 2 entries; a count of 3 or more is left as it
	/// is.
	/// </summary>
	void unlockEpisodesQuests(int episodeIdx, int numRewards) {
		int seasonIdx = srvr.my_player.seasonIdx;

		for (int i = 0; i < srvr.seasonsDict[seasonIdx].myEpisodes[episodeIdx].locationsList.Count; i++) {
			for (int j = 0; j < srvr.seasonsDict[seasonIdx].myEpisodes[episodeIdx].locationsList[i].subLocations.Count; j++) {
				string qzoneId = srvr.seasonsDict[seasonIdx].myEpisodes[episodeIdx].locationsList[i].subLocations[j].questMapObjectId;
				if(player.questsDict.ContainsKey(qzoneId)) {
					PlayerQuestData qd = player.questsDict[qzoneId];
					if(qd.rewardsArray.Count <= numRewards-1) {
						for (int k = qd.rewardsArray.Count; k < numRewards; k++) {
							qd.rewardsArray.Add("cQToYC91EU");
						}
					}
				} else {
					player.saveOrCreatePlayerQuestDataOnStart(qzoneId);
					PlayerQuestData qd = player.questsDict[qzoneId];
					
					for (int k = 0; k < numRewards; k++) {
						qd.rewardsArray.Add("cQToYC91EU");
					}
				}
			}
		}

	}
	
	/// <summary>
	/// Keeps only the building at index location tappable and hides the episode arrows. It also
	/// disables the watch and next-quest inputs and shows the tutorial arrow and top bar mask.
	/// </summary>
	void disableTutorialColliders(int location) {
		watchEpisodeBtn.collider.enabled = false;
		for(int i = 0; i < buildingList.Count; i++) {
			if(i != location) {
				buildingList[i].collider.enabled = false;
			}
		}
		
		nextQuestBtn.enabled = false;
		nextQuestBtn.collider2D.enabled = false;
		tutArrowImg.gameObject.SetActive(true);
		titleArrowRight.gameObject.SetActive(false);
		titleArrowLeft.gameObject.SetActive(false);
		topBarMask.SetActive(true);
	}

	/// <summary>
	/// Called after a building popup opens. In either tutorial step it moves the arrow and hides
	/// the message box while re-enabling its button.
	/// </summary>
	void handleTutorialStateComplete () {
		if(!srvr.my_player.questTutDone) {
			tutArrowImg.setPositon (new Vector3(-4.9f, -2.77f));
			genericMsgScr.showButton(true);
			genericMsgScr.gameObject.SetActive(false);

		} else if(tutorial2Mode == 1) {
			tutArrowImg.setPositon (new Vector3(-4.9f, -2.77f));
			genericMsgScr.showButton(true);
			genericMsgScr.gameObject.SetActive(false);
		} // else, do nothing
	}

	public void handleTutorialMode2ArrowPush () {
	}

	
	/// <summary>
	/// Creates the buildings and popups for the player's current episode and sets each lock image.
	/// A pending episode unlock date wins first. Otherwise the episode lock and the season level
	/// decide. Otherwise the first location with a quest that has no rewards, or no quest data,
	/// becomes the current one; later buildings are locked and earlier ones open.
	/// </summary>
	public void initEpisode () {

		SeasonMeta seasonMeta = srvr.seasonsDict[srvr.my_player.seasonIdx];

		EpisodeMeta episodeMeta = seasonMeta.myEpisodes[srvr.my_player.episodeIdx];

		locations = episodeMeta.locationsList;
		titleText.text = "Episode "+(player.episodeIdx+1);

		// The season label comes from episode 0's first sublocation and also serves as the
		// PlayerPrefs key for the last animated location.
		SubLocationMeta scene0 = seasonMeta.myEpisodes[0].locationsList[0].subLocations[0];
		seasonText.text = scene0.season_label;
		if(debugMode) {
			// Clearing the stored id lets the unlock animation play again.
			PlayerPrefs.SetString(seasonText.text, string.Empty);
		}
		
		GameObject bObj;
		BuildingObj currBuildobj = null;
		SubLocationMeta subLoc;
		bool foundIncomplete = false;
		bool firstIncomplete = true;
		for(int i = 0; i < locations.Count; ++i) {
			subLoc = locations[i].subLocations[0];
			if(i == 0) {
				episodeTitleText.text = subLoc.episode_name;
				episodeText.text = subLoc.episodeDescription;
				episodeText.gameObject.GetComponentInChildren<TextMeshWrap>().wrapText(episodeText.text);
			}
			bObj = GameObject.Instantiate(Resources.Load("prefabs/quest/minigameObj",typeof(GameObject))) as GameObject;
			bObj.transform.position = bldArr_pos[i].transform.position;
			bObj.transform.localScale = bldArr_pos[i].transform.localScale;
			bldArr_pos[i].gameObject.SetActive(false);
			currBuildobj = bObj.GetComponent<BuildingObj>();
			currBuildobj.quests = this;
			// gameTypeID is 1-based, so ID 1 reads Values.gameTypes[0].
			currBuildobj.btn_text.text = Values.gameTypes[subLoc.gameTypeID-1].ToUpper();
			Util.aspectPos(currBuildobj.gameObject, false, true, false);
			
			//Popup
			int locationsIdx = 0;
			// locationsIdx tells the popup which sublocation to show: the one matching the
			// suggested quest id, else 0.
			if(srvr.my_player.suggestedQuestMapObjectId!=null){
				for(int j = 0; j < locations[i].subLocations.Count; j++) {
					if(locations[i].subLocations[j].questMapObjectId == srvr.my_player.suggestedQuestMapObjectId) {
						activeBlding = currBuildobj;
						locationsIdx = j;
					}
				}
			}
			GameObject popup = GameObject.Instantiate(Resources.Load("Prefabs/Quests/popupBG")) as GameObject;
			 
			currBuildobj.popUp = popup.GetComponent<PopupObj>();
			currBuildobj.popUp.init(currBuildobj, locations[i], this, locationsIdx);
			
			buildingList.Add(currBuildobj);
			
			// DateTime.MinValue marks an episode without an unlock date; a date still in the
			// future shows a countdown instead of lock logic.
			if(locations[0].subLocations[0].episodeUnlockDate != DateTime.MinValue &&
			   Util.GetRemainingTimeInSeconds(locations[0].subLocations[0].episodeUnlockDate) > 0) {
				currBuildobj.setEpisodeTimerText(locations[0].subLocations[0].episodeUnlockDate);
				
			} else {
				// Seasons 0 and 1 lock only by episode index, while later seasons also require the
				// player's level.
				if (episodeLockIdx < player.episodeIdx && player.seasonIdx <= 1) {
					currBuildobj.lockImg.enabled = true;
				}
				else if (player.seasonIdx > 1 && (episodeLockIdx < player.episodeIdx || player.level < Util.getSeasonLevelUnlockValue(player.seasonIdx))) {
					currBuildobj.lockImg.enabled = true;
				}
				else {
					// foundIncomplete persists across locations, so the scan stops at the first
					// incomplete one. Example: location 0 complete and location 1 with an empty
					// rewards list makes building 0 open, building 1 current and building 2
					// locked.
					if(!foundIncomplete) {
						for (int j = 0; j < locations[i].subLocations.Count; j++) {
							string qId = locations[i].subLocations[j].questMapObjectId;
							if(player.questsDict.ContainsKey(qId)) {
								PlayerQuestData qd = player.questsDict[qId];
								if(qd.rewardsArray.Count == 0 && !foundIncomplete) {
									foundIncomplete = true;
									msgBuildingLock2 = locations[i].name.ToUpper();
								}
							} else if(!foundIncomplete) {
								foundIncomplete = true;
								msgBuildingLock2 = locations[i].name.ToUpper();
							}
						}
					}
					if(foundIncomplete) {
						if(firstIncomplete) {
							// A stored id that differs from this location means the location was
							// newly reached: it stays locked for the animation and its id is
							// stored. A matching id shows the badge at once, without its particle.
							if(PlayerPrefs.GetString(seasonText.text) != currBuildobj.locationData.id) {
								// animate this one
								animLockBuildObj = currBuildobj;
								currBuildobj.lockImg.enabled = true;
								PlayerPrefs.SetString(seasonText.text, currBuildobj.locationData.id);
							} else {
								animLockBuildObj = null;
								currBuildobj.lockImg.enabled = false;
								newBadge = GameObject.Instantiate(Resources.Load("Prefabs/Quests/newQuest")) as GameObject;
								newBadge.transform.position = Util.CopyVec(currBuildobj.transform.position, badgeX, badgeY);
								newBadge.transform.SetParent(currBuildobj.transform);
								GameObject.Destroy(newBadge.transform.Find("newQuestParticle").gameObject);
							}
							firstIncomplete = false;
						} else {
							currBuildobj.lockImg.enabled = true;
						}
					} else {
						currBuildobj.lockImg.enabled = false;
					}
				}
			}

			// for knowing which are locked per room and what the quest overview looks like
			currBuildobj.setupText(currBuildobj.lockImg.enabled);
		}
	}

	// Update is called once per frame
	void Update () {
		
		// init is retried every frame until it moves the state on.
		if(state == s_init ) {
			init();
		
		// lock animation
		} else if(state == s_lockAnim) {
			// Stage 0 records the original scale and lifts the building to custom layer 3. It
			// reports an achievement when the displayed episode index is 1.
			if(subState == 0) {
				buildingScaleAmt = animLockBuildObj.transform.localScale.x;
				scaleAmt = 0.0f;
				animAlpha = 1.0f;
				
				Util.pushToCustomLayer(animLockBuildObj.gameObject, 3);

				subState++;
				
				if(player.episodeIdx == 1) {
					GameCenterUtil.ReportAchievement(Values.ach_newepisodeAndroid, 100.0d);
				}
			} else if(subState == 1) {
				// Grows the building each frame until its x scale exceeds 1.5 times the original,
				// for example above 1.5 from 1.0.
				scaleAmt = 0.4f * Time.deltaTime;
				animLockBuildObj.transform.localScale = Util.CopyVec(animLockBuildObj.transform.localScale, scaleAmt, scaleAmt, scaleAmt);
				if(animLockBuildObj.transform.localScale.x > buildingScaleAmt*1.5) {
					subState++;
				}
			} else if(subState == 2) {
				// Fades the lock out at 2 per second, about half a second. When alpha drops below
				// 0, the lock is hidden and a transparent badge is created.
				animAlpha -= 2.0f * Time.deltaTime;
				if(animAlpha < 0) {
					if(GameObject.Find("soundObj")!=null) {
						GameObject.Find("soundObj").GetComponent<GameSound>().PlayNewQuestSound();
					}
					animAlpha = 0.0f;
					subState++;
					
					animLockBuildObj.lockImg.enabled = false;
					
					newBadge = GameObject.Instantiate(Resources.Load("Prefabs/Quests/newQuest")) as GameObject;
					newBadge.transform.position = Util.CopyVec(animLockBuildObj.transform.position, badgeX, badgeY);
					newBadge.renderer.material.color = new Color(1,1,1,0);
				}
				animLockBuildObj.lockImg.material.color = new Color(1,1,1, animAlpha);
			} else if(subState == 3) {
				// Fades the new badge in at the same rate until it is fully opaque.
				animAlpha += 2.0f * Time.deltaTime;
				if(animAlpha > 1) {
					animAlpha = 1.0f;
					subState++;
				}
				newBadge.renderer.material.color = new Color(1,1,1, animAlpha);
			} else if(subState == 4) {
				// Shrinks back until it is below the original scale, then snaps to that scale,
				// returns to layer 2 and ends on the map.
				scaleAmt = -0.9f * Time.deltaTime;
				animLockBuildObj.transform.localScale = Util.CopyVec(animLockBuildObj.transform.localScale, scaleAmt, scaleAmt, scaleAmt);
				if(animLockBuildObj.transform.localScale.x < buildingScaleAmt) {
					
					Util.pushToCustomLayer(animLockBuildObj.gameObject, 2);
					
					animLockBuildObj.transform.localScale = new Vector3(buildingScaleAmt, buildingScaleAmt, buildingScaleAmt);
					animLockBuildObj = null;
					setState(s_map);
				}
			}
			
			
		} else {
			// A touch either hits a collider within range 40, which goes to the active state's
			// handler, or misses one.
			if (Util.handleTouch()) {
				if(Util.checkForHit(out hit, 40)){
					
					if(state == s_watchEpisode) {
						videoPopupObj.checkPopupCollision(hit, locations);
						
					} else if(state == s_map ) {
						checkMapCollision(hit);
						
					} else if(state == s_popup) {
						activePopup.checkPopupCollision(hit);
						
					} else if(state == s_showMsg) {
						genericMsgScr.close();
						setState(s_map);
					}
					
				} else if(state == s_popup) {
					if(srvr.my_player.questTutDone&&(tutorial2Mode != 1&&!activePopup.moving)) {
						if(!topBar.specialStoreMessage.gameObject.activeInHierarchy)
							activePopup.closePopup();
						else
							return;
					}
				} else if(state == s_watchEpisode) {
					videoPopupObj.closePopup();
				}
			}
		}
	}

	// Handles taps on the map: opens a quest popup, shows a lock message or moves between episodes.
	void checkMapCollision(RaycastHit hit) {
		if(state == s_map) {
			
			activeBlding = hit.transform.GetComponent<BuildingObj>();
			
			if(activeBlding != null) {
				// Lock messages are checked in order: season level, then episode lock, then unlock
				// timer, then the building lock naming the first incomplete location.
				if(activeBlding.lockImg.enabled == true && !isCheat) {
					if(player.level < Util.getSeasonLevelUnlockValue(player.seasonIdx) && player.seasonIdx > 1) {
						genericMsgScr.init(msgSeasonLock, string.Empty);

						// episode lock
					} else if(episodeLockIdx < srvr.my_player.episodeIdx) {
						// The number of rewards in the message grows with the episode index, at
						// the thresholds Values.questEpisodeLockIdx1 and questEpisodeLockIdx2.
						if(srvr.my_player.episodeIdx <= Values.questEpisodeLockIdx1) {
							genericMsgScr.init(msgEpisodeLock + 1 + " reward " + msgEpisodeLock2 + seasonText.text + ".", string.Empty);

						} else if(srvr.my_player.episodeIdx <= Values.questEpisodeLockIdx2) {
							genericMsgScr.init(msgEpisodeLock + 2 + " rewards " + msgEpisodeLock2 + seasonText.text + ".", string.Empty);

						} else {
							genericMsgScr.init(msgEpisodeLock + 3 + " rewards " + msgEpisodeLock2 + seasonText.text + ".", string.Empty);
						}

						// episode time lock
					} else if(activeBlding.episodeTimeLockText.gameObject.activeInHierarchy) {
						genericMsgScr.init("Episode will unlock in " + activeBlding.episodeTimeLockText.text.Trim() + ".", string.Empty);
						
						
					} else {
						genericMsgScr.init(msgBuildingLock + msgBuildingLock2, string.Empty);
					}
					Util.AddCloseDialogToBackButton(genericMsgScr.close);
					setState(s_showMsg);
				} else {
					// Tapping the building whose popup is already open does nothing.
					if(activePopup != null){
						Debug.Log("IS OPEN");
						if(activePopup.buildingObj == activeBlding){
							//Do nothing
							return;
						}else{
							activePopup.closePopup();
							setState(s_popup);
						}
					}else{
						activePopup = activeBlding.popUp;
						activePopup.show();
						setState(s_popup);
						Util.AddCloseDialogToBackButton(activePopup.closePopup);

						// initial tutorial
						handleTutorialStateComplete();
					}
				}
				
			} else if(hit.transform.GetComponent<ArrowMover>()) {
				if(GameObject.Find("soundObj")!=null) {
					GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
				}
				if(hit.transform.GetComponent<ArrowMover>().isLeft) {
					updateEpisode(-1, true);
				} else {
					updateEpisode(1, true);
				}
			}
			
		} else if(state == s_showMsg) {

		}

		// Opens the video popup with the 1-based episode number.
		if(hit.transform.name == watchEpisodeBtn.name || state == s_watchEpisode) {
			Util.logD("locations[0].subLocations[0].v_amazonURL="+locations[0].subLocations[0].v_amazonURL);
			if(GameObject.Find("soundObj")!=null) {
				GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
			}
			videoPopupObj.show(srvr.my_player.episodeIdx+1);
			setState(s_watchEpisode);

		}

	}

	// increment flag used for forwards and backwards in overflow movement
	public void updateEpisode (int value, bool increment) {

		// With increment set, value is a step of +1 or -1 that wraps across seasons. Example: +1
		// on the last episode of season 1 gives episode 0 of season 2; -1 on episode 0 of season 2
		// gives the last episode of season 1. The lock index is reloaded for the new season.
		if(increment) {
			if(value > 0) {
				if(player.episodeIdx < srvr.seasonsDict[player.seasonIdx].myEpisodes.Count - 1) {
					player.episodeIdx += value;
				} else {
					player.episodeIdx = 0;
					player.seasonIdx++;
					episodeLockIdx = srvr.getLockEpisodeIdx(player.seasonIdx);
				}
			} else {
				if(player.episodeIdx > 0) {
					player.episodeIdx += value;
				} else {
					player.seasonIdx--;
					player.episodeIdx = srvr.seasonsDict[player.seasonIdx].myEpisodes.Count-1;
					episodeLockIdx = srvr.getLockEpisodeIdx(player.seasonIdx);
				}
			}
		}
		msgSeasonLock = "Reach level " + Util.getSeasonLevelUnlockValue(player.seasonIdx) + " to unlock this season. To level up play Battle or Quest mode.";

		initArrows();
		
		// Old popups and buildings are destroyed before initEpisode adds new ones, so buildingList
		// matches the new locations.
		for(int i = 0; i < buildingList.Count; i++) {
			DestroyObject(buildingList[i].popUp.gameObject);
			DestroyObject(buildingList[i].gameObject);
		}
		
		GameObject.Destroy(newBadge);
		
		buildingList.Clear();
		initEpisode();

		watchEpisodeBtn.gameObject.SetActive(videoPopupObj.isVisible(locations));

		// initEpisode may have chosen a building to animate, and that switches the screen to the
		// lock animation.
		if(animLockBuildObj != null) {
			setState(s_lockAnim);
		}
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		return;

	}

	/// <summary>
	/// Both arrows show only when the tutorial is finished and step 2 is off. The left arrow hides
	/// on episode 0 of the first reachable season, and the right arrow hides on the last episode of
	/// the last season, both computed from the season offsets.
	/// </summary>
	void initArrows () {
		if(tutorial2Mode == 0 && srvr.my_player.questTutDone) {
			titleArrowLeft.gameObject.SetActive(true);
			titleArrowRight.gameObject.SetActive(true);
		}
		titleArrowLeft.init();
		titleArrowRight.init();
		if(srvr.my_player.episodeIdx <= 0 &&
		   srvr.my_player.seasonIdx == 1-srvr.eventSeasonCountOffset + Values.seasonExpiredOffset) {
			titleArrowLeft.gameObject.SetActive(false);
		}
		if(srvr.my_player.episodeIdx >= srvr.seasonsDict[srvr.my_player.seasonIdx].myEpisodes.Count-1 &&
		   srvr.my_player.seasonIdx == srvr.seasonsDict.Count - srvr.eventSeasonCountOffset) {
			titleArrowRight.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Resetting subState makes each lock animation start at stage 0. Popup and video states
	/// disable map input; the map state restores the arrows, building colliders and buttons.
	/// </summary>
	public void setState(int newState) {
		subState = 0;
		state = newState;
		if(newState == s_popup || newState == s_watchEpisode) {
			disableButtons();
		} else if(newState == s_map) {
			initArrows();
			for(int i = 0; i < buildingList.Count; i++) {
				buildingList[i].collider.enabled = true;
			}
			watchEpisodeBtn.gameObject.SetActive (videoPopupObj.isVisible(locations));
			nextQuestBtn.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Hides the arrows, watch button and next-quest button and turns off building colliders, so
	/// taps reach only the open popup.
	/// </summary>
	void disableButtons() {
		titleArrowLeft.gameObject.SetActive(false);
		titleArrowRight.gameObject.SetActive(false);
		for(int i = 0; i < buildingList.Count; i++) {
			buildingList[i].collider.enabled = false;
		}
		watchEpisodeBtn.gameObject.SetActive(false);
		nextQuestBtn.gameObject.SetActive(false);
	}
}
