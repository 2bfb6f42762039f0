/*
 * Draws text from a built-in stroke font, either directly into a TextureDraw or through a
 * Rasterizer. Init must run once to fill the glyph table before any drawing. Each glyph is a
 * sequence of packed 4-bit x/y points with pen-up and end markers. DrawChar walks a glyph into
 * line segments and returns its advance width. DrawText measures the whole string with DrawChar in
 * extents-only mode, shifts it for alignment, and then draws each character in turn, carrying the
 * pen position in a shared field.
 */
using UnityEngine;
using System;

/// <summary>
/// Class to handle our pixel text.
/// </summary>
public class PixelText {
	/// <summary>
	/// Created lazily on first access; creating it does not build the font, which needs a separate
	/// Init call.
	/// </summary>
	public static PixelText Instance { 
		get { 
			if( instance == null ) {
				instance = new PixelText();
			}
			return instance;
		} 
	}

	class asteroids_char_t {
		public int[] points;
	}

	/// <summary>
	/// These markers share the 0-255 range of packed points, so glyph coordinates must keep packed
	/// values below 254; a point with x 15 and y 14 or 15 would be read as a marker.
	/// </summary>
	const int FONT_UP = 254;
	const int FONT_LAST = 255;

	 asteroids_char_t[] asteroids_font;
	private static PixelText instance;
	private bool didInit=false;

	/// <summary>
	/// Packs x into the high 4 bits and y into the low 4 bits; for example, P(8, 12) is 8 * 16 + 12
	/// = 140. Values above 15 are masked down.
	/// </summary>
	private int P(int x, int y) {		
		return ((x&15)<<4)|(y&15);
	}

