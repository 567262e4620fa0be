/*
 * Pop-up message box that scales open from zero, waits, then scales shut. The init overloads store
 * callbacks and labels and end in the two-argument init. That init sets the text, switches the
 * scene Canvas to screen-space-camera and starts opening. close starts the shrink and restores the
 * canvas mode, and Update animates both. CloseMessage buttons call close and then the stored
 * callbacks.
 */
using UnityEngine;
public class GenericMsgScr : MonoBehaviour
{

	
	TextMeshWrap textMeshWrap;
	public TextMesh mgsTextMesh;
	public TextMesh buttonTextMesh;
	public TextMesh buttonTextMesh2;
	public BoxCollider okBoxCollider;
	/// <summary>
	/// s_opening is never assigned, so it is 0. The box starts closed, and Update does nothing
	/// until init.
	/// </summary>
	int state = s_closed;
	static int s_idle = 1, s_closing = 2, s_closed = 3; 
	static int s_opening;
	float curScaleSize = 0;
	float speed;
	static float velocity = 1.3f;
	public float finalScaleSize = 2.335f;
	bool setfinalScaleSizeOnce;
	public bool useCustomOpenScale = true;
	public System.Action returnOnClose;
	public System.Action returnOnClose2;
	public CloseMessage closeMsgBtn;
	Canvas canvasComp;
	/// <summary>
	/// Canvas render mode saved by init and restored by close.
	/// </summary>
	RenderMode  backup;
	public GameSound sounds;
	public bool destroyOnClose= false;
	public bool useOnButtonRelease = false;

	void Start()
	{
		if (GameObject.Find ("soundObj") != null) {
			sounds = GameObject.Find ("soundObj").GetComponent<GameSound> ();
		}
	}

	public void setLayer (string layer)
	{
	}

	public void init (string mgsText, string btnText1, string btnText2, System.Action returnOnClose, 
		              System.Action returnOnClose2)
	{
		this.returnOnClose = returnOnClose;
		this.returnOnClose2 = returnOnClose2;

		if (buttonTextMesh2 != null) {
				if (btnText2 != null) {
				    buttonTextMesh2.text = btnText2;
				}
		}
		init (mgsText, btnText1);
	}


	public void init (string mgsText, string btnText, System.Action returnOnClose)
	{
		this.returnOnClose = returnOnClose;
		init (mgsText, btnText);
	}

	public void init (string mgsText, string btnText = null)
	{
		if(canvasComp == null)
			{
				GameObject go = GameObject.Find ("Canvas");
				if(go != null){
				canvasComp = go.GetComponent<Canvas>();

				}
					}
				
		if (canvasComp != null) {
		
			backup = canvasComp.renderMode;

			if (canvasComp.renderMode != RenderMode.ScreenSpaceCamera) {
					canvasComp.renderMode = RenderMode.ScreenSpaceCamera;
				}
		}
		if (mgsText != null) {
				    mgsTextMesh.text = mgsText;
			        textMeshWrap = mgsTextMesh.GetComponent<TextMeshWrap>();

		}
		gameObject.SetActive(true);
		curScaleSize = 0;
		// The first init takes the prefab's own x scale as the open size. Later inits can't take
		// it, because a closed box has shrunk to zero or less.
		if (useCustomOpenScale && !setfinalScaleSizeOnce) {
						setfinalScaleSizeOnce = true;
			finalScaleSize = transform.localScale.x;
				}

		// Text is wrapped while the box is at full size; scale then drops to 0 for the open
		// animation.
		transform.localScale = new Vector3 (finalScaleSize, finalScaleSize, finalScaleSize);

		if (mgsText != null) {
			textMeshWrap.wrapText(mgsText);
		}

		transform.localScale = new Vector3 (curScaleSize, curScaleSize, curScaleSize);
		// An empty label shows the button with its current text. A non-null label shows the button
		// and relabels it, and null hides the button's parent.
		if (btnText == string.Empty) {
			buttonTextMesh.gameObject.transform.parent.gameObject.SetActive (true);
		} else
		if (btnText != null) {
			buttonTextMesh.gameObject.transform.parent.gameObject.SetActive (true);
			buttonTextMesh.text = btnText;
		} else  {
			buttonTextMesh.gameObject.transform.parent.gameObject.SetActive (false);
		
			}

	

		state = s_opening;
		speed = velocity;
	}

	public void close ()
	{

		state = s_closing;
		speed = velocity;
		Util.ResetPhysicalBackButton ();

		if(canvasComp != null && backup != canvasComp.GetComponent<Canvas>().renderMode)
			{
			canvasComp.GetComponent<Canvas>().renderMode = backup;
			}
	}



	public void setDestroyOnClose (bool close)
	{
		destroyOnClose = close;
	}

	void OnMouseDown ()
	{
		Debug.Log ("OnMouseDown");
		// useOnButtonRelease decides whether a click on the box closes it on press or on release.
		if (!useOnButtonRelease) {
			close ();
				}
	}

	void OnMouseUp ()
	{
		Debug.Log ("OnMouseDown");
		if (useOnButtonRelease) {
						close ();
				}
	}

	public void showButton (bool show)
	{
		transform.Find ("Ok_btn").gameObject.SetActive (show);
	}
	
    void Update ()
	{
		if (state == s_opening) {
			// The OK collider is enabled while opening and stays on when idle; closing disables
			// it.
			if (okBoxCollider != null) {
				okBoxCollider.enabled = true;
			}
			// Growth accelerates because speed starts at 1.3 and is multiplied by 1.1 each frame.
			// At deltaTime 0.02 the scale rises 0.026, then 0.0286, and is clamped at
			// finalScaleSize.
			if (curScaleSize < finalScaleSize) {
				curScaleSize += Time.deltaTime * speed;
				speed *= 1.1f;
				if (curScaleSize > finalScaleSize) curScaleSize = finalScaleSize;
				transform.localScale = new Vector3 (curScaleSize, curScaleSize, curScaleSize);
			} else {
				//reset;
				state = s_idle;
			}
		} else if (state == s_closing) {
			if (okBoxCollider != null) {
				okBoxCollider.enabled = false;
						}
			if (curScaleSize > 0) {
				curScaleSize -= Time.deltaTime * speed;
				speed *= 1.1f;
				transform.localScale = new Vector3 (curScaleSize, curScaleSize, curScaleSize);
			} else {
				// Once the scale reaches zero or less, the box is hidden, and it is also destroyed
				// when destroyOnClose is set.
				gameObject.SetActive (false);
				state = s_closed;
				if (destroyOnClose)
					DestroyObject (gameObject);
			}
		}
	}
}
