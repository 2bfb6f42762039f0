/*
 * Rasterizes pixels, lines, circles, curves, polygons and flood fills in software onto a
 * point-filtered Unity Texture2D. It writes either straight into the texture or into a local Color
 * array that End uploads. Public draw calls map their coordinates through the current context's
 * matrix, truncate them to ints, and pass them to private routines that all end in _DrawPixel.
 * _DrawPixel applies clipping, opacity blending, the checkerboard sub color, grayscale or tint,
 * and the counters. Context state can be pushed with Save and popped with Restore. A frame runs
 * Begin to reset counters, optionally Clear, then drawing, then End, which makes the result
 * visible on the GPU.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TextureDraw {
    Texture2D texture;
    Context context = new Context();
    /// <summary>
    /// Save pushes copies of context here and Restore pops them; Restore with nothing saved makes
    /// Stack.Pop throw InvalidOperationException.
    /// </summary>
    private Stack<Context> contextStack = new Stack<Context>();
    /// <summary>
    /// Scratch vector reused by every public draw call to feed points through the matrix, so no new
    /// Vector3 is made per point.
    /// </summary>
    Vector3 workVector = Vector3.zero;
    /// <summary>
    /// With the local buffer on, this array is the frame being drawn and End uploads it; otherwise
    /// it holds a full frame of clearColor that Clear copies into the texture.
    /// </summary>
    Color[] bufferPixels;

    Palette16 palette = Palette16.Instance;
    public Palette16 Palette {
         get { return palette; } 
    }

    public Stats Statistics {
        get { return stats; } 
    }
    Stats stats = new Stats();
    /// <summary>
    /// One flag object per pixel, indexed x + y * width like bufferPixels, used only by the flood
    /// fill to mark pixels already examined.
    /// </summary>
    PixelFlag[] pixelFlags;

    /// <summary>
    /// Setup sizes the texture, bufferPixels and pixelFlags from these, so they describe those
    /// allocations.
    /// </summary>
    public int width = 300;
    public int height = 300;

    public Texture2D Texture { get { return texture; } }
    public Color clearColor = Color.black;
    public Color tintColor = Color.red;

    /// <summary>
    /// Line stepper shared by every _DrawLine call; polygon filling walks its edges with its own
    /// two steppers, so spans drawn mid-walk leave its edge state untouched.
    /// </summary>
    Interpolate _lineItr = new Interpolate(0,0,0,0);
    Vector2[] pointsRect = new Vector2[5];
    Vector2[] points = new Vector2[32]; // For DrawPolygonFilled, most have < 10, so this arbitrary size was chosen
    Interpolate _itrLeft = new Interpolate(0, 0, 0, 0);
    Interpolate _itrRight = new Interpolate(0, 0, 0, 0);
    bool enableLocalBuffer = false;

    public TextureDraw(int width, int height, bool localBuffer = false, bool alphaClear = false) {
        Setup(width, height, localBuffer, alphaClear);
    }
    /// <summary>
    /// Rebuilds the texture and both per-pixel arrays, so calling it again discards everything
    /// drawn. With alphaClear the texture gets an alpha channel and the clear color gets zero
    /// alpha; otherwise clearColor keeps its current value, black by default. The final
    /// SetClearColor pre-fills bufferPixels with that color when drawing goes straight to the
    /// texture.
    /// </summary>
    public void Setup(int width, int height, bool localBuffer = false, bool alphaClear = false) {
        this.enableLocalBuffer = localBuffer;
        this.width = width;
        this.height = height;

        if(alphaClear) {
            texture = new Texture2D(this.width, this.height, TextureFormat.RGBA32, false);
            clearColor = new Color(250 / 255f, 0, 0, 0);
        }
        else {
            texture = new Texture2D(this.width, this.height, TextureFormat.RGB24, false);
        }

        texture.filterMode = FilterMode.Point;

        pixelFlags = new PixelFlag[this.width * this.height];
        bufferPixels = new Color[this.width * this.height];

        for (int i = 0; i < this.width * this.height; i++) {
            pixelFlags[i] = new PixelFlag();
            bufferPixels[i] = Color.black;
        }

        SetClearColor(clearColor);
    }

    /// <summary>
    /// Single write point for all drawing; pixels outside 0..width-1 and 0..height-1 are dropped
    /// and not counted. Effects apply in a fixed order: opacity blend against the current pixel,
    /// then the checkerboard sub color, then grayscale and tint, so a sub-color pixel is written
    /// unblended.
    /// </summary>
    void _DrawPixel(int x, int y, Color color) {
        if (texture == null) {
            return;
        }
        if (x < 0 || y < 0) {
            return;
        }
        if (x >= width || y >= height) {
            return;
        }

        Color newColor = color;
        // The old pixel is read only when overdraw counting or opacity needs it, since each read
        // is a buffer or texture lookup.
        if (stats.countOverDrawn || context.enableOpacity) {
            Color old = _GetPixel(x, y);

            if (stats.countOverDrawn) {
                // A pixel counts as overdrawn when it already differs from clearColor, whether it
                // was drawn this frame or not.
                if (old != clearColor) {
                    stats.pixelsOverDrawn++;
                }
            }

            if (context.enableOpacity) {
                // Opacity 0.25 drawing white over black yields gray 0.25 per channel.
                newColor = Color.Lerp(old, newColor, context.opacity);
            }
        }

        // Pixels whose x and y differ in parity get subColor, a checkerboard: (1,0) and (0,1) take
        // it while (0,0) and (1,1) keep the blended color.
        if (context.enableSubColor) {
            if ((x % 2 == 0 && y % 2 != 0) ||
                (x % 2 != 0 && y % 2 == 0)) {
                newColor = context.subColor;
            }
        }

        // Tinting also converts to grayscale first, then moves 60 percent of the way toward
        // tintColor, so tinted output ignores the source hue.
        if (grayscaled || tinted) {
            var i = newColor.grayscale;
            var gs = new Color(i, i, i);

            newColor = gs;
            if (tinted) {
                newColor = Color.Lerp(newColor, tintColor, 0.6f);
            }
        }

        // x + y * width matches the row order Texture2D.SetPixels expects, bottom row first, so
        // End can upload the array unchanged.
        if (this.enableLocalBuffer) {
            bufferPixels[x + y * width] = newColor;
        }
        else {
            texture.SetPixel(x, y, newColor);
        }

        stats.pixelsDrawn++;
    }

    /// <summary>
    /// Rejects a line only when both ends lie beyond the same edge; any other line is walked fully
    /// and clipped pixel by pixel in _DrawPixel. The do-while draws the start pixel before the
    /// first Step, so a zero-length line still draws one pixel.
    /// </summary>
    void _DrawLine(int x0, int y0, int x1, int y1, Color color) {
        if (x0 < 0 && x1 < 0) {
            return;
        }
        if (x0 >= width && x1 >= width) {
            return;
        }
        if (y0 < 0 && y1 < 0) {
            return;
        }
        if (y0 >= height && y1 >= height) {
            return;
        }

        _lineItr.init(x0,y0,x1,y1);
        do {
            _DrawPixel(_lineItr.X, _lineItr.Y, color);
        } while(_lineItr.Step());

    }

    /// <summary>
    /// Midpoint circle: rejects circles whose bounding box misses the texture, then walks one
    /// octant from the top, xx from 0 to ceil(r / sqrt 2), mirroring each point into all eight
    /// octants. cd2 is the decision value; when it turns positive y shrinks by one, the update
    /// using the old y. For r = 5, end = 4 and the octant points are (0,5), (1,5), (2,5), (3,4),
    /// (4,3). Radius 0 draws the center eight times, each counted.
    /// </summary>
    void _DrawCircle(int cx, int cy, int radius, Color color) {
        if (cx + radius < 0 || cy + radius < 0) {
            return;
        }
        if (cx - radius >= width || cy - radius >= height) {
            return;
        }

        int y = radius;
        float cd2 = 0.25f - radius;
        int end = (int)Mathf.Ceil(radius / Mathf.Sqrt(2.0f));

        for (int xx = 0; xx <= end; ++xx) {
            _DrawPixel( cx + xx,    cy + y, color );
            _DrawPixel( cx + xx,    cy - y, color );
            _DrawPixel( cx - xx,    cy + y, color );
            _DrawPixel( cx - xx,    cy - y, color );
            _DrawPixel( cx + y,     cy + xx, color );
            _DrawPixel( cx - y,     cy + xx, color );
            _DrawPixel( cx + y,     cy - xx, color );
            _DrawPixel( cx - y,     cy - xx, color );
            
            cd2 += (2 * xx) + 1;
            if (cd2 > 0) {
                cd2 += 2 - 2 * y--;
            }
        }
    }

    /// <summary>
    /// Quadratic Bézier point with endpoints p0 and p1 and control c; (2 - 2t)t is the usual 2(1 -
    /// t)t weight, so t = 0 gives p0 and t = 1 gives p1.
    /// </summary>
    Vector2 quadraticBezier(Vector2 p0, Vector2 p1, Vector2 c, float t) {
        var qx = (1 - t) * (1 - t) * p0.x + (2 - 2 * t) * t * c.x + t * t * p1.x;
        var qy = (1 - t) * (1 - t) * p0.y + (2 - 2 * t) * t * c.y + t * t * p1.y;
        return new Vector2(qx, qy);
    }

    /// <summary>
    /// Approximates the curve with 12 samples at t = i/11 joined by 11 straight segments; the first
    /// sample only sets prev. Mathf.Lerp(0, 1, t) returns t itself here.
    /// </summary>
    void _DrawCurve(int x0, int y0, int x1, int y1, int x2, int y2, Color color) {
        var p0 = new Vector2(x0, y0);
        var p1 = new Vector2(x1, y1);
        var c = new Vector2(x2, y2);
        var steps = 12;
        
        Vector2 prev = Vector2.zero;
        for (var i = 0; i < steps; i++) {
            var t = (float)i / (steps - 1);
            var _p = quadraticBezier(p0, p1, c, Mathf.Lerp(0, 1, t));
            if (i > 0) {
                _DrawLine((int)prev.x, (int)prev.y, (int)_p.x, (int)_p.y, context.color);
            }
            prev = _p;
        }
    }

    /// <summary>
    /// Same 12-sample walk, but the control point slides linearly from (x2,y2) to (x3,y3) as t
    /// runs, and each sample is the quadratic point for that sample's control; at t = 0.5 the
    /// control is the midpoint of the two.
    /// </summary>
    void _DrawCurve(int x0, int y0, int x1, int y1, int x2, int y2, int x3, int y3, Color color) {
        var p0 = new Vector2(x0, y0);
        var p1 = new Vector2(x1, y1);
        var c0 = new Vector2(x2, y2);
        var c1 = new Vector2(x3, y3);
        var steps = 12;
        
        Vector2 prev = Vector2.zero;
        for (var i = 0; i < steps; i++) {
            var t = (float)i / (steps - 1);
            var c = Vector2.Lerp(c0, c1, t);
            var _p = quadraticBezier(p0, p1, c, Mathf.Lerp(0, 1, t));
            if (i > 0) {
                _DrawLine((int)prev.x, (int)prev.y, (int)_p.x, (int)_p.y, context.color);
            }
            prev = _p;
        }
    }

    /// <summary>
    /// In local-buffer mode fills the buffer with clearColor; otherwise copies the pre-filled
    /// bufferPixels into the texture, so assigning clearColor directly without SetClearColor leaves
    /// direct-mode Clear using the previous color.
    /// </summary>
    public void Clear() {
        if (enableLocalBuffer) {
            for (int i = 0; i < width * height; i++) {
                bufferPixels[i] = clearColor;
            }
        }
        else {
            texture.SetPixels(bufferPixels);
        }
    }

    /// <summary>
    /// Only direct mode keeps bufferPixels as a clear image; in local mode the buffer is the frame
    /// itself, so it is left for Clear to overwrite.
    /// </summary>
    public void SetClearColor(Color c) {
        clearColor = c;
        if (!enableLocalBuffer) {
            for (int i = 0; i < width * height; i++) {
                bufferPixels[i] = clearColor;
            }
        }
    }

    /// <summary>
    /// Resets the pixel counters; countOverDrawn stays as set.
    /// </summary>
    public void Begin() {
        stats.Reset();
    }

    /// <summary>
    /// Uploads the local buffer if used, then Apply(false) sends the CPU-side pixels to the GPU
    /// without updating mipmaps; drawing is not visible on the texture until this runs.
    /// </summary>
    public void End() {
        if (enableLocalBuffer) {
            texture.SetPixels(bufferPixels);
        }

        texture.Apply(false);
    }

    /// <summary>
    /// Pushes a copy, so later SetColor or transform calls change only the live context and Restore
    /// brings back the saved values.
    /// </summary>
    public void Save() {
        contextStack.Push(new Context(context));
    }

    public void Restore() {
        context = contextStack.Pop();
    }

    public void SetColor(Color c) {
        context.color = c;
    }

    public void SetSubColor(Color c) {
        context.subColor = c;
        context.enableSubColor = true;
    }
    public void EnableSubColor(bool enable) {
        context.enableSubColor = enable;
    }

    /// <summary>
    /// Clamps to 0..1 and turns blending on for anything below 1; SetOpacity(1.5) clamps to 1 and
    /// disables it.
    /// </summary>
    public void SetOpacity(Single o) {
        context.opacity = Mathf.Clamp(o, 0, 1);
        context.enableOpacity = context.opacity == 1 ? false : true;
    }

    public void EnableOpacity(bool enable) {
        context.enableOpacity = enable;
    }

    public bool grayscaled = false;
    public bool tinted = false;

    /// <summary>
    /// Each transform is multiplied on the right, so the latest call acts on points first: after
    /// Translate(10, 0) then Scale(2), point (1, 0) becomes (2, 0) and then (12, 0). The angle is
    /// in degrees about the z axis, as Quaternion.Euler takes it.
    /// </summary>
    public void Rotate(Single angle) {
        context.matrix *= Matrix4x4.Rotate(Quaternion.Euler(0, 0, angle));
    }

    public void Translate(int x, int y) {
        context.matrix *= Matrix4x4.Translate(new Vector3(x, y, 0));
    }
    public void Scale(Single s) {
        context.matrix *= Matrix4x4.Scale(new Vector3(s, s, 1));
    }

    /// <summary>
    /// Drawing state saved and restored as a unit; each instance is a separate object, so a pushed
    /// copy is unaffected by later edits.
    /// </summary>
    private class Context {
        public Matrix4x4 matrix = Matrix4x4.identity;
        public Color color = Color.white;
        public float opacity = 1.0f;
        public bool enableOpacity = false;
        public Color subColor = Color.white;
        public bool enableSubColor = false;

        public Context() { }
        public Context( Context ctx )  {
            this.matrix = ctx.matrix;
            this.color = ctx.color;
            this.opacity = ctx.opacity;
            this.enableOpacity = ctx.enableOpacity;
            this.subColor = ctx.subColor;
            this.enableSubColor = ctx.enableSubColor;
    	}

        public Context(Matrix4x4 m, Color c) {
            this.matrix = m;
            this.color = c;
        }
    }

    /// <summary>
    /// Sets the color on the current context, so it persists for later calls without a color
    /// argument.
    /// </summary>
    public void DrawPixel( int x, int y, Color color ) {
        this.SetColor(color);
        DrawPixel( x, y);
    }
    /// <summary>
    /// Matrix output is truncated toward zero by the int cast, so 2.9 lands on pixel 2 and -0.5 on
    /// pixel 0.
    /// </summary>
    public void DrawPixel( int x, int y ) {
        workVector.x = x; workVector.y = y; workVector.z = 0;
        Vector3 tempV = context.matrix.MultiplyPoint(workVector);
        _DrawPixel((int)tempV.x, (int)tempV.y, context.color);
    }
    
    public void DrawLine( int x0, int y0, int x1, int y1, Color color ) {
        this.SetColor(color);
        DrawLine( x0, y0, x1, y1);
    }
    public void DrawLine( int x0, int y0, int x1, int y1 ) {
        workVector.x = x0; workVector.y = y0;
        Vector3 tempV0 = context.matrix.MultiplyPoint(workVector);
        workVector.x = x1; workVector.y = y1;
        Vector3 tempV1 = context.matrix.MultiplyPoint(workVector);
        _DrawLine( (int)tempV0.x, (int)tempV0.y, (int)tempV1.x, (int)tempV1.y, context.color );
    }
    public void DrawCircle( int x, int y, int r, Color color ) {
        this.SetColor(color);
        DrawCircle( x, y, r);
    }
    /// <summary>
    /// Only the center is transformed; the radius is scaled by the matrix's x scale and truncated,
    /// so rotation leaves it unchanged and Scale(1.5) with r = 3 gives radius 4.
    /// </summary>
    public void DrawCircle( int x, int y, int r ) {
        workVector.x = x; workVector.y = y;
        Vector3 tempV = context.matrix.MultiplyPoint(workVector);

        float s = r * context.matrix.lossyScale.x;
        _DrawCircle((int)tempV.x, (int)tempV.y, (int)s, context.color);
    }
    /// <summary>
    /// The fill spreads only over clearColor pixels, so the outline bounds it, and nothing is
    /// filled if the center pixel already has another color.
    /// </summary>
    public void DrawCircleFilled( int x, int y, int r ) {
        DrawCircle(x,y,r);
        Fill(x,y);
    }

    public void DrawCurve( int x0, int y0, int x1, int y1, int x2, int y2, Color color ) {
        this.SetColor(color);
        DrawCurve( x0, y0, x1, y1, x2, y2);
    }
    public void DrawCurve( int x0, int y0, int x1, int y1, int x2, int y2 ) {
        workVector.x = x0; workVector.y = y0;
        Vector3 tempV0 = context.matrix.MultiplyPoint(workVector);
        workVector.x = x1; workVector.y = y1;
        Vector3 tempV1 = context.matrix.MultiplyPoint(workVector);
        workVector.x = x2; workVector.y = y2;
        Vector3 tempV2 = context.matrix.MultiplyPoint(workVector);
        _DrawCurve( (int)tempV0.x, (int)tempV0.y, (int)tempV1.x, (int)tempV1.y, (int)tempV2.x, (int)tempV2.y, context.color );
    }

    public void DrawCurve( int x0, int y0, int x1, int y1, int x2, int y2, int x3, int y3, Color color ) {
        this.SetColor(color);
        DrawCurve( x0, y0, x1, y1, x2, y2, x3, y3 );
    }
    public void DrawCurve( int x0, int y0, int x1, int y1, int x2, int y2, int x3, int y3 ) {
        workVector.x = x0; workVector.y = y0;
        Vector3 tempV0 = context.matrix.MultiplyPoint(workVector);
        workVector.x = x1; workVector.y = y1;
        Vector3 tempV1 = context.matrix.MultiplyPoint(workVector);
        workVector.x = x2; workVector.y = y2;
        Vector3 tempV2 = context.matrix.MultiplyPoint(workVector);
        workVector.x = x3; workVector.y = y3;
        Vector3 tempV3 = context.matrix.MultiplyPoint(workVector);
        _DrawCurve( (int)tempV0.x, (int)tempV0.y, (int)tempV1.x, (int)tempV1.y, (int)tempV2.x, (int)tempV2.y, (int)tempV3.x, (int)tempV3.y, context.color );
    }
    /// <summary>
    /// The fifth point repeats the first because DrawPolygon joins consecutive points only and does
    /// not close the shape; corners lie at x and x + w, so the outline covers columns x through x +
    /// w.
    /// </summary>
    public void DrawRect( int x, int y, int w, int h) {
        pointsRect[0].x = x; pointsRect[0].y = y;
        pointsRect[1].x = x + w; pointsRect[1].y = y;
        pointsRect[2].x = x + w; pointsRect[2].y = y + h;
        pointsRect[3].x = x; pointsRect[3].y = y + h;
        pointsRect[4].x = x; pointsRect[4].y = y;
        DrawPolygon(pointsRect);
        
    }
    /// <summary>
    /// Shares pointsRect with DrawRect; the repeated closing point becomes a zero-length edge that
    /// the fill walk steps past at once.
    /// </summary>
    public void DrawRectFilled( int x, int y, int w, int h) {
        pointsRect[0].x = x; pointsRect[0].y = y;
        pointsRect[1].x = x + w; pointsRect[1].y = y;
        pointsRect[2].x = x + w; pointsRect[2].y = y + h;
        pointsRect[3].x = x; pointsRect[3].y = y + h;
        pointsRect[4].x = x; pointsRect[4].y = y;
        DrawPolygonFilled(pointsRect);
        
    }

    /// <summary>
    /// Zero points draw nothing, one draws a pixel and two a line. Otherwise each point is
    /// transformed once and joined to the previous one, giving n - 1 segments.
    /// </summary>
    public void DrawPolygon(Vector2[] points) {
        int n = points.Length;
        if (n < 3) {
          if (n == 1) { DrawPixel((int)points[0].x, (int)points[0].y); }
          if (n == 2) { DrawLine((int)points[0].x, (int)points[0].y, (int)points[1].x, (int)points[1].y); }
          return;
        }

        Vector3 first = Vector3.zero;

        for (int i = 0; i < n; i++) {
            workVector.x = points[i].x; workVector.y = points[i].y; workVector.z = 0;
            Vector3 v = context.matrix.MultiplyPoint(workVector);
            if (i == 0) {
                first = v;
                continue;
            }
            _DrawLine((int)first.x, (int)first.y, (int)v.x, (int)v.y, context.color);
            first = v;
        }
    }
    /// <summary>
    /// Scanline fill of a polygon given in vertex order. Up to 32 vertices are transformed into the
    /// points buffer and the vertex with the largest y is found. Two edge walkers start there: the
    /// left one moves to lower indices, the right one to higher, each following one edge with an
    /// Interpolate stepper. Whenever both sit on the same row the span between them is drawn.
    /// </summary>
    public void DrawPolygonFilled(Vector2[] _points) {
        int n = _points.Length;
        if (n < 3) {
          return;
        }
        if (n > 32 ) { n = 32; } // Safety to not overrun local storage

        int i_min_y = -1;
        Vector3 min_y = Vector3.zero;

        for (int i = 0; i < n; i++) {
            points[i] = _points[i];
            workVector.x = points[i].x; workVector.y = points[i].y; workVector.z = 0;
            Vector2 v = context.matrix.MultiplyPoint(workVector);
            points[i] = v;

            // Strict comparison keeps the first of several vertices sharing the largest y.
            if (i_min_y == -1 || v.y > min_y.y) {
                i_min_y = i;
                min_y = v;
            }
        }

        bool abortLeft = true, abortRight = true;
        int i_left = i_min_y, i_right = i_min_y;
        // Loop cap of width + height iterations, so a walk whose two sides never meet still ends.
        int postIterations = width + height;
        while(true) {
            if (abortLeft) {
                int _nextLeft = ((i_left - 1) + n) % n;
                _itrLeft.init(points[i_left].x, points[i_left].y, points[_nextLeft].x, points[_nextLeft].y);
                abortLeft = false;
            }
            if (abortRight) {
                int _nextRight = (i_right + 1) % n;
                _itrRight.init(points[i_right].x, points[i_right].y, points[_nextRight].x, points[_nextRight].y);
                abortRight = false;

            }
            
            if (_itrLeft.Y == _itrRight.Y) {
                bool noLine = _itrLeft.X == _itrRight.X && _itrLeft.Y == _itrRight.Y;
                if (!noLine) {
                    _DrawLine(_itrLeft.X, _itrLeft.Y, _itrRight.X, _itrRight.Y, context.color);
                }

                abortLeft = !_itrLeft.Step();
                abortRight = !_itrRight.Step();
            } else if (_itrLeft.Y > _itrRight.Y) {
                abortLeft = !_itrLeft.Step();
            } else {
                abortRight = !_itrRight.Step();
            }


            // An edge that ran out moves its walker to the next vertex in its direction, wrapping
            // by modulo; when both walkers reach the same vertex the loop ends.
            if (abortLeft) {
                i_left -= 1;
                i_left = (i_left + n) % n;
                if (i_right == i_left) {
                    break;
                }
            }

            if (abortRight) {
                i_right += 1;
                i_right = i_right % (n);
                if (i_right == i_left) {
                    break;
                }
            }

            if (postIterations-- == 0) {
                break;
            }


        }
    }

    /// <summary>
    /// No bounds check here; callers pass coordinates already inside the texture.
    /// </summary>
    private Color _GetPixel(int x, int y) {
        if (enableLocalBuffer) {
            return bufferPixels[x + y * width];
        }

        return texture.GetPixel(x,y);
    }

    /// <summary>
    /// Marks the pixel visited before testing its color, so a non-clear boundary pixel is examined
    /// once even when reached from several neighbours. Returns true only for an in-range, unvisited
    /// pixel still equal to clearColor, after painting it.
    /// </summary>
    private bool _FillPixel(int x, int y, Color color) {
        if (x < 0 || y < 0) {
            return false;
        }
        if (x >= width || y >= height) {
            return false;
        }
        if (pixelFlags[x + y * width].visited) {
            return false;
        }
        pixelFlags[x + y * width].visited = true;

        if (_GetPixel(x,y) != clearColor) {
            return false;
        }

        _DrawPixel(x, y, color);
        return true;
    }

    /// <summary>
    /// Breadth-first 4-way flood fill: visited flags are cleared for the whole texture each call,
    /// then a queue expands from the seed and only pixels _FillPixel paints add their four
    /// neighbours. RemoveAt(0) shifts the list, so each dequeue costs time proportional to the
    /// queue length.
    /// </summary>
    private void _Fill(int x, int y, Color color) {
        for (int i = 0; i < width * height; i++) {
            pixelFlags[i].visited = false;
        }
        var q = new List<Vector2>();
        q.Add(new Vector2(x,y));
        while (q.Count > 0) {
            var n = q[0];
            q.RemoveAt(0);

            if (_FillPixel((int)n.x, (int)n.y, color)) {
                q.Add(new Vector2(n.x - 1, n.y));
                q.Add(new Vector2(n.x + 1, n.y));
                q.Add(new Vector2(n.x , n.y - 1));
                q.Add(new Vector2(n.x , n.y + 1));
            }
        }
    }
    /// <summary>
    /// The seed is transformed like any drawn point; the fill uses the current context color and
    /// the usual _DrawPixel effects.
    /// </summary>
    public void Fill(int x, int y) {
        workVector.x = x; workVector.y = y; workVector.z = 0;
        Vector3 v = context.matrix.MultiplyPoint(workVector);
        _Fill((int)v.x, (int)v.y, context.color);
    }
    
    /// <summary>
    /// Integer line stepper in the Bresenham style, also used as an edge walker by the polygon
    /// fill. X and Y report the current position; init sets a segment and Step advances one pixel
    /// along the major axis.
    /// </summary>
    private class Interpolate {
        public int X { get { return x0; } }
        public int Y { get { return y0; } }

        int dy;
        int dx;
        int stepx;
        int stepy;
        float fraction;
        int x0, y0, x1, y1;
        bool dxGdy;
        float d;
        Vector2 _v1;
        Vector2 _v2;
        
        public Interpolate(int _x0, int _y0, int _x1, int _y1) {
            init(_x0, _y0, _x1, _y1);
        }
        public Interpolate(float _x0, float _y0, float _x1, float _y1) {
            init(_x0, _y0, _x1, _y1);
        }
        /// <summary>
        /// Progress along the segment: the remaining distance to the end is subtracted from the
        /// full length d, giving 0 at init and rising toward 1. A zero-length segment makes d zero
        /// and the float division yields NaN.
        /// </summary>
        public float P() {
            _v1.x = x0; _v1.y = y0;
            _v2.x = x1; _v2.y = y1;
            var length = Vector2.Distance(_v1, _v2);
            var p = (d - length) / d;
            return p;
        }
        /// <summary>
        /// Truncates toward zero, so 2.9 and -0.9 become 2 and 0.
        /// </summary>
        public void init(float _x0, float _y0, float _x1, float _y1) {
            init( (int)_x0, (int)_y0, (int)_x1, (int)_y1 );
        }
        /// <summary>
        /// Deltas are made absolute with their signs kept in stepx and stepy, then doubled so the
        /// half-step in the error term stays whole. For (0,0) to (4,1): dx = 8, dy = 2, x is the
        /// major axis and fraction starts at 2 - 4 = -2.
        /// </summary>
        public void init(int _x0, int _y0, int _x1, int _y1) {
            x0 = _x0;
            y0 = _y0;
            x1 = _x1;
            y1 = _y1;

            _v1.x = x0; _v1.y = y0;
            _v2.x = x1; _v2.y = y1;
            d = Vector2.Distance(_v1, _v2);

            dy = y1 - y0;
            dx = x1 - x0;

            if (dy < 0) {
                dy *= -1;
                stepy = -1;
            } else {
                stepy = 1;
            }
            if (dx < 0) {
                dx *= -1;
                stepx = -1;
            } else {
                stepx = 1;
            }

            dy <<= 1;
            dx <<= 1;
            fraction = 0;

            dxGdy = dx > dy;
            if (dxGdy) {
                fraction = dy - (dx >> 1);
            } else {
                fraction = dx - (dy >> 1);
            }
        }

        /// <summary>
        /// Moves one pixel on the major axis, and on the minor axis too when fraction is
        /// non-negative. It returns false without moving once the major-axis distance to the end is
        /// one or less, so (0,0) to (4,1) yields (0,0), (1,0), (2,1), (3,1) and stops short of x =
        /// 4. Each while loop runs at most once per call.
        /// </summary>
        public bool Step() {
            if (dxGdy) {
                while (Mathf.Abs(x0 - x1) > 1) {
                    if (fraction >= 0) {
                        y0 += stepy;
                        fraction -= dx;
                    }
                    x0 += stepx;
                    fraction += dy;
                    return true;
                }
            } else {
                while (Mathf.Abs(y0 - y1) > 1) {
                    if (fraction >= 0) {
                        x0 += stepx;
                        fraction -= dy;
                    }
                    y0 += stepy;
                    fraction += dx;
                    return true;
                }
            }
            return false;
        }
    }

    private class PixelFlag {
        public int z ;
        public bool visited;
    }
        
    /// <summary>
    /// Sixteen-color palette; Instance creates one object on first use and returns it afterwards.
    /// ColorName order must match the colors array, since lookups cast the enum to an index.
    /// </summary>
    public class Palette16 {
        static Palette16 _instance;

        public static Palette16 Instance {
            get {
                if (_instance == null) {
                    _instance = new Palette16();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Converts 0-255 channel values to the 0-1 range; RGB(255, 0, 77) gives about (1, 0,
        /// 0.302).
        /// </summary>
        static Color RGB(int r, int g, int b) {
            return new Color(r / 255f, g / 255f, b / 255f );
        }

        /// <summary>
        /// Indices at or past the end give black; negative ones reach the array and throw
        /// IndexOutOfRangeException.
        /// </summary>
        public Color GetColor(int idx) {
            if (idx >= colors.Length) {
                return Color.black;
            }
            return colors[idx];
        }

        /// <summary>
        /// A red channel of -1 marks a palette reference whose green channel holds the index:
        /// Color(-1, 8, 0) returns colors[8]; any other color passes through unchanged.
        /// </summary>
        public Color GetColor(Color clr) {
            if (clr[0] != -1) {
                return clr;
            }
            return GetColor((int)clr[1]);
        }

        public Color GetColor(ColorName n) {
            return colors[(int)n];
        }
        /// <summary>
        /// Enum.Parse is case-sensitive, so "red" fails; any failure, including null, an unknown
        /// name or a numeric string past the array such as "20", falls back to colors[1].
        /// </summary>
        public Color GetColor(string s) {
            
            try {
                ColorName n = (ColorName)Enum.Parse(typeof(ColorName), s);
                return colors[(int)n];            
            }
            catch (Exception) {
                return colors[1];            
            }
        }

        public enum ColorName {
            Black,
            DarkBlue,
            DarkPurple,
            DarkGreen,
            Brown,
            DarkGray,
            LightGray,
            White,
            Red,
            Orange,
            Yellow,
            Green,
            Blue,
            Indigo,
            Pink,
            Peach 
        }

        /// <summary>
        /// Named accessors read colors at call time, so edits to the public array show through
        /// them.
        /// </summary>
        public Color black { get { return colors[0];} }
        public Color darkBlue { get { return colors[1];} }
        public Color darkPurple { get { return colors[2];} }
        public Color darkGreen { get { return colors[3];} }
        public Color brown { get { return colors[4];} }
        public Color darkGray { get { return colors[5];} }
        public Color lightGray { get { return colors[6];} }
        public Color white { get { return colors[7];} }
        public Color red { get { return colors[8];} }
        public Color orange { get { return colors[9];} }
        public Color yellow { get { return colors[10];} }
        public Color green { get { return colors[11];} }
        public Color blue { get { return colors[12];} }
        public Color indigo { get { return colors[13];} }
        public Color pink { get { return colors[14];} }
        public Color peach { get { return colors[15];} }

        public Color[] colors = new Color[] {
            RGB(  0,  0,  0 ),
            RGB( 29, 43, 83 ),
            RGB(126, 37, 83 ),
            RGB(  0,135, 81 ),
            RGB(171, 82, 54 ),
            new Color(0.2f, 0.2f, 0.2f), // dark gray
            RGB(194,195,199 ),
            RGB(255,241,232 ),
            RGB(255,  0, 77 ),
            RGB(255,163,  0 ),
            RGB(255,236, 39 ),
            RGB(  0,228, 54 ),
            RGB( 41,173,255 ),
            RGB(131,118,156 ),
            RGB(255,119,168 ),
            RGB(255,204,170 )
        };
    }

    /// <summary>
    /// Per-frame counters filled by _DrawPixel and cleared by Begin; turning countOverDrawn on adds
    /// a pixel read to every draw.
    /// </summary>
    public class Stats {
        public int pixelsDrawn;
        public int pixelsOverDrawn;
        public bool countOverDrawn;


        public void Reset() {
            pixelsDrawn = 0;
            pixelsOverDrawn = 0;
        }
        /// <summary>
        /// Overdraw appears only while counting is on, for example "Pixels: 120 Overdrawn: 14".
        /// </summary>
        public override string ToString() {
            var s = "";
            s += "Pixels: " + pixelsDrawn;
            if (countOverDrawn) {
                s += " Overdrawn: " + pixelsOverDrawn;
            }
            return s;
            
        }
    }
}