	/// <summary>
	/// Slots not given points keep a null array, and DrawChar then falls back to slot 0, which
	/// holds only the end marker and so draws nothing.
	/// </summary>
	public void Init() {
		if( didInit ) {
			return;
		}
		didInit=true;
		
		asteroids_font = new asteroids_char_t[FONT_LAST];
		for( int a=0; a < asteroids_font.Length; a++ ) {
			asteroids_font[a] = new asteroids_char_t();
		}
		asteroids_font[16].points = new int[]{P(0,0),P(8,0),P(8,12),P(0,12),P(0,0),P(8,12),FONT_LAST};
		asteroids_font[17].points = new int[]{P(4,0),P(4,12),P(3,10),FONT_LAST};
		asteroids_font[18].points = new int[]{P(0,12),P(8,12),P(8,7),P(0,5),P(0,0),P(8,0),FONT_LAST};
		asteroids_font[19].points = new int[]{P(0,12),P(8,12),P(8,0),P(0,0),FONT_UP,P(0,6),P(8,6),FONT_LAST};
		asteroids_font[20].points = new int[]{P(0,12),P(0,6),P(8,6),FONT_UP,P(8,12),P(8,0),FONT_LAST};
		asteroids_font[21].points = new int[]{P(0,0),P(8,0),P(8,6),P(0,7),P(0,12),P(8,12),FONT_LAST};
		asteroids_font[22].points = new int[]{P(0,12),P(0,0),P(8,0),P(8,5),P(0,7),FONT_LAST};
		asteroids_font[23].points = new int[]{P(0,12),P(8,12),P(8,6),P(4,0),FONT_LAST};
		asteroids_font[24].points = new int[]{P(0,0),P(8,0),P(8,12),P(0,12),P(0,0),FONT_UP,P(0,6),P(8,6)};
		asteroids_font[25].points = new int[]{P(8,0),P(8,12),P(0,12),P(0,7),P(8,5),FONT_LAST};
		asteroids_font[0].points = new int[]{FONT_LAST};
		asteroids_font[14].points = new int[]{P(3,0),P(4,0),FONT_LAST};
		asteroids_font[12].points = new int[]{P(2,0),P(4,2),FONT_LAST};
		asteroids_font[13].points = new int[]{P(2,6),P(6,6),FONT_LAST};
		asteroids_font[11].points = new int[]{P(1,6),P(7,6),FONT_UP,P(4,9),P(4,3),FONT_LAST};
		asteroids_font[1].points = new int[]{P(4,0),P(3,2),P(5,2),P(4,0),FONT_UP,P(4,4),P(4,12),FONT_LAST};
		asteroids_font[3].points = new int[]{P(0,4),P(8,4),P(6,2),P(6,10),P(8,8),P(0,8),P(2,10),P(2,2)};
		asteroids_font[62].points = new int[]{P(2,6),P(4,12),P(6,6),FONT_LAST};
		asteroids_font[29].points = new int[]{P(1,4),P(7,4),FONT_UP,P(1,8),P(7,8),FONT_LAST};
		asteroids_font[10].points = new int[]{P(0,0),P(4,12),P(8,0),P(0,8),P(8,8),P(0,0),FONT_LAST};
		asteroids_font[63].points = new int[]{P(0,0),P(8,0),FONT_LAST};
		asteroids_font[15].points = new int[]{P(0,0),P(8,12),FONT_LAST};
		asteroids_font[60].points = new int[]{P(0,12),P(8,0),FONT_LAST};
		asteroids_font[32].points = new int[]{P(8,4),P(4,0),P(0,4),P(0,8),P(4,12),P(8,8),P(4,4),P(3,6)};
		asteroids_font[4].points = new int[]{P(6,2),P(2,6),P(6,10),FONT_UP,P(4,12),P(4,0),FONT_LAST};
		asteroids_font[6].points = new int[]{P(8,0),P(4,12),P(8,8),P(0,4),P(4,0),P(8,4),FONT_LAST};
		asteroids_font[59].points = new int[]{P(6,0),P(2,0),P(2,12),P(6,12),FONT_LAST};
		asteroids_font[61].points = new int[]{P(2,0),P(6,0),P(6,12),P(2,12),FONT_LAST};
		asteroids_font[8].points = new int[]{P(6,0),P(2,4),P(2,8),P(6,12),FONT_LAST};
		asteroids_font[9].points = new int[]{P(2,0),P(6,4),P(6,8),P(2,12),FONT_LAST};
		asteroids_font[91].points = new int[]{P(6,0),P(4,2),P(4,10),P(6,12),FONT_UP,P(2,6),P(4,6),FONT_LAST};
		asteroids_font[93].points = new int[]{P(4,0),P(6,2),P(6,10),P(4,12),FONT_UP,P(6,6),P(8,6),FONT_LAST};
		asteroids_font[5].points = new int[]{P(0,0),P(8,12),FONT_UP,P(2,10),P(2,8),FONT_UP,P(6,4),P(6,2)};
		asteroids_font[28].points = new int[]{P(6,0),P(2,6),P(6,12),FONT_LAST};
		asteroids_font[30].points = new int[]{P(2,0),P(6,6),P(2,12),FONT_LAST};
		asteroids_font[92].points = new int[]{P(4,0),P(4,5),FONT_UP,P(4,6),P(4,12),FONT_LAST};
		asteroids_font[26].points = new int[]{P(4,9),P(4,7),FONT_UP,P(4,5),P(4,3),FONT_LAST};
		asteroids_font[27].points = new int[]{P(4,9),P(4,7),FONT_UP,P(4,5),P(1,2),FONT_LAST};
		asteroids_font[2].points = new int[]{P(2,10),P(2,6),FONT_UP,P(6,10),P(6,6),FONT_LAST};
		asteroids_font[7].points = new int[]{P(2,6),P(6,10),FONT_LAST};
		asteroids_font[64].points = new int[]{P(2,10),P(6,6),FONT_LAST};
		asteroids_font[94].points = new int[]{P(0,4),P(2,8),P(6,4),P(8,8),FONT_LAST};
		asteroids_font[31].points = new int[]{P(0,8),P(4,12),P(8,8),P(4,4),FONT_UP,P(4,1),P(4,0),FONT_LAST};
		asteroids_font[33].points = new int[]{P(0,0),P(0,8),P(4,12),P(8,8),P(8,0),FONT_UP,P(0,4),P(8,4)};
		asteroids_font[34].points = new int[]{P(0,0),P(0,12),P(4,12),P(8,10),P(4,6),P(8,2),P(4,0),P(0,0)};
		asteroids_font[35].points = new int[]{P(8,0),P(0,0),P(0,12),P(8,12),FONT_LAST};
		asteroids_font[36].points = new int[]{P(0,0),P(0,12),P(4,12),P(8,8),P(8,4),P(4,0),P(0,0),FONT_LAST};
		asteroids_font[37].points = new int[]{P(8,0),P(0,0),P(0,12),P(8,12),FONT_UP,P(0,6),P(6,6),FONT_LAST};
		asteroids_font[38].points = new int[]{P(0,0),P(0,12),P(8,12),FONT_UP,P(0,6),P(6,6),FONT_LAST};
		asteroids_font[39].points = new int[]{P(6,6),P(8,4),P(8,0),P(0,0),P(0,12),P(8,12),FONT_LAST};
		asteroids_font[40].points = new int[]{P(0,0),P(0,12),FONT_UP,P(0,6),P(8,6),FONT_UP,P(8,12),P(8,0)};
		asteroids_font[41].points = new int[]{P(0,0),P(8,0),FONT_UP,P(4,0),P(4,12),FONT_UP,P(0,12),P(8,12)};
		asteroids_font[42].points = new int[]{P(0,4),P(4,0),P(8,0),P(8,12),FONT_LAST};
		asteroids_font[43].points = new int[]{P(0,0),P(0,12),FONT_UP,P(8,12),P(0,6),P(6,0),FONT_LAST};
		asteroids_font[44].points = new int[]{P(8,0),P(0,0),P(0,12),FONT_LAST};
		asteroids_font[45].points = new int[]{P(0,0),P(0,12),P(4,8),P(8,12),P(8,0),FONT_LAST};
		asteroids_font[46].points = new int[]{P(0,0),P(0,12),P(8,0),P(8,12),FONT_LAST};
		asteroids_font[47].points = new int[]{P(0,0),P(0,12),P(8,12),P(8,0),P(0,0),FONT_LAST};
		asteroids_font[48].points = new int[]{P(0,0),P(0,12),P(8,12),P(8,6),P(0,5),FONT_LAST};
		asteroids_font[49].points = new int[]{P(0,0),P(0,12),P(8,12),P(8,4),P(0,0),FONT_UP,P(4,4),P(8,0)};
		asteroids_font[50].points = new int[]{P(0,0),P(0,12),P(8,12),P(8,6),P(0,5),FONT_UP,P(4,5),P(8,0)};
		asteroids_font[51].points = new int[]{P(0,2),P(2,0),P(8,0),P(8,5),P(0,7),P(0,12),P(6,12),P(8,10)};
		asteroids_font[52].points = new int[]{P(0,12),P(8,12),FONT_UP,P(4,12),P(4,0),FONT_LAST};
		asteroids_font[53].points = new int[]{P(0,12),P(0,2),P(4,0),P(8,2),P(8,12),FONT_LAST};
		asteroids_font[54].points = new int[]{P(0,12),P(4,0),P(8,12),FONT_LAST};
		asteroids_font[55].points = new int[]{P(0,12),P(2,0),P(4,4),P(6,0),P(8,12),FONT_LAST};
		asteroids_font[56].points = new int[]{P(0,0),P(8,12),FONT_UP,P(0,12),P(8,0),FONT_LAST};
		asteroids_font[57].points = new int[]{P(0,12),P(4,6),P(8,12),FONT_UP,P(4,6),P(4,0),FONT_LAST};
		asteroids_font[58].points = new int[]{P(0,12),P(8,12),P(0,0),P(8,0),FONT_UP,P(2,6),P(6,6),FONT_LAST};	
	}

