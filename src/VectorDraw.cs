/*
 * Parses the d attribute of each top-level path element in an SVG text resource into a list of
 * move, line, curve, arc and close commands, then replays those commands onto a TextureDraw as
 * lines and curves. LoadSVG creates an SVG object. Its Load reads the root's width and height and
 * passes each path's d string to Path.ParsePath. DrawSvg then works out a scale from the requested
 * pixel size and walks every command with a running cursor. The scale field is set by DrawSvg and
 * read by vectorScaled, so vectorScaled only gives sensible results during a DrawSvg call.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

/// <summary>
/// Loads SVG paths from Resources and draws them onto a TextureDraw.
/// </summary>
public class VectorDraw
{
  /// <summary>
  /// One parsed path verb; which points are filled depends on the type, and absolute is true only
  /// for the upper-case form of the verb.
  /// </summary>
  public class Command
  {
    public enum CommandType
    {
        MOVE,
        LINE,
        VLINE,
        HLINE,
        CURVE,
        SCURVE,
        CLOSE,
        ARC,
        SQUAD,
    }

    public CommandType type = CommandType.MOVE;
    /// <summary>
    /// point1 is the end point for moves and lines, the first control point for curves and the
    /// radii for arcs; point3 is the end point of curves and arcs; point2 is the second control
    /// point of cubic, smooth cubic and quadratic curves. An arc also keeps its x axis rotation in
    /// degrees and its two flags.
    /// </summary>
    public Vector2 point1;
    public Vector2 point2;
    public Vector2 point3;
    public bool absolute;
    public float rotation;
    public bool largeArc, sweep;
  }

  public class Path
  {
    public List<Command> commands = new List<Command> ();
    /// <summary>
    /// Pads every verb letter with spaces and splits on spaces, then reads the tokens left to
    /// right, taking as many operands as each verb needs. Parsing stops at the first token that is
    /// neither a number nor a known verb, and the commands added before it are kept.
    /// </summary>
    public void ParsePath(string d)
    {
      // separate all verbs from numbers
      d = d.Replace("M"," M ");
      d = d.Replace("L"," L ");
      d = d.Replace("H"," H ");
      d = d.Replace("V"," V ");
      d = d.Replace("C"," C ");
      d = d.Replace("S"," S ");
      d = d.Replace("Q"," Q ");
      d = d.Replace("T"," T ");
      d = d.Replace("A"," A ");
      d = d.Replace("Z"," Z ");
      d = d.Replace("m"," m ");
      d = d.Replace("l"," l ");
      d = d.Replace("h"," h ");
      d = d.Replace("v"," v ");
      d = d.Replace("c"," c ");
      d = d.Replace("s"," s ");
      d = d.Replace("q"," q ");
      d = d.Replace("t"," t ");
      d = d.Replace("a"," a ");
      d = d.Replace("z"," z ");
      d = d.Replace(","," ");
      // A space before each minus splits packed numbers such as 10-5 into 10 and -5.
      d = d.Replace("-"," -");
      // This is a single pass, so runs of three or more spaces can still leave empty tokens; the
      // parse loop skips those.
      d = d.Replace("  "," ");
      List<string> segments = new List<string> ();
      string[] subitems = d.Split (' ');

      // workout any .NNN.NNN
      for (int s = 0; s < subitems.Length; s++)
      {
        // A token such as 0.5.25 means 0.5 followed by .25, and splitting on the dot rebuilds it
        // as those two tokens; only one extra number per token is separated this way.
        string[] split = subitems[s].Split ('.');
        if ( split.Length > 2 )
        {
          segments.Add (split[0] + "." + split[1]);
          segments.Add ("." + split[2]);
        }
        else
          segments.Add (subitems[s]);
      }

      // A bare number where a verb is expected repeats the previous verb, starting from relative
      // move; after a move it draws a line, as the numbers after a move are line points.
      string last_cmd = "m";

      Command cmd = new Command ();
      for (int i = 0; i < segments.Count; i++)
      {
        string str = segments [i];
        str = str.Trim ();

        if (str != "") 
        {
          // For a number token, i stays on that number so it becomes the first operand; for a
          // verb, i moves past it. Each branch then reads its operands and leaves i on the last
          // one, so the loop increment reaches the next token.
          if ("-.1234567890".IndexOf (str [0]) != -1)
              str = last_cmd;
          else
          if ("mlhvcsqtazMLHVCSQTAZ".IndexOf (str [0]) != -1)
            i++;
          else
          {
            Debug.Log ("Unhandled command");
            return;
          }

          if (str == "m" || str == "M") {
            // move..
            cmd = new Command ();
            cmd.type = Command.CommandType.MOVE;
            commands.Add (cmd);

            // Like every float.Parse here, this reads a dot as the decimal point whatever the
            // culture, and throws on a token that is not a number; running out of tokens throws as
            // well.
            cmd.point1.x = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.point1.y = float.Parse(segments[i].Trim(), CultureInfo.InvariantCulture);
            cmd.absolute = (str == "M");
          }
          else
          if (str == "a" || str == "A") {
            // arc
            cmd = new Command ();
            cmd.type = Command.CommandType.ARC;
            commands.Add (cmd);

            cmd.point1.x = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.point1.y = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            // point1 keeps the two radii and point3 the end point.
            cmd.rotation = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.largeArc = segments[i++].Trim() != "0";
            cmd.sweep = segments[i++].Trim() != "0";

            cmd.point3.x = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.point3.y = float.Parse(segments[i].Trim(), CultureInfo.InvariantCulture);
            cmd.absolute = (str == "A");
          }
          else
          if (str == "c" || str == "C") {
            // cubic
            cmd = new Command ();
            cmd.type = Command.CommandType.CURVE;
            commands.Add (cmd);

            cmd.point1.x = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.point1.y = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.point2.x = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.point2.y = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.point3.x = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.point3.y = float.Parse(segments[i].Trim(), CultureInfo.InvariantCulture);
            cmd.absolute = (str == "C");
          }
          else
          if (str == "q" || str == "Q") {
            // quad bezier
            cmd = new Command ();
            cmd.type = Command.CommandType.CURVE;
            commands.Add (cmd);

            cmd.point1.x = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.point1.y = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            // A quadratic has one control point, so it is copied into point2 to fit the
            // two-control-point form used for every CURVE.
            cmd.point2 = cmd.point1;
            cmd.point3.x = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.point3.y = float.Parse(segments[i].Trim(), CultureInfo.InvariantCulture);
            cmd.absolute = (str == "Q");
          }
          else
          if (str == "s" || str == "S") {
            // smooth cubic

            cmd = new Command ();
            cmd.type = Command.CommandType.SCURVE;
            commands.Add (cmd);

            // The smooth cubic's second control point goes into point2 and its end into point3;
            // its first control point is worked out when it is drawn.
            cmd.point2.x = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.point2.y = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.point3.x = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.point3.y = float.Parse(segments[i].Trim(), CultureInfo.InvariantCulture);
            cmd.absolute = (str == "S");
          }
          else
          if (str == "t" || str == "T") {
            // smooth quad bezier, whose control point is worked out when it is drawn
            cmd = new Command ();
            cmd.type = Command.CommandType.SQUAD;
            commands.Add (cmd);

            cmd.point3.x = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.point3.y = float.Parse(segments[i].Trim(), CultureInfo.InvariantCulture);
            cmd.absolute = (str == "T");
          }
          else
          if (str == "l" || str == "L") {
            cmd = new Command ();
            cmd.type = Command.CommandType.LINE;
            commands.Add (cmd);

            cmd.point1.x = float.Parse(segments[i++].Trim(), CultureInfo.InvariantCulture);
            cmd.point1.y = float.Parse(segments[i].Trim(), CultureInfo.InvariantCulture);
            cmd.absolute = (str == "L");
          }
          else
          if (str == "h" || str == "H") {
            cmd = new Command ();
            cmd.type = Command.CommandType.HLINE;
            commands.Add (cmd);
            // H and V take one operand, read straight into the matching coordinate of point1.
            cmd.point1.x = float.Parse(segments[i].Trim(), CultureInfo.InvariantCulture);
            cmd.absolute = (str == "H");
          }
          else
          if (str == "v" || str == "V") {
            cmd = new Command ();
            cmd.type = Command.CommandType.VLINE;
            commands.Add (cmd);
            cmd.point1.y = float.Parse(segments[i].Trim(), CultureInfo.InvariantCulture);
            cmd.absolute = (str == "V");
          }
          else
          if (str == "z" || str == "Z") {
            cmd = new Command ();
            cmd.type = Command.CommandType.CLOSE;
            cmd.absolute = (str == "Z");
            // Z has no operands, but the verb branch already advanced i; stepping back lets the
            // loop increment land on the token right after Z.
            i--; // DUMMY: force us to next command
            commands.Add (cmd);
          }
          else
          {
            Debug.Log ("Unhandled command " + str);
            return;
          }

          last_cmd = str == "m" ? "l" : str == "M" ? "L" : str;
        }
      }
    }

  }

  public class SVG
  {
    public List<Path> paths = new List<Path>();
    public float width;
    public float height;

    /// <summary>
    /// Throws if the resource is missing, if the root lacks width or height, or if a path lacks d.
    /// Only direct children named path are read, and calling Load again appends to paths.
    /// </summary>
    public void Load(string path)
    {
      TextAsset txtAsset = Resources.Load<TextAsset> (path);

      XmlDocument xmlDoc = new XmlDocument(); // xmlDoc is the new xml document.
      // With no resolver, external entities and DTDs are not fetched while loading.
      xmlDoc.XmlResolver = null;

      xmlDoc.Load(new StringReader(txtAsset.text));

      XmlNode node = xmlDoc.DocumentElement;

      // These must be plain numbers; a unit suffix such as px makes float.Parse throw.
      width = float.Parse(node.Attributes["width"].Value, CultureInfo.InvariantCulture);
      height = float.Parse(node.Attributes["height"].Value, CultureInfo.InvariantCulture);

      foreach (XmlNode childNode in node.ChildNodes)
      {
        if ( childNode.Name == "path" )
        {
          Path new_path = new Path ();
          new_path.ParsePath (childNode.Attributes ["d"].Value);

          paths.Add (new_path);
        }
      }
    }

    /// <summary>
    /// Logs the type of every parsed command, path by path.
    /// </summary>
    public void Dump()
    {
      foreach (Path p in paths) {
        foreach (Command c in p.commands) {
          Debug.Log (c.type);
        }
      }

    }
  }

  private Vector2 vectorScaled(Vector2 v)
  {
    return v*scale;
  }

  /// <summary>
  /// Scales the SVG's own size to the given pixel size and draws every path onto td. With width
  /// 200, height 300 and a 100 by 100 SVG, scale starts at (2, 3), and maintainRatio keeps the
  /// smaller factor, giving (2, 2). Height 0 makes both factors equal to the width factor.
  /// </summary>
  public void DrawSvg(SVG svg, int width, int height = 0, bool maintainRatio=true, bool invertVertically = false)
  {
    scale.x = width / svg.width;
    scale.y = height / svg.height;
    if ( height == 0 )
      scale.y = scale.x;

    if (maintainRatio) {
      if (scale.x < scale.y)
        scale.y = scale.x;
      else
        scale.x = scale.y;
    }

    // Negating the y factor mirrors every point about y = 0.
    if (invertVertically)
      scale.y *= -1;

    // cursor is the pen position in scaled pixels; each path starts it at the origin.
    Vector2 cursor = Vector2.zero;
    Vector2 relative = Vector2.zero;
    Vector2 p1 = Vector2.zero;
    Vector2 p2 = Vector2.zero;
    Vector2 p3 = Vector2.zero;

    foreach (Path p in svg.paths) {
      cursor = Vector2.zero;
      // previousCurve tells a smooth curve whether p2 holds the last control point of the curve
      // just drawn.
      bool previousCurve = false;

      bool first_move = false;
      // first_move is never set to true, so every MOVE updates first and CLOSE draws back to the
      // latest move point.
      Vector3 first = Vector2.zero;
      foreach (Command cmd in p.commands) {
        relative = Vector2.zero;
        bool curve = cmd.type == Command.CommandType.CURVE || cmd.type == Command.CommandType.SCURVE || cmd.type == Command.CommandType.SQUAD;

        if (cmd.type == Command.CommandType.CLOSE)
        {
          // The casts truncate toward zero, so 3.9 becomes 3 and -3.9 becomes -3.
          td.DrawLine ((int)cursor.x, (int)cursor.y, (int)first.x, (int)first.y);
          cursor = first;
        }
        else
        if (cmd.type == Command.CommandType.MOVE)
        {
          // The operand is scaled before the already scaled cursor is added, so m 10 0 at scale 2
          // from cursor (50, 50) lands at (70, 50).
          if (!cmd.absolute)
            relative = cursor;

          p1 = vectorScaled(cmd.point1) + relative;

          cursor = p1;
          if (!first_move)
          {
            first = cursor;
          }
        }
        else
        if (cmd.type == Command.CommandType.LINE)
        {
          if (!cmd.absolute)
            relative = cursor;

          p1 = vectorScaled(cmd.point1) + relative;
          td.DrawLine ((int)cursor.x, (int)cursor.y, (int)p1.x, (int)p1.y);
          cursor = p1;
        }
        else
        if (cmd.type == Command.CommandType.VLINE)
        {
          if (!cmd.absolute)
            relative = cursor;

          p1 = vectorScaled(cmd.point1) + relative;
          // V keeps only y, and x is held at the cursor so the line is vertical.
          p1.x = cursor.x;
          td.DrawLine ((int)cursor.x, (int)cursor.y, (int)p1.x, (int)p1.y);
          cursor = p1;
        }
        else
        if (cmd.type == Command.CommandType.HLINE)
        {
          if (!cmd.absolute)
              relative = cursor;

          p1 = vectorScaled(cmd.point1) + relative;
          // H keeps only x, and y is held at the cursor so the line is horizontal.
          p1.y = cursor.y;
          td.DrawLine ((int)cursor.x, (int)cursor.y, (int)p1.x, (int)p1.y);
          cursor = p1;
        }
        else
        if (cmd.type == Command.CommandType.ARC)
        {
          if (!cmd.absolute)
            relative = cursor;

          p3 = vectorScaled(cmd.point3) + relative;
          DrawArc (cursor, p3, cmd);
          cursor = p3;
        }
        else
        if (curve)
        {
          if (!cmd.absolute)
            relative = cursor;

          // Smooth curves reflect the previous curve's last control point about the cursor, or
          // start from the cursor; a smooth quadratic's one control point serves as both.
          p1 = vectorScaled(cmd.point1) + relative;
          if (cmd.type != Command.CommandType.CURVE)
            p1 = previousCurve ? cursor * 2 - p2 : cursor;
          p2 = cmd.type == Command.CommandType.SQUAD ? p1 : vectorScaled(cmd.point2) + relative;
          p3 = vectorScaled(cmd.point3) + relative;

          // td receives the start, then the end, then the two control points.
          td.DrawCurve ((int)cursor.x, (int)cursor.y, (int)p3.x, (int)p3.y, (int)p1.x, (int)p1.y, (int)p2.x, (int)p2.y);

          cursor = p3;
        }
        previousCurve = curve;
      }
    }
  }

  /// <summary>
  /// Draws an elliptical arc from start to end, both in scaled pixels, as short lines. The ellipse
  /// is worked out in the SVG's own units, by the endpoint to centre conversion of the SVG
  /// specification's implementation notes, with radii too small to reach the end scaled up. Zero
  /// radii or equal ends give a straight line.
  /// </summary>
  private void DrawArc(Vector2 start, Vector2 end, Command cmd)
  {
    Vector2 from = new Vector2(start.x / scale.x, start.y / scale.y);
    Vector2 to = new Vector2(end.x / scale.x, end.y / scale.y);
    float rx = Mathf.Abs(cmd.point1.x), ry = Mathf.Abs(cmd.point1.y);
    if (rx == 0 || ry == 0 || from == to) {
      td.DrawLine ((int)start.x, (int)start.y, (int)end.x, (int)end.y);
      return;
    }
    float cos = Mathf.Cos(cmd.rotation * Mathf.Deg2Rad), sin = Mathf.Sin(cmd.rotation * Mathf.Deg2Rad);
    float hx = (from.x - to.x) / 2, hy = (from.y - to.y) / 2;
    float x1 = cos * hx + sin * hy, y1 = cos * hy - sin * hx;
    float grow = x1 * x1 / (rx * rx) + y1 * y1 / (ry * ry);
    if (grow > 1) {
      rx *= Mathf.Sqrt(grow);
      ry *= Mathf.Sqrt(grow);
    }
    float k = Mathf.Sqrt(Mathf.Abs((rx * rx * ry * ry - rx * rx * y1 * y1 - ry * ry * x1 * x1) / (rx * rx * y1 * y1 + ry * ry * x1 * x1)));
    if (cmd.largeArc == cmd.sweep)
      k = -k;
    float cx = k * rx * y1 / ry, cy = -k * ry * x1 / rx;
    float a1 = Mathf.Atan2((y1 - cy) / ry, (x1 - cx) / rx);
    float da = Mathf.Atan2((-y1 - cy) / ry, (-x1 - cx) / rx) - a1;
    if (cmd.sweep && da < 0)
      da += 2 * Mathf.PI;
    if (!cmd.sweep && da > 0)
      da -= 2 * Mathf.PI;

    Vector2 last = start;
    for (int n = 1; n <= 16; n++) {
      float a = a1 + da * n / 16;
      float ex = rx * Mathf.Cos(a) + cx, ey = ry * Mathf.Sin(a) + cy;
      Vector2 p = vectorScaled(new Vector2(cos * ex - sin * ey + (from.x + to.x) / 2, sin * ex + cos * ey + (from.y + to.y) / 2));
      td.DrawLine ((int)last.x, (int)last.y, (int)p.x, (int)p.y);
      last = p;
    }
  }

  /// <summary>
  /// The drawing target used by DrawSvg; the TextureDraw property can swap it between draws.
  /// </summary>
  private TextureDraw td;
  /// <summary>
  /// Overwritten at the start of every DrawSvg call.
  /// </summary>
  private Vector2 scale = Vector2.one;

  public VectorDraw(TextureDraw draw)
  {
    td = draw;
  }

  public TextureDraw TextureDraw
  {
    set { td = value; }
    get { return td;}
  }

  /// <summary>
  /// Loads and parses in one step; the returned SVG can be drawn several times at different sizes.
  /// </summary>
  public SVG LoadSVG(string path)
  {
    SVG svg = new SVG ();
    svg.Load (path);
    return svg;
  }
}
