/*
 * Plain record for a wheel-of-fortune setup: ids, a card limit, and string lists for three rounds
 * and for common, uncommon and rare entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class WheelOfFortuneMeta
{
    public string positionId;
    public int maxCards;
    public string historyId;
    public string objectId;
    public List<string> firstRound = new List<string>();
    public List<string> secondRound = new List<string>();
    public List<string> thirdRound = new List<string>();
    public List<string> common = new List<string>();
    public List<string> uncommon = new List<string>();
    public List<string> rare = new List<string>();


}
