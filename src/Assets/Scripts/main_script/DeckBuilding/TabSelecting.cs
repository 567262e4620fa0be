/*
 * Switches the deck builder between its character, ability and equipment tabs. Each tab method
 * activates that tab's panels, deactivates the others and points the top and bottom scroll rects
 * at the tab's panels. It also recolours the tab labels, asks DeckBuilder to load that tab's
 * images and, in tutorial mode, shows the tab's tutorial step. The static panel names kept here
 * are what OnDropHandler uses to find the active deck list and scroll panel when a card is
 * dropped.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabSelecting : MonoBehaviour {

	// tabs
	public GameObject[] characterPanels;
	/// <summary>
	/// Each array needs at least two entries: index 0 is the top deck panel and index 1 is the
	/// bottom scroll content.
	/// </summary>
	public GameObject[] abilitiesPanels;
	public GameObject[] artifactsPanels;

	// scroll panels
	public ScrollRect topScrollPanel;
	public ScrollRect botScrollPanel;
	
	/// <summary>
	/// These are static so other scripts can read the active tab's panel names. They must match
	/// GameObject names in the scene, because they are resolved with GameObject.Find.
	/// </summary>
	public static string currentScrollPanelName;
	public static string currentTopPanelName;

	// texts
	public Color activeColor;
	public Color inactiveColor;
	public Text  characterText;
	public Text  abilitiesText;
	public Text  artifactsText;

	RectTransform characterPanelRect;
	RectTransform abilitiesPanelRect;
	RectTransform artifactsPanelRect;

	RectTransform topCharacterPanelRect;
	RectTransform topAbilitiesPanelRect;
	RectTransform topArtifactsPanelRect;

	bool debugMode = false;
	
	MyCardTutorial tutorial;
	DeckBuilder deckBuilder;

	void Awake() {
		// The names are set in Awake so they are valid before any drop, with the character tab as
		// the starting tab.
		currentScrollPanelName = "Character Scroll Panel"; 
		currentTopPanelName = "Character PanelDeck"; 

		topCharacterPanelRect = characterPanels[0].GetComponent<RectTransform>();
		topAbilitiesPanelRect = abilitiesPanels[0].GetComponent<RectTransform>();
		topArtifactsPanelRect = artifactsPanels[0].GetComponent<RectTransform>();

		characterPanelRect = characterPanels[1].GetComponent<RectTransform>();
		abilitiesPanelRect = abilitiesPanels[1].GetComponent<RectTransform>();
		artifactsPanelRect = artifactsPanels[1].GetComponent<RectTransform>();
		
		topScrollPanel.content = topCharacterPanelRect;
		botScrollPanel.content = characterPanelRect;
		if(Values.music == null) debugMode = true;
	}
	
	private GameSound sounds;
	void Start () {
		tutorial = gameObject.GetComponent<MyCardTutorial>();
		deckBuilder = gameObject.GetComponent<DeckBuilder>();

		if(GameObject.Find("soundObj") != null)
		{
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
		}
	}
	//character tab button
	public void CharacterTab() {
		if(sounds) {	sounds.PlayTabSound();	}
		

		currentScrollPanelName = "Character Scroll Panel"; 
		currentTopPanelName = "Character PanelDeck"; 

		// Every panel in each array is toggled, not only the two cached rects, so extra entries
		// follow the tab as well.
		foreach(GameObject panel in characterPanels) {
			panel.SetActive(true);
		}
		foreach(GameObject panel in abilitiesPanels) {
			panel.SetActive(false);	
		}
		foreach(GameObject panel in artifactsPanels) {
			panel.SetActive(false);
		}
		ChangeScrollPanel(topCharacterPanelRect, characterPanelRect);
		characterText.color = activeColor;
		abilitiesText.color = inactiveColor;
		artifactsText.color = inactiveColor;
		
		// The component is fetched again if it is missing, which covers a tab button pressed
		// before Start has run.
		if(deckBuilder == null) deckBuilder = gameObject.GetComponent<DeckBuilder>(); 
		deckBuilder.LoadCharactersImages();

		if(DeckBuilder.isTutorialModeOn) {
			tutorial = gameObject.GetComponent<MyCardTutorial>();
			// The tutorial step is skipped once charShown is set. The other tabs do the same with
			// abiShown and artShown.
			if(!tutorial.charShown) tutorial.ShowCharacterTabTutorial();
		}
	}
	//ability tab button
	public void AbilitesTab() {
		if(sounds) {	sounds.PlayTabSound();	}
		

		currentScrollPanelName = "Abilities Scroll Panel"; 
		currentTopPanelName = "Abilities PanelDeck"; 

		foreach(GameObject panel in characterPanels) {
			panel.SetActive(false);
		}
		foreach(GameObject panel in abilitiesPanels) {
			 panel.SetActive(true);
		}  
		foreach(GameObject panel in artifactsPanels) {
			panel.SetActive(false);
		}

		ChangeScrollPanel(topAbilitiesPanelRect, abilitiesPanelRect);
		characterText.color = inactiveColor;
		abilitiesText.color = activeColor;
		artifactsText.color = inactiveColor;
		
		if(deckBuilder == null) deckBuilder = gameObject.GetComponent<DeckBuilder>(); 
		deckBuilder.LoadAbilitiesImages();

		if(DeckBuilder.isTutorialModeOn) {
			tutorial = gameObject.GetComponent<MyCardTutorial>();
			if(!tutorial.abiShown) tutorial.ShowAbilitiesTabTutorial();
		}
	}
	//Artifact tab button
	public void ArtifactsTab() {
		if(sounds) {	sounds.PlayTabSound();	}
		

		currentScrollPanelName = "Artifacts Scroll Panel"; 
		currentTopPanelName = "Artifacts PanelDeck"; 

		foreach(GameObject panel in characterPanels) {
			panel.SetActive(false);
		}
		foreach(GameObject panel in abilitiesPanels) {
			 panel.SetActive(false);
		} 
		foreach(GameObject panel in artifactsPanels) {
			 panel.SetActive(true);
		} 

		ChangeScrollPanel(topArtifactsPanelRect, artifactsPanelRect);
		characterText.color = inactiveColor;
		abilitiesText.color = inactiveColor;
		artifactsText.color = activeColor;
		
		if(deckBuilder == null) deckBuilder = gameObject.GetComponent<DeckBuilder>(); 
		deckBuilder.LoadArtifactImages();

		if(DeckBuilder.isTutorialModeOn) {
			tutorial = gameObject.GetComponent<MyCardTutorial>();
			if(!tutorial.artShown) tutorial.ShowArtifactTabTutorial();
		}
	}

	private void ChangeScrollPanel(RectTransform topPanel, RectTransform botPanel) 
	{
		// This only swaps which rects the two scroll views move and leaves their scroll positions
		// unchanged.
		topScrollPanel.content = topPanel;
		botScrollPanel.content = botPanel;
	}
}
