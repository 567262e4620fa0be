/*
 * Claims a collection's reward when its claim button is pressed. The press blocks the UI, saves
 * the collection as claimed and opens a reward window for the card held by the child CardInfo. It
 * then moves the collection's meta from the available list to the front of the claimed list and
 * marks the CollectionDetail CLAIMED. The collection object goes into the claimed panel, and
 * claims are counted in PlayerPrefs for achievements. ClaimButton relies on fields cached in
 * Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ClaimCollectionReward : MonoBehaviour
{
	public string cardDataID = string.Empty;

	CardCollectionsManager cardCollectionPanel;
	CollectionDetail collectionDetail;
	
	public CardMeta rewardCardMeta;
	string collectionID;
	
	string playerID;
	PlayerData player;
	GameSound sounds;

	void Start ()
	{
		cardCollectionPanel = GameObject.Find ("Script").GetComponent<CardCollectionsManager> ();

		// Only the direct parent is checked here, while ClaimButton uses GetComponentInParent for
		// the collection ID.
		collectionDetail = transform.parent.gameObject.GetComponent<CollectionDetail> ();
		
		playerID = ServerData.Instance.my_player.playerObjectId;
		player = ServerData.Instance.my_player;
		
		if(GameObject.Find ("soundObj") != null)
		{
			sounds = GameObject.Find ("soundObj").GetComponent<GameSound>();
		}
	}
	
	void Update ()
	{
		
	}

	public void InitRewardCard (CardMeta card)
	{
		rewardCardMeta = card;
	}

	public void ClaimButton ()
	{
		if (sounds) {
			sounds.PlayButtonSound();
		}

		cardCollectionPanel.blocker.SetActive (true);
		// Replaces any card set through InitRewardCard with the child CardInfo's meta.
		rewardCardMeta = transform.GetComponentInChildren<CardInfo> ().cardMeta;
		collectionID = transform.GetComponentInParent<CollectionDetail> ().collectionID;
		ServerData.Instance.my_player.savePlayerCollectionData (collectionID);

		OpenRewardWindow ();

		cardCollectionPanel.availableCollections.Remove (collectionDetail.collMeta);
		// Inserting at index 0 puts the latest claim first.
		cardCollectionPanel.claimedCollections.Insert (0, collectionDetail.collMeta);
		
		collectionDetail.collectionState = CollectionState.CLAIMED;
		collectionDetail.UpdateCollectionState (collectionDetail.collectionState);
		
		cardCollectionPanel.PlaceCollections (transform.parent.gameObject, cardCollectionPanel.claimedPanel);
		cardCollectionPanel.CheckNoCollections ();

		NotificationUtil.CheckAndRemoveCollectionNoti (collectionDetail.name);

		Util.LogEvents (Values.al_collectionRewardClaimed, null);

		int total = 0;

		// The first claim creates the counter at 1 and reports the first achievement. Later claims
		// increment it, and the second achievement is reported exactly at the tenth claim.
		if (!PlayerPrefs.HasKey ("TotalCollectionClaim")) {
			PlayerPrefs.SetInt ("TotalCollectionClaim", 1);
			GameCenterUtil.ReportAchievement (Values.ach_onecollectionAndroid, 100);
		} else {

			total = PlayerPrefs.GetInt ("TotalCollectionClaim");
			total++;
			PlayerPrefs.SetInt ("TotalCollectionClaim", total);

			if (total == 10) {
				GameCenterUtil.ReportAchievement (Values.ach_threecollectionsAndroid, 100);
			}
		} 
	}

	void AddRewardCardToPlayer (CardMeta card)
	{
		player.initPlayerCard (card);
	}

	void AddOtherRewardsToPlayer ()
	{
		
		// XP, gold and silver are added, then savePlayer persists them.
		player.xp += collectionDetail.rewardXP;
		player.gold += collectionDetail.rewardGold;
		player.silver += collectionDetail.rewardSilver;
		player.savePlayer ();
	}

	void OpenRewardWindow ()
	{		

		GameObject rewardWindow = Instantiate (Resources.Load<GameObject> ("Prefabs/Reward/rewardWindow")) as GameObject;
		// The window is scaled to 0.9 and shows the collection's silver, gold and XP together with
		// the reward card's ID.
		rewardWindow.transform.localScale = new Vector3 (0.9f, 0.9f, 0.9f);
		
		rewardWindow.GetComponent<RewardsPF>().init(collectionDetail.rewardSilver, 
		                                            collectionDetail.rewardGold,
		                                            collectionDetail.rewardXP,
		                                            false, rewardCardMeta.objectID);

	}
}
