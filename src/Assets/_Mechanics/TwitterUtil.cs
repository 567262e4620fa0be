using UnityEngine;
using System.Collections;

// Posts a card's image to Twitter through the TwitterSNS plugin; the answer reaches TwitterSNSListener.
public static class TwitterUtil {

	public static void PostImageToTwitter(Sprite sprite, string message)
	{
		TwitterSNS.Instance().PostImage(sprite.texture.EncodeToPNG(), message);
	}

	// Downloads the card's image first; if that fails the post goes without it, and the plugin answers.
	public static IEnumerator PostImageFromURL(CardMeta meta, string message)
	{
		WWW www = new WWW(meta.url.ToString());
		yield return www;
		byte[] image = null;
		if (string.IsNullOrEmpty(www.error)) {
			image = www.texture.EncodeToPNG();
		} else {
			Debug.LogError("Tweet image not loaded: " + www.error);
		}
		TwitterSNS.Instance().PostImage(image, message);
	}
}
