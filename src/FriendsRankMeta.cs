/*
 * Unity component holding a friend's user id, win count and rank.
 */
using UnityEngine;

public class FriendsRankMeta : MonoBehaviour {
    public string userId;
    public int totalWins;
    public int rank;
}
