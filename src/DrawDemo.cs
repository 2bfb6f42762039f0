/*
 * Renders animated test drawings into a 300×300 texture shown by an Image and/or SpriteRenderer on
 * the same object. Start builds the texture, sprite and vector drawer and loads the SVG named by
 * track; FixedUpdate then redraws Demo2 on each physics step. Each demo wraps its drawing in
 * Begin/End, clears first, and pairs every Save with a Restore, so transforms and colors set
 * inside a block do not leak past it.
 */
using UnityEngine;

public class DrawDemo : MonoBehaviour {
	TextureDraw td;
	VectorDraw vd;
	VectorDraw.SVG svg;
	float r;
	public string track = "track.svg";
	float s = 1;
	Vector2[] poly = { new Vector2(0,0), new Vector2(40, 40), new Vector2(20,70), new Vector2(0,0) };

	// Use this for initialization
	void Start () {
		td=new TextureDraw(300,300,true,false);
		vd=new VectorDraw(td);
		// Pivot (0.5,0.5) centers the sprite, and 100 pixels per unit makes the 300-pixel texture
		// three world units wide.
		Sprite texture=Sprite.Create(td.Texture,new Rect(0,0,td.width,td.height),new Vector2(0.5f,0.5f),100);
		UnityEngine.UI.Image image = GetComponent<UnityEngine.UI.Image>();
		if( image ) {
			image.sprite = texture;
		}
		SpriteRenderer render=GetComponent<SpriteRenderer>();
		if( render ) {
			render.sprite = texture;
		}
		svg=vd.LoadSVG(track);
	}
	
	void Demo1() {
		r+=0.5f;
		s+=0.01f;
		// s grows by 0.01 per step from 1 and wraps once it passes 3, so one zoom cycle lasts
		// about 200 steps.
		if( s > 3 ) {
			s=1;
		}

		td.Begin();
		td.Clear();

		td.Save();
		td.Rotate(r);
		td.Scale(s);

		td.Save();
		td.SetColor(td.Palette.indigo);
		td.DrawPixel(30,150);
		td.DrawPixel(35,150);
		td.DrawLine(0,0,300,300);
		td.Restore();
		td.Save();
		td.Translate(100,50);
		td.DrawPixel(35,150);
		td.Restore();

		td.SetColor(td.Palette.blue);
		td.DrawPixel(12,12);
		td.DrawCircle(150,150,30);
		
		td.Restore();
		td.End();
	}

	void Demo2() {
		r+=0.25f;
		s+=0.01f;
		if( s > 3 ) {
			s=1;
		}
		
		td.Begin();
		td.Clear();
		
		td.Save();
		td.Translate(150,150);
		td.Rotate(r);

		td.SetColor(td.Palette.indigo);
		td.DrawPolygon(poly);
		td.Save();
		td.SetSubColor( td.Palette.yellow );
		td.DrawRectFilled( 10, 10, 40, 30 );
		td.Restore();

		// These transforms stack on the translate and rotate above, so the second polygon turns
		// around the first.
		td.Translate(20,70);
		td.Rotate(r*2);
		td.Scale(1.5f);
		td.SetOpacity(0.5f);

		td.SetColor(td.Palette.red);
		td.Save();
		td.SetSubColor(td.Palette.yellow);
		td.DrawPolygonFilled(poly);
		
		td.Restore();
		td.Restore();
		
		td.Save();
		td.DrawCurve(100,100,200,200,100,200);
		td.Translate(20,0);
		td.DrawCurve(100,100,120,120,100,120);
		td.Translate(20,0);
		td.DrawCurve(100,100,105,105,100,105);
		td.Restore();
		
		td.End();
	}    

	void Demo3() {
		td.Begin();
		td.Clear();
		td.Save();
		td.Translate(80,100);

		td.SetColor(td.Palette.indigo);
		
		vd.DrawSvg( svg, 300, 0, true, false );
		
		td.DrawRect(0,0,100,100);
		td.DrawCurve(0,0,100,100,0,100,100,0);

		td.SetColor(td.Palette.blue);
		td.SetSubColor(td.Palette.darkBlue);

		td.Fill(2,98);

		td.Restore();
		td.End();
	}

	void FixedUpdate () {
		Demo2();
	}
}
