/*
 * Holds one debug button's entry: its owning loader, its identity and which kind of entry it is.
 */
using UnityEngine;

public class DebugPlayerData  {

    public DebugPlayerLoader parent;

    public string name; public string id;
    public CardMeta cardMeta;
    public bool isPlayer; public bool isPlayerCard; public bool isCard;
    public int buttonID;
    public string deviceId;
}
