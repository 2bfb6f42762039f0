/*
 * Runs a Unity arena shooter on a fixed step. FixedUpdate advances the frame counter gcount, lets
 * Spawn queue enemy waves through CreateEnemy, updates the player first and then every per-type
 * entity list, and hands entities flagged for removal to CollectTrash. CollectTrash returns them
 * to their pools only after all updates, so the index loops never see a list shrink. Nearly all
 * game state is static (player position px/py, score, lives, bombs, upgrade timers, speed
 * multipliers), and the nested entity classes reach the lists and subsystems through static
 * accessors that go through the singleton set in Awake. Each enemy Create moves its spawn point
 * clear of the player, takes a pooled or new instance and adds it to its list; its Update moves
 * it, steers it toward the player or black holes, and calls KillPlayer on contact. Shots test
 * every list, enemy Kill methods feed score.IncScore, and IncScore raises the multiplier and drops
 * power-ups, lives and bombs at score thresholds.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using Palette16 = TextureDraw.Palette16;

public class GridWars : MonoBehaviour
{
    /// <summary>
    /// When true and a rewarded placement is ready, NewGame shows a video first and starts the game
    /// from the ad callback instead of directly.
    /// </summary>
    public bool enableAds = false;

#region firstport
    /// <summary>
    /// While true, FixedUpdate runs only the attract-mode block and returns before any gameplay,
    /// and the HUD shows the saved hi score. NewGame clears it.
    /// </summary>
    public bool showTitle = true;
    public bool showChaosPixels = true;
    public float vectorScale = 0.3f;
    /// <summary>
    /// Written only through SetText; this class never counts textTime down itself.
    /// </summary>
    public static string text = "";
    public static float textTime = 0;
    /// <summary>
    /// Per-step time multiplier that every movement and timer in the entity classes multiplies by.
    /// FixedUpdate resets it to 1, shrinks it when the fixed step is shorter than 1/60 s, then
    /// multiplies it by 0.8 before entities update, so entities normally move at 0.8 of a nominal
    /// step.
    /// </summary>
    static float speedScale = 1f;

    static string g_v_num = "5.4";
    static bool cheat = false;
    static bool nokillme = false;
    static bool valid = true;

    static float mxaim = 0;
    static float myaim = 0;
    /// <summary>
    /// Exposes the integer step counter that drives spawning and enemy variety.
    /// </summary>
    public int GameTime {
        get {
            return gcount;
        }
    }


    public bool paused = false;
    /// <summary>
    /// Hi score kept in PlayerPrefs; compared with hiscore on each game-over step and written back
    /// when beaten.
    /// </summary>
    int hiScoreSaved = 0;

    static Color clr_square { get { return Color.magenta; } }
    static Color clr_pin { get { return Palette16.Instance.pink; } }
    static Color clr_diamond { get { return Palette16.Instance.green; } }
    static Color clr_cube { get { return Palette16.Instance.orange; } }
    /// <summary>
    /// Built from byte values divided by 255, since Unity Color components run from 0 to 1.
    /// </summary>
    static Color clrPurple = new Color(165f / 255f, 112f / 255f, 255f / 255f);
    static Color clr_seeker { get { return clrPurple; } }
    static Color clr_butter { get { return Palette16.Instance.indigo; } }
    static Color clr_sun { get { return Palette16.Instance.red; } }
    static Color clr_clone { get { return Palette16.Instance.red; } }
    static Color clr_snake { get { return Palette16.Instance.red; } }
    static Color clr_tail { get { return Palette16.Instance.indigo; } }
    static Color clr_triangle { get { return Palette16.Instance.blue; } }

    static Color clr_player { get { return Palette16.Instance.blue; } }
    static Color clr_shot { get { return Palette16.Instance.yellow; } }
    static Color clr_shot1 { get { return Palette16.Instance.red; } }
    static Color clr_shot2 { get { return Palette16.Instance.red; } }
    static Color clr_bomb { get { return Palette16.Instance.yellow; } }
    static Color clr_score { get { return Palette16.Instance.lightGray; } }
    static Color clr_powerup { get { return Palette16.Instance.yellow; } }
    static Color clr_trail { get { return Palette16.Instance.yellow; } }

    /// <summary>
    /// Player position in playfield units. player.Update writes it, FollowPlayer copies it into
    /// pe.x/pe.y, and every enemy reads it directly for chasing, spawning and contact tests.
    /// CenterPlayer replaces this starting value with the playfield centre.
    /// </summary>
    static float px = 512, py = 384;

    static int pr = 0;
    /// <summary>
    /// Counts down by speedScale each step in player.Update; KillPlayer refuses to kill while it is
    /// above zero.
    /// </summary>
    static float player_shield = 0;
    static int pscore = 0;
    /// <summary>
    /// Set per difficulty in ResetGame; timed power-ups last 20 * upgradetime steps, for example
    /// 360 steps at difficulty 1.
    /// </summary>
    static int upgradetime = 20;

    /// <summary>
    /// Parent GameObject for every entity sprite, found lazily on the first entity Draw.
    /// </summary>
    static GameObject entities = null;
    /// <summary>
    /// Set in Awake; every static list, pool and subsystem accessor dereferences it, so nothing may
    /// touch them before Awake has run.
    /// </summary>
    static GridWars instance = null;

    static float oldmx = 0, oldmy = 0;

    /// <summary>
    /// Set by KillPlayer when the last life is lost; stops spawning and normal updates and switches
    /// FixedUpdate to the attract-mode block.
    /// </summary>
    public static bool gameover = false;
    /// <summary>
    /// Latched by KillPlayer so a second contact in the same death cannot count twice;
    /// player.Update clears it only while the game is live and unpaused.
    /// </summary>
    static bool dying = false;
    /// <summary>
    /// Score at which the next power-up drops. ResetMultiplier rounds it to a multiple of 5000 and
    /// IncScore advances it after each drop.
    /// </summary>
    static int powerupscore = 1;
    /// <summary>
    /// Next multiple of EXTRALIFE (for lives) or EXTRABOMB (for bombs) that triggers a bonus drop
    /// in IncScore.
    /// </summary>
    static int extralifecount = 1;
    static int extrabombcount = 1;
    static int lowesthiscore, hiscore;
    /// <summary>
    /// gcount is the whole-number step counter used by Spawn and Grow; gt is its fractional
    /// accumulator, advanced by speedScale each step and truncated into gcount.
    /// </summary>
    static int gcount;
    static float gt;
    /// <summary>
    /// While positive, CreateEnemy returns at once and large nme3 do not split. ResetGame sets it
    /// to 20, a super bomb to 60, and attract mode forces it to 0; FixedUpdate lowers it by
    /// speedScale each step.
    /// </summary>
    static float bombtime = 30;

    /// <summary>
    /// Number of forward barrels, 1 to 4; Shoot uses its parity and size to pick the spread
    /// pattern.
    /// </summary>
    static int numshots = 1;

    static bool playgame = false;

    PixelRender _pr;
    Particles _part;
    Grid _gridpoint;
    player _pe;

    PixelButton bScore;
    PixelButton bLives;
    PixelButton bMult;
    PixelButton bBombs;
    PixelButton bPrivacy;

    Camera camera;

    /// <summary>
    /// Difficulty 0 to 2. It indexes the score tables' second dimension and selects the speed and
    /// stock settings in ResetGame.
    /// </summary>
    static int startingdifficulty = 1;
    static int laststartingdifficulty = 1;

    static int numplayers = 3;
    static int numbombs = 3;

    /// <summary>
    /// Score steps: a life power-up every 100000 points, a bomb every 150000, and a base spacing of
    /// 2500 for regular power-ups.
    /// </summary>
    static int EXTRALIFE = 100000;
    static int POWERUP = 2500;
    static int EXTRABOMB = 150000;

    /// <summary>
    /// Frames until the player may fire again; Shoot counts it down by speedScale and refills it
    /// after each volley.
    /// </summary>
    static float shottimer = 0;
    /// <summary>
    /// Remaining steps of the rear cannon, side cannons, piercing shots and bouncing shots; each is
    /// granted by a power-up and counted down in UpdateTimedUpgrades.
    /// </summary>
    static float shot_back = 0;
    static float shot_side = 0;
    public static float supershots = 0, bouncyshots = 0;
    static float shotspeed = 3;
    static float MAXPLAYERSPEED = 6.5f;

    static int killcount = 0, multiplier = 1;
    /// <summary>
    /// Kill counts needed to leave each multiplier level: 25 kills move 1x to 2x, 100 more-counted
    /// kills move 2x to 3x, and so on up to 10x.
    /// </summary>
    static int[] multiplieramount = new int[] { 25, 100, 200, 400, 800, 1600, 2500, 3500, 5000, 5500 };

    //these speeds are a bit scaled down
    static float speed_nmeT = 1f,
        speed_nme = 1f,
        speed_nme1 = 1f,
        speed_nme2 = 1f,
        speed_nme3 = 1f,
        speed_nme4 = 1f,
        speed_nme5 = 1f,
        speed_nme6 = 1f,
        speed_nme7 = 1f,
        speed_nme8 = 1f,
        speed_le = 1f;

    /// <summary>
    /// Four independent burst spawners. sp_x is the enemy kind, sp_t the remaining ticks and sp_c
    /// the corner code passed to CreateEnemy; Spawn arms them and then counts them down.
    /// </summary>
    static int sp_x = 0, sp_t = 0, sp_c = 0;
    static int sp_x2 = 0, sp_t2 = 0, sp_c2 = 0;
    static int sp_x3 = 0, sp_t3 = 0, sp_c3 = 0;
    static int sp_x4 = 0, sp_t4 = 0, sp_c4 = 0;

    static bool debug = false;

    static int SCREENW = 1024, SCREENH = 768;
    /// <summary>
    /// Playfield size in world units; entities bounce off its edges and the camera target is
    /// clamped inside it.
    /// </summary>
    static int PLAYFIELDW = 768, PLAYFIELDH = 576;
    static int gxoff, gyoff;

    /// <summary>
    /// Seconds left in the death sequence; while positive, spawning stops and KillPlayer and bombs
    /// are refused.
    /// </summary>
    static float dieTime = 0;

    /// <summary>
    /// Score tables indexed by rank (0 is best, 9 is the lowest kept) and difficulty.
    /// </summary>
    static int[,] scores = new int[11, 3];

    static string[,] playtimes = new string[11, 3];
    static string[,] names = new string[11, 3];
    static string[,] scoresetting = new string[11, 3];

    static int[,] checksum = new int[11, 3];

    static int tcounter = 0;

    static int messtime = 0;
    static string mess;
    static int mlen;

    static float[] circ = new float[36];

    static FastRandom random = FastRandom.Instance;

    /// <summary>
    /// Overwritten in InitSounds from the "sounds" preference, which reads as off when the key was
    /// never saved.
    /// </summary>
    public static bool enableSounds = true;

    const string placementId = "rewardedVideo"; // IDs set in Unity dashboard. Optional: supports multiple placements.
    const string gameId = "UNITY_ADS_GAME_ID";

    private AudioSource[] audioSources;

    /// <summary>
    /// Recycled entities, one list per pool number; GetEntityPool maps pool numbers 0 to 6 onto
    /// these, and CreateFromPool searches them by exact type.
    /// </summary>
    List<entity> _entityPoolT = new List<entity>();
    List<entity> _entityPool1 = new List<entity>();
    List<entity> _entityPool2 = new List<entity>();
    List<entity> _entityPool3 = new List<entity>();
    List<entity> _entityPool4 = new List<entity>();
    List<entity> _entityPool5 = new List<entity>();
    List<entity> _entityPool6 = new List<entity>();

    /// <summary>
    /// Live entities per type. UpdateAll iterates them by index and Destroy removes an entity from
    /// the matching list.
    /// </summary>
    List<nmeT> _nmeT_list = new List<nmeT>();
    List<shot> _shot_list = new List<shot>();
    List<nme> _nme_list = new List<nme>();
    List<nme1> _nme1_list = new List<nme1>();
    List<nme2> _nme2_list = new List<nme2>();
    List<nme3> _nme3_list = new List<nme3>();
    List<nme4> _nme4_list = new List<nme4>();
    List<nme5> _nme5_list = new List<nme5>();
    List<nme6> _nme6_list = new List<nme6>();
    List<nme7> _nme7_list = new List<nme7>();
    List<nme8> _nme8_list = new List<nme8>();
    List<ge> _ge_list = new List<ge>();
    List<le> _le_list = new List<le>();
    List<pu> _pu_list = new List<pu>();
#endregion
    /// <summary>
    /// Exponentially smoothed frame time used by UpdateStats for the fps reading.
    /// </summary>
    float deltaTime = 0.0f;
    public float fps = 0;
    /// <summary>
    /// Counts bomb presses made with no bombs left; above 10 the HUD switches to debug readouts
    /// until a bomb is actually available.
    /// </summary>
    int fpsHack = 0;

    /// <summary>
    /// These accessors all go through Instance, so they throw if used before Awake has set the
    /// singleton.
    /// </summary>
    static List<entity> entityPoolT
    {
        get { return Instance._entityPoolT; }
    }

    static List<entity> entityPool1
    {
        get { return Instance._entityPool1; }
    }

    static List<entity> entityPool2
    {
        get { return Instance._entityPool2; }
    }

    static List<entity> entityPool3
    {
        get { return Instance._entityPool3; }
    }

    static List<entity> entityPool4
    {
        get { return Instance._entityPool4; }
    }

    static List<entity> entityPool5
    {
        get { return Instance._entityPool5; }
    }

    static List<entity> entityPool6
    {
        get { return Instance._entityPool6; }
    }

    public static Particles part
    {
        get { return Instance._part; }
    }

    public static Grid gridpoint
    {
        get { return Instance._gridpoint; }
    }

    public static player pe
    {
        get { return Instance._pe; }
    }

    public static GridWars Instance
    {
        get { return instance; }
    }

    public static List<nmeT> nmeT_list
    {
        get { return Instance._nmeT_list; }
    }

    public static List<shot> shot_list
    {
        get { return Instance._shot_list; }
    }

    public static List<nme> nme_list
    {
        get { return Instance._nme_list; }
    }

    public static List<nme1> nme1_list
    {
        get { return Instance._nme1_list; }
    }

    public static List<nme2> nme2_list
    {
        get { return Instance._nme2_list; }
    }

    public static List<nme3> nme3_list
    {
        get { return Instance._nme3_list; }
    }

    public static List<nme4> nme4_list
    {
        get { return Instance._nme4_list; }
    }

    public static List<nme5> nme5_list
    {
        get { return Instance._nme5_list; }
    }

    public static List<nme6> nme6_list
    { 
        get { return Instance._nme6_list; }
    }

    public static List<nme7> nme7_list
    {
        get { return Instance._nme7_list; }
    }

    public static List<nme8> nme8_list
    {
        get { return Instance._nme8_list; }
    }

    public static List<ge> ge_list
    {
        get { return Instance._ge_list; }
    }

    public static List<le> le_list
    {
        get { return Instance._le_list; }
    }

    public static List<pu> pu_list
    {
        get { return Instance._pu_list; }
    }

    /// <summary>
    /// Marks every entity of every list for removal. Remove ignores entities flagged killer, so the
    /// enemy that just killed the player survives unless includeKiller first clears the flag.
    /// Entities are only flagged here; Destroy happens later in CollectTrash.
    /// </summary>
    private static void RemoveAll(bool includeKiller = false)
    {
        foreach (var e in nmeT_list) e.Remove();
        foreach (var e in nme_list) { if (includeKiller) e.killer = false; e.Remove(); }
        foreach (var e in nme1_list) { if (includeKiller) e.killer = false; e.Remove(); }
        foreach (var e in nme2_list) { if (includeKiller) e.killer = false; e.Remove(); }
        foreach (var e in nme3_list) { if (includeKiller) e.killer = false; e.Remove(); }
        foreach (var e in nme4_list) { if (includeKiller) e.killer = false; e.Remove(); }
        foreach (var e in nme5_list) { if (includeKiller) e.killer = false; e.Remove(); }
        foreach (var e in nme6_list) { if (includeKiller) e.killer = false; e.Remove(); }
        foreach (var e in nme7_list) { if (includeKiller) e.killer = false; e.Remove(); }
        foreach (var e in nme8_list) { if (includeKiller) e.killer = false; e.Remove(); }
        foreach (var e in ge_list) { if (includeKiller) e.killer = false; e.Remove(); }
        foreach (var e in le_list) { if (includeKiller) e.killer = false; e.Remove(); }
        foreach (var e in pu_list) { if (includeKiller) e.killer = false; e.Remove(); }
        foreach (var e in shot_list) { if (includeKiller) e.killer = false; e.Remove(); }
    }

    /// <summary>
    /// Creates the player and initialises the grid and particle singletons before the renderer and
    /// sounds are looked up. ResetGame and CenterPlayer depend on these objects existing, which is
    /// why Start calls this first.
    /// </summary>
    private void InitSubSystems()
    {
        _pe = player.Create();

        _gridpoint = Grid.Instance;
        gridpoint.PLAYFIELDW = PLAYFIELDW;
        gridpoint.PLAYFIELDH = PLAYFIELDH;
        gridpoint.Init(0, 0);

        _part = Particles.Instance;
        part.Init();

        // If no "DrawCanvas" object exists, Find returns null and the chained call throws; the
        // catch leaves _pr null, which makes FixedUpdate fall back to DrawAll.
        try {
            _pr = GameObject.Find("DrawCanvas").GetComponentInChildren<PixelRender>();
        } catch {
            _pr = null;
        }

        InitSounds();
    }

    /// <summary>
    /// Sets the singleton before any Start runs, so other components can use the static accessors
    /// from their own Start.
    /// </summary>
    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Loads the saved hi score, finds the camera, builds subsystems, resets game state and snaps
    /// the camera onto the centred player. The order matters because ResetGame and CenterPlayer use
    /// the player and particle objects made in InitSubSystems.
    /// </summary>
    void Start()
    {
        Advertisement.Initialize(gameId, false);
        hiScoreSaved = PlayerPrefs.GetInt("hiscore", 0);
        camera = GameObject.Find("Main Camera").GetComponent<Camera>();
        InitSubSystems();
        ResetGame();
        CenterPlayer();
        FollowPlayer(true);
    }

    /// <summary>
    /// Copies the authoritative px/py into the player entity, then moves the camera toward the
    /// player with the target clamped 15% of the playfield width from each edge. With a 768-wide
    /// field that margin is 115.2, so the camera target x stays between 115.2 and 652.8.
    /// </summary>
    void FollowPlayer(bool noLerp = false)
    {
        float delta = Time.deltaTime;
        pe.x = px;
        pe.y = py;
        float r = PLAYFIELDW * 0.15f;
        float x = pe.x;
        float y = pe.y;
        if (x < r) x = r;
        if (x > PLAYFIELDW - r) x = PLAYFIELDW - r;
        if (y < r) y = r;
        if (y > PLAYFIELDH - r) y = PLAYFIELDH - r;
        // Lerp at 4 * deltaTime closes that share of the gap each call, giving a lagging follow;
        // noLerp then overrides it with a direct snap.
        camera.transform.position = Vector3.Lerp(camera.transform.position, new Vector3(x, y, -10), 4f * delta);
        if (noLerp) camera.transform.position = new Vector3(x, y, -10);
    }

    /// <summary>
    /// Pause is toggled here because GetKeyDown is reset per rendered frame; FixedUpdate can run
    /// zero or several times per frame and could miss or repeat the press.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown("p")) paused = !paused;
    }

    /// <summary>
    /// The main game step. Order: HUD and level-of-detail update, attract mode, early return when
    /// paused or on the title, death timer, step counter, spawning, entity updates, black-hole
    /// particle steering, camera, particles and grid, then the deferred destroy pass and optional
    /// fallback drawing.
    /// </summary>
    void FixedUpdate()
    {
        UpdateStats();
        // The detail level decays by one each step and gains one on each step whose smoothed fps
        // is between 0 and 48; any value above 40 jumps to 80.
        if (PixelRender.Instance.lowLOD > 0) PixelRender.Instance.lowLOD--;
        if(fps > 0 && fps < 48) {
            PixelRender.Instance.lowLOD++;
            if(PixelRender.Instance.lowLOD > 40) PixelRender.Instance.lowLOD = 80;
        }

        speedScale = 1;

        // Attract mode: keeps up to ten pinwheels roaming behind the title or game-over screen.
        // bombtime is forced to 0 so CreateEnemy is not blocked, and sound is muted only around
        // the creation call.
        if (showTitle || gameover) {
            if (!paused) {
                bombtime = 0;
                var enableSoundsCached = enableSounds;
                enableSounds = false;
                if (nme1_list.Count < 10) CreateEnemy(0, 30, 0, 100);
                enableSounds = enableSoundsCached;
                UpdateAll();
            }

            part.Update(0);
            gridpoint.Update();
        }
        // During game over, execution continues past this check so the death timer, particles and
        // grid keep running.
        if (paused || showTitle) return;

        // Inside FixedUpdate, Unity's deltaTime is the fixed step. A step shorter than 1/60 s
        // scales speedScale down in proportion, for example 0.01 s gives 0.6, so motion per second
        // stays the same.
        float deltaT = Time.deltaTime;
        float thresholdT = 1f / 60f;
        if (thresholdT > deltaT)
            speedScale *= deltaT / thresholdT;

        
        // When the death timer runs out, everything is cleared including the killer, the player is
        // recentred, and GetReady restarts play with its 60-step protection unless the game has
        // ended.
        if (dieTime > 0) {
            dieTime -= deltaT;
            if (dieTime <= 0) {
                RemoveAll(true);
                CenterPlayer();
                part.ResetAll();
                if (!gameover) GetReady();
            }
        }

        // Keeps the accumulator from falling behind if gcount was raised elsewhere, for example by
        // ResetGame.
        if (gt < gcount) gt = gcount;
        gt += 1 * speedScale;
        gcount = (int)gt;
        bombtime -= 1 * speedScale;

        // Spawn sees the truncated counter, so when speedScale is below 1 the same count can reach
        // it on several consecutive steps.
        if (!gameover && dieTime <= 0)
            Spawn(gcount);

        // Applied after the counter and timers advance, so only entity motion and the grid use the
        // reduced rate; the grid gets 0.8 of that again.
        speedScale *= 0.8f;
        if (!gameover) UpdateAll();
        BlackHoleParticles();
        FollowPlayer();
        gridpoint.speedScale = speedScale * 0.8f;
        part.Update(0);
        gridpoint.Update();
        // Runs after all updates so removals never happen while UpdateAll is walking a list by
        // index.
        CollectTrash();

        // Without a PixelRender component the sprites are drawn here through GameObjects;
        // otherwise this class leaves drawing to that component.
        if (_pr == null)
            DrawAll();
    }

    /// <summary>
    /// Entities whose remove flag was seen during UpdateAll; emptied each step by CollectTrash.
    /// </summary>
    List<entity> trashBin = new List<entity>();
    /// <summary>
    /// Destroy hides or frees each entity's GameObject, returns it to its pool and unlinks it from
    /// its type list; clearing the bin afterwards keeps entities from being destroyed twice.
    /// </summary>
    void CollectTrash()
    {
        foreach (var entity in trashBin) {
            entity.Destroy();
        }
        trashBin.Clear();
    }

    #region Entities
    /// <summary>
    /// The player updates first so every enemy in the same step sees the new px/py. Each list is
    /// walked by index and any entity already or newly flagged for removal is queued for
    /// CollectTrash. Entities created during the loop are appended and still updated in this pass
    /// because Count is read each iteration.
    /// </summary>
    void UpdateAll()
    {
        pe.Update();
        for (int i=0; i< nmeT_list.Count; i++) { var e = nmeT_list[i]; if (!e.remove) e.Update(); if (e.remove) trashBin.Add(e); }
        for (int i = 0; i < nme_list.Count; i++) { var e = nme_list[i]; if (!e.remove) e.Update(); if (e.remove) trashBin.Add(e); }
        for (int i = 0; i < nme1_list.Count; i++) { var e = nme1_list[i]; if (!e.remove) e.Update(); if (e.remove) trashBin.Add(e); }
        for (int i = 0; i < nme2_list.Count; i++) { var e = nme2_list[i]; if (!e.remove) e.Update(); if (e.remove) trashBin.Add(e); }
        for (int i = 0; i < nme3_list.Count; i++) { var e = nme3_list[i]; if (!e.remove) e.Update(); if (e.remove) trashBin.Add(e); }
        for (int i = 0; i < nme4_list.Count; i++) { var e = nme4_list[i]; if (!e.remove) e.Update(); if (e.remove) trashBin.Add(e);  }
        for (int i = 0; i < nme5_list.Count; i++) { var e = nme5_list[i]; if (!e.remove) e.Update(); if (e.remove) trashBin.Add(e);  }
        for (int i = 0; i < nme6_list.Count; i++) { var e = nme6_list[i]; if (!e.remove) e.Update(); if (e.remove) trashBin.Add(e);  }
        for (int i = 0; i < nme7_list.Count; i++) { var e = nme7_list[i]; if (!e.remove) e.Update(); if (e.remove) trashBin.Add(e);  }
        for (int i = 0; i < nme8_list.Count; i++) { var e = nme8_list[i]; if (!e.remove) e.Update(); if (e.remove) trashBin.Add(e);  }
        for (int i = 0; i < ge_list.Count; i++) { var e = ge_list[i]; if (!e.remove) e.Update(); if (e.remove) trashBin.Add(e);  }
        for (int i = 0; i < le_list.Count; i++) { var e = le_list[i]; if (!e.remove) e.Update(); if (e.remove) trashBin.Add(e);  }
        for (int i = 0; i < pu_list.Count; i++) { var e = pu_list[i]; if (!e.remove) e.Update(); if (e.remove) trashBin.Add(e);  }
        for (int i = 0; i < shot_list.Count; i++) { var e = shot_list[i]; if (!e.remove) e.Update(); if (e.remove) trashBin.Add(e);  }
    }

    /// <summary>
    /// Fallback renderer: grid, then particles, then each enemy list, power-ups and shots, with the
    /// player last so it stays on top. Floating score text is not drawn here.
    /// </summary>
    void DrawAll()
    {
        gridpoint.Draw();
        for (int i = 0; i < part.numparticles; i++) {
            part.partarray[i].Draw();
        }
        foreach (var e in nme_list) e.Draw();
        foreach (var e in nme1_list) e.Draw();
        foreach (var e in nme2_list) e.Draw();
        foreach (var e in nme3_list) e.Draw();
        foreach (var e in nme4_list) e.Draw();
        foreach (var e in nme5_list) e.Draw();
        foreach (var e in nme6_list) e.Draw();
        foreach (var e in nme7_list) e.Draw();
        foreach (var e in nme8_list) e.Draw();
        foreach (var e in ge_list) e.Draw();
        foreach (var e in le_list) e.Draw();
        foreach (var e in pu_list) e.Draw();
        foreach (var e in shot_list) e.Draw();
        pe.Draw();
    }

    /// <summary>
    /// Used by the super bomb with killFirst true: each entity's own Kill(false) runs, giving
    /// explosions but no points, and black holes and generators drop straight to size 0. Types
    /// whose Kill(bool) does nothing are left alone in that mode. With killFirst false, entities
    /// are only flagged through Remove.
    /// </summary>
    public static void DestroyAll(bool killFirst = false)
    {
        foreach (var e in nme_list) { if (killFirst) { e.Kill(false); } else e.Remove(); }
        foreach (var e in nme1_list) { if (killFirst) { e.Kill(false); } else e.Remove(); }
        foreach (var e in nme2_list) { if (killFirst) { e.Kill(false); } else e.Remove(); }
        foreach (var e in nme3_list) { if (killFirst) { e.Kill(false); } else e.Remove(); }
        foreach (var e in nme4_list) { if (killFirst) { e.Kill(false); } else e.Remove(); }
        foreach (var e in nme5_list) { if (killFirst) { e.Kill(false); } else e.Remove(); }
        foreach (var e in nme6_list) { if (killFirst) { e.Kill(false); } else e.Remove(); }
        foreach (var e in nme7_list) { if (killFirst) { e.Kill(false); } else e.Remove(); }
        foreach (var e in nme8_list) { if (killFirst) { e.Kill(false); } else e.Remove(); }
        foreach (var e in ge_list) { if (killFirst) { e.Kill(false); } else e.Remove(); }
        foreach (var e in le_list) { if (killFirst) { e.Kill(false); } else e.Remove(); }
        foreach (var e in pu_list) { if (killFirst) { e.Kill(false); } else e.Remove(); }
        foreach (var e in shot_list) { if (killFirst) { e.Kill(false); } else e.Remove(); }
    }


    /// <summary>
    /// Builds the sound table in the same order as SoundFx, because PlaySound indexes it by casting
    /// the enum value; several effects share one AudioSource. Find throws here if any named scene
    /// object is missing.
    /// </summary>
    void InitSounds()
    {
        var audioSources = new List<AudioSource>();
        audioSources.Add(GameObject.Find("shoot1").GetComponent<AudioSource>());

        audioSources.Add(GameObject.Find("bomb").GetComponent<AudioSource>());

        audioSources.Add(GameObject.Find("bomb").GetComponent<AudioSource>());

        audioSources.Add(GameObject.Find("powerup").GetComponent<AudioSource>());

        audioSources.Add(GameObject.Find("hit").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("spawn").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("hit").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("hit").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("spawn").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("hit").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("hit").GetComponent<AudioSource>());

        audioSources.Add(GameObject.Find("bomb").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("spawn5").GetComponent<AudioSource>()); //grow
        audioSources.Add(GameObject.Find("bomb").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("hit").GetComponent<AudioSource>());

        audioSources.Add(GameObject.Find("spawn").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("spawn1").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("spawn2").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("spawn3").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("spawn4").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("spawn5").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("spawn6").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("spawn7").GetComponent<AudioSource>());
        audioSources.Add(GameObject.Find("spawn8").GetComponent<AudioSource>());

        audioSources.Add(null);
        audioSources.Add(null);
        audioSources.Add(null);
        // Null entries are tolerated by PlaySound, which skips them.
        this.audioSources = audioSources.ToArray();

        enableSounds = PlayerPrefs.GetInt("sounds", 0) != 0;
    }

    /// <summary>
    /// Order defines the index into audioSources; inserting or reordering a member requires the
    /// same change in InitSounds.
    /// </summary>
    enum SoundFx
    {
        shot_born_snd,
        super_bomb_snd,
        player_hit_snd,
        pu_collect_snd,
        quarkhitsound,
        ge_born_snd,
        ge_hit_snd,
        ge_killed_snd,
        le_born_snd,
        le_hit_snd,
        le_killed_snd,
        nme5_explode_snd,
        nme5_grow_snd,
        nme5_killed_snd,
        nme5_shrink_snd,
        nme_born_snd,
        nme1_born_snd,
        nme2_born_snd,
        nme3_born_snd,
        nme4_born_snd,
        nme5_born_snd,
        nme6_born_snd,
        nme7_born_snd,
        nme8_born_snd
    }

    /// <summary>
    /// Does nothing when sound is off or the slot is empty; otherwise sets the source's volume and
    /// restarts it, so a new call cuts off the same sound still playing.
    /// </summary>
    static void PlaySound(SoundFx src, float freq = 1.0f, float pan = 1.0f, float vol = 1.0f)
    {
        if (!enableSounds) return;

        var source = Instance.audioSources[(int)src];
        if (source == null) return;

        source.volume = vol;
        source.Play();
    }

    //enemy types
    static int EnemyType(int cnt)
    {
        // Picks an enemy kind from the step count: every 1100 steps unlocks one more kind, up to
        // kind 7 at 7700 steps; from 8800 steps kinds 0 to 9 are all possible. For example cnt
        // 3500 gives ct 3 and a random kind from 0 to 3.
        int kind = 0;
        var ct = cnt / 1100;
        if (ct > 8) ct = 8;
        switch (ct) {
            case 0:
                kind = 0;
                break;
            case 1:
                kind = Rand(0, 1);
                break;
            case 2:
                kind = Rand(0, 2);
                break;
            case 3:
                kind = Rand(0, 3);
                break;
            case 4:
                kind = Rand(0, 4);
                break;
            case 5:
                kind = Rand(0, 5);
                break;
            case 6:
                kind = Rand(0, 6);
                break;
            case 7:
                kind = Rand(0, 7);
                break;
            case 8:
                kind = Rand(0, 9);
                break;
        }
        return kind;
    }

    /// <summary>
    /// Spawns one enemy of a kind code (0 to 9 plain enemies, 10 a generator) at a position chosen
    /// by a corner code, with freeze steps before it moves. rate, gkind and size are used only by
    /// generators.
    /// </summary>
    static void CreateEnemy(
        int kind,
        int freeze,
        int corner = 0,
        int rate = 100,
        int gkind = 1,
        int size = 20)
    {
        // No enemy is created while a bomb's blast timer runs, which also holds back queued burst
        // spawns.
        if (bombtime > 0) return;
        float x = 0, y = 0;
        // Codes 5 to 11 resolve to one of corners 1 to 4: 5 picks any of the four, 6 to 11 pick
        // one of a fixed pair with odd-even chance.
        if (corner > 4) {
            switch (corner) {
                case 5:
                    corner = Rand(1, 4);
                    break;
                case 6:
                    if (Rand(1, 10) > 5)
                        corner = 1;
                    else
                        corner = 2;
                    break;
                case 7:
                    if (Rand(1, 10) > 5)
                        corner = 2;
                    else
                        corner = 3;
                    break;
                case 8:
                    if (Rand(1, 10) > 5)
                        corner = 3;
                    else
                        corner = 4;
                    break;
                case 9:
                    if (Rand(1, 10) > 5)
                        corner = 1;
                    else
                        corner = 3;
                    break;
                case 10:
                    if (Rand(1, 10) > 5)
                        corner = 1;
                    else
                        corner = 4;
                    break;
                case 11:
                    if (Rand(1, 10) > 5)
                        corner = 2;
                    else
                        corner = 4;
                    break;
            }
        }

        // Code 0 is anywhere 30 units inside the edges; 1 to 4 are 50-unit boxes at the four
        // corners of the field; 12 is a point on a 240-unit ring around the player. The chosen
        // point still passes through SafeXY inside each Create.
        switch (corner) {
            case 0:
                x = Rand(30, PLAYFIELDW - 30);
                y = Rand(30, PLAYFIELDH - 30);
                break;
            case 1:
                x = Rand(30, 80);
                y = Rand(30, 80);
                break;
            case 2:
                x = Rand(PLAYFIELDW - 80, PLAYFIELDW - 30);
                y = Rand(30, 80);
                break;
            case 3:
                x = Rand(PLAYFIELDW - 80, PLAYFIELDW - 30);
                y = Rand(PLAYFIELDH - 80, PLAYFIELDH - 30);
                break;
            case 4:
                x = Rand(30, 80);
                y = Rand(PLAYFIELDH - 80, PLAYFIELDH - 30);
                break;
            case 12:
                int a = Rand(0, 360);
                var range = 240;
                x = px + Cos(a) * range;
                y = py + Sin(a) * range;
                break;
        }

        // Kind codes map to classes here rather than in class order: 0 pinwheel (nme1), 1 nme2, 2
        // nme, 3 nme3, 4 nme4, 5 black hole, 6 line end, 7 snake head, 8 clone, 9 butterfly, 10
        // generator.
        switch (kind) {
            case 0:
                nme1.Create(x, y, freeze);
                break;
            case 1:
                nme2.Create(x, y, freeze);
                break;
            case 2:
                nme.Create(x, y, freeze);
                break;
            case 3:
                nme3.Create(x, y, 0, freeze);
                break;
            case 4:
                nme4.Create(x, y, freeze);
                break;
            case 5:
                nme5.Create(x, y, 20, freeze);
                break;
            case 6:
                le.Create(x, y, freeze);
                break;
            case 7:
                nme6.Create(x, y, 24, freeze);
                break;
            case 8:
                nme7.Create(x, y, freeze);
                break;
            case 9:
                nme8.Create(x, y, freeze);
                break;
            case 10:
                ge.Create(x, y, gkind, rate, size, freeze);
                break;
        }
    }

    /// <summary>
    /// Called once per live step with the step count. Fixed periods of that count trigger trickle
    /// spawns, generators and four kinds of bursts, and the armed bursts are then counted down one
    /// tick per call.
    /// </summary>
    static void Spawn(int cnt)
    {
        // Trickle spawning runs in alternating 350-step windows, one enemy every 33 steps: cnt 33
        // spawns, while 363 falls in an odd window and nothing spawns until 700.
        if ((cnt / 350) % 2 == 0 && cnt % 33 == 0) {
            CreateEnemy(EnemyType(cnt), 30, Rand(0, 12));
        }

        // Every 444 steps a generator appears. Its kind comes from EnemyType at a shifted count,
        // plus one to fit the generator's 1-based kinds; size grows with time up to 32, and the
        // birth rate value falls by one per 1000 steps to a floor of 60. At cnt 444:
        // EnemyType(648) is 0, so a pinwheel generator with size 0 to 16 and rate 80 to 140.
        if (cnt % 444 == 0) {
            int x = EnemyType(cnt / 3 + 500) + 1;
            int size = (int)Min(Rand(0, 16 + cnt / 2000), 32);
            int rate = 80 + Rand(0, 60) - cnt / 1000;
            if (rate < 60) rate = 60;
            // Generator kind 9 becomes 10 and kind 6 becomes 3 to 5, so generators never produce
            // clones or black holes.
            if (x == 9) x = 10;
            if (x == 6) x = Rand(3, 5);	//no level spawns
            CreateEnemy(10, 20, Rand(0, 12), rate, x, size);
        }

        // Arms a single-corner burst every 777 steps. sp_t counts ticks and an enemy is made on
        // every second tick, so sp_t/2 enemies result. At cnt 777 the range is Rand(15, 25) * 2,
        // 30 to 50 ticks, giving 15 to 25 enemies.
        if (cnt % 777 == 0) { //single spawn
            sp_c = Rand(0, 12);
            sp_x = EnemyType(cnt / 3);
            sp_t = Rand(15, 24 + cnt / 750) * 2; //cumulative duration *2
            if (sp_t > 100) sp_t = 100; //cant be more than 100 
            if (sp_x == 5) sp_t = 16; //blackhole dont need to be many
        }

        // A second burst spawner on a 1850-step period; it draws kinds from EnemyType(cnt / 2) and
        // allows up to 175 ticks, so its variety grows faster than the first one's.
        if (cnt % 1850 == 0) {
            sp_c2 = Rand(0, 12); //2 concurrent single spawns
            sp_x2 = EnemyType(cnt / 2);
            sp_t2 = Rand(15, 24 + cnt / 750) * 2; //cumulative duration *2
            if (sp_t2 > 175) sp_t2 = 175;
            if (sp_x2 == 5) sp_t2 = 16; //blackhole dont need to be many
        }

        // Corner code 5 re-picks a random corner for every enemy, spreading this burst around the
        // field. It spawns on every third tick, so up to 100 enemies.
        if (cnt % 2900 == 0) {
            sp_c3 = 5; //overall spawn
            sp_x3 = EnemyType(cnt / 2);
            sp_t3 = Rand(20, 40 + cnt / 750) * 3; //cumulative duration *3
            if (sp_t3 > 300) sp_t3 = 300;
            if (sp_x3 == 5) sp_t3 = 24; //blackhole dont need to be many
        }

        // Runs only inside odd 4000-step windows (4000–7999, 12000–15999, …) on multiples of 3333,
        // so the first triggers are at 6666 and 13332.
        if (((cnt / 4000) % 2) == 1 && cnt % 3333 == 0) {
            sp_c4 = Rand(0, 11);
            sp_x4 = EnemyType(cnt / 2);
            sp_t4 = Rand(20, 40 + cnt / 750) * 3; //cumulative duration *3
            if (sp_t4 > 300) sp_t4 = 300;
            if (sp_x4 == 5) sp_t4 = 24; //blackhole dont need to be many
        }

        //handle the spawns
        if (sp_t > 0) {
            // Decrementing before the parity test makes the last spawn happen on tick 0; from 40
            // ticks this yields exactly 20 enemies.
            sp_t--;
            if ((sp_t % 2) == 0)
                CreateEnemy(sp_x, 24, sp_c);
        }
        if (sp_t2 > 0) {
            sp_t2--;
            if ((sp_t2 % 2) == 0)
                CreateEnemy(sp_x2, 24, sp_c2);
        }
        if (sp_t3 > 0) {
            sp_t3--;
            // Butterfly bursts (kind 9) create two per tick instead of one.
            if ((sp_t3 % 3) == 0) {
                if (sp_x3 == 9) CreateEnemy(sp_x3, 20, sp_c3);
                CreateEnemy(sp_x3, 20, sp_c3);
            }
        }
        if (sp_t4 > 0) {
            sp_t4--;
            if ((sp_t4 % 3) == 0) {
                if (sp_x4 == 9) CreateEnemy(sp_x4, 20, sp_c4);
                CreateEnemy(sp_x4, 20, sp_c4);
            }
        }

        //every 50 seconds increase their speed ..
        //extra 0.15, 0.25, 0.35, 0.45 for difficulties 0,1,2,3
        if ((cnt % (50 * 60)) == 1) {
            // For example at difficulty 1 every enemy speed cap rises by 0.25 at steps 1, 3001,
            // 6001 and so on, for as long as the game lasts.
            float sp = 0.15f + (startingdifficulty) * 0.1f;
            speed_nme += sp;
            speed_nme1 += sp;
            speed_nme2 += sp;
            speed_nme3 += sp;
            speed_nme4 += sp;
            speed_nme5 += sp;
            speed_nme6 += sp;
            speed_nme7 += sp;
            speed_nme8 += sp;
            speed_le += sp;
        }
    }

    /// <summary>
    /// Shows the banner for 3 and gives the player 60 steps of protection and fade-in through
    /// pe.move.
    /// </summary>
    public static void GetReady()
    {
        SetText("Get Ready", 3);
        pe.move = 60;
    }

    /// <summary>
    /// Restores per-difficulty speeds and stocks, resets timers, power-ups, score and multiplier,
    /// and clears particles. A starting difficulty outside 0 to 2 leaves lives, bombs, shots and
    /// gcount as they were.
    /// </summary>
    void ResetGame()
    {
        gameover = false;

        //original speeds prior to difficulty modifications
        speed_nme = 3.1f;
        speed_nme1 = 2.25f;
        speed_nme2 = 3.25f;
        speed_nme3 = 3.0f;
        speed_nme4 = 4.35f;
        speed_nme5 = 2.5f;
        speed_nme6 = 3.5f;
        speed_nme7 = 4.45f;
        speed_nme8 = 5f; //butterfly
        speed_le = 2f;

        // Easy scales every base speed by 0.75 and hard by 1.25. Hard also starts the step counter
        // at 7000, where EnemyType already allows kinds 0 to 6, so all early enemy types appear
        // from the first wave.
        switch (startingdifficulty) {
            case 0:
                upgradetime = 20; //easy bonus upgrade times are longer
                speed_nme *= 0.75f;//easy speeds are set a bit slower
                speed_nme1 *= 0.75f;
                speed_nme2 *= 0.75f;
                speed_nme3 *= 0.75f;
                speed_nme4 *= 0.75f;
                speed_nme5 *= 0.75f;
                speed_nme6 *= 0.75f;
                speed_nme7 *= 0.75f;
                speed_nme8 *= 0.75f;
                speed_le *= 0.75f;
                numplayers = 4;
                numbombs = 4;
                numshots = 2;
                shotspeed = 4;
                gcount = 1;

                break;
            case 1:
                upgradetime = 18;
                numplayers = 3;
                numbombs = 3;
                numshots = 2;
                shotspeed = 3;
                gcount = 1;
                break;
            case 2:
                upgradetime = 16;
                speed_nme *= 1.25f;//hard speeds are set a bit faster
                speed_nme1 *= 1.25f;
                speed_nme2 *= 1.25f;
                speed_nme3 *= 1.25f;
                speed_nme4 *= 1.25f;
                speed_nme5 *= 1.25f;
                speed_nme6 *= 1.25f;
                speed_nme7 *= 1.25f;
                speed_nme8 *= 1.25f;
                speed_le *= 1.25f;
                numplayers = 2;
                numbombs = 2;
                numshots = 2;
                shotspeed = 3;
                gcount = 7000;
                break;
        }

        extralifecount = 1;

        shot_back = 0;
        shot_side = 0;
        supershots = 0;
        bouncyshots = 0;
        powerupscore = POWERUP;

        bombtime = 20;
        extrabombcount = 1;

        sp_t = 0;
        sp_t2 = 0;
        sp_t3 = 0;
        sp_t4 = 0;

        // Keeps the fractional accumulator in line with the new counter so FixedUpdate does not
        // carry the old game's value forward.
        gt = gcount;

        // ResetScore must come before ResetMultiplier, which computes the first power-up threshold
        // from the freshly zeroed score.
        score.ResetScore();
        score.ResetMultiplier();

        part.ResetAll();
    }

    //basic math functions
    #region mathpr
    static float Sqr(float f)
    {
        // Square root, not square.
        return Mathf.Sqrt(f);
    }

    static float ATan2(float f, float f2)
    {
        return Mathf.Atan2(f, f2);
    }

    static float ATan(float f)
    {
        return Mathf.Atan(f);
    }

    static float Sgn(float f)
    {
        return Mathf.Sign(f);
    }

    static float Sin(float f)
    {
        // Sin and Cos here take degrees, as do every angle stored in the entity r fields and the
        // rot of snakes.
        return Mathf.Sin(f * Mathf.Deg2Rad);
    }

    static float Cos(float f)
    {
        return Mathf.Cos(f * Mathf.Deg2Rad);
    }

    static float Abs(float f)
    {
        return Mathf.Abs(f);
    }

    static float Min(float n, float m)
    {
        return Mathf.Min(n, m);
    }

    /// <summary>
    /// Inclusive random integer: for a NextDouble value in [0,1), the floor of s plus up to (e - s
    /// + 1) covers s through e, so Rand(0, 1) returns 0 or 1 with equal chance.
    /// </summary>
    static int Rand(float s, float e) {
        return (int)Math.Floor(s + rnd.NextDouble() * (e - s + 1));
    }

    static int Rand(int s, int e) {
        return Rand((float)s, (float)e);
    }

    static FastRandom rnd = FastRandom.Instance;

    /// <summary>
    /// Uniform float from s up to, but for NextDouble below 1 not reaching, e.
    /// </summary>
    static float Rnd(float s, float e) { 
        return s + (float)rnd.NextDouble() * (e - s);
    }

    static float CalculateAngle(Vector3 from, Vector3 to)
    {
        // Angle in degrees of the vector from 'from' to 'to', measured counter-clockwise from +y
        // and reported in 0 to 360; a vector along +x gives 270.
        return Quaternion.FromToRotation(Vector3.up, to - from).eulerAngles.z;
    }

    static Vector3 CalculateVector(float angle)
    {
        // Unit vector for an angle measured from +x in degrees; the +90 in callers converts
        // CalculateAngle's +y-based angle to this convention.
        float radians = angle * Mathf.Deg2Rad;
        return new Vector3(Mathf.Cos(radians), Mathf.Sin(radians), 0);
    }

    static void TFormR(float xc, float yc, float angle, ref float xr, ref float yr)
    {
        // Rotates the offset (xr, yr) by angle degrees around (xc, yc), keeping its distance. The
        // result is written back relative to the centre, without adding the centre; every call in
        // this file passes (0, 0).
        var center = new Vector3(xc, yc);
        var target = new Vector3(xr, yr);
        var distance = Vector3.Distance(center, target);
        var newVec = CalculateVector(CalculateAngle(center, target) + angle + 90).normalized * distance;
        xr = newVec.x;
        yr = newVec.y;
    }

    static bool PointInTri(float xo, float yo, float x1, float y1, float x2, float y2, float x3, float y3)
    {
        bool oddNodes = true;
        if ((y1 <= yo && yo < y2) || (y2 <= yo && yo < y1)) {
            if (y2 - y1 != 0 && xo < (x2 - x1) * (yo - y1) / (y2 - y1) + x1) {
                oddNodes = !oddNodes;
            }
        }
        if ((y1 <= yo && yo < y3) || (y3 <= yo && yo < y3)) {
            if (y2 - y1 != 0 && xo < (x3 - x1) * (yo - y1) / (y3 - y1) + x1) {
                oddNodes = !oddNodes;
            }
        }
        return oddNodes;
    }

    static int TurnToFace(float x, float y, float dx, float dy, float plx, float ply)
    {
        // Returns the signed turn in whole degrees needed to point (dx, dy) at the target, wrapped
        // into the range -180 to 180. Turns under 6 degrees return 0 so a heading close enough is
        // not corrected.
        Vector3 from = new Vector3(x, y);
        Vector3 direction = new Vector3(dx, dy);
        Vector3 to = new Vector3(plx, ply);

        float newDir = CalculateAngle(from, to) + 90;
        float curDir = CalculateAngle(Vector3.zero, direction) + 90;
        float diff = newDir - curDir;
        if (diff >= 180) diff = -(360 - diff);
        else if (diff <= -180) diff += 360;

        if (Abs(diff) < 6)
            diff = 0;

        return (int)diff;
    }

    static bool LineCollide(float x1, float y1, float x2, float y2, float px, float py, int r)
    {
        // True when (px, py) lies within r of the segment. u is the projection of the point onto
        // the segment as a fraction of its length, clamped to the ends.
        float xDelta = x2 - x1;
        float yDelta = y2 - y1;

        // For a zero-length segment both numerator and denominator are 0; u becomes NaN, the
        // clamps do not apply, and the final distance test returns false.
        float u = ((px - x1) * (x2 - x1) + (py - y1) * (y2 - y1)) / (xDelta * xDelta + yDelta * yDelta);

        if (u < 0) u = 0;
        if (u > 1) u = 1;

        return Vector3.Distance(new Vector3(px, py), new Vector3((1 - u) * x1 + u * x2, (1 - u) * y1 + u * y2)) <= r;
    }

    static void SafeXY(ref float x, ref float y, float plx, float ply, int range, int close = 0)
    {
        // Adjusts a spawn point: first clamps it 20 units inside the field, then makes sure it is
        // at least range from the player.
        if (x < 20) x = 20;
        if (y < 20) y = 20;
        if (x > PLAYFIELDW - 20) x = PLAYFIELDW - 20;
        if (y > PLAYFIELDH - 20) y = PLAYFIELDH - 20;

        float l;
        // Close mode walks the point straight away from the player in 10-unit steps until it is
        // range away. If a step lands on the player, the point jumps 10 to 20 units in a random
        // diagonal direction to get a usable heading.
        if (close == 1) {
            float dx, dy, r;
            dx = plx - x;
            dy = ply - y;
            r = Sqr(dx * dx + dy * dy) + 0.001f;
            while (r < range) {
                x -= dx / r * 10;
                y -= dy / r * 10;
                dx = plx - x;
                dy = ply - y;
                r = Sqr(dx * dx + dy * dy);
                if (r < 0.001f) {
                    x = plx + Rand(10, 20) * (1 - 2 * Rand(0, 1));
                    y = ply + Rand(10, 20) * (1 - 2 * Rand(0, 1));
                    dx = plx - x;
                    dy = ply - y;
                    r = Sqr(dx * dx + dy * dy);
                }
            }
            return;
        }

        // Normal mode moves a point that is too close onto a random circle of radius range around
        // the player, in steps of an eighth of a degree. It retries until clamping to the field
        // still leaves it far enough away.
        var rx = plx - x;
        var ry = ply - y;
        l = rx * rx + ry * ry;

        while (l < range * range) {
            float d = Rand(0, 360 * 8) / 8f;
            x = plx + Sin(d) * range;
            y = ply + Cos(d) * range;
            if (x < 20) x = 20;
            if (y < 20) y = 20;
            if (x > PLAYFIELDW - 20) x = PLAYFIELDW - 20;
            if (y > PLAYFIELDH - 20) y = PLAYFIELDH - 20;
            rx = plx - x;
            ry = ply - y;
            l = rx * rx + ry * ry;
        }
    }
    #endregion
    #endregion

    #region drawfunctions
    /// <summary>
    /// Smooths frame time, updates the HUD buttons, and on game over saves and posts a new hi
    /// score.
    /// </summary>
    void UpdateStats()
    {
        //FPS METER
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        // Frame time is smoothed with weight 0.1, so a steady 1/30 s frame drives the reading
        // toward 30 fps over a few dozen frames.
        fps = 1.0f / deltaTime;

        string buildStats = "";
        if (_pr != null && _pr.td != null)
            buildStats = _pr.td.Statistics.ToString();

        // Unity's overloaded bool test finds the four HUD buttons once, on the first call where
        // they are missing.
        if (!bScore) {
            bScore = GameObject.Find("BScore").GetComponent<PixelButton>();
            bLives = GameObject.Find("BLives").GetComponent<PixelButton>();
            bBombs = GameObject.Find("BBombs").GetComponent<PixelButton>();
            bMult = GameObject.Find("BMult").GetComponent<PixelButton>();
            bScore.color = Palette16.Instance.yellow;
            bLives.color = Palette16.Instance.yellow;
            bBombs.color = Palette16.Instance.yellow;
            bMult.color = Palette16.Instance.yellow;
        }

        // The privacy button is looked up only on game over and relabelled when the leaderboard
        // service reports a signed-in user.
        if (gameover) {
            if (bPrivacy == null) {
                try {
                    bPrivacy = GameObject.Find("PrivacyButton").GetComponent<PixelButton>();
                } catch { }
            }

            if(bPrivacy && GooglePlayServices.Instance.IsAuthenticated) {
                bPrivacy.SetText("Leaderboard");
            }

            // Compared every game-over step, but only a higher score is written to PlayerPrefs and
            // posted, so each new record is saved once.
            if (hiscore > hiScoreSaved) {
                hiScoreSaved = hiscore;
                PlayerPrefs.SetInt("hiscore", hiScoreSaved);
                GooglePlayServices.Instance.PostScore(hiScoreSaved);
            }
        }

        if (showTitle) {
            bLives.SetText("");
            bMult.SetText("");
            bScore.SetText("" + hiScoreSaved);
            bBombs.SetText("");
        } else {
            bLives.SetText("Lives:" + numplayers);

            bBombs.SetText("Bombs:" + numbombs);

            bScore.SetText("" + pscore);
            bMult.SetText(multiplier + "x");
            // After more than ten empty bomb presses, the bombs, score and multiplier slots show
            // render statistics, speedScale and fps instead.
            if (fpsHack > 10) {
                bBombs.SetText(buildStats);
                bScore.SetText("" + speedScale);
                bMult.SetText("" + fps);
            }
        }
    }
    #endregion

    /// <summary>
    /// Counts presses with no bombs for the HUD debug switch. A press with bombs resets that count
    /// even when the death timer or an active blast then blocks the bomb.
    /// </summary>
    public void ExplodeSuperBomb()
    {
        if(numbombs <= 0) {
            fpsHack++;
            return;
        }
        fpsHack = 0;
        if (dieTime > 0 || bombtime > 0) return;
        shot.Superbomb();
    }

    #region Game Logic
    /// <summary>
    /// Every outcome starts the game. Finished grants two extra lives, added after _NewGame because
    /// ResetGame sets numplayers and would overwrite an earlier bonus.
    /// </summary>
    private void AdResult(ShowResult result)
    {
        switch (result) {
            case ShowResult.Finished:
                _NewGame();
                numplayers += 2;
                SetText("Lives +2", 3);
                break;
            case ShowResult.Skipped:
                _NewGame();
                break;
            case ShowResult.Failed:
                _NewGame();
                break;
        }
    }

    /// <summary>
    /// Leaves the title, clears the field and either shows an ad or starts immediately. Staying
    /// paused stops FixedUpdate's gameplay while the ad plays; _NewGame unpauses.
    /// </summary>
    public void NewGame()
    {
        showTitle = false;
        paused = true;
        RemoveAll(true);
        CollectTrash();
        if (enableAds && Advertisement.IsReady(placementId)) {
            Advertisement.Show(placementId, new ShowOptions { resultCallback = AdResult });
        } else {
            _NewGame();
        }
    }

    /// <summary>
    /// GetReady runs first, then CenterPlayer sets the player's move to 42, so a new game starts
    /// with 42 steps of protection rather than 60.
    /// </summary>
    private void _NewGame()
    {
        paused = false;
        GetReady();
        ResetGame();
        CenterPlayer();
        FollowPlayer(true);
    }

    /// <summary>
    /// Puts the player at the playfield centre, 384 by 288. The grid offsets come out negative,
    /// -128 and -96, because the playfield is smaller than the screen size.
    /// </summary>
    static void CenterPlayer()
    {
        px = PLAYFIELDW / 2;
        py = PLAYFIELDH / 2;
        gxoff = (PLAYFIELDW - SCREENW) / 2;
        gyoff = (PLAYFIELDH - SCREENH) / 2;
        pe.Reset();
        pe.move = 42;
    }

    /// <summary>
    /// Starts the death sequence and returns true, or returns false without effect. Callers use the
    /// result to remove themselves, but an entity already flagged killer ignores Remove, so the
    /// killer stays in place until the timer ends and RemoveAll(true) clears it.
    /// </summary>
    static bool KillPlayer()
    {
        // The player cannot die during the death timer, while pe.move is positive after spawning,
        // with the cheat flag, with a shield, or while already dying.
        if (dieTime > 0 || pe.move > 0) return false;
        if (nokillme || player_shield > 0) return false;

        if (dying) return false;
        dying = true;
        // Three seconds, counted down in FixedUpdate by the fixed step.
        dieTime = 3;
        pe.dir = Vector3.zero;
        if(pe.trail)
            pe.trail.Clear();
        PlaySound(SoundFx.player_hit_snd);
        for (int a = 0; a <= 255; a++)
            part.Create(px, py, 0, pe.color.r * 255, pe.color.g * 255, pe.color.b * 255, 0, 1);
        // A burst of 256 particles in the player's colour and a pull on the grid mark the death.
        gridpoint.Pull(px, py, 32, 64);
        foreach (var e in shot_list)
            e.Remove();
        // Every entity not flagged killer is cleared, so only the enemy that made contact remains
        // on screen.
        RemoveAll();
        numplayers--;

        // A life lost but not the last one costs one barrel above two, one shot speed above 3, all
        // timed upgrades and the multiplier.
        if (numplayers == 0)
            gameover = true;
        else {
            if (numshots > 2) numshots--;
            if (shotspeed > 3) shotspeed--;
            shot_back = 0;   // Lose bonus shots
            shot_side = 0;   //
            supershots = 0;
            bouncyshots = 0;
            score.ResetMultiplier();
        }
        return true;

    }

    /// <summary>
    /// Steers particles around every active black hole. Each step handles only even or only odd
    /// particle indices, and the spiral sign is tied to the same parity, so each particle always
    /// turns the same way.
    /// </summary>
    void BlackHoleParticles()
    {
        int type = (gcount % 2);

        float spiral = 3;
        if (type == 0) spiral = -3;

        foreach (var s in nme5_list) {
            if (!s.active) continue;
            for (int i = type; i < part.numparticles - 1; i += 2) {
                var p = part.partarray[i];
                if (p.active <= 0) continue;
                float dx = s.x - p.x;
                float dy = s.y - p.y;
                float r = Sqr(dx * dx + dy * dy);
                // Only particles between 8 units and eight times the hole size are affected.
                if (r >= s.sz * 8 || r <= 8) continue;
                // Inside a quarter of the hole size particles are pushed outward with a sideways
                // twist; further out they are pulled inward, twisted the other way, and their life
                // is extended by 3 * speedScale so they survive to reach the hole.
                if (r < s.sz / 4) {
                    dx = -dx / r;
                    dy = -dy / r;
                    p.dx += dx / 2;
                    p.dy += dy / 2;
                    p.dx += dy / spiral;
                    p.dy -= dx / spiral;
                } else {
                    p.active += 3 * speedScale;
                    dx = dx / r;
                    dy = dy / r;
                    p.dx += dx / 2;
                    p.dy += dy / 2;
                    p.dx -= dy / spiral;
                    p.dy += dx / spiral;
                }
                // Velocities above 12 are divided by their own length, leaving a unit-length
                // vector, which keeps pulled particles from accumulating runaway speed.
                float l = p.dx * p.dx + p.dy * p.dy;
                if (l > 12 * 12) {
                    float l2 = Sqr(l);
                    p.dx = p.dx / l2;
                    p.dy = p.dy / l2;
                }
            }
        }
    }
    #endregion

    #region Statics, Misc
    /// <summary>
    /// Only stores the banner and its duration in the shared statics.
    /// </summary>
    public static void SetText(string txt, float t)
    {
        text = txt;
        textTime = t;
    }

    /// <summary>
    /// Scoring rules as static methods over the outer class's static score, multiplier and
    /// threshold fields.
    /// </summary>
    class score
    {
        public static void ResetMultiplier()
        {
            multiplier = 1;
            killcount = 0;
            // Sets the next power-up at least 5000 above the current score, rounded down to a
            // multiple of 5000: pscore 12300 gives 17300, then 17300 / 2500 / 2 = 3, times 5000 is
            // 15000.
            powerupscore = pscore + POWERUP * 2;
            powerupscore = powerupscore / POWERUP / 2 * POWERUP * 2;
            messtime = 180;
            mess = "Power Up at " + powerupscore;
            mlen = mess.Length;
        }

        public static void ResetScore()
        {
            // Row 9 is the lowest kept score and row 0 the best for the current difficulty.
            lowesthiscore = scores[9, startingdifficulty];
            hiscore = scores[0, startingdifficulty];
            pscore = 0;
        }

        //m should only be used for killcount hack.. shotspeed needs it to not give points
        public static void IncScore(float x, float y, float amt, bool m = true)
        {
            // Points are multiplied before being added; m false skips the floating text and leaves
            // killcount unchanged, so per-hit points on generators do not advance the multiplier.
            pscore += (int)(amt * multiplier);
            string s = "+" + (amt * multiplier);
            if (m) {
                nmeT.Create(s, x, y);
            }

            if (m) killcount++;

            // At 1x, 25 counted kills raise the multiplier to 2x; the array index is multiplier -
            // 1, and 10x is the last level.
            if (multiplier < 10 && killcount >= multiplieramount[multiplier - 1]) {
                multiplier++;
                s = "" + multiplier + "X Multiplier";
                nmeT.Create(s, px - 13, py + 10);
            }

            // Each crossing of a 100000 step drops a life power-up, unless ten lives are held; the
            // threshold moves on either way, and only one step is handled per call.
            if (pscore >= extralifecount * EXTRALIFE) {
                extralifecount++;
                if (numplayers < 10) pu.MakePowerUp(4);
            }

            if (pscore >= extrabombcount * EXTRABOMB) {
                extrabombcount++;
                if (numbombs < 9) pu.MakePowerUp(5);
            }

            // After a drop the next threshold grows with the square of the multiplier: at 3x it is
            // 2500 * 9 = 22500 further on.
            if (pscore >= powerupscore) {
                pu.MakePowerUp();
                powerupscore += POWERUP * multiplier * multiplier;
            }
            if (pscore > hiscore) hiscore = pscore;
        }
    }
    #endregion

    #region Entity

    /// <summary>
    /// Base for every moving object: position, velocity, degree rotation, colour, a lazily created
    /// sprite GameObject and pooling data. Subclasses override Update, Kill and sometimes Draw;
    /// removal is two-phase, with Remove only setting a flag and Destroy doing the work later.
    /// </summary>
    public class entity
    {
        public string name = "entity";
        public string spriteName = "entity";
        public string shape = "";
        public Color color = Color.white;

        /// <summary>
        /// Set by Remove and read by UpdateAll, which queues the entity for Destroy.
        /// </summary>
        public bool remove;
        public bool hasTrail = false;
        /// <summary>
        /// x and y are playfield position, dx and dy velocity per step before speedScale, r the
        /// sprite rotation in degrees.
        /// </summary>
        public float x, y, dx, dy, r;
        /// <summary>
        /// Marks the entity that caused the player's death. Remove refuses to flag it and Draw
        /// stops moving its sprite, so it stays frozen where contact happened until
        /// RemoveAll(true).
        /// </summary>
        public bool killer = false;
        public Type type;

        /// <summary>
        /// Steps of freeze after spawning. Most Update methods only count it down while positive,
        /// and Draw fades the sprite in over its last 40.
        /// </summary>
        public float move = 0;
        public float radius = 20;

        public Vector3 position = Vector3.zero;

        public GameObject obj = null;
        public SpriteRenderer spr = null;
        public TrailRenderer trail = null;
        public bool noSprite = false;
        /// <summary>
        /// Pool number for recycling; numbers without a pool list, such as the -1 used by
        /// pinwheels, mean the GameObject is destroyed instead of reused.
        /// </summary>
        public int pool = 1;

        /// <summary>
        /// Pools 1 to 6 and 0 map to their lists; any other number returns null, which disables
        /// recycling for that entity.
        /// </summary>
        public static List<entity> GetEntityPool(int pool)
        {
            switch(pool) {
                case 1: return GridWars.entityPool1;
                case 2: return GridWars.entityPool2;
                case 3: return GridWars.entityPool3;
                case 4: return GridWars.entityPool4;
                case 5: return GridWars.entityPool5;
                case 6: return GridWars.entityPool6;
                case 0: return GridWars.entityPoolT;
            }
            return null;
        }

        /// <summary>
        /// Reuses the first pooled entity of exactly type T, clearing only killer and remove; every
        /// other field keeps its old value, so each Create sets what it needs. Removing from the
        /// list inside the foreach is safe only because the method returns immediately after.
        /// </summary>
        public static entity CreateFromPool<T>(int pool = 1)
        {
            Type type = typeof(T);
            var pool2 = GetEntityPool(pool);
            if (pool2 != null) {
                foreach (var e in pool2) {
                    if (e.type == type) {
                        e.killer = false;
                        e.remove = false;
                        pool2.Remove(e);
                        return e;
                    }
                }
            }
            // No pooled match: a new instance is built through its parameterless constructor and
            // tagged with the pool and type it will return to.
            var entity = (entity)System.Activator.CreateInstance(typeof(T));
            entity.pool = pool;
            entity.type = type;
            entity.killer = false;
            return entity;
        }

        public virtual void Update()
        {
                
        }

        public virtual void Kill(bool points = false)
        {
                
        }

        /// <summary>
        /// Creates the GameObject on first draw, with a sprite named by spriteName or the "entity"
        /// sprite if that one cannot be loaded, then updates colour and transform. Objects are
        /// parented under "Entities" with a base scale of 20 that subclasses override after calling
        /// this.
        /// </summary>
        public virtual void Draw() {
            if (!GridWars.Instance) return;
            if (!entities) {
                entities = GameObject.Find("Entities");
            }

            if (!obj) {
                obj = new GameObject(name);
                obj.transform.SetParent(entities.transform);
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localScale = new Vector3(20, 20, 1);
                if (!noSprite) {
                    spr = obj.AddComponent<SpriteRenderer>();
                    var spriteSrc = Resources.Load<Sprite>(spriteName);
                    if (!spriteSrc) spriteSrc = Resources.Load<Sprite>("entity");
                    spr.sprite = spriteSrc;
                }
            }

            Color clr = color;
            // Alpha goes from 0 at move 40 or more up to 1 at move 0, since Mathf.Lerp clamps its
            // factor; at move 20 the sprite is half transparent.
            if (move > 0) {
                clr.a = Mathf.Lerp(1f, 0f, move / 40f);
            }

            if (spr) {
                spr.color = clr;
            }
        
            obj.SetActive(true);

            // The object is shown, but a killer's position and rotation are no longer updated,
            // which freezes it where it touched the player.
            if (killer) return;
            position.x = x;
            position.y = y;
            obj.transform.position = position;
            obj.transform.localRotation = Quaternion.Euler(0, 0, r);

            if (hasTrail)
                AddTrail();
        }

        /// <summary>
        /// Adds a yellow TrailRenderer child once, 8 units wide and fading to transparent over 1.1
        /// seconds.
        /// </summary>
        public void AddTrail()
        {
            if (!trail) {
                var child = new GameObject("trail");
                child.transform.SetParent(obj.transform);
                child.transform.localPosition = new Vector3(0, 0, 1);
                child.transform.localScale = new Vector3(20, 20, 1);
                trail = child.AddComponent<TrailRenderer>();
                trail.minVertexDistance = 1;
                trail.time = 1.1f;
                trail.numCapVertices = 0;
                var animCurve = new AnimationCurve();
                animCurve.AddKey(0, 8);
                animCurve.AddKey(1, 8);
                trail.widthCurve = animCurve;
                trail.startColor = clr_trail;
                trail.endColor = new Color(0, 0, 0, 0);
                trail.material = new Material(Shader.Find("Sprites/Default"));
            }
        }

        /// <summary>
        /// The killer flag blocks removal so the enemy that killed the player stays visible through
        /// the death sequence.
        /// </summary>
        public void Remove()
        {
            if (killer) return;
            remove = true;
        }

        /// <summary>
        /// Hides the GameObject and either keeps it for reuse with the pooled entity or destroys it
        /// when there is no pool. The entity is then unlinked from its type list; each subclass
        /// derives directly from entity, so at most one of the type tests matches.
        /// </summary>
        public void Destroy() {
            var pool = GetEntityPool(this.pool);
            if (obj) {
                obj.SetActive(false);
                if (pool == null) {
                    obj.transform.parent = null;
                    UnityEngine.Object.Destroy(obj);
                }
                if (trail)
                    trail.Clear();
            }
            if(pool != null)
                pool.Add(this);

            if (this is nmeT) nmeT_list.Remove((nmeT)this); 
            if (this is nme) nme_list.Remove((nme)this); 
            if (this is nme1) nme1_list.Remove((nme1)this); 
            if (this is nme2) nme2_list.Remove((nme2)this); 
            if (this is nme3) nme3_list.Remove((nme3)this); 
            if (this is nme4) nme4_list.Remove((nme4)this); 
            if (this is nme5) nme5_list.Remove((nme5)this); 
            if (this is nme6) nme6_list.Remove((nme6)this); 
            if (this is nme7) nme7_list.Remove((nme7)this); 
            if (this is nme8) nme8_list.Remove((nme8)this); 
            if (this is ge) ge_list.Remove((ge)this); 
            if (this is pu) pu_list.Remove((pu)this); 
            if (this is le) le_list.Remove((le)this); 
            if (this is shot) shot_list.Remove((shot)this);
        }
    }

    /// <summary>
    /// Floating score or message text that drifts upward and bounces off the top and bottom edges
    /// until its lifetime runs out. It is only ever made through Create and lives in nmeT_list.
    /// </summary>
    public class nmeT : entity
    {
        public string text;
        public float ttl;

        public static nmeT Create(string t, float x, float y, bool longer = false)
        {
            // At most 41 texts exist at once; extras are dropped silently. The method returns null
            // even when a text is created.
            if (nmeT_list.Count > 40) return null;
            var s = (nmeT)CreateFromPool<nmeT>(0);
            s.text = t;
            s.x = x;
            s.y = y;
            s.dy = 1;
            s.color = Palette16.Instance.red;
            // 25 steps normally, 62.5 for the longer power-up messages.
            s.ttl = 25 * (longer ? 2.5f : 1);
            nmeT_list.Add(s);
            return null;
        }

        public override void Update()
        {
            if (ttl > 0) {
                ttl -= 1 * speedScale;
                if (ttl <= 0) {
                    Remove();
                    return;
                }
            }

            r += 1 * speedScale;
            x += dx * speedScale;
            y += dy * speedScale;

            if (y < 12) {
                dy = Abs(dy);
                y += dy;
            } else if (y > PLAYFIELDH - 12) {
                dy = -Abs(dy);
                y += dy;
            }
        }
    }
    #endregion

    #region entities

    /// <summary>
    /// Stationary spinning generator that periodically births enemies of one kind around itself. It
    /// takes one hit per size point and kills the player on contact.
    /// </summary>
    public class ge : entity
    {
        int kind;
        int rate;
        public float sz;

        /// <summary>
        /// Overrides the base scale after base.Draw has positioned the object.
        /// </summary>
        public override void Draw()
        {
            base.Draw();

            obj.transform.localScale = new Vector3(12, 12, -1);
        }

        /// <summary>
        /// Up to 101 generators. Its spawn point is kept at least 160 from the player; kind 1 to 10
        /// picks both the colour and the enemy it births.
        /// </summary>
        public static ge Create(float x, float y, int kind, int rate, int size, int freeze)
        {
            if (ge_list.Count > 100) return null;
            SafeXY(ref x, ref y, px, py, 160);

            // Horizontal offset as a fraction of field width; the volume factors stay between
            // about 0.9 and 1 each, so distance barely softens the sound.
            float snd = (x - px) / PLAYFIELDW;
            float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
            PlaySound(SoundFx.ge_born_snd, 1, snd, vol);

            ge source = (ge)CreateFromPool<ge>();
            source.x = x;
            source.y = y;
            source.sz = size;
            source.r = Rand(0, 359);
            source.rate = rate;
            source.kind = kind;
            source.move = freeze;
            source.name = "generator";
            source.radius = 9;
            switch (kind) {
                case 1: source.color = clr_pin; break;
                case 2: source.color = clr_diamond; break;
                case 3: source.color = clr_square; break;
                case 4: source.color = clr_cube; break;
                case 5: source.color = clr_seeker; break;
                case 6: source.color = clr_sun; break;
                case 7: source.color = clr_triangle; break;
                case 8: source.color = clr_snake; break;
                case 9: source.color = clr_clone; break;
                case 10: source.color = clr_butter; break;
            }

            ge_list.Add(source);
            return source;
        }

        /// <summary>
        /// The freeze countdown here drops by a whole step regardless of speedScale, unlike most
        /// enemies.
        /// </summary>
        public override void Update()
        {
            if (move > 0) {
                move--;
                return;
            }

            r += 1 * speedScale;
            float x1 = x - px;
            float y1 = y - py;
            // Contact radius grows with size: at size 20 the squared test is 22² + 12² = 628,
            // about 25 units.
            if (x1 * x1 + y1 * y1 < (12 + sz / 2) * (12 + sz / 2) + 12 * 12) {
                killer = true;
                KillPlayer();
            } 
            
            // A birth happens whenever the rotation crosses a multiple of rate + 42 - sz. With
            // rate 100 and size 20 that period is 122, so r moving from 243.5 to 244.3 crosses 244
            // and births once. A damaged generator with smaller sz births more slowly.
            if ((int)(r / (rate + 42 - sz)) != (int)((r - speedScale) / (rate + 42 - sz))) Birth();
        }

        /// <summary>
        /// Births one enemy of this generator's kind within 10 units of it, with 5 freeze steps and
        /// close placement, so only the 40-unit player clearance applies.
        /// </summary>
        void Birth()
        {
            gridpoint.Push(x, y, 6, 0.9f);
            switch (kind) {
                case 1:
                    nme1.Create(x + Rand(-10, 10), y + Rand(-10, 10), 5, 1);
                    break;
                case 2:
                    nme2.Create(x + Rand(-10, 10), y + Rand(-10, 10), 5, 1);
                    break;
                case 3:
                    nme.Create(x + Rand(-10, 10), y + Rand(-10, 10), 5, 1);
                    break;
                case 4:
                    nme3.Create(x + Rand(-10, 10), y + Rand(-10, 10), 0, 5, 1);
                    break;
                case 5:
                    nme4.Create(x + Rand(-10, 10), y + Rand(-10, 10), 5, 0, 1);
                    break;
                case 6:
                    nme5.Create(x + Rand(-10, 10), y + Rand(-10, 10), 10, 5, 1);
                    break;
                case 7:
                    le.Create(x + Rand(-10, 10), y + Rand(-10, 10), 5, 1);
                    break;
                case 8:
                    nme6.Create(x + Rand(-10, 10), y + Rand(-10, 10), 24, 5, 1, 0.0f, 0.0f);
                    break;
                case 9:
                    nme7.Create(x + Rand(-10, 10), y + Rand(-10, 10), 5, 1);
                    break;
                case 10:
                    nme8.Create(x + Rand(-10, 10), y + Rand(-10, 10), 5, 1);
                    break;
            }
        }

        /// <summary>
        /// Each hit removes one size point and gives 1 point without a kill count; with points
        /// false, as from a bomb, size drops to 0 at once. At size 0 or less, the generator dies
        /// for 200 points.
        /// </summary>
        public override void Kill(bool points = true)
        {
            sz--;
            if (!points) sz = 0;
            for (int a = 0; a < 3; a++) {
                part.Create(x, y, 0, color.r * 255, color.g * 255, color.b * 255, 0, 1);
            }

            if (sz < 1) {
                float snd = (x - px) / PLAYFIELDW;
                float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);

                PlaySound(SoundFx.ge_killed_snd, 1, snd, vol);
                gridpoint.Push(x, y, 4, 1);
                if (points) score.IncScore(x, y, 200);
                Remove();
                return;
            }

            // Hit-sound pitch rises with size, 1 + sz / 64.
            float speed = 1 + sz / 64;
            float snd2 = (x - px) / PLAYFIELDW;
            float vol2 = (1 - Abs(snd2) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
            PlaySound(SoundFx.ge_hit_snd, speed, snd2, vol2);
            if (points) score.IncScore(x, y, 1, false);
        }
    }

    /// <summary>
    /// Line end: two nearby ends link into a pair, and the line between them kills the player.
    /// Linked pairs hold a spring distance, pull toward black holes, and must be broken with hits
    /// before either end can be destroyed.
    /// </summary>
    public class le : entity
    {
        public bool attached;

        public le le2;

        public bool check;

        /// <summary>
        /// Link durability: 25 on linking, reduced by 2.5 per shot and 0.25 per step of black-hole
        /// spin; the link breaks at 0.
        /// </summary>
        float strength;

        /// <summary>
        /// Set by the partner during its BlackHole2 so only one end of a pair runs the black-hole
        /// logic.
        /// </summary>
        bool resist;

        /// <summary>
        /// Up to 41 line ends. Close placement keeps only 40 units from the player, normal
        /// placement 160.
        /// </summary>
        public static le Create(float x, float y, int freeze, int close = 0)
        {
            if (le_list.Count > 40) return null;

            if (close == 0)
                SafeXY(ref x, ref y, px, py, 160);
            else
                SafeXY(ref x, ref y, px, py, 40, 1);

            float snd = (x - px) / PLAYFIELDW;
            float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
            PlaySound(SoundFx.le_born_snd, 1, snd, vol);

            le source = (le)CreateFromPool<le>();
            source.x = x;
            source.y = y;
            source.r = Rand(0, 359);

            int a;
            float rx;
            a = Rand(0, 359);
            rx = Rnd(0.25f, 1);

            source.dx = Cos(a) * rx;
            source.dy = Sin(a) * rx;

            source.attached = false;
            source.le2 = null;
            source.resist = false;
            source.move = freeze;
            source.name = "line end";
            source.radius = 12;
            source.color = clr_triangle;

            le_list.Add(source);
            return source;
        }

        /// <summary>
        /// Unlinked ends seek a partner within 32 units, otherwise drift toward the player within
        /// 300 and toward active holes. Linked ends keep their spacing and are drawn into holes.
        /// Speed is capped by speed_le, the end bounces 8 units inside the edges, and the player is
        /// killed by the connecting line or by touching the end.
        /// </summary>
        public override void Update()
        {
            if (move > 0) {
                move--;
                return;
            }

            check = false;

            float dist;
            r += 2 * speedScale;
            if (!attached) {
                // The first unlinked end within 32 units becomes this end's partner and both sides
                // are marked linked with full strength, so neither will pair again.
                foreach (var s in le_list) {
                    if (s == this) continue;
                    dist = x - s.x;
                    float dist2 = y - s.y;
                    float dsqr = dist * dist + dist2 * dist2;

                    if (dsqr < 32 * 32 && !s.attached) {
                        attached = true;
                        strength = 25;
                        le2 = s;
                        s.attached = true;
                        s.le2 = this;
                        s.strength = 25;
                    }
                    if (attached) break;
                }
            }
            if (attached) {
                TowardPartner(le2.x, le2.y);
                if (!resist) BlackHole2();
            } else {
                Toward(px, py, 300);
                BlackHole();
            }


            // Max speed:
            dist = Sqr(dx * dx + dy * dy);
            // Caps speed at speed_le, for example 2 at normal difficulty before the timed
            // increases.
            if (dist > speed_le) {
                dx = dx / dist * speed_le;
                dy = dy / dist * speed_le;
            }
            x += dx * speedScale;
            y += dy * speedScale;


            if (x < 8) {
                dx = Abs(dx);
                x += dx;
            } else if (x > PLAYFIELDW - 8) {
                dx = -Abs(dx);
                x += dx;
            }
            if (y < 8) {
                dy = Abs(dy);
                y += dy;
            } else if (y > PLAYFIELDH - 8) {
                dy = -Abs(dy);
                y += dy;
            }

            float x1 = x - px;
            float y1 = y - py;
            float dsz = x1 * x1 + y1 * y1;

            // Both ends are flagged killer before the test and restored if KillPlayer refuses, so
            // a blocked death leaves the pair removable.
            if (!check && attached && le2 != null) {
                if (LineCollide(x, y, le2.x, le2.y, px, py, 12)) {
                    killer = true;
                    le2.killer = true;
                    if (KillPlayer()) Remove();
                    else {
                        killer = false;
                        if (le2 != null) le2.killer = false;
                    }
                    le2.check = true;
                }
            }

            check = false;
            // After the line check, a direct touch within 24 units kills too, unless either end
            // already killed the player this step.
            if (killer || (le2 != null && le2.killer)) return;
            if (dsz < 24 * 24) {
                killer = true;
                if (le2 != null) le2.killer = true;
                if (KillPlayer()) Remove();
                else {
                    killer = false;
                    if (le2 != null) le2.killer = false;
                }
            }
        }

        /// <summary>
        /// Unlinked ends are pulled by active holes within 25 + 5 * size, more strongly the closer
        /// they are (scaled by 500 minus distance). Inside half the hole's size the end is
        /// destroyed without points and the hole grows.
        /// </summary>
        void BlackHole()
        {
            foreach (var s in nme5_list) {
                if (s.active) {
                    float x1 = s.x - x;
                    float y1 = s.y - y;
                    float r = Sqr(x1 * x1 + y1 * y1) + 0.001f;

                    if (r < 5 * 5 + s.sz * 5) {
                        dx += x1 / r / 4 / 256 * (500 - r);
                        dy += y1 / r / 4 / 256 * (500 - r);

                        if (r < s.sz / 2) {
                            Kill(false, 0, 0);
                            s.Grow(1);
                            break;
                        }
                    }
                }
            }
        }

        //blackholes attract the ends
        void BlackHole2()
        {
            foreach (var s in nme5_list) {
                if (le2 == null) break;
                le2.resist = true;
                Toward(s.x, s.y, 100 + s.sz * 10);
                float x1 = x - s.x;
                float y1 = y - s.y;

                // Near zone is sqrt(144 + 4 * size²), for example about 42 units around a size-20
                // hole.
                if (x1 * x1 + y1 * y1 < 144 + 4 * s.sz * s.sz) {
                    if (le2.Spin(Cos(s.r * 2) * 16, Sin(s.r * 2) * 16)) {
                        le2.attached = false;
                        le2.resist = false;
                        le2.le2 = null;
                        le2.strength = 0;
                        le2 = null;
                        attached = false;
                        resist = false;
                        strength = 0;
                        Remove();
                        s.Grow(1);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Spring between partners: pulled together beyond 150 units and pushed apart within 64,
        /// with no force in between.
        /// </summary>
        private void TowardPartner(float xx, float yy)
        {
            float x1 = xx - x;
            float y1 = yy - y;
            float xy = Sqr(x1 * x1 + y1 * y1) + 0.001f;
            if (xy > 150) {
                dx += x1 / xy * 32;
                dy += y1 / xy * 32;
            } else if (xy < 64) {
                dx -= x1 / xy * 32;
                dy -= y1 / xy * 32;
            }
        }

        void Toward(float xx, float yy, float range)
        {
            float x1 = xx - x;
            float y1 = yy - y;
            float xy = Sqr(x1 * x1 + y1 * y1) + 0.001f;
            if (xy < range) {
                dx += x1 / xy;
                dy += y1 / xy;
            }
        }

        /// <summary>
        /// Knocks the end by half the given vector and drains a quarter of strength; returns true
        /// once strength reaches 0.
        /// </summary>
        bool Spin(float vx, float vy)
        {
            dx -= vx / 2;
            dy -= vy / 2;
            strength -= 0.25f;
            if (strength <= 0) return true;
            return false;
        }

        /// <summary>
        /// Empty, so callers using only the single-argument form leave line ends untouched.
        /// </summary>
        public override void Kill(bool points)
        {
        }

        /// <summary>
        /// Hit handler used by shots and black holes; vx and vy are the knock-back.
        /// </summary>
        public void Kill(bool points, float vx, float vy)
        {
            //for explosions
            for (int a = 0; a <= 3; a++) {
                part.Create(x, y, 8, 20 + strength * 4, 220 - strength * 4, 0, r, 1);
            }

            if (!points) attached = false;

            // While linked, a hit pushes the end along the shot: shots pass minus 5 times their
            // velocity, so dx gains 5/16 of the shot's dx. Ten hits break the link and clear both
            // ends.
            if (attached) {
                dx -= vx / 16;
                dy -= vy / 16;

                strength -= 2.5f;

                if (strength <= 0) {
                    strength = 0;
                    if (le2 != null) {
                        le2.attached = false;
                        le2.le2 = null;
                        le2.strength = 0;
                    }
                    le2 = null;
                    attached = false;
                }

                float snd = (x - px) / PLAYFIELDW;
                float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                PlaySound(SoundFx.le_hit_snd, 1.1f, snd, vol);
            } else {
                // An unlinked end dies for 150 points with a grid shockwave. A black-hole kill
                // passes points false, which also forces this branch by clearing attached first.
                if (points) score.IncScore(x, y, 150);

                gridpoint.Shockwave(x, y);

                float snd = (x - px) / PLAYFIELDW;
                float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                PlaySound(SoundFx.ge_hit_snd, 1.1f, snd, vol);

                for (int a = 0; a <= 31; a++) {
                    part.Create(x, y, 8, color.r * 255, color.g * 255, color.b * 255, 0, 1);
                }
                Remove();
            }
        }
    }

    /// <summary>
    /// Square enemy that chases the player, keeps distance from other squares, dodges approaching
    /// shots through RunAway and is swallowed by black holes.
    /// </summary>
    public class nme : entity
    {
        public static nme Create(float x, float y, int freeze, int close = 0)
        {
            // Up to 301 squares; the same cap is used by nme1, nme2, nme4 and nme8.
            if (nme_list.Count > 300) return null;

            if (close == 0)
                SafeXY(ref x, ref y, px, py, 160);
            else
                SafeXY(ref x, ref y, px, py, 40, 1);

            float snd = (x - px) / PLAYFIELDW;
            float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
            PlaySound(SoundFx.nme_born_snd, 1, snd, vol);

            nme source = (nme)CreateFromPool<nme>(2);
            source.x = x;
            source.y = y;
            source.r = 90;

            int a;
            float dx;
            a = Rand(0, 359);
            // Truncating gives a starting speed of 2 or 3 for a NextDouble value below 1.
            dx = (int)Rnd(2, 4);

            source.dx = Cos(a) * dx;
            source.dy = Sin(a) * dx;
            source.move = freeze;
            source.radius = 16;
            source.name = "green square";
            source.spriteName = "green square";
            source.color = clr_square;

            nme_list.Add(source);
            return source;
        }

        public override void Update()
        {
            if (move > 0) {
                move -= 1 * speedScale;
                return;
            }

            r += 1 * speedScale;
            x += dx * speedScale;
            y += dy * speedScale;

            if (x < 12) {
                dx = Abs(dx);
                x += dx;
            } else if (x > PLAYFIELDW - 12) {
                dx = -Abs(dx);
                x += dx;
            }
            if (y < 12) {
                dy = Abs(dy);
                y += dy;
            } else if (y > PLAYFIELDH - 12) {
                dy = -Abs(dy);
                y += dy;
            }

            Toward(px, py, PLAYFIELDW);
            BlackHole();
            float vx, vy;

            // Squares closer than about 38 units (squared 1476) push away by one unit per axis
            // toward the side they came from.
            foreach (var s in nme_list) {
                if (s == this) continue;
                vx = s.x - x;
                vy = s.y - y;

                if (vx * vx + vy * vy < 1476) {
                    dx -= Sgn(vx);
                    dy -= Sgn(vy);
                }
            }
            // The cap is applied after all steering, so the next step's move never exceeds
            // speed_nme, except after RunAway.
            float rx = Sqr(dx * dx + dy * dy);
            if (rx > speed_nme) {
                dx = dx / rx * speed_nme;
                dy = dy / rx * speed_nme;
            }

            vx = x - px;
            vy = y - py;

            // Contact within 24 units kills; the killer flag keeps this square on the field
            // through the death timer.
            if (vx * vx + vy * vy < 24f * 24f) {
                killer = true;
                if (KillPlayer()) Remove();
            }
        }

        /// <summary>
        /// Active holes within 75 + 8 * size pull with a force of (1200 - distance) / 512 per unit
        /// direction, about 2.15 at 100 units. Inside 12 + size / 2 the enemy dies without points
        /// and the hole grows by one.
        /// </summary>
        void BlackHole()
        {
            foreach (var s in nme5_list) {
                if (s.active) {
                    float x1 = s.x - x;
                    float y1 = s.y - y;
                    float r = Sqr(x1 * x1 + y1 * y1) + 0.001f;

                    if (r < 75 + s.sz * 8) {
                        dx += x1 / r / 2 / 256 * (1200 - r);
                        dy += y1 / r / 2 / 256 * (1200 - r);

                        if (r < 12 + s.sz / 2) {
                            Kill(false);
                            s.Grow(1);
                            break;
                        }
                    }
                }
            }
        }

        void Toward(float xx, float yy, int range)
        {
            float x1 = xx - x;
            float y1 = yy - y;
            float xy = Sqr(x1 * x1 + y1 * y1) + 0.001f;
            if (xy < range) {
                dx += x1 / xy;
                dy += y1 / xy;
            }
        }

        /// <summary>
        /// Called by each shot while it scans squares. The point is the shot's position four steps
        /// ahead, taken relative to this square. If that point is within 100, the square gets a
        /// 30-unit push away from it plus a 30-unit push against the shot's heading, capped at 1.1
        /// * speed_nme. Shots update after enemies, so the square moves with this velocity at the
        /// start of its next Update.
        /// </summary>
        public void RunAway(float x1, float y1, float x2, float y2)
        {
            float x = (x1 - this.x) - (x1 - x2) * 4;
            float y = (y1 - this.y) - (y1 - y2) * 4;
            float x3 = x1 - x2;
            float y3 = y1 - y2;
            float r = Sqr(x * x + y * y) + 0.001f;
            float r2 = Sqr(x3 * x3 + y3 * y3) + 0.001f;

            if (r < 100) {
                x = -x / r * 30;
                y = -y / r * 30;
                x += x3 / r2 * 30;
                y += y3 / r2 * 30;
                dx += x;
                dy += y;
                float rr = Sqr(dx * dx + dy * dy);
                if (rr > speed_nme * 1.1f) {							//max speed
                    dx = dx / rr * speed_nme * 1.1f;
                    dy = dy / rr * speed_nme * 1.1f;
                }
            }
        }

        /// <summary>
        /// With points false, as from bombs and black holes, the square still explodes and shocks
        /// the grid but scores nothing and plays no hit sound.
        /// </summary>
        public override void Kill(bool points = true)
        {
            if (points) {
                score.IncScore(x, y, 100);
                float snd = (x - px) / PLAYFIELDW;
                float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                PlaySound(SoundFx.quarkhitsound, 1.1f, snd, vol);
            }
            for (int a = 0; a <= 15; a++) {
                part.Create(x, y, 6, color.r * 255, color.g * 255, color.b * 255, 0, 1);
            }
            gridpoint.Shockwave(x, y);
            Remove();
        }
    }

    /// <summary>
    /// Pinwheel: wanders without chasing the player, keeps about 28 units from other pinwheels
    /// (squared 800) and is swallowed by black holes. Worth 25 points.
    /// </summary>
    public class nme1 : entity
    {
        public static nme1 Create(float x, float y, int freeze, int close = 0)
        {
            if (nme1_list.Count > 300) return null;

            if (close == 0)
                SafeXY(ref x, ref y, px, py, 160);
            else
                SafeXY(ref x, ref y, px, py, 40, 1);

            float snd = (x - px) / PLAYFIELDW;
            float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
            PlaySound(SoundFx.nme1_born_snd, 1, snd, vol);

            // Pool -1 has no pool list, so pinwheels are never recycled and their GameObjects are
            // destroyed when removed.
            nme1 source = (nme1)CreateFromPool<nme1>(-1);
            source.x = x;
            source.y = y;
            source.r = 90;

            int a;
            float dx;

            a = Rand(0, 359);
            dx = Rnd(0.5f, 2);

            source.dx = Cos(a) * dx;
            source.dy = Sin(a) * dx;
            source.move = freeze;
            source.radius = 16;
            source.name = "pin_wheel";
            source.spriteName = "pink pinwheel";
            source.color = clr_pin;

            nme1_list.Add(source);
            return source;
        }

        public override void Update()
        {
            if (move > 0) {
                move -= 1 * speedScale;
                return;
            }

            r += 1 * speedScale;
            x += dx * speedScale;
            y += dy * speedScale;

            if (x < 8) {
                dx = Abs(dx);
                x += dx;
            } else if (x > PLAYFIELDW - 8) {
                dx = -Abs(dx);
                x += dx;
            }
            if (y < 8) {
                dy = Abs(dy);
                y += dy;
            } else if (y > PLAYFIELDH - 8) {
                dy = -Abs(dy);
                y += dy;
            }
            BlackHole();

            float x1, y1;
            foreach (var s in nme1_list) {
                if (s == this) continue;
                x1 = s.x - x;
                y1 = s.y - y;

                if (x1 * x1 + y1 * y1 < 800) {
                    dx -= Sgn(x1);
                    dy -= Sgn(y1);
                }
            }
            float rr = Sqr(dx * dx + dy * dy);
            if (rr > speed_nme1) {
                dx = dx / rr * speed_nme1;
                dy = dy / rr * speed_nme1;
            }

            x1 = x - px;
            y1 = y - py;

            if (x1 * x1 + y1 * y1 < 24f * 24f) {
                killer = true;
                if (KillPlayer()) Remove();
            }
        }

        void BlackHole()
        {
            foreach (var s in nme5_list) {
                if (s.active) {
                    float x1 = s.x - x;
                    float y1 = s.y - y;
                    float r = Sqr(x1 * x1 + y1 * y1) + 0.001f;

                    if (r < 75 + s.sz * 8) {
                        dx += x1 / r / 2 / 256 * (1200 - r);
                        dy += y1 / r / 2 / 256 * (1200 - r);

                        if (r < 12 + s.sz / 2) {
                            Kill(false);
                            s.Grow(1);
                            break;
                        }
                    }
                }
            }
        }

        public override void Kill(bool points = true)
        {
            if (points) {
                score.IncScore(x, y, 25);
                float snd = (x - px) / PLAYFIELDW;
                float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                PlaySound(SoundFx.quarkhitsound, 1, snd, vol);
            }
            for (int a = 0; a <= 15; a++) {
                part.Create(x, y, 6, color.r * 255, color.g * 255, color.b * 255, 0, 1);
            }
            gridpoint.Shockwave(x, y);
            Remove();
        }
    }

    /// <summary>
    /// Drifting enemy with random jitter, a half-strength pull toward the player and 50 points per
    /// kill.
    /// </summary>
    public class nme2 : entity
    {
        public static nme2 Create(float x, float y, int freeze, int close = 0)
        {
            if (nme2_list.Count > 300) return null;

            if (close == 0)
                SafeXY(ref x, ref y, px, py, 160);
            else
                SafeXY(ref x, ref y, px, py, 40, 1);

            float snd = (x - px) / PLAYFIELDW;
            float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
            PlaySound(SoundFx.nme2_born_snd, 1, snd, vol);

            nme2 source = (nme2)CreateFromPool<nme2>();
            source.x = x;
            source.y = y;

            int a;
            float dx;
            source.r = Rand(0, 359);

            a = Rand(0, 359);
            dx = Rnd(0.25f, 1);

            source.dx = Cos(a) * dx;
            source.dy = Sin(a) * dx;
            source.move = freeze;
            source.radius = 18;
            source.name = "blue diamonds";
            source.spriteName = "pink pinwheel";
            source.color = clr_diamond;

            nme2_list.Add(source);
            return source;
        }

        public override void Update()
        {
            if (move > 0) {
                move -= 1 * speedScale;
                return;
            }

            r += 1 * speedScale;
            x += dx * speedScale;
            y += dy * speedScale;

            // On half of all steps the velocity gets a random nudge of up to 0.2 per axis.
            if(Rand(0,1) > 0) {
                dx += Rnd(-.2f, .2f);
                dy += Rnd(-.2f, .2f);
            }

            if (x < 8) {
                dx = Abs(dx);
                x += dx;
            } else if (x > PLAYFIELDW - 8) {
                dx = -Abs(dx);
                x += dx;
            }
            if (y < 8) {
                dy = Abs(dy);
                y += dy;
            } else if (y > PLAYFIELDH - 8) {
                dy = -Abs(dy);
                y += dy;
            }
            BlackHole();
            Toward(px, py, PLAYFIELDW);

            float x1, y1;
            foreach (var s in nme2_list) {
                if (s == this) continue;
                x1 = s.x - x;
                y1 = s.y - y;

                if (x1 * x1 + y1 * y1 < 1300) {
                    dx -= Sgn(x1);
                    dy -= Sgn(y1);
                }
            }
            float rr = Sqr(dx * dx + dy * dy);
            if (rr > speed_nme2) {
                dx = dx / rr * speed_nme2;
                dy = dy / rr * speed_nme2;
            }

            x1 = x - px;
            y1 = y - py;

            if (x1 * x1 + y1 * y1 < 24f * 24f) {
                killer = true;
                if (KillPlayer()) Remove();
            }
        }

        /// <summary>
        /// Unlike the other enemies, this stops at the first active hole in range whether or not it
        /// was swallowed, so only one hole affects it per step.
        /// </summary>
        void BlackHole()
        {
            foreach (var s in nme5_list) {
                if (s.active) {
                    float x1 = s.x - x;
                    float y1 = s.y - y;
                    float r = Sqr(x1 * x1 + y1 * y1) + 0.001f;

                    if (r < 75 + s.sz * 8) {
                        dx += x1 / r / 2 / 256 * (1200 - r);
                        dy += y1 / r / 2 / 256 * (1200 - r);

                        if (r < 12 + s.sz / 2) {
                            Kill(false);
                            s.Grow(1);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Half the pull of the square's Toward, so these approach the player more slowly before
        /// the speed cap.
        /// </summary>
        void Toward(float xx, float yy, int range)
        {
            float x1 = xx - x;
            float y1 = yy - y;
            float xy = Sqr(x1 * x1 + y1 * y1) + 0.001f;
            if (xy < range) {
                dx += x1 / xy / 2;
                dy += y1 / xy / 2;
            }
        }

        public override void Kill(bool points = true)
        {
            if (points) {
                score.IncScore(x, y, 50);

                float snd = (x - px) / PLAYFIELDW;
                float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                PlaySound(SoundFx.quarkhitsound, 0.98f, snd, vol);
            }

            for (int a = 0; a <= 15; a++) {
                part.Create(x + Rand(-8, 8), y + Rand(-8, 8), 3, color.r * 255, color.g * 255, color.b * 255, 0, 1);
            }
            gridpoint.Shockwave(x, y);
            Remove();
        }
    }

    /// <summary>
    /// Splitting enemy: size 0 is the large form, which on a scoring kill breaks into three size-4
    /// small ones. Small ones are drawn smaller, hit and die within smaller radii, move slower and
    /// score 50 instead of 100.
    /// </summary>
    public class nme3 : entity
    {
        public int sz;

        /// <summary>
        /// The 10 and 16 scales replace the base scale of 20.
        /// </summary>
        public override void Draw()
        {
            base.Draw();
            if (sz != 0) obj.transform.localScale = new Vector3(10, 10, 1);
            else obj.transform.localScale = new Vector3(16, 16, 1);
        }

        public static nme3 Create(float x, float y, int size, int freeze,
            int close = 0)
        {
            if (nme3_list.Count > 100) return null;

            // Small pieces are placed with only the 40-unit close clearance so they appear where
            // the parent died; the large form keeps 160 units from the player.
            if (size != 0 || close != 0)
                SafeXY(ref x, ref y, px, py, 40, 1);
            else
                SafeXY(ref x, ref y, px, py, 160);

            if (size == 0) {
                float snd = (x - px) / PLAYFIELDW;
                float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                PlaySound(SoundFx.nme3_born_snd, 1, snd, vol);
            }

            nme3 source = (nme3)CreateFromPool<nme3>(2);
            source.x = x;
            source.y = y;
            source.sz = size;
            source.r = Rand(0, 359);

            int a;
            float dx;

            a = Rand(0, 359);
            dx = Rnd(0.25f, 2);

            source.dx = Cos(a) * dx;
            source.dy = Sin(a) * dx;
            source.move = freeze;
            // Size 4 gives a radius of 8, every other size 16.
            source.radius = (size == 4) ? 8 : 16;
            source.name = "purple square";
            source.spriteName = "purple square";
            source.color = clr_cube;

            nme3_list.Add(source);
            return source;
        }

        public override void Update()
        {
            if (move > 0) {
                move -= 1 * speedScale;
                return;
            }

            r += 1 * speedScale;
            x += dx * speedScale;
            y += dy * speedScale;

            if (x < 8) {
                dx = Abs(dx);
                x += dx;
            } else if (x > PLAYFIELDW - 8) {
                dx = -Abs(dx);
                x += dx;
            }
            if (y < 8) {
                dy = Abs(dy);
                y += dy;
            } else if (y > PLAYFIELDH - 8) {
                dy = -Abs(dy);
                y += dy;
            }

            Toward(px, py, PLAYFIELDW);
            BlackHole();
            float x1, y1;
            foreach (var s in nme3_list) {
                if (s == this) continue;
                x1 = s.x - x;
                y1 = s.y - y;

                // Separation distance shrinks with size: squared 1300 for large, 1220 for size 4.
                if (x1 * x1 + y1 * y1 < 1300 - sz * 20) {
                    dx -= Sgn(x1);
                    dy -= Sgn(y1);
                }
            }
            float rr = Sqr(dx * dx + dy * dy);
            // Size reduces the speed cap, by 1 for size 4.
            if (rr > speed_nme3 - (float)sz / 4) {
                dx = dx / rr * (speed_nme3 - (float)sz / 4);
                dy = dy / rr * (speed_nme3 - (float)sz / 4);
            }

            x1 = x - px;
            y1 = y - py;

            // Contact test is (12 - sz)² + 144: 288 for large, about 17 units, and 208 for small,
            // about 14.4.
            if (x1 * x1 + y1 * y1 < ((12 - sz) * (12 - sz)) + 12f * 12f) {
                killer = true;
                if (KillPlayer()) Remove();
            }
        }

        void BlackHole()
        {
            foreach (var s in nme5_list) {
                if (s.active) {
                    float x1 = s.x - x;
                    float y1 = s.y - y;
                    float r = Sqr(x1 * x1 + y1 * y1) + 0.001f;

                    if (r < 75 + s.sz * 8) {
                        dx += x1 / r / 2 / 256 * (1200 - r);
                        dy += y1 / r / 2 / 256 * (1200 - r);

                        if (r < 12 + s.sz / 2) {
                            Kill(false);
                            s.Grow(1);
                            break;
                        }
                    }
                }
            }
        }

        void Away(float xx, float yy, float range1)
        {
            float x1 = xx - x;
            float y1 = yy - y;
            float xy = Sqr(x1 * x1 + y1 * y1) + 0.001f;
            if (xy < range1) {
                dx -= x1 / xy * 2.5f;
                dy -= y1 / xy * 2.5f;
            }
        }

        void Toward(float xx, float yy, float range1)
        {
            float x1 = xx - x;
            float y1 = yy - y;
            float xy = Sqr(x1 * x1 + y1 * y1) + 0.001f;
            if (xy < range1) {
                dx += x1 / xy * 2.5f;
                dy += y1 / xy * 2.5f;
            }
        }

        /// <summary>
        /// Pitch factor f is 1 for large and 1.25 for small.
        /// </summary>
        public override void Kill(bool points = true)
        {
            float f = 1f;
            if (points) {
                if (sz == 0) {
                    score.IncScore(x, y, 100);
                    f = 1;
                } else {
                    score.IncScore(x, y, 50);
                    f = 1.25f;
                }
                float snd = (x - px) / PLAYFIELDW;
                float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                PlaySound(SoundFx.quarkhitsound, f, snd, vol);

                // Splitting happens only on scored kills of the large form and not while a bomb
                // blast runs, so bombs and black holes never spawn pieces.
                if (sz == 0 && bombtime <= 0) {
                    for (int j = 0; j <= 2; j++) {
                        Create(x + Rand(-30, 30), y + Rand(-30, 30), 4, 2, 1);
                    }
                }
            }

            for (int a = 0; a <= 15; a++) {
                part.Create(x, y, 3, color.r * 255, color.g * 255, color.b * 255, 0, 1);
            }
            gridpoint.Shockwave(x, y);
            Remove();
        }
    }

    /// <summary>
    /// Fast seeker: starts at speed 3 to 6, pulls toward the player four times as hard as a square,
    /// and can carry a bonus to its speed cap.
    /// </summary>
    public class nme4 : entity
    {
        /// <summary>
        /// Added to speed_nme4 in the cap; black hole explosions create seekers with 1, generators
        /// with 0.
        /// </summary>
        int mean;

        public override void Draw()
        {
            base.Draw();
            obj.transform.localScale = new Vector3(16, 16, 1);
        }

        public static nme4 Create(float x, float y, int freeze, int m = 0, int close = 0)
        {
            if (nme4_list.Count > 300) return null;

            if (close == 0)
                SafeXY(ref x, ref y, px, py, 160);
            else
                SafeXY(ref x, ref y, px, py, 40, 1);

            float snd = (x - px) / PLAYFIELDW;
            float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
            PlaySound(SoundFx.nme4_born_snd, 1, snd, vol);

            nme4 source = (nme4)CreateFromPool<nme4>(5);
            source.x = x;
            source.y = y;
            source.mean = m;
            source.r = Rand(0, 359);

            int a;
            float dx;
            a = Rand(0, 359);
            dx = Rnd(3, 6);

            source.dx = Cos(a) * dx;
            source.dy = Sin(a) * dx;
            source.move = freeze;
            source.radius = 12;
            source.name = "blue circle";
            source.color = clr_seeker;

            nme4_list.Add(source);
            return source;
        }

        public override void Update()
        {
            if (move > 0) {
                move -= 1 * speedScale;
                return;
            }

            r += 1 * speedScale;
            x += dx * speedScale;
            y += dy * speedScale;

            if (x < 8) {
                dx = Abs(dx);
                x += dx;
            } else if (x > PLAYFIELDW - 8) {
                dx = -Abs(dx);
                x += dx;
            }

            if (y < 8) {
                dy = Abs(dy);
                y += dy;
            } else if (y > PLAYFIELDH - 8) {
                dy = -Abs(dy);
                y += dy;
            }

            Toward(px, py, PLAYFIELDW);
            BlackHole();

            float x1, y1;
            foreach (var s in nme4_list) {
                if (s == this) continue;
                x1 = s.x - x;
                y1 = s.y - y;

                if (x1 * x1 + y1 * y1 < 976) {
                    dx -= Sgn(x1);
                    dy -= Sgn(y1);
                }
            }
            float rr = Sqr(dx * dx + dy * dy);
            if (rr > speed_nme4 + mean) {
                dx = dx / rr * (speed_nme4 + mean);
                dy = dy / rr * (speed_nme4 + mean);
            }

            x1 = x - px;
            y1 = y - py;

            // Contact when the squared distance is under 288, about 17 units.
            if (x1 * x1 + y1 * y1 < 288f) {
                killer = true;
                if (KillPlayer()) Remove();
            }
        }

        void BlackHole()
        {
            foreach (var s in nme5_list) {
                if (s.active) {
                    float x1 = s.x - x;
                    float y1 = s.y - y;
                    float r = Sqr(x1 * x1 + y1 * y1) + 0.001f;

                    if (r < 75 + s.sz * 6) {
                        dx += x1 / r / 2 / 512 * (700 - r);
                        dy += y1 / r / 2 / 512 * (700 - r);

                        // Seekers are pulled with a weaker force, (700 - distance) / 1024, and are
                        // swallowed only inside half the hole's size, without the extra 12 other
                        // enemies use.
                        if (r < s.sz / 2) {
                            Kill(false);
                            s.Grow(1);
                            break;
                        }
                    }
                }
            }
        }

        void Toward(float xx, float yy, int range1)
        {
            float x1 = xx - x;
            float y1 = yy - y;
            float xy = Sqr(x1 * x1 + y1 * y1) + 0.001f;
            if (xy < range1) {
                dx += x1 / xy * 4;
                dy += y1 / xy * 4;
            }
        }

        public override void Kill(bool points = true)
        {
            if (points) {
                score.IncScore(x, y, 10);

                float snd = (x - px) / PLAYFIELDW;
                float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                PlaySound(SoundFx.quarkhitsound, 1, snd, vol);
            }

            for (int a = 0; a <= 15; a++) {
                part.Create(x, y, 2, color.r * 255, color.g * 255, color.b * 255, a * 24 + r, 1);
            }
            gridpoint.Shockwave(x, y);
            Remove();
        }
    }

    /// <summary>
    /// Black hole: up to four at once. It becomes active on its first hit or first meal; active
    /// holes pull the grid, bend shots and particles and swallow other entities. Each hit shrinks
    /// it and each meal grows it, and past size 64 it bursts into seekers and butterflies.
    /// </summary>
    public class nme5 : entity
    {
        const int rcol = 255;
        const int gcol = 0;
        const int bcol = 0;

        /// <summary>
        /// Inactive holes are ignored by the BlackHole methods of most entities and by the particle
        /// steering.
        /// </summary>
        public bool active = false;
        public float sz;

        int absorbcount;
        int sndchindex;

        float gcenterx, gcentery;

        static int sndindex;
        bool ex;
        float pulse;

        /// <summary>
        /// Turning black is set after base.Draw has already coloured the sprite, so the change
        /// shows from the next frame; Create resets the colour for pooled reuse.
        /// </summary>
        public override void Draw()
        {
            base.Draw();

            if (active)
                color = Color.black;
        }

        public static nme5 Create(float x, float y, int size, int freeze,
            int close = 0)
        {
            if (nme5_list.Count > 3) return null;

            if (close == 0)
                SafeXY(ref x, ref y, px, py, 160);
            else
                SafeXY(ref x, ref y, px, py, 40, 1);

            float snd = (x - px) / PLAYFIELDW;
            float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
            PlaySound(SoundFx.nme5_born_snd, 1, snd, vol);

            nme5 source = (nme5)CreateFromPool<nme5>();
            // Spreads holes over eight sound channel indices, cycling 0 to 7.
            source.sndchindex = sndindex++;
            if (sndindex > 7) sndindex = 0;
            source.x = x;
            source.y = y;
            source.gcenterx = x;
            source.gcentery = y;
            source.sz = size;
            source.absorbcount = 0;
            source.active = false;
            source.r = Rand(0, 359);

            int a;
            float dx;

            a = Rand(0, 359);
            dx = Rnd(0.05f, 0.5f);

            source.dx = Cos(a) * dx;
            source.dy = Sin(a) * dx;
            source.move = freeze;
            source.name = "blackhole";
            source.spriteName = "blackhole";
            source.color = clr_sun;
            source.radius = 12;

            nme5_list.Add(source);
            return source;
        }

        public override void Update()
        {
            if (move > 0) {
                move -= 1 * speedScale;
                return;
            }

            r += 1 * speedScale;
            x += dx * speedScale;
            y += dy * speedScale;

            if (x < 16) {
                dx = Abs(dx);
                x += dx;
            } else if (x > PLAYFIELDW - 16) {
                dx = -Abs(dx);
                x += dx;
            }

            if (y < 16) {
                dy = Abs(dy);
                y += dy;
            } else if (y > PLAYFIELDH - 16) {
                dy = -Abs(dy);
                y += dy;
            }

            gcenterx = x + Sin(r * 3) * sz / 2.5f;
            gcentery = y + Cos(r * 3) * sz / 2.5f;

            if (active)
                Grid.Instance.Pull(x, y, 5 + (int)(sz / 2), 4);

            DoubleSun();
            float x1 = x - px;
            float y1 = y - py;

            // Contact radius squared is (12 + size/2)² + 144. Unlike other enemies the hole does
            // not flag itself killer, so Remove works and the hole disappears when it kills the
            // player.
            if (x1 * x1 + y1 * y1 < (12 + sz / 2) * (12 + sz / 2) + 12 * 12) {
                if (KillPlayer()) Remove();
                if (active && r % 60 == 0) {
                    for (int i = 0; i <= 7; i++)
                        part.Create(x + Sin(r) * sz * 1.15f + Sin(r + i * 45) * 3, y + Cos(r) * sz * 1.15f + Cos(r + i * 45) * 3,
                            7, rcol, gcol, bcol, r + i * 45, 1);
                }
            }
        }

        /// <summary>
        /// Interaction between holes within 2 * both sizes + 64. Each is moved toward the other,
        /// but when they overlap (closer than the sum of sizes) the push is reversed with a
        /// sideways part, so holes orbit rather than merge. Speed is capped at speed_nme5.
        /// </summary>
        void DoubleSun()
        {
            foreach (var s in nme5_list) {
                if (s == this) continue;
                float vx = s.x - x;
                float vy = s.y - y;

                // Push strength grows with how much bigger the other hole is, one unit per 8 size
                // points, clamped between 1 and 8.
                float oldp = (s.sz - sz) / 8;
                if (oldp < 1) oldp = 1;
                if (oldp > 8) oldp = 8;
                float p = oldp;

                float dr;
                dr = Sqr(vx * vx + vy * vy) + 0.001f;
                if (dr < s.sz * 2 + sz * 2 + 64) {
                    vx = vx / dr * p;
                    vy = vy / dr * p;

                    if (dr < s.sz + sz) {
                        vx = -vx - vy / 4;										// Move perpendicular to the other sun.
                        vy = -vy - vx / 4;
                    }
                    dx += vx;
                    dy += vy;

                    float a = Sqr(dx * dx + dy * dy);
                    if (a > speed_nme5) {
                        dx = dx / a * speed_nme5;
                        dy = dy / a * speed_nme5;
                    }
                }
            }
        }

        /// <summary>
        /// Every hit activates the hole and removes 0.75 size; points false drops it to 0. A
        /// size-20 hole survives 21 hits (4.25 left) and dies on the 22nd (3.5).
        /// </summary>
        public override void Kill(bool points = true)
        {
            if (!active) {
                active = true;
                gridpoint.Push(x, y, 6, 1);
            }
            sz = sz - 0.75f;

            if (!points) sz = 0;
            for (int a = 0; a <= 3; a++) {
                part.Create(x, y, 0, color.r * 255, color.g * 255, color.b * 255, 0, 1);
            }

            if (sz < 4) {
                gridpoint.Push(x, y, 8, 2);
                Remove();

                for (int a = 0; a <= 31; a++) {
                    part.Create(x, y, 0, color.r * 255, color.g * 255, color.b * 255, 0, 1);
                }

                if (points) {
                    var points2 = 150;
                    // Bonus for what the hole absorbed, using integer arithmetic: 5 absorptions
                    // give 5 * 6 / 3 * 5 = 50, for 200 before the multiplier.
                    points2 += absorbcount * (absorbcount + 1) / 3 * 5;
                    score.IncScore(x, y, points2);
                }

                float snd = (x - px) / PLAYFIELDW;
                float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                PlaySound(SoundFx.nme5_killed_snd, 1, snd, vol);
            } else {
                // Shrink pitch rises as the hole gets smaller: 1.1 + (64 - sz) / 64.
                float speed = 1.1f + (64 - sz) / 64;
                float snd2 = (x - px) / PLAYFIELDW;
                float vol2 = (1 - Abs(snd2) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                PlaySound(SoundFx.nme5_shrink_snd, speed, snd2, vol2);
            }
        }

        /// <summary>
        /// Called when the hole swallows something. Growth per meal rises with game time, 1 +
        /// gcount / 18000 in integer steps capped at 5, so at 40000 steps each meal adds 3.
        /// </summary>
        public void Grow(float amnt)
        {
            absorbcount++;
            float f = 1 + gcount / 18000;
            if (f > 5) f = 5;
            sz += amnt * f;

            if (!active) {
                active = true;
                gridpoint.Push(x, y, 6, 1);
            }

            // Past size 64 the hole bursts: 16 faster seekers on a 20-unit ring and 18 butterflies
            // on a 30-unit ring, each placed with close clearance from the player, and the hole is
            // removed.
            if (sz > 64) {
                for (int a = 0; a <= 15; a++) {
                    float x1 = x + Cos(a * 22.5f) * 20;
                    float y1 = y + Sin(a * 22.5f) * 20;

                    nme4.Create(x1, y1, 4, 1, 1);
                }
                for (int a = 0; a <= 17; a++) {
                    float x1 = x + Cos(a * 20) * 30;
                    float y1 = y + Sin(a * 20) * 30;

                    nme8.Create(x1, y1, 4, 1);
                }

                Remove();

                for (int a = 0; a <= 35; a++) {
                    part.Create(x + Sin(a * 10) * 20, y + Cos(a * 10) * 20, 0, color.r * 255, color.g * 255, color.b * 255, 0, 1);
                }

                float snd = (x - px) / PLAYFIELDW;
                float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                PlaySound(SoundFx.nme5_explode_snd, 1, snd, vol);
            } else {
                float snd = (x - px) / PLAYFIELDW;
                float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                PlaySound(SoundFx.nme5_grow_snd, 1, snd, vol);
            }
        }
    }

    /// <summary>
    /// Snake: a head at length 24 and a chain of tail segments linked through head and tail. Only
    /// the head steers and can be killed; segments follow the one ahead and absorb shots without
    /// dying. Killing the head makes the tail unravel one segment per step.
    /// </summary>
    public class nme6 : entity
    {
        /// <summary>
        /// Shared across all snakes; flipped at random on every third length and passed to tail
        /// segments as a rotation offset.
        /// </summary>
        static int segdir = 20;
        public bool ishead;
        bool die;
        public nme6 tail;
        public int sz;
        public nme6 head;
        public float rot;
        public int rotdir;

        public override void Draw()
        {
            base.Draw();
            if (ishead)
                obj.transform.localScale = new Vector3(16, 16, 1);
            else
                obj.transform.localScale = new Vector3(12, 12, 1);
        }

        /// <summary>
        /// Recursive: each call creates its segment, then the next one with length - 1, down to 0,
        /// so a head of length 24 yields 25 entities. Tails are added to the list before their
        /// heads, so segments update before the segment they follow.
        /// </summary>
        public static nme6 Create(float x, float y, int length, int freeze,
            int rr = 0, float hdx = 0f, float hdy = 0f, int close = 0)
        {
            if (nme6_list.Count > 384) return null;

            if (close == 0)
                SafeXY(ref x, ref y, px, py, 160);
            else
                SafeXY(ref x, ref y, px, py, 40, 1);

            nme6 source = (nme6)CreateFromPool<nme6>(4);

            source.x = x;
            source.y = y;

            source.r = Rand(0, 359);
            source.move = freeze;
            source.sz = length;
            source.die = false;
            source.radius = 7;
            source.name = "snake";
            source.spriteName = "snake";
            source.color = clr_snake;

            float dx;

            //if head...
            if (length == 24) {
                // Only length 24 is treated as a head: it gets the birth sound, a random turning
                // direction and a starting velocity along its heading, and rr is set to the
                // reverse of that heading for the tail.
                float snd = (x - px) / PLAYFIELDW;
                float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                PlaySound(SoundFx.nme6_born_snd, 1, snd, vol);

                source.ishead = true;
                source.head = null;
                source.rot = source.r;
                source.rotdir = Rand(0, 1);
                dx = Rnd(0.5f, 2);

                source.dx = Cos(source.rot) * dx;
                source.dy = Sin(source.rot) * dx;
                rr = (int)source.rot + 180;
                source.radius = 9;
            } else {
                source.ishead = false;
                source.dx = hdx;
                source.dy = hdy;
                source.color = clr_tail;
            }

            if (length > 0) {
                if (length % 3 == 0 && Rand(0, 1) == 1) segdir = -segdir;
                int ox = 0;
                int oy = 0;
                source.tail = Create(x + ox, y + oy, length - 1, freeze, rr + segdir, -ox, -oy);
                source.tail.head = source;
            } else
                source.tail = null;

            nme6_list.Add(source);
            return source;
        }

        /// <summary>
        /// While frozen, a dying segment hands its remaining freeze time and the die flag to its
        /// tail and explodes, so one segment disappears per step down the chain.
        /// </summary>
        public override void Update()
        {
            if (move > 0) {
                move -= 1 * speedScale;
                if (die) {
                    if (tail != null) {
                        tail.die = true;
                        tail.move = move;
                    }
                    Explode();
                }
                return;
            }

            float x1, y1, r, rm;
            // Segments further than 15 units from the one ahead move straight toward it at full
            // speed; closer ones drift gently so the chain does not bunch up. A distance of
            // exactly 0 is replaced to avoid dividing by zero.
            if (head != null) {
                x1 = head.x - x;
                y1 = head.y - y;
                r = Sqr(x1 * x1 + y1 * y1);

                var vt = new Vector3(x1, y1);
                // The segment ahead gets its rotation from this one's, lerped toward the bearing
                // between them.
                head.r = Mathf.Lerp(this.r, CalculateAngle(Vector3.zero, vt), 1 * speedScale);
                if (r > 15) {
                    dx = x1 / r * speed_nme6;
                    dy = y1 / r * speed_nme6;
                } else {
                    if (r == 0) r = 0.001f;
                    dx = x1 / r / 32;
                    dy = y1 / r / 32;
                }
            }
            // The head advances along rot and turns 4 degrees per step. The direction flips on any
            // roll above 90 of 1 to 1000, about 91% of steps, so the path wiggles.
            if (ishead) {
                dx += Cos(rot) * speed_nme6;
                dy += Sin(rot) * speed_nme6;
                if (rotdir == 0)
                    rot += 4 * speedScale;
                else
                    rot -= 4 * speedScale;

                if (Rand(1, 1000) > 90) rotdir = 1 - rotdir;
            }

            if (ishead) BlackHole();

            rm = Sqr(dx * dx + dy * dy);

            if (rm > speed_nme6) {
                dx = dx / rm * speed_nme6;
                dy = dy / rm * speed_nme6;
            }

            x += dx * speedScale;
            y += dy * speedScale;

            if (x < 8) {
                dx = Abs(dx);
                x += dx;
                // Bouncing off an edge also turns the heading 90 degrees so the head moves away
                // from the wall.
                rot += 90;
            } else if (x > PLAYFIELDW - 8) {
                dx = -Abs(dx);
                x += dx;
                rot += 90;
            }
            if (y < 8) {
                dy = Abs(dy);
                y += dy;
                rot += 90;
            } else if (y > PLAYFIELDH - 8) {
                dy = -Abs(dy);
                y += dy;
                rot += 90;
            }

            x1 = x - px;
            y1 = y - py;
            r = x1 * x1 + y1 * y1;

            // Any segment touching the player flags the whole chain as killer, so no part of the
            // snake is removed during the death sequence.
            if (r < 24f * 24f) {
                killer = true;
                MarkKiller();
                if (KillPlayer()) Remove();
            }
        }

        void BlackHole()
        {
            foreach (var s in nme5_list) {
                if (s.active) {
                    float x1 = s.x - x;
                    float y1 = s.y - y;
                    float r = Sqr(x1 * x1 + y1 * y1) + 0.001f;

                    if (r < 75 + s.sz * 5) {
                        dx += x1 / r / 2 / 512 * (1200 - r);
                        dy += y1 / r / 2 / 512 * (1200 - r);

                        if (r < 12 + s.sz / 2) {
                            Kill(false);
                            s.Grow(1);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the head dies: it scores 100 and starts the tail's die chain with 30 steps of
        /// freeze, or 300 when the head was killed without points. A hit on a segment only makes
        /// particles, yet the shot is still spent.
        /// </summary>
        public override void Kill(bool points = true)
        {
            int i;

            if (ishead) {
                if (points) {
                    score.IncScore(x, y, 100);

                    float snd = (x - px) / PLAYFIELDW;
                    float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                    PlaySound(SoundFx.quarkhitsound, 1, snd, vol);
                }

                for (i = 0; i <= 31; i++) {
                    part.Create(x, y, 0, color.r * 255, color.g * 255, color.b * 255, 0, 1);
                }
                gridpoint.Shockwave(x, y);
                if (tail != null) {
                    tail.die = true;
                    if (points) tail.move = 30;
                    else tail.move = 300;
                }
                Remove();
            } else {
                for (i = 0; i <= 7; i++) {
                    part.Create(x, y, 0, color.r * 255, color.g * 255, color.b * 255, 0, 1);
                }
            }
        }

        /// <summary>
        /// Walks the chain in both directions from this segment and flags every segment as killer.
        /// </summary>
        void MarkKiller()
        {
            var current = head;
            while (current != null) {
                current.killer = true;
                current = current.head;
            }

            current = tail;
            while (current != null) {
                current.killer = true;
                current = current.tail;
            }
        }

        void Explode()
        {
            Remove();
            int i;

            for (i = 0; i <= 7; i++) {
                part.Create(x, y, 0, color.r * 255, color.g * 255, color.b * 255, 0, 1);
            }
        }
    }

    /// <summary>
    /// Clone: chases the player, faces along its velocity, and fires a small fast butterfly at the
    /// player every 60 steps when within 220 units. Stops moving once it has killed the player.
    /// </summary>
    public class nme7 : entity
    {
        float shottime;
        float shotrange = 220, shotrate = 60;

        public static nme7 Create(float x, float y, int freeze, int close = 0)
        {
            // More than four clones allows a new one only on half of the rolls (50 of 101); more
            // than eight blocks creation entirely.
            if (nme7_list.Count > 3 && Rand(0, 100) > 50) return null;
            if (nme7_list.Count > 7) return null;

            if (close == 0)
                SafeXY(ref x, ref y, px, py, 160);
            else
                SafeXY(ref x, ref y, px, py, 40, 1);

            float snd = (x - px) / PLAYFIELDW;
            float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
            PlaySound(SoundFx.nme7_born_snd, 1, snd, vol);

            nme7 source = (nme7)CreateFromPool<nme7>();
            source.x = x;
            source.y = y;
            source.r = 90;

            int a;
            float dx;
            a = Rand(0, 359);
            dx = (int)Rnd(2, 4);

            source.dx = Cos(a) * dx;
            source.dy = Sin(a) * dx;
            source.move = freeze;
            source.radius = 16;
            source.name = "red clone";
            source.color = clr_clone;

            nme7_list.Add(source);
            return source;
        }

        public override void Update()
        {
            if (move > 0) {
                move -= 1 * speedScale;
                return;
            }

            if (killer) return;

            // The sprite angle follows the velocity direction instead of spinning.
            r = CalculateAngle(Vector3.zero, new Vector3(dx, dy, 0));

            x += dx * speedScale;
            y += dy * speedScale;

            ShootAtPlayer();

            if (x < 12) {
                dx = Abs(dx);
                x += dx;
            } else if (x > PLAYFIELDW - 12) {
                dx = -Abs(dx);
                x += dx;
            }
            if (y < 12) {
                dy = Abs(dy);
                y += dy;
            } else if (y > PLAYFIELDH - 12) {
                dy = -Abs(dy);
                y += dy;
            }

            Toward(px, py, PLAYFIELDW);
            BlackHole();
            float x1, y1;
            foreach (var s in nme7_list) {
                if (s == this) continue;
                x1 = s.x - x;
                y1 = s.y - y;

                if (x1 * x1 + y1 * y1 < 1476) {
                    dx -= Sgn(x1);
                    dy -= Sgn(y1);
                }
            }
            float rx = Sqr(dx * dx + dy * dy);
            if (rx > speed_nme7) {
                dx = dx / rx * speed_nme7;
                dy = dy / rx * speed_nme7;
            }

            x1 = x - px;
            y1 = y - py;

            if (x1 * x1 + y1 * y1 < 24f * 24f) {
                killer = true;
                if (KillPlayer()) Remove();
            }
        }

        void BlackHole()
        {
            foreach (var s in nme5_list) {
                if (s.active) {
                    float x1 = s.x - x;
                    float y1 = s.y - y;
                    float r = Sqr(x1 * x1 + y1 * y1) + 0.001f;

                    if (r < 75 + s.sz * 8) {
                        dx += x1 / r / 2 / 256 * (1200 - r);
                        dy += y1 / r / 2 / 256 * (1200 - r);

                        if (r < 12 + s.sz / 2) {
                            Kill(false);
                            s.Grow(1);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cooldown counts down by speedScale and refires at 0. The range check happens after the
        /// cooldown resets, so an out-of-range player costs a full 60-step wait.
        /// </summary>
        void ShootAtPlayer()
        {
            shottime -= 1 * speedScale;
            if (shottime < 0) shottime = 0;

            if (shottime == 0) {
                shottime = shotrate;
                Vector3 vpx = new Vector3(px, py);
                Vector3 vme = new Vector3(x, y);

                var dist = Vector3.Distance(vpx, vme);
                if (dist > shotrange) {
                    return;
                }

                // Bullets are butterflies made with close placement, then shrunk to 0.4 of the
                // radius, recoloured, sped up by 1.2 and given a 60-step lifetime. Creation can
                // fail when the butterfly cap is reached.
                var s = nme8.Create(x, y, 0, 1);
                if (s == null) return;
                s.radius *= 0.4f;
                s.color = Palette16.Instance.green;
                s.dx *= 1.2f;
                s.dy *= 1.2f;
                s.ttl = 60;
            }
        }

        void Toward(float xx, float yy, int range)
        {
            float x1 = xx - x;
            float y1 = yy - y;
            float xy = Sqr(x1 * x1 + y1 * y1) + 0.001f;
            if (xy < range) {
                dx += x1 / xy;
                dy += y1 / xy;
            }
        }

        /// <summary>
        /// Same dodge as the square's RunAway, capped with the square's speed value.
        /// </summary>
        public void RunAway(float x1, float y1, float x2, float y2)
        {
            float x = (x1 - this.x) - (x1 - x2) * 4;
            float y = (y1 - this.y) - (y1 - y2) * 4;
            float x3 = x1 - x2;
            float y3 = y1 - y2;
            float r = Sqr(x * x + y * y) + 0.001f;
            float r2 = Sqr(x3 * x3 + y3 * y3) + 0.001f;

            if (r < 100) {
                x = -x / r * 30;
                y = -y / r * 30;
                x += x3 / r2 * 30;
                y += y3 / r2 * 30;
                dx += x;
                dy += y;
                float rr = Sqr(dx * dx + dy * dy);
                if (rr > speed_nme * 1.1f) {							//max speed
                    dx = dx / rr * speed_nme * 1.1f;
                    dy = dy / rr * speed_nme * 1.1f;
                }
            }
        }

        public override void Kill(bool points = true)
        {
            if (points) {
                score.IncScore(x, y, 100);
                float snd = (x - px) / PLAYFIELDW;
                float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                PlaySound(SoundFx.quarkhitsound, 1.1f, snd, vol);
            }
            for (int a = 0; a <= 15; a++) {
                part.Create(x, y, 6, color.r * 255, color.g * 255, color.b * 255, 0, 1);
            }
            gridpoint.Shockwave(x, y);
            Remove();
        }
    }

    /// <summary>
    /// Butterfly: fast erratic chaser worth 10 points. Also used as the clones' timed bullets
    /// through ttl.
    /// </summary>
    public class nme8 : entity
    {
        /// <summary>
        /// Lifetime in steps when positive; 0 means the butterfly lives until killed.
        /// </summary>
        public float ttl;

        public override void Draw()
        {
            base.Draw();
            obj.transform.localScale = new Vector3(16, 16, 1);
        }

        public static nme8 Create(float x, float y, int freeze, int close = 0)
        {
            if (nme8_list.Count > 300) return null;

            if (close == 0)
                SafeXY(ref x, ref y, px, py, 160);
            else
                SafeXY(ref x, ref y, px, py, 40, 1);

            float snd = (x - px) / PLAYFIELDW;
            float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
            PlaySound(SoundFx.nme8_born_snd, 1, snd, vol);

            nme8 source = (nme8)CreateFromPool<nme8>(6);
            source.x = x;
            source.y = y;
            source.r = Rand(0, 359);

            int a;
            float dx;

            a = Rand(0, 359);
            dx = Rnd(3, 6);

            source.dx = Cos(a) * dx;
            source.dy = Sin(a) * dx;
            source.move = freeze;
            source.radius = 10;
            source.name = "blue butterflies";
            source.spriteName = "pink pinwheel";
            source.color = clr_butter;

            nme8_list.Add(source);
            return source;
        }

        public override void Update()
        {
            if (move > 0) {
                move -= 1 * speedScale;
                return;
            }

            // When the lifetime runs out the butterfly vanishes with a small puff and no score.
            if (ttl > 0) {
                ttl -= 1 * speedScale;
                if (ttl <= 0) {
                    Remove();
                    for (int jj = 0; jj < 3; jj++) {
                        part.Create(x, y, 0, color.r * 255, color.g * 255, color.b * 255, 0, 1);
                    }
                    return;
                } 
            }

            r += 1 * speedScale;
            x += dx * speedScale;
            y += dy * speedScale;

            if (x < 8) {
                dx = Abs(dx);
                x += dx;
            } else if (x > PLAYFIELDW - 8) {
                dx = -Abs(dx);
                x += dx;
            }

            if (y < 8) {
                dy = Abs(dy);
                y += dy;
            } else if (y > PLAYFIELDH - 8) {
                dy = -Abs(dy);
                y += dy;
            }

            Toward(px, py, PLAYFIELDW);
            BlackHole();

            float x1, y1;
            foreach (var s in nme8_list) {
                if (s == this) continue;
                x1 = s.x - x;
                y1 = s.y - y;

                // Butterflies repel each other weakly, an eighth of a unit per axis, within about
                // 22.6 units.
                if (x1 * x1 + y1 * y1 < 512) {
                    dx -= Sgn(x1) / 8;
                    dy -= Sgn(y1) / 8;
                }
            }

            float rx = Sqr(dx * dx + dy * dy);
            if (rx > speed_nme8) {
                dx = dx / rx * speed_nme8;
                dy = dy / rx * speed_nme8;
            }

            x1 = x - px;
            y1 = y - py;

            // Contact radius is radius * sqrt(2): about 14 units for a normal butterfly and about
            // 5.7 for a bullet with radius 4.
            if (x1 * x1 + y1 * y1 < radius*radius + radius*radius) {
                killer = true;
                if (KillPlayer()) Remove();
            }
        }

        void BlackHole()
        {
            foreach (var s in nme5_list) {
                if (s.active) {
                    float x1 = s.x - x;
                    float y1 = s.y - y;
                    float r = Sqr(x1 * x1 + y1 * y1) + 0.001f;

                    if (r < 75 + s.sz * 5) {
                        dx += x1 / r / 2 / 1024 * (500 - r);
                        dy += y1 / r / 2 / 1024 * (500 - r);

                        // Swallowed within 12 + size, a wider margin than most enemies; the pull
                        // is weak, (500 - distance) / 2048.
                        if (r < 12 + s.sz) {
                            Kill(false);
                            s.Grow(1);
                            break;
                        }
                    }
                }
            }
        }

        void Toward(float xx, float yy, float range1)
        {
            float x1 = xx - x;
            float y1 = yy - y;
            float xy = Sqr(x1 * x1 + y1 * y1) + 0.001f;
            if (xy < range1) {
                dx += x1 / xy * 2;
                dy += y1 / xy * 2;
            }
        }

        public override void Kill(bool points = true)
        {
            if (points) {
                score.IncScore(x, y, 10);

                float snd = (x - px) / PLAYFIELDW;
                float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);
                PlaySound(SoundFx.quarkhitsound, 1, snd, vol);
            }

            for (int a = 0; a <= 8; a++) {
                part.Create(x, y, 8, color.r * 255, color.g * 255, color.b * 255, 0, 1);
            }
            gridpoint.Shockwave(x, y);
            Remove();
        }
    }

    /// <summary>
    /// Power-up pickup: drifts, is collected on touch, can be swallowed by holes, and if left alone
    /// eventually turns into an enemy.
    /// </summary>
    public class pu : entity
    {
        int kind;
        float life;
        bool die;

        public static pu Create(float x, float y, int kind, int freeze)
        {
            // Up to 101 power-ups; the method returns null even when one is created.
            if (pu_list.Count > 100) return null;

            pu source = (pu)CreateFromPool<pu>();
            source.x = x;
            source.y = y;
            source.kind = kind;
            source.life = 0;
            source.r = Rand(0, 359);
            source.die = false;

            int a;
            float dx;

            a = Rand(0, 359);
            dx = Rnd(0.5f, 2);

            source.dx = Cos(a) * dx;
            source.dy = Sin(a) * dx;
            source.move = freeze;
            source.color = clr_powerup;
            source.radius = 20;
            source.name = "powerup";
            pu_list.Add(source);
            return null;
        }

        /// <summary>
        /// Collection is checked before the freeze countdown, so a frozen power-up can still be
        /// picked up. Ignored pickups age: after 200 steps those of kind above 1 seek each other,
        /// and after 400 kinds 0 and 1 become a butterfly.
        /// </summary>
        public override void Update()
        {
            float x1 = x - px;
            float y1 = y - py;

            // Collected within about 25.6 units (squared 656).
            if (x1 * x1 + y1 * y1 < 656f) {
                PowerUp();
                die = true;
                Remove();
            }

            if (move > 0) {
                move -= 1 * speedScale;
                return;
            }

            life += 1 * speedScale;
            r += 1 * speedScale;
            x += dx * speedScale;
            y += dy * speedScale;

            if (x < 8) {
                dx = Abs(dx);
                x += dx;
            } else if (x > PLAYFIELDW - 8) {
                dx = -Abs(dx);
                x += dx;
            }
            if (y < 8) {
                dy = Abs(dy);
                y += dy;
            } else if (y > PLAYFIELDH - 8) {
                dy = -Abs(dy);
                y += dy;
            }

            if (!die)
                BlackHole();

            // A roll above 96 on 0 to 100 (4 of 101) pulls it toward the player this step, so
            // pickups slowly wander closer.
            if (Rand(0, 100) > 96)
                Toward(px, py, PLAYFIELDW);

            // After 300 steps the two power-ups are drawn together. Once within about 22.6 units
            // both disappear and a butterfly generator with rate 20 and size 20 appears in their
            // place.
            if (life > 200) {
                if (kind > 1) {
                    //make the powerups made from powerups be generators
                    foreach (var p in pu_list) {
                        if (p == this || p.kind <= 1) continue;

                        x1 = p.x - x;
                        y1 = p.y - y;
                        float r = x1 * x1 + y1 * y1;

                        if (life > 300) // Make them closer together.
                        {
                            dx += Sgn(x1) / 64;
                            dy += Sgn(y1) / 64;
                            p.dx -= Sgn(x1) / 64;
                            p.dy -= Sgn(y1) / 64;
                        }

                        if (r < 512) {
                            p.Remove();
                            die = true;
                            ge.Create(x, y, 10, 20, 20, 20);

                            for (int i = 0; i <= 7; i++) {
                                part.Create(x, y, 0, color.r * 255, color.g * 255, color.b * 255, 0, 1);
                            }
                        }
                    }
                } else {
                    if (life > 400) {
                        die = true;
                        nme8.Create(x, y, 30, 0);
                        for (int i = 0; i <= 7; i++) {
                            part.Create(x, y, 0, color.r * 255, color.g * 255, color.b * 255, 0, 1);
                        }
                    }
                }
            }

            // Speed cap of 4, applied after all steering.
            float rr = Sqr(dx * dx + dy * dy) + 0.001f;
            if (rr > 4) {
                dx = dx / rr * 4;
                dy = dy / rr * 4;
            }

            if (die)
                Remove();
        }

        void BlackHole()
        {
            foreach (var s in nme5_list) {
                if (s.active) {
                    float x1 = s.x - x;
                    float y1 = s.y - y;

                    float a = Sqr(x1 * x1 + y1 * y1) + 0.001f;

                    if (a < 75 + s.sz * 5) {
                        dx += x1 / a / 16 / 256 * (400 - a);
                        dy += y1 / a / 16 / 256 * (400 - a);

                        if (a < 12 + s.sz) {
                            Kill();
                            s.Grow(1);
                            break;
                        }
                    }
                }
            }
        }

        //Basic functions for smooth acceleration and movement
        void Toward(float xx, float yy, float range)
        {
            float x1 = xx - x;
            float y1 = yy - y;
            float xy = Sqr(x1 * x1 + y1 * y1) + 0.001f;
            if (xy < range) {
                dx += x1 / xy;
                dy += y1 / xy;
            }
        }

        /// <summary>
        /// Swallowed by a black hole: particles only, no upgrade.
        /// </summary>
        public void Kill()
        {
            for (int a = 0; a <= 14; a++) {
                part.Create(x, y, 2, color.r * 255, color.g * 255, color.b * 255, a * 24 + r, 1);
            }
            Remove();
        }

        /// <summary>
        /// Applies the upgrade for kind 0 to 8. Timed upgrades add 20 * upgradetime steps; capped
        /// stocks (4 barrels, shot speed 5, 10 lives, 9 bombs) give 2000 points instead once full.
        /// Shields stack only up to two pickups' worth. mlen shifts the floating text left to
        /// roughly centre it.
        /// </summary>
        private void PowerUp()
        {
            string s = "";

            for (int i = 0; i <= 7; i++)
                part.Create(x, y, 2, color.r * 255, color.g * 255, color.b * 255, i * 24 + r, 1);

            switch (kind) {
                //shot back cannon
                case 0:
                    shot_back += 20 * upgradetime;
                    s = "Rear Cannon";
                    mlen = 15;
                    break;
                //side cannons
                case 1:
                    shot_side += 20 * upgradetime;
                    s = "Side Cannons";
                    mlen = 13;
                    break;
                //shot count
                case 2:
                    numshots++;
                    if (numshots > 4) {
                        numshots = 4;
                        s = "+2000";
                        mlen = 12;
                        score.IncScore(x, y, 2000);
                    } else {
                        s = "+Cannon";
                        mlen = 12;
                    }
                    break;
                //shot Speed
                case 3:
                    shotspeed++;
                    if (shotspeed > 5) {
                        shotspeed = 5;
                        s = "+2000";
                        score.IncScore(x, y, 2000);
                        mlen = 12;
                    } else {
                        s = "Speed Shots";
                        mlen = 12;
                    }
                    break;
                //extra life
                case 4:
                    if (numplayers > 9) {
                        s = "+2000";
                        score.IncScore(x, y, 2000);
                        mlen = 12;
                    } else {
                        numplayers++;
                        s = "+Life";
                        mlen = 12;
                    }
                    break;
                //extra bomb
                case 5:
                    if (numbombs > 8) {
                        s = "+2000";
                        score.IncScore(x, y, 2000);
                        mlen = 12;
                    } else {
                        numbombs++;
                        s = "+Bomb";
                        mlen = 10;
                    }
                    break;
                //shield
                case 6:
                    player_shield += 20 * upgradetime;
                    if (player_shield > ((20 * upgradetime) * 2))
                        player_shield = (20 * upgradetime) * 2;
                    s = "Shield";
                    mlen = 6;
                    break;
                //super shots
                case 7:
                    supershots += 20 * upgradetime;
                    s = "Super Shots";
                    mlen = 15;
                    break;
                //bouncy shots
                case 8:
                    bouncyshots += 20 * upgradetime;
                    s = "Bouncy Shots";
                    mlen = 15;
                    break;
            }

            float snd = (x - px) / PLAYFIELDW;
            float vol = (1 - Abs(snd) / 10) * (1 - Abs(y - py) / PLAYFIELDH / 10);

            PlaySound(SoundFx.pu_collect_snd, 1, snd, vol);

            nmeT.Create(s, x - mlen, y - 8, true);
        }

        /// <summary>
        /// Drops a power-up at a random spot away from the edges (x 250 to 518, y 150 to 426). Kind
        /// is chosen by a chain of rolls in which later checks override earlier ones; tp forces a
        /// kind.
        /// </summary>
        public static void MakePowerUp(int tp = -1)
        {
            int a = Rand(250, PLAYFIELDW - 250);
            int b = Rand(150, PLAYFIELDH - 150);

            int c = Rand(0, 1);
            // Base choice is rear or side cannons. With 20 of 101 chance it becomes a shield, and
            // then 55 of 101 of those become super or bouncy shots.
            if (Rand(0, 100) > 80) {
                c = 6;
                if (Rand(0, 100) > 45) c = 7 + Rand(0, 1);
            }

            // Shot speed below 5 wins when Rand(1, shotspeed) rolls 1: always at speed 1, one in
            // three at speed 3. A barrel count below 4 overrides it the same way, for example half
            // the time at 2 barrels.
            if (shotspeed < 5 && Rand(1f, shotspeed) < 2) c = 3;
            if (numshots < 4 && Rand(1, numshots) == 1) c = 2;
            // A cannon result may instead become a life when fewer than two lives remain, or a
            // bomb when fewer than two bombs remain, on 60 of 101 rolls.
            if (c < 2 && Rand(0, 100) > 40) {
                if (numplayers < 2) c = 4;
                else if (numbombs < 2) c = 5;
            }
            if (tp != -1) c = tp;
            Create(a, b, c, 2);
            gridpoint.Push(a, b, 6, 1);
        }
    }

    //shot code for the player
    public class shot : entity
    {
        /// <summary>
        /// Nominal speed; Update keeps the shot's velocity from falling below half of it.
        /// </summary>
        float sp;
        /// <summary>
        /// When non-null the shot counts as hostile: it only tests the player, and it never
        /// bounces.
        /// </summary>
        public entity enemyShot;
        public override void Draw()
        {
            base.Draw();
            obj.transform.localScale = new Vector3(6, 6, -1);
        }

        /// <summary>
        /// Up to 500 shots; returns null when full, so a volley can come out short.
        /// </summary>
        public static shot Create(float x, float y, float xd, float yd, float sp)
        {
            if (shot_list.Count < 500) {
                shot source = (shot)CreateFromPool<shot>(3);
                source.x = x;
                source.y = y;
                source.sp = sp;
                source.dx = xd;
                source.dy = yd;
                source.radius = 3;
                source.name = "shot";
                source.enemyShot = null;
                source.color = clr_shot;
                shot_list.Add(source);
                return source;
            } else
                return null;
        }

        /// <summary>
        /// Moves in two half-steps per update so fast shots do not skip over small enemies. Each
        /// half-step handles walls, collisions, hole deflection, the speed floor and the grid push,
        /// and stops once the shot dies.
        /// </summary>
        public override void Update()
        {
            bool kill = false;

            for (int j = 0; j <= 1; j++) {
                x += dx / 2 * speedScale;
                y += dy / 2 * speedScale;

                // Leaving the field steps the shot back by one full dx; it then reverses only
                // while bouncy shots are active, otherwise it dies.
                if (x < 0 || x > PLAYFIELDW - 1) {
                    x -= dx * 2 / 2;
                    if (bouncyshots == 0 || enemyShot != null)
                        kill = true;
                    else
                        dx = -dx;
                }

                if (y < 0 || y > PLAYFIELDH - 1) {
                    y -= dy * 2 / 2;
                    if (bouncyshots == 0 || enemyShot != null)
                        kill = true;
                    else
                        dy = -dy;
                }

                // With super shots active, hits still kill enemies but the shot keeps going.
                if (!kill) {
                    if (supershots > 0)
                        CheckCollisions();
                    else
                        kill = CheckCollisions();
                }

                if (!kill) {
                    BlackHole();
                }

                // Deflection can slow a shot; if its speed falls under half of sp it is rescaled
                // to exactly half, while a zero velocity is left alone.
                float l = Sqr(dx * dx + dy * dy);
                if (l < sp / 2 && l > 0) {
                    dx = dx / l * sp / 2;
                    dy = dy / l * sp / 2;
                }

                if (kill) {
                    Color c = clr_shot;
                    if (supershots > 0) c = clr_shot1;
                    else if (bouncyshots > 0) c = clr_shot2;
                    
                    for (int i = 0; i <= 3; i++) {
                        part.Create(x, y, 0, c.r * 255, c.g * 255, c.b * 255, 0, 1);
                    }

                    Remove();
                    break;
                }
                // Each live half-step pushes the grid slightly ahead of the shot, leaving a wake.
                gridpoint.Push(x + dx * 2, y + dy * 2, 3, 0.025f);
            }
        }

        /// <summary>
        /// Shots are deflected by active black holes within 75 + 5 * size but more than 32 units
        /// away.
        /// </summary>
        void BlackHole()
        {
            foreach (var s in nme5_list)
                if (s.active) {
                    Toward(s.x, s.y, 75 + s.sz * 5, s.sz / 4);
                }
        }

        void Toward(float xx, float yy, float range, float di)
        {
            float x1 = xx - x;
            float y1 = yy - y;

            if (x1 * x1 + y1 * y1 < range * range &&
                    x1 * x1 + y1 * y1 > 32f * 32f) {
                // The push is away from the hole, one unit per axis divided by 26 - size/4: 1/21
                // for a size-20 hole.
                x1 = -Sgn(x1) / (26f - di);
                y1 = -Sgn(y1) / (26f - di);
                dx += x1;
                dy += y1;
            }
        }

        /// <summary>
        /// Tests enemy lists in a fixed order and kills the first one hit, so one shot hits at most
        /// one enemy per half-step. Black holes come first and squares dodge as they are scanned.
        /// Squared hit radii include 260 (about 16 units) for squares, pinwheels and clones, and
        /// 148 (about 12) for seekers and line ends.
        /// </summary>
        bool CheckCollisions()
        {
            float x1;
            float y1;

            if (enemyShot != null) {
                x1 = x - px;
                y1 = y - py;
                if (x1 * x1 + y1 * y1 < 260f) {
                    enemyShot.killer = true;
                    KillPlayer();
                    return false;
                }
                return false;
            }

            foreach (var s in nme5_list) {
                x1 = x - s.x;
                y1 = y - s.y;
                if (x1 * x1 + y1 * y1 < (12 + s.sz / 2) * (12 + s.sz / 2)) {
                    s.Kill();
                    return true;
                }
            }

            foreach (var s in nme_list) {
                x1 = x - s.x;
                y1 = y - s.y;
                if (x1 * x1 + y1 * y1 < 260f) {
                    s.Kill();
                    return true;
                }
                // The dodge is triggered for every square scanned before a hit, not only the one
                // hit.
                s.RunAway(x, y, x + dx, y + dy);
            }

            foreach (var s in nme1_list) {
                x1 = x - s.x;
                y1 = y - s.y;
                if (x1 * x1 + y1 * y1 < 260f) {
                    s.Kill();
                    return true;
                }
            }

            foreach (var s in nme2_list) {
                x1 = x - s.x;
                y1 = y - s.y;
                if (x1 * x1 + y1 * y1 < 333f) {
                    s.Kill();
                    return true;
                }
            }

            foreach (var s in nme3_list) {
                x1 = x - s.x;
                y1 = y - s.y;
                if (x1 * x1 + y1 * y1 < 265 - s.sz * 3) {
                    s.Kill();
                    return true;
                }
            }

            foreach (var s in nme4_list) {
                x1 = x - s.x;
                y1 = y - s.y;
                if (x1 * x1 + y1 * y1 < 148f) {
                    s.Kill();
                    return true;
                }
            }

            foreach (var s in le_list) {
                x1 = x - s.x;
                y1 = y - s.y;
                if (x1 * x1 + y1 * y1 < 148f) {
                    s.Kill(true, -dx * 5, -dy * 5);
                    return true;
                }
            }

            foreach (var s in ge_list) {
                x1 = x - s.x;
                y1 = y - s.y;
                if (x1 * x1 + y1 * y1 < 144f + s.sz) {
                    s.Kill();
                    return true;
                }
            }

            foreach (var s in nme6_list) {
                x1 = x - s.x;
                y1 = y - s.y;
                if (x1 * x1 + y1 * y1 < 81 + s.sz) {
                    s.Kill();
                    return true;
                }
            }

            foreach (var s in nme7_list) {
                x1 = x - s.x;
                y1 = y - s.y;
                if (x1 * x1 + y1 * y1 < 260f) {
                    s.Kill();
                    return true;
                }
            }

            foreach (var s in nme8_list) {
                x1 = x - s.x;
                y1 = y - s.y;
                var d = x1 * x1 + y1 * y1;
                var c = (s.radius - 2);
                if (d < c*c + 4) {
                    s.Kill();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Local copy of the outer Rnd using the shared random instance.
        /// </summary>
        private static float Rnd(float s, float e)
        {
            return s + (float)random.NextDouble() * (e - s);
        }

        /// <summary>
        /// Spends one bomb. Everything is destroyed without points, the multiplier resets, new
        /// enemies are held back for 60 steps, and the player gets a 65-step shield.
        /// </summary>
        public static void Superbomb()
        {
            const float OBJ_R = 4;

            int spiral = 1;
            if (numbombs > 0) {
                PlaySound(SoundFx.super_bomb_snd, 1, 1, 1);
                bombtime = 60;
                numbombs--;

                var gl = clr_bomb;

                // 361 iterations with two particles each: one ring aimed at each degree and one
                // aimless burst, all starting within 4 units of the player.
                for (int i = 0; i <= spiral * 360; i++) {
                    float d = px + Rnd(0, OBJ_R);
                    float e = py + Rnd(0, OBJ_R);

                    part.Create(d, e, 1, gl.r * 255, gl.g * 255, gl.b * 255, i / spiral, 1);
                    part.Create(d, e, 9, gl.r * 255, gl.g * 255, gl.b * 255, 0, 1);
                }
                // DestroyAll uses Kill(false), so nothing killed by the bomb scores.
                GridWars.DestroyAll(true);
                score.ResetMultiplier();
                Grid.Instance.Pull(px, py, 60, 60);
                player_shield = 65;
            }
        }
    }
    #endregion

    /// <summary>
    /// Player ship, not pooled. It reads both joysticks and the keyboard, moves the shared px/py,
    /// fires volleys and ticks the timed upgrades; collisions are detected by the enemies
    /// themselves through KillPlayer.
    /// </summary>
    public class player : entity
    {
        /// <summary>
        /// Current movement vector per step; kept after input stops and decayed gradually so the
        /// ship glides.
        /// </summary>
        public Vector3 dir = Vector3.zero;

        FixedJoystick direction;
        FixedJoystick fire;
        PixelButton bomb;

        public static player Create() {
            player source = new player();
            source.name = "player";
            source.radius = 12;
            source.color = Color.white;
            return source;
        }

        /// <summary>
        /// The fade-in from move is skipped by zeroing it around base.Draw. hasTrail is set after
        /// the base call, so the trail is attached on the following draw. The object is hidden
        /// during the death timer and after game over.
        /// </summary>
        public override void Draw() {
            float tmover = move;
            move = 0;
            base.Draw();
            move = tmover;

            hasTrail = true;
            if(obj)
                obj.SetActive(!gameover && dieTime <= 0);
        }

        /// <summary>
        /// Outside live play, the player marks itself removed and holds dying true so KillPlayer
        /// refuses. During play it clears both, counts down spawn protection and finds the UI
        /// controls lazily, returning until all three exist.
        /// </summary>
        public void Update()
        {
            if (gameover || dieTime > 0 || Instance.showTitle || Instance.paused) {
                remove = true;
                GridWars.dying = true;
                return;
            }   

            dying = false;
            remove = false;

            if (move > 0) {
                move -= 1 * speedScale;
            }

            if (!direction) {
                direction = GameObject.Find("Move - Fixed Joystick").GetComponent<FixedJoystick>();
            }
            if (!fire) {
                fire = GameObject.Find("Fire - Fixed Joystick").GetComponent<FixedJoystick>();
            }
            if (!bomb) {
                bomb = GameObject.Find("BombButton").GetComponent<PixelButton>();
            }
            if (!direction || !fire || !bomb) return;

            bomb.pulse = numbombs > 0 ? 1.5f : 0;

            float jdx, jdy, jfx, jfy;
            jdx = direction.Horizontal;
            jdy = direction.Vertical;
            // With no stick input the per-axis speed defaults to 0.8 of the maximum, 5.2, which is
            // what keyboard movement uses. A stick scales it from 1 to 6.5 by how far it is
            // pushed.
            float currentSpeedX = MAXPLAYERSPEED * 0.8f;
            if (jdx != 0) {
                float v = jdx < 0 ? -jdx : +jdx;
                currentSpeedX = Mathf.Lerp(1, MAXPLAYERSPEED, v);
            }
            float currentSpeedY = MAXPLAYERSPEED * 0.8f;
            if (jdy != 0) {
                float v = jdy < 0 ? -jdy : +jdy;
                currentSpeedY = Mathf.Lerp(1, MAXPLAYERSPEED, v);
            }

            if (Input.GetKeyDown("space")) {
                Instance.ExplodeSuperBomb();
            }

            // WASD adds to the stick axes, so keyboard and stick can combine to more than one
            // unit.
            jdx += Input.GetKey("a") ? -1 : 0;
            jdx += Input.GetKey("d") ? 1 : 0;
            jdy += Input.GetKey("w") ? 1 : 0;
            jdy += Input.GetKey("s") ? -1 : 0;

            jfx = fire.Horizontal;
            jfy = fire.Vertical;

            jfx += Input.GetKey(KeyCode.LeftArrow) ? -1 : 0;
            jfx += Input.GetKey(KeyCode.RightArrow) ? 1 : 0;
            jfy += Input.GetKey(KeyCode.UpArrow) ? 1 : 0;
            jfy += Input.GetKey(KeyCode.DownArrow) ? -1 : 0;

            dx = jdx * currentSpeedX * speedScale;
            dy = jdy * currentSpeedY * speedScale;

            var dir = new Vector3(dx, dy);
            // Without input the old vector is lerped toward zero by 5% per step times speedScale;
            // with input it is replaced outright.
            if (jdx == 0 && jdy == 0) {
                this.dir = Vector3.Lerp(this.dir, dir, 0.05f * speedScale);
            } else {
                this.dir = dir;
            }

            r = Mathf.Lerp(r, CalculateAngle(Vector3.zero, this.dir), 0.45f * speedScale);

            GridWars.px += this.dir.x;
            GridWars.py += this.dir.y;

            // An exactly zero vector becomes straight up so the exhaust direction below can be
            // normalised.
            if (this.dir == Vector3.zero) this.dir.y = 1;

            // Orange exhaust particles trail behind the ship only while no TrailRenderer exists
            // and spawn protection is 10 or less; under OpenGL rendering they are flung four times
            // faster, and at low detail they are given a shorter life.
            if (move <= 10 && trail == null) {
                var trailDir = this.dir.normalized * -1;
                var c = Palette16.Instance.orange;
                for (int i = 0; i < 2; i++) {
                    var b = part.Create(GridWars.px + trailDir.x * 8, GridWars.py + trailDir.y * 8, 0, 255, 255, 255, 0, 0.125f);
                    b.dx = trailDir.x;
                    b.dy = trailDir.y;

                    if (PixelRender.Instance.openGLRendering) {
                        b.dx *= 4;
                        b.dy *= 4;
                    }

                    b.r = c.r * 255;
                    b.g = c.g * 255;
                    b.b = c.b * 255;
                    b.active *= 1.2f;
                    if (PixelRender.Instance.lowLOD > 0) {
                        b.active *= 0.8f;
                    }
                }
            }

            // Net effect: the position is clamped to 8 units inside every edge.
            float xn = px;
            float yn = py;
            if (xn < 16) {
                if (xn < 8) xn = 8;
            } else if (xn > PLAYFIELDW - 16 && xn > PLAYFIELDW - 8)
                xn = PLAYFIELDW - 8;

            if (yn < 16) {
                if (yn < 8) yn = 8;
            } else if (yn > PLAYFIELDH - 16 && yn > PLAYFIELDH - 8)
                yn = PLAYFIELDH - 8;
            GridWars.px = xn;
            GridWars.py = yn;

            // Firing happens after the move so volleys leave from the new position, then the ship
            // is pulled by black holes and timers tick.
            Shoot(jfx, jfy);
            BlackHole();
            UpdateTimedUpgrades();
            CheckLineCollision();
        }

        public bool HasShield()
        {
            return GridWars.player_shield > 0;
        }

        /// <summary>
        /// Each timer counts down by speedScale and is left slightly negative rather than clamped;
        /// the rest of the code tests them with &gt; 0.
        /// </summary>
        private void UpdateTimedUpgrades()
        {
            //back shot
            if (shot_back > 0)
                shot_back -= 1 * speedScale;
            //side shots
            if (shot_side > 0)
                shot_side -= 1 * speedScale;
            //personal shield
            if (player_shield > 0) {
                player_shield -= 1 * speedScale;
            }
            //super shots
            if (supershots > 0)
                supershots -= 1 * speedScale;
            //bouncy shots
            if (bouncyshots > 0)
                bouncyshots -= 1 * speedScale;
        }

        /// <summary>
        /// Fires a volley toward the fire input when the cooldown reaches 0. The input is
        /// normalised so diagonal keys do not fire faster, and no volley or sound happens without
        /// fire input, although the cooldown is reset anyway.
        /// </summary>
        private void Shoot(float jdfx, float jdfy)
        {
            shottimer -= 1 * speedScale;
            if (shottimer < 0) shottimer = 0;

            if (shottimer == 0) {
                float len;
                float xdir, ydir;

                // Debug patterns use a different cooldown table and spread; the normal branch
                // below is used when debug is false.
                if (debug) {
                    shottimer = 4;
                    if (numshots == 2) shottimer = 2 * 4;
                    if (numshots == 3) shottimer = 10;
                    if (numshots == 4) shottimer = 2 * 4;

                    if (jdfx != 0 || jdfy != 0) {
                        len = Sqr(jdfx * jdfx + jdfy * jdfy);
                        jdfx = jdfx / len;
                        jdfy = jdfy / len;

                        if (numshots == 1) {
                            xdir = jdfx * shotspeed * 2;
                            ydir = jdfy * shotspeed * 2;

                            shot.Create(px, py, xdir, ydir, shotspeed * 2);
                        }
                        if (numshots == 2) {
                            xdir = jdfx * shotspeed * 2;
                            ydir = jdfy * shotspeed * 2;
                            TFormR(0, 0, 12, ref xdir, ref ydir);
                            shot.Create(px + 25 * xdir, py + 25 * ydir, xdir, ydir, shotspeed * 2);
                            xdir = jdfx * shotspeed * 2;
                            ydir = jdfy * shotspeed * 2;
                            TFormR(0, 0, -12, ref xdir, ref ydir);
                            shot.Create(px + 25 * xdir, py + 25 * ydir, xdir, ydir, shotspeed * 2);
                        }
                        if (numshots == 3) {
                            xdir = jdfx * shotspeed * 2;
                            ydir = jdfy * shotspeed * 2;
                            TFormR(0, 0, +3, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, shotspeed * 2);
                            xdir = jdfx * shotspeed * (2.05f);
                            ydir = jdfy * shotspeed * (2.05f);
                            TFormR(0, 0, +2.5f, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, shotspeed * (2.05f));
                            xdir = jdfx * shotspeed * (2.05f);
                            ydir = jdfy * shotspeed * (2.05f);
                            TFormR(0, 0, +0, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, shotspeed * (2.05f));
                            xdir = jdfx * shotspeed * (2.05f);
                            ydir = jdfy * shotspeed * (2.05f);
                            TFormR(0, 0, -2.5f, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, shotspeed * (2.05f));
                            xdir = jdfx * shotspeed * 2;
                            ydir = jdfy * shotspeed * 2;
                            TFormR(0, 0, -3, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, shotspeed * 2);
                        }
                        if (numshots == 4) {
                            xdir = jdfx * shotspeed * 2;
                            ydir = jdfy * shotspeed * 2;
                            TFormR(0, 0, -2, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, shotspeed * 2);
                            xdir = jdfx * shotspeed * (2 + 0.25f);
                            ydir = jdfy * shotspeed * (2 + 0.25f);
                            shot.Create(px, py, xdir, ydir, shotspeed * (2 + 0.25f));
                            xdir = jdfx * shotspeed * 2;
                            ydir = jdfy * shotspeed * 2;
                            TFormR(0, 0, +2, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, shotspeed * 2);
                        }
                        if (shot_back > 0) {
                            xdir = jdfx * shotspeed * 2;
                            ydir = jdfy * shotspeed * 2;
                            TFormR(0, 0, -180, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, shotspeed * 2);
                        }
                        if (shot_side > 0) {
                            xdir = jdfx * shotspeed * 2;
                            ydir = jdfy * shotspeed * 2;
                            TFormR(0, 0, 90, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, shotspeed * 2);
                            xdir = jdfx * shotspeed * 2;
                            ydir = jdfy * shotspeed * 2;
                            TFormR(0, 0, -90, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, shotspeed * 2);
                        }
                        PlaySound(SoundFx.shot_born_snd);
                    }
                } else {
                    // Cooldown grows with barrel count through integer division: 4 steps for one
                    // barrel, 5 for two or three, 6 for four.
                    shottimer = 4 + numshots / 2;

                    if (jdfx != 0 || jdfy != 0) {
                        len = Sqr(jdfx * jdfx + jdfy * jdfy);
                        jdfx = jdfx / len;
                        jdfy = jdfy / len;

                        int k = -1;
                        // Odd barrel counts fire one centre shot at 3.2 times shot speed; every
                        // count above one adds a pair at plus and minus k degrees, 2 for even
                        // counts and 4 for odd. Four barrels add a further pair at plus and minus
                        // 5, giving spreads of ±2 and ±5.
                        if (numshots % 2 == 1) {					// Odd
                            xdir = jdfx * shotspeed * 3.2f;
                            ydir = jdfy * shotspeed * 3.2f;
                            TFormR(0, 0, 0, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, (shotspeed) * 3.2f);
                        }
                        if (numshots > 1) {
                            if (numshots % 2 == 0)
                                k = 2;
                            else
                                k = 4;
                            xdir = jdfx * shotspeed * (3.15f);
                            ydir = jdfy * shotspeed * (3.15f);
                            TFormR(0, 0, k, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, (shotspeed) * (3.15f));
                            xdir = jdfx * shotspeed * (3.15f);
                            ydir = jdfy * shotspeed * (3.15f);
                            TFormR(0, 0, -k, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, (shotspeed) * (3.15f));
                        }

                        if (numshots > 3) {
                            if (numshots == 4)
                                k = 5;
                            else
                                k = 5;
                            xdir = jdfx * shotspeed * (3.1f);
                            ydir = jdfy * shotspeed * (3.1f);
                            TFormR(0, 0, k, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, (shotspeed) * (3.1f));
                            xdir = jdfx * shotspeed * (3.1f);
                            ydir = jdfy * shotspeed * (3.1f);
                            TFormR(0, 0, -k, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, (shotspeed) * (3.1f));
                        }

                        // Rear and side cannons fire at 3 times shot speed, slower than the
                        // forward barrels.
                        if (shot_back > 0) {
                            xdir = jdfx * shotspeed * (3);
                            ydir = jdfy * shotspeed * (3);
                            TFormR(0, 0, -180, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, (shotspeed) * (3));
                        }
                        if (shot_side > 0) {					// Slower side shots
                            xdir = jdfx * shotspeed * (3);
                            ydir = jdfy * shotspeed * (3);
                            TFormR(0, 0, 90, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, (shotspeed) * (3));
                            xdir = jdfx * shotspeed * (3);
                            ydir = jdfy * shotspeed * (3);
                            TFormR(0, 0, -90, ref xdir, ref ydir);
                            shot.Create(px, py, xdir, ydir, (shotspeed) * (3));
                        }

                        PlaySound(SoundFx.shot_born_snd);
                    }
                }
            }
        }

        /// <summary>
        /// Every black hole, active or not, drags the ship toward it when within 10 times its size,
        /// by size/30 units per step: a size-30 hole within 300 units pulls 1 unit per step.
        /// </summary>
        private void BlackHole()
        {
            foreach (var s in nme5_list) {
                float x = s.x - px;
                float y = s.y - py;
                float r = Sqr(x * x + y * y);
                if (r < s.sz * 10) {
                    x = x / r / 6 / 5 * s.sz;
                    y = y / r / 6 / 5 * s.sz;
                    px += x;
                    py += y;
                }
            }
        }

        private void CheckLineCollision()
        {
        }

        /// <summary>
        /// Only the movement vector is cleared; position is set by CenterPlayer through px/py.
        /// </summary>
        public void Reset()
        {
            dir = Vector3.zero;
        }
    }
}
