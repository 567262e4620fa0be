/*
 * Fills a small card view from a CardData and CardMeta pair, copying its art from a parent sprite.
 * Stats, level, stage, rarity and the family or ability label are set only when cardData is
 * non-null. Level and stage come from the meta instead whenever either data value is zero.
 * Non-ability cards get a family symbol looked up by a clamped index, and ability cards get a
 * description instead. Artifact cards also show one stat icon with its amount when only one of
 * attack and defense is nonzero.
 */
using UnityEngine;

public class MiniCardDetail : MonoBehaviour
{
	public CardData cardData;
	public CardMeta cardMeta;

	public SpriteRenderer cardImage;
	public SpriteRenderer familyImage;
	public TextMesh cardName;
	public TextMesh attackAmount;
	public TextMesh healthAmount;
	public TextMesh levelText;
	public TextMesh stageText;
	public TextMesh rarityText;
	public TextMesh abilityName;

	public GameObject attackIcon;
	public GameObject heartIcon;
	public SpriteRenderer familyIcon;
	public TextMesh amountText;
	public GameObject cardStatsBG;

	// Use this for initialization
	public void Start () {
	}
	
	public void Init(CardData cardData, CardMeta cardMeta, SpriteRenderer cardParentImg){
		this.cardData = cardData;
		this.cardMeta = cardMeta;
		// cardParentImg must be non-null, because its sprite is read even when cardData is null.
		cardImage.sprite = cardParentImg.sprite;
		cardName.text = cardMeta.name;
		if(cardData!=null){
			attackAmount.text = cardData.attack+"";
			healthAmount.text = cardData.defense+"";
			// Example: level 3 with stage 0 shows both values from cardMeta, not a mix of the two
			// sources.
			if(cardData.level==0 || cardData.stage==0){
				levelText.text = "level: " + cardMeta.level;
				stageText.text = "stage: " + cardMeta.stage;
			}else{
				levelText.text = "level: " + cardData.level;
				stageText.text = "stage: " + cardData.stage;
			}
			
			// A rarity matching none of the four values leaves the label as "rarity: " followed by
			// nothing.
			string cardRarity = "";
			if(cardMeta.rarity==Values.rarityCommon){
				cardRarity = "<color=white>common</color>";
			}else if(cardMeta.rarity==Values.rarityUncommon){
				cardRarity = "<color=white>uncommon</color>";
			}else if(cardMeta.rarity==Values.rarityRare){
				cardRarity = "<color=white>rare</color>";
			}else if(cardMeta.rarity==Values.rarityLegendary){
				cardRarity = "<color=white>legendary</color>";
			}
			rarityText.text = "rarity: " + cardRarity;
			if(cardMeta.type != Values.c_abilities){
				int typeCardIndexForSymbolNames = 0;
				// symbolType is treated as 1-based and clamped into the array. For example, 0
				// gives index 0, and a value above the array length gives the last index.
				typeCardIndexForSymbolNames = cardMeta.symbolType - 1;
				if(typeCardIndexForSymbolNames >= Values.symbolNames.Length){
					typeCardIndexForSymbolNames = Values.symbolNames.Length - 1;
				}
				if(typeCardIndexForSymbolNames < 0){
					typeCardIndexForSymbolNames = 0;
				}
				familyImage.sprite = Resources.Load<Sprite>("Sprites/Match3Symbols/i_" + Values.symbolNames[typeCardIndexForSymbolNames]);
				familyImage.gameObject.SetActive(true);
				abilityName.gameObject.SetActive(false);
			}else{
				familyImage.gameObject.SetActive(false);
				abilityName.gameObject.SetActive(true);
				// abilityType is read as 1-based here, without the clamping used for symbols.
				abilityName.text = Values.abilityDescribed[cardMeta.abilityType-1];
			}
			if(cardMeta.type==Values.c_artifacts){
				// When both stats are nonzero, the method returns early and skips the amount text
				// and family icon below; the family image set above stays visible.
				if(cardData.attack != 0 && cardData.defense != 0){
					return;
				}else if(cardData.attack != 0 && cardData.defense == 0){
					attackIcon.SetActive(true);
					amountText.text = cardData.attack.ToString();
					amountText.color = new Color(0f, 0.039215688f, 0.45490196f, 1f);
				}else if(cardData.attack == 0 && cardData.defense != 0){
					heartIcon.SetActive(true);
					amountText.text = cardData.defense.ToString();
					amountText.color = Color.white;
				}
				// When both stats are zero, neither icon is enabled and amountText keeps whatever
				// text it already had.
				amountText.gameObject.SetActive(true);
				familyIcon.gameObject.SetActive(true);
				// Uses the same clamped symbol index as above, this time for the small family
				// icon.
				int typeCardIndexForSymbolNames = 0;
				typeCardIndexForSymbolNames = cardMeta.symbolType - 1;
				if(typeCardIndexForSymbolNames >= Values.symbolNames.Length){
					typeCardIndexForSymbolNames = Values.symbolNames.Length - 1;
				}
				if(typeCardIndexForSymbolNames < 0){
					typeCardIndexForSymbolNames = 0;
				}
				familyIcon.sprite = Resources.Load<Sprite>("Sprites/Match3Symbols/i_" + Values.symbolNames[typeCardIndexForSymbolNames]);
			}
		}

	}

}
