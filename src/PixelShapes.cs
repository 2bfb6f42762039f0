using UnityEngine;

/// <summary>
/// This is a singleton extension of ShapeDraw - the main reason for this is that we want to be able to load the shapes data once and share it with the rest of the program, since the PixelShapes class extends ShapeDraw.
/// This let's us easily add additional methods or overrides if we want to in the future.
/// </summary>
public class PixelShapes : ShapeDraw
{
    private static PixelShapes instance;

    public static PixelShapes Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new PixelShapes();
            }

            return instance;
        }
    }

    public PixelShapes() : base(null)
    {
    }
}