	/// <summary>
	/// The first point of a glyph and the first point after each FONT_UP only move the pen; every
	/// other point draws a segment from the previous point. With extentsOnly set nothing is drawn,
	/// and either or both of td and ras can receive the lines.
	/// </summary>
	public int DrawChar(TextureDraw td,  float x,  float y,  char c,  float size,  Color clr, bool extentsOnly=false, Rasterizer ras=null) {
		// A character the font has no glyph for is drawn as a space.
		int glyph = c-32;
		// Index is the character code minus 32, so codes below 32 or past the table, and slots
		// with no points, all fall back to slot 0.
		int[] ac = (glyph >= 0 && glyph < asteroids_font.Length ? asteroids_font[glyph].points : null) ?? asteroids_font[0].points;
		int up=1;
		float minOffset=x;

		// At most 8 entries are read, so a glyph with 8 points needs no end marker, and entries
		// past the eighth are ignored.
		for(int j=0;j<8;j++) {
		   int p = ac[j];
		   if( p == FONT_LAST ) {
		      break;
		   }
		   if( p == FONT_UP ) {
		      up=1; continue;
		   }
		   
		   float xo = ((p>>4)&15)*size;
		   float yo = ((p)&15)*size;
		   // The advance mark grows to the point's x plus 4 times size whenever a point lies right
		   // of the current mark; points at x 0 never move it.
		   if( up > 0 ) {
		      startPosition = new Vector3(x+xo,y+yo);
			if( x+xo > minOffset ) {
				minOffset = x+xo+size*4;
			}
		   }
		   else {
			  Vector3 endPosition = new Vector3( x+xo, y+yo );
				if( x+xo > minOffset ) {
					minOffset = x+xo+size*4;
				}
			  if( !extentsOnly ) {
				  if( td!=null ) {
				  	td.DrawLine( (int)(startPosition.x),(int)(startPosition.y),(int) endPosition.x,(int) endPosition.y,clr );
				  }
				  if( ras!=null ) {
						ras.DrawLine( startPosition, endPosition, clr, 0.5f );
				  }
			  }
			  // The end of each segment becomes the start of the next, which chains consecutive
			  // points into a polyline.
			  startPosition=endPosition;
		   }
		   up=0;
		}
		// space
		minOffset -= x;
		if( minOffset < 12*size ) {
			minOffset = 12*size;
		}

		return (int)minOffset;
	}
	/// <summary>
	/// Holds the pen position between loop steps; it is shared instance state, so calls on the
	/// singleton must not run concurrently.
	/// </summary>
	Vector3 startPosition = Vector3.zero;
	
