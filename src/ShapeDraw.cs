/*
 * Parses a text resource of named shape objects and holds them for lookup by name. Each object
 * owns one or more shapes whose point lists, offsets and style values come from keyed lines.
 * Shape.Triangulate turns a point list into indices for filled drawing, and Rasterizer later reads
 * points, pointsComputed and triangleIndices when it draws.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class ShapeDraw {
	TextureDraw td;
	
	public List<ShapeObject> shapeObjects = new List<ShapeObject>();
	
	public TextureDraw TextureDraw { get { return td; } set { td = value; } }

	public ShapeDraw( TextureDraw draw=null ) {
		td = draw;
	}

	/// <summary>
	/// Linear search that returns the first object with a matching name, or null.
	/// </summary>
	public ShapeDraw.ShapeObject GetShapeObject( string name ) {
		foreach( ShapeDraw.ShapeObject obj in shapeObjects ) {
			if( obj.name == name ) {
				return obj;
			}
		}
		return null;
	}
	public class Shape {
		public bool outline = false;
		public float circle = 0;
		public int polygon = 0; // create the polygon shape
		public float angle = 0;
		public Color color = Color.yellow;
		public float scale = 1;
		public Vector3 offset;
		public Vector3[] points;
		public Vector3[] pointsComputed;
		public int[] triangleIndices; // OpenGL rendering can use indexed triangles
		
		/// <summary>
		/// Uses exact vector equality and falls back to 0 when no point matches.
		/// </summary>
		int PointIndex(Vector3 p ) {
			int index=0;
			foreach( Vector3 p2 in points ) {
				if( p2 == p ) {
					return index;
				}
				index++;
			}
			return 0;
		}

		public void Triangulate() {
			Polygon poly = new Polygon( points );
			List<Polygon.Triangle> triangles = poly.Triangulate();
			triangleIndices = new int[ triangles.Count * 3 ];
			int a=0;
			foreach( Polygon.Triangle t in triangles ) {
				// Maps each triangle corner back to its position in points, so the indices line up
				// with pointsComputed.
				triangleIndices[ a++ ] = PointIndex( t.Points[ 0 ].Vector3 );
				triangleIndices[ a++ ] = PointIndex( t.Points[ 1 ].Vector3 );
				triangleIndices[ a++ ] = PointIndex( t.Points[ 2 ].Vector3 );
			}

			
		}
	}
	
	public class ShapeObject {
		public Color color = Color.black;
		public float rotate;
		public float angle;
		public string name="";
		public string trigger="";
		public int consume;
		public float radius=0;
		public Shape[] shapes; // could be multiple shapes per object

		public void SetFromTemplate( ShapeObject t ) {
			rotate = t.rotate;
			angle = t.angle;
			color = t.color;
			name = t.name;
			trigger = t.trigger;
			consume = t.consume;
			radius = t.radius;

			// The shapes array is shared with the template rather than copied, so a change to one
			// of its shapes affects both objects.
			shapes = t.shapes;
		}
	}
	
    public void LoadShapes(string source) {
        // The blank line added at the end flushes the last object's points and shapes.
        string[] split = (Resources.Load<TextAsset>(source).text + "\n").Split('\n');
		
		// Lines that come before the first object: line fill this object, which is never added to
		// shapeObjects.
		ShapeObject shapeObject = new ShapeObject();
		List<Shape> shapeList = new List<Shape>();
		Shape shape = new Shape();
		List<Vector3> points = new List<Vector3>();
		
		foreach (string line in split) {
			string l = line.Trim();
			// A new object flushes the previous one as a blank line does.
			if (l == "" || l.StartsWith("object:")) {
				// Flushing assigns the gathered shapes to the current object and moves pending
				// points into the current shape; that shape is already in the list, so setting its
				// points afterwards still reaches the object.
				if( shapeList.Count>0 ) {
					shapeObject.shapes = shapeList.ToArray();
					shapeList.Clear();
				}
				if( points.Count > 0 ) {
					// The first point of each shape becomes its offset and is removed from the
					// point list.
					shape.offset = points[ 0 ];
					points.RemoveAt(0);
					shape.points = points.ToArray();
					shape.pointsComputed = points.ToArray();
					points.Clear();
				}
			}
			if (l != "") {
				string[] param = l.Split(':');
			
				if (l.StartsWith("object:")) {
					shapeObject=new ShapeObject();
					shapeObject.name = param[1].Trim();
					shapeObjects.Add( shapeObject );
					shapeList = new List<Shape>();
					// Until a shape: line follows, property and point lines go to this shape,
					// which no object holds.
					shape = new Shape();
				}

				if (l.StartsWith("shape:")) {
					// Starting a new shape first hands any pending points to the previous one.
					if( points.Count > 0 ) {
						shape.offset = points[ 0 ];
						points.RemoveAt(0);
						shape.points = points.ToArray();
						shape.pointsComputed = points.ToArray();
						points.Clear();
					}
					shape=new Shape();
					shapeList.Add( shape );
				}
				
				if (l.StartsWith("trigger:")) {
					shapeObject.trigger = param[1].Trim();
				}
				else if (l.StartsWith("radius:")) {
					shapeObject.radius = float.Parse(param[1].Trim(), CultureInfo.InvariantCulture);
				}
				else if (l.StartsWith("rotate:")) {
					shapeObject.rotate = float.Parse(param[1].Trim(), CultureInfo.InvariantCulture);
				}
				else if (l.StartsWith("consume:")) {
					shapeObject.consume = int.Parse(param[1].Trim());
				}
				else if (l.StartsWith("circle:")) {
					shape.circle = float.Parse(param[1].Trim(), CultureInfo.InvariantCulture);
				}
				else if (l.StartsWith("polygon:")) {
					shape.polygon = (int)float.Parse(param[1].Trim(), CultureInfo.InvariantCulture);

					// Example: polygon:4 adds the origin and unit points at about (1,0), (0,1),
					// (-1,0), (0,-1), then repeats (1,0) to close the ring; on flush the origin
					// becomes the offset, leaving five points.
					points.Add(new Vector3(0,0,0));
					for( int a=0; a < shape.polygon; a++ ) {
					float x=1 * Mathf.Cos(((360f*a)/(shape.polygon))*Mathf.Deg2Rad);
					float y=1 * Mathf.Sin(((360f*a)/(shape.polygon))*Mathf.Deg2Rad);
						points.Add(new Vector3(x,y,0));
					}

					points.Add (points[1]);
					shape.points = points.ToArray();
				}
				else if (l.StartsWith("outline:")) {
					shape.outline = (int.Parse(param[1].Trim())>0);
				}
				else if (l.StartsWith("scale:")) {
					shape.scale = float.Parse(param[1].Trim(), CultureInfo.InvariantCulture);
				}
				else if (l.StartsWith("angle:")) {
					shape.angle = float.Parse(param[1].Trim(), CultureInfo.InvariantCulture);
				}
				else if (l.StartsWith("color:")) {
					shape.color = global::TextureDraw.Palette16.Instance.GetColor( param[1].Trim() );
				}
				else if (l.StartsWith("(")) {
					// Point lines need three comma-separated numbers; the parentheses are stripped
					// before parsing.
					param = l.Replace("(","").Replace(")","").Split(',');
				
					float x = float.Parse(param[0].Trim(), CultureInfo.InvariantCulture);
					float y = float.Parse(param[1].Trim(), CultureInfo.InvariantCulture);
					float z = float.Parse(param[2].Trim(), CultureInfo.InvariantCulture);
					points.Add( new Vector3(x,y,z) );
				}
			}
		}
    }

}
