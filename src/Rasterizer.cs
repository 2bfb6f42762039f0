/*
 * Routes 2D drawing calls either to a TextureDraw or, when openGLRendering is set, to Unity's
 * immediate-mode GL vertices or to vertex and index lists for a mesh. Each primitive first scales
 * its points by vectorScale and then adds vectorOffset. Shapes are rotated and sized by
 * ComputeShape, then drawn as a circle, as filled triangles or as a polyline that goes back
 * through DrawLine. Between BeginTriangles and EndTriangles, GL-mode lines and filled shapes
 * append triangles to the lists instead of emitting vertices.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Rasterizer {
	public bool openGLRendering = false; // choose between writing to backbuffer or drawing to texture
	TextureDraw td;
	ShapeDraw.ShapeObject circle=null;
    public static Color ColorZero = new Color( 0,0,0,0);
	
	public float lineDisjoint = 0f;
	public TextureDraw TextureDraw { get { return td; } set { td = value; } }
	public ShapeDraw.ShapeObject Circle { get { return circle; } set { circle = value; } }

	// OpenGL specific for triangle-mesh based rendering.
	public List<Vector3> vertices = new List<Vector3>();
	public List<Vector3> uv = new List<Vector3>();
	public List<Vector3> normals = new List<Vector3>();
	public List<int> indices = new List<int>();
	Color prevGLColor;
	bool triangleMeshMode;

	public void BeginTriangles() {
		triangleMeshMode = true;
		vertices.Clear();
		normals.Clear();
		uv.Clear();
		indices.Clear();
	}

	public void EndTriangles() {
		triangleMeshMode = false;
	}

	public void AddTriangle( Vector3 v1, Vector3 v2, Vector3 v3, Color clr ) {
		// Each vertex gets its own index, so vertices are never shared and indices stays the same
		// length as vertices.
		indices.Add(vertices.Count);
		vertices.Add(v1);
		
		indices.Add(vertices.Count);
		vertices.Add(v2);
		
		indices.Add(vertices.Count);
		vertices.Add(v3);
		
		uv.Add(new Vector2(0, 0));
		uv.Add(new Vector2(1, 0));
		uv.Add(new Vector2(0, 1));
		
		normals.Add(-Vector3.forward);
	}
	
	public int Width { get { if( td==null ) { return 0; } return td.width; } }
	public int Height { get { if( td==null ) { return 0; } return td.height; } }

	/// <summary>
	/// In GL mode the texture is dropped, which turns off every texture branch below; otherwise the
	/// texture is opened, cleared and its transform state saved.
	/// </summary>
	public void Begin() {
		if( openGLRendering ) {
			td=null;
			prevGLColor = ColorZero;
		}
		if( td!=null ) {
			td.Begin();
			td.Clear();
			td.Save();
		}
	}

	public void End() {
		if( td!=null ) {
			td.End();
		}
	}

	Vector3 vectorOffset = Vector3.zero;
	float vectorScale = 0.3f;

	public void SetCenter( Vector3 p, bool force=false ) {
		if( openGLRendering || force ) {
			vectorOffset = Vector3.zero;
		}
		else {
			vectorOffset = p;
		}
	}
	public void SetScale( float scale ) {
		if( openGLRendering ) {
			vectorScale = 1;
		}
		else {
			vectorScale = scale;
		}
	}

	public void SetColor( Color clr ) {
		prevColor = clr;
	}

	Vector3 prevPosition;
	Color prevColor;

	public void MoveTo( Vector3 p ) {
		prevPosition = p;
	}
	/// <summary>
	/// Draws from the last MoveTo or LineTo point in the color from SetColor, then makes this point
	/// the new start.
	/// </summary>
	public void LineTo( Vector3 p ) {
		DrawLine( prevPosition, p, prevColor );
		prevPosition = p;
	}

	public void DrawPixel( Vector3 p, Color color ) {
		// Example: p=(100,50) with scale 0.3 and offset (10,10) lands at (40,25) before truncation
		// to int.
		p *= vectorScale;
		p += vectorOffset;	
		if( td!=null ) {
			td.SetColor( color );
			td.DrawPixel((int) p.x,(int) p.y );
		}

		if( openGLRendering ) {
			GL.Color(color);
			prevGLColor = color;
				
			GL.Vertex3(p.x, p.y, 0);
			GL.Vertex3(p.x, p.y, 0.1f);
		}

	}

	public void DrawLine(Vector3 v1,Vector3 v2, Color color, float w=1 ) {
		v1 *= vectorScale;
		v2 *= vectorScale;
		v1 += vectorOffset;
		v2 += vectorOffset;
		if( td!=null ) {
			td.SetColor( color );
			td.DrawLine((int)v1.x,(int)v1.y,(int) v2.x,(int) v2.y );
		}
		// Builds a quad of half-width w around the segment, with both ends pulled in by
		// lineDisjoint. Example: v1=(0,0), v2=(10,0), w=1 and lineDisjoint 0 give corners (0,1),
		// (0,-1), (10,1), (10,-1), split into two triangles.
		if( openGLRendering ) {
			Vector3 e = v2 - v1;
			
			Vector3 p = new Vector3( -e.y, e.x, 0 );
			p.Normalize();
			p *= w;

			e.Normalize();
			e *= lineDisjoint;
			
			Vector3 topLeft = v1 + p + e;
			
			Vector3 topRight = v1 - p + e;
			
			Vector3 bottomLeft = v2 + p - e;
			
			Vector3 bottomRight = v2 - p - e;
			
			if( triangleMeshMode ) {
				AddTriangle( topLeft, topRight, bottomLeft, color );
				AddTriangle( bottomLeft, bottomRight, topRight, color );
			}
			else {
				GL.Color(color);
				prevGLColor = color;
				GL.Vertex3(topLeft.x,topLeft.y,0); 
				GL.Vertex3(topRight.x,topRight.y,0);
				GL.Vertex3(bottomLeft.x,bottomLeft.y,0);
				
				GL.Vertex3(bottomLeft.x,bottomLeft.y,0);
				GL.Vertex3(bottomRight.x,bottomRight.y,0);
				GL.Vertex3(topRight.x,topRight.y,0);
			}
		}
	}
	
	public void DrawCircle(Vector3 v, float r, Color color ) {
		v *= vectorScale;
		v += vectorOffset;
		if( td!=null ) {
			td.SetColor( color );
			td.DrawCircle((int)v.x,(int) v.y,(int)(r*vectorScale) );
		}
		if( openGLRendering ) {
			// Needs Circle set to a shape object; its first shape is drawn as an outline.
			DrawShape( circle.shapes[0],v,0,r,color,true );
		}
	}
	
	public void ComputeShape( ShapeDraw.Shape shape, Vector3 pos, float angle, float radius ) {
		float a = shape.angle + angle;
		for( int j=0;j< shape.points.Length; j++ ) {
			// The offset is added before multiplying by scale times radius, and the result is
			// rotated about z by a degrees; pos is applied later by DrawShape.
			shape.pointsComputed[ j ] = Quaternion.Euler(new Vector3(0, 0, a)) * ((shape.points[ j ]+shape.offset) *( shape.scale * radius) );
		}		
	}

	public void DrawShape( ShapeDraw.Shape shape, Vector3 pos, float angle, float radius, Color color, bool outlineOnly=false ) {
		ComputeShape(shape,pos,angle,radius);
		
		Color clr = shape.color;
		// Passing ColorZero keeps the shape's own color.
		if( color!=ColorZero ) {
			clr = color;
		}
		
		// A circle shape draws one circle centered on its first computed point and ignores the
		// others.
		if( shape.circle > 0 ) {
			DrawCircle( pos+shape.pointsComputed[ 0 ], shape.circle*shape.scale, clr );
		}
		else if( openGLRendering && !outlineOnly && !shape.outline ) {
			// Triangulate on demand
			if( shape.triangleIndices==null ) {
				shape.Triangulate();
			}
			
			if( triangleMeshMode ) {
				for( int j=0;j< shape.triangleIndices.Length; j+=3 ) {
					Vector3 v1 = pos+shape.pointsComputed[ shape.triangleIndices[ j+0 ] ];
					Vector3 v2 = pos+shape.pointsComputed[ shape.triangleIndices[ j+1 ] ];
					Vector3 v3 = pos+shape.pointsComputed[ shape.triangleIndices[ j+2 ] ];
					
					AddTriangle( v1,v2,v3, clr );
				}
				
			}
			else {
				GL.Color(clr);
				for( int j=0;j< shape.triangleIndices.Length; j+=3 ) {
					Vector3 v1 = pos+shape.pointsComputed[ shape.triangleIndices[ j+0 ] ];
					GL.Vertex3(v1.x,v1.y,0); 
					
					Vector3 v2 = pos+shape.pointsComputed[ shape.triangleIndices[ j+1 ] ];
					GL.Vertex3(v2.x,v2.y,0);
					
					Vector3 v3 = pos+shape.pointsComputed[ shape.triangleIndices[ j+2 ] ];
					GL.Vertex3(v3.x,v3.y,0);
				}
			}

		}
		else {			
			// Connects consecutive points without closing the loop; a closed outline needs its
			// first point repeated at the end, as polygon shapes loaded by ShapeDraw have.
			for( int j=0;j< shape.points.Length-1;j++ ) {
				DrawLine( pos+shape.pointsComputed[ j ],pos+shape.pointsComputed[ j+1 ],clr );
			}
		}
	}	

	public void DrawShapeObject( ShapeDraw.ShapeObject obj, Vector3 pos, float angle, float radius, Color clr,bool outlineOnly = false ) {
		foreach( ShapeDraw.Shape shape in obj.shapes ) {
			// The object's angle is added to each shape's angle, while all shapes share position,
			// radius and color.
			DrawShape( shape, pos, obj.angle+angle, radius, clr, outlineOnly );
		}
	}	
}
