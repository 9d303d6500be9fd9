/*
 * Objects animated once per call until DecorativeAnimate reports completion.
 */
using UnityEngine;

public interface Decoratable {
	bool DecorativeAnimate();
	
	GameObject getGameObject();
}
