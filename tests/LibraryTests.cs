/*
 * Unit tests of the drawing and simulation libraries the game is built on: the pixel canvas, SVG
 * path parsing and drawing, shape files and triangulation, pixel text, the grid spring field and
 * particles. The module initializer runs once before any test to send PlayerPrefs to a fresh
 * per-process file and clear the environment settings the stubs read. Parsers run under a
 * comma-decimal culture so any reliance on the current culture shows. Grid and Particles are
 * singletons shared with the game, so tests set their fields before use, and tests run serially.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The game keeps static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSettings
{
    /// <summary>
    /// As a module initializer this runs when the test assembly loads, before any test and before
    /// PlayerPrefs first reads its file.
    /// </summary>
    [ModuleInitializer]
    internal static void Init()
    {
        // The process id keeps concurrent runs from sharing a file; File.Delete does nothing when
        // the file is absent, so each run starts with no saved values.
        string prefs = Path.Combine(Path.GetTempPath(), "gridwars-tests-" + Environment.ProcessId + ".txt");
        File.Delete(prefs);
        // PlayerPrefs caches its values on first use, so the variable must be set before any test
        // touches it.
        Environment.SetEnvironmentVariable("PLAYERPREFS", prefs);
        // Without PRIVACY_URL, FetchPrivacyUrl takes its failure path.
        Environment.SetEnvironmentVariable("PRIVACY_URL", null);
        Environment.SetEnvironmentVariable("ADS", null);
    }

    /// <summary>Runs an action under a culture that writes 1.5 as 1,5.</summary>
    public static void InCommaCulture(Action action)
    {
        // The invariant culture is cloned and only its separators changed, so 1.5 prints as 1,5
        // and 1,000 as 1.000.
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo old = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = comma;
        // The previous culture is restored in finally, so a failing parse cannot leak the comma
        // culture into later tests.
        try { action(); } finally { CultureInfo.CurrentCulture = old; }
    }
}

public class TextureDrawTests
{
    static readonly Color Red = Color.red;

    /// <summary>
    /// Anything not black counts as lit, since each canvas is cleared before drawing.
    /// </summary>
    static bool Lit(TextureDraw td, int x, int y) { return td.Texture.GetPixel(x, y) != Color.black; }

    /// <summary>
    /// Begin, Clear and SetColor come first and End last; the texture is read only after End.
    /// </summary>
    static TextureDraw Canvas(Action<TextureDraw> draw)
    {
        var td = new TextureDraw(60, 60, true, false);
        td.Begin();
        td.Clear();
        td.SetColor(Red);
        draw(td);
        td.End();
        return td;
    }

    [Fact]
    public void DrawsLinesCirclesPolygonsAndFills()
    {
        // A line from x 0 to 10 must light x 0 to 9 on row 0 and leave row 1 dark.
        var td = Canvas(t => t.DrawLine(0, 0, 10, 0));
        Assert.All(Enumerable.Range(0, 10), x => Assert.Equal(Red, td.Texture.GetPixel(x, 0)));
        Assert.False(Lit(td, 5, 1));

        // Only the outline is drawn: the four points at radius 10 are lit and the centre is not.
        td = Canvas(t => t.DrawCircle(30, 30, 10));
        Assert.True(Lit(td, 40, 30) && Lit(td, 20, 30) && Lit(td, 30, 40) && Lit(td, 30, 20));
        Assert.False(Lit(td, 30, 30));

        // The last vertex repeats the first to close the outline; (20, 30) lies on the left edge,
        // from (10, 10) to (30, 50), halfway up.
        var triangle = new[] { new Vector2(10, 10), new Vector2(50, 10), new Vector2(30, 50), new Vector2(10, 10) };
        td = Canvas(t => t.DrawPolygon(triangle));
        Assert.True(Lit(td, 30, 10) && Lit(td, 20, 30));
        // (30, 25) is inside the triangle, so it is dark for the outline and lit once filled.
        Assert.False(Lit(td, 30, 25));
        td = Canvas(t => t.DrawPolygonFilled(triangle));
        Assert.True(Lit(td, 30, 25) && Lit(td, 30, 15));
        Assert.False(Lit(td, 5, 5));

        // The rectangle's outline bounds the flood fill started at (20, 20); (40, 40) is outside
        // and must stay dark.
        td = Canvas(t => { t.DrawRect(10, 10, 20, 20); t.Fill(20, 20); });
        Assert.True(Lit(td, 20, 20) && Lit(td, 12, 28));
        Assert.False(Lit(td, 40, 40));

        // A texture cleared to transparency, with no local buffer, fills too.
        td = new TextureDraw(60, 60, false, true);
        td.Begin();
        td.Clear();
        td.SetColor(Red);
        td.DrawRect(10, 10, 20, 20);
        td.Fill(20, 20);
        td.End();
        Assert.Equal(Red, td.Texture.GetPixel(20, 20));
        Assert.Equal(0, td.Texture.GetPixel(40, 40).a);
    }

    [Fact]
    public void TransformStackMovesTheDrawingAndRestores()
    {
        // Traced: scale 2 turns (5, 0) into (10, 0), rotate 90 into (0, 10), translate into (20,
        // 30); without the rotation it would land at (30, 20), which must stay dark.
        var td = Canvas(t => {
            t.Save();
            t.Translate(20, 20);
            t.Rotate(90);
            t.Scale(2);
            t.DrawPixel(5, 0);
            // After Restore the identity transform is back, so (1, 1) is drawn where given.
            t.Restore();
            t.DrawPixel(1, 1);
        });
        Assert.True(Lit(td, 20, 30));
        Assert.True(Lit(td, 1, 1));
        Assert.False(Lit(td, 30, 20));
    }

    [Fact]
    public void OpacityBlendsAndSubColourChecks()
    {
        var td = Canvas(t => {
            t.SetOpacity(0.5f);
            t.DrawPixel(1, 1);
            t.SetOpacity(1);
            t.SetSubColor(Color.white);
            t.DrawLine(10, 10, 14, 10);
        });
        // Red at half opacity over black is expected to give (0.5, 0, 0, 1).
        Assert.Equal(new Color(0.5f, 0, 0, 1), td.Texture.GetPixel(1, 1));
        // With a sub colour set, the line is expected to alternate pixel by pixel: red at 10 and
        // 12, white at 11.
        Assert.Equal(Red, td.Texture.GetPixel(10, 10));
        Assert.Equal(Color.white, td.Texture.GetPixel(11, 10));
        Assert.Equal(Red, td.Texture.GetPixel(12, 10));
    }
}

public class VectorDrawTests
{
    [Fact]
    public void ParsesEveryVerbWithRelativeAndPackedNumbers()
    {
        var path = new VectorDraw.Path();
        // Covers packed numbers: "5-5" splits at the sign, "1.5.5" reads as 1.5 then .5, and
        // coordinates after a move become line commands, as the trailing m shows.
        TestSettings.InCommaCulture(() => path.ParsePath("M10,10l5-5H30V40C1 2 3 4 5 6S1 2 3 4q1 2 3 4T5 6A5 5 30 1 0 7 8Zm1.5.5 2 2 .5.5"));
        Assert.Equal(new[] { "MOVE", "LINE", "HLINE", "VLINE", "CURVE", "SCURVE", "CURVE", "SQUAD", "ARC", "CLOSE", "MOVE", "LINE", "LINE" },
            path.commands.Select(c => c.type.ToString()));
        Assert.Equal(new Vector2(5, -5), path.commands[1].point1);
        Assert.False(path.commands[1].absolute);
        Assert.Equal(new Vector2(5, 6), path.commands[4].point3);
        Assert.Equal(new Vector2(1, 2), path.commands[5].point2);
        Assert.Equal(new Vector2(1, 2), path.commands[6].point2);
        Assert.Equal(new Vector2(5, 6), path.commands[7].point3);
        var arc = path.commands[8];
        // In "A5 5 30 1 0 7 8" the rotation is 30, large-arc is 1 and sweep 0, ending at (7, 8).
        Assert.Equal((new Vector2(7, 8), 30f, true, false), (arc.point3, arc.rotation, arc.largeArc, arc.sweep));
        Assert.Equal(new Vector2(1.5f, 0.5f), path.commands[10].point1);
        Assert.Equal(new Vector2(2, 2), path.commands[11].point1);
        Assert.Equal(new Vector2(0.5f, 0.5f), path.commands[12].point1);
    }

    [Fact]
    public void DrawsPathsScaledOntoATexture()
    {
        var td = new TextureDraw(100, 100, true, false);
        var svg = new VectorDraw.SVG { width = 50, height = 50 };
        // A rectangle; a path whose first move is relative, with a relative move after a close;
        // a half circle; a cubic and a smooth cubic that bends the other way.
        foreach (string d in new[] { "M5 5 h20 v10 L5 15 z", "m30 5 h10 v5 z m0 10 h10", "M10 40 A5 5 0 0 1 20 40",
                "M30 40 C30 45 35 45 35 40 S40 35 40 40" }) {
            svg.paths.Add(new VectorDraw.Path());
            svg.paths[^1].ParsePath(d);
        }
        td.Begin();
        td.Clear();
        // The 50 by 50 picture drawn at 100 doubles every coordinate: the rectangle from (5, 5) to
        // (25, 15) becomes (10, 10) to (50, 30), with its outline lit and (30, 20) inside it dark.
        new VectorDraw(td).DrawSvg(svg, 100);
        td.End();
        Color lit = Color.white;
        Assert.Equal(lit, td.Texture.GetPixel(30, 10));
        Assert.Equal(lit, td.Texture.GetPixel(50, 20));
        Assert.Equal(lit, td.Texture.GetPixel(30, 30));
        Assert.Equal(lit, td.Texture.GetPixel(10, 20));
        Assert.Equal(Color.black, td.Texture.GetPixel(30, 20));

        bool LitNear(int x, int y) { return Enumerable.Range(-1, 3).Any(i => Enumerable.Range(-1, 3).Any(j => td.Texture.GetPixel(x + i, y + j) == lit)); }
        // The first relative move goes to (30, 5); after z the second, m0 10, starts from there at
        // (30, 15), so its h10 is drawn from (60, 30) to (80, 30) once doubled.
        Assert.True(LitNear(70, 10) && LitNear(70, 30));
        // The half circle is expected above its chord only: (30, 70) lit, (30, 90) dark.
        Assert.True(LitNear(30, 70) && LitNear(37, 73) && !LitNear(30, 90));
        // The cubic and its smooth continuation are expected to bend to opposite sides of y 80.
        Assert.True(LitNear(65, 85) && LitNear(75, 75) && !LitNear(75, 85) && !LitNear(57, 57));
    }
}

public class ShapeTests
{
    /// <summary>
    /// Half the absolute cross product of two edges, ignoring z.
    /// </summary>
    static float Area(Vector3 a, Vector3 b, Vector3 c) { return Math.Abs((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x)) / 2; }

    [Fact]
    public void LoadsShapeFilesAndRasterizesThem()
    {
        string dir = Path.Combine(AppContext.BaseDirectory, "Resources", "shapes");
        Directory.CreateDirectory(dir);
        // The box has a polygon count, an angle and a colour; the arrow lists seven point lines,
        // which must load as six points.
        File.WriteAllText(Path.Combine(dir, "test.txt"),
            "object: box\nshape:\npolygon: 4\nangle: 45\ncolor: Green\n\n" +
            "object: arrow\nrotate: 2\nradius: 1.5\nshape:\n(0, 0, 0)\n(0, 0, 0)\n(4, 0, 0)\n(4, 4, 0)\n(2, 1, 0)\n(0, 4, 0)\n(0, 0, 0)");
        var shapes = new ShapeDraw();
        // Loaded under the comma culture, so "1.5" must still read as 1.5.
        TestSettings.InCommaCulture(() => shapes.LoadShapes("shapes/test"));

        var box = shapes.GetShapeObject("box");
        Assert.Equal(TextureDraw.Palette16.Instance.green, box.shapes[0].color);
        Assert.Equal(5, box.shapes[0].points.Length);
        var arrow = shapes.GetShapeObject("arrow").shapes[0];
        Assert.Equal(2, shapes.GetShapeObject("arrow").rotate);
        Assert.Equal(1.5f, shapes.GetShapeObject("arrow").radius);
        Assert.Equal(6, arrow.points.Length);

        arrow.Triangulate();
        // Nine indices are three triangles; by the shoelace formula the outline
        // (0,0),(4,0),(4,4),(2,1),(0,4) has area 10, which the triangles must sum to.
        Assert.Equal(9, arrow.triangleIndices.Length);
        float area = 0;
        for (int i = 0; i < 9; i += 3)
            area += Area(arrow.points[arrow.triangleIndices[i]], arrow.points[arrow.triangleIndices[i + 1]], arrow.points[arrow.triangleIndices[i + 2]]);
        Assert.Equal(10, area, 3);

        var td = new TextureDraw(60, 60, true, false);
        var ras = new Rasterizer { TextureDraw = td };
        ras.Begin();
        ras.SetScale(1);
        ras.SetCenter(new Vector3(30, 30, 0));
        ras.DrawShapeObject(box, Vector3.zero, 0, 10, Color.white);
        ras.End();
        // The box outline must reach (37, 30) while the centre stays dark.
        Assert.Equal(Color.white, td.Texture.GetPixel(37, 30));
        Assert.Equal(Color.black, td.Texture.GetPixel(30, 30));

        // GL.vertices is static and keeps growing, so it is cleared before counting.
        GL.vertices.Clear();
        ras.openGLRendering = true;
        ras.Begin();
        ras.DrawShapeObject(box, Vector3.zero, 0, 10, Color.white);
        // In GL mode the box is expected as six vertices, which is two triangles.
        Assert.Equal(6, GL.vertices.Count);
        ras.BeginTriangles();
        ras.DrawShapeObject(box, Vector3.zero, 0, 10, Color.white);
        // After BeginTriangles the next shape's six vertices go into the rasterizer's own list
        // while GL's count stays at 6.
        Assert.Equal(6, ras.vertices.Count);
        Assert.Equal(6, GL.vertices.Count);
    }

    [Fact]
    public void TriangulatesConcavePolygonsInEitherWinding()
    {
        // A comb with three teeth: a 6 by 1 base plus three 1 by 3 teeth gives an area of 15.
        var comb = new[] { new Vector3(0, 0), new Vector3(6, 0), new Vector3(6, 4), new Vector3(5, 4), new Vector3(5, 1),
            new Vector3(3, 1), new Vector3(3, 4), new Vector3(2, 4), new Vector3(2, 1), new Vector3(1, 1), new Vector3(1, 4), new Vector3(0, 4) };
        foreach (var points in new[] { comb, comb.Reverse().ToArray() }) {
            // The first point is appended to close the polygon; twelve distinct points must give
            // ten triangles, in both windings.
            var triangles = new Polygon(points.Append(points[0]).ToArray()).Triangulate();
            Assert.Equal(points.Length - 2, triangles.Count);
            Assert.Equal(15, triangles.Sum(t => Area(t.Points[0].Vector3, t.Points[1].Vector3, t.Points[2].Vector3)), 3);
            // Triangulation may add no new points: every corner must be one of the inputs.
            Assert.All(triangles.SelectMany(t => t.Points), p => Assert.Contains(p.Vector3, points));
        }
    }
}

public class PixelTextTests
{
    /// <summary>The first and last lit columns of the text drawn at x 100, or -1 when nothing is lit.</summary>
    static (int first, int last) Ink(string s, int align, float scale = 2)
    {
        var td = new TextureDraw(200, 40, true, false);
        var text = new PixelText();
        text.Init();
        td.Begin();
        td.Clear();
        // Text is drawn at (100, 30) in white on a cleared 200 by 40 canvas.
        text.DrawText(td, 100, 30, s, scale, Color.white, align);
        td.End();
        var lit = Enumerable.Range(0, td.width).Where(x => Enumerable.Range(0, td.height).Any(y => td.Texture.GetPixel(x, y) == Color.white)).ToList();
        return lit.Count == 0 ? (-1, -1) : (lit.First(), lit.Last());
    }

    [Fact]
    public void DrawsTextAndAlignmentMovesIt()
    {
        int left = Ink("Hi 42", 1).first, centre = Ink("Hi 42", 0).first, right = Ink("Hi 42", 2).first;
        // Left alignment starts at x 100; centred starts left of that and right-aligned further
        // left still.
        Assert.Equal(100, left);
        Assert.True(centre < left && right < centre);

        // Large text is measured at the size it is drawn: right-aligned it ends at x, centred it
        // straddles x.
        Assert.InRange(Ink("42", 2, 6).last, 85, 100);
        var (first, last) = Ink("42", 0, 6);
        Assert.True(first < 80 && last > 110);

        // Characters the font has no glyph for are drawn as spaces.
        Assert.Equal((-1, -1), Ink("\u00e9\t\n", 0));
    }
}

public class GridTests
{
    [Fact]
    public void PushPullAndShockwavesRelaxBackToRest()
    {
        var grid = Grid.Instance;
        // The grid is a shared singleton, so its speed scale is set before Init.
        grid.speedScale = 1;
        grid.Init(320, 320);
        GridPoint p = grid.grid[12, 10];
        grid.Push(160, 160);
        // If cells are 16 pixels apart, as the black-hole test's indexing assumes, grid[12, 10]
        // sits at (192, 160), right of the push, so dx > 0 means pushed outward.
        Assert.True(p.dx > 0);
        grid.Pull(300, 160, 4, 4);
        grid.Shockwave(100, 100);
        // Points on either side of the shockwave at (100, 100) must move apart: right of it dx >
        // 0, left of it dx < 0.
        Assert.True(grid.grid[7, 6].dx > 0 && grid.grid[5, 6].dx < 0);
        grid.Update();
        Assert.NotEqual(p.ox, p.x);
        // After 300 more updates every point must be back within 0.5 of its rest position.
        for (int i = 0; i < 300; i++) grid.Update();
        foreach (GridPoint q in grid.grid) {
            Assert.Equal(q.ox, q.x, 0.5f);
            Assert.Equal(q.oy, q.y, 0.5f);
        }
    }

    [Fact]
    public void InitAgainReplacesTheLineObjects()
    {
        Host.Build("game");
        Play.Frames(1);
        var grid = Grid.Instance;
        grid.Draw();
        GameObject lines = GameObject.Find("lines"), borders = GameObject.Find("borders");
        grid.Init();
        grid.Draw();
        // (bool) uses Object's conversion, which reads destroyed objects as false, so the old
        // lines and borders must be gone and new ones found by name.
        Assert.False((bool)lines || (bool)borders);
        Assert.True((bool)GameObject.Find("lines") && (bool)GameObject.Find("borders"));
    }
}

public class ParticlesTests
{
    [Fact]
    public void CreateUpdateAndReset()
    {
        // Particles move within the grid's space, so the shared grid is set up first.
        Grid.Instance.Init(768, 576);
        Grid.Instance.speedScale = 1;
        var particles = Particles.Instance;
        particles.Init();
        Particle p = particles.Create(100, 100, 2, 255, 0, 0, 0, 1);
        Assert.True(p.active > 0);
        // Create already advances the particle: x is 116 right after it and 132 after one Update,
        // 16 per step, and dx must then have dropped below 16.
        Assert.Equal(116, p.x, 0.01f);
        particles.Update();
        Assert.Equal(132, p.x, 0.01f);
        Assert.True(p.dx < 16);
        particles.ResetAll();
        Assert.All(particles.partarray, q => Assert.Equal(0, q.active));
        // ResetAll must deactivate every particle and reset the slot count.
        Assert.Equal(0, particles.slotcount);

        particles.Create(100, 100, 2, new Color(0.5f, 1, 0));
        // Colour channels become 0 to 255: 0.5 × 255 = 127.5 is expected as 127, so the fraction
        // is dropped, not rounded.
        Assert.Equal((127f, 255f, 0f), (particles.partarray[0].r, particles.partarray[0].g, particles.partarray[0].b));
    }

    [Fact]
    public void AReusedSlotKeepsItsTrailAndRecoloursIt()
    {
        Host.Build("game");
        Play.Frames(1);
        var particles = GridWars.part;
        Particle p = particles.Create(100, 100, 2, 255, 0, 0, 0, 1);
        p.Draw();
        TrailRenderer trail = p.trail;
        // Creating numparticles more wraps the pool around to p's slot, so p is reused with green.
        for (int i = 0; i < particles.numparticles; i++) particles.Create(100, 100, 2, 0, 255, 0, 0, 1);
        p.Draw();
        // The reused slot must keep its TrailRenderer and recolour its start to green.
        Assert.Same(trail, p.trail);
        Assert.Equal(new Color(0, 1, 0, 1), trail.startColor);
    }
}
