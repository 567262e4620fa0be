/*
 * Holds one tournament's settings read from a Parse object, plus its award entries.
 * LoadTournamentMeta copies each known key into a field; when a key is missing, the three dates
 * fall back to DateTime.MinValue and other fields keep their prior values. LoadTournamentAward
 * wraps each award object in a TournamentAwardMeta and appends it to awardList, which is never
 * cleared, so a second call adds to the first set.
 */
using UnityEngine;
using Parse;
using System.Collections.Generic;
using System;

public class TournamentMeta
{
	public string 						tournamentObjectID;
    public ParseObject 					tournamentPO;
    public DateTime 					startDate;
    public DateTime 					endDate;
    public DateTime 					regStartDate;
    public int 							goldFee;
    public int 							silverFee;
    public string 						description;
    public string 						title;
    public int 							type;
    public int 							userLimit;
    public bool 						isActive;
    public bool							isOver;
    public int 							awardSetId;
    public string 						lb_id; 
    public int 							maxScore; 
    public int							branchFactor; 
	/// <summary>
	/// Stays -1 when the Parse object has no "tourId" key, so -1 means no id was loaded.
	/// </summary>
	public int							tourId = -1;

   
	/// <summary>
	/// Created with the instance so LoadTournamentAward can append without any setup call.
	/// </summary>
	public List<TournamentAwardMeta> 	awardList = new List<TournamentAwardMeta>();

	
		
	public void LoadTournamentMeta(ParseObject p)
	{
		tournamentObjectID = p.ObjectId;
        tournamentPO = p;

		if(p.ContainsKey("tourId"))
		{
			tourId	= p.Get<int>("tourId");
		}

        if (p.ContainsKey("startDate"))
        {
            startDate = p.Get<DateTime>("startDate");
        }
        else
        {
            // MinValue marks a missing date; any comparison with the current time treats it as
            // long past.
            startDate = DateTime.MinValue;
        }

        if (p.ContainsKey("endDate"))
        {
            endDate = p.Get<DateTime>("endDate");
        }
        else
        {
            endDate = DateTime.MinValue;
        }
        Debug.Log("Tournament EndDate: " + endDate);

        if (p.ContainsKey("regStartDate"))
        {
            regStartDate = p.Get<DateTime>("regStartDate");
        }
        else
        {
            regStartDate = DateTime.MinValue;
        }       

        // A missing key leaves the old value, which is 0 on a fresh instance but a stale fee when
        // an instance is reloaded.
        if (p.ContainsKey("goldFee"))
        {
            goldFee = p.Get<int>("goldFee");
        }

        if (p.ContainsKey("silverFee"))
        {
            silverFee = p.Get<int>("silverFee");
        }

        if (p.ContainsKey("description"))
        {
            description = p.Get<string>("description");
        }

        if (p.ContainsKey("title"))
        {
            title = p.Get<string>("title");
        }

        if (p.ContainsKey("type"))
        {
            type = p.Get<int>("type");
        }

        if (p.ContainsKey("userLimit"))
        {
            userLimit = p.Get<int>("userLimit");
        }

        if (p.ContainsKey("isActive"))
        {
            isActive = p.Get<bool>("isActive");
        }

        if (p.ContainsKey("isOver"))
        {
            isOver = p.Get<bool>("isOver");
        }

        if (p.ContainsKey("awardSetId"))
        {
            awardSetId = p.Get<int>("awardSetId");
        }

        if (p.ContainsKey("lb_id"))
        {
            lb_id = p.Get<string>("lb_id");
        }

        // Leaderboard keys differ from field names: "lb_maxscore" fills maxScore and
        // "lb_branch_factor" fills branchFactor.
        if (p.ContainsKey("lb_maxscore"))
        {
            maxScore = p.Get<int>("lb_maxscore");
        }

        if (p.ContainsKey("lb_branch_factor"))
        {
            branchFactor = p.Get<int>("lb_branch_factor");
        }        
        
	}

	public void LoadTournamentAward(System.Collections.IEnumerable awards)
	{
		// The foreach casts each element to ParseObject, so an element of another type throws
		// InvalidCastException.
		foreach(ParseObject award in awards)
		{
			TournamentAwardMeta tournamentAwardMeta = new TournamentAwardMeta();

		     tournamentAwardMeta.LoadAward(award);

			awardList.Add(tournamentAwardMeta);
		}
	}
}
