/*
 * Plain data for one chat message and its sender's details.
 */
using UnityEngine;

public class ChatClass{
	public string username;
	public string avatarObjectId;
	public string message;
	public bool isModerator;
}
