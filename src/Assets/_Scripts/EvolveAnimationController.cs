/*
 * Plays the evolution animation. Two source cards sit mirrored left and right until the static
 * collided flag is raised. Then a collision sound plays and the evolved card appears with a smoke
 * effect. It slides to the manager's card image position, and the whole object destroys itself.
 * InitCard fills the source cards' sprites and stats and Start computes the slide target.
 * IntroduceNewCard reads the cardData and cardMeta stored by InitCard. OnDestroy sets
 * doneAnimation and drops sprite references.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EvolveAnimationController : MonoBehaviour {

	/// <summary>
	/// Static, so one raised flag is seen by every instance; Update clears it after the first
	/// instance starts its sequence.
	/// </summary>
	public static bool collided = false;
	public GameObject newCard;
	public SpriteRenderer card1;
	public SpriteRenderer card2;
	public SpriteRenderer newCardSR;
	public TextMesh card1Attack;
	public TextMesh card1Defense;
	public TextMesh card2Attack;
	public TextMesh card2Defense;
	public TextMesh newCardAttack;
	public TextMesh newCardDefense;
	public bool doneAnimation = false;

	Color newCardCol;
	bool runOnce = true;
	GameObject cardImage;
	public CardData cardData;
	public CardMeta cardMeta;

	public AudioClip a_cardCollide;

	Vector3 destiPos;

    public void InitCard(CardData cardData, CardData cardData2, CardMeta cardMeta, int cardAttack, int cardDefense, int cardStage)
	{
		this.cardData = cardData;
		this.cardMeta = cardMeta;

		// Source cards show the stage before the evolved card, which uses stage - 1 below. For
		// example stage 3 gives index 1, and stage 1 gives -1, which is clamped to 0.
		int stage = cardData.stage -2;

		if(stage < 0)
		{
			stage = 0;
		}
        // card2 takes this card's meta and the passed stats; card1 takes the second card's meta
        // and the second card's own attack and defense.
        cardMeta.loadImageToSprite(card2, null, stage);
        cardData2.cardMeta.loadImageToSprite(card1, null, stage);

		card1Attack.text = cardData2.attack.ToString();
		card1Defense.text = cardData2.defense.ToString();
		card2Attack.text = cardAttack.ToString();
		card2Defense.text = cardDefense.ToString();

		// The hide decision for both cards rests only on the passed cardAttack and cardDefense,
		// not on the second card's values.
		if(cardAttack == 0)
		{
			card1Attack.gameObject.transform.parent.gameObject.SetActive(false);
			card2Attack.gameObject.transform.parent.gameObject.SetActive(false);

		}
		if(cardDefense == 0)
		{
			card1Defense.gameObject.transform.parent.gameObject.SetActive(false);
			card2Defense.gameObject.transform.parent.gameObject.SetActive(false);
		}
			
		// Artifacts keep any non-zero stat badge but move it to a fixed local position on both
		// source cards.
		if(cardMeta.type == Values.c_artifacts)
		{
			if(cardAttack != 0)
			{
				card1Attack.gameObject.transform.parent.gameObject.transform.localPosition = new Vector3(-0.83f, -1.37f, -0.15f);
				card2Attack.gameObject.transform.parent.gameObject.transform.localPosition = new Vector3(-0.83f, -1.37f, -0.15f);
			}
			if (cardDefense != 0)
			{
				card1Defense.gameObject.transform.parent.gameObject.transform.localPosition = new Vector3(-0.83f, -1.37f, -0.15f);
				card2Defense.gameObject.transform.parent.gameObject.transform.localPosition = new Vector3(-0.83f, -1.37f, -0.15f);
			}
		}

		// Abilities hide all four badges whatever the stat values are.
		if(cardMeta.type == Values.c_abilities)
		{
			card1Attack.gameObject.transform.parent.gameObject.SetActive(false);
			card1Defense.gameObject.transform.parent.gameObject.SetActive(false);
			card2Attack.gameObject.transform.parent.gameObject.SetActive(false);
			card2Defense.gameObject.transform.parent.gameObject.SetActive(false);
		}
	}


	// Use this for initialization
	void Start () 
	{
		newCard.SetActive(false);
		newCardSR = newCard.GetComponent<SpriteRenderer>();
		newCardCol = newCardSR.color;
		newCardCol.a = 0f;
		

		// Requires a scene object named "Script" holding an EvolutionManager. A temporary cube is
		// placed at the card image's world x and y with z 0. Once parented here, it converts that
		// point into this object's local space, and then it is removed.
		cardImage = GameObject.Find("Script").GetComponent<EvolutionManager>().cardImage.gameObject;
		GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
		cube.transform.position = new Vector3(cardImage.transform.position.x, cardImage.transform.position.y, 0f);
		cube.transform.SetParent(gameObject.transform);
		destiPos = cube.transform.localPosition;
		Destroy(cube);


		Vector3 offScreenLeft = Camera.main.ViewportToWorldPoint(new Vector3(0,0,0));

		// The cards are mirrored about local x 0. With destiPos.x = 2, card1 sits at -2 and card2
		// at 2, and both keep their y and z.
		card1.transform.localPosition = new Vector3(-destiPos.x, card1.transform.localPosition.y , card1.transform.localPosition.z);
		card2.transform.localPosition = new Vector3(destiPos.x, card2.transform.localPosition.y, card2.transform.localPosition.z);
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(collided && runOnce)
		{
			// runOnce stops this instance from restarting the sequence if collided is raised again
			// later.
			runOnce = false;
			AudioSource.PlayClipAtPoint(a_cardCollide, Vector3.zero);
			StartCoroutine(IntroduceNewCard());
			collided = false;
		}
	}

	IEnumerator IntroduceNewCard()
	{
		newCard.SetActive(true);

		if(cardMeta != null)
		{
            // The evolved card shows stage - 1, one stage later than the source cards.
            cardMeta.loadImageToSprite(newCardSR, null, cardData.stage - 1);
		}

		if(cardData != null)
		{
			newCardAttack.text = cardData.attack.ToString();
			newCardDefense.text = cardData.defense.ToString();
			
			if(cardData.attack == 0)
			{
				newCardAttack.gameObject.transform.parent.gameObject.SetActive(false);
			}
			
			if(cardData.defense == 0)
			{
				newCardDefense.gameObject.transform.parent.gameObject.SetActive(false);
			}
		}

		if(cardMeta != null)
		{
			if(cardMeta.type == Values.c_artifacts)
			{
				// Artifact badge placement matches the source cards in InitCard.
				if(cardData.attack != 0)
				{
					newCardAttack.gameObject.transform.parent.gameObject.transform.localPosition = new Vector3(-0.83f, -1.37f, -0.15f);
				}
				if(cardData.defense != 0)
				{
					newCardDefense.gameObject.transform.parent.gameObject.transform.localPosition = new Vector3(-0.83f, -1.37f, -0.15f);
				}
			}

			if(cardMeta.type == Values.c_abilities)
			{
				newCardAttack.gameObject.transform.parent.gameObject.SetActive(false);
				newCardDefense.gameObject.transform.parent.gameObject.SetActive(false);
			}
		}

		GameObject smokeParticle = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/ParticleSmokeReward"), newCard.transform.position, Quaternion.identity);
		// The smoke lives 2 seconds, the same as the wait before the slide.
		Destroy(smokeParticle, 2f);

        yield return new WaitForSeconds(2f);

		// MoveTowards lands exactly on destiPos once the remaining distance is within a step, so
		// the exact x comparison ends the loop. The speed is 10 units per second, about 0.167
		// units per frame at 60 fps.
		while(newCard.transform.localPosition.x != destiPos.x)
		{
			
			// Move our position a step closer to the target.
			float step = 10*Time.deltaTime; // calculate distance to move
			newCard.transform.localPosition = Vector3.MoveTowards(newCard.transform.localPosition, destiPos, step);
			yield return null;
		}
		// Destroying this object also removes both source cards and the evolved card, and it
		// triggers OnDestroy.
		Destroy(gameObject);
	}
	
	void OnDestroy()
	{
		doneAnimation = true;
		newCardSR.sprite = null;

		
		card1 = null;
		card2 = null;
		// Asks Unity to free assets that nothing references any more, such as the sprites released
		// above.
		Resources.UnloadUnusedAssets();
	}
}
