/*
 * Keeps the local player's notification list in step with server notifications about evolved
 * cards, enhanced cards, collections and artifact usage. Each check method scans
 * ServerData.Instance.my_player.listOfNotis for an entry of one type whose card id or collection
 * name matches, and only calls CreateNoti when nothing matches. For collections and artifacts, a
 * match whose message differs is replaced: its server object is deleted asynchronously, the local
 * entry is removed, and a new one is created. The removal methods use the same delete-then-unlink
 * steps, and the local list changes at once without waiting for the server deletion.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class NotificationUtil
{
	/// <summary>
	/// Creates at most one evolved notification per card id, so repeated calls for the same card
	/// add nothing once one is in the list; the loop stops at the first match.
	/// </summary>
	public static void CheckAndCreateEvolveNoti(CardData cardData)
	{
		bool bHaveNoti = false;
		PlayerData me = ServerData.Instance.my_player;
		for (int i = 0; i < me.listOfNotis.Count; i++)  // for each item in noti list
		{
			if (me.listOfNotis[i].type == Values.n_evolvedCard && me.listOfNotis[i].cardDataID == cardData.cardDataObjectId)
			{
				bHaveNoti = true;
				break;
			}
		}

		// if couldn't find a notification
		if (!bHaveNoti)
		{
			Debug.Log("CREATING NOTIFICATION FOR EVOLVED CARD");

			string dailyNews = "Your <color=red>" + cardData.name + "</color> card has evolved. Try it now!";
			// The card id goes in the last argument so later scans can match the entry by
			// cardDataID.
			ServerData.Instance.CreateNoti(me.playerObjectId, Values.n_evolvedCard, dailyNews, null, null, false, cardData.cardDataObjectId);  // noti for evolved card which everyone has created
		}
	}

	/// <summary>
	/// Matches on type as well as card id, so an evolved and an enhanced notification for the same
	/// card can exist side by side.
	/// </summary>
	public static void CheckAndCreateEnhancedNoti(CardData cardData)
	{
		bool bHaveNoti = false;
		PlayerData me = ServerData.Instance.my_player;
		for (int i = 0; i < me.listOfNotis.Count; i++)  // for each item in noti list
		{
			if (me.listOfNotis[i].type == Values.n_enhancedCard && me.listOfNotis[i].cardDataID == cardData.cardDataObjectId)
			{
				bHaveNoti = true;
				break;
			}
		}

		// if couldn't find a notification
		if (!bHaveNoti)
		{
			Debug.Log("CREATING NOTIFICATION FOR ENHANCED CARD");

			string dailyNews = "Your <color=red>" + cardData.name + "</color> card has been enhanced. Try it now!";
			ServerData.Instance.CreateNoti(me.playerObjectId, Values.n_enhancedCard, dailyNews, null, null, false, cardData.cardDataObjectId);  // noti for enhanced card which everyone has created
		}
	}

	/// <summary>
	/// Collection entries are matched by their stored name instead of a card id; an existing entry
	/// with the same message is left untouched.
	/// </summary>
	public static void CheckAndCreateCollection(string collectionName, string message)
	{
		bool bHaveNoti = false;
		NotificationMeta oldCollection = null;
		PlayerData me = ServerData.Instance.my_player;
		for (int i = 0; i < me.listOfNotis.Count; i++)  // for each item in noti list
		{
			if (me.listOfNotis[i].type == Values.n_collection && me.listOfNotis[i].attackerName == collectionName)
			{
				oldCollection = me.listOfNotis[i];
				bHaveNoti = true;
				break;
			}
		}

		if (!bHaveNoti)
		{
			Debug.Log("CREATING NOTIFICATION FOR COLLECTION");
			ServerData.Instance.CreateNoti(me.playerObjectId, Values.n_collection, message, null, collectionName);
		}
		else
		{
			// oldCollection is always set when bHaveNoti is true, so only the message is really
			// tested: an entry reading "3/10" with a new message "4/10" is replaced, while an
			// identical message leaves it alone.
			if (oldCollection != null && oldCollection.message != message)
			{
				if (oldCollection.notiPO != null)
				{
					// The deletion is not awaited; the continuation only logs, and nothing it
					// finds out reaches the local removal or CreateNoti below.
					oldCollection.notiPO.DeleteAsync ().ContinueWith (t =>
					{
						if (sUtil.isNotParseError(t))
						{
							Debug.Log ("Successfully Removed a daily news");
						}
					});
				}

				// Dropping the stale local entry stops it from matching the next scan for this
				// name.
				if (me.listOfNotis.Contains(oldCollection))
				{
					me.listOfNotis.Remove(oldCollection);
				}

				ServerData.Instance.CreateNoti(me.playerObjectId, Values.n_collection, message, null, collectionName);
			}
		}

	}

	public static void CheckAndCreateArtifacts(CardData cardData, string message)
	{
		bool bHaveNoti = false;
		NotificationMeta oldArtifact = null;
		PlayerData me = ServerData.Instance.my_player;
		for (int i = 0; i < me.listOfNotis.Count; i++)  // for each item in noti list
		{
			if (me.listOfNotis[i].type == Values.n_artifactsUsage && me.listOfNotis[i].cardDataID == cardData.cardDataObjectId)
			{
				oldArtifact = me.listOfNotis[i];
				bHaveNoti = true;
				break;
			}
		}

		// oldArtifact is non-null only when bHaveNoti is true, so this block and the one below
		// never both run: this one replaces an entry whose message changed, the other creates one
		// when nothing matched.
		if (oldArtifact != null)
		{
			if (bHaveNoti && oldArtifact.message != message)
			{
				if (oldArtifact.notiPO != null)
				{
					oldArtifact.notiPO.DeleteAsync ().ContinueWith (t =>
					{
						if (sUtil.isNotParseError(t))
						{
							Debug.Log ("Successfully Removed a daily news");
						}
					});
				}

				if (me.listOfNotis.Contains(oldArtifact))
				{
					me.listOfNotis.Remove(oldArtifact);
				}

				ServerData.Instance.CreateNoti(me.playerObjectId, Values.n_artifactsUsage, message, null, null, false, cardData.cardDataObjectId);  // noti for artifact usage which each opponent card totem user has created
			}
		}

		if (!bHaveNoti)
		{
			Debug.Log("CREATING NOTIFICATION FOR ARTIFACT");
			ServerData.Instance.CreateNoti(me.playerObjectId, Values.n_artifactsUsage, message, null, null, false, cardData.cardDataObjectId);  // noti for artifact usage which each opponent card totem user has created
		}
	}

	/// <summary>
	/// Removes only the first entry matching both type and card id; does nothing when none matches.
	/// </summary>
	public static void CheckAndRemoveDailyNews(int newsType, CardData cardData)
	{
		PlayerData me = ServerData.Instance.my_player;
		NotificationMeta oldNews = null;

		for (int i = 0; i < me.listOfNotis.Count; i++)
		{
			if (me.listOfNotis[i].type == newsType && me.listOfNotis[i].cardDataID == cardData.cardDataObjectId)
			{
				oldNews = me.listOfNotis[i];
				break;
			}
		}

		if (oldNews != null)
		{
			if (oldNews.notiPO != null)
			{
				oldNews.notiPO.DeleteAsync ().ContinueWith (t =>
				{
					if (sUtil.isNotParseError(t))
					{
						Debug.Log ("Successfully removed a daily news");
					}
				});
			}

			if (me.listOfNotis.Contains(oldNews))
			{
				me.listOfNotis.Remove(oldNews);
			}
		}
	}
	/// <summary>
	/// Works on the given entry itself, so an entry that is not in the list still gets its server
	/// object deleted.
	/// </summary>
	public static void CheckAndRemovePVPDailyNews(NotificationMeta notiMeta)
	{
		PlayerData me = ServerData.Instance.my_player;

		if (notiMeta.notiPO != null)
		{
			notiMeta.notiPO.DeleteAsync ().ContinueWith (t =>
			{
				if (sUtil.isNotParseError(t))
				{
					Debug.Log ("Successfully removed a PVP daily news");
				}
			});
		}

		if (me.listOfNotis.Contains(notiMeta))
		{
			me.listOfNotis.Remove(notiMeta);
		}
	}

	public static void CheckAndRemoveCollectionNoti(string collectionName)
	{
		PlayerData me = ServerData.Instance.my_player;
		NotificationMeta oldCollection = null;

		for (int i = 0; i < me.listOfNotis.Count; i++)
		{
			// Entries whose message starts with "New" are skipped, so such a collection notice
			// survives this removal.
			if (me.listOfNotis[i].type == Values.n_collection && me.listOfNotis[i].attackerName == collectionName && !me.listOfNotis[i].message.StartsWith("New"))
			{
				oldCollection = me.listOfNotis[i];
				break;
			}
		}

		if (oldCollection != null)
		{
			if (oldCollection.notiPO != null)
			{
				oldCollection.notiPO.DeleteAsync ().ContinueWith (t =>
				{
					if (sUtil.isNotParseError(t))
					{
						Debug.Log ("Sucessfully removed a daily news");
					}
				});
			}
			else
			{
				// An entry without a server object is still removed from the local list below.
				Debug.Log ("NO NOTIPO");
			}

			if (me.listOfNotis.Contains(oldCollection))
			{
				me.listOfNotis.Remove(oldCollection);
			}
		}
	}
}
