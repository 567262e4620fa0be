/*
 * Controls one face-down reward card on a store or avatar-choice screen. Each Init overload shows
 * the card back, turns on a glow for legendary rarity and loads the card's art into the hidden
 * cardRewardImage. The first press starts FlipCard and tells the owning store canvas, avatar
 * chooser or home-screen card pack panel. Later presses open the detail panel for this card.
 * FlipCard turns the card edge-on, swaps in the loaded art and turns it back.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


public class Store_Card : MonoBehaviour {
	
	Store_Canvas storeCanvas;
	ChooseAvatar chooseAvatar;
	
	public Image cardImage;
	public Button cardButton;
	private string rewardId;
	public Image cardRewardImage;
	
	public bool isFlipped;
	public Sprite cardBack;
	
	public GameObject legendaryGlow;
	
	
	OpenCardDetail openCardDetail;
	
	/// <summary>
	/// Store version: the glow is also tinted yellow, while the avatar overload leaves its colour
	/// as it is.
	/// </summary>
	public void Init(CardMeta rewardMeta, Store_Canvas sc = null)
	{
		openCardDetail = this.GetComponent<OpenCardDetail> ();
		
		storeCanvas = sc;
		
		this.gameObject.SetActive (true);
		rewardId = rewardMeta.objectID;
		if(rewardMeta.rarity >= Values.rarityLegendary)
		{
			legendaryGlow.GetComponent<Image> ().color = Color.yellow;
			legendaryGlow.SetActive (true);
		}
		else
		{
			legendaryGlow.SetActive(false);
		}
		isFlipped = false;
		cardButton.interactable = true;
		cardImage.overrideSprite = cardBack;

		// The art is looked up in the server's card list by id rather than read from rewardMeta.
		CardMeta rM = ServerData.Instance.cardsMetaList[rewardId];
		rM.loadImageToSprite (null, cardRewardImage);
	}

	public void Init(CardMeta rewardMeta, ChooseAvatar ca)
	{
		openCardDetail = this.GetComponent<OpenCardDetail> ();
		
		chooseAvatar = ca;
		
		this.gameObject.SetActive (true);
		rewardId = rewardMeta.objectID;
		if(rewardMeta.rarity >= Values.rarityLegendary)
		{
			legendaryGlow.SetActive (true);
		}
		else
		{
			legendaryGlow.SetActive(false);
		}
		isFlipped = false;
		cardButton.interactable = true;
		cardImage.overrideSprite = cardBack;
		
		CardMeta rM = ServerData.Instance.cardsMetaList[rewardId];
		rM.loadImageToSprite (null, cardRewardImage);
	}
	
	public void OnButtonPressed() 
	{
		if(!isFlipped)
		{
			// FlipCard sets isFlipped before its first yield, so a second press during the
			// animation opens the detail panel instead of starting a second flip.
			StartCoroutine(FlipCard ());
			if (storeCanvas != null) 
			{
				storeCanvas.ChangeRevealButton ();
			}
			if (chooseAvatar != null)
			{
				chooseAvatar.ChangeRevealButton ();
			}

			if (Application.loadedLevelName == Values.scenes[Values.scn_homeScreen]) 
			{
				CardPackPanel cardPackPanel = GameObject.FindObjectOfType (typeof(CardPackPanel)) as CardPackPanel;
				if (cardPackPanel) 
				{
					cardPackPanel.CheckRevealButton ();
				} 
			}
		}
		else
		{
			OpenCardDetail.cardMetaObjectID = rewardId;
			// These ids are static, so a data id left by an earlier caller is cleared before
			// opening.
			OpenCardDetail.cardDataObjectID = string.Empty;
			openCardDetail.OpenCardDetailPanel (null, null);
			
			if(storeCanvas != null && storeCanvas.isTutorialModeOn)
			{
				storeCanvas.genericMessage.mgsTextMesh.offsetZ = -100f;
			}
		}
	}
	
	public IEnumerator FlipCard ()
	{
		if(!isFlipped)
		{
			isFlipped = true;
			
			// Both loops step 5 degrees, 0 to 90 and back, which is 19 steps each way; the art
			// changes at 90 degrees, where the card is edge-on.
			for(float i = 0; i <= 90; i += 5)
			{
				this.GetComponent<RectTransform>().localEulerAngles = new Vector3(0, i, 0);
				yield return new WaitForSeconds(0.001f);
			}
			
			cardImage.overrideSprite = cardRewardImage.sprite;
			
			for(float i = 90; i >= 0; i -= 5)
			{
				this.GetComponent<RectTransform>().localEulerAngles = new Vector3(0, i, 0);
				yield return new WaitForSeconds(0.001f);
			}
		}
	}
}
