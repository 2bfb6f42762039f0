/*
 * Does the engine's part for the game's scripts, as a console program: it creates a scene's
 * objects with the names the scripts look up, runs frames through the engine stand-in, delivers
 * touches, keys and button clicks read from standard input, one command a line, and writes the
 * screen. Scenes: game (the default), gl, drawdemo, player2d and player3d.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        // The scene comes from the first argument, "game" when there is none. Commands are read
        // until standard input ends, and each reply is printed as returned, because replies carry
        // their own newlines.
        Host.Build(args.Length > 0 ? args[0] : "game");
        string line;
        while ((line = Console.ReadLine()) != null) Console.Write(Host.Command(line));
    }
}

public static class Host
{
    /// <summary>
    /// Set by Build, and read by Status to choose what to report.
    /// </summary>
    static string scene;
    /// <summary>
    /// Objects by the name New gave them. A later New with the same name replaces the entry, so
    /// lookups get the newest object, and Object throws for a name that is not here.
    /// </summary>
    static readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
    /// <summary>
    /// Joysticks being touched now. The first touch on a stick sends pointer-down and later ones
    /// drag it. A release sends pointer-up only for a stick in this set.
    /// </summary>
    static readonly HashSet<Joystick> held = new HashSet<Joystick>();
    /// <summary>
    /// Images in drawing order: Screenshot takes the first shown one as the bottom layer and paints
    /// each later one over it.
    /// </summary>
    static readonly List<Image> screen = new List<Image>();

    public static GameObject Object(string name) { return objects[name]; }

    /// <summary>
    /// Clears the engine and all host state before building, so every Build starts from an empty
    /// scene. An unknown name throws only after that clearing.
    /// </summary>
    public static void Build(string name)
    {
        Engine.Clear();
        objects.Clear();
        held.Clear();
        screen.Clear();
        scene = name;
        switch (name) {
            case "game": case "gl": BuildGame(name == "gl"); break;
            case "drawdemo":
                screen.Add(New("DrawDemo").AddComponent<Image>());
                Object("DrawDemo").AddComponent<DrawDemo>();
                break;
            case "player2d": case "player3d": BuildPlayer(name == "player3d"); break;
            default: throw new ArgumentException("unknown scene " + name);
        }
    }

    static GameObject New(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        objects[name] = go;
        return go;
    }

    /// <summary>
    /// Adding the RectTransform replaces the plain transform and keeps its parent link, so the
    /// position given is the world position even under a parent.
    /// </summary>
    static RectTransform Rect(string name, GameObject parent, float x, float y, float w, float h)
    {
        var rt = New(name, parent).AddComponent<RectTransform>();
        rt.position = new Vector3(x, y, 0);
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }

    /// <summary>
    /// The label is a child object named with " Text" appended, covering the same rectangle as the
    /// button.
    /// </summary>
    static void Button(string name, string label, float x, float y, float w, float h)
    {
        var button = Rect(name, null, x, y, w, h).gameObject;
        button.AddComponent<Image>();
        button.AddComponent<PixelButton>();
        var text = Rect(name + " Text", button, x, y, w, h).gameObject.AddComponent<Text>();
        text.text = label;
        text.alignment = TextAnchor.MiddleCenter;
    }

    /// <summary>
    /// The stick is 200 by 200 and holds a background of the same size. The 100 by 100 handle sits
    /// under the background, and all three share the centre (x, y).
    /// </summary>
    static T Stick<T>(string name, GameObject parent, float x, float y) where T : Joystick, new()
    {
        var stick = Rect(name, parent, x, y, 200, 200).gameObject.AddComponent<T>();
        stick.background = Rect(name + " Background", stick.gameObject, x, y, 200, 200);
        stick.handle = Rect(name + " Handle", stick.background.gameObject, x, y, 100, 100);
        return stick;
    }

    static void BuildGame(bool gl)
    {
        Application.identifier = "com.example.gridwars";
        // Ads are on only when the ADS environment variable is exactly "on".
        New("GridWars").AddComponent<GridWars>().enableAds = Environment.GetEnvironmentVariable("ADS") == "on";
        New("Main Camera").AddComponent<Camera>();
        var canvas = New("DrawCanvas");
        New("PixelRender", canvas).AddComponent<PixelRender>().openGLRendering = gl;
        screen.Add(Rect("GridImage", canvas, 512, 384, 1024, 768).gameObject.AddComponent<Image>());
        // GameImage is added after GridImage, so in screenshots it is drawn over the grid.
        screen.Add(Rect("GameImage", canvas, 512, 384, 1024, 768).gameObject.AddComponent<Image>());
        New("Entities");
        New("Particles");
        var controls = New("Controls");
        Stick<FixedJoystick>("Move - Fixed Joystick", controls, 150, 150);
        Stick<FixedJoystick>("Fire - Fixed Joystick", controls, 874, 150);
        Button("BombButton", "Bomb", 874, 400, 120, 120);
        Button("BMessage", "", 512, 500, 400, 80);
        Button("BScore", "", 512, 740, 200, 48);
        Button("BLives", "", 150, 740, 200, 48);
        Button("BBombs", "", 874, 740, 200, 48);
        Button("BMult", "", 330, 740, 120, 48);
        Button("PlayButton", "Play", 512, 300, 240, 80);
        Button("SoundsButton", "Sounds", 512, 200, 240, 60);
        Button("PrivacyButton", "Privacy", 512, 120, 240, 60);
        New("BTitle").AddComponent<Image>();
        New("GameUI").AddComponent<GameUI>();
        New("HideControl").AddComponent<HideControl>();
        New("GooglePlayServices").AddComponent<GooglePlayServices>();
        // Five named sounds plus spawn1 to spawn8, thirteen audio sources in all.
        foreach (string sound in new[] { "shoot1", "bomb", "powerup", "hit", "spawn" }.Concat(Enumerable.Range(1, 8).Select(i => "spawn" + i)))
            New(sound).AddComponent<AudioSource>();
        if (gl) New("DrawGL").AddComponent<GLRender>();
    }

    static void BuildPlayer(bool threeD)
    {
        var stick = Stick<FloatingJoystick>("Joystick", null, 0, 0);
        var player = New("Player");
        if (threeD) player.AddComponent<Player3DExample>().joystick = stick;
        else player.AddComponent<Player2DExample>().joystick = stick;
    }

    /// <summary>Runs one command line and returns what it prints.</summary>
    public static string Command(string line)
    {
        // Empty words are dropped, so rest rejoins the remaining words with single spaces and
        // repeated spaces inside a name collapse.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        string rest = string.Join(" ", words.Skip(1));
        switch (words[0]) {
            case "frames":
                // Exactly one integer is needed. A count of zero or less runs no frames but still
                // prints the status.
                if (words.Length != 2 || !int.TryParse(words[1], out int frames)) return "frames needs a count: " + line + "\n";
                for (int i = frames; i > 0; i--) Engine.RunFrame();
                return Status() + "\n";
            case "click": return Click(rest);
            case "touch":
                // The last two words are the coordinates and everything between them is the name.
                // For example, "touch Move - Fixed Joystick 160 170" gives the name "Move - Fixed
                // Joystick" with x 160 and y 170. At least four words ensure the name is not
                // empty.
                if (words.Length < 4 || !float.TryParse(words[^2], out float x) || !float.TryParse(words[^1], out float y))
                    return "touch needs a name and two numbers: " + line + "\n";
                string name = string.Join(" ", words.Skip(1).SkipLast(2));
                var stick = FindJoystick(name);
                if (stick == null) return name + " is not a joystick\n";
                var touch = new PointerEventData { position = new Vector2(x, y) };
                // HashSet.Add is true only when the stick was not yet held, which makes this touch
                // the press and any later one a drag.
                if (held.Add(stick)) stick.OnPointerDown(touch);
                else stick.OnDrag(touch);
                return "";
            case "release":
                var released = FindJoystick(rest);
                if (released == null) return rest + " is not a joystick\n";
                // Releasing a stick that is not held sends nothing and prints nothing.
                if (held.Remove(released)) released.OnPointerUp(new PointerEventData());
                return "";
            // The key stays held until a keyup for the same name. GetKeyDown sees it only during
            // the next frame.
            case "key": Input.SetKey(rest, true); return "";
            case "keyup": Input.SetKey(rest, false); return "";
            case "screenshot": return Screenshot(rest);
            default: return "unknown command: " + line + "\n";
        }
    }

    /// <summary>
    /// Null both for a name not in the scene and for an object without a Joystick component.
    /// </summary>
    static Joystick FindJoystick(string name) { return objects.TryGetValue(name, out var go) ? go.GetComponent<Joystick>() : null; }

    static string Click(string name)
    {
        // Visibility is checked before the name, so a hidden object is reported as not shown even
        // if it is not a button.
        if (!objects.TryGetValue(name, out var clicked)) return name + " is not in this scene\n";
        // activeInHierarchy also counts a parent that is hidden.
        if (!clicked.activeInHierarchy) return name + " is not shown\n";
        switch (name) {
            case "PlayButton": GridWars.Instance.NewGame(); break;
            case "SoundsButton": Object("GameUI").GetComponent<GameUI>().ToggleSounds(); break;
            case "PrivacyButton": Object("GameUI").GetComponent<GameUI>().ShowPrivacy(); break;
            case "BombButton": GridWars.Instance.ExplodeSuperBomb(); break;
            default: return name + " is not a button\n";
        }
        return "";
    }

    /// <summary>
    /// The object must carry a PixelButton; its text is what the game last set.
    /// </summary>
    public static string Label(string name) { return Object(name).GetComponent<PixelButton>().Text; }

    public static string Status()
    {
        if (scene == "player2d" || scene == "player3d") {
            var t = Object("Player").transform;
            return "Player position " + t.position + " rotation " + t.rotation.eulerAngles;
        }
        if (scene == "drawdemo") return "DrawDemo drawn";
        // Each label is quoted, as in BScore "…", so labels that are empty or hold spaces stay
        // readable.
        string status = string.Join(" ", new[] { "BScore", "BLives", "BBombs", "BMult", "BMessage" }.Select(n => n + " \"" + Label(n) + "\""));
        // activeSelf is used here, so a button counts as shown by its own flag alone. BTitle is
        // listed without a label because it carries no PixelButton.
        status += " | shown:" + string.Concat(new[] { "BTitle", "PlayButton", "SoundsButton", "PrivacyButton" }.Where(n => Object(n).activeSelf)
            .Select(n => " " + n + (n == "BTitle" ? "" : " \"" + Label(n) + "\"")));
        // RunFrame empties GL.vertices at the start of each frame, so this counts the vertices of
        // the last frame run.
        if (scene == "gl") status += " | GL vertices: " + GL.vertices.Count;
        return status;
    }

    /// <summary>Writes the screen as a binary PPM, top row first: each shown image drawn over the one before by its alpha.</summary>
    static string Screenshot(string file)
    {
        // Only images whose objects are active in the hierarchy take part. The output size comes
        // from the first of them.
        var shown = screen.Where(i => i.gameObject.activeInHierarchy).ToList();
        if (shown.Count == 0) return "this scene draws no image\n";
        Texture2D bottom = shown[0].sprite.texture;
        using (var f = File.Create(file)) {
            byte[] header = System.Text.Encoding.ASCII.GetBytes("P6\n" + bottom.width + " " + bottom.height + "\n255\n");
            f.Write(header, 0, header.Length);
            // Rows are written from the highest y down, because row 0 of the texture is the bottom
            // and PPM begins with the top row.
            for (int y = bottom.height - 1; y >= 0; y--) {
                for (int x = 0; x < bottom.width; x++) {
                    Color c = bottom.GetPixel(x, y);
                    foreach (Image layer in shown.Skip(1)) {
                        Color p = layer.sprite.texture.GetPixel(x, y);
                        // The layer's alpha is the blend weight: 1 replaces, 0 keeps what is
                        // below, and for example a red of 0.2 under 1.0 at alpha 0.5 becomes 0.6.
                        c = Color.Lerp(c, p, p.a);
                    }
                    // Each channel is clamped to [0, 1] and scaled, and the cast truncates: 0.6
                    // gives 153.
                    for (int i = 0; i < 3; i++) f.WriteByte((byte)(Mathf.Clamp(c[i], 0, 1) * 255));
                }
            }
        }
        return "wrote " + file + "\n";
    }
}
