/*
 * Plays the enhancement sequence between a main card and the feeder cards chosen in the
 * EnhancementManager, which is found on the "Script" object. Start copies the main card's old
 * stats and the last one to three chosen cards into texts and sprites, then clears the manager's
 * selection. It converts the card panel's position into this object's space and places the two
 * cards mirrored at that x. A coroutine slides the cards together, starts the fire and smoke,
 * counts the main card's stats up while the feeder sinks onto it, and slides the main card back.
 * It then sets EnhancementManager.doneAnimating.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnhanceAnimationController : MonoBehaviour 
{
	public GameObject feederCard;
	public GameObject mainCard;
	public GameObject fireEffect;
	public TextMesh feederAttackText;
	public TextMesh feederDefenseText;
	public TextMesh mainAttackText;
	public TextMesh mainDefenseText;
	public SpriteRenderer feederImg;
	public SpriteRenderer mainCardImg;

	public ParticleEmitter outerFire;
	public ParticleEmitter innerFire;
	public ParticleEmitter smoke;
	public AudioClip a_burningSound;
	public ParticleEmitter[] allFireEmitter;

	public List<GameObject> stackOfCards;
		
	private EnhancementManager enhanceManager;
	/// <summary>
	/// Position of card1Panel in this transform's local space: its x is the side offset for both
	/// cards and the target the main card returns to.
	/// </summary>
	private Vector3 destiPos;
	private GameObject cardImage;

	void Start ()
	{
		enhanceManager = GameObject.Find("Script").GetComponent<EnhancementManager>();

		// Emitters stay off until the cards meet in the coroutine.
		outerFire.emit = false;
		innerFire.emit = false;
		smoke.emit = false;

		cardImage = enhanceManager.card1Panel;
		mainAttackText.text = enhanceManager.oldAttack.ToString();
		mainDefenseText.text = enhanceManager.oldDefense.ToString();
		// The last chosen card is the feeder on screen, so chosenCards must hold at least one
		// card. Every read from it must happen before the Clear below.
		feederAttackText.text = enhanceManager.chosenCards[enhanceManager.chosenCards.Count-1].attack.ToString();
		feederDefenseText.text = enhanceManager.chosenCards[enhanceManager.chosenCards.Count-1].defense.ToString();

		// Stage is shifted down by one before it is passed as the image index.
		ServerData.Instance.cardsMetaList[ enhanceManager.cardData.cardMetaId ].loadImageToSprite( mainCardImg, null, enhanceManager.cardData.stage-1 );
		ServerData.Instance.cardsMetaList[ enhanceManager.chosenCards[enhanceManager.chosenCards.Count-1].cardMetaId ].loadImageToSprite( feederImg, null, enhanceManager.chosenCards[enhanceManager.chosenCards.Count-1].stage-1 );

		// The second-last and third-last chosen cards fill the stack views: two chosen cards show
		// only stackOfCards[0], three or more show both.
		if( enhanceManager.chosenCards.Count >= 2 )
		{
			stackOfCards[0].SetActive( true );
			ServerData.Instance.cardsMetaList[ enhanceManager.chosenCards[enhanceManager.chosenCards.Count-2].cardMetaId ].loadImageToSprite( stackOfCards[0].GetComponent<SpriteRenderer>(), null, enhanceManager.chosenCards[enhanceManager.chosenCards.Count-2].stage-1 );

			if( enhanceManager.chosenCards.Count > 2 )
			{
				stackOfCards[1].SetActive( true );
				ServerData.Instance.cardsMetaList[ enhanceManager.chosenCards[enhanceManager.chosenCards.Count-3].cardMetaId ].loadImageToSprite( stackOfCards[1].GetComponent<SpriteRenderer>(), null, enhanceManager.chosenCards[enhanceManager.chosenCards.Count-3].stage-1 );
			}
		}

		int cardType = ServerData.Instance.cardsMetaList[ enhanceManager.cardData.cardMetaId ].type;
		// For ability-type main cards the attack and defense badges (the texts' parents) are
		// hidden on both cards.
		if( cardType == Values.c_abilities )
		{
			mainAttackText.gameObject.transform.parent.gameObject.SetActive( false );
			mainDefenseText.gameObject.transform.parent.gameObject.SetActive( false );
			feederAttackText.gameObject.transform.parent.gameObject.SetActive( false );
			feederDefenseText.gameObject.transform.parent.gameObject.SetActive( false );
		}


		// Only the selection is reset here; the coroutine still reads the manager's cardData,
		// oldAttack and oldDefense.
		EnhancementManager.selectedCard = null;
		EnhancementManager.selectedCardData = null;
		enhanceManager.chosenCards.Clear();

		// A temporary sphere converts the panel's world position (z forced to 0) into local space:
		// SetParent keeps its world position, so localPosition is the converted value. Example:
		// panel at local x 3 puts the feeder at x -3 and the main card at x 3.
		GameObject emptyChild = GameObject.CreatePrimitive( PrimitiveType.Sphere );
		emptyChild.transform.position = new Vector3(cardImage.transform.position.x, cardImage.transform.position.y, 0);
		emptyChild.transform.SetParent(this.transform);
		destiPos = emptyChild.transform.localPosition;
		Destroy( emptyChild );

		feederCard.transform.localPosition = new Vector3(-destiPos.x, 0, 8.92f);
		mainCard.transform.localPosition = new Vector3(destiPos.x, 0, 8.92f);

		StartCoroutine( MoveCardsToCenter() );		
	}

	private IEnumerator MoveCardsToCenter()
	{
		yield return new WaitForSeconds( 1 );
		// After a one second wait both cards move at 5 units per second, the feeder to y 2.32 and
		// the main card to y -2.32. The loop ends once the feeder's x lands exactly on 0, which
		// MoveTowards reaches when the remaining distance is within one step.
		while( feederCard.transform.localPosition.x != 0 )
		{
			feederCard.transform.localPosition = Vector3.MoveTowards(feederCard.transform.localPosition, new Vector3(0, 2.32f, 8.92f), Time.deltaTime*5);
			mainCard.transform.localPosition = Vector3.MoveTowards(mainCard.transform.localPosition, new Vector3(0, -2.32f, 8.92f), Time.deltaTime*5);
			yield return null;
		}

		foreach( GameObject cardObj in stackOfCards )
			cardObj.transform.localPosition = Vector3.zero;

		// Moves the main card's z from 8.92 to 7, so the two cards no longer share a depth.
		mainCard.transform.localPosition = new Vector3(0, -2.32f, 7f);

		outerFire.emit = true;
		innerFire.emit = true;
		smoke.emit = true;
		AudioSource.PlayClipAtPoint( a_burningSound, Vector3.zero );
		foreach( ParticleEmitter emitter in allFireEmitter )
			emitter.emit = true;
		

		yield return new WaitForSeconds(2);

		float attackAmount = enhanceManager.oldAttack;
		float defenseAmount = enhanceManager.oldDefense;
		Vector3 orgAttackScale = mainAttackText.gameObject.transform.parent.transform.localScale;
		Vector3 orgDefenseScale = mainDefenseText.gameObject.transform.parent.transform.localScale;
		// The attack badge grows to 2 and the defense badge shrinks to 0.7 while counting; both
		// scales are restored after the loop.
		mainAttackText.gameObject.transform.parent.transform.localScale = new Vector3( 2f, 2f, 1f );
		mainDefenseText.gameObject.transform.parent.transform.localScale = new Vector3( 0.7f, 0.7f, 1f );

		while( feederCard.transform.localPosition.y != -2.32f )
		{
			feederCard.transform.localPosition = Vector3.MoveTowards(feederCard.transform.localPosition, new Vector3(0, -2.32f, 8.92f), Time.deltaTime*1);
			stackOfCards[0].transform.localPosition = new Vector3( 0, 0.2f, 0 );
			stackOfCards[1].transform.localPosition = new Vector3( 0, 0.4f, 0 );
			attackAmount += (enhanceManager.cardData.attack - enhanceManager.oldAttack)*Time.deltaTime/4.64f;
			defenseAmount += (enhanceManager.cardData.defense - enhanceManager.oldDefense)*Time.deltaTime/4.64f;
			mainAttackText.text = attackAmount.ToString("0");
			mainDefenseText.text = defenseAmount.ToString("0");
			yield return null;
		}
		mainAttackText.gameObject.transform.parent.transform.localScale = orgAttackScale;
		mainDefenseText.gameObject.transform.parent.transform.localScale = orgDefenseScale;
		mainAttackText.text = enhanceManager.cardData.attack.ToString();
		mainDefenseText.text = enhanceManager.cardData.defense.ToString();
		Destroy(feederCard);

		outerFire.emit = false;
		innerFire.emit = false;
		smoke.emit = false;
		
		yield return new WaitForSeconds(3);

		// Return phase at 10 units per second toward destiPos at z 7. It ends when x equals
		// destiPos.x, and only then is the done flag set.
		while( mainCard.transform.localPosition.x != destiPos.x )
		{
			mainCard.transform.localPosition = Vector3.MoveTowards(mainCard.transform.localPosition, new Vector3(destiPos.x, destiPos.y, 7f), Time.deltaTime*10);
			yield return null;
		}

		EnhancementManager.doneAnimating = true;
	}
}
