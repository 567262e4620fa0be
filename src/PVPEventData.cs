/*
 * Plain record of one player-versus-player event: active flag, type, title, dates and entry cost.
 */
using System;

public class PVPEventData
{
    public bool isActive = false;
    public int eventType;
    public string objectId;
    public string title;
    public string desc;
    public DateTime endDate;
    public DateTime startDate;
    public int cost;
    public int costType;


}
