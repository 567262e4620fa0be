/*
 * Shared static helpers for a Unity card game, all reached as static calls. It covers vector copy
 * helpers, aspect-ratio correction against a 1.5 reference aspect, tap-versus-drag touch tracking
 * and texture compositing. It also handles loading overlays, scene changes that record back-button
 * history, countdown text, local notifications and sorting-layer changes. Touch state lives in
 * static flags: handleTouch clears the per-frame tap flags and then sets them from Input.touches
 * through the private btn1 helpers. The physical back button runs whatever closeAction holds;
 * AddCloseDialogToBackButton replaces it, and ResetPhysicalBackButton, which loadScene also calls,
 * restores the default backButtonAction.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;
using Parse;
using System.Threading.Tasks;

public class Util : MonoBehaviour
{
	public static bool tapPressed;
	public static bool dragging;
	public static bool buttonPressed;
	public static bool tapReleased;
	public static bool dragging2;
	public static Vector3 isDraggingStartPoint;
	/// <summary>
	/// Also passed by callers as the ray length to checkForHit, though nothing here reads it
	/// directly.
	/// </summary>
	public static int viewZ = 10;
	/// <summary>
	/// Reference aspect (width/height) that the aspect helpers scale against; screens narrower than
	/// this get X positions and scales shrunk by aspect/aspectGM.
	/// </summary>
	public static float aspectGM = 1.5f;

	/// <summary>
	/// Sorting layer names, indexed by the l_ constants below, so order matters: the index of each
	/// name must match its l_ value. pushToCustomLayer reads index layer+1, so the last entry must
	/// exist for layer 9.
	/// </summary>
	public static string[] layersArray = new string[] {"Default", "Background", "Objects", 
		"Foreground","Particles", "RewardsBackground","RewardsObjects", "RewardsForeground",
		"RewardsParticles","BattleMessages","CardSpread"};	
	/// <summary>
	/// Cached names for indices 1 through 9; index 0 and the last entry have no cached field.
	/// </summary>
	public static string sortingLayer1 = layersArray [1];
	public static string sortingLayer2 = layersArray [2];
	public static string sortingLayer3 = layersArray [3];
	public static string sortingLayer4 = layersArray [4];
	public static string sortingLayer5 = layersArray [5];
	public static string sortingLayer6 = layersArray [6];
	public static string sortingLayer7 = layersArray [7];
	public static string sortingLayer8 = layersArray [8];
	public static string sortingLayer9 = layersArray [9];
	public static int l_default =0;
	public static int l_background =1;
	public static int l_objects=2;
	public static int l_foreground=3;
	public static int l_particles=4;
	public static int l_rewards=5;
	public static int l_rewardsObjects=6;
	public static int l_rewardsForeground=7;
	public static int l_rewardsParticles=8;

	/// <summary>
	/// Id of the touch treated as the primary button, or -1 when no primary touch is active.
	/// </summary>
	static int fingerId = -1;
	/// <summary>
	/// Id of a second, concurrent touch, or -1; while set, new touches cannot become primary.
	/// </summary>
	static int finger2Id = -1;
	/// <summary>
	/// True between the primary touch beginning and ending; guards the drag start point from being
	/// reset mid-press.
	/// </summary>
	public static bool btn1Pressed =false;

	/// <summary>
	/// Scene history for the back button, shifted by loadScene: each load moves the current scene
	/// into the last slot.
	/// </summary>
	public static string backButtonLastScene   = Values.scenes[Values.scn_homeScreen];
	public static string backButtonCurrentScene= Values.scenes[Values.scn_homeScreen];
	public static string parentScene= Values.scenes[Values.scn_homeScreen];
	public static bool isRematchOpen = false;
	public static bool isStoreMessOpen = false;

	private static Util instance = null;
	public static Util Instance
	{
		// Creates the instance lazily on first access and reuses it afterwards.
		get
		{
			if (instance == null)
			{
				instance = new Util();
			}
			return instance;
		}
	}

	void Start()
	{
	}
	
	void Update()
	{

	}

	#region Backbutton
	/// <summary>
	/// Action run by the hardware back button; starts as backButtonAction and is swapped by dialogs
	/// through AddCloseDialogToBackButton.
	/// </summary>
	public static System.Action closeAction = backButtonAction;
	public static bool removedAction = true;
	#endregion

	#region Vector3
	public static Vector3 CopyVec(Vector3 input)
	{
		return new Vector3(input.x, input.y, input.z);
	}

	public static Vector3 CopyVec(Vector3 input, float x, float y)
	{
		return new Vector3(input.x + x, input.y + y, input.z);
	}

	public static Vector3 CopyVec(Vector3 input, float x)
	{
		return new Vector3(input.x + x, input.y, input.z);
	}

	public static Vector3 CopyVecY(Vector3 input, float y)
	{
		return new Vector3(input.x, input.y + y, input.z);
	}

	public static Vector3 CopyVec(Vector3 input, float x, float y, float z)
	{
		return new Vector3(input.x + x, input.y + y, input.z + z);
	}

	public static Vector3 CopyVec(GameObject input, float x)
	{
		return new Vector3(input.transform.position.x + x, input.transform.position.y, input.transform.position.z);
	}

	public static Vector3 CopyVec(GameObject input, float x, float y)
	{
		return new Vector3(input.transform.position.x + x, input.transform.position.y + y, input.transform.position.z);
	}

	public static Vector3 AssignVec(GameObject input, float x)
	{
		return new Vector3(x, input.transform.position.y, input.transform.position.z);
	}

	public static Vector3 AssignVec(GameObject input, float x, float y)
	{
		return new Vector3(x, y, input.transform.position.z);
	}

	public static Vector3 AssignVec(Vector3 input, float x)
	{
		return new Vector3(x, input.y, input.z);
	}
	
	public static Vector3 AssignVecZ(Vector3 input, float z)
	{
		return new Vector3(input.x, input.y, z);
	}

	public static Vector3 AssignVecY(Vector3 input, float y)
	{
		return new Vector3(input.x, y, input.z);
	}

	public static Vector3 AssignVec(Vector3 input, float x, float y)
	{
		return new Vector3(x, y, input.z);
	}

	public static Vector3 MultiplyVec(Vector3 input, float amt)
	{
		return new Vector3(input.x * amt, input.y * amt, input.z * amt);
	}
	#endregion
	
	#region Aspect
	public static void aspectPos(GameObject obj)
	{
		aspectPos(obj, true, false);
	}

	public static void aspectPos(GameObject obj, bool adjustScale, bool allAspects, bool checkForRotations = false)
	{
		// Correction is applied only on screens narrower than aspectGM, unless allAspects forces
		// it. For example, aspect 1.333 gives diffScale 0.889, so an object at x = 3 moves to x =
		// 2.667.
		if (Camera.main.aspect < aspectGM || allAspects) {
				
			Vector3 originalPosition = obj.transform.position;
			float diffScale = Camera.main.aspect/aspectGM;
			
			float correction = diffScale;
			float newX = originalPosition.x * correction;
			
			obj.transform.position = new Vector3(newX, obj.transform.position.y, obj.transform.position.z);
			
			if(adjustScale)
			{
				if (checkForRotations)
				{
					// Folds the Z rotation into a 0..1 level that peaks at 90 degrees. 135 degrees
					// gives 1.5, folded to 0.5; 90 gives 1; 0 gives 0.
					float divider = obj.transform.localEulerAngles.z%180;
					float rotLevel = divider / 90;
					if (rotLevel > 1) 
					{
						rotLevel -= (rotLevel - 1) * 2;
					}
					

					float rot2 = 1 - rotLevel;
					Vector3 currentScale = obj.transform.localScale;
					// The aspect shrink is split between axes by rotation. At 90 degrees the full
					// diffScale goes to local Y, because the object's X axis is on screen Y; at 0
					// degrees it goes entirely to local X.
					float scaleFactor = 1 + (-1 + diffScale) * rotLevel;
					float scaleFactor2 = 1 + (-1 + diffScale) * rot2;
					
					float newScaleY = currentScale.y * scaleFactor;
					float newScaleX = currentScale.x * scaleFactor2;
					obj.transform.localScale = Util.AssignVec (obj.transform.localScale, newScaleX ,newScaleY);
				}
				else
				{
					// Without rotation handling only local X scale shrinks, matching the X
					// position shrink above.
					obj.transform.localScale = Util.AssignVec (obj.transform.localScale, obj.transform.localScale.x * correction);
				}
			}
			
		}
	}

	/// <summary>
	/// Same width correction as aspectPos but for scale only; position is left as is.
	/// </summary>
	public static void aspectScale(GameObject obj)
	{
		if (Camera.main.aspect < aspectGM) {
			float diffScale = Camera.main.aspect / aspectGM;
			
			obj.transform.localScale = Util.AssignVec (obj.transform.localScale, obj.transform.localScale.x * diffScale);
			
		}
	}
	#endregion

	#region LogInfo
	public static void logR(object text)
	{
		bool show = false;
		if (show) {
				Debug.Log (text);
		}
	}

	public static void logD(object text)
	{
		Debug.Log (text);
	}

	public static void logE(object text)
	{
		Debug.Log (text);
	}
	#endregion

	#region For mobile
	public static void resetTouch ()
	{
		Util.tapPressed = false;
		Util.tapReleased = false;
		Util.dragging = false;
		Util.dragging2 = false;
	}

	/// <summary>
	/// Call once per frame; returns true only on a frame where the primary touch began. Only the
	/// first touch when no touch is tracked, or the already tracked touch, drives the tap and drag
	/// flags. Any other touch is tracked as a second finger and only toggles dragging2.
	/// </summary>
	public static bool handleTouch()
	{
		// Cleared each call so these flags last a single frame; dragging and dragging2 persist
		// across frames.
		tapPressed = false;
		tapReleased = false;
		
		int i = 0;
		while (i < Input.touchCount) 
		{
			if (fingerId == -1 && finger2Id == -1 || 
			    (fingerId == Input.touches [i].fingerId)) {
				if (Input.touches [i].phase == TouchPhase.Began)
				{
					//new touch
					handleBtn1Down();
					// Recorded after handleBtn1Down so that later frames recognise this finger as
					// the primary one.
					fingerId = Input.touches[i].fingerId;
				}
				
				// Runs every frame the primary touch is present so a drag is detected as soon as
				// movement passes the threshold.
				handleTapVSdragLogic ();

				if (Input.touches [i].phase == TouchPhase.Ended || Input.touches [i].phase == TouchPhase.Canceled) {
					handleBtn1Up ();
					// Freed so the next new touch can become primary.
					fingerId = -1;
				} 
			} 
			else 
			{
				if (Input.touches [i].phase == TouchPhase.Began) 
				{
					dragging2 = true;
					finger2Id = Input.touches [i].fingerId;
					Debug.Log ("finger2Id=" + finger2Id);
				}

				if (Input.touches [i].phase == TouchPhase.Ended || Input.touches [i].phase == TouchPhase.Canceled) {
					Debug.Log ("touch2Released");
					
					dragging2 = false;
					finger2Id = -1;
				}
			}
			i++;
		}
		
		return tapPressed;
	}

	/// <summary>
	/// The drag start point is taken from Input.mousePosition, not from the touch itself, and is
	/// only set when no press is already active.
	/// </summary>
	private static void handleBtn1Down()
	{
		tapPressed = true;

		if (!btn1Pressed) {
				isDraggingStartPoint = Input.mousePosition;
		}

		btn1Pressed = true;
	}

	private static void handleTapVSdragLogic()
	{
		// A press becomes a drag once the pointer moves more than 30 screen pixels from its start
		// point; it stays a drag until release.
		if (btn1Pressed && Vector3.Distance (isDraggingStartPoint, Input.mousePosition) > 30f) {
			dragging = true;
		}
	}

	private static void handleBtn1Up()
	{
		btn1Pressed = false;

		// A release counts as a tap only if the press never became a drag and no second finger is
		// down; a drag release just clears the drag flag.
		if (!dragging) {
			if (!dragging2) {
				tapReleased = true;
			}
		} else {
			dragging = false;
		}

	}
	#endregion

	#region Textures
	/// <summary>
	/// Casts a ray from the main camera through the pointer position, reaching only Zdistance
	/// units.
	/// </summary>
	public static bool checkForHit(out RaycastHit hit, int Zdistance)
	{
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

		if (Physics.Raycast(ray, out hit, Zdistance)) {
			return true;
		}
		return false;
	}

	public static Texture2D spriteToTexture(Sprite sprite)
	{
		// Copies the sprite's region out of its texture into a new texture of the sprite's size,
		// so atlas sprites become standalone textures.
		Texture2D croppedTexture = new Texture2D ((int)sprite.rect.width, (int)sprite.rect.height);
		Color[] pixels = sprite.texture.GetPixels((int)sprite.textureRect.x, 
		                                          (int)sprite.textureRect.y, 
		                                          (int)sprite.textureRect.width, 
		                                          (int)sprite.textureRect.height );
		croppedTexture.SetPixels (pixels);
		croppedTexture.Apply();
		
		return croppedTexture;
	}

	public static Sprite textureToSprite(Texture2D texture)
	{
		// Pivot is centred and 100 pixels map to one world unit.
		return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100.0f);
	}

	public static Texture2D combineTextures(Texture2D Background, Texture2D Overlay)
	{
		Texture2D NewTex = null;

		// The result has no alpha channel and no mipmaps, whatever the inputs' formats.
		NewTex = new Texture2D(Background.width, Background.height, TextureFormat.RGB24, false);

		// The overlay is centred using integer division; a 256-wide background and a 128-wide
		// overlay give a start X of 64.
		Vector2 overlayStartPos = new Vector2((NewTex.width - Overlay.width)/2, (NewTex.height - Overlay.height)/2);

		NewTex.SetPixels(Background.GetPixels());

		for(int y = 0; y < Overlay.height; ++y) {
			for(int x = 0; x < Overlay.width; ++x) {

				// Overlay colour is scaled by its own alpha, and the background pixel under it is
				// weighted by one minus the alpha of that scaled colour before both are added.
				Color bgColor = Overlay.GetPixel(x, y) * Overlay.GetPixel(x, y).a;
				Color wmColor = (NewTex.GetPixel((int)(x+overlayStartPos.x), (int)(y+overlayStartPos.y))) * (1.0f - bgColor.a);

				NewTex.SetPixel((int)(x+overlayStartPos.x), (int)(y+overlayStartPos.y), wmColor + bgColor);
			}
		}

		NewTex.Apply();
		return NewTex;
	}


	public static Texture2D AddPentagramToTexture(Texture2D Background, Texture2D pentagram, int amount)
	{
		Texture2D NewTex = new Texture2D(Background.width, Background.height, TextureFormat.RGB24, false);
		
		// Computed but not used below; the copies are placed from a fixed corner instead.
		Vector2 overlayStartPos = new Vector2((NewTex.width - pentagram.width)/2, (NewTex.height - pentagram.height)/2);
		
		NewTex.SetPixels(Background.GetPixels());

		// Draws amount copies in a row starting at x = 10, y = 5, each offset by its width plus 5
		// pixels. A 20-pixel-wide image lands at x = 10, 35, 60 for three copies. The background
		// must be wide enough for the last copy.
		for(int i = 0; i < amount; i++)
		{
		for(int y = 0; y < pentagram.height; ++y) {
			for(int x = 0; x < pentagram.width; ++x) {
				
				Color bgColor = pentagram.GetPixel(x, y) * pentagram.GetPixel(x, y).a;
				Color wmColor = (NewTex.GetPixel(x+10+((pentagram.width+5) *i), y+5)) * (1.0f - bgColor.a);

				NewTex.SetPixel(x+10+((pentagram.width+5) *i), y+5, wmColor + bgColor);
			}
		}
		}
		
		NewTex.Apply();
		return NewTex;
	}
	#endregion

	#region Loading
	public static void showLoading(Canvas canvas = null)
	{
		// FindObjectsOfTypeAll also returns inactive objects, which lets hidden Loading overlays
		// be found and shown.
		Loading[] loading = Resources.FindObjectsOfTypeAll <Loading> ();
		if (loading != null) {
			if (loading.Length > 0) {
				for (int i = 0; i < loading.Length; i++) {
					loading [i].show ();
				}
			}
		}
		if(canvas != null)
		{
			// Switches the canvas to camera space while loading shows; hideLoading switches it
			// back to overlay.
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
		}
	}

	public static void hideLoading(Canvas canvas = null)
	{
		Loading[] loading = Resources.FindObjectsOfTypeAll <Loading> ();
		if (loading != null) {
			if (loading.Length > 0) {
				for (int i = 0; i < loading.Length; i++) {
					// Hiding deactivates the GameObject directly rather than calling a method on
					// Loading.
					loading [i].gameObject.SetActive (false);
				}
			}
		}
		if(canvas != null)
		{
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		}
	}
	#endregion
	
	#region Load Scene
	public static void loadScene(string scene)
	{
		// Order matters here. The loading overlay shows first and the back-button action is reset
		// so that it does not point at objects of the scene being left. Cached images are released
		// before unused assets are unloaded, so the unload can reclaim them. Touch flags are
		// cleared so a press does not carry into the new scene.
		showLoading ();
		ResetPhysicalBackButton ();
		ServerData.Instance.CleanUpImages ();
		Resources.UnloadUnusedAssets ();

		
		backButtonLastScene = backButtonCurrentScene;
		backButtonCurrentScene = scene;

		resetTouch ();
		Application.LoadLevel (scene);
	}
	#endregion
	#region Load Scene battle
	public static void loadBattleScene(bool isPVP)
	{
		// Sets the mode flag before loading so the battle scene can read it on start.
		Values.isBattlePVP = isPVP;
		loadScene (Values.scenes[Values.scn_battle]);
	}
	#endregion
	#region Other Stuff
	/// <summary>
	/// Converts the time since dateTime, measured against server time, into text. Larger units
	/// override smaller ones in turn. For example, 90 minutes gives "90 Minutes Ago", then hours =
	/// 1 overwrites it with "1 Hour Ago", and days and months stay 0.
	/// </summary>
	public static string CalculateTimeStamp(string dateTime)
	{
		DateTime serverDateTime = ServerData.Instance.GetCurrentServerTime ();
		DateTime DateTimetoConvert = DateTime.Parse(dateTime);
		
		TimeSpan t = serverDateTime - DateTimetoConvert;
		
		string details = t.ToString ();
		// Whole minutes, truncated; anything under two minutes, including zero, uses the singular
		// wording.
		int minutes = (int)t.TotalMinutes;
		
		details = minutes.ToString ();
		
		if (minutes > 1) {
			details += " Minutes Ago";
		} else {
			details += " Minute Ago";
		}
		
		//check for hours
		
		int hours = (int)t.TotalHours;
		
		if (hours > 0) {
			details = hours.ToString ();
			if (hours > 1) {
				details += " Hours Ago";
			} else {
				details += " Hour Ago";
			}	
		}
		
		//check for days
		int days = (int)t.TotalDays;
		if (days > 0) {
			details = days.ToString ();
			if (days > 1) {
				details += " Days Ago";
			} else {
				details += " Day Ago";
			}	
		}
		
		//check for months
		
		int month = serverDateTime .Subtract (DateTimetoConvert).Days / 30;
		if (month > 0) {
			details = month.ToString ();
			if (month > 1) {
				details += " Months Ago";
			} else {
				details += " Month Ago";
			}	
		}
		
		return details;
	}

	/// <summary>
	/// Parses the 20 characters starting at index 4 of the input; shorter strings throw, as do
	/// substrings DateTime.Parse cannot read.
	/// </summary>
	public static DateTime ConvertToDateTime(string serverDateTime)
	{
		string s = serverDateTime.Substring(4,20);
		DateTime dt = DateTime.Parse(s);
				
		return dt;
	}
	
	/// <summary>
	/// Formats the absolute gap between now and t, whether t is past or future. For example, 1 day
	/// 2 h 3 min 4 s gives "01:02:03:04", and the day field is dropped when zero. Returns null only
	/// when the gap is exactly zero.
	/// </summary>
	public static string CountdownGenerator(DateTime t)
	{
		DateTime temptime = DateTime.Now;
		TimeSpan remainingTime = temptime.Subtract(t);
		
		if(remainingTime < TimeSpan.Zero)
		{
			remainingTime = t.Subtract(DateTime.Now);
		}
		
		if (remainingTime.Equals (TimeSpan.Zero)) {
			//all times expired, hide 
			return null;
		}
		
		
		string output = string.Empty;
		
		if (remainingTime.Days > 0)
			output = output + remainingTime.Days.ToString ("00") + ":";
		
		output = output + remainingTime.Hours.ToString ("00") + ":" + remainingTime.Minutes.ToString ("00") + ":" + remainingTime.Seconds.ToString ("00");
		
		return output;
	}

	/// <summary>
	/// Coroutine that decrements timer by frame time until it reaches zero, writing formatted text
	/// each frame and then invoking actionAfter. It must be run through StartCoroutine.
	/// </summary>
	public static IEnumerator CountDown(double timer, Text timerText, Action actionAfter, string titleText = "", bool showFullDetails = false, TextMesh textMesh = null, bool showHour = true, bool showRedText = true)
	{
		while(timer>0)
		{
			timer -= Time.deltaTime;
			if(timerText != null || textMesh != null)
			{
				
				string outText;
				// Over one day the text shows a day count, so 90061 seconds gives "1 day", plus
				// "01:01:01" when showFullDetails is set.
				if(timer > (60 * 60 * 24))
				{
					int dayPassed = (int)(timer/(60 * 60 * 24));
					string daysText ;
					if(dayPassed == 1)
					{
						daysText = "day";
					}
					else
					{
						daysText = "days";
					}

					if(showRedText)
					{
						outText = "<color=red>" + titleText + "</color>" + dayPassed + " " + daysText;
					}
					else
					{
						outText = titleText + " " + dayPassed + " " + daysText;
					}

					if(showFullDetails)
					{
						double updatedTimer = timer - (dayPassed * (60 * 60 * 24));

						// The cast applies before the division, so whole seconds are divided as
						// integers; 3661 seconds gives hour 1, minute 1, second 1.
						int hour = (int)updatedTimer/(60 * 60);
						int minute = (int)(updatedTimer % (60*60)) / 60;
						int seconds = (int)(updatedTimer % (60*60)) % 60;
						outText += " " +string.Format("{0:00}", hour) +":"
									+ string.Format("{0:00}", minute) +":"	
								+ string.Format("{0:00}", seconds);
					}
				}
				else
				{
					// Under a day the text is hh:mm:ss, or mm:ss when showHour is false; 3725
					// seconds gives "01:02:05".
					int hour = (int)timer/(60 * 60);
					int minute = (int)(timer % (60*60)) / 60;
					int seconds = (int)(timer % (60*60)) % 60;

					if(showRedText)
					{
						outText = "<color=red>" + titleText + "</color>";
					}
					else
					{
						outText = titleText;
					}

					if(showHour)
						outText+=string.Format("{0:00}", hour) +":";

					outText+= string.Format("{0:00}", minute) +":"	
							+ string.Format("{0:00}", seconds);
				}

				// When both targets are given only the TextMesh is updated.
				if(textMesh != null)
				{
					textMesh.text = outText;
				}
				else
				{
					timerText.text = outText;
				}
			}
			else if(timerText == null && textMesh == null)
			{
				Debug.Log("Both Null=");
			}
			yield return null;
		}

		if(actionAfter != null)
		{
			actionAfter();
		}

		Debug.Log ("exit");
		yield break;
	}

	/// <summary>
	/// Seconds from server time until remainingData; negative once the date has passed.
	/// </summary>
	public static float GetRemainingTimeInSeconds(DateTime remainingData)
	{
		DateTime serverTime = ServerData.Instance.GetCurrentServerTime ();
		TimeSpan trainingTimer = remainingData.Subtract(serverTime);
		float trainTime = (float)trainingTimer.TotalSeconds;

		return trainTime;
	}

	public static void StopCountDown()
	{
	}
#endregion

#region ClearImages
	/// <summary>
	/// Drops references to every card sprite held in the server card metadata so the assets can
	/// later be unloaded.
	/// </summary>
	public static void ClearAllImages()
	{
		ServerData serverData = ServerData.Instance;
		
		foreach(KeyValuePair<string, CardMeta> cardMeta in serverData.cardsMetaList)
		{
			for(int i=0;i<cardMeta.Value .sprites.Length;i++)
			{
				if(cardMeta .Value.sprites[i] != null)
				cardMeta .Value.sprites[i] = null;
			}
		}
	}
	#endregion
	//METHODS FOR ANALTYTICS
	#region Analytics Methods
	public static void LogEvents(string analyticEvent, Dictionary<string,object> keyVals = null)
	{
		// Events are sent to Amplitude only when Values allows that event name; property data is
		// attached only when supplied.
		bool isAllowed = Values.IsAllowedToSendToAmplitude(analyticEvent);
		if(isAllowed)
		{
			if(keyVals == null)
				Amplitude.Instance.logEvent(analyticEvent);
			else
				Amplitude.Instance.logEvent(analyticEvent, keyVals);
		}
	}
	#endregion

	public static void OpenMessageOfTheDay(GenericMsgScr genericMessage, Action actionOnClose)
	{
			// Shows nothing unless a non-empty message exists, showing is allowed and a message
			// screen was given.
			if(!string.IsNullOrEmpty(Values.messageOfTheDay) && Values.canShowMessage && genericMessage != null)
			{
				Debug.Log("SHOWING MESSAGE OF THE DAY");
				genericMessage.init("Message of the day : \n" + Values.messageOfTheDay,"OK", actionOnClose );
			}
	}


#region BackbuttonStuff
	/// <summary>
	/// Runs the current close action once, then restores the default so the next press falls back
	/// to scene navigation.
	/// </summary>
	public static void PhysicalBackButton()
	{
		if(closeAction != null)
		{
			closeAction();
			ResetPhysicalBackButton ();
		}
		else
		{
			Debug.Log ("CLOSE ACTION");
		}
	}

	public static void ResetPhysicalBackButton()
	{
		closeAction = backButtonAction;
	}

	public static void AddCloseDialogToBackButton(System.Action sentAction)
	{
		closeAction = sentAction;
	}

	public static void BackButtonCloseCardDetail()
	{
		if(GameObject.Find("CardDetailCanvas"))
		{
			Destroy(GameObject.Find("CardDetailCanvas").gameObject);
		}
	}

	/// <summary>
	/// Default back behaviour, checked in order. An open card detail is closed first; outside the
	/// home screen the scene's BackButton handles it. On the home screen the app quits only if no
	/// CardPackPanel exists.
	/// </summary>
	public static void backButtonAction()
	{
		if(GameObject.Find("CardDetailCanvas"))
		{
			OpenCardDetail openCardDetail = GameObject.FindObjectOfType(typeof(OpenCardDetail)) as OpenCardDetail;
			openCardDetail.CloseButton();
		}
		else if(Application.loadedLevelName != Values.scenes[Values.scn_homeScreen])
		{
			BackButton bb = GameObject.FindObjectOfType(typeof(BackButton)) as BackButton;
			
			if(bb)
			{
				bb.OnBackButtonPressed();
			}
		}
		else
		{
				CardPackPanel cp = GameObject.FindObjectOfType(typeof(CardPackPanel)) as CardPackPanel;
				if(cp == null)
				{
				Application.Quit();
				}
				else 
				{
					Debug.Log("NOT QUITTING");
				}
		}
	}
#endregion
#region Local notification methods
	/// <summary>
	/// Schedules the all local notifications including.
	/// </summary>
	public static void ScheduleAllLocalNotifications()
	{
		PlayerData player = ServerData.Instance.my_player;

		// Each timer gets a notification only when its remaining time is positive, so finished or
		// inactive timers schedule nothing.
		int bpRemTime = player.RemainingTimeOnBP();
		int energyRemTime = player.RemainingTimeOnEnergy();

		CardData evolvingCard = player.ClosestEvolvingCard();
		int evolvingCardRemTime = 0;

		// Evolution time is looked up only when an evolving card exists; otherwise it stays 0 and
		// no evolution notice is scheduled.
		if(evolvingCard != null)
			evolvingCardRemTime = EvolutionManager.GetRemainingTime(player.ClosestEvolvingCard(), player);

		int dailyRemTime = player.RemainingDailyRewardTime();

		if(bpRemTime > 0)
			LocalNotificationUtil.CreateLocalNotification(bpRemTime, Values.ln_bpTitle,
			                                              Values.ln_bpMessage,Values.ln_bloodpoint);

		if(energyRemTime > 0)
			LocalNotificationUtil.CreateLocalNotification(energyRemTime,
			                                              Values.ln_energyTitle, 
			                                              Values.ln_energyMessage,
			                                              Values.ln_energy);

		if(evolvingCardRemTime > 0)
		{
			string message = "Your " +  evolvingCard.name + " card has successfully evolved. Equip it now!";
			LocalNotificationUtil.CreateLocalNotification(evolvingCardRemTime, 
			                                              "Card Evolution Finished", 
			                                              message  , 
			                                              Values.ln_evolve); 
				}

		// Names the next day in the streak: consDailyReceived + 1.
		string message2 =  "Your day " + (ServerData.Instance.my_player.consDailyReceived+1) + " reward is available. Claim it now!";
		if(dailyRemTime > 0)
			LocalNotificationUtil.CreateLocalNotification(dailyRemTime, 
			                                              "Daily Reward", 
			                                              message2  , 
			                                              Values.ln_dailyReward); 
	}
#endregion
	#region Local Images
	/// <summary>
	/// Maps a remote URL to a file under persistentDataPath/cards with the same file name, creating
	/// the folder if needed. This matches the path SaveToCache writes for the same URL. Returns
	/// null for a null URL.
	/// </summary>
	public static string GetLocalFilePath(Uri url)
	{
		if(url == null)
			return null;

		string localUrl = url.ToString();
		
		localUrl = Path.GetFileName(localUrl);
		Util.logR("local file name only:" + localUrl);

		string folderPath = Application.persistentDataPath + "//cards//";
		Directory.CreateDirectory(folderPath);
		
		string localFilePath = folderPath + localUrl;
		Util.logR("full file path" + localFilePath);

		return localFilePath;
	}

	public static void SaveToCache(string url, Texture2D texture)
	{
		string fileName = Path.GetFileName(url);

		string folderPath = Application.persistentDataPath + "//cards//";
		Directory.CreateDirectory(folderPath);
		
		string fileNameString = folderPath + fileName;

		// Stored as PNG whatever the source format, overwriting any existing file of that name.
		byte[] fileContents = texture.EncodeToPNG ();
		File.WriteAllBytes(fileNameString, fileContents);
	}
#endregion

#region LevelLimiter
	public static int GetMaxCardLevel(int stage)
	{
		int maxLevel = 0;

		// Cap grows linearly with stage; stage 3 allows 3 × maxLevelPerStage, and stage 0 still
		// allows one stage's worth.
		maxLevel = Values.maxLevelPerStage * stage;
		if (maxLevel == 0)
			maxLevel = Values.maxLevelPerStage;

		return maxLevel;
	}
#endregion
	
	public static void changeSortingOrder(GameObject obj, int amount)
	{
		// Shifts the sorting order of the object, its children and grandchildren only; deeper
		// descendants are left alone. Every object visited must have a renderer.
		foreach(Transform child in obj.transform)
		{
			child.gameObject.renderer.sortingOrder += amount;
			
			foreach(Transform child2 in child.transform)
			{
				child2.gameObject.renderer.sortingOrder += amount;
			}
		}
		
		obj.renderer.sortingOrder += amount;
	}

	public static void pushToCustomLayer(GameObject obj, int layer)
	{
		foreach(Transform child in obj.transform)
		{
			// Children and grandchildren go one layer above the root. Passing l_objects (2) puts
			// the root in "Objects" and its descendants in "Foreground".
			child.gameObject.renderer.sortingLayerName = layersArray[layer+1];
			
			foreach(Transform child2 in child.transform)
			{
				child2.gameObject.renderer.sortingLayerName = layersArray[layer+1];
			}
		}
		
		obj.renderer.sortingLayerName = layersArray[layer];
	}
	
	public static char GetABTestParam(string abTestString, int index)
	{
		// Returns one character of the test string; the index must be within its length.
		return abTestString[index];
	}

	public static int getSeasonLevelUnlockValue(int seasonIdx)
	{
		// Season 2 unlocks at season2UnlockLevel and each later season adds
		// seasonUnlockLevelOffset; season 4 adds two offsets.
		return Values.season2UnlockLevel + ((seasonIdx-2) * Values.seasonUnlockLevelOffset);
	}

	public static int GetSilverValue(int rarity)
	{
		int cost = 0;
		
		// Rarities 10, 20, 30 and 40 have fixed costs; any other value costs 300.
		switch(rarity)
		{
		case 10: cost = 20; break;
		case 20:cost = 100; break;
		case 30: cost = 500;break;
		case 40: cost = 1000;break;
		default: cost = 300;break;
		}
		
		return cost;
	}


	public static void LoadStealingBattle(ChosenVictimInfo victim)
	{
		// Pays the stealing cost and refreshes the top bar. The BP regeneration countdown starts
		// only when this spend left the player exactly one below max, since a countdown would
		// already be running otherwise.
		ServerData.Instance.my_player.SubtractBP(Values.cardStealingBPCost);
		
		TopBar_Canvas topbar = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>();
		Util.LogEvents(Values.al_stealBattle);
		topbar .ChangeBP ();
		if(ServerData.Instance.my_player.bloodPoints_current == ServerData.Instance.my_player.bloodPoints_max -1 )
		{
			topbar .TriggerBPCountDown ();
		}
		
		//Shield Victim
		victim .victimPO["ShieldedUntil"] = ServerData.Instance.GetCurrentServerTime().AddSeconds(300);
		victim .victimPO.SaveAsync().ContinueWith((Task t) =>
		                                            {                                                                 
			if(sUtil.isNotParseError(t))
			{
			}
		});

		Util.loadBattleScene(true);
	}
}
