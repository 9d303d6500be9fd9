/*
 * Positions, moves and animates one orb. GotoRC turns a row and column into a local position and
 * caches its polar radius and angle, which UpdateRotateRC then turns by the grid's angle. A fired
 * orb is stepped by MoveShot, reflected off the side walls by SideBounceShot and checked with
 * IsTouching and the off-screen tests, while TargetAnimate glides an orb toward targetX and
 * targetY. DecorativeAnimate runs exit effects for Decoratable callers, and subOrbs circle inside
 * the orb as small copies.
 */
using UnityEngine;
using System;
using System.Collections;

public class Orb : MonoBehaviour, Decoratable {

	public BlitzGrid blitzGrid;
	public ClassicGrid classicGrid;
	public int kind;
	public float speed;

	public float directionAngle = -Mathf.PI/2;

	public GameObject orbSprite; // for extras

	public Orb[] subOrbs; // for sub change status indicator

	public float gridAngle;

	public int r;
	public int c;
	public float x,y;
	/// <summary>
	/// 888 means no target: TargetAnimate treats 887 or more as unset and writes 888 back once a
	/// target is reached.
	/// </summary>
	public float targetX = 888;
	public float targetY = 888;
	public float angle;
	public float radius;
	public int chk;
	public int bounce;
	public int bounceCount;

	private static int DIA = 17;
	private static int GRID_W = DIA+1+DIA;
	private static int GRID_H = DIA+1+DIA;

	private static float timeAlpha = 1;

	// Use this for initialization
	void Start () {
		
	}

	public int decorativeCounter = -1;
	
	// Update is called once per frame
	void Update () {
		if (Ads.isAwayInAd) {
			return;
		}
		if (subOrbs!=null && subOrbs.Length>0) {
			AnimThreeOrbs();
		}
	}

	public void DebugFlash() {
	}
	IEnumerator DebugFlash2() {
		for (int i=0;i<3;i++) {
			orbSprite.GetComponent<SpriteRenderer>().enabled = false;
			yield return new WaitForSeconds(.01f);
			orbSprite.GetComponent<SpriteRenderer>().enabled = true;
			yield return new WaitForSeconds(.01f);
		}
	}

	public void GotoOrb(Orb posOrb) {
		this.r = posOrb.r;
		this.c = posOrb.c;
		this.x = posOrb.x;
		this.y = posOrb.y;
		this.transform.localPosition = posOrb.transform.localPosition;
		this.angle = posOrb.angle;
		this.radius = posOrb.radius;
		this.gridAngle = posOrb.gridAngle;
	}

	public void GotoXY(float x, float y, float z=0) {
		targetX = targetY = 888;
		this.x = x;
		this.y = y;
		this.transform.localPosition = new Vector3(x,y,z);
	}

	public void GotoTargetXY(float x, float y, float z=0) {
		targetX = x;
		targetY = y;
	}
	public void GotoRC(int r, int c) {
		this.r = r;
		this.c = c;
		// Columns sit 1/1.5 apart, rows .85 of that, and even rows shift left by a third so rows
		// interlock; r=18, c=20 gives x=2-1/3≈1.667, y=(1/1.5)*.85≈.567.
		x = (c-DIA)/1.5f;
		y = (r-DIA)/1.5f;
		y *= .85f;
		if (r%2==0) {
			x -= 1.0f/3;
		}
		// UpdateRotateRC reads only these cached polar values, so GotoRC or GotoOrb must run
		// before it.
		radius = Mathf.Sqrt(x*x+y*y);
		angle = Mathf.Atan2(y,x);
		this.transform.localPosition = new Vector3(x,y,0);
	}
	public void UpdateRotateRC(int r, int c, float gridAngle) {
		this.gridAngle = gridAngle;
		float ang = gridAngle + angle;
		x = radius * Mathf.Cos(ang);
		y = radius * Mathf.Sin(ang);
		this.transform.localPosition = new Vector3(x,y,0);
	}

	public void MoveShot() {
		if (speed>.001) {
			// timeAlpha is always 1 here, so each call moves half of speed along directionAngle;
			// speed .4 at -PI/2 lowers y by .2.
			x += 0.5f*timeAlpha * speed * Mathf.Cos(directionAngle);
			y += 0.5f*timeAlpha * speed * Mathf.Sin(directionAngle);
			this.transform.localPosition = new Vector3(x,y,0);
		}
	}



