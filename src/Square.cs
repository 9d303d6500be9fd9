/*
 * Marker component whose Unity callbacks are empty and do nothing.
 */
using UnityEngine;

public class Square : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
