/*
 * Builds and plays the title animation. On the first frame with a title set, Update fills in the
 * title text, adds glow outline copies of the letters and columns of glass pieces shared through
 * Options, turns the object 90 degrees and scales it to 500. FixedUpdate then unwinds the rotation
 * and shrinks the title to normal size, lifting it near the end; isDone reports the rotation
 * finished and wantY tracks the rise. reduceAnimation or superReduceAnimation run it ten times
 * faster.
 */
using UnityEngine;

public class TitleScript : MonoBehaviour {

	public string title;

	private float mRotMax = 90f;
	private float mRot = 0.15f;
	private float mRotTotal = 0f;
	private float upDy = 0f;
	public float wantY;

	public bool reduceAnimation = false;

	public bool superReduceAnimation = false;

	public bool isDone = false;
	public GameObject aGlass;

	private bool picMode = false;

	// Use this for initialization
	void Start () {
	}

	public bool ready;

	public bool updateTick = false;

	// Update is called once per frame
	void Update () {
		// updateTick lets at most one FixedUpdate pass run per Update, so the animation advances
		// per rendered frame rather than per physics step.
		updateTick = true;
		// Setup runs once: title is cleared at the end, so later frames skip this block.
		if (title!=null) {
			Color letterOuterGlowColor = new Color(.7137255f,.7137255f,1f);
			GameObject[] tos = new GameObject[] {
				transform.GetChild(0).gameObject,
				transform.GetChild(1).gameObject
			};
			foreach (GameObject to in tos) {
				Debug.Log("go "+to);
				TextMesh tm = to.GetComponent<TextMesh>();
				if (tm==null) {
					continue;
				}

				string defaultText = tm.text;
				// Only a child showing BLITZ takes the title; the copies below are made
				// afterwards, so they carry the new text too.
				if (defaultText=="BLITZ") {
					tm.text = title;
				}

				GameObject newTo;
				Vector3 newToPosPart;
				// Five copies in the glow colour, each pushed .01 back in z and nudged slightly in
				// x or y, form an outline behind the letters.
				newTo = Instantiate(to);
				newTo.transform.parent = this.transform;
				newToPosPart = newTo.transform.localPosition;
				newToPosPart.z += .01f;
				newTo.transform.localPosition = newToPosPart;
				tm = newTo.GetComponent<TextMesh>();
				tm.color = letterOuterGlowColor;

				newTo = Instantiate(to);
				newTo.transform.parent = this.transform;
				newToPosPart = newTo.transform.localPosition;
				newToPosPart.y += .05f;
				newToPosPart.z += .01f;
				newTo.transform.localPosition = newToPosPart;
				tm = newTo.GetComponent<TextMesh>();
				tm.color = letterOuterGlowColor;

				newTo = Instantiate(to);
				newTo.transform.parent = this.transform;
				newToPosPart = newTo.transform.localPosition;
				newToPosPart.x += .005f;
				newToPosPart.y += .025f;
				newToPosPart.z += .01f;
				newTo.transform.localPosition = newToPosPart;
				tm = newTo.GetComponent<TextMesh>();
				tm.color = letterOuterGlowColor;

				newTo = Instantiate(to);
				newTo.transform.parent = this.transform;
				newToPosPart = newTo.transform.localPosition;
				newToPosPart.x += .015f;
				newToPosPart.y += .025f;
				newToPosPart.z += .01f;
				newTo.transform.localPosition = newToPosPart;
				tm = newTo.GetComponent<TextMesh>();
				tm.color = letterOuterGlowColor;

				newTo = Instantiate(to);
				newTo.transform.parent = this.transform;
				newToPosPart = newTo.transform.localPosition;
				newToPosPart.x += .005f;
				newToPosPart.y -= .025f;
				newToPosPart.z += .01f;
				newTo.transform.localPosition = newToPosPart;
				tm = newTo.GetComponent<TextMesh>();
				tm.color = letterOuterGlowColor;
			}

			// Two columns of nine glass pieces fill all 18 slots of the shared refraction array.
			Options.m_RefractionObjects = new GameObject[6*3];

			GameObject newAGlass;

			// Turned 90 degrees here; FixedUpdate turns it back by the same total.
			this.transform.Rotate(0, 0, 90);
			int i = 0;
			float dx = 1.2f;
			for (int j=0; j<2; j++) {
				float x = j*dx;
				newAGlass = Instantiate(aGlass);
				// Position is set before parenting, and assigning transform.parent keeps world
				// position, so these are world coordinates at that moment.
				newAGlass.transform.localPosition = new Vector3(x, -8, -8);
				newAGlass.transform.localScale = new Vector3(2f, 2f, 0);
				newAGlass.transform.parent = this.transform;
				Options.m_RefractionObjects[i++] = newAGlass;

				newAGlass = Instantiate(aGlass);
				newAGlass.transform.localPosition = new Vector3(x, -6, -8);
				newAGlass.transform.localScale = new Vector3(2f, 2f, 0);
				newAGlass.transform.parent = this.transform;
				Options.m_RefractionObjects[i++] = newAGlass;

				newAGlass = Instantiate(aGlass);
				newAGlass.transform.localPosition = new Vector3(x, -4, -8);
				newAGlass.transform.localScale = new Vector3(2f, 2f, 0);
				newAGlass.transform.parent = this.transform;
				Options.m_RefractionObjects[i++] = newAGlass;

				newAGlass = Instantiate(aGlass);
				newAGlass.transform.localPosition = new Vector3(x, -2, -8);
				newAGlass.transform.localScale = new Vector3(2f, 2f, 0);
				newAGlass.transform.parent = this.transform;
				Options.m_RefractionObjects[i++] = newAGlass;

				newAGlass = Instantiate(aGlass);
				newAGlass.transform.localPosition = new Vector3(x, 0, -8);
				newAGlass.transform.localScale = new Vector3(2f, 2f, 0);
				newAGlass.transform.parent = this.transform;
				Options.m_RefractionObjects[i++] = newAGlass;

				newAGlass = Instantiate(aGlass);
				newAGlass.transform.localPosition = new Vector3(x, 2, -8);
				newAGlass.transform.localScale = new Vector3(2f, 2f, 0);
				newAGlass.transform.parent = this.transform;
				Options.m_RefractionObjects[i++] = newAGlass;

				newAGlass = Instantiate(aGlass);
				newAGlass.transform.localPosition = new Vector3(x, 4, -8);
				newAGlass.transform.localScale = new Vector3(2f, 2f, 0);
				newAGlass.transform.parent = this.transform;
				Options.m_RefractionObjects[i++] = newAGlass;

				newAGlass = Instantiate(aGlass);
				newAGlass.transform.localPosition = new Vector3(x, 6, -8);
				newAGlass.transform.localScale = new Vector3(2f, 2f, 0);
				newAGlass.transform.parent = this.transform;
				Options.m_RefractionObjects[i++] = newAGlass;

				newAGlass = Instantiate(aGlass);
				newAGlass.transform.localPosition = new Vector3(x, 8, -8);
				newAGlass.transform.localScale = new Vector3(2f, 2f, 0);
				newAGlass.transform.parent = this.transform;
				Options.m_RefractionObjects[i++] = newAGlass;
			}


			// Starts huge so FixedUpdate can shrink it toward normal size.
			this.transform.localScale = new Vector3(500f,500f,0);
			title = null;

			ready = true;
		}
	}

