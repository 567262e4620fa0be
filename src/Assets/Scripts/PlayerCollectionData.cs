using System.Collections;
using System.Collections.Generic;
using Parse;
using UnityEngine;

//this records a player's current progress with collecting things
//records of this class' instances are saved in the playerCollections class
public class PlayerCollectionData {

    public string objectId;
    public string collectionId;
    
    public IList<int> rewardsArray;
    public Parse.ParseObject collectionRecord;

    public PlayerCollectionData() {

    }

   
    /*
     * Extracts all the relevant data out of the parse object that was passed in.
     * Doesn't recurse it's sub objects.
     * */
    public void loadFromServerObject(Parse.ParseObject p) {
        collectionRecord = p;
        objectId = p.ObjectId;
        
        if (p.ContainsKey("card_collectionId")) {
            collectionId = sUtil.getParsePointerId(p, "card_collectionId");
        } else {
            collectionId = string.Empty;
        }
        
    }

    public void saveOrCreateNewEntry(string collectionId) {
        if (collectionRecord == null) {
            collectionRecord = new ParseObject("playerCollections");

        }

        collectionRecord["card_collectionId"] = Parse.ParseObject.CreateWithoutData("card_collection", collectionId);
        collectionRecord["playerId"] = Parse.ParseObject.CreateWithoutData("player", ServerData.Instance.my_player.playerObjectId);
        collectionRecord.SaveAsync().ContinueWith(t=>{
            if (sUtil.isNotParseError(t)) {
                objectId = collectionRecord.ObjectId;
            }
        });

    }
}
