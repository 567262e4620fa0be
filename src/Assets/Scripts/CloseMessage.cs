/*
 * Button on a GenericMsgScr dialog. On press or on release, as the parent's useOnButtonRelease
 * selects, it plays the click sound and starts the dialog's close. It then runs returnOnClose2 if
 * the object is named btn2, or returnOnClose otherwise.
 */
using UnityEngine;

public class CloseMessage : MonoBehaviour
{

	GenericMsgScr genericMssg;

	void Start ()
	{
		genericMssg = transform.GetComponentInParent<GenericMsgScr> ();
	}

	void OnMouseDown ()
	{
		if (!genericMssg.useOnButtonRelease) {
						btnAction ();
				}
	}

	void OnMouseUp ()
	{
		if (genericMssg.useOnButtonRelease) {
						btnAction ();
				}
	}

	void btnAction ()
	{
		if (genericMssg.sounds)
			genericMssg.sounds.PlayButtonSound ();

		genericMssg.close ();
		if (gameObject.name == "btn2") {
			if (genericMssg.returnOnClose2 != null)
				genericMssg.returnOnClose2 ();
		} else {
			if (genericMssg.returnOnClose != null)
				genericMssg.returnOnClose ();
		}
		if (genericMssg.okBoxCollider != null) {
			genericMssg.okBoxCollider.enabled = false;
		}
		
	}
}
