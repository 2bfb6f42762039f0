/*
 * Shows or hides the move and fire joysticks and the bomb button by setting their local z to 0 or
 * 2000, which leaves them active. The objects are found by name on first use and cached. Work is
 * done only when the requested state differs from the last one.
 */
using UnityEngine;

public class HideControl : MonoBehaviour {
	private FixedJoystick fire;
	private FixedJoystick direction;
	private GameObject bomb;
	private GameObject privacyButton;

	// Use this for initialization
	void Start () {

		ShowHideUI(false);
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Starts true so that the hide call in Start actually runs.
	/// </summary>
	bool controlsShown = true;
	public void ShowHideUI(bool showControls = false) {
		if (showControls != controlsShown) {
			controlsShown = showControls;
			if (!direction) {
				direction = GameObject.Find("Move - Fixed Joystick").GetComponent<FixedJoystick>();
			}
			if (!fire) {
				fire = GameObject.Find("Fire - Fixed Joystick").GetComponent<FixedJoystick>();
			}
			if (!bomb) {
				bomb = GameObject.Find("BombButton");
			}
			var v = direction.gameObject.transform.localPosition;
			v.z = 2000 * (showControls ? 0 : 1);
			direction.gameObject.transform.localPosition = v;
			v = fire.gameObject.transform.localPosition;
			v.z = 2000 * (showControls ? 0 : 1);
			fire.gameObject.transform.localPosition = v;
			v = bomb.transform.localPosition;
			v.z = 2000 * (showControls ? 0 : 1);
			bomb.transform.localPosition = v;
		}			
	}
}
