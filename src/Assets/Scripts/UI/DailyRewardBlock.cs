/*
 * Holds inspector-assigned references for one reward row: sprites, texts, a progress slider, a
 * claim button, the gold and silver panels, a card image and the bound quest meta; Start and
 * Update do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardBlock : MonoBehaviour
{
	public Sprite clawSprite;
	public Sprite parchmentSprite;

	public Image bgImg;
	public Text titleText;
	public HorizontalLayoutGroup rewardPanel;
	public Text progressText;
	public Button claimButton;
	public GameObject goldPanel;
	public GameObject silverPanel;
	public Text goldText;
	public Text silverText;
	public Image cardImage;
	public Image mainBGImage;
	
	private Text buttonText;

	public DailyQuestsMeta dailyQuest;
	public Slider slider;
	public Image fillArea;
	public Image clawImage;
	public bool currentlyOn;
	
	private string playText = "PLAY";
	private string claimText = "CLAIM";
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
