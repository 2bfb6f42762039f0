/*
 * Renders the game state held in GridWars' static lists into two 240x240 TextureDraw buffers,
 * which are shown as UI Image sprites: tdGrid holds only the background grid and td holds
 * everything else. Start must run before the first FixedUpdate, because it creates the buffers,
 * binds the sprites, loads shapes and SVGs, and builds the font. Each FixedUpdate copies scale and
 * mode into the shared Rasterizer, centres the view on the player, and clears td. It then draws
 * the grid, entities, particles, player, shots and floating text, updates the message button and
 * title art, and finally moves the on-screen controls in or out.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PixelRender : MonoBehaviour
{
    /// <summary>
    /// When true, FixedUpdate disables both framebuffer images and skips SetCenter and Draw; the
    /// flag is copied into ras every frame.
    /// </summary>
    public bool openGLRendering = false;

    /// <summary>
    /// A single rasterizer is shared by all drawing; DrawTheGrid temporarily points it at tdGrid
    /// and then restores td.
    /// </summary>
    private Rasterizer ras = new Rasterizer();

    /// <summary>
    /// vectorOffset is the smoothed screen offset that SetCenter eases toward targetOffset;
    /// Vector3.zero means not yet initialised, so the first call snaps instead of easing.
    /// </summary>
    private Vector3 vectorOffset = Vector3.zero;
    private Vector3 targetOffset = Vector3.zero;

    /// <summary>
    /// Overwritten from gw.vectorScale on every FixedUpdate, so this initial value only matters
    /// before the first frame.
    /// </summary>
    private float vectorScale = 0.3f;

    /// <summary>
    /// Assigned in Start, so Instance returns null until this component has started.
    /// </summary>
    private static PixelRender instance;

    public static PixelRender Instance
    {
        get
        {
            return instance;
        }
    }

    private GridWars gw;
    public Rasterizer Rasterizer { get { return ras; } }

    private Image imageGrid;
    private Image imageEntities;

    /// <summary>
    /// Any value above zero selects cheaper paths: scale times 1.4, shots as short lines, particles
    /// as single pixels, fewer grid lines and fewer grid redraws.
    /// </summary>
    private int _lowLOD = 0;

    public int lowLOD
    {
        get
        {
            return _lowLOD;
        }
        set
        {
            _lowLOD = value;
        }
    }

    public TextureDraw tdGrid;
    public TextureDraw td;

    public VectorDraw vd;
    public VectorDraw.SVG svgTitle;
    public VectorDraw.SVG svgChaos;
    public VectorDraw.SVG svgPixels;

    private PixelButton bMessage;

    /// <summary>
    /// Starts true, and ShowHideUI only acts when the requested state differs from it, so repeated
    /// calls with the same value cost nothing.
    /// </summary>
    private bool controlsShown = true;

    PixelShapes shapes;
    ShapeDraw.ShapeObject shapePlayer;
    ShapeDraw.ShapeObject shapePowerUp;
    ShapeDraw.ShapeObject shapeSquare;
    ShapeDraw.ShapeObject shapeSquareDiamond;
    ShapeDraw.ShapeObject shapeTriangle;
    ShapeDraw.ShapeObject shapePentagon;
    ShapeDraw.ShapeObject shapeHexagon;
    ShapeDraw.ShapeObject shapeOctagon;
    ShapeDraw.ShapeObject shapeEnemyShip;

    GridWars.player player;

    GameObject controls;
    FixedJoystick direction;
    FixedJoystick fire;
    GameObject bomb;

    /// <summary>
    /// pulse is the period in seconds of the growing rings; pulseTime counts up within it and wraps
    /// to 0 in DrawEntities.
    /// </summary>
    float pulse = 1f;
    float pulseTime;

    // Start is called before the first frame update
    void Start()
    {
        // Init returns early after its first call, so the font table is built once even if several
        // objects call it.
        PixelText.Instance.Init();
        instance = this;

        gw = GameObject.Find("GridWars").GetComponent<GridWars>();

        shapes = PixelShapes.Instance;

        td = new TextureDraw(240, 240, true, true);
        tdGrid = new TextureDraw(240, 240, true, false);

        // The rect uses td's size, which works only because td and tdGrid are both 240x240; the
        // pivot is the centre at 100 pixels per unit.
        Sprite spriteGrid = Sprite.Create(tdGrid.Texture, new Rect(0, 0, td.width, td.height), new Vector2(0.5f, 0.5f), 100);

        Image si = GameObject.Find("GridImage").GetComponent<Image>();

        if (si)
        {
            si.sprite = spriteGrid;
        }

        imageGrid = si;

        Sprite sprite = Sprite.Create(td.Texture, new Rect(0, 0, td.width, td.height), new Vector2(0.5f, 0.5f), 100);

        si = GameObject.Find("GameImage").GetComponent<Image>();

        if (si)
        {
            si.sprite = sprite;
        }

        imageEntities = si;

        // All three shape sets must be loaded before the GetShapeObject lookups below, which
        // search the loaded data by name.
        shapes.LoadShapes("shapes/objects");
        shapes.LoadShapes("shapes/entities");
        shapes.LoadShapes("shapes/ships");

        shapePlayer = shapes.GetShapeObject("ship_1");
        shapeSquare = shapes.GetShapeObject("square");
        shapeSquareDiamond = shapes.GetShapeObject("square_diamond");
        shapeTriangle = shapes.GetShapeObject("triangle");
        shapePentagon = shapes.GetShapeObject("pentagon");
        shapeHexagon = shapes.GetShapeObject("hexagon");
        shapeOctagon = shapes.GetShapeObject("octagon");
        shapePowerUp = shapes.GetShapeObject("powerup");
        shapeEnemyShip = shapes.GetShapeObject("ship_2");

        controls = GameObject.Find("Controls");

        vd = new VectorDraw(td);
        svgTitle = vd.LoadSVG("svg/title2.svg");
        svgChaos = vd.LoadSVG("svg/chaos.svg");
        svgPixels = vd.LoadSVG("svg/pixels.svg");

        ras.Circle = shapeOctagon;
    }

    private void FixedUpdate()
    {
        // if we have OpenGL rendering then we don't want to show the FrameBuffer rendering
        // so we need to activate and deactivate these scene entities

        imageGrid.gameObject.SetActive(!openGLRendering);
        // The two images are re-toggled every step, so switching openGLRendering at runtime takes
        // effect on the next FixedUpdate.
        imageEntities.gameObject.SetActive(!openGLRendering);

        ras.openGLRendering = openGLRendering;

        // The message button is looked up lazily on the first step and tinted red; a Text on the
        // same object is given the same colour.
        if (!bMessage)
        {
            bMessage = GameObject.Find("BMessage").GetComponent<PixelButton>();

            bMessage.color = TextureDraw.Palette16.Instance.red;

            if (bMessage.GetComponent<Text>() != null)
            {
                bMessage.GetComponent<Text>().color = bMessage.color;
            }
        }

        vectorScale = gw.vectorScale;

        // Low detail zooms in, for example 0.3 becomes 0.42, so fewer world units fit in the
        // 240-pixel buffer.
        if (lowLOD > 0)
        {
            vectorScale = vectorScale * 1.4f;
        }

        // The player is fetched lazily from GridWars.pe; SetCenter and DrawPlayer read it, so it
        // must be set before the game state exists here.
        if (player == null)
        {
            player = GridWars.pe;
        }

        // Scale and target are reapplied every step because DrawTheGrid retargets ras and
        // SetCenter depends on the current scale.
        ras.SetScale(vectorScale);
        ras.TextureDraw = td;

        // if we have OpenGL rendering we don't need to do this
        if (!openGLRendering)
            SetCenter(new Vector3(player.x, player.y, 0));

        // Only td is cleared here; tdGrid keeps its last contents, which is what lets DrawTheGrid
        // skip frames without the grid disappearing.
        td.Begin();
        td.Clear();

        td.Save();

        // if we have OpenGL rendering we don't need to do this
        if (!openGLRendering)
            Draw();

        // This value is passed to ShowHideUI as showControls, so true during normal play keeps the
        // controls in place, while game over and the title screen pass false.
        bool hideControls = true;

        if (GridWars.gameover)
        {
            bMessage.SetText("Game Over ");
            hideControls = false;
        }
        else
        {
            hideControls = true;
        }

        // The message counts down in real time; on the step it reaches zero the text is cleared
        // and SetText pushes the empty string, and while it runs it overrides the game-over text.
        if (GridWars.textTime > 0)
        {
            GridWars.textTime -= Time.deltaTime;

            if (GridWars.textTime <= 0)
            {
                GridWars.text = "";
            }

            bMessage.SetText(GridWars.text);
        }

        td.Restore();

        // On a 240x240 buffer the first translation is (50, 160); the second shifts y by a further
        // -40 to place the second SVG below the first.
        if (gw.showTitle)
        {
            hideControls = false;
            td.Save();
            td.SetColor(td.Palette.red);
            td.Translate((td.width / 2) - 70, (td.height / 2) + 40);

            vd.DrawSvg(svgChaos, 180, 0, true, true);

            td.Translate(0, -40);

            vd.DrawSvg(svgPixels, 180, 0, true, true);

            td.Restore();
        }

        td.End();

        ShowHideUI(hideControls);
    }

    /// <summary>
    /// Order sets layering inside td: entities, then particles, then the player and shots, then
    /// floating text on top; the grid goes to its own texture.
    /// </summary>
    public void Draw()
    {
        DrawTheGrid();

        DrawEntities();
        DrawParticles();
        DrawPlayer();
        DrawAllText();
    }

    public void DrawAllText()
    {
        // Each floating text not flagged for removal is drawn at size 2 and centred (align 0);
        // passing ras instead of a TextureDraw makes its world coordinates go through the
        // rasterizer's scale and offset.
        for (int nmeTIndex = 0; nmeTIndex < GridWars.nmeT_list.Count; nmeTIndex++)
        {
            GridWars.nmeT nmeT = GridWars.nmeT_list[nmeTIndex];
            if (!nmeT.remove)
            {
                PixelText.Instance.DrawText(null, (int)nmeT.x, (int)nmeT.y, nmeT.text, 2, nmeT.color, 0, ras);
            }
        }
    }

    /// <summary>
    /// Controls are never deactivated; their local z is set to 0 to show them or 2000 to hide them,
    /// and the joystick and bomb lookups are cached on first use.
    /// </summary>
    void ShowHideUI(bool showControls = false)
    {
        if (showControls != controlsShown)
        {
            controlsShown = showControls;

            if (!direction)
            {
                direction = GameObject.Find("Move - Fixed Joystick").GetComponent<FixedJoystick>();
            }

            if (!fire)
            {
                fire = GameObject.Find("Fire - Fixed Joystick").GetComponent<FixedJoystick>();
            }

            if (!bomb)
            {
                bomb = GameObject.Find("BombButton");
            }

            Vector3 v = direction.gameObject.transform.localPosition;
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

    /// <summary>
    /// In OpenGL mode this overwrites the shot's own rotation with 45 and turns it red while a
    /// super or bouncy shot power is active, so it changes the shot object itself.
    /// </summary>
    void DrawShot(GridWars.shot s)
    {
        if (openGLRendering)
        {
            s.r = 45;
            if (GridWars.supershots > 0 || GridWars.bouncyshots > 0)
            {
                s.color = Color.red;
            }

            DrawEntityShape(s, shapeSquare);
        }
        else
        {
            // The low-detail trail runs back along the velocity at 0.4 of its length; for example,
            // a shot at (100, 50) moving (10, 0) draws a line to (96, 50).
            if (lowLOD > 0)
            {
                Vector3 v1 = new Vector3(s.x, s.y);
                Vector3 v2 = new Vector3(s.dx, s.dy);
                v2 *= 0.4f;
                ras.DrawLine(v1, v1 - v2, Color.yellow);
            }
            else
            {
                DrawEntity(s);
            }
        }
    }

    void DrawEntities()
    {
        // The pulse timer advances here, once per DrawEntities call, and wraps to 0 after passing
        // pulse, so rings restart from their base radius.
        pulseTime += Time.deltaTime;

        if (pulseTime > pulse)
        {
            pulseTime = 0f;
        }

        for (int nmeIndex = 0; nmeIndex < GridWars.nme_list.Count; nmeIndex++)
        {
            GridWars.entity nme = GridWars.nme_list[nmeIndex];
            DrawEntityShape(nme, shapeSquare);
        }

        for (int nmeIndex = 0; nmeIndex < GridWars.nme1_list.Count; nmeIndex++)
        {
            GridWars.entity nme = GridWars.nme1_list[nmeIndex];
            DrawEntityShape(nme, shapeSquare);
        }

        for (int nmeIndex = 0; nmeIndex < GridWars.nme2_list.Count; nmeIndex++)
        {
            GridWars.entity nme = GridWars.nme2_list[nmeIndex];
            DrawEntityShape(nme, shapePentagon);
        }

        for (int nmeIndex = 0; nmeIndex < GridWars.nme3_list.Count; nmeIndex++)
        {
            GridWars.nme3 nme = GridWars.nme3_list[nmeIndex];

            // A non-zero sz draws a square; zero draws the diamond variant.
            if (nme.sz != 0)
            {
                DrawEntityShape(nme, shapeSquare);
            }
            else
            {
                DrawEntityShape(nme, shapeSquareDiamond);
            }
        }

        for (int nmeIndex = 0; nmeIndex < GridWars.nme4_list.Count; nmeIndex++)
        {
            GridWars.nme4 nme = GridWars.nme4_list[nmeIndex];
            DrawEntityShape(nme, shapeTriangle);
        }

        for (int nmeIndex = 0; nmeIndex < GridWars.nme5_list.Count; nmeIndex++)
        {
            GridWars.nme5 nme = GridWars.nme5_list[nmeIndex];
            // An active entity gets a ring that grows from radius to 1.8 times radius across each
            // pulse; with radius 10 and pulseTime 0.5 of 1 second it is 14, drawn over a fixed
            // dark blue circle.
            if (nme.active)
            {
                float targetRadius = nme.radius * 1.8f;
                ras.DrawCircle(new Vector3(nme.x, nme.y, 0), (int)Mathf.Lerp(nme.radius, targetRadius, pulseTime / pulse), nme.color);
                ras.DrawCircle(new Vector3(nme.x, nme.y, 0), nme.radius, TextureDraw.Palette16.Instance.darkBlue);
            }
            else
            {
                DrawEntity(nme);
            }
        }

        for (int nmeIndex = 0; nmeIndex < GridWars.nme6_list.Count; nmeIndex++)
        {
            GridWars.nme6 nme = GridWars.nme6_list[nmeIndex];
            if (nme.ishead)
            {
                DrawEntityShape(nme, shapePentagon);
            }
            else
            {
                DrawEntityShape(nme, shapeSquare);
            }
        }

        for (int nmeIndex = 0; nmeIndex < GridWars.nme7_list.Count; nmeIndex++)
        {
            GridWars.entity n = GridWars.nme7_list[nmeIndex];
            DrawEntityShape(n, shapeEnemyShip);
        }

        for (int nmeIndex = 0; nmeIndex < GridWars.nme8_list.Count; nmeIndex++)
        {
            GridWars.nme8 nme = GridWars.nme8_list[nmeIndex];
            DrawEntityShape(nme, shapeTriangle);
        }

        for (int nmeIndex = 0; nmeIndex < GridWars.ge_list.Count; nmeIndex++)
        {
            GridWars.entity n = GridWars.ge_list[nmeIndex];
            DrawEntityShape(n, shapeSquare);
        }

        for (int nmeIndex = 0; nmeIndex < GridWars.le_list.Count; nmeIndex++)
        {
            GridWars.le nme = GridWars.le_list[nmeIndex];
            DrawEntityShape(nme, shapePentagon);

            // A link is drawn once per pair: the first of two linked entries draws the line and
            // sets the partner's check so the partner skips it later in this pass. Every entry
            // clears its own check after its turn, so flags do not carry into the next frame.
            if (!nme.check && nme.attached && nme.le2 != null)
            {
                Vector3 l1 = new Vector3(nme.x, nme.y);
                Vector3 l2 = new Vector3(nme.le2.x, nme.le2.y);

                // Both ends are pulled in by the entity's radius so the line joins the shape edges
                // rather than their centres.
                Vector3 dt = l2 - l1;
                dt = dt.normalized;
                dt *= nme.radius;
                l1 += dt;
                l2 -= dt;

                ras.DrawLine(l1, l2, TextureDraw.Palette16.Instance.indigo, 1);
                nme.le2.check = true;
            }

            nme.check = false;
        }

        for (int nmeIndex = 0; nmeIndex < GridWars.pu_list.Count; nmeIndex++)
        {
            GridWars.entity pu = GridWars.pu_list[nmeIndex];
            DrawEntityShape(pu, shapePowerUp);
            // Power-ups get a lighter ring that grows from radius to 1.3 times radius across each
            // pulse.
            float targetRadius = pu.radius * 1.3f;
            ras.DrawCircle(new Vector3(pu.x, pu.y, 0), (int)Mathf.Lerp(pu.radius, targetRadius, pulseTime / pulse), TextureDraw.Palette16.Instance.lightGray);
        }
    }

    void DrawPlayer()
    {
        DrawEntityShape(player, shapePlayer);

        if (player.HasShield())
        {
            // The shield ring is a fixed 1.8 times the player's radius.
            ras.DrawCircle(new Vector3(player.x, player.y, 0), player.radius * 1.8f, Color.gray);
        }

        for (int shotIndex = 0; shotIndex < GridWars.shot_list.Count; shotIndex++)
        {
            GridWars.shot s = GridWars.shot_list[shotIndex];
            DrawShot(s);
        }
    }

    /// <summary>
    /// Removed entities are skipped. While move is positive, alpha fades linearly from 1 at move 0
    /// to 0 at move 40, for example move 20 gives 0.5; the shape is scaled to 1.3 times the radius.
    /// </summary>
    void DrawEntityShape(GridWars.entity n, ShapeDraw.ShapeObject o)
    {
        if (n.remove)
        {
            return;
        }

        Color c = n.color;

        if (n.move > 0)
        {
            c.a = Mathf.Lerp(1f, 0f, n.move / 40.0f);
        }

        ras.DrawShapeObject(o, new Vector3(n.x, n.y, 0), n.r, n.radius * 1.3f, c, false);
    }

    /// <summary>
    /// Uses the same skip and fade rules as DrawEntityShape, but draws a plain circle at the
    /// radius.
    /// </summary>
    void DrawEntity(GridWars.entity n)
    {
        if (n.remove)
        {
            return;
        }

        Color c = n.color;

        if (n.move > 0)
        {
            c.a = Mathf.Lerp(1f, 0f, n.move / 40.0f);
        }

        ras.DrawCircle(new Vector3(n.x, n.y, 0), n.radius, c);
    }

    /// <summary>
    /// Only particles whose active value exceeds 1 are drawn; each one's alpha is reset to the
    /// grayscale of its colour, so brighter particles draw more opaque.
    /// </summary>
    void DrawParticles()
    {
        Particles p = GridWars.part;

        for (int i = 0; i < p.numparticles; i++)
        {
            Particle pt = p.partarray[i];
            if (pt.active > 1)
            {
                pt.a = new Color(pt.r / 255f, pt.g / 255f, pt.b / 255f).grayscale;
                DrawParticle(pt);
            }
        }
    }

    /// <summary>
    /// A particle is drawn as a line along its velocity, stretched to at least 2 units: velocity
    /// (1, 0) gives length 2 and (3, 4) gives 5. A zero velocity normalises to zero, giving a
    /// zero-length line. Low detail without OpenGL draws a single pixel instead.
    /// </summary>
    void DrawParticle(Particle p)
    {
        Vector3 v1 = new Vector3(p.x, p.y);
        Color c = new Color(p.r / 255f, p.g / 255f, p.b / 255f, p.a);

        if (lowLOD > 0 && openGLRendering == false)
        {
            ras.DrawPixel(v1, c);
            return;
        }

        Vector3 v2 = v1 + new Vector3(p.dx, p.dy);

        Vector3 vt = v2 - v1;
        float m = Vector3.Distance(v2, v1);
        vt.Normalize();

        if (m < 2)
        {
            m = 2;
        }

        v2 = v1 + (vt * m);

        ras.DrawLine(v1, v2, c);
    }

    void DrawHexGrid()
    {
        Grid gridp = GridWars.gridpoint;
        Color c = TextureDraw.Palette16.Instance.darkGray;

        foreach (Grid.GridLine l in gridp.lines)
        {
            // Each line stores grid indices as floats, which are cast to look up the displaced
            // grid points.
            GridPoint gp1 = gridp.grid[(int)l.p1.x, (int)l.p1.y];
            GridPoint gp2 = gridp.grid[(int)l.p2.x, (int)l.p2.y];

            Vector3 v1 = new Vector3(gp1.x, gp1.y);
            Vector3 v2 = new Vector3(gp2.x, gp2.y);

            ras.DrawLine(v1, v2, c);
        }
    }

    /// <summary>
    /// Draws horizontal lines for every ww-th row, then vertical lines for every ww-th column. Rows
    /// and columns on a multiple of wh use c2 and the rest use c1, while the outer edges use the
    /// rail colour drawn solid. Low detail widens the spacing and also skips the c2 lines.
    /// </summary>
    void DrawGrid()
    {
        Grid gridp = GridWars.gridpoint;
        td.SetSubColor(Color.black);

        int ww = 3;
        int wh = 6;

        if (lowLOD > 0)
        {
            ww = 4;
            wh = 8;
        }

        // The colour pair rotates every 1500 units of GameTime; for example, with GameTime 4500
        // and 8 track colours, i is 3, giving colours 6 and 7 and rail index 1.
        int SCALE = 1500;
        int trackOffset = gridp.trackColors.Length / 2;
        int i = (GridWars.Instance.GameTime / SCALE) % trackOffset;

        Color c1;
        Color c2;
        Color cc = Color.black;

        Color cr = gridp.railColors[((i / 3) % gridp.railColors.Length)];

        c1 = gridp.trackColors[i * 2];
        c2 = gridp.trackColors[(i * 2) + 1];

        float ld = 2f;

        for (int y = 0; y < gridp.NUMGPOINTSH; y++)
        {
            Vector3 v1 = Vector3.zero;

            {
                for (int x = 0; x < gridp.NUMGPOINTSW; x++)
                {
                    GridPoint gp1 = gridp.grid[x, y];

                    Vector3 v2 = new Vector3(gp1.x, gp1.y, 0);

                    // The x > 0 test keeps the first point of each row from joining to v1's
                    // starting value of zero; v1 still advances on skipped points so the next
                    // segment starts in the right place.
                    if (x > 0 && y % ww == 0)
                    {
                        bool tLight = ((y % wh) == 0);

                        cc = tLight ? c2 : c1;
                        ras.lineDisjoint = ld;

                        if ((y == 0) || (y == gridp.NUMGPOINTSH - 1))
                        {
                            cc = cr;
                            tLight = false;
                            ras.lineDisjoint = 0;
                        }

                        if (lowLOD > 0 && tLight)
                        {
                            v1 = v2;
                            continue;
                        }

                        // Alpha is forced to 0.5 after choosing the colour, so every grid line is
                        // half transparent whatever the palette entry holds.
                        cc.a = 0.5f;
                        ras.DrawLine(v1, v2, cc);
                    }

                    v1 = v2;
                }
            }
        }

        for (int x = 0; x < gridp.NUMGPOINTSW; x++)
        {
            Vector3 v1 = Vector3.zero;

            {
                for (int y = 0; y < gridp.NUMGPOINTSH; y++)
                {
                    GridPoint gp1 = gridp.grid[x, y];

                    Vector3 v2 = new Vector3(gp1.x, gp1.y, 0);

                    if (y > 0 && x % ww == 0)
                    {
                        bool tLight = ((x % wh) == 0);

                        cc = tLight ? c2 : c1;
                        ras.lineDisjoint = ld;

                        if (x == 0 || (x == gridp.NUMGPOINTSW - 1))
                        {
                            cc = cr;
                            ras.lineDisjoint = 0;
                            tLight = false;
                        }

                        if (lowLOD > 0 && tLight)
                        {
                            v1 = v2;
                            continue;
                        }

                        cc.a = 0.5f;
                        ras.DrawLine(v1, v2, cc);
                    }

                    v1 = v2;
                }
            }
        }

        // lineDisjoint is reset so lines drawn after the grid are solid.
        ras.lineDisjoint = 0;
    }

    int gridDraw = 0;

    /// <summary>
    /// In framebuffer mode the grid is redrawn only on odd counts; low detail also skips multiples
    /// of 3, leaving 2 draws in every 6 steps. For example, counts 1 and 5 draw, while 3 is
    /// skipped.
    /// </summary>
    void DrawTheGrid()
    {
        if (!openGLRendering)
        {
            gridDraw++;
            if (gridDraw % 2 == 0)
            {
                // don't draw grid every other frame
                return;
            }

            if (lowLOD > 0 && gridDraw % 3 == 0)
            {
                // don't draw grid every other 3rd frame during low frame rate
                return;
            }
        }

        // Both td and ras are pointed at tdGrid so that DrawGrid's td calls and the rasterizer's
        // lines land in the grid texture; both are restored afterward so later drawing goes back
        // to td.
        TextureDraw t = td;
        ras.TextureDraw = tdGrid;
        td = tdGrid;

        ras.Begin();
        DrawGrid();
        td.EnableSubColor(false);
        ras.End();

        td = t;
        ras.TextureDraw = t;
    }

    /// <summary>
    /// Converts a world point into the offset that puts it at the buffer centre: -c times scale
    /// plus half the size. For example, scale 0.3, point (100, 50) and a 240x240 buffer give (90,
    /// 105). Each call then moves the view 45% of the remaining distance toward that target.
    /// </summary>
    public void SetCenter(Vector3 c)
    {
        c *= vectorScale;
        targetOffset = c * -1f;
        targetOffset.x += ras.Width / 2;
        targetOffset.y += ras.Height / 2;

        if (vectorOffset == Vector3.zero)
        {
            vectorOffset = targetOffset;
        }

        vectorOffset = Vector3.Lerp(vectorOffset, targetOffset, 0.45f);

        ras.SetCenter(vectorOffset, false);
    }
}
