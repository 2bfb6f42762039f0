/*
 * Drives whole scenes built by Host.Build with scripted Play steps and checks the visible outcome
 * through labels, PlayerPrefs, audio sources, textures and transforms. Play.Run takes steps such
 * as click, key, keyup, touch, release and frames, which run in the order given. Each Host.Build
 * starts a new scene, so a test can rebuild to check that saved settings are read back.
 */
using System;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuAndServiceTests
{
    [Fact]
    public void SoundsButtonFlipsSavesAndGatesSounds()
    {
        // Starting from a saved 0 makes the first label "Sounds Off"; the click must flip it to
        // "Sounds On" and store 1.
        PlayerPrefs.SetInt("sounds", 0);
        Host.Build("game");
        Play.Frames(2);
        Assert.Equal("Sounds Off", Play.Label("SoundsButton"));
        Play.Run("click SoundsButton");
        Assert.Equal("Sounds On", Play.Label("SoundsButton"));
        Assert.Equal(1, PlayerPrefs.GetInt("sounds", 0));

        // Rebuilding shows the saved preference is read at start, and firing with sounds on must
        // start the shoot1 clip.
        Host.Build("game");
        Play.Frames(2);
        Assert.Equal("Sounds On", Play.Label("SoundsButton"));
        Play.Run("click PlayButton", "key right", "frames 10", "keyup right");
        Assert.True(Host.Object("shoot1").GetComponent<AudioSource>().isPlaying);

        Host.Build("game");
        Play.Frames(2);
        // The pref is 1 here, so this click turns sounds off before play; shots are still fired
        // (shot_list is not empty) but none of the four clips may play.
        Play.Run("click SoundsButton", "click PlayButton", "key right", "frames 30", "keyup right");
        Assert.Equal(0, PlayerPrefs.GetInt("sounds", 1));
        Assert.NotEmpty(GridWars.shot_list);
        Assert.DoesNotContain(new[] { "shoot1", "bomb", "hit", "spawn" }, n => Host.Object(n).GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void PrivacyButtonOpensThePrivacyPageOrTheStorePage()
    {
        Host.Build("game");
        Play.Frames(2);
        Assert.Equal("Privacy", Play.Label("PrivacyButton"));
        // With PRIVACY_URL unset the click prints nothing; the finally block clears the variable
        // so later tests see it unset again.
        Assert.Equal("", Play.Printed(() => Play.Run("click PrivacyButton")));
        Environment.SetEnvironmentVariable("PRIVACY_URL", "http://localhost/privacy");
        try {
            Assert.Equal("OpenURL http://localhost/privacy\n", Play.Printed(() => Play.Run("click PrivacyButton")));
        } finally {
            Environment.SetEnvironmentVariable("PRIVACY_URL", null);
        }

        Host.Build("game");
        // The button picks its target from its label text: relabelled "Android", it opens the
        // store page for this app's identifier instead.
        Host.Object("PrivacyButton Text").GetComponent<Text>().text = "Android";
        Play.Frames(2);
        Assert.Equal("OpenURL https://play.google.com/store/apps/details?id=" + Application.identifier + "\n",
            Play.Printed(() => Play.Run("click PrivacyButton")));
    }

    [Fact]
    public void PlayGamesSignsInAtStartAndKeepsTheBestScore()
    {
        Host.Build("game");
        Play.Frames(1);
        Assert.Same(PlayGamesPlatform.Instance, Social.Active);
        Assert.True(GooglePlayServices.Instance.IsAuthenticated);
        long best = Play.Leaderboard();
        // The higher score is posted first, so the leaderboard must keep best + 10 and ignore the
        // later best + 5.
        GooglePlayServices.Instance.PostScore((int)best + 10);
        GooglePlayServices.Instance.PostScore((int)best + 5);
        Assert.Equal(best + 10, Play.Leaderboard());
    }

    [Fact]
    public void FinishedRewardedAdGivesTwoMoreLives()
    {
        // ADS is cleared right after the build, so it only needs to be seen while the scene is
        // built.
        Environment.SetEnvironmentVariable("ADS", "on");
        try {
            Host.Build("game");
        } finally {
            Environment.SetEnvironmentVariable("ADS", null);
        }
        Play.Run("frames 2", "click PlayButton", "frames 2");
        // The expected "Lives:5" together with "Lives +2" shows the finished ad added two lives.
        Assert.Equal("Lives:5", Play.Label("BLives"));
        Assert.Equal("Lives +2", Play.Label("BMessage"));
    }
}

public class OtherStartTests
{
    [Fact]
    public void GlModeIssuesTrianglesThroughGl()
    {
        Host.Build("gl");
        Play.Frames(1);
        int first = GL.vertices.Count;
        Assert.True(first > 0);
        // In GL mode both image objects stay inactive and drawing goes only through GL.
        Assert.False(Host.Object("GridImage").activeSelf || Host.Object("GameImage").activeSelf);
        Assert.Equal("Play", Host.Object("PlayButton Text").GetComponent<Text>().text);
        Play.Frames(20);
        Assert.True(GL.vertices.Count > first);
        // Vertices are issued in whole triangles, so the count is always a multiple of three.
        Assert.Equal(0, GL.vertices.Count % 3);
        Assert.Contains("GL vertices: " + GL.vertices.Count, Host.Status());
    }

    [Fact]
    public void DrawDemoDrawsIntoItsTexture()
    {
        Host.Build("drawdemo");
        Play.Frames(1);
        Texture2D t = Play.Screen("DrawDemo");
        Assert.Equal(300, t.width);
        Color indigo = TextureDraw.Palette16.Instance.indigo;
        // The test passes if at least one of the 300 × 300 pixels matches the palette's indigo.
        Assert.Contains(Enumerable.Range(0, 300 * 300), i => t.GetPixel(i % 300, i / 300) == indigo);
    }

    [Fact]
    public void Player2DMovesAndTurnsWithTheStick()
    {
        Host.Build("player2d");
        Play.Run("frames 1", "touch Joystick 500 300", "frames 5");
        // The first touch only places the floating stick, so five frames later the player has not
        // moved.
        Assert.Equal(Vector3.zero, Host.Object("Player").transform.position);
        Play.Run("touch Joystick 550 300", "frames 10");
        Transform t = Host.Object("Player").transform;
        // A 50 px push gives 0.5 deflection; 10 frames × 8 × 0.02 × 0.5 = 0.8 along x, turned to
        // face 270° about z.
        Assert.Equal(10 * 8f * 0.02f * 0.5f, t.position.x, 4);
        Assert.Equal(0, t.position.y, 4);
        Assert.Equal(270, t.rotation.eulerAngles.z, 2);
        Play.Run("release Joystick", "frames 5");
        // After release the position stays at 0.8, so the player stops with no drift.
        Assert.Equal(0.8f, t.position.x, 4);
    }

    [Fact]
    public void Player3DMovesAcrossTheGroundAndTurns()
    {
        Host.Build("player3d");
        Play.Run("frames 1", "touch Joystick 500 300", "touch Joystick 600 300", "frames 10");
        Transform t = Host.Object("Player").transform;
        // A 100 px push is full deflection: 10 × 8 × 0.02 = 1.6 along x, facing 90° about y.
        Assert.Equal(10 * 8f * 0.02f, t.position.x, 4);
        Assert.Equal(0, t.position.z, 4);
        Assert.Equal(90, t.rotation.eulerAngles.y, 2);
        Play.Run("release Joystick", "touch Joystick 500 300", "touch Joystick 500 350", "frames 10");
        // A new origin and a 50 px push along y moves 0.8 along z and turns to face 0° about y.
        Assert.Equal(10 * 8f * 0.02f * 0.5f, t.position.z, 4);
        Assert.Equal(0, t.rotation.eulerAngles.y, 2);
    }

    [Fact]
    public void JoysticksTurnTouchesIntoAVectorOfAtMostOne()
    {
        Host.Build("game");
        Play.Frames(1);
        var stick = Host.Object("Move - Fixed Joystick").GetComponent<Joystick>();
        Play.Run("touch Move - Fixed Joystick 200 150");
        // The expected values put the first touch at half deflection and cap farther touches at
        // magnitude one on either axis.
        Assert.Equal((0.5f, 0f), (stick.Horizontal, stick.Vertical));
        Play.Run("touch Move - Fixed Joystick 300 150");
        Assert.Equal((1f, 0f), (stick.Horizontal, stick.Vertical));
        Play.Run("touch Move - Fixed Joystick 150 0");
        Assert.Equal((0f, -1f), (stick.Horizontal, stick.Vertical));
        Play.Run("release Move - Fixed Joystick");
        Assert.Equal((0f, 0f), (stick.Horizontal, stick.Vertical));

        Host.Build("player2d");
        Play.Frames(1);
        var floating = Host.Object("Joystick").GetComponent<Joystick>();
        // The floating stick hides its background until touched, then centres it on the touch at
        // (400, 400).
        Assert.False(floating.background.gameObject.activeSelf);
        Play.Run("touch Joystick 400 400");
        Assert.True(floating.background.gameObject.activeSelf);
        Assert.Equal(new Vector3(400, 400, 0), floating.background.position);
        Play.Run("touch Joystick 450 400");
        Assert.Equal((0.5f, 0f), (floating.Horizontal, floating.Vertical));
        Play.Run("release Joystick");
        Assert.False(floating.background.gameObject.activeSelf);
        Assert.Equal((0f, 0f), (floating.Horizontal, floating.Vertical));
    }

    [Fact]
    public void PixelButtonDrawsItsLabelAndPulses()
    {
        Host.Build("game");
        Play.Frames(3);
        Texture2D label = Host.Object("PlayButton").GetComponent<Image>().sprite.texture;
        Assert.Equal(60, label.width);
        int lit = Enumerable.Range(0, 60 * 20).Count(i => label.GetPixel(i % 60, i / 60) == Color.white);
        Assert.True(lit > 20);
        // The label is drawn as white pixels into a 60 × 20 sprite, so the Text component is left
        // empty.
        Assert.Equal("", Host.Object("PlayButton Text").GetComponent<Text>().text);

        var button = Host.Object("BombButton").GetComponent<PixelButton>();
        Image image = Host.Object("BombButton").GetComponent<Image>();
        button.pulse = 1.5f;
        // Ten samples taken five frames apart must give more than five distinct colours while
        // pulse is set.
        var colours = Enumerable.Range(0, 10).Select(i => { Play.Frames(5); return image.color; }).Distinct().Count();
        Assert.True(colours > 5);
    }

    [Fact]
    public void HideControlMovesTheControlsAwayAndBack()
    {
        Host.Build("game");
        Play.Frames(1);
        var hide = Host.Object("HideControl").GetComponent<HideControl>();
        string[] controls = { "Move - Fixed Joystick", "Fire - Fixed Joystick", "BombButton" };
        hide.ShowHideUI(true);
        // Showing puts each control at z 0, and hiding moves it to z 2000.
        Assert.All(controls, c => Assert.Equal(0, Host.Object(c).transform.localPosition.z));
        hide.ShowHideUI(false);
        Assert.All(controls, c => Assert.Equal(2000, Host.Object(c).transform.localPosition.z));
    }
}
