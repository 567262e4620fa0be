/*
 * Drives a replay-tutorial button in the battle scene. Once the server is ready, it hides itself
 * if the battle is already a tutorial replay, the tutorial state equals t_pvpAttacked, or the
 * previous scene is neither quests nor the PVP menu. A click opens a two-button confirmation; Yes
 * sets Values.replayTutorial and reloads the battle scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class battleReplayTutorial : MonoBehaviour {
	public BattleMode bm;
	private GameObject dialogObj;
	/// <summary>
	/// At 0 the visibility check is pending; it is incremented after one check so the check runs
	/// only once.
	/// </summary>
	private int state = 0;
	private ServerData srvr;

	// Use this for initialization
	void Start () {
		srvr = ServerData.Instance;
		Util.aspectPos(this.gameObject,false,true,false);
	}
	
	// Update is called once per frame
	void Update () {
		if(state == 0){
			// Frames are skipped until server init completes, and state stays 0 meanwhile.
			if(!Values.serverInitComplete()){
				return;
			}
			if(bm.replayTutorial || srvr.my_player.getTutorialState() == ServerData.Instance.my_player.t_pvpAttacked ||
			   (Util.backButtonLastScene!=Values.scenes[Values.scn_quests] && Util.backButtonLastScene!=Values.scenes[Values.scn_pvpMenu])){
				this.gameObject.SetActive(false);
			}
			state++;
		}
	}
	
	void OnMouseDown(){
		// Only one dialog can exist at a time; repeated clicks do nothing while it is open.
		if(dialogObj==null){
			this.dialogObj = Instantiate(Resources.Load("Prefabs/Utilities/2BtnGenericMessage")) as GameObject;
			this.dialogObj.transform.position = new Vector3(0,0,-8);
			float scale = 5.1f;

			GenericMsgScr tmp = this.dialogObj.GetComponent<GenericMsgScr>();
			tmp.finalScaleSize = scale;
			tmp.init("Replay Tutorial?"+Environment.NewLine+"(Note: Current battle progress will be lost.)", "No", "Yes", OnNoPressed, returnFromGenericMsg);
		}
	}

	public void OnNoPressed(){
		if(dialogObj!=null){
			GameObject.Destroy(dialogObj);
		}
	}

	void returnFromGenericMsg(){
		Values.replayTutorial = true;
		// The back target is saved and written back, so it stays as it was before the reload
		// whatever loadBattleScene sets.
		string backButton = Util.backButtonLastScene;
		Util.loadBattleScene(false);
		Util.backButtonLastScene = backButton;
		if(dialogObj!=null){
			GameObject.Destroy(dialogObj);
		}
	}
}
