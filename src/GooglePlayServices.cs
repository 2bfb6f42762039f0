/*
 * Signs the player in to Google Play Games and posts scores to one leaderboard. Start activates
 * the platform and publishes the static Instance, which is null until then. Update keeps calling
 * Authenticate until a sign-in attempt has been started.
 */
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class GooglePlayServices : MonoBehaviour {
	private static GooglePlayServices instance;
	public static GooglePlayServices Instance {
		get {
			return instance;
		}
	}
	private const string leaderBoardId = "YOUR_LEADERBOARD_ID";
	public bool IsAuthenticated {
		get { return Social.localUser.authenticated; }
	}

	void Start () {
		instance = this;
		PlayGamesPlatform.DebugLogEnabled = true;
		PlayGamesPlatform.Activate();
	}

	private bool didAuth;

	public void	Authenticate() {
		if (Social.localUser.authenticated) {
			return;
		}
		// This is set before the callback, so only one attempt is started even while it is still
		// pending.
		didAuth = true;
		Social.localUser.Authenticate(success => {
			if (success) {
				((PlayGamesPlatform)Social.Active).SetGravityForPopups(Gravity.BOTTOM);
			}
		});
	}

	public void PostScore(int score) {
		// Scores are posted only for a signed-in player.
		if (!Social.localUser.authenticated) return;

		Social.ReportScore(score, leaderBoardId, (bool success) => {
		});
	}

	public void ShowLeaderBoard() {
		PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderBoardId);
	}

	void Update() {
		if (!didAuth) {
			Authenticate();
		}
	}
}
