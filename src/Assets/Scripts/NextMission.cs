/*
 * On tap, this searches the season data for the next quest to suggest and writes its season,
 * episode, location, sublocation and quest map id to the shared player record. It then either
 * refreshes the quest map through the Quests component cached in Start or loads the quests scene.
 * FindNextQuest calls itself, raising rewardNum through 0, 1 and 2 within a season before moving
 * to the next season. In the last non-event season it falls back to a fixed sublocation.
 */
using UnityEngine;

public class NextMission : MonoBehaviour {
	ServerData srvr;
	PlayerData player;
	
	Quests q;

	#region MonoBehaviour Methods

	void Start () {
		srvr = ServerData.Instance;
		player = srvr.my_player;

		// scale and position relative to aspect ratio
		Util.aspectPos(gameObject, false, true, false);

		GameObject go;
		go = GameObject.Find("Scripts");
		if(go!=null){
			q = go.GetComponent<Quests>();
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	private void FindNextQuest (int seasonIdx, int rewardNum) {
		// The season is written on every call, so even a season with no match leaves the player
		// pointing at the last season searched.
		srvr.my_player.seasonIdx = seasonIdx;
		PlayerQuestData playerQuestData;
		string mapId;
		// Caps the episode scan at the lock index or the last episode, whichever is smaller; for
		// example, a lock index of 4 with 3 episodes gives 2.
		int maxSeason1Episode = System.Math.Min( Values.questEpisodeLockIdx1, srvr.seasonsDict[seasonIdx].myEpisodes.Count-1 );
		int maxSeason2Episode = System.Math.Min( Values.questEpisodeLockIdx2, srvr.seasonsDict[seasonIdx].myEpisodes.Count-1 );

		// Tutorial Purpose: Get the first Locked Not Started quest
		if (rewardNum == 0) {
			// Picks the first sublocation the player has no quest entry for, or whose entry has
			// zero rewards.
			for (int episodeIdx = 0; episodeIdx <= maxSeason1Episode; episodeIdx++) {
				for (int locationIdx = 0; locationIdx < srvr.seasonsDict[seasonIdx].myEpisodes[episodeIdx].locationsList.Count; locationIdx++) {
					for (int subLocationIdx = 0; subLocationIdx < srvr.seasonsDict[seasonIdx].myEpisodes[episodeIdx].locationsList[locationIdx].subLocations.Count; subLocationIdx++) {
						mapId = srvr.seasonsDict[seasonIdx].myEpisodes[episodeIdx].locationsList[locationIdx].subLocations[subLocationIdx].questMapObjectId;
						if (player.questsDict.ContainsKey (mapId)) {
							playerQuestData = player.questsDict [mapId];
							if (playerQuestData.rewardsArray.Count == rewardNum) {
								setNextQuest (seasonIdx, episodeIdx, locationIdx, subLocationIdx, mapId);
								return;
							}
						} else {
							setNextQuest (seasonIdx, episodeIdx, locationIdx, subLocationIdx, mapId);
							return;
						}
					}
				}
			}
			FindNextQuest(seasonIdx, rewardNum+1);
		}
		else if (rewardNum == 1) {
			for (int episodeIdx = 0; episodeIdx <= maxSeason2Episode; episodeIdx++) {
				// For each episode, reward counts 0 then 1 are tried before the next episode, so a
				// low-reward quest in an early episode beats later episodes. A sublocation missing
				// from questsDict is taken at once, whatever r is.
				for (int r = 0; r <= rewardNum; r++) {
					for (int locationIdx = 0; locationIdx < srvr.seasonsDict[seasonIdx].myEpisodes[episodeIdx].locationsList.Count; locationIdx++) {
						for (int subLocationIdx = 0; subLocationIdx < srvr.seasonsDict[seasonIdx].myEpisodes[episodeIdx].locationsList[locationIdx].subLocations.Count; subLocationIdx++) {
							mapId = srvr.seasonsDict[seasonIdx].myEpisodes[episodeIdx].locationsList[locationIdx].subLocations[subLocationIdx].questMapObjectId;
							if (player.questsDict.ContainsKey (mapId)) {
								playerQuestData = player.questsDict [mapId];
								if (playerQuestData.rewardsArray.Count == r) {
									setNextQuest (seasonIdx, episodeIdx, locationIdx, subLocationIdx, mapId);
									return;
								}
							} else {
								setNextQuest (seasonIdx, episodeIdx, locationIdx, subLocationIdx, mapId);
								return;
							}
						}
					}
				}
			}
			FindNextQuest (seasonIdx, rewardNum+1);
		}
		else if (rewardNum == 2) {
			// Unlike the earlier passes, this pass scans every episode with no lock cap.
			for (int episodeIdx = 0; episodeIdx < srvr.seasonsDict[seasonIdx].myEpisodes.Count; episodeIdx++) {
				for (int r = 0; r <= rewardNum; r++) {
					for (int locationIdx = 0; locationIdx < srvr.seasonsDict[seasonIdx].myEpisodes[episodeIdx].locationsList.Count; locationIdx++) {
						for (int subLocationIdx = 0; subLocationIdx < srvr.seasonsDict[seasonIdx].myEpisodes[episodeIdx].locationsList[locationIdx].subLocations.Count; subLocationIdx++) {
							mapId = srvr.seasonsDict[seasonIdx].myEpisodes[episodeIdx].locationsList[locationIdx].subLocations[subLocationIdx].questMapObjectId;
							if (player.questsDict.ContainsKey (mapId)) {
								playerQuestData = player.questsDict [mapId];
								if (playerQuestData.rewardsArray.Count == r) {
									setNextQuest (seasonIdx, episodeIdx, locationIdx, subLocationIdx, mapId);
									return;
								}
							} else {
								setNextQuest (seasonIdx, episodeIdx, locationIdx, subLocationIdx, mapId);
								return;
							}
						}
					}
				}
			}
			FindNextQuest (seasonIdx, rewardNum+1);
		}
		else if (seasonIdx < srvr.seasonsDict.Count - srvr.eventSeasonCountOffset) {
			FindNextQuest (seasonIdx+1, 0);
		}
		else if (rewardNum == 3) {
			// The final fallback is the first sublocation of the last location in the last
			// episode.
			int episodeIdx = srvr.seasonsDict[seasonIdx].myEpisodes.Count-1;
			int locationIdx = srvr.seasonsDict[seasonIdx].myEpisodes[episodeIdx].locationsList.Count-1;
			int subLocationIdx = 0;
			mapId = srvr.seasonsDict[seasonIdx].myEpisodes[episodeIdx].locationsList[locationIdx].subLocations[subLocationIdx].questMapObjectId;
			setNextQuest (seasonIdx, episodeIdx, locationIdx, subLocationIdx, mapId);
		}
	}

	void OnMouseDown() {
		Debug.Log ("NextMission OnMouseDown");
		// Determine where the search should start, below:
		if(q!=null) {
			if(q.state==Quests.s_map || q.state==Quests.s_popup) {
				FindNextQuest (1, 0); //start in season one, reward zero for tutorial purpose
				Util.resetTouch();
				// The lock index is recomputed from player.seasonIdx, which FindNextQuest may have
				// changed.
				q.episodeLockIdx = srvr.getLockEpisodeIdx(player.seasonIdx);
				q.updateEpisode(srvr.my_player.episodeIdx, false);
				// The quest popup is shown only when no lock animation object is set.
				if(q.animLockBuildObj==null){
					q.showPopupOfCurrentQuest();
				}
			}
		}
		else {
			FindNextQuest (1, 0); //start in season one, reward zero for tutorial purpose
			Util.resetTouch();
			Input.ResetInputAxes();
			Util.loadScene(Values.scenes[Values.scn_quests]);
		}
	}

	/// <summary>
	/// Later code reads these player fields to know which quest to show.
	/// </summary>
	void setNextQuest(int seasonIdx, int episodeIdx, int locationIdx, int subLocationIdx, string suggestedQuestMapObjectId) {
		player.seasonIdx = seasonIdx;
		player.episodeIdx = episodeIdx;
		player.locationIdx = locationIdx;
		player.subLocationIdx = subLocationIdx;
		player.suggestedQuestMapObjectId = suggestedQuestMapObjectId;
	}
	#endregion
}