	/// <summary>
	/// align 0 centres the text on x, 2 right-aligns it, and any other value starts at x. Text is
	/// upper-cased first, so lower-case characters use upper-case glyph slots.
	/// </summary>
	public void DrawText(TextureDraw td, int x, int y, string text, float scale, Color clr, int align=0, Rasterizer ras=null) {
		// A caller scale of 2 becomes a glyph size of 0.9, which makes a minimum character advance
		// of 12 * 0.9 = 10.8, truncated to 10.
		scale *= 0.45f;
		text = text.ToUpper();
		int offset = 0;
		int totalSize = 0;
		// This first pass only measures: each advance is truncated to int before summing, and the
		// centring halves the total with integer division.
		for ( int l = 0; l < text.Length; l++ )
		{
			char c = text[l];
			offset = DrawChar(td, x,  y,  c,  scale,  clr, true );
			totalSize += offset;
		}
		if( align==0 ) {
			x -= totalSize/2;
		}
		if( align==2 ) {
			x -= totalSize;		
		}
		for ( int l = 0; l < text.Length; l++ )
		{
			char c = text[l];
			// The second pass draws each character raised by scale times 10 in y and advances x by
			// the returned width, so the layout matches the first pass.
			offset = DrawChar(td, x,  y + -scale*10,  c,  scale,  clr, false, ras );
			x += offset;
		}
	}
}
