using UnityEngine;

public class TextLayer : MonoBehaviour {
	public string layerName;
	public int layerOrder = -1;
	public bool useParentLayer = false;
	public int addParentOrder = 1;
	private float timer = 0f;
	private float currentAlpha = 0;

	void Awake () {
		// If you set useParentLayer to true then use the sorting layer of the parent, offset by addParentOrder...
		if(useParentLayer){
			// The parent must have a renderer. Its sorting values are read once here, so later
			// changes to the parent are not followed.
			renderer.sortingLayerName = transform.parent.renderer.sortingLayerName;
			renderer.sortingOrder = transform.parent.renderer.sortingOrder + addParentOrder;
		}
		else{
		// Otherwise use the layerName and layerOrder you initialized this Class with.
			renderer.sortingLayerName = layerName;
			renderer.sortingOrder = layerOrder;
		}
	}
	
	void Update () {

	}
}