	public int SideBounceShot() {
		// bounce remembers the last wall hit, so an orb still past that wall on the next frame is
		// not reflected again; only the opposite wall can bounce it next.
		if (x<-6.166665f && bounce!=-1) {
			bounceCount++;
			bounce = -1;
			// PI minus the angle flips only the horizontal direction: 60 degrees becomes 120.
			directionAngle = Mathf.PI-directionAngle;
			return -1;
		} else if (x>6.166665f && bounce!=1) {
			bounceCount++;
			bounce = 1;
			directionAngle = Mathf.PI-directionAngle;
			return 1;
		} else {
			if (c<-13 || x>13) {
				Debug.Log("Too far off "+x+" "+bounce);
			}
		}
		return 0;
	}

	public bool IsOffScreenX() {
		if (x< -8.666644f || x > 8.666644f) {
			Debug.Log("IsOffScreen.X");
			return true;
		}
		return false;
	}
	public bool IsOffScreenY() {
		float yMax = Screen.height/(float)Screen.width * 13.3333f/2 * 1.3f;
		if (y < -yMax || y > yMax) {
			return true;
		}
		return false;
	}

	public bool IsTouching(Orb orb) {
		float dSq2 = (orb.x-x)*(orb.x-x) + (orb.y-y)*(orb.y-y);
		// Compares squared distance with .25, so orbs touch when their centres are under .5 apart.
		return dSq2 < .5*.5f;
	}

	public void TargetAnimate() {
		float speedAlpha;
		// In fly mode the orb moves .05 per call straight at the target and snaps onto it once the
		// remaining distance is below that step; otherwise each axis steps .5 per call on its own.
		if (flyToTarget) {
			speedAlpha = .05f;
			float towardAngle = Mathf.Atan2(targetY-y, targetX-x);
			float distanceSq = (targetY-y)*(targetY-y) + (targetX-x)*(targetX-x);
			if (distanceSq<1) {
				distanceSq = Mathf.Sqrt(distanceSq);
			}
			x += speedAlpha*Mathf.Cos(towardAngle);
			y += speedAlpha*Mathf.Sin(towardAngle);
			if (speedAlpha>distanceSq) {
				x = targetX;
				targetX = 888;
				y = targetY;
				targetY = 888;
			}
			this.transform.localPosition = new Vector3(x,y,this.transform.localPosition.z);
			return;
		}
		speedAlpha = .5f;
		if (targetX<887  &&  x<targetX) {
			x += speedAlpha;
			if (x>=targetX) {
				x = targetX;
				targetX = 888;
			}
			this.transform.localPosition = new Vector3(x,y,this.transform.localPosition.z);
		}
		if (targetX<887  &&  x>targetX) {
			x -= speedAlpha;
			if (x<=targetX) {
				x = targetX;
				targetX = 888;
			}
			this.transform.localPosition = new Vector3(x,y,this.transform.localPosition.z);
		}
		if (targetY<887  &&  y<targetY) {
			y += speedAlpha;
			if (y>=targetY) {
				y = targetY;
				targetY = 888;
			}
			this.transform.localPosition = new Vector3(x,y,this.transform.localPosition.z);
		}
		if (targetY<887  &&  y>targetY) {
			y -= speedAlpha;
			if (y<=targetY) {
				y = targetY;
				targetY = 888;
			}
			this.transform.localPosition = new Vector3(x,y,this.transform.localPosition.z);
		}
	}
	
	public bool decorativeBubbleUp = false;
	public bool decorativeFallDown = false;
	public bool decorativeStandard = false;
	public bool decorativeExtraOrbRiseFade = false;

	public bool flyToTarget;
	public bool decorativeFallDownNop;

