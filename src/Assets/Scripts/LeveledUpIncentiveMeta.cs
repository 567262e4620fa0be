/*
 * Holds level-up rewards and feature-unlock flags as public fields, which LoadIncentivesMeta fills
 * from a Parse object; until then they keep their inspector or declared defaults.
 */
using UnityEngine;
using Parse;

public class LeveledUpIncentiveMeta : MonoBehaviour {
	public int levelUpGold = 0;
	public int levelUpSilver = 0;

	public bool doNotRefill = false;

	public bool unlockEvolve = false;
	public bool unlockEnhance = false;
	public bool unlockFuse = false;
	public bool unlockSeason2 = false;

	/// <summary>
	/// Each key is read only when the object contains it, and an absent key resets its field to 0
	/// or false, so loading a second object leaves no values from the first.
	/// </summary>
	public void LoadIncentivesMeta(ParseObject p)
	{
		if (p.ContainsKey ("levelUpGold")) {
						levelUpGold = p.Get<int> ("levelUpGold");	
				}else{
			levelUpGold = 0;
		}
		

		if (p.ContainsKey ("levelUpSilver")) { 
						levelUpSilver = p.Get<int> ("levelUpSilver");
				 } else{
			levelUpSilver = 0;
		}

		if (p.ContainsKey ("doNotRefill")) {
				doNotRefill = p.Get<bool>("doNotRefill");
		} else {
				doNotRefill = false;
		}

		if (p.ContainsKey ("unlockEvolve")) {
				unlockEvolve = p.Get<bool>("unlockEvolve");
		} else {
				unlockEvolve = false;
		}

		if (p.ContainsKey ("unlockEnhance")) {
				unlockEnhance = p.Get<bool>("unlockEnhance");
		} else {
				unlockEnhance = false;
		}

		if (p.ContainsKey ("unlockFuse")) {
				unlockFuse = p.Get<bool>("unlockFuse");
		} else {
				unlockFuse = false;
		}

		if (p.ContainsKey ("unlockSeason2")) {
				unlockSeason2 = p.Get<bool>("unlockSeason2");
		} else {
				unlockSeason2 = false;
		}
	}


}
