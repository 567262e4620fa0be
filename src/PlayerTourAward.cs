/*
 * Unity component holding a tournament award's gold, silver, card id, rank, end date and user.
 */
using UnityEngine;
using System;

public class PlayerTourAward : MonoBehaviour {
    public int goldAward;
    public int silverAward;
    public string awardedCardId;
    public int tourId;
    public int rank;
    public DateTime endDate;
    public TournamentUserMeta tourUser;

}
