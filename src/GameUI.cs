/*
 * Runs the menu buttons: it finds the title, play, sounds and privacy objects by name, shows them
 * only while the game is over or the title is up and play is not paused, and flips and saves the
 * sound setting. The sounds button is looked up once, in Start, for showing and hiding; Update
 * takes its PixelButton from it for the label.
 */
using UnityEngine;
using System;
using UnityEngine.Analytics;

public class GameUI : MonoBehaviour {
	private GameObject playButton;
	private GameObject soundButton;
	private GameObject privacyButton;
	private GameObject soundsButton;
	private GameObject title;
	PixelButton toggleSounds;
	// Use this for initialization
	void	Start () {
		title = GameObject.Find ("BTitle");
		playButton = GameObject.Find ("PlayButton");
		soundButton = GameObject.Find ("SoundsButton");
		privacyButton = GameObject.Find ("PrivacyButton");
		playButton.SetActive (false);
		soundButton.SetActive (false);
		privacyButton.SetActive (false);
	}
	
	// Update is called once per frame
	void	Update () {
		// terrible race condition fix
		if (!soundsButton) {
			soundsButton = soundButton;
			toggleSounds = soundsButton.GetComponent<PixelButton> ();
			UpdateToggle ();
		}
	}

	public void UpdateToggle() {
		if (toggleSounds != null) {
			toggleSounds.SetText ("Sounds " + (GridWars.enableSounds ? "On" : "Off"));
		}
	}

	public void	ToggleSounds() {
		GridWars.enableSounds = !GridWars.enableSounds;
		// store it in player prefs
		PlayerPrefs.SetInt ("sounds", GridWars.enableSounds ? 1 : 0);

		UpdateToggle ();
	}

	static void OnPrivacyUrlFailure(string reason) {
	}

	void OnPrivacyUrlReceived(string url) {
		Application.OpenURL(url);
	}

	public void	ShowPrivacy() {
		
		PixelButton b = privacyButton.GetComponent<PixelButton> ();
		// we got the wrong text for this button, do the old behaviour
		if (b != null && b.Text.ToLower().Contains("android")) {
			Application.OpenURL ("https://play.google.com/store/apps/details?id=" + Application.identifier);
		} else if (b != null && b.Text.ToLower () == "leaderboard") {
			GooglePlayServices.Instance.ShowLeaderBoard ();
		} else {
			DataPrivacy.FetchPrivacyUrl(OnPrivacyUrlReceived, OnPrivacyUrlFailure);
		}
	}
	void	FixedUpdate () {
		bool show = !GridWars.gameover;
		if (GridWars.Instance.showTitle) {
			show = false;
		}
		if (title != null) {
			title.SetActive (GridWars.Instance.showTitle);
		}
		// show is true only during live play with the title down, so the buttons appear at game
		// over or on the title screen unless the game is paused.
		playButton.SetActive (!show && !GridWars.Instance.paused);
		soundButton.SetActive (!show && !GridWars.Instance.paused);
		privacyButton.SetActive (!show && !GridWars.Instance.paused);
	}
}
