/*
 * Holds one featured carousel entry read from a Parse object. LoadFromParseObject copies each
 * known key into a public field, and when a key is absent it writes a default instead. After one
 * call every field is set except url, imageSprite and specificCards, which can keep earlier
 * contents. Nothing else in the class acts on the fields.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

#region Affiliation

public class FeaturedMeta
{
    public int platform;
    public int type;
    public int linkType;
    public string link_id; // tournament/quest id
    public int vipLevel;
    public int segment;
    public DateTime availableUntil;
    public bool hasURL;
    public Sprite imageSprite;
    public bool isActive;
    public Uri url;
    public int priority;
    public string stringUrl;
    public string packId;
    public int hours;
    public bool limitOnePerUser;
    
    // specific cards list
    public List<string> specificCards = new List<string>();
    
    /// <summary>
    /// Calling this again on the same instance merges specific_cards into the list already held
    /// rather than replacing it.
    /// </summary>
    public void LoadFromParseObject(Parse.ParseObject p)
    {
        // A missing newIsActive key counts as active.
        if (p.ContainsKey("newIsActive"))
            isActive = p.Get<bool>("newIsActive");
        else
            isActive = true;

        if (p.ContainsKey("Platform"))
            platform = p.Get<int>("Platform");
        else
            platform = Values.fplat_both;

        if (p.ContainsKey("vip_level"))
            vipLevel = p.Get<int>("vip_level");
        else
            vipLevel = Values.fvip_both;

        if (p.ContainsKey("type"))
            type = p.Get<int>("type");
        else
            type = 0;

        if (p.ContainsKey("linkType"))
            linkType = p.Get<int>("linkType");
        else
            linkType = 0;

        if (p.ContainsKey("link_id"))
            link_id = p.Get<string>("link_id");
        else
            link_id = string.Empty;

        if (p.ContainsKey("segment"))
            segment = p.Get<int>("segment");
        else
            segment = 0;

        // With no time key, availableUntil becomes DateTime.MinValue, the earliest date DateTime
        // can hold.
        if (p.ContainsKey("time"))
            availableUntil = p.Get<DateTime>("time");
        else
            availableUntil = DateTime.MinValue;

        if (p.ContainsKey("image"))
        {
            Parse.ParseFile file = p.Get<Parse.ParseFile>("image");
            
            // hasURL is the flag to check: on this path and when the key is missing, url is not
            // cleared and may keep a value from an earlier load.
            if (file == null)
            {
                hasURL = false;
            }
            else
            {
                url = file.Url;
                hasURL = true;
            }
        }
        else
            hasURL = false;
        
        if (p.ContainsKey("specific_cards"))
        {
            IList<string> featuredCards = p.Get<IList<string>>("specific_cards");
            
            // Duplicates are skipped, so a list of [a, b, a] stores [a, b].
            foreach (var specificCard in featuredCards)
            {
                if (!specificCards.Contains(specificCard))
                {
                    specificCards.Add(specificCard);
                }
            }
        }
        else
            specificCards = new List<string>();
                
        if (p.ContainsKey("priority"))
            priority = p.Get<int>("priority");
        else
            priority = 10;
        
        if (p.ContainsKey("URL"))
            stringUrl = p.Get<string>("URL");
        else
            stringUrl = string.Empty;
        
        // add pack to store data
        if (p.ContainsKey("packId"))
        {
            // packId holds a pointer to another Parse object; only its ObjectId is kept, and a
            // null pointer gives an empty string.
            Parse.ParseObject pack = p.Get<Parse.ParseObject>("packId");
            packId = pack != null ? pack.ObjectId : string.Empty;
        }
        else
            packId = string.Empty;
        
        if (p.ContainsKey("hours"))
            hours = p.Get<int>("hours");
        else
            hours = 24;
        
        if (p.ContainsKey("limitOnePerUser"))
            limitOnePerUser = p.Get<bool>("limitOnePerUser");
        else
            limitOnePerUser = false;

    }
}
#endregion
