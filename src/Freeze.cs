/*
 * Fades a freeze sprite out over repeated DecorativeAnimate calls and exposes its GameObject
 * through the Decoratable interface.
 */
using UnityEngine;

public class Freeze : MonoBehaviour, Decoratable {
    public GameObject freezeSprite;
    public bool decorativeFrozen;
    int decorativeCounter=-1;
    float z=-1;

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

    /// <summary>
    /// Each call while decorativeFrozen raises the counter from -1: the first call gives alpha 1,
    /// and the call that reaches 30 gives alpha 0 and returns true.
    /// </summary>
    public bool DecorativeAnimate()
    {
        if (decorativeFrozen)
        {
            decorativeCounter++;
            float alpha = decorativeCounter / 30f;
            alpha = 1 - alpha;
            freezeSprite.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, alpha);
            if (decorativeCounter == 30)
                return true;
        }
        return false;
    }

    public GameObject getGameObject() {
        return this.gameObject;
    }
}
