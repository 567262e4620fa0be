/*
 * A popup that flies from a start point to a fixed spot while growing to full size, shows an
 * episode thumbnail, and opens a platform-specific video link when its play button is hit. init
 * must run before show, because show needs the start position, server data and child components
 * that init stores. closePopup restores the full size and returns the quest screen to its map
 * state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class VideoPopupObj : MonoBehaviour {

	btnWobble playButtonWobble;
	Quests q;
	SpriteRenderer episodeImg;
	
	Vector3 moveTo;
	Vector3 finalSize;
	Vector3 finalPos = new Vector3(0, -0.5f, 0);
	Vector3 startPos;
	bool moving;
	float speed;
	float totalDistance;
	ServerData srvr;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if(moving) {
			transform.position = Vector3.MoveTowards(transform.position, moveTo, speed);
			float dist = Vector3.Distance(transform.position, moveTo);
			// Fraction of the path already covered: with totalDistance 2 and dist 0.5, the scale
			// is 0.75 of finalSize.
			float scaleAmt = (totalDistance - dist)/totalDistance;

			transform.localScale = new Vector3(scaleAmt*finalSize.x, scaleAmt*finalSize.y, 1);
			// Speed starts at 0.1 per frame in moveToPos and grows 10% each frame, so the popup
			// accelerates.
			speed *= 1.1f;
			// MoveTowards lands exactly on the target, so exact equality ends the animation.
			if(dist == 0) {
				moving = false;
				playButtonWobble.init();
			}
		}
	}
	
	public void init(Quests quest, Vector3 startPos) {
		q = quest;
		srvr = ServerData.Instance;

		gameObject.SetActive(false);	

		playButtonWobble = transform.Find("playButton").gameObject.GetComponent<btnWobble>();
		episodeImg = transform.Find("episodeImage").gameObject.GetComponent<SpriteRenderer>();
		this.startPos = startPos;
	}

	public void show(int episodeNum) {
		gameObject.SetActive(true);
		// The authored scale is saved before it is zeroed so the animation and closePopup can
		// restore it.
		finalSize = transform.localScale;
		transform.position = startPos;
		transform.localScale = Vector3.zero;
		moveToPos (finalPos);
		transform.position = Vector3.MoveTowards(transform.position, moveTo, speed);
		totalDistance = Vector3.Distance(transform.position, finalPos);


		string thumbLoc = "Sprites/EpisodeMenu/episode" + episodeNum;
		Sprite thumbSprite = null;
		// Bundled thumbnails are tried only for season 1. Otherwise, or when none loads, the image
		// comes from the episode's first location and sub-location; episodeNum counts from 1.
		if (srvr.my_player.seasonIdx == 1) {
			thumbSprite = Resources.Load<Sprite>(thumbLoc);
		}

		if (thumbSprite == null) {
			SeasonMeta season = srvr.seasonsDict [srvr.my_player.seasonIdx];
			Uri url = season.myEpisodes [episodeNum - 1].locationsList [0].subLocations [0].episodeImgURL;
			if (url != null) {
				srvr.loadImageToObj (true, episodeImg, null, url);
			}
		} else {
			episodeImg.sprite = thumbSprite;
		}
	}

	public void moveToPos(Vector3 pos) {
		moving = true;
		moveTo = pos;
		speed = 0.1f;
	}

	public bool checkPopupCollision (RaycastHit hit, List<LocationMeta> locations) {

		Util.logD ("checkPopupCollision=" + hit.collider.tag);

		// Only a play-button hit is consumed, and every platform branch returns true.
		if(hit.collider.tag == "playBtn") {
			if (Application.platform == RuntimePlatform.Android) {
				Application.OpenURL(locations[0].subLocations[0].v_googleURL);
				return true;
			} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
				Application.OpenURL(locations[0].subLocations[0].v_itunesURL);
				return true;
			} else {
				Application.OpenURL(locations[0].subLocations[0].v_showtimeURL);
				return true;
			}
		} 

		return false;
	}
	
	/// <summary>
	/// Visible when the URL for the current platform is not null.
	/// </summary>
	public bool isVisible(List<LocationMeta> locations) {
		if (Application.platform == RuntimePlatform.Android) {
			if (locations [0].subLocations [0].v_googleURL == null) {
				return false;
			}
			return true;
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			if (locations[0].subLocations[0].v_itunesURL == null) {
				return false; 
			}
			return true;
		} else {
			if (locations [0].subLocations [0].v_showtimeURL == null) {
				return false;
			}
			return true;
		}
	}
	
	public void closePopup() {
		gameObject.SetActive(false);
		transform.localScale = finalSize;
		transform.position = moveTo;
		q.activePopup = null;
		q.setState(Quests.s_map);
	}
}
