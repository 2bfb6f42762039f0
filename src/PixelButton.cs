/*
 * Skins a UI button by drawing its label, plus a circle when polyonSides is positive, into a small
 * TextureDraw texture shown as the Image sprite, leaving the Text component empty. Start chooses
 * the mode: with a "DrawGL" object present it keeps the plain Text, with no PixelRender it makes
 * the image transparent, and otherwise it builds the texture and takes over the Text content.
 * Update applies the pulse tint each frame and calls Draw, which redraws only after SetText marks
 * the button dirty and hands the label back to Text once PixelRender reports a low LOD.
 */
using UnityEngine;
using Palette16 = TextureDraw.Palette16;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class PixelButton : MonoBehaviour
{
    /// <summary>
    /// The texture is the rect size divided by this: a 200x60 rect at scale 4 gives a 50x15
    /// texture.
    /// </summary>
    public float scale=4;
    string buttonText="";
    Color _color = Color.red;
    /// <summary>
    /// Pulse period in seconds; 0 turns pulsing off and restores the original image color.
    /// </summary>
    public float pulse;
    float pulseTime;
    public int polyonSides;

    PixelText pt;
    TextureDraw td = null;

    public string Text { get {
            if (disableSkinning && text != null)
            {
                return text.text;
            }
            else return buttonText;
        } 
    }
  Image image;
  Text text;
    int align;

    bool dirty;
    Color _originalColor;
    PixelRender _pr = null;
    bool disableSkinning = false;

    public Color color
    {
        get { return _color; }
        set { 
            _color = value;
        }
    }

    void Start()
    {
        
        // If no "DrawCanvas" object exists, the call on the null result throws and is swallowed,
        // leaving _pr null.
        try
        {
            _pr = GameObject.Find("DrawCanvas").GetComponentInChildren<PixelRender>();
        }
        catch
        {
        }
        dirty =true;
        color = Palette16.Instance.blue;
        image = GetComponent<Image>();
        _originalColor = image.color;


        text = GetComponentInChildren<Text>();

        // If we are using GL renderer.... don't bother...

        if (GameObject.Find("DrawGL") != null) {
            disableSkinning = true;
            if(text!=null)image.color = new Color(0,0,0,0); // transparent for GL
            return;
        }

        if (_pr == null)     // Skinning has been turned off..... ( or set to < 2 on mobiles )
        {
            image.color = new Color(0, 0, 0, 0);
            return;
        }

RectTransform rt=this.transform as RectTransform;

        td=new TextureDraw((int)(rt.rect.width/scale),(int)(rt.rect.height/scale), localBuffer: true, alphaClear: true);
        pt = new PixelText();
        pt.Init();

        Sprite sprite = Sprite.Create(td.Texture, new Rect(0, 0, td.width, td.height), new Vector2(0.5f, 0.5f), 100);
        image.sprite = sprite;

        // Text alignment maps to align 0 for center, 1 for left and 2 for right; any other anchor
        // counts as center.
        if (text)
        {
            SetText(text.text);
            text.text = "";
            switch (text.alignment)
            {
                case TextAnchor.MiddleRight:
                    align = 2;
                    break;
                case TextAnchor.MiddleLeft:
                    align = 1;
                    break;
                case TextAnchor.MiddleCenter:
                default:
                    align = 0;
                    break;
            }
        }
    }


   
    void Update()
    {
        if (_pr == null || disableSkinning) return;

        if (pulse > 0)
        {
            pulseTime += Time.deltaTime;
            if (pulseTime > pulse)pulseTime = 0;
           Color pulseColor = color;
            // With pulse 1, pulseTime 0.25 moves the color 22.5% toward black; in the second half
            // pulseTime 0.75 gives 90% of the color, capped at full.
            if (pulseTime < pulse / 2)
            {
                float fade = pulseTime * 0.9f;
                pulseColor = Color.Lerp (color,Color.black, fade / pulse);
            }
            else
            {
                float fade = pulseTime * 1.2f;
                if (fade > pulse)fade = pulse;
                pulseColor = Color.Lerp(Color.black,color, fade / pulse);
            }
            image.color = pulseColor;
        }
        else image.color = _originalColor;

        Draw();
    }

    int delayDraw=0;       // Delay drawing after a change ( we want to allow layout manager to change the aspect ratio if necessary come the end of the frame )
    void Draw()
    {
        if (_pr == null || disableSkinning) return;

        delayDraw++;
        // Only odd counts pass, so Draw does work at most every other frame.
        if (delayDraw % 2 == 0) return;
        if (!dirty) return; // Don't need to redraw...

        // Once a low LOD has dropped the texture, the label lives in the Text component again.
        if (td == null && text != null)
        {
            text.text = buttonText; // We switched to - 0 LOD ensure we set that LOD
            return;
        }

        // Interpret align into language TextDraw.cs will understand
        int halign = 10;
        if (align == 0) halign = td.width / 2;
        if (align == 2) halign = td.width-10;

        if(td!=null)
        { 
        td.Begin();
        td.Clear();
        }

        if (text != null)
        {
            if (PixelRender.Instance.lowLOD > 0)
            {
                if (td != null) td.End();
                td = null;

                text.text = buttonText; // We switched to - 0 LOD ensure we set that LOD
                dirty = false;
                return;
            }

            text.text = "";
        }

        if (polyonSides > 0)
        {
         
                td.DrawCircle(td.width / 2, td.height / 2, (td.width / 2) - 2, color);
        
        }

        if (buttonText != "")
        {
                pt.DrawText(td,halign,td.height/2+4,buttonText, (scale - 0.5f), Color.white, align);
        }

        td.End();
        dirty = false;
    }

    /// <summary>
    /// With no PixelRender, or in GL mode, the text goes straight to the Text component; otherwise
    /// it is stored and drawn on a later Draw.
    /// </summary>
    public void SetText(string t)
    {
        if (_pr == null)
        {
            text.text = t;
            return;
        }

        if (disableSkinning)
        {
            image.color = new Color(0, 0, 0, 0);    // make see through on GL render...
            text.text = t;
            return;
       }
        
        // Else skinning is enabled and we have a pixel renderer
        image.color = color;
        // Stored so Update restores this color when pulse is 0.
        _originalColor = color;
        buttonText = t;
        dirty = true;
    }


}
