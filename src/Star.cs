/*
 * Star decoration that, once decorativeRiseFade is set, rises .1 per DecorativeAnimate call and
 * fades out.
 */
using UnityEngine;

public class Star : MonoBehaviour, Decoratable {

	public GameObject starSprite; // for extras

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}


	public bool decorativeRiseFade = false;
	
	public bool DecorativeAnimate() {
		if (decorativeRiseFade) {
			decorativeCounter++;
			float x = this.transform.localPosition.x;
			float y = this.transform.localPosition.y;
			y += .1f;
			this.transform.localPosition = new Vector3(x,y,this.transform.localPosition.z);
			float a = (decorativeCounter/30f);
			a = 1-a;
			starSprite.GetComponent<SpriteRenderer>().color = new Color(1,1,1, a);
			// From the initial -1 the first call gives alpha 1; at 30 alpha reaches 0 and
			// completion is reported.
			if (decorativeCounter==30) {
				return true;
			}
		} 
		return false;
	}

	int decorativeCounter = -1;

	public GameObject getGameObject() {
		return this.gameObject;
	}
}
