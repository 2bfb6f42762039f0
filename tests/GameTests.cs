/*
 * Plays the game end to end through Host: each test builds the "game" scene, steps frames and
 * sends key, touch and click commands, then reads label text, object visibility, textures and the
 * game's static lists. Play wraps those commands, and its helpers wait out the pauses after a
 * start or restart. StartTests covers the title screen and the slow-frame fallback, PlayTests a
 * round from its start through game over. Because the game's state is static, each test begins by
 * rebuilding the scene or calling Play.NewGame, and a test that changes Time puts it back in
 * finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Drives the example's scenes through its own commands.</summary>
static class Play
{
    /// <summary>
    /// Sends each command in turn and joins whatever Host.Command returns for each, so a multi-step
    /// script reads as one string.
    /// </summary>
    public static string Run(params string[] commands) { return string.Concat(commands.Select(Host.Command)); }
    public static void Frames(int n) { Host.Command("frames " + n); }
    public static string Label(string name) { return Host.Label(name); }
    public static bool Shown(string name) { return Host.Object(name).activeSelf; }
    public static Texture2D Screen(string image) { return Host.Object(image).GetComponent<Image>().sprite.texture; }

    /// <summary>
    /// Console.Out is restored in finally, so a throwing action cannot leave later output captured.
    /// </summary>
    public static string Printed(Action action)
    {
        var output = new StringWriter();
        TextWriter old = Console.Out;
        Console.SetOut(output);
        try { action(); } finally { Console.SetOut(old); }
        return output.ToString();
    }

    /// <summary>
    /// Two frames let the title screen settle before PlayButton is clicked, and one more frame lets
    /// the round begin.
    /// </summary>
    public static void NewGame()
    {
        Host.Build("game");
        Frames(2);
        Run("click PlayButton");
        Frames(1);
    }

    /// <summary>Waits out the spawn pause after a new game, so enemies can be made.</summary>
    public static void PastBombTime() { Frames(25); }

    /// <summary>Waits until the player can be hit again after a (re)start.</summary>
    public static void PastGetReady()
    {
        while (GridWars.pe.move > 0) Frames(1);
    }

    /// <summary>The best score the leaderboard stand-in shows.</summary>
    public static long Leaderboard()
    {
        // For a printed line such as "Leaderboard board: 25\n", the part after ": " is "25\n",
        // which long.Parse accepts because trailing whitespace is allowed.
        return long.Parse(Printed(() => GooglePlayServices.Instance.ShowLeaderBoard()).Split(": ")[1]);
    }

    public static GridWars.nme1 PinwheelAt(float x, float y, int freeze = 0)
    {
        // The position is set again after Create so a test can rely on the enemy standing exactly
        // at (x, y).
        var e = GridWars.nme1.Create(x, y, freeze, 1);
        e.x = x;
        e.y = y;
        return e;
    }
}

public class StartTests
{
    [Fact]
    public void TitleShowsHiScoreAttractModeAndDrawsTheField()
    {
        // The high score is saved before the scene is built so the title can read it back as
        // "1234".
        PlayerPrefs.SetInt("hiscore", 1234);
        Host.Build("game");
        Play.Frames(50);
        Assert.True(Play.Shown("BTitle") && Play.Shown("PlayButton") && Play.Shown("SoundsButton") && Play.Shown("PrivacyButton"));
        Assert.Equal("1234", Play.Label("BScore"));
        Assert.Equal("Sounds Off", Play.Label("SoundsButton"));
        Assert.InRange(GridWars.nme1_list.Count, 1, 10);
        // On the title the move joystick sits at z 2000; NewGameStartsARound expects z 0 once play
        // starts.
        Assert.Equal(2000, Host.Object("Move - Fixed Joystick").transform.localPosition.z);

        Texture2D grid = Play.Screen("GridImage"), game = Play.Screen("GameImage");
        Color pink = TextureDraw.Palette16.Instance.pink;
        // Every coordinate of the 240 by 240 images: the grid image must hold some non-black pixel
        // and the game image some pixel in the palette's pink.
        var all = Enumerable.Range(0, 240).SelectMany(x => Enumerable.Range(0, 240).Select(y => (x, y))).ToList();
        Assert.Contains(all, p => grid.GetPixel(p.x, p.y) != Color.black);
        Assert.Contains(all, p => game.GetPixel(p.x, p.y) == pink);
    }

    [Fact]
    public void LowDetailWhenSlow()
    {
        Host.Build("game");
        Play.Frames(5);
        Assert.Equal(0, PixelRender.Instance.lowLOD);
        Assert.Equal("", Host.Object("BScore Text").GetComponent<Text>().text);
        // A 0.05 s frame is slower than the 0.02 s restored in finally, so the run below is
        // expected to switch to low detail and later tests see normal timing again.
        Time.unscaledDeltaTime = 0.05f;
        try {
            Play.Frames(20);
        } finally {
            Time.unscaledDeltaTime = 0.02f;
        }
        Assert.True(PixelRender.Instance.lowLOD > 0);
        // In low detail the score is expected to be mirrored into the BScore Text object, which
        // stayed empty at normal speed.
        Assert.Equal(Play.Label("BScore"), Host.Object("BScore Text").GetComponent<Text>().text);
    }
}

public class PlayTests
{
    [Fact]
    public void NewGameStartsARound()
    {
        Play.NewGame();
        Assert.Equal("0", Play.Label("BScore"));
        Assert.Equal("Lives:3", Play.Label("BLives"));
        Assert.Equal("Bombs:3", Play.Label("BBombs"));
        Assert.Equal("1x", Play.Label("BMult"));
        Assert.Equal("Get Ready", Play.Label("BMessage"));
        Assert.False(Play.Shown("BTitle") || Play.Shown("PlayButton") || Play.Shown("SoundsButton") || Play.Shown("PrivacyButton"));
        foreach (string control in new[] { "Move - Fixed Joystick", "Fire - Fixed Joystick", "BombButton" })
            Assert.Equal(0, Host.Object(control).transform.localPosition.z);
    }

    [Fact]
    public void KeysAndStickMoveTheShipInsideThePlayfield()
    {
        Play.NewGame();
        float x = GridWars.pe.x, y = GridWars.pe.y;
        Play.Run("key d", "frames 5", "keyup d", "key w", "frames 5", "keyup w");
        // Five frames with each key give 5 × 6.5 × 0.8 × 0.8 = 20.8 pixels of movement on each
        // axis.
        Assert.Equal(x + 5 * 6.5f * 0.8f * 0.8f, GridWars.pe.x, 0.01f);
        Assert.Equal(y + 5 * 6.5f * 0.8f * 0.8f, GridWars.pe.y, 0.01f);

        x = GridWars.pe.x;
        Play.Run("touch Move - Fixed Joystick 200 150", "frames 1");
        float half = GridWars.pe.x - x;
        Play.Run("touch Move - Fixed Joystick 300 150", "frames 1");
        float full = GridWars.pe.x - x - half;
        // Expected steps: half deflection moves 3.75 × 0.5 × 0.8 = 1.5 pixels in one frame, full
        // deflection 6.5 × 0.8 = 5.2.
        Assert.Equal(3.75f * 0.5f * 0.8f, half, 0.01f);
        Assert.Equal(6.5f * 0.8f, full, 0.01f);

        Play.Run("touch Move - Fixed Joystick 0 150", "key a", "frames 40");
        // Forty frames pushing left by stick and key are expected to stop the ship at x 8, and it
        // must stay there after both are released.
        Assert.Equal(8, GridWars.pe.x);
        Play.Run("release Move - Fixed Joystick", "keyup a", "frames 1");
        Assert.Equal(8, GridWars.pe.x);
    }

    [Fact]
    public void ShotsKillScoreAndRaiseTheMultiplier()
    {
        Play.NewGame();
        Play.PastBombTime();
        float x = GridWars.pe.x, y = GridWars.pe.y;
        // Twenty-five pinwheels are stacked 100 pixels right of the ship with a freeze of 100000,
        // so they stay in the line of fire.
        for (int i = 0; i < 25; i++) Play.PinwheelAt(x + 100, y, 100000);
        Play.Run("key right", "frames 1");
        // Every shot fired right must move right (dx above 9) with almost no vertical drift (|dy|
        // below 1).
        Assert.All(GridWars.shot_list, s => Assert.True(s.dx > 9 && Math.Abs(s.dy) < 1));
        Play.Frames(20);
        Assert.True(int.Parse(Play.Label("BScore")) >= 25);
        Assert.Contains(GridWars.nmeT_list, t => t.text == "+25");
        Assert.Contains(GridWars.part.partarray, p => p.active > 0);
        Assert.Contains(GridWars.gridpoint.grid.Cast<GridPoint>(), p => Math.Abs(p.x - p.ox) > 1);
        // Waits up to 100 frames for the multiplier to leave 1x, then expects exactly 2x.
        for (int i = 0; i < 100 && Play.Label("BMult") == "1x"; i++) Play.Frames(1);
        Assert.Equal("2x", Play.Label("BMult"));
        Assert.True(int.Parse(Play.Label("BScore")) >= 625);
    }

    /// <summary>
    /// Spawn is private, so it is reached by reflection and called with a single int argument.
    /// </summary>
    static readonly MethodInfo spawn = typeof(GridWars).GetMethod("Spawn", BindingFlags.NonPublic | BindingFlags.Static);

    [Fact]
    public void WavesSpawnMoreKindsAndGeneratorsAsTimePasses()
    {
        Play.NewGame();
        Play.Frames(40);
        Assert.NotEmpty(GridWars.nme1_list);
        Assert.Empty(GridWars.ge_list);

        // A generator of diamonds gives birth within its period; the early waves make none.
        var generator = GridWars.ge.Create(GridWars.pe.x + 300, GridWars.pe.y, 2, 60, 20, 0);
        // Up to 120 frames are allowed for the generator to produce its first diamond.
        for (int i = 0; i < 120 && GridWars.nme2_list.Count == 0; i++) Play.Frames(1);
        Assert.NotEmpty(GridWars.nme2_list);
        generator.Remove();
        Play.Frames(1);

        // One Spawn call with this argument is expected to make exactly one generator.
        spawn.Invoke(null, new object[] { 444 });
        Assert.Single(GridWars.ge_list);
        // The bomb clears the field and the 60 frames let it finish before the heavier spawns
        // below.
        Play.Run("click BombButton", "frames 1");
        Play.Frames(60);
        for (int i = 0; i < 40; i++) spawn.Invoke(null, new object[] { 9933 });
        var enemyType = typeof(GridWars).GetMethod("EnemyType", BindingFlags.NonPublic | BindingFlags.Static);
        // EnemyType is called 300 times and kind 9 must come up at least once among the results.
        Assert.Contains(9, Enumerable.Range(0, 300).Select(i => (int)enemyType.Invoke(null, new object[] { 9900 })));
        // Counts which of the nine enemy lists hold anything; at least four distinct kinds must be
        // present.
        int kinds = new System.Collections.IList[] { GridWars.nme_list, GridWars.nme1_list, GridWars.nme2_list, GridWars.nme3_list,
            GridWars.nme4_list, GridWars.nme5_list, GridWars.le_list, GridWars.nme6_list, GridWars.nme7_list }.Count(l => l.Count > 0);
        Assert.True(kinds >= 4);
    }

    [Fact]
    public void BlackHolesPullAndGrow()
    {
        Play.NewGame();
        Play.PastBombTime();
        float x = GridWars.pe.x + 200, y = GridWars.pe.y;
        var hole = GridWars.nme5.Create(x, y, 20, 0, 1);
        hole.x = x;
        hole.y = y;
        // Grow(1) makes the freshly created hole active, and its size is taken as the baseline for
        // growth.
        hole.Grow(1);
        Assert.True(hole.active);
        float size = hole.sz;
        Play.PinwheelAt(x + 5, y);
        Play.Frames(1);
        // After one frame, no pinwheel may remain within 20 pixels of the hole on either axis, and
        // the hole must have grown.
        Assert.DoesNotContain(GridWars.nme1_list, e => e.x > x - 20 && e.x < x + 20 && e.y > y - 20 && e.y < y + 20);
        Assert.True(hole.sz > size);
        // Indexes grid points by dividing pixel coordinates by 16; two cells right of the hole's
        // cell the point must be moving or already displaced toward it.
        GridPoint p = GridWars.gridpoint.grid[(int)x / 16 + 2, (int)y / 16];
        Assert.True(p.dx < 0 || p.x < p.ox);
    }

    [Fact]
    public void BombClearsTheFieldAndNoBombsShowStatistics()
    {
        Play.NewGame();
        Play.PastBombTime();
        for (int i = 0; i < 5; i++) Play.PinwheelAt(GridWars.pe.x + 100 + i * 30, GridWars.pe.y + 100);
        // A bomb must empty the pinwheel list, use one bomb and reset the multiplier to 1x.
        Play.Run("click BombButton", "frames 1");
        Assert.Empty(GridWars.nme1_list);
        Assert.Equal("Bombs:2", Play.Label("BBombs"));
        Assert.Equal("1x", Play.Label("BMult"));
        // Sixty-five frames pass before each further bomb, by space key and then by button, each
        // taking one more from the count.
        Play.Run("frames 65", "key space", "frames 2", "keyup space");
        Assert.Equal("Bombs:1", Play.Label("BBombs"));
        Play.Run("frames 65", "click BombButton", "frames 65");
        Assert.Equal("Bombs:0", Play.Label("BBombs"));
        // Eleven clicks with no bombs left are expected to replace the bomb count with a "Pixels:
        // " statistics line.
        for (int i = 0; i < 11; i++) Play.Run("click BombButton");
        Play.Frames(1);
        Assert.StartsWith("Pixels: ", Play.Label("BBombs"));
    }

    [Fact]
    public void ScoreThresholdDropsPowerUpsThatApplyWhenCollected()
    {
        Play.NewGame();
        Play.PastBombTime();
        // Forty kills far above the ship must cross a score threshold and drop at least one
        // power-up; the list is then cleared and 40 frames pass.
        for (int i = 0; i < 40; i++) GridWars.nme.Create(GridWars.pe.x, GridWars.pe.y + 200, 100000, 1).Kill(true);
        Assert.NotEmpty(GridWars.pu_list);
        GridWars.pu_list.Clear();
        Play.Frames(40);

        // A kind-4 power-up placed on the ship must be collected within two frames, adding a life
        // and a "+Life" floating text.
        GridWars.pu.Create(GridWars.pe.x, GridWars.pe.y, 4, 0);
        Play.Frames(2);
        Assert.Equal("Lives:4", Play.Label("BLives"));
        Assert.Contains(GridWars.nmeT_list, t => t.text == "+Life");
    }

    [Fact]
    public void DyingCostsALifeAndGameOverSavesAndReportsTheHiScore()
    {
        // The high score is reset so this game's 25 points are the new best.
        PlayerPrefs.SetInt("hiscore", 0);
        Play.NewGame();
        Play.PastGetReady();
        // The leaderboard is expected to show the larger of its previous best and this game's 25.
        long best = Math.Max(Play.Leaderboard(), 25);
        // Killing one pinwheel far from the ship is expected to score the 25 checked as the saved
        // high score.
        GridWars.nme1.Create(GridWars.pe.x, GridWars.pe.y + 200, 100000, 1).Kill(true);
        Play.PinwheelAt(GridWars.pe.x, GridWars.pe.y);
        Play.Frames(2);
        Assert.Equal("Lives:2", Play.Label("BLives"));
        Assert.Contains(GridWars.part.partarray, p => p.active > 0);
        // The message is expected to be blank after 140 frames and "Get Ready" again 11 frames
        // later.
        Play.Frames(140);
        Assert.Equal("", Play.Label("BMessage"));
        Play.Frames(11);
        Assert.Equal("Get Ready", Play.Label("BMessage"));

        // Each pass waits until the ship can be hit, then drops a pinwheel on it, until the last
        // life is gone.
        while (!GridWars.gameover) {
            Play.PastGetReady();
            Play.PinwheelAt(GridWars.pe.x, GridWars.pe.y);
            Play.Frames(1);
        }
        var generator = GridWars.ge.Create(GridWars.pe.x + 200, GridWars.pe.y, 1, 100, 0, 100000);
        generator.Remove();
        Play.Frames(1);
        // A generator made and removed after game over must appear exactly once in entity pool 1.
        Assert.Single(GridWars.entity.GetEntityPool(1), e => e == generator);
        Play.Frames(160);
        Assert.Equal("Lives:0", Play.Label("BLives"));
        // The game-over message ends in a space, and PrivacyButton is relabelled to open the
        // leaderboard.
        Assert.Equal("Game Over ", Play.Label("BMessage"));
        Assert.True(Play.Shown("PlayButton") && Play.Shown("SoundsButton") && Play.Shown("PrivacyButton"));
        Assert.Equal(25, PlayerPrefs.GetInt("hiscore", 0));
        Assert.Equal("Leaderboard", Play.Label("PrivacyButton"));
        Assert.Equal("Leaderboard YOUR_LEADERBOARD_ID: " + best + "\n", Play.Printed(() => Play.Run("click PrivacyButton")));

        // A fresh scene must read the saved high score back for the title.
        Host.Build("game");
        Play.Frames(2);
        Assert.Equal("25", Play.Label("BScore"));
    }

    [Fact]
    public void PPausesAndResumesPlay()
    {
        Play.NewGame();
        Play.PastBombTime();
        var e = Play.PinwheelAt(GridWars.pe.x + 150, GridWars.pe.y);
        // P toggles pause; with d held for 10 frames neither the ship nor the enemy may move until
        // P is pressed again.
        Play.Run("key p", "frames 1", "keyup p", "key d");
        float x = GridWars.pe.x, ex = e.x;
        Play.Frames(10);
        Assert.Equal(x, GridWars.pe.x);
        Assert.Equal(ex, e.x);
        Play.Run("key p", "frames 10");
        // After resuming, 10 frames with d held must move the ship more than 10 pixels.
        Assert.True(GridWars.pe.x > x + 10);
        Assert.NotEqual(ex, e.x);
    }
}
