/*
 * Raises a text label and fades it by one step per DecorativeAnimate call, reporting completion
 * after a fixed count.
 */
using UnityEngine;

public class Number : MonoBehaviour, Decoratable {
	public GameObject numberSprite;
	public bool decorativeRiseFade = false;
	
	/// <summary>
	/// Starting at -1 makes the first call step 0, fully opaque.
	/// </summary>
	private int decorativeCounter = -1;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
      
	}

	public bool DecorativeAnimate() {
		if(decorativeRiseFade) {
			decorativeCounter++;
			
			float x = transform.localPosition.x;
			float y = transform.localPosition.y;
			
			y += 0.025f;
			
			transform.localPosition = new Vector3(x, y, transform.localPosition.z);
			
			// Alpha falls 1/80 per step, so at step 30, the only step returning true, it is 1 -
			// 30/80 = 0.625.
			float f = decorativeCounter / 80.0f;
			f = 1.0f - f;
			
			Color c = numberSprite.GetComponent<TextMesh>().color;
			c.a = f;
			numberSprite.GetComponent<TextMesh>().color = c;
			
			if(decorativeCounter == 30) {
				return true;
			}
		}
		
		return false;
	}

	public GameObject getGameObject() {
		return this.gameObject;
	}
}
