/*
 * Drives one card sprite in both the match-3 and battle screens: it loads the card's art, symbol,
 * health and attack labels, then animates damage, healing, attack boosts, movement, unfreezing and
 * death fades frame by frame. Callers set targets through init, Hit, Heal, AttackBoost, setToDead
 * and moveToPosition, and Update moves the shown values toward them a little each frame. The
 * attack value lives only in the attack TextMesh, which setAttack writes and getAttack parses
 * back. In battle mode, holding the mouse on a card opens a MiniCardDetail popup that closes on
 * release.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class CardObj : MonoBehaviour {
	public CardMeta cardMeta;
	public CardData cardData;
	public int health;
	public int maxHealth = 100;
	public int dropAmount;
	public int healAmount;
	private float barFullX;
	private float currentAlpha = 1.0f;
	
	public GameObject smoke;
	public GameObject barFill;
	public GameObject barBack;
	
	public GameObject attackBack;
	public GameObject attack;
	public GameObject barFillExtra;
	
	public GameObject healthIcon;
	public GameObject healthAmt;
	
	public GameObject freeze;
	public GameObject allowedToAttackObj;
	public GameObject symbol;
	public int idx;
	public int  abilityType;
	public bool abilityIsAttack;
	public int symbolType;
	public Match3Mode m3;
	public BattleMode bm;
	public bool sideFront = true;
	public bool deadAfterAlpha;
	public AudioClip a_dead;
	
	public Sprite frontCard;
	public int category;
	
	public TextMesh attackText;
	public TextMesh healthText;
	
	public bool allowedToAttack;
	public bool healthDeath;
	private Vector3 moveToPos;
	public bool moving;
	public bool userCard;
	
	public GameObject abilityParticle;
	
	public int attackBoostAmt;

	private Vector3 attackBackScale;
	private float attackScaleSpeed = 0.05f;
	public int attackBoostState;
	
	public bool isClone;
	public bool unFreeze;
	private bool playSoundOnce = true;
	
	public bool isBossCard;
	public bool isFrozen;
	public int frozenTurn;

	public bool receivedBonus;
	public HitRising hitAmtObj;
	
	private float timer;
	private bool runOnce = true;
	
	public GameObject cardClone;
	
	void Start () 
	{
	
	}

	/// <summary>
	/// Uses the card's defense as health and its attack as attack; with null data it falls back to
	/// init(null, 0, 0), which keeps health at maxHealth (100 unless set elsewhere).
	/// </summary>
	public void init(CardData cardData)
	{
		this.cardData = cardData;
		if (cardData != null)
		{
			init(cardData.cardMeta, cardData.defense, cardData.attack);
		}
		else
		{
			init(null, 0, 0);			
		}
	}
	/// <summary>
	/// Must run after the card's child objects exist, because each missing reference is looked up
	/// by child name under this transform.
	/// </summary>
	public void init (CardMeta cardMeta, int initHealth, int initAttack)
	{
		//load image to sprite
		if (cardMeta != null)
		{
			this.cardMeta = cardMeta;
			GetComponent<SpriteRenderer>().sprite = null;
			int stage = 0;
			
			if (cardData != null)
			{
				// The art stage is the data stage minus one, clamped to 0..4 below; for example
				// stage 7 becomes 6 and then 4, and stage 0 becomes -1 and then 0.
				stage = cardData.stage - 1;
			}
			else
			{
				stage = 0;
			}
			
			if (stage < 0)
			{
				stage = 0;
			}
			
			if (stage > 4)
			{
				stage = 4;	
			}
			cardMeta.loadImageToSprite(GetComponent<SpriteRenderer>(), null, stage);
			
			// Creature and minion cards share the character category, so later checks on
			// c_character cover both.
			if (cardMeta.type == Values.c_charCreature || cardMeta.type == Values.c_charMinions)
			{
				category = Values.c_character;	
			}
			else
			{
				category = cardMeta.type;	
			}
			
			if (category == Values.c_abilities)
			{
				abilityType = cardMeta.abilityType;
			}
			else
			{
				//default
				abilityType = -1;
			}
			
			setAbilityIsAttackable();
			
			// Stored one lower than the meta value; when a non-ability card gets a result outside
			// the symbol name table, it is reset to 0 further down.
			symbolType = cardMeta.symbolType - 1;
			health = initHealth;
			// maxHealth starts equal to the initial health, so the bar starts full and battle
			// overheal is measured against this value.
			maxHealth = health;
		}
		else
		{
			health = maxHealth;	
		}
		
		if (symbol == null) 
		{
			symbol = transform.Find("symbol").gameObject;
		}
		
		if (category == Values.c_character && barBack == null)
		{
			barBack = transform.Find("bar").gameObject;
			
			if (barFillExtra == null)
			{
				barFillExtra = barBack.transform.Find("barFillExtra").gameObject;	
			}
			
			if (barFill == null)
			{
				barFill = barBack.transform.Find("barFill").gameObject;	
			}
			
			// The full-bar width is remembered so later bar widths can be scaled as a share of it.
			barFullX = barFill.transform.localScale.x;
		}
		
		if (allowedToAttackObj == null)
		{
			Transform at = transform.Find("allowedToAttack");
			
			if (at != null)
			{
				allowedToAttackObj = at.gameObject;
				allowedToAttackObj.renderer.enabled = false;
				
				// Only the player's cards keep the allowed-to-attack marker; on other cards it is
				// destroyed.
				if (!userCard)
				{
					Destroy(allowedToAttackObj);
				}
			}
		}
		
		//add freeze to all if there's none
		if (freeze == null)
		{			
			freeze = transform.Find("freeze").gameObject;
			freeze.renderer.enabled = false;
		}
		
		//only prefab loaded through custom methods and resources.load has health
		if (healthIcon == null)
		{
			Transform healthIconTransform = transform.Find("healthIcon");
			if ( healthIconTransform != null)
			{
				healthIcon = healthIconTransform.gameObject;
				
				if (healthAmt == null)
				{
					healthAmt = healthIcon.transform.Find("healthAmt").gameObject;
					healthAmt.renderer.sortingOrder = -1;
					healthAmt.renderer.sortingLayerName = Util.sortingLayer3;
					if (!isClone)
					{	
						healthText = healthAmt.GetComponent<TextMesh>();
						// Clones skip writing the label text.
						healthText.text = "" + health;			
					}					
				}			
			}			
		}
		
		if (attackBack == null)
		{
			Transform b = transform.Find("attackBack");
			
			if (b != null)
			{
				attackBack = b.gameObject;
				attackBackScale = Util.CopyVec(attackBack.transform.localScale);
				
				if (attack == null)
				{
					attack = attackBack.transform.Find("attack").gameObject;
					attackText = attack.GetComponent<TextMesh>();
					
					if (!isClone)
					{
						// Gives a placeholder from 51 to 99, since Random.Range on ints excludes
						// its upper bound; when cardMeta is set, setAttack below replaces it with
						// the real attack.
						int randInitAtk = 51 + UnityEngine.Random.Range(0, 49);
						attackText.text = "" + randInitAtk;
					}
					attack.renderer.sortingOrder = -1;
					attack.renderer.sortingLayerName = Util.sortingLayer3;				
				}			
			}
		}
				
		if (cardMeta != null)
		{	
			setAttack(initAttack);			
		
			if (category != Values.c_abilities)
			{			
				if (symbolType < 0 || symbolType >= Values.symbolNames.Length)
				{
					if (category != Values.c_abilities)
					{
						Debug.LogError("Meta Data is invalid. Symbol type value=" + symbolType);
					}
					symbolType = 0;
				}
				
				string symbolName = Values.symbolNames[symbolType];
				Sprite symbolSprite = Resources.Load<Sprite>("Sprites/Match3Symbols/i_" + symbolName);
				
				symbol.GetComponent<SpriteRenderer>().sprite = symbolSprite;
			}
			//ability card only
			else
			{
				// Ability cards carry one number: with no attack the health value goes on the
				// attack label, and with no health the attack value becomes the health.
				if (initAttack == 0)
				{
					setAttack(initHealth);					
				}
				else if (initHealth == 0)
				{
					setHealth(initAttack);
				}
				
				Sprite s = null;
				s = Resources.Load<Sprite>("Sprites/Abilities/" + Values.abilitiesSymbols[abilityType]);				
				symbol.GetComponent<SpriteRenderer>().sprite = s;
				
			}
		}
		
		// An artifact shows only one stat: with zero health the health icon is removed, otherwise
		// the attack badge is removed.
		if (category == Values.c_artifacts)
		{
			if (health == 0)
			{
				Destroy(healthIcon);
				Destroy(healthAmt);
			}
			else
			{
				Destroy(attackBack);
				Destroy(attack);
			}
		}
		
		// Lets the death sound play again if this object is set up again.
		playSoundOnce = true;	
	}
	
	public void setAbilityIsAttackable()
	{
		if (abilityType == Values.a_healthAll ||
		    abilityType == Values.a_addHealth ||	
		    abilityType == Values.a_addAttack ||
		    abilityType == Values.a_changeSymbol)
		{
			abilityIsAttack = false;
		}
		else
		{
			abilityIsAttack = true;
		}
	}
	
	/// <summary>
	/// Spreads a change over frames: value / (deltaTime × 1000), at least 1. For 300 at 0.02 s per
	/// frame this gives 15; since it is recomputed from what is left, each step shrinks as the
	/// remainder falls, and the floor of 1 makes sure the remainder reaches zero.
	/// </summary>
	int rateOfIncrement(int value)
	{
		int amt = (int) (value /(Time.deltaTime * 1000));
		
		if (amt < 1)
		{
			amt = 1;	
		}
		
		return amt;
	}
	
	void Update () 
	{
		// Once the death fade has finished, deadAfterAlpha stops all further updates on this card.
		if (!deadAfterAlpha)
		{
			if (dropAmount != 0)
			{
				if (currentAlpha > 0) 
				{
					int amt = rateOfIncrement(dropAmount);
					setHealth(health-amt);
											
					// dropAmount is not cleared here, so this branch runs again every frame,
					// fading alpha by 0.01, until alpha reaches 0 about 100 frames later.
					if (health <= 0)
					{
						setHealth(0);
						
						if (playSoundOnce)
						{
							playSoundOnce = false;
							
							if (a_dead != null)
							{
								AudioSource.PlayClipAtPoint(a_dead, transform.position);
							}							
						}
						
						currentAlpha -= 0.01f;
						setAlpha(currentAlpha);
						if (smoke == null)
						{
							smoke = Instantiate(Resources.Load("Prefabs/smokeParticle")) as GameObject;
							smoke.transform.position = transform.position;
						}
					}
					else
					{
						//If one time hit(bm mode) is more than maxHealth
						if (bm != null && health > maxHealth)
						{
							// Health above maxHealth only comes from battle overheal, so damage
							// first shrinks the extra bar; for maxHealth 100 and health 150 its
							// width is half the full width.
							dropAmount -= amt;
							
							if (dropAmount < 0)
							{
								dropAmount = 0;
								
							}
							
							if (barFillExtra != null)
							{
								Vector3 s = barFillExtra.transform.localScale;
								barFillExtra.transform.localScale = new Vector3(barFullX * (health - maxHealth)/maxHealth, s.y, s.z);
							}
						}
						else
						{
							dropAmount -= amt;
							
							if (dropAmount < 0)
							{
								dropAmount = 0;
								
							}
							
							if (barFill != null)
							{	
								Vector3 s = barFill.transform.localScale;
								barFill.transform.localScale = new Vector3(barFullX * health/maxHealth, s.y, s.z);							
							}
						}
					}
				}
				else if (currentAlpha <= 0)
				{
					// Enemy cards lower the remaining-enemies counter by one, and the match-3 mode
					// is asked to check the game state.
					deadAfterAlpha = true;
					
					if (m3 != null)
					{
						if (this != m3.userCard)
						{
							m3.enemyNumText.text = ""+(int.Parse(m3.enemyNumText.text)-1);
						}
						m3.checkGameState = true;
					}
				}
			}
			else if (healAmount != 0)
			{
				int amt = rateOfIncrement(healAmount);
				
				//Within maxHealth
				if (health < maxHealth)
				{
					healAmount -= amt;
					
					if (healAmount < 0)
					{
						healAmount = 0;
					}
					
					setHealth(health + amt);
					
					Vector3 s = barFill.transform.localScale;
					barFill.transform.localScale = new Vector3(barFullX * health/maxHealth, s.y, s.z);
				}
				//Over max health during battle
				else if (bm != null && health < maxHealth * 2)
				{
					healAmount -= amt;
					
					if (healAmount < 0)
					{
						healAmount = 0;
					}
					
					setHealth(health + amt);
					
					if (barFillExtra != null)
					{
						Vector3 s = barFillExtra.transform.localScale;
						barFillExtra.transform.localScale = new Vector3(barFullX * (health - maxHealth)/maxHealth, s.y, s.z);
					}
				}
				//Healed as much as possible
				else
				{
					healAmount = 0;
				}
			}

			if (moving)
			{
				// Moves a fixed 0.1 units per frame, so speed depends on frame rate; MoveTowards
				// returns the target exactly once close enough, so the equality check below can
				// end the move.
				transform.position = Vector3.MoveTowards(transform.position, moveToPos, 0.1f);
				
				if (transform.position == moveToPos){
					moving = false;	
				}
			}
			
			// Boost animation: state 1 grows the attack badge to 1.8 times its size, then moves
			// the boost into the attack value frame by frame; when nothing is left it goes to
			// state 2, which shrinks the badge back and ends at 0.
			if (attackBoostState > 0)
			{
				Vector3 cur = attackBack.transform.localScale;
				
				if (attackBoostState == 1)
				{
					if (attackBoostAmt > 0 || attackBoostAmt < 0)
					{
						if (cur.x < attackBackScale.x * 1.8f)
						{
							attackBack.transform.localScale = Util.CopyVec(cur, cur.x * attackScaleSpeed, cur.y * attackScaleSpeed);
						}
						else
						{
							attackBack.transform.localScale = attackBackScale * 1.8f;
							
							int amt;
							//Increase attack
							if (attackBoostAmt > 0)
							{								
								amt = rateOfIncrement(attackBoostAmt);
								
								// Caps the step so the boost never overshoots; for example 3 left
								// with a step of 5 adds only 3.
								if (attackBoostAmt < amt)
								{
									amt = attackBoostAmt;
								}
								
								setAttack(getAttack() + amt);
								attackBoostAmt -= amt;
							}
							//Decrease attack
							else
							{
								amt = rateOfIncrement(Mathf.Abs(attackBoostAmt));
								
								//To not go under it
								if (Mathf.Abs(attackBoostAmt) < amt)
								{
									amt = Mathf.Abs(attackBoostAmt);
								}
								
								attackBoostAmt += amt;
								setAttack(getAttack() - amt);
							}
							

						}
					}
					else
					{
						attackBoostState++;
					}

				}
				else if (attackBoostState == 2)
				{
					if (cur.x > attackBackScale.x)
					{
						attackBack.transform.localScale = Util.CopyVec(cur, -cur.x * attackScaleSpeed, -cur.y * attackScaleSpeed);
					}
					else
					{
						attackBack.transform.localScale = attackBackScale;
						attackBoostState = 0;
						
						// An artifact whose attack has been used down to zero dies once the
						// animation ends.
						if (category == Values.c_artifacts && getAttack() == 0)
						{
							setToDead();
						}
					}
				}
			}
			
			if (unFreeze)
			{
				// Fades the freeze overlay by 0.01 alpha per frame, then hides it.
				if (freeze.renderer.material.color.a >= 0.01f)
				{
					freeze.renderer.material.color = new Color(1, 1, 1, freeze.renderer.material.color.a - 0.01f);
				}
				else
				{
					unFreeze = false;
					freeze.renderer.enabled = false;
				}
			}
		}
	}
	
	public void disableAttack()
	{
		attackBack.renderer.enabled = false;
		attack.renderer.enabled = false;
	}
	
	/// <summary>
	/// Keeps negative health as given but shows it as 0.
	/// </summary>
	void setHealth(int value)
	{
		health = value;
		if (healthText != null)
		{
			if (health >= 0)
			{
				healthText.text = "" + health;
			}
			else
			{
				healthText.text = "0";
			}
		}
	}
	
	/// <summary>
	/// Only writes the label; if attackText is missing, the value is lost and getAttack returns 0.
	/// </summary>
	void setAttack (int value)
	{
		if (attackText != null)
		{
			if (value >= 0)
			{
				attackText.text = "" + value;
			}
			else
			{
				attackText.text = "0";
			}
		}
	}
	
	/// <summary>
	/// Can only hide the marker; showing it is left to showAllowedToAttack.
	/// </summary>
	public void setAllowedToAttack(bool value)
	{
		allowedToAttack = value;
		
		if (!value && allowedToAttackObj != null)
		{
			allowedToAttackObj.renderer.enabled = value;	
		}
	}
	
	public void showAllowedToAttack(bool stateShow)
	{
		if (allowedToAttackObj != null)
		{
			if (stateShow)
			{
				allowedToAttackObj.renderer.enabled = allowedToAttack;	
			}
			else
			{
				allowedToAttackObj.renderer.enabled = false;		
			}
		}
	}

	public void moveToPosition(Vector3 pos)
	{
		moveToPos = pos;
		moving = true;
	}
	
	public int getAttack()
	{
		if (attackText != null)
		{
			// The label text is the only store of the attack value.
			return int.Parse(attackText.text);
		}
		
		return 0;
	}

	/// <summary>
	/// In match-3 mode hitBonus is a share of maxHealth; otherwise it is the raw damage. The amount
	/// replaces any drain still running instead of adding to it.
	/// </summary>
	public void Hit(float hitBonus)
	{
		int amt;
		//Server handles it for battle mode
		if (m3 != null)
		{
			amt = getMatch3Amount(hitBonus, true);
		}
		else
		{
			amt = (int) hitBonus;
		}
		
		dropAmount = amt;
		

		// Marks the death right away, before the drain animation finishes, and asks battle mode to
		// lay its cards out again.
		if ((health - amt) <= 0)
			{
				healthDeath = true;
				
				if (bm != null)
				{
					bm.repositionCards = true;
				}
			}
			
		
	}
	
	/// <summary>
	/// Turns a share into points: attacks take 25% of maxHealth (33% when idx is -1) and heals take
	/// 40%. For maxHealth 200 and hitPercent 1.5, a normal attack gives 200 × 0.25 × 1.5 = 75.
	/// </summary>
	public int getMatch3Amount(float hitPercent, bool isAttack)
	{
		if (isAttack)
		{
			if (idx == -1)		//for bosscard	(33%)
			{
				return (int) (maxHealth * 0.33f * hitPercent);
			}
			return (int)(maxHealth * 0.25f * hitPercent);
		}
		else
		{
			return (int)(maxHealth * 0.4f * hitPercent);
		}
	}
	
	public void setToDead()
	{
		// A nonzero dropAmount with health already at 0 sends Update straight into the death sound
		// and fade.
		dropAmount = 2;
		health = 0;
		healthDeath = true;
	}
	
	/// <summary>
	/// Battle mode passes a point amount; elsewhere the value is turned into points through
	/// getMatch3Amount.
	/// </summary>
	public void Heal(float value)
	{
		if (bm != null)
		{
			//will be converted to heal% in real time
			healAmount = (int) value;	
		}
		else
		{
			healAmount = getMatch3Amount(value, false);
		}

	}
	
	/// <summary>
	/// The sign picks the direction; a boost of 0 goes straight from state 1 to the shrink state.
	/// </summary>
	public void AttackBoost(float value)
	{
		attackBoostState = 1;
		attackBoostAmt = (int) value;
	}
	
	/// <summary>
	/// The pushToFront calls, pushToNormal and pushToCustomLayer put the card on one sorting layer
	/// and its children and grandchildren one layer higher, so labels draw over the card. Every
	/// child and grandchild needs a renderer.
	/// </summary>
	public void pushToFront()
	{
		foreach (Transform t1 in transform)
		{
			t1.renderer.sortingLayerName = Util.sortingLayer4;
			foreach (Transform t2 in t1.transform)
			{
				t2.renderer.sortingLayerName = Util.sortingLayer4;
			}
		}
		renderer.sortingLayerName = Util.sortingLayer3;
		
	}
	
	public void pushToFrontX2()
	{
		foreach (Transform t1 in transform)
		{
			t1.renderer.sortingLayerName = Util.sortingLayer5;
			foreach (Transform t2 in t1.transform)
			{
				t2.renderer.sortingLayerName = Util.sortingLayer5;
			}
		}
		
		renderer.sortingLayerName = Util.sortingLayer4;
	}
	
	public void pushToFrontX3()
	{
		foreach (Transform t1 in transform)
		{
			t1.renderer.sortingLayerName = Util.sortingLayer6;
			foreach (Transform t2 in t1.transform)
			{
				t2.renderer.sortingLayerName = Util.sortingLayer6;
			}
		}
		
		renderer.sortingLayerName = Util.sortingLayer5;
	}
	
	public void changeSortingOrder (int amount)
	{
		foreach (Transform t1 in transform)
		{
			t1.renderer.sortingOrder += amount;

			foreach (Transform t2 in t1.transform)
			{
				t2.renderer.sortingOrder += amount; 
			}
		}
		
		renderer.sortingOrder += amount;	
	}
	
	public void pushToNormal()
	{
		foreach (Transform t1 in transform)
		{
			t1.renderer.sortingLayerName = Util.sortingLayer3;
			foreach (Transform t2 in t1.transform)
			{
				t2.renderer.sortingLayerName = Util.sortingLayer3;
			}
		}
		
		renderer.sortingLayerName = Util.sortingLayer2;
	}
	
	public void pushToCustomLayer(int layer)
	{
		foreach (Transform t1 in transform)
		{
			// layer must leave room for layer + 1 in Util.layersArray.
			t1.renderer.sortingLayerName = Util.layersArray[layer+1];		

			foreach (Transform t2 in t1.transform)
			{
				t2.renderer.sortingLayerName = Util.layersArray[layer+1];
			}
		}
		
		renderer.sortingLayerName = Util.layersArray[layer];   					
	}
	
	public void flipSides()
	{
		// Saves the front sprite before showing the back, so the card can flip back to it; while
		// the back shows, all children and grandchildren are hidden.
		if (sideFront)
		{
			frontCard = GetComponent<SpriteRenderer>().sprite;
			Sprite backCard = Resources.Load<Sprite>("Sprites/Abilities/backcard");
			GetComponent<SpriteRenderer>().sprite = backCard;
			sideFront = !sideFront;
			
			foreach(Transform t in transform)
			{
				t.renderer.enabled = false;
				
				foreach(Transform t2 in t.transform)
				{
					t2.renderer.enabled = false;
				}
			}
		}
		else if (frontCard != null)
		{
			GetComponent<SpriteRenderer>().sprite = frontCard;
			sideFront = !sideFront;
			
			foreach (Transform t in transform)
			{
				// When an ability card flips back, only its symbol child is shown again, and the
				// freeze overlay stays hidden.
				if (category == Values.c_abilities && t != symbol.transform)
				{
					continue;
				}
				
				t.renderer.enabled = true;
				
				if (freeze != null && t == freeze.transform)
				{
					t.renderer.enabled = false;
				}
				
				foreach(Transform t2 in t.transform)
				{
					t2.renderer.enabled = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Tints the card, its children and its grandchildren white with the given alpha; used by the
	/// death fade.
	/// </summary>
	public void setAlpha(float alpha)
	{			
		renderer.material.color = new Color(1, 1, 1, alpha);
		
		foreach (Transform t1 in transform)
		{
			t1.renderer.material.color = new Color(1, 1, 1, alpha);
			
			foreach (Transform t2 in t1.transform)
			{
				t2.renderer.material.color = new Color(1, 1, 1, alpha);
			}
		}
	}
//PREVIEW CARD - INGAME
	void OnMouseDown() 
	{
		if(bm != null)
		{
			//Delay before showing mini detail
			timer = 0.5f;
			// Starts a half-second hold before the detail popup may open; runOnce lets it open
			// only once per press.
			runOnce = true;
		}
	}
	
	void OnMouseDrag() 
	{
		if(bm != null && bm.gameState != bm.s_gameOver)
		{
			//tut state - tut_stats
			if (bm.tutorialState <= bm.t_idle || bm.tutorialState == bm.t_tutorialStats)
			{
				//Delay before showing mini detail
				timer -= Time.deltaTime;
				// Opens only when the hold time has run out, the battle is not over, the tutorial
				// is idle or at the stats step, and no other popup is blocking it; characters with
				// no health left get no popup.
				if (timer < 0 && BattleMode.canOpenMiniDetail)
				{
					//Dont show bg cards, symbol, ability
					if ((category == Values.c_character && health > 0) || category == Values.c_artifacts || category == Values.c_abilities)
					{
						if (runOnce)
						{
							StartCoroutine(ShowMiniDetail());							
							runOnce = false;
						}
					}
				}
			}			
		}
	}
	
	void OnMouseUp()
	{
		if(bm != null)
		{
			closeMiniDetail();
		}
	}
	
	/// <summary>
	/// Also resets the shared static flags, so another card can open its popup after this one
	/// closes.
	/// </summary>
	public void closeMiniDetail()
	{
		timer = 0;
		
		if (cardClone != null)
		{
			Destroy (cardClone);
		}
		//If holding that showing detail for underLapping enemy card, and then releasing hold
		//Lets the next card have a chance to open mini detail
		if (BattleMode.isMiniDetailOn)
		{
			BattleMode.isMiniDetailOn = false;
		}
		if (!BattleMode.canOpenMiniDetail)
		{
			BattleMode.canOpenMiniDetail = true;
		}
	}
	
	IEnumerator ShowMiniDetail()
	{
		bm.checkTutorialStatsComplete();
		BattleMode.isMiniDetailOn = true;
		cardClone = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/MiniCardDetail"));
		bm.cardMiniDetailObj = this;
		
		float posY = 0;
		
		// Places the popup on the other vertical half of the screen from the card, at a fixed x
		// offset from the camera's top-right corner.
		if (transform.position.y < 0)
		{
			posY = 5.28f;
		}
		else
		{
			posY = -5.19f;
		}
		
		Vector3 pos = Camera.main.ViewportToWorldPoint(new Vector3(1, 1, -18));
		cardClone.transform.position = new Vector3(pos.x + 8.43f, posY);

		MiniCardDetail cardDetail = cardClone.GetComponent<MiniCardDetail>();
		
		cardDetail.Init(cardData, cardMeta, GetComponent<SpriteRenderer>());
	
		// Starts tilted 20° on x and turns flat at 80° per second, then slides the detail child
		// out from behind the image to x 3.16.
		cardClone.transform.eulerAngles = new Vector3(20, 0, 0);			//x -37 to 0

		// Expects the prefab's first child to be the image and its second to be the detail panel.
		GameObject cardCloneImage = cardClone.transform.GetChild(0).gameObject;
		GameObject cardCloneDetail = cardClone.transform.GetChild(1).gameObject;
		cardCloneDetail.transform.localPosition = cardCloneImage.transform.localPosition;	//2.31,0,0

		// Both loops stop if closeMiniDetail destroys the clone partway through.
		while (cardClone != null && cardClone.transform.eulerAngles.x != 0f)
		{
			if (cardClone == null)
			{
				break;	
			}
			cardClone.transform.eulerAngles = Vector3.MoveTowards(cardClone.transform.eulerAngles, Vector3.zero, 80 * Time.deltaTime);
			yield return null;				
		}
		
		while (cardClone != null && cardCloneDetail != null && cardCloneDetail.transform.localPosition.x != 3.16f)
		{
			if (cardClone == null)
			{
				break;	
			}
			cardCloneDetail.transform.localPosition = Vector3.MoveTowards(cardCloneDetail.transform.localPosition, new Vector3(3.16f, 0, 0), 80 * Time.deltaTime);
			yield return null;	
		}
	}
}
