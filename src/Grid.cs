/*
 * Simulates the springy background grid and draws it. A lattice of GridPoint springs sits one per
 * GRIDWIDTH by GRIDHEIGHT pixels. Init sizes and resets the lattice, and Pull, Push, Shockwave and
 * BombShockwave add velocity around a pixel position. Update relaxes each interior point toward
 * its neighbours' average and its rest spot, and Draw copies the positions into one LineRenderer
 * per column and per row. Init must run before the other methods have points to work on.
 */
using UnityEngine;
using System.Collections.Generic;

// create a grid of objects that we stimulate using lines
// this grid uses floating point for fun
public class GridPoint {
	/// <summary>
	/// Rest position in pixels, set by ResetAll; x and y are the current position, and dx and dy
	/// the velocity.
	/// </summary>
	public float ox;
	public float oy;
	public float x;
	public float y;
	public float dx;
	public float dy;

	public float fx;
	public float fy;
	// update value trying to bring it to its zero position
	public void	Update(float xx, float yy) {
		// xx and yy are the average of the four neighbours. A gap of more than 2 pixels to that
		// average nudges the velocity by 1 toward it. A point more than 1 pixel from rest steps
		// speedScale pixels back toward it, and a closer one snaps to rest. The velocity then
		// loses about 10% per call and is added to the position, so dx 10 becomes 8.99 and moves
		// the point 8.99 times speedScale.
		float	speedScale = Grid.Instance.speedScale;
		// update the forces
		if (System.Math.Abs(xx - x) > 2) {
			dx += System.Math.Sign(xx - x);
		}
		if (System.Math.Abs(yy - y) > 2) {
			dy += System.Math.Sign(yy - y);
		}
		if (System.Math.Abs(ox - x) > 1) {
			x += System.Math.Sign(ox - x) * speedScale;
			dx += System.Math.Sign(ox - x) / 2;
		} else {
			x = ox;
		}
		if (System.Math.Abs(oy - y) > 1) {
			y += System.Math.Sign(oy - y) * speedScale;
			dy += System.Math.Sign(oy - y) / 2;
		} else {
			y = oy;
		}
		dx *= 0.899f;
		dy *= 0.899f;
		x += dx * speedScale;
		y += dy * speedScale;
	}
	/// <summary>
	/// Any component larger than 8 is divided by 16, so 60 becomes 3.75. l is the squared speed;
	/// above 160 each component becomes component / l times 128, so dx 20 and dy 0 give l 400 and
	/// dx 6.4.
	/// </summary>
	public void disrupt(float xx, float yy) {
		float	l;
		if (System.Math.Abs(xx) > 8)
			xx /= 16;
		if (System.Math.Abs(yy) > 8) 
			yy /= 16;
		dx += xx;
		dy += yy;
		l = (dx * dx + dy * dy);
		if (l > 16 * 10) {
			dx = (dx / l) * 16 * 8;
			dy = (dy / l) * 16 * 8;
		}
	}
}
		// manage a list of lines and a grid of state information
