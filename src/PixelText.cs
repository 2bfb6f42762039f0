using UnityEngine;


/// <summary>
/// Class to handle our pixel text.
/// </summary>
public class PixelText : PixelText2
{
}
