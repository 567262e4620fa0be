using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour {
	public Text loading;
	public Text versionObj;
	public RectTransform mainPanel;
	public RectTransform subPanel;

	ServerData srvr;

	private string version = "B 93";
	private bool dataLoaded = false;
	private bool isSubPanelOpen = true;

	void Start () {
		versionObj.text = version;
		initServer();
		StartCoroutine(OnLoading());
	}
	void Update () {
	}
	
	IEnumerator OnLoading(){
		Button[] buttons = mainPanel.gameObject.transform.GetComponentsInChildren<Button>();
		foreach(Button button in buttons){
			button.interactable = false;
		}
		while(!Values.serverInitComplete()){
			yield return null;
		}
		dataLoaded = true;
		loading.gameObject.SetActive(false);

		foreach(Button button in buttons){
			button.interactable = true;
		}
	}

	public void ChangeToScene(int sceneChange){
		Util.loadScene(Values.scenes[sceneChange]);
	}
	
	public void Quit(){
		#if UNITY_EDITOR
		// Application.Quit() does not work in the editor so
		// UnityEditor.EditorApplication.isPlaying need to be set to false to end the game
		UnityEditor.EditorApplication.isPlaying = false;
		#else
		Application.Quit();
		#endif
	}

	public void initServer(){
		Debug.Log("Loading Server");

		srvr = ServerData.Instance;
	}

	public void OpenSubPanel(){
		isSubPanelOpen = !isSubPanelOpen;
		if(!isSubPanelOpen){
			StopCoroutine("Close");
			StartCoroutine("Open");
		} else {
			StopCoroutine("Open");
			StartCoroutine("Close");
		}
	}

	private IEnumerator Open(){
		subPanel.gameObject.SetActive(true);
		subPanel.localScale = new Vector3(1.0f, 0.0f, 1.0f);
		while(subPanel.localScale.y != 1.0f){
			subPanel.localScale = Vector3.MoveTowards(subPanel.localScale, Vector3.one, Time.deltaTime * 5.0f);
			yield return null;
		}
	}

	private IEnumerator Close(){
		while(subPanel.localScale.y != 0.0f){
			subPanel.localScale = Vector3.MoveTowards(subPanel.localScale, new Vector3(1.0f, 0.0f, 1.0f), Time.deltaTime * 5.0f);
			yield return null;
		}
		subPanel.gameObject.SetActive(false);
	}

	public void RestartTutorial(){
		ServerData.Instance.my_player.setTutorialState(ServerData.Instance.my_player.t_mainMenu);
		if(PlayerPrefs.HasKey("ActivateCCTutorial")){
			PlayerPrefs.DeleteKey("ActivateCCTutorial");
		}
		if(PlayerPrefs.HasKey("ActivateBFCTutorial")){
			PlayerPrefs.DeleteKey("ActivateBFCTutorial");
		}
		if(PlayerPrefs.HasKey("ActivateEnhanceTutorial")){
			PlayerPrefs.DeleteKey("ActivateEnhanceTutorial");
		}
		if(PlayerPrefs.HasKey("ActivateEvolveTutorial")){
			PlayerPrefs.DeleteKey("ActivateEvolveTutorial");
		}
	}
}
