/*
 * Builds a list of power-up buttons once the player's data is valid and holds at least one elite
 * or common power-up. Update polls every frame until then and calls CreateDropDown once.
 * CreateDropDown adds an "elite" divider and one button per elite entry, then a "common" divider
 * and one button per common entry, all under rectPanel. Each button is named and labelled by its
 * position in its own list, and a click passes that name and the elite flag to
 * OnButtonPressUsePowerUp.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class powerUpsDropdown : MonoBehaviour {
	public enum GameType{
		matchThree,
		memoryMatch
	}
	
	private ServerData srvr;

	public GameObject dividerPanel;
	public GameObject itemButton;
	public GameObject rectPanel;

	private List<GameObject> elites = new List<GameObject>();
	private List<GameObject> commons = new List<GameObject>();

	public GameType gameType;

	/// <summary>
	/// Set once and never reset, so later changes to the power-up lists do not rebuild the buttons.
	/// </summary>
	private bool isReady;

	void Start () {
		srvr = ServerData.Instance;
	}
	
	void Update () {
		if(srvr.my_player.isValid && !isReady && (srvr.my_player.elitePowerUps.Count>0 || srvr.my_player.commonPowerUps.Count>0)){
			isReady = true;
			CreateDropDown();
		}
	}

	void CreateDropDown(){
		int i=0;
		GameObject dividerElite = (GameObject)Instantiate(dividerPanel);
		dividerElite.SetActive(true);
		dividerElite.GetComponentInChildren<Text>().text = "elite";
		dividerElite.transform.SetParent(rectPanel.transform);
		// SetParent keeps the world scale by default, which changes localScale under a scaled
		// parent; resetting it restores the prefab size.
		dividerElite.transform.localScale = Vector3.one;
		foreach(RectTransform rT in dividerElite.GetComponentsInChildren<RectTransform>()){
			rT.localScale = Vector3.one;
		}
		foreach(int i_eliteGems in srvr.my_player.elitePowerUps){
			GameObject newButton = (GameObject)Instantiate(itemButton);
			// The counter restarts at 0 for each group, so names repeat: two elites and one common
			// give "0", "1", "0". The elite flag tells them apart.
			newButton.name = i.ToString();
			newButton.SetActive(true);
			newButton.GetComponentInChildren<Text>().text = i.ToString();
			// newButton is declared inside the loop, so each lambda captures its own button and
			// reads its name when clicked.
			newButton.GetComponent<Button>().onClick.AddListener(()=>OnButtonPressUsePowerUp(newButton.name,true));
			newButton.transform.SetParent(rectPanel.transform);
			newButton.transform.localScale = Vector3.one;
			foreach(RectTransform rT in newButton.GetComponentsInChildren<RectTransform>()){
				rT.localScale = Vector3.one;
			}
			elites.Add(newButton);
			i++;
		}
		
		i = 0;
		GameObject dividerCommon = (GameObject)Instantiate(dividerPanel);
		dividerCommon.SetActive(true);
		dividerCommon.GetComponentInChildren<Text>().text = "common";
		dividerCommon.transform.SetParent(rectPanel.transform);
		dividerCommon.transform.localScale = Vector3.one;
		foreach(RectTransform rT in dividerCommon.GetComponentsInChildren<RectTransform>()){
			rT.localScale = Vector3.one;
		}
		foreach(int i_commonGems in srvr.my_player.commonPowerUps){
			GameObject newButton = (GameObject)Instantiate(itemButton);
			newButton.name = i.ToString();
			newButton.SetActive(true);
			newButton.GetComponentInChildren<Text>().text = i.ToString();
			newButton.GetComponent<Button>().onClick.AddListener(()=>OnButtonPressUsePowerUp(newButton.name,false));
			newButton.transform.SetParent(rectPanel.transform);
			newButton.transform.localScale = Vector3.one;
			foreach(RectTransform rT in newButton.GetComponentsInChildren<RectTransform>()){
				rT.localScale = Vector3.one;
			}
			commons.Add(newButton);
			i++;
		}
	}

	void OnButtonPressUsePowerUp(string _val, bool _isElite){
		int i = int.Parse(_val);
	}
}
