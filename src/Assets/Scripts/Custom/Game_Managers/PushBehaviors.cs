// Push notices waiting to be sent; PVPServerData raises pushPVPMsg once a PVP battle is saved.
public static class PushBehaviors {
	public static bool pushPVPMsg;
}
