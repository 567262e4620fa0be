/*
 * Plain data for one leaderboard entry, with no behaviour of its own.
 */
using UnityEngine;

public class LeaderMeta {
    public int rank;
    public string username;
    public int totalWins;
    public int totalLosses;
    public string userId;
}
