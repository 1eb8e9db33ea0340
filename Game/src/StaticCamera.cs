using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A camera that stays in one place
/// </summary>
public class StaticCamera : Camera
{
    // Constructor
    public StaticCamera()
    {
       
    }
}
