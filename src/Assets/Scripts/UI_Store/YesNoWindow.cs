/*
 * Fills a standalone yes/no purchase window from a StoreData entry and runs the given action when
 * Yes is pressed. Closing it through the back button destroys the window object rather than hiding
 * it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class YesNoWindow : MonoBehaviour {

	public Text yesNoMessageText;
	public Text yesNoCostText;
	public Text yesNoTitleText;
	public Text yesNoDollarCostText;
	public Image yesNoCostImage;
	public Button yesNoButton;
	public Button yesNoNoButton;
	
	StoreData storeData;
	
	// Use this for initialization
	void Start () {
	
	}
	
	public void Init(StoreData storeData, UnityAction action) 
	{
		this.storeData = storeData;

		yesNoCostImage.gameObject.transform.parent.gameObject.SetActive(true);
		Util.AddCloseDialogToBackButton (DestroyObj);

		yesNoTitleText.text = "Purchase \n";
		yesNoTitleText.text += storeData.packName + "?";
		
		yesNoMessageText.text = storeData.packDesc;
		
		// Real-money prices show as a dollar string with no currency icon; other prices show the
		// bare number beside the icon.
		if(storeData.priceType == storePriceTypes.realMoney)
		{
			yesNoDollarCostText.text = "$" + storeData.price;
			yesNoDollarCostText.gameObject.SetActive(true);
			yesNoCostText.gameObject.SetActive(false);
			yesNoCostImage.gameObject.SetActive(false);
		}
		else
		{
			yesNoCostText.text = storeData.price.ToString();
			yesNoCostText.gameObject.SetActive(true);
			yesNoCostImage.gameObject.SetActive(true);
			yesNoDollarCostText.gameObject.SetActive(false);
		}
		
		yesNoButton.interactable = true;
		
		// AddListener appends, so listeners added by earlier Init calls on the same window stay
		// attached.
		yesNoButton.onClick.AddListener(() =>
		                                {
			action();
		});
		
		yesNoButton.gameObject.SetActive(true);
	}

	public void DestroyObj() {
		Util.ResetPhysicalBackButton ();
		Destroy (this.gameObject);
	}
	
}