	/// <summary>
	/// Returns true once the active effect has finished; each flag is checked separately, so
	/// several effects can move the orb in one call.
	/// </summary>
	public bool DecorativeAnimate() {
		if (decorativeBubbleUp) {
			if (decorativeCounter==-1) {
				decorativeCounter = (int) (y*3 + x*2);
				decorativeCounter += UnityEngine.Random.Range(0,10000);
			}
			decorativeCounter += 10;
			decorativeCounter += UnityEngine.Random.Range(0,3);
			y += .1f;
			x += .05f*Mathf.Cos(decorativeCounter/100f);
			x -= .06f*Mathf.Cos(decorativeCounter/73f);
			x += .03f*Mathf.Sin(decorativeCounter/50f);
			x -= .04f*Mathf.Sin(1+decorativeCounter/53f);
			x += .02f*Mathf.Cos(2+decorativeCounter/70f);
			this.transform.localPosition = new Vector3(x,y,this.transform.localPosition.z);
			float yMax = Screen.height/(float)Screen.width * 13.3333f/2 * 1.3f;
			if (y > yMax) {
				return true;
			}
		}
		if (decorativeFallDown || decorativeFallDownNop) {
			decorativeCounter++;
			x = this.transform.localPosition.x;
			y = this.transform.localPosition.y;
			// The counter rises by one per call, so each drop is .01 larger than the last and the
			// fall speeds up.
			y -= decorativeCounter/100f;
			this.transform.localPosition = new Vector3(x,y,this.transform.localPosition.z);
			// Only decorativeFallDown drags the shooter along after passing FIRE_Y;
			// decorativeFallDownNop falls the same way without it.
			if (y < blitzGrid.FIRE_Y && decorativeFallDown) {
				blitzGrid.MoveShooterTo(x);
			}
			if (y < blitzGrid.FIRE_Y -.5f) {
				return true;
			}
		}
		if (decorativeExtraOrbRiseFade) {
			decorativeCounter++;
			float x2 = this.transform.localPosition.x;
			float y2 = this.transform.localPosition.y;
			// Moves up .1 per call while alpha falls linearly; from the initial -1 the counter
			// gives alpha 1 on the first call and 0 at 50, when it reports done.
			y2 += .1f;
			this.transform.localPosition = new Vector3(x2,y2,this.transform.localPosition.z);
			float a2 = (decorativeCounter/50f);
			a2 = 1-a2;
			orbSprite.GetComponent<SpriteRenderer>().color = new Color(1,1,1, a2);
			if (decorativeCounter==50) {
				return true;
			}
		}
		return false;
	}


	public void AnimThreeOrbsInit() {
		if (subOrbs.Length==0) {
			return;
		}
		animThreeOrbsCounter = UnityEngine.Random.Range(1,10000);

		// The first sub-orb's current scale is the base for all later scaling, so this must run
		// before Update animates sub-orbs; the shrink below is replaced by AnimThreeOrbs.
		animThreeOrbsScale = subOrbs[0].transform.localScale;
		foreach(Orb orb in subOrbs) {
			orb.transform.localScale *= .2f;
		}

		AnimThreeOrbs();

	}
	public int animThreeOrbsCounter = 0;

	public Vector3 animThreeOrbsScale;

	void AnimThreeOrbs() {
		if (subOrbs.Length==0) {
			return;
		}

		// Sub-orbs are spread evenly in phase: with three, each is 2PI/3 ahead and orbits at
		// distance .115.
		float distance = 0.10f + 0.005f*subOrbs.Length;
		float angleDif = 2*Mathf.PI / subOrbs.Length;
		animThreeOrbsCounter++;

		float angleTOT = animThreeOrbsCounter/12f;
		float angleTOT2 = animThreeOrbsCounter/18f;
		float angleTOT3 = animThreeOrbsCounter/23f;

		float angle = angleTOT;
		float angle2 = angleTOT2;
		foreach(Orb subOrb in subOrbs) {
			subOrb.transform.localPosition = new Vector3(
				distance*Mathf.Sin(angle),
			    distance*Mathf.Cos(angle2)
				);
			angle += angleDif;
			angle2 += angleDif;
		}

		//next scale
		float scaleCenter = 0.2f;
		float angTot = angleTOT3;
		if (GameState.mode_s==GameState.ATTACK) {
			Debug.Log("Three 1 "+classicGrid);
			if (classicGrid!=null) {
				// In ATTACK mode sub-orbs are hidden while the classic grid's menu is on, and only
				// rewritten when their state disagrees.
				if (subOrbs[0].gameObject.active == classicGrid.menuOn) {
					Debug.Log("Three 2");
					foreach (Orb subOrb in subOrbs) {
						subOrb.gameObject.SetActive(!classicGrid.menuOn);
					}
				}
			}
		}
		foreach(Orb subOrb in subOrbs) {
			subOrb.transform.localScale
				= animThreeOrbsScale
					*
					(scaleCenter + 0.1f*Mathf.Cos(angTot));
			angTot += angleDif;
		}
		//finally sort
		angTot = angleTOT3;
		foreach(Orb subOrb in subOrbs) {
			// Uses the same phase as scale, giving orders 50 to 150, so the largest sub-orb draws
			// in front.
			subOrb.orbSprite.GetComponent<SpriteRenderer>().sortingOrder
				= (int) (100+50f*Mathf.Cos(angTot));
			angTot += angleDif;
		}
	}
	public GameObject getGameObject() {
		return this.gameObject;
	}

	public bool isPlayOrb() {
		return (kind>=GameState.ORB_BALL1 && kind<=GameState.ORB_BALL10);
	}

	public bool isCenterOrb() {
		return (kind==GameState.ORB_CENTER);
	}
}