public class Grid {
	private static Grid instance;
	public static Grid Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new Grid();
			}
			return instance;
		}
	}

	public Color[] railColors = new Color[] {
		TextureDraw.Palette16.Instance.green,
		TextureDraw.Palette16.Instance.red,
		TextureDraw.Palette16.Instance.orange,
		TextureDraw.Palette16.Instance.indigo
	};

	public	GridPoint[,]	grid;

	public	List<GridLine> lines = new List<GridLine>();
	public class GridLine {
		public Vector2 p1;
		public Vector2 p2;
		public GridLine(Vector2 v1, Vector2 v2) {
			p1 = v1;
			p2 = v2;
		}
	}
	public int	SCREENW = 1024;
	public int	SCREENH = 768;
	public int	PLAYFIELDW = 1024;
	public int	PLAYFIELDH = 768;
	public int	GRIDWIDTH = 16;
	public int	GRIDHEIGHT = 16;
	public int	NUMGPOINTSW;
	public int	NUMGPOINTSH;

	public Color[]	trackColors = new Color[] {
		TextureDraw.Palette16.Instance.darkGray,
		TextureDraw.Palette16.Instance.darkBlue,
		TextureDraw.Palette16.Instance.darkGray,
		TextureDraw.Palette16.Instance.darkGray,
		TextureDraw.Palette16.Instance.darkBlue,
		TextureDraw.Palette16.Instance.darkBlue,
		TextureDraw.Palette16.Instance.darkBlue,
		TextureDraw.Palette16.Instance.darkPurple,
		TextureDraw.Palette16.Instance.darkPurple,
		TextureDraw.Palette16.Instance.darkPurple,
		TextureDraw.Palette16.Instance.darkGray,
		TextureDraw.Palette16.Instance.darkPurple,
		TextureDraw.Palette16.Instance.darkPurple,
		TextureDraw.Palette16.Instance.darkGreen,
		TextureDraw.Palette16.Instance.darkGreen,
		TextureDraw.Palette16.Instance.darkGreen,
		TextureDraw.Palette16.Instance.darkGreen,
		TextureDraw.Palette16.Instance.darkBlue,
	};
	public float speedScale = 1f;

	public void Init(int w = 0, int h = 0) {
		// The playfield size changes only when both values are positive; otherwise the previous
		// size stays.
		if (w > 0 && h > 0) {
			PLAYFIELDW = w;
			PLAYFIELDH = h;
		}
		// There is one point per cell edge, so a 1024 by 768 playfield with 16 pixel cells gives
		// 65 by 49 points.
		NUMGPOINTSW = (1 + PLAYFIELDW / GRIDWIDTH);
		NUMGPOINTSH = (1 + PLAYFIELDH / GRIDHEIGHT);
		grid = new GridPoint[NUMGPOINTSW, NUMGPOINTSH];

		for (int x = 0; x < NUMGPOINTSW; x++) {
			for (int y = 0; y < NUMGPOINTSH; y++) {
				grid [x, y] = new GridPoint ();
			}
		}
		BuildLines ();
		ResetAll ();

		// Dropping the list, and the objects it holds, makes the next Draw build renderers for the new
		// point counts.
		if (renderers != null) {
			foreach (LineRenderer old in renderers) {
				if (old) UnityEngine.Object.Destroy(old.gameObject);
			}
		}
		renderers = null;
	}

	// Make a bunch of lines that traverse points in 45/90 degree angles
	private void BuildLines() {
		// Works in point indices, not pixels. Every fourth column is walked two rows at a time
		// through four states, and states 0 and 3 shift the point two columns right. Column 0 thus
		// gives (2,0), (0,2), (0,4), (2,6), (2,8), joined in order into a zigzag. State 3 adds a
		// diagonal, here from (4,4) to (2,6), and state 1 adds one from (x-2, y-2) when that point
		// is inside.
		lines.Clear ();
		for (int x = 0; x < NUMGPOINTSW; x+=4) {
			Vector2 last = new Vector2(-1, -1);
			// do one column
			int state = 0;
			for (int y = 0; y < NUMGPOINTSH; y += 2) {
				// other offset column
				int ox = x;
				int oy = y;
				if (state == 0 || state == 3) {
					ox += 2;
				}
				Vector2 v = new Vector2(ox, oy);
				Vector2 l = last;
				// The (-1,-1) start value skips the first point's segment, and segments whose
				// shifted column passes the last column are left out.
				if (l.x != -1 && l.y != -1 && l.x < NUMGPOINTSW && v.x < NUMGPOINTSW) {
					lines.Add(new GridLine(l, v));
				}
				if (state == 1) {
					l = v;
					l.x -= 2;
					l.y -= 2;
					if (l.x >= 0 && l.y >= 0) {
						lines.Add(new GridLine(l, v));
					}
				}
				if (state == 3) {
					l = v;
					l.x += 2;
					l.y -= 2;
					if (l.x < NUMGPOINTSW && l.y >= 0) {
						lines.Add(new GridLine(l, v));
					}
				}
				last = v;
				state++;
				state %= 4;
			}
		}
	}

	List<LineRenderer>	renderers;
	public void Draw() {
		// NUMGPOINTSW is 0 until Init runs, so nothing is drawn before then.
		if (NUMGPOINTSW == 0) return;
		LineRenderer	lr;
		// The first call builds one renderer per column and then one per row under the GridWars
		// object, in the same order the loops below read them back, then the border and the shadow.
		// Every fourth line is twice as wide.
		if (renderers == null) {
			renderers = new List<LineRenderer>();
			GameObject	parent = GameObject.Find ("GridWars");
			Color c = new Color (0, 0, 0, 0.125f);
			float w = 1.2f;
			int[] sizes = new int[2] {NUMGPOINTSW, NUMGPOINTSH};
			for (int j = 0; j < 2; j++) {
				for (int i = 0; i < sizes [j]; i++) {
					GameObject rail = new GameObject ("lines");
					rail.transform.SetParent (parent.transform);
					rail.transform.localPosition = new Vector3 (0, 0, 0);
					lr = rail.AddComponent < LineRenderer> ();
					lr.SetWidth (w, w);
					if (i % 4 == 0) {
						lr.SetWidth (w * 2, w * 2);
					}
					lr.numCapVertices = 0;
					lr.material = new Material (Shader.Find ("Sprites/Default"));
					lr.SetColors (c, c);
					renderers.Add (lr);
				}
			}
			// borders
			float	bw = 400;
			float	b = bw / 2;
			GameObject	border = new GameObject("borders");
			border.transform.SetParent(parent.transform);
			border.transform.localPosition = new Vector3 (0, 0, 0);
			lr = border.AddComponent < LineRenderer > ();
			lr.SetWidth(bw, bw);
			lr.positionCount = 5;
			lr.numCapVertices = 0;
			lr.material = new Material (Shader.Find ("Sprites/Default"));
			lr.SetColors(Color.black, Color.black);
			lr.SetPosition(0, new Vector3(-b, -b, -9));
			lr.SetPosition(1, new Vector3(PLAYFIELDW + b, -b, -9));
			lr.SetPosition(2, new Vector3(PLAYFIELDW + b, PLAYFIELDH + b, -9));
			lr.SetPosition(3, new Vector3(-b, PLAYFIELDH + b, -9));
			lr.SetPosition(4, new Vector3(-b, -b, -9));
			renderers.Add (lr);

			float	sbw = 10;
			float	sb = 0;
			GameObject	shadow = new GameObject("shadow");
			shadow.transform.SetParent(parent.transform);
			shadow.transform.localPosition = new Vector3 (0, 0, 0);
			lr = shadow.AddComponent < LineRenderer > ();
			lr.SetWidth(sbw, sbw);
			lr.positionCount = 5;
			lr.numCapVertices = 0;
			lr.material = new Material (Shader.Find ("Sprites/Default"));
			lr.SetColors(new Color(0, 0, 0, 0.25f), new Color(0, 0, 0, 0.25f));
			lr.SetPosition(0, new Vector3(-sb, -sb, 5));
			lr.SetPosition(1, new Vector3(PLAYFIELDW + sb, -sb, 5));
			lr.SetPosition(2, new Vector3(PLAYFIELDW + sb, PLAYFIELDH + sb, 5));
			lr.SetPosition(3, new Vector3(-sb, PLAYFIELDH + sb, 5));
			lr.SetPosition(4, new Vector3(-sb, -sb, 5));
			renderers.Add (lr);
		}
		int x;
		int y;
		int cIndex = 0;
		// Every frame the lines are recoloured to translucent red, replacing the colour set at
		// creation, and given the current point positions at z 4.
		Color	c2 = new Color(1, 0, 0, 0.125f);
		// update all stuff
		for (x = 0; x < NUMGPOINTSW; x++) {
			lr = renderers[cIndex++];
			lr.SetColors (c2, c2);
			lr.positionCount = NUMGPOINTSH;
			for (y = 0; y < NUMGPOINTSH; y++) {
				lr.SetPosition (y, new Vector3 (grid [x, y].x, grid [x, y].y, 4));
			}
		}
		for (y = 0; y < NUMGPOINTSH; y++) {
			lr = renderers[cIndex++];
			lr.SetColors (c2, c2);
			lr.positionCount = NUMGPOINTSW;
			for (x = 0; x < NUMGPOINTSW; x++) {
				lr.SetPosition (x, new Vector3 (grid [x, y].x, grid [x, y].y, 4));
			}
		}
	}
	/// <summary>
	/// Puts every point at rest on its cell corner with no velocity, so point (3,2) sits at
	/// (48,32).
	/// </summary>
	public void	ResetAll() {
		for (int x = 0; x < NUMGPOINTSW; x++) {
			for (int y = 0; y < NUMGPOINTSH; y++) {
				grid [x, y].ox = x * GRIDWIDTH;
				grid [x, y].oy = y * GRIDHEIGHT;
				grid [x, y].x = x * GRIDWIDTH;
				grid [x, y].y = y * GRIDHEIGHT;
				grid [x, y].dx = 0;
				grid [x, y].dy = 0;
			}
		}
	}

	/// <summary>
	/// Speeds up each point within sz cells of (x1,y1) toward that spot by amnt, using the unit
	/// vector from the source to the point, so distance does not change the strength. The window
	/// runs from -sz to sz-1 and is cut to a disk. Column and row 0 are always skipped, and a point
	/// exactly on the source gets nothing.
	/// </summary>
	public void	Pull(float x1, float y1, int sz = 4, float amnt = 4f) {
		float	l;
		float	dx, dy;
		int	gpx = (int)x1 / GRIDWIDTH;
		int	gpy = (int)y1 / GRIDHEIGHT;
		// use 8 pixels to explode
		for (int x = -sz; x < sz; x++) {
			for (int y = -sz; y < sz; y++) {
				if (gpx + x > 0 && gpx + x < NUMGPOINTSW && gpy + y > 0 && gpy + y < NUMGPOINTSH && x * x + y * y < sz * sz) {
					dx = grid [gpx + x, gpy + y].x - x1;
					dy = grid [gpx + x, gpy + y].y - y1;
					l = (float)System.Math.Sqrt (dx * dx + dy * dy);
					if (l > 0) {
						grid [gpx + x, gpy + y].dx -= ((dx / l) * amnt);
						grid [gpx + x, gpy + y].dy -= ((dy / l) * amnt);
					}
				}
			}
		}
	}

	/// <summary>
	/// Pushes points away from (x1,y1) in proportion to how far their rest spot lies from it: with
	/// amnt 1, a rest spot 30 pixels to the right adds 30 to dx. Only rest spots between 1 and 50
	/// pixels from the source count, and points already more than 20 pixels out of place get
	/// nothing more.
	/// </summary>
	public void	Push(float x1, float y1, int sz = 4, float amnt = 1f) {
		float	ox, oy;
		float	d, k, ox2, oy2;
		int	gpx = (int)(x1 / GRIDWIDTH);
		int	gpy = (int)(y1 / GRIDHEIGHT);
		// use 8 pixels to explode
		for (int x = -sz; x < sz; x++) {
			for (int y = -sz; y < sz; y++) {
				if (gpx + x > 0 && gpx + x < NUMGPOINTSW && gpy + y > 0 && gpy + y < NUMGPOINTSH) {
					ox = grid [gpx + x, gpy + y].ox - x1;
					oy = grid [gpx + x, gpy + y].oy - y1;
					ox2 = grid [gpx + x, gpy + y].ox - grid[gpx + x, gpy + y].x;
					oy2 = grid [gpx + x, gpy + y].oy - grid[gpx + x, gpy + y].y;
					d = oy * oy + ox * ox;
					k = oy2 * oy2 + ox2 * ox2;
					if (d > 1f && k < 20f * 20f && d < 50f * 50f) {
						grid [gpx + x, gpy + y].dx += (amnt * ox);
						grid [gpx + x, gpy + y].dy += (amnt * oy);
					}
				}
			}
		}
	}

	/// <summary>
	/// The 300 cell window covers the whole grid at the default sizes. Its distance test passes for
	/// every cell in the window, since 300 squared plus 300 squared is far under 10000 squared.
	/// Each point gets 0.6 times its offset from the blast through disrupt, so a point 100 pixels
	/// to the right gets 60, which disrupt cuts to 3.75.
	/// </summary>
	public void	BombShockwave(float x, float y) {
		int	gpx = (int)x / GRIDWIDTH;
		int	gpy = (int)y / GRIDHEIGHT;
		int	sz = 300;
		for (int i = -sz; i < sz; i++) {
			for (int j = -sz; j < sz; j++) {
				if (i * i + j * j < 10000 * 10000) {
					if (gpx + i > 0 && gpx + i < NUMGPOINTSW && gpy + j > 0 && gpy + j < NUMGPOINTSH) {
						grid [gpx + i, gpy + j].disrupt(0.6f * (grid [gpx + i, gpy + j].x - x), 0.6f * (grid [gpx + i, gpy + j].y - y));
					}
				}
			}
		}
	}

	/// <summary>
	/// Touches only cells within the square root of 10 of the hit cell, in a -3 to 2 window, with 4
	/// times the offset: a point 16 pixels to the right gets 64, which disrupt cuts to 4.
	/// </summary>
	public void	Shockwave(float x, float y) {
		int	gpx = (int)x / GRIDWIDTH;
		int	gpy = (int)y / GRIDHEIGHT;
		int	sz = 3;
		for (int i = -sz; i < sz; i++) {
			for (int j = -sz; j < sz; j++) {
				if (i * i + j * j < 10) {
					if (gpx + i > 0 && gpx + i < NUMGPOINTSW && gpy + j > 0 && gpy + j < NUMGPOINTSH) {
						grid [gpx + i, gpy + j].disrupt(4 * (grid [gpx + i, gpy + j].x - x), 4 * (grid [gpx + i, gpy + j].y - y));
					}
				}
			}
		}
	}

	/// <summary>
	/// Only interior points are stepped, and the outer ring stays where ResetAll put it. Points are
	/// updated in place, so each point already sees this call's new positions for its left and
	/// upper neighbours.
	/// </summary>
	public void	Update() {
		for (int x = 1; x < NUMGPOINTSW-1; x++) {
			for (int y = 1; y < NUMGPOINTSH-1; y++) {
				float	u = 0;
				u += grid [x - 1, y].x;
				u += grid [x, y - 1].x;
				u += grid [x, y + 1].x;
				u += grid [x + 1, y].x;
				u /= 4;
				float	v = 0;
				v += grid [x - 1, y].y;
				v += grid [x, y - 1].y;
				v += grid [x, y + 1].y;
				v += grid [x + 1, y].y;
				v /= 4;
				grid [x, y].Update (u, v);
			}
		}
	}
}
