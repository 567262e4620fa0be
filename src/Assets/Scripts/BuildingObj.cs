/*
 * Drives one building marker on a map. init must run before setupText or setEpisodeTimerText,
 * because it caches the server and player data and the child components they use. setupText reads
 * the player's quest records for each sublocation and writes a rewards line into the name text. It
 * also sets the building's sprite to the next reward card and marks the popup's earned rewards.
 * setEpisodeTimerText shows a lock with a countdown that hides itself at the end date. Start finds
 * an optional "wheel" child, and Update turns it every frame.
 */
using UnityEngine;
using System;

public class BuildingObj : MonoBehaviour {
    
    private GameObject spinner;

    public LocationMeta locationData;
    public PopupObj popUp;
    TextMeshWrap buildingNameWrap;
    TextMesh buildingNameMesh;

    public SpriteRenderer nameBG;

    public SpriteRenderer lockImg;
    public TextMesh btn_text;

    public Sprite[] lockSprites;

    public Quests quests;

    ServerData srvr;
    PlayerData player = null;

    public int sublocationCompletedRewards = 0;

    public TextMesh episodeTimeLockText;

    void Start () {
        Transform spin = transform.Find("wheel");

        if (spin != null) {
            spinner = spin.gameObject;
        }
    }
    /// <summary>
    /// Clears the name text, because setupText only appends to it. Calling setupText twice without
    /// init doubles the rewards line.
    /// </summary>
    public void init(LocationMeta locationData) {
        srvr = ServerData.Instance;
        player = srvr.my_player;

        episodeTimeLockText.gameObject.SetActive (false);

        lockImg = transform.Find("lock").gameObject.renderer as SpriteRenderer;
        this.locationData = locationData;
        buildingNameWrap = this.transform.Find("buildingName").GetComponent<TextMeshWrap>();
        buildingNameMesh = buildingNameWrap.gameObject.GetComponent<TextMesh>();
        buildingNameMesh.text = string.Empty;
    }

    public void setupText(bool locked) {

        string desc = string.Empty;

        string subLocationQuestMapObjectId;

        PlayerQuestData sublocationQuestData;
        
        for (int subLocationIndx = 0; subLocationIndx < locationData.subLocations.Count; subLocationIndx++)
        {

            subLocationQuestMapObjectId = locationData.subLocations[subLocationIndx].questMapObjectId;

            // The field is reset for each sublocation, so after the loop it holds the count for
            // the last sublocation only. Sublocations with no quest record count as 0.
            sublocationCompletedRewards = 0;
            if (player.questsDict.ContainsKey(subLocationQuestMapObjectId))
            {
                sublocationQuestData = player.questsDict[subLocationQuestMapObjectId];
                sublocationCompletedRewards = sublocationQuestData.rewardsArray.Count;
            }
            
            if (!locked)
            {
                // The text turns red when all rewards are earned and black otherwise. For example,
                // with a maximum of 3 and 2 earned, it reads "Rewards : 2/3" in black.
                if (sublocationCompletedRewards == Values.questMaxRewards) {
                    buildingNameMesh.color = new Color(255f / 255f, 0f / 255f, 0f / 255f, 1);
                }
                else {
                    buildingNameMesh.color = new Color(0f / 255f, 0f / 255f, 0f / 255f, 1);
                }


                buildingNameMesh.text += "Rewards : " + sublocationCompletedRewards + "/" + Values.questMaxRewards;
                
            }
        }
        // The index is the count of earned rewards, which is the next unearned reward in
        // subLocations[0]. With 1 earned, rewardsList[1] is shown. No image is loaded once the
        // count reaches the list length.
        if (sublocationCompletedRewards < locationData.subLocations[0].rewardsList.Count)
        {
            
            CardMeta tmp = srvr.cardsMetaList[locationData.subLocations[0].rewardsList[sublocationCompletedRewards]];
            tmp.loadImageToSprite(GetComponent<SpriteRenderer>(), null);
        }
        for (int i = 0; i < popUp.rewardsImgs.Length; i++)
        {
            // The first N images are dimmed to 55% alpha and get a check mark. The others are left
            // as they are. checkMark must be at least as long as the images reached here.
            if (i < sublocationCompletedRewards)
            {
                popUp.rewardsImgs[i].color = new Color(255f / 255f, 255f / 255f, 255f / 255f, 0.55f);
                popUp.checkMark[i].gameObject.SetActive(true);
            }
        }

    }
    
    public void setEpisodeTimerText(DateTime endDate) {

        lockImg.enabled = true;
        episodeTimeLockText.gameObject.SetActive(true);


        float secondsToEnd = Util.GetRemainingTimeInSeconds(endDate);

        // If the end date has already passed, the lock is removed at once and no countdown starts.
        if (secondsToEnd < 0) {
            disableLockOnExpire();
        }else{
            StartCoroutine(Util.CountDown(secondsToEnd, null, disableLockOnExpire, string.Empty, true, episodeTimeLockText, true, false));
        }

    }

    void disableLockOnExpire() {
        lockImg.enabled = false;
        episodeTimeLockText.gameObject.SetActive(false);
    }

    void Update() {
        if (spinner != null) {
            spinner.transform.localEulerAngles = Util.CopyVec(spinner.transform.localEulerAngles, 0, 0, 1);
        }
    }
}
