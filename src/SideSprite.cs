/*
 * Flash stretches the sprite wide and tall, and Update eases it back 30% per frame toward the
 * resting scale captured on the first flash.
 */
using UnityEngine;

public class SideSprite : MonoBehaviour {

	bool flashing;

	Vector3 normalScale = Vector3.zero;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (flashing) {
			transform.localScale = transform.localScale*0.7f + normalScale*0.3f;
			if (Mathf.Abs(transform.localScale.y-normalScale.y) < 0.01f) {
				flashing = false;
			}
		}
	}

	public void Flash() {
		if (normalScale.y<.001) {
			normalScale = transform.localScale;
		}
		transform.localScale = new Vector3(1.5f, transform.localScale.y*1.3f, 1f);
		flashing = true;
	}

}