	void FixedUpdate() {
		if (!ready || !updateTick) {
			return;
		}
		updateTick = false;
		// A super-reduced request becomes a reduced one after moving the title 10000 units up, out
		// of view.
		if (superReduceAnimation) {
			superReduceAnimation = false;
			reduceAnimation = true;
			this.transform.position += new Vector3(0,  10000, 0);
		}
		// Reduced modes run ten animation steps per tick.
		int stepsInUpdate = superReduceAnimation? 10: (reduceAnimation? 10: 1);
		for (int i=0; i<stepsInUpdate; i++) {
			if (mRot!=0) {
				// At .15 degrees a step the 90-degree unwind takes 600 steps, after which isDone
				// is set.
				transform.Rotate(0, 0, -mRot);
				mRotTotal += mRot;
				if (mRotTotal>=mRotMax) {
					mRot = 0;
					isDone = true;
				}
			}
			float scale = this.transform.localScale.x;
			// Scale shrinks 1% per step until it reaches 1 (2 in picMode): from 500 that is about
			// 619 steps, since 500*.99^619≈1.
			if (scale>(picMode?2:1)) {
				scale *= .99f;
				this.transform.localScale = new Vector3(scale,scale,1);
				// Past 80 degrees, about step 534, the title also rises at growing speed, and
				// wantY records the total rise.
				if (mRotTotal>80) {
					upDy += .00175f;
					this.transform.position += new Vector3(0, upDy, 0);
					wantY += upDy;
				}
			}
		}
	}
}
