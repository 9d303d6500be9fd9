/*
 * Drives one grid block that a ball knocks down: each physical collision lowers its counter n,
 * recolours it and finally removes it from the grid's block list and destroys it. Blocks flagged
 * as pickups are passed through instead, and on entry they ask the BlitzGrid to apply every
 * flagged effect before removing themselves. The three-orb pickup also animates its orbs every
 * frame while no ad is showing.
 */
using UnityEngine;

public class Block : MonoBehaviour {

		public BlitzGrid blitzGrid;
		public GameObject blockSprite;
		public GameObject clearGlobe;
		public GameObject number;
		public Orb orb;
		public Orb orb2;
		public Orb orb3;
		public Star star;
		public Freeze freeze;

		public int n;
		public bool extraBall = false;
		public bool extraStar = false;
		public bool extraThree = false;
		public bool extraFreeze = false;
		public bool decorativeStandard = false;

		void Start () {
		
		}


		/// <summary>
		/// Frame counter for the three-orb animation, seeded randomly so that separate pickups move
		/// out of step.
		/// </summary>
		int animThreeOrbsCounter;
		Vector3 animThreeOrbsScale;
		void Update () {

			if (Ads.isAwayInAd) return;

			if (extraThree) {
				AnimThreeOrbs ();
			}

		}

		public void AnimThreeOrbsInit(){
			// The base scale is read from the first orb only, before any halving.
			animThreeOrbsCounter = Random.Range (1, 10000);
			animThreeOrbsScale = orb.transform.localScale;
			orb.transform.localScale *= .5f;
			orb2.transform.localScale *= .5f;
			orb3.transform.localScale *= .5f;
			AnimThreeOrbs ();
		}
		void AnimThreeOrbs () {
			// The three orbs share one path, offset by a third of a turn. x and y use different
			// speeds, so the path is an open loop with a radius of 0.085.
			float r = .085f;
			float d = 2 * Mathf.PI / 3;
		
			animThreeOrbsCounter ++; 
			float q1 = animThreeOrbsCounter/12f; float q2 = animThreeOrbsCounter/18f; float q3 = animThreeOrbsCounter/23f;


			orb.transform.localPosition = new Vector3 ( r*Mathf.Sin (q1),  r*Mathf.Cos (q2) );
			orb2.transform.localPosition = new Vector3 ( r*Mathf.Sin (q1+d),  r*Mathf.Cos (q2+d));
			orb3.transform.localPosition = new Vector3 ( r*Mathf.Sin (q1+d+d),  r*Mathf.Cos (q2+d+d));

			float m = .5f;
			// Scale swings between 0.4 and 0.6 of the base. The sorting order below follows the
			// same cosine, so the largest orb is drawn in front.
			orb.transform.localScale = animThreeOrbsScale*(m+.1f*Mathf.Cos(q3));
			orb2.transform.localScale = animThreeOrbsScale*(m+.1f*Mathf.Cos(q3+d));
			orb3.transform.localScale = animThreeOrbsScale*(m+.1f*Mathf.Cos(q3+d+d));

			orb.orbSprite.GetComponent<SpriteRenderer>().sortingOrder = (int)(100 + 50 * Mathf.Cos(q3));
			orb2.orbSprite.GetComponent<SpriteRenderer>().sortingOrder = (int)(100 + 50 * Mathf.Cos(q3+d));
			orb3.orbSprite.GetComponent<SpriteRenderer>().sortingOrder = (int)(100 + 50 * Mathf.Cos(q3+d+d));
		}


		
	public void ResetColor () {
		SetText (n);
	}

		public void SetText (int n, bool retainAlpha = false) {

				// Extra-ball pickups keep their own label and colour, and n is not updated.
				if (extraBall) return;

				this.n = n;
				SetText (string.Empty + n);
				
				//coloring
				float s = .85f;
				float v = 1f;
				// The hue comes from n. For example, n=123 gives u=23 and t=100, so
				// h=0.2+0.46=0.66. The 0.6 offset raises this to 1.26, and the loop brings it back
				// to 0.26.
				int u = n % 50;
				int t = n-u;
				float h = t / 500f + u / 50f;

				h += .6f;
				
				for ( ; h > 1f ; h--) {

				}

				Color c;

				if (retainAlpha) {
						c = blockSprite.GetComponent<SpriteRenderer>().color;
						float hh;
						// Only saturation and value are taken from the current colour, so a faded
						// block keeps its look and only its hue changes.
						Color.RGBToHSV (c, out hh, out s, out v);
						c = Color.HSVToRGB (h, s, v);
						c.a = blockSprite.GetComponent<SpriteRenderer>().color.a;
				} else {
						c = Color.HSVToRGB (h, s, v);
				}
				blockSprite.GetComponent<SpriteRenderer> ().color = c;
		}


		public void SetText (string text) {
			number.GetComponent<TextMesh> ().text = text;
		}


		void OnTriggerEnter2D(Collider2D col) {

				if (decorativeStandard) {
					return;
				}

				Orb o = col.gameObject.GetComponent<Orb> ();
				
				if (o == null) {
						return;
				}

				if (o.decorativeStandard) {
					return;
				}
				

				// Each flag that is set fires, so a block with several flags applies all of their
				// effects.
				if (extraBall) {
						
						blitzGrid.BubbleDropFrom (this);
						blitzGrid.gs.numBalls += 1;

						blitzGrid.SoundLevelAt (transform.position);
				}
				
				if (extraStar) {
						blitzGrid.StarRaiseFrom (this);
				}
				
				if (extraThree) {
						blitzGrid.TripleBallFrom (this);
				}

				if (extraFreeze) {
						blitzGrid.FreezeFrom (this);
				}
				
				// The block leaves the grid list before it is destroyed, so the list never holds a
				// destroyed block.
				blitzGrid.blocks.Remove (this);
				Destroy (this.gameObject);
		}


		void OnCollisionEnter2D (Collision2D col) {
				n -= 1;
				if (n < 1) {
						blitzGrid.blocks.Remove (this);
						Destroy (this.gameObject);
				} else {
						SetText (n, true);
				}

				blitzGrid.SoundPopAt (transform.position);
		}

		void OnCollisionStay2D (Collision2D col) {
			Orb o = col.gameObject.GetComponent<Orb> ();
			if (o != null) {
				
				Vector3 p = o.transform.position;
				// A ball resting on a block is moved down 0.01 on each physics step so it cannot
				// stay on top.
				p.y -= .01f;

				o.transform.position = p;
			}			
		}

}
