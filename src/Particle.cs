/*
 * Holds one pooled particle's position, velocity, color and remaining life, advances it one step
 * per call to Update or UpdateWide, and mirrors that state into a Unity object in Draw. Each step
 * bounces the particle off the field edges, slows it by the pool's decay factor and dims its color
 * as life runs out. Draw then places and tints a lazily built GameObject with a short
 * TrailRenderer under the scene's "Particles" object, and hides it once life reaches zero.
 */
using System;
using UnityEngine;

public class Particle
{
    public float x;
    public float y;
    public float dx;
    public float dy;
    public float l;

    /// <summary>
    /// Color channels may hold 0-255 values or 0-1 values; Draw decides which by checking whether
    /// any channel exceeds 1.
    /// </summary>
    public float r;
    public float g;
    public float b;
    public float a;
    /// <summary>
    /// Remaining life in steps; above zero means live, and it also sets alpha, which stays at 1
    /// until life falls below 20.
    /// </summary>
    public float active;

    /// <summary>
    /// Only x and y are written into this reused vector, so z stays 0.
    /// </summary>
    Vector3 position=Vector3.zero;
    private GameObject particles;


    public GameObject obj;
    public SpriteRenderer spr;
    public TrailRenderer trail=null;

    public virtual void Draw()
    {
        if (active <= 0)
        {
            // Trail colors are reset and the trail cleared so a recycled object does not draw a
            // stale streak when it is shown again.
            if (obj) {
                obj.SetActive(false);
                if (trail)
                {
                    trail.startColor = Color.white;
                    trail.endColor = Color.white;     // Preserve color, but only draw alpha, otherwise we get new trails for every player color....
                    trail.Clear();
                }
            }
            return;
    }

    
    if (!GridWars.Instance) return;


        if(!particles)particles=GameObject.Find("Particles");
        Color clr=Color.white;
        if (!obj)
        {
            obj = new GameObject("shot");
            obj.transform.SetParent(particles.transform);

            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = new Vector3(2,2,1);

            // The trail is built once per object; its width tapers from 2 at the head to 1 at the
            // tail over 0.05 seconds.
            if (trail == null)
            {
                trail = obj.AddComponent<TrailRenderer>();
                trail.minVertexDistance = 1;
                trail.time = 0.05f;
                trail.numCapVertices = 0;
                var curve = new AnimationCurve();
                curve.AddKey(0.0f, 2f);
                curve.AddKey(1.0f, 1f);
                trail.widthCurve = curve;
                trail.material = new Material(Shader.Find("Sprites/Default"));
            }
        }


                clr=Color.white;
            // For example r=255, g=128, b=0 gives (1, 0.5, 0), while a color such as (1, 0, 0) is
            // taken as already 0-1.
            if ((r>1)||(g>1)||(b>1))
            {
                clr = new Color(r/255, g/255, b/255, a);
            }
            else
            {   // RTB style 0-1 colors
                clr = new Color(r, g, b, a);
            }
                

            if(spr)spr.color=clr;
            if(trail)
            {  trail.startColor=clr;
               trail.endColor = new Color(clr.r, clr.g, clr.b,0);     // Preserve color, but only draw alpha, otherwise we get new trails for every player color....
            }

      obj.SetActive(true);

        position.x = x;
        position.y = y;

        obj.transform.position =  position;
        // Rotation follows the direction of motion: dx=0, dy=5 gives an Atan2 of 90 degrees.
        obj.transform.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(dy, dx) * Mathf.Rad2Deg);
    }

    /// <summary>
    /// Same step as Update, but bounded by the screen size rather than the playfield, and the life
    /// thresholds are compared against active times speedScale.
    /// </summary>
    public void UpdateWide()
    {
        float speedScale = Grid.Instance.speedScale;
        int PLAYFIELDW = Grid.Instance.SCREENW;
        int PLAYFIELDH = Grid.Instance.SCREENH;

        if (active > 0)
        {
            a = active / 20f;
            if (a > 1) a = 1;
            x += dx * speedScale;
            y += dy * speedScale;



            // Bounce: with speedScale 1, x=-6 and dx=-5 meet x <= dx, so dx becomes 5 and x moves
            // two steps back to 4.
            if (x <= dx)
            {
                dx = Math.Abs(dx);
                x += dx * 2*speedScale;
            }
            if (x > PLAYFIELDW - 1 - dx)
            {
                dx = -Math.Abs(dx);
                x += dx * 2*speedScale;
            }
            if (y <= dy)
            {
                dy = Math.Abs(dy);
                y += dy * 2*speedScale;
            }
            if (y > PLAYFIELDH - 1 - dy)
            {
                dy = -Math.Abs(dy);
                y += dy * 2*speedScale;
            }

            // At a decay of 0.95 the speed falls to about 0.36 of its start after 20 steps.
            dx *= Particles.Instance.particledecay;
            dy *= Particles.Instance.particledecay;
            active -= 1*speedScale;
            if (active * speedScale < 20)
            {
                if (active * speedScale < 10)
                {
                    r *= 0.8f*speedScale;
                    g *= 0.8f*speedScale;
                    b *= 0.8f*speedScale;
                }
                else
                {
                    r *= 0.97f*speedScale;
                    g *= 0.97f*speedScale;
                    b *= 0.97f*speedScale;
                }
            }
            else
            {
                if (active*speedScale > 200) active = 200*speedScale;
            }
        }
    }

    public void Update()
    {
        float speedScale = Grid.Instance.speedScale;
        int PLAYFIELDW = Grid.Instance.PLAYFIELDW;
        int PLAYFIELDH = Grid.Instance.PLAYFIELDH;

        if (active > 0)
        {
            a = active / 20f;
            if (a > 1) a = 1;
            x += dx*speedScale;
            y += dy*speedScale;


            if (x <= dx)
            {
                dx = Math.Abs(dx);
                x += dx * 2*speedScale;
            }
            if (x > PLAYFIELDW - 1 - dx)
            {
                dx = -Math.Abs(dx);
                x += dx * 2*speedScale;
            }
            if (y <= dy)
            {
                dy = Math.Abs(dy);
                y += dy * 2*speedScale;
            }
            if (y > PLAYFIELDH - 1 - dy)
            {
                dy = -Math.Abs(dy);
                y += dy * 2*speedScale;
            }

            dx *= Particles.Instance.particledecay;
            dy *= Particles.Instance.particledecay;
            active -= 1*speedScale;
            // In the last 20 units of life the color dims by 3% per step, and by 20% per step
            // below 10; longer lives are capped at 200.
            if (active < 20)
            {
                if (active < 10)
                {
                    r *= 0.8f*speedScale;
                    g *= 0.8f*speedScale;
                    b *= 0.8f*speedScale;
                }
                else
                {
                    r *= 0.97f*speedScale;
                    g *= 0.97f*speedScale;
                    b *= 0.97f*speedScale;
                }
            }
            else
            {
                if (active > 200) active = 200;
            }
        }
    }

    
}
