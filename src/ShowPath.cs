using UnityEngine;

public class ShowPath : MonoBehaviour {
	
	private Vector3 lastPos;
	// Use this for initialization
	void Start () {
		lastPos = transform.position;
	}
	
	// Update is called once per frame
	void Update () {
		var pos = transform.position;
		// Each segment stays visible for 500 seconds and is drawn without depth test.
		Debug.DrawLine(lastPos, pos, Color.green, 500, false);
		lastPos = pos;
	}
}
