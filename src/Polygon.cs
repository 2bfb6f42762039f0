/*
 * Splits a simple polygon, convex or concave and in either winding, into triangles by ear
 * clipping, for drawing filled shapes through GL. A last point equal to the first is left out.
 */
using UnityEngine;
using System.Collections.Generic;

public class Polygon {
	public class Point {
		public Point(Vector3 v) { Vector3 = v; }
		public Vector3 Vector3 { get; private set; }
	}

	public class Triangle {
		public Point[] Points;
		public Triangle(Point a, Point b, Point c) { Points = new Point[] { a, b, c }; }
	}

	List<Point> points = new List<Point>();

	public Polygon(Vector3[] vertices) {
		int n = vertices.Length;
		if (n > 1 && vertices[n - 1] == vertices[0]) {
			n--;
		}
		for (int i = 0; i < n; i++) {
			points.Add(new Point(vertices[i]));
		}
	}

	static float Cross(Vector3 a, Vector3 b, Vector3 c) {
		return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
	}

	public List<Triangle> Triangulate() {
		List<Triangle> triangles = new List<Triangle>();
		List<Point> left = new List<Point>(points);
		float area = 0;
		for (int i = 0; i < left.Count; i++) {
			area += Cross(Vector3.zero, left[i].Vector3, left[(i + 1) % left.Count].Vector3);
		}
		float winding = area < 0 ? -1 : 1;

		while (left.Count > 3) {
			bool clipped = false;
			for (int i = 0; i < left.Count && !clipped; i++) {
				Point a = left[(i + left.Count - 1) % left.Count], b = left[i], c = left[(i + 1) % left.Count];
				if (Cross(a.Vector3, b.Vector3, c.Vector3) * winding <= 0) {
					continue; // reflex or flat corner
				}
				bool empty = true;
				foreach (Point p in left) {
					if (p != a && p != b && p != c && Inside(p.Vector3, a.Vector3, b.Vector3, c.Vector3, winding)) {
						empty = false;
						break;
					}
				}
				if (empty) {
					triangles.Add(new Triangle(a, b, c));
					left.RemoveAt(i);
					clipped = true;
				}
			}
			if (!clipped) {
				break; // degenerate: no ear is left
			}
		}
		if (left.Count == 3) {
			triangles.Add(new Triangle(left[0], left[1], left[2]));
		}
		return triangles;
	}

	static bool Inside(Vector3 p, Vector3 a, Vector3 b, Vector3 c, float winding) {
		return Cross(a, b, p) * winding >= 0 && Cross(b, c, p) * winding >= 0 && Cross(c, a, p) * winding >= 0;
	}
}
