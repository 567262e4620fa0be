/*
 * Component holding one leaderboard row's player, rank, class and win values.
 */
using UnityEngine;

public class leaderboardMeta : MonoBehaviour {

	public int rank;
	public string playerName;
	public int classId;
	public int wins;
	public string playerId;

}
