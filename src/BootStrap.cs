/*
 * Picks the game mode from the application identifier, saves it in GameState.mode_s and creates
 * the ClassicGrid or BlitzGrid prefab for it. It then sends a GET request carrying the mode, the
 * device model, the operating system, the store and the app version. A coroutine reads the reply
 * and updates the ad settings in Options.
 */
using UnityEngine;
using System.Collections;

public class BootStrap : MonoBehaviour {

		public BlitzGrid aBlitzGrid;
		public ClassicGrid aClassicGrid;

		void Start () {
			
			// If no identifier matches, mode stays 0.
			int mode = 0;
			string n = Application.identifier;

			if (n.Equals("com.mivetro.blitz")) {
				mode = GameState.BLITZ;
			}
			if (n.Equals("com.mivetro.blast")) {
				mode = GameState.BLAST;
			}
			if (n.Equals("com.mivetro.attack")) {
				mode = GameState.ATTACK;
			}
			if (n.Equals("com.mivetro.defend")) {
				mode = GameState.DEFEND;
			}

			GameState.mode_s = mode;
			
			Debug.Log (mode);
			
			if (mode == GameState.ATTACK || mode == GameState.DEFEND) {
				Instantiate (aClassicGrid);
			}

			if (mode == GameState.BLITZ || mode == GameState.BLAST) {
				Instantiate (aBlitzGrid);
			}
			
			
			
			

			// stats
			
			
			string appModeV = "U1";
			if (GameState.mode_s == GameState.ATTACK) appModeV = "Attack";
			if (GameState.mode_s == GameState.DEFEND) appModeV = "Defend";
			if (GameState.mode_s == GameState.BLITZ) appModeV = "Blitz";
			if (GameState.mode_s == GameState.BLAST) appModeV = "Blast";
			
			
			
			string deviceId = SystemInfo.deviceUniqueIdentifier;
			
			
			
			
			
			string deviceModelV = SystemInfo.deviceModel;
			// Free-text values are URL-escaped before they are added to the query. The mode, store
			// and version strings are added as they are.
			deviceModelV = WWW.EscapeURL (deviceModelV);
			string deviceIdV = "-";
			deviceIdV = WWW.EscapeURL (deviceIdV);
			string osV = SystemInfo.operatingSystem;
			osV = WWW.EscapeURL (osV);
			string storeV = Options.STORE;
			string appVersionV = Application.version;
			string url = "https://status.stats-server.example:8443/s?a="+appModeV+"&m="+deviceModelV+"&s="+deviceIdV+"&v="+osV+"&l="+storeV+"&d="+appVersionV;	
			
			WWW www = new WWW (url);
			StartCoroutine (WaitForRequest (www));
		}


	IEnumerator WaitForRequest(WWW www)
	{
		// Yielding the WWW object suspends the coroutine until the request finishes or fails.
		yield return www;
		

		// check for errors
		if (www.error == null) {
			
			Options opts = Options.options ();
			
			bool changed = false;
			// The reply is a list of key=value tokens separated by spaces. For example, "a1=0
			// aw=30" turns nextAdmob off if it was on and sets adWait to 30.
			string[] kvArray = www.text.Split (' ');
			
			foreach (string pair in kvArray) {
				if (pair == "a1=0" && opts.nextAdmob) {
					opts.nextAdmob = false;
					changed = true;
				}
				if (pair == "a1=1" && !opts.nextAdmob) {
					opts.nextAdmob = true;
					changed = true;
				}
				if (pair == "a2=0" && opts.nextMopub) {
					opts.nextMopub = false;
					changed = true;
				}
				if (pair == "a2=1" && !opts.nextMopub) {
					opts.nextMopub = true;
					changed = true;
				}

				if (pair.StartsWith("apw=")) {
					string num = pair.Substring(4);
					// int.Parse throws on a value that is not a number, which ends the coroutine
					// before the save.
					int ad_pre_wait = int.Parse(num);
					if (opts.adPreWait != ad_pre_wait) {
						opts.adPreWait = ad_pre_wait;
						changed = true;
					}
				}

				if (pair.StartsWith("aw=")) {
					string num = pair.Substring(3);
					int ad_wait = int.Parse(num);
					if (opts.adWait != ad_wait) {
						opts.adWait = ad_wait;
						changed = true;
					}
				}

			}
			
			// Options are written only when a value actually differs, so a reply that matches the
			// current settings does not trigger a save.
			if (changed) {
				opts.Save ();
			}
			
		} else {
			Debug.Log("WWW Error: "+ www.error);
		}    
		// The request is disposed on both the success path and the error path.
		www.Dispose ();
	}


		void Update () {
		
		}


}
