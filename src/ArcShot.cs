/*
 * Flies a projectile from an attacker card to a receiver card along a quadratic Bezier curve, then
 * lands the hit and fades out. initAttack must run first, because it fixes the start, end and
 * control points and the card that Update damages. Update then moves through three phases keyed on
 * timer and complete. First comes one second of flight. Then a single impact frame applies damage,
 * shows the hit text and plays the final attack sound. Last, a per-frame fade destroys the object
 * once alpha reaches zero.
 */
using UnityEngine;

public class ArcShot : MonoBehaviour {

	private float timer;
	private Vector3 start;
  	private Vector3 end;
  	private Vector3 controller;
  	public bool complete;
	private CardObj attacker;
	private CardObj receiver;
	private TrailRenderer trail;
	private float hitBonus;
	private float comboBonus;
	private bool showSymbolBonus;
	private float currentAlpha = 1.0f;

	void Start () {
		trail = GetComponent<TrailRenderer>();
		trail.sortingLayerName = Util.layersArray[Util.l_foreground];
		trail.sortingOrder = 0;
	}
	
	void Update () {
		timer += Time.deltaTime;						
		// The elapsed seconds are used directly as the curve parameter, so flight lasts one
		// second; at timer 0.5 the position is 0.25 start + 0.5 controller + 0.25 end.
		if(timer < 1.0f){
			transform.position = Bezier2(start, controller, end, timer);
		}
		else if(!complete){
			// Set before the damage so the impact branch runs on one frame only.
			complete = true;

			if(showSymbolBonus){
				GameObject bnsImgPopup = Instantiate(Resources.Load("Prefabs/bonusImgPopup")) as GameObject;
				bnsImgPopup.transform.position = Util.CopyVecY(transform.position, -1.5f);
			}
			
			receiver.Hit(hitBonus + comboBonus);

			receiver.hitAmtObj.transform.position = receiver.transform.position;

			// Combo damage gets its own text line only when positive; both parts were already
			// summed into the single Hit call above.
			if(comboBonus > 0f){
				receiver.hitAmtObj.init("-" + receiver.getMatch3Amount(hitBonus, true) + System.Environment.NewLine 
				                        + "-" + receiver.getMatch3Amount(comboBonus, true) + " Combo");
			} else {
				receiver.hitAmtObj.init("-" + receiver.getMatch3Amount(hitBonus, true));
			}

			if(GameObject.Find("soundObj") != null){
				GameObject.Find("soundObj").GetComponent<GameSound>().Stop();
				GameObject.Find("soundObj").GetComponent<GameSound>().PlayMatch3FinalAttack();
			}

			
		} else if(complete){
			// Fixed step per frame, so the fade from 1 takes about 50 frames whatever the frame
			// rate.
			currentAlpha -= 0.02f;
			if(currentAlpha > 0f){
				renderer.material.color = new Color(1.0f, 1.0f, 1.0f, currentAlpha);
			} else if (currentAlpha <= 0f){
				Destroy(gameObject);
			}
		}
	}

	/// <summary>
	/// Start and end are copied at call time, so the arc does not follow cards that move
	/// afterwards. Doubling affects hitBonus only, not comboBonus.
	/// </summary>
	public void initAttack(CardObj attacker, CardObj receiver, Vector3 controller, float hitBonus, float comboBonus, bool showSymbolBonus, bool doubleAttackAmount=false){
		this.receiver = receiver;
		this.attacker = attacker;
		this.start = attacker.transform.position;
		this.end = receiver.transform.position;
		this.controller = controller;
		this.hitBonus = hitBonus;
		this.comboBonus = comboBonus;
		this.showSymbolBonus = showSymbolBonus;

		if(doubleAttackAmount){
			this.hitBonus = hitBonus * 2;
		}

		GameObject explosion = Instantiate(Resources.Load("Prefabs/explosion")) as GameObject;
		explosion.transform.position = this.start;

		transform.position = start;
	}

	Vector3 Bezier2(Vector3 Start, Vector3 Control, Vector3 End, float t)
	{
		// Quadratic Bezier: gives Start at t 0 and End at t 1, pulled toward Control in between.
		return (1 - t) * (1 - t) * Start + 2 * t * (1 - t) * Control + t * t * End;
	}

	Vector3 Bezier3(Vector3 s, Vector3 st, Vector3 et, Vector3 e, float t)
	{
		// Cubic Bezier in nested form; at t 0 it gives s, and at t 1 the terms cancel to e.
		return (((-s + 3 * (st - et) + e) * t + (3 * (s + et) - 6 * st)) * t + 3 * (st - s)) * t + s;
	}
}
