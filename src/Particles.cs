/*
 * Keeps a fixed pool of Particle objects used as a ring buffer, and Init or CreateAll must run
 * first to allocate partarray. Each Create call fills the slot at slotcount and advances it,
 * wrapping at numparticles so the oldest slot is overwritten. The Create overloads turn colors
 * into 0-255 integers and set velocity from the style number, Update steps each live particle in
 * the first numparticles slots, and ResetAll zeroes the whole pool. A single shared pool is
 * reached through Instance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Particles
{
    public int MAXPARTICLES = 40000;
    public int MAXPARTICLELIFE = 60;
    /// <summary>
    /// numparticles bounds both the ring index in Create and the Update loop, so it must not exceed
    /// MAXPARTICLES.
    /// </summary>
    public int numparticles = 1024;
    /// <summary>
    /// New particles get a life between particlelife-20 and particlelife as drawn by random.Next.
    /// </summary>
    public int particlelife = 40;
    public int gravityparticles = 1;
    public float particledecay = 0.95f;
    private static Particles instance;


    public int numparticlestyles = 3;

    public int slotcount;
    public int particlestyle;

    public static Particles Instance
    {
        get
        {
            if(instance == null) instance = new Particles();
            return instance;
        }
    }

    //--------------------------------------------------------------------

    public void Init()
    {
        CreateAll();
    }

    public void CreateAll()
    {
        // Fresh Particle objects have no GameObject or trail; Draw builds them on first use.
        partarray = new Particle[MAXPARTICLES];
        for(int a = 0; a < MAXPARTICLES; a++)
        {
            partarray[a] = new Particle();
            partarray[a].x = 0;
            partarray[a].y = 0;
            partarray[a].r = 0;
            partarray[a].g = 0;
            partarray[a].b = 0;
            partarray[a].active = 0;
            partarray[a].dx = 0;
            partarray[a].dy = 0;
            partarray[a].trail = null;
        }

        slotcount = 0;
    }

    public Particle[] partarray;

    private FastRandom random = FastRandom.Instance;
    float Rnd(float s, float e)
    {
        return s+(float)random.NextDouble()*(e-s);
    }

    public void Create(float x,float y, int typ,float r, float g, float b,float rot=0,float sz=1)
    {
        // All three channels at or below 1 are read as 0-1 and scaled: (1, 0.5, 0) becomes (255,
        // 127, 0) after the int casts truncate.
        if (r <= 1 && g <= 1 && b <= 1)
        {
            // Old style 0-1 RTB color, convert to 255 based...
            r *= 255;
            g *= 255;
            b *= 255;
        }
        Create(x, y, typ, (int)r, (int)g, (int)b, (int)rot,sz);
        return;
    }
    public void Create(float x, float y, int typ, Color clr, int rot = 0,float sz=1)
    {
        Create(x, y, typ, (int)(clr.r * 255), (int)(clr.g * 255), (int)(clr.b * 255), rot, sz);
        return;
    }

    public Particle Create(float x,float y, int typ, int r, int g,int b,int rot=0,float sz=1)
    {
        float ang = 0;
        float speed = 0;

        // The slot is reused whether or not its particle is still live.
        Particle par= partarray[slotcount];
        par.x = x;
        par.y = y;
        par.r = r;
        par.g = g;
        par.b = b;
        par.a = 1;
        // Hiding the object and clearing its trail stops a streak from the previous position to
        // the new one.
        if (par.obj)par.obj.SetActive(false);
        if (par.trail) par.trail.Clear();
        par.active=random.Next(particlelife-20,particlelife);
        // Style 1 moves along rot at 16 with a fixed life of 24, style 2 along rot at 8, style 7
        // drifts along rot at 0.5 to 1, and styles 3, 6 and 8 turn rot by a random multiple of 90,
        // 45 or 120 degrees.
        switch (typ)
        {
            case 0:
                ang=random.Next(0,359);
                speed = Rnd (3,10);
                par.dx=(float)Math.Cos(ang)*speed;
                par.dy=(float)Math.Sin(ang)*speed;
                break;

            case 1:
                speed = 2*8;
                par.dx = (float)Math.Cos(rot * Mathf.Deg2Rad) * speed;
                par.dy = (float)Math.Sin(rot * Mathf.Deg2Rad) * speed;
                par.active = 24;
                break;
            case 2:
                ang = rot * Mathf.Deg2Rad;
                speed = 8;
                par.dx = (float)Math.Cos(ang) * speed;
                par.dy = (float)Math.Sin(ang) * speed;
                break;
            case 8:
                ang = (120 * random.Next(0, 2) + rot) * Mathf.Deg2Rad;
                speed = Rnd(3, 10);
                par.dx = (float)Math.Cos(ang) * speed;
                par.dy = (float)Math.Sin(ang) * speed;
                break;
            case 3:
                ang = (90 * random.Next(0, 3) + rot) * Mathf.Deg2Rad;
                speed = Rnd(3,10);
                par.dx = (float)Math.Cos(ang) * speed;
                par.dy = (float)Math.Sin(ang) * speed;
                break;
            case 6:
                ang = (45 * random.Next(0, 7) + rot) * Mathf.Deg2Rad;
                speed = Rnd(3, 10);
                par.dx = (float)Math.Cos(ang) * speed;
                par.dy = (float)Math.Sin(ang) * speed;
                break;
            case 7:
                speed = Rnd(0.5f, 1);
                par.dx = (float)Math.Cos(rot * Mathf.Deg2Rad) * speed;
                par.dy = (float)Math.Sin(rot * Mathf.Deg2Rad) * speed;
                break;
            case 9:
                ang = random.Next(0, 359);
                speed = Rnd(1, 13);
                par.dx = (float)Math.Cos(ang) * speed;
                par.dy = (float)Math.Sin(ang) * speed;
                break;
        }

        // Speeds are doubled after the switch, so style 1 ends at 32 per step.
        par.dx *= 2;
        par.dy*=2;

        // The start is pushed one step along the velocity scaled by sz: style 2 with rot 0 and sz
        // 1 gives dx=16, so x starts 16 ahead.
        par.x += par.dx * sz;
        par.y += par.dy * sz;

        slotcount++;
        // With numparticles 1024, slot 1023 is followed by slot 0.
        if (slotcount > numparticles - 1)slotcount = 0;

       return par;
    }


   public void Update(int ww=0)
    {  Particle particle;

        // A nonzero ww picks UpdateWide, which bounds particles by the screen instead of the
        // playfield.
        if (ww != 0)
        {
            for (int q = 0; q < numparticles; q++)
            {
                particle = partarray[q];
                if (particle.active > 0)
                    particle.UpdateWide();
            }
            return;
        }

        for (int q=0;q<numparticles;q++)
        {
            particle = partarray[q];
                if(particle.active>0)
                particle.Update();
        }
    }


/// <summary>
/// Picks one origin and a color with each channel a random multiple of 64, then spends 64 ring
/// slots on type-0 particles there; style 2 uses the screen center, and styles other than 1 and 2
/// pick a point between margins of 100 at the sides and 50 at top and bottom.
/// </summary>
public void CreateFireWorks(int style)
{  
     int cx,cy;
     int SCREENW = Grid.Instance.SCREENW;
     int SCREENH = Grid.Instance.SCREENH;


        int r = (random.Next(0, 3)) * 64;
        int g = (random.Next(0, 3)) * 64;
        int b = (random.Next(0, 3)) * 64;

        if (style == 1)
        {
            if (random.Next(0, 1) != 0)
            {
                cx = random.Next(100, SCREENW - 100);
                cy = 16;
                if (random.Next(0, 1) != 0)cy = SCREENH - 16;
            }
            else
            {
                cy = random.Next(50, SCREENH - 50);
                cx = 16;
                if (random.Next(0, 1) != 0)cx = SCREENW - 16;
            }
        }
        else if (style == 2)
        {
            cx = SCREENW / 2;
            cy = SCREENH / 2;
        }
        else
        {
            cx = random.Next(100, SCREENW - 100);
            cy = random.Next(50, SCREENH - 50);
        }
    for (int jj=0;jj<64;jj++)
    {
        Create(cx, cy, 0, r, g, b, 0, 1);
    }
    return;
}



/// <summary>
/// All MAXPARTICLES slots are cleared, not only the first numparticles; objects are not hidden
/// here, but a later Draw hides them since active is now 0.
/// </summary>
public void ResetAll()
{  int q;
    Particle particle;
	for (q=0; q<MAXPARTICLES; q++)
	{
		particle=partarray[q];
        particle.x = 0;
        particle.y = 0;
        particle.r = 0;
        particle.g = 0;
        particle.b = 0;
        particle.a = 1;
        particle.active = 0;
        particle.dx = 0;
        particle.dy= 0;
        particle.l= 0;
        if(particle.trail)particle.trail.Clear();
    }
	slotcount=0;
}

}
