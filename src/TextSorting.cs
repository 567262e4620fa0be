using UnityEngine;

public class TextSorting : MonoBehaviour {
	public string layerName;
	public int laryerOrder;
	// Use this for initialization
	void Start () {
		// This sets the sorting layer and order from the inspector values, so the text draws in
		// layer order with sprites.
		renderer.sortingLayerName = layerName;
		renderer.sortingOrder = laryerOrder;
		TextMesh temp = GetComponent<TextMesh>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
