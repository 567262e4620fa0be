/*
 * Shows the reward from a card pack. Init looks up each rewarded card's metadata, sorts the cards
 * by rarity, gives each to a store card slot and registers it with the player, grants randomly
 * spread common and elite power-ups and any locks, then saves the player. The reveal/claim button
 * first flips the active cards and switches to claim mode. Pressing it again closes the panel.
 * Closing and going to the deck builder are both replaced by the card-max window while the player
 * holds more cards than inventory slots.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class CardPackPanel : MonoBehaviour {
    /// <summary>
    /// Init fills one slot per rewarded card, starting from index zero, so a pack must hold no more
    /// than seven cards.
    /// </summary>
    public Store_Card[] storeCards = new Store_Card[7];
    public UnityEngine.UI.Button revealClaimButton, myDeckButton;
    public Text revealClaimText;
    public GameObject            match3PowerUpPanel, powerUpObj, lockPanel;

    private ServerData srvr;
    private int rewardCount, cardsFlipped;
    private TopBar_Canvas topBar;
    /// <summary>
    /// Counts of power-ups granted by this pack, sized to the player's lists so each index matches
    /// the same power-up type.
    /// </summary>
    private int[] m3Common, m3Elite;
    private bool canShowPowerUp;

	// Use this for initialization
	void Start () {
        srvr = ServerData.Instance;
    }


    public void Init(List<string> cardIds, int comPU, int elitePU, int locks ) {
        srvr = ServerData.Instance;
        topBar = (TopBar_Canvas) FindObjectOfType(typeof(TopBar_Canvas));

        m3Common = new int[srvr.my_player.m3CommonPowerUps.Count];
        m3Elite = new int[srvr.my_player.m3ElitePowerUps.Count];
        rewardCount = cardIds.Count;
        List<CardMeta> rewards = new List<CardMeta>();

        foreach (string cid in cardIds) {
            Debug.Log("CARD ID: " + cid);
            rewards.Add(srvr.cardsMetaList[cid]);
        }

        // Sorts by rarity in ascending order, so rarities 3, 1, 2 fill the slots as 1, 2, 3.
        rewards.Sort(delegate (CardMeta x, CardMeta y) {
            return x.rarity.CompareTo(y.rarity);
        });

        for (int i = 0; i < rewardCount ; i++) {
            storeCards[i].Init(rewards[i]);
            srvr.my_player.initPlayerCard(rewards[i]);
        }

        // FLIP BUTTON RESET
        revealClaimText.text = "REVEAL";
        myDeckButton.interactable = false;

        // ADD POWERUPS TO PLAYER
        AddPowerUpToPlayer(comPU, elitePU);

        // ADD LOCKS TO PLAYER
        AddLocksToPlayer(locks);

        srvr.my_player.savePlayer();
    }

    public void RevealClaimButton() {
        // The label text doubles as the panel's mode: REVEAL flips the cards, and any other label
        // closes the panel.
        if (revealClaimText.text == "REVEAL") {
            foreach (Store_Card card in storeCards ) {
                if(card.gameObject.activeSelf ){
                    StartCoroutine(card.FlipCard());
                }
                ChangeRevealButton();
            }
        } else {
            CloseWindow();
        }
    }

    public void CloseWindow() {
        // With 41 cards and 40 slots, the card-max window opens and the panel stays.
        if (srvr.my_player.GetCardTotal() > srvr.my_player.inventorySlot) {
            topBar.GetComponent<TopBar_Canvas>().cardMaxWindow.init();
        } else {
            Destroy(this.gameObject);
        }
    }

    public void CheckRevealButton() {
        cardsFlipped++;
        // Uses >= so that flips past rewardCount leave the button in claim mode.
        if(cardsFlipped >= rewardCount) {
            ChangeRevealButton();
        }
    }

    private void ChangeRevealButton() {
        revealClaimText.text = "CLAIM";
        myDeckButton.interactable = true;
    }

    public void MyDeckButton() {
        if (srvr.my_player.GetCardTotal() > srvr.my_player.inventorySlot) {
            topBar.GetComponent<TopBar_Canvas>().cardMaxWindow.init();
        } else {
            Util.loadScene(Values.scenes[Values.scn_deckBuilder]);
        }
    }

    // POWER UP CODE
    private void AddPowerUpToPlayer( int commonPowerUps, int elitePowerUps ){
        if(commonPowerUps > 0) {
            canShowPowerUp = true;
            for(int i=0; i<commonPowerUps ; i++ ) {                
                    // The integer Range excludes its maximum, so the index falls in [0, Count).
                    // Repeated picks add up: three picks of index 2 make a single icon showing 3.
                    int temp = UnityEngine.Random.Range(0, srvr.my_player.m3CommonPowerUps.Count);
                    m3Common[temp] += 1;
                    srvr.my_player.m3CommonPowerUps[temp]++;
            }
        }

        if (elitePowerUps > 0) {
            canShowPowerUp = true;
            for(int j=0; j < elitePowerUps; j ++ ) {
                int temp = UnityEngine.Random.Range(0, srvr.my_player.m3ElitePowerUps.Count);
                m3Elite[temp] += 1;
                srvr.my_player.m3ElitePowerUps[temp]++;
            }
        }
        ShowPowerUp();
    }

    private void ShowPowerUp() {
        if (canShowPowerUp) {
            match3PowerUpPanel.SetActive(true);
            // powerUpNum advances on every entry, including zeros, so the sprite index always
            // matches the list index.
            int powerUpNum = 0;
            foreach (var item in m3Common) {
                if (item > 0) {
                    GameObject pu = (GameObject)Instantiate(powerUpObj);
                    pu.SetActive(true);
                    pu.GetComponentInChildren<Text>().text = item.ToString();
                    pu.GetComponentInChildren<Image>().overrideSprite = Store_Canvas.PowerUpSprite(false, powerUpNum, false);
                    // Clones go under the template's parent, and their scale is reset to one after
                    // the reparenting.
                    pu.transform.SetParent(powerUpObj.transform.parent.transform);
                    pu.transform.localScale = Vector3.one;
                }
                powerUpNum++;
            }

            powerUpNum = 0;
            foreach (var item in m3Elite) {
                if (item > 0) {
                    GameObject pu = (GameObject)Instantiate(powerUpObj);
                    pu.SetActive(true);
                    pu.GetComponentInChildren<Text>().text = item.ToString();
                    pu.GetComponentInChildren<Image>().overrideSprite = Store_Canvas.PowerUpSprite(true, powerUpNum, false);
                    pu.transform.SetParent(powerUpObj.transform.parent.transform);
                    pu.transform.localScale = Vector3.one;
                }
                powerUpNum++;
            }
        }
    }

    // --------------
    // LOCK CODE
    // --------------

    private void AddLocksToPlayer(int locks ) {
        if(locks > 0) {
            // Adds the locks to the player's running total, while the panel shows only the amount
            // from this pack.
            srvr.my_player.locks += locks;
            lockPanel.SetActive(true);
            lockPanel.GetComponentInChildren<Text>().text = locks.ToString();
        }
    }
}
