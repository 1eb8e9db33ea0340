/*
 * Holds two directional lights and one grey ambient level as process-wide static state, kept in
 * DebugFloat objects named under "Lighting/". Callers write through the Set methods, which split
 * each Vector3 into its X, Y and Z parts. They read through the Get methods, which rebuild the
 * vectors and normalise the directions. Init should run before the lights are read, because it
 * loads the DEFAULT_ values. Before that, the field initialisers give light 2 the same direction
 * and colour as light 1 and give ambient 0.3. RestoreDefaultLighting can be called again at any
 * time to return to the defaults.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

public class Lighting
{
    /// <summary>
    /// Each component is stored on its own and unnormalised. The Get methods read them back through
    /// DebugFloat's conversion to float.
    /// </summary>
    static DebugFloat Light1DirX = new DebugFloat("Lighting/Light1DirX", 2.0f, -10.0f, 10.0f, 0.1f);
    static DebugFloat Light1DirY = new DebugFloat("Lighting/Light1DirY", -0.8f, -10.0f, 10.0f, 0.1f);
    static DebugFloat Light1DirZ = new DebugFloat("Lighting/Light1DirZ", 1.0f, -10.0f, 10.0f, 0.1f);

    static DebugFloat Light1ColR = new DebugFloat("Lighting/Light1ColR", 0.7f, -1.0f, 1.0f, 0.01f);
    static DebugFloat Light1ColG = new DebugFloat("Lighting/Light1ColG", 0.8f, -1.0f, 1.0f, 0.01f);
    static DebugFloat Light1ColB = new DebugFloat("Lighting/Light1ColB", 0.95f, -1.0f, 1.0f, 0.01f);

    static DebugFloat Light2DirX = new DebugFloat("Lighting/Light2DirX", 2.0f, -10.0f, 10.0f, 0.1f);
    static DebugFloat Light2DirY = new DebugFloat("Lighting/Light2DirY", -0.8f, -10.0f, 10.0f, 0.1f);
    static DebugFloat Light2DirZ = new DebugFloat("Lighting/Light2DirZ", 1.0f, -10.0f, 10.0f, 0.1f);

    static DebugFloat Light2ColR = new DebugFloat("Lighting/Light2ColR", 0.7f, -1.0f, 1.0f, 0.01f);
    static DebugFloat Light2ColG = new DebugFloat("Lighting/Light2ColG", 0.8f, -1.0f, 1.0f, 0.01f);
    static DebugFloat Light2ColB = new DebugFloat("Lighting/Light2ColB", 0.95f, -1.0f, 1.0f, 0.01f);

    /// <summary>
    /// A single value that stands for all three colour channels, as GetAmbientColourVec3 shows.
    /// </summary>
    static DebugFloat AmbientCol = new DebugFloat("Lighting/AmbientCol", 0.3f, -1.0f, 1.0f, 0.01f);

    public static Vector3 SUN_POSITION;

    /// <summary>
    /// Stores the vector exactly as given; its length is only removed when it is read through
    /// GetLight1Direction.
    /// </summary>
    public static void SetLight1Direction(Vector3 dir)
    {
        Lighting.Light1DirX.SetValue(dir.X);
        Lighting.Light1DirY.SetValue(dir.Y);
        Lighting.Light1DirZ.SetValue(dir.Z);
    }

    public static void SetLight2Direction(Vector3 dir)
    {
        Lighting.Light2DirX.SetValue(dir.X);
        Lighting.Light2DirY.SetValue(dir.Y);
        Lighting.Light2DirZ.SetValue(dir.Z);
    }

    public static Vector3 GetLight1Direction()
    {
        Vector3 dir = new Vector3(Lighting.Light1DirX, Lighting.Light1DirY, Lighting.Light1DirZ);
        // Dividing by the length gives a unit vector whatever scale was set. For example, (2,
        // -0.8, 1) has length sqrt(5.64), about 2.375, so it comes back as about (0.842, -0.337,
        // 0.421).
        Vector3 normalised_dir = Vector3.Normalize(dir);
        return normalised_dir;
    }

    public static Vector3 GetLight2Direction()
    {
        Vector3 dir = new Vector3(Lighting.Light2DirX, Lighting.Light2DirY, Lighting.Light2DirZ);
        Vector3 normalised_dir = Vector3.Normalize(dir);
        return normalised_dir;
    }

    public static void SetLight1Colour(Vector3 light1_colour)
    {
        Lighting.Light1ColR.SetValue(light1_colour.X);
        Lighting.Light1ColG.SetValue(light1_colour.Y);
        Lighting.Light1ColB.SetValue(light1_colour.Z);
    }

    /// <summary>
    /// Returns the components as stored, with X, Y and Z holding red, green and blue; nothing here
    /// clamps them.
    /// </summary>
    public static Vector3 GetLight1Colour()
    {
        return new Vector3(Lighting.Light1ColR, Lighting.Light1ColG, Lighting.Light1ColB);
    }

    public static void SetLight2Colour(Vector3 light2_colour)
    {
        Lighting.Light2ColR.SetValue(light2_colour.X);
        Lighting.Light2ColG.SetValue(light2_colour.Y);
        Lighting.Light2ColB.SetValue(light2_colour.Z);
    }

    public static Vector3 GetLight2Colour()
    {
        return new Vector3(Lighting.Light2ColR, Lighting.Light2ColG, Lighting.Light2ColB);
    }

    public static void SetAmbientColour(float ambient_colour)
    {
        Lighting.AmbientCol.SetValue(ambient_colour);
    }

    public static float GetAmbientColour()
    {
        return Lighting.AmbientCol;
    }

    public static Vector3 GetAmbientColourVec3()
    {
        // Copies the single ambient level into every channel, so 0.35 becomes (0.35, 0.35, 0.35).
        return new Vector3(Lighting.AmbientCol, Lighting.AmbientCol, Lighting.AmbientCol);
    }

    /// <summary>
    /// These fields are public and writable. RestoreDefaultLighting reads them each time it runs,
    /// so a change here only takes effect at the next restore.
    /// </summary>
    public static Vector3 DEFAULT_LIGHT1_DIRECTION = new Vector3(2.0f, -0.8f, 1.0f);
    public static Vector3 DEFAULT_LIGHT1_COLOUR = new Vector3(0.7f, 0.8f, 0.95f);
    public static Vector3 DEFAULT_LIGHT2_DIRECTION = new Vector3(-1.0f, -4.0f, -2.0f);
    public static Vector3 DEFAULT_LIGHT2_COLOUR = new Vector3(0.25f, 0.15f, 0.05f);
    public static float DEFAULT_AMBIENT_COLOUR = 0.35f;

	public static void Init()
	{
		RestoreDefaultLighting();
	}

    public static void RestoreDefaultLighting()
    {
        Lighting.Light1DirX.SetValue(Lighting.DEFAULT_LIGHT1_DIRECTION.X);
        Lighting.Light1DirY.SetValue(Lighting.DEFAULT_LIGHT1_DIRECTION.Y);
        Lighting.Light1DirZ.SetValue(Lighting.DEFAULT_LIGHT1_DIRECTION.Z);
        Lighting.Light1ColR.SetValue(Lighting.DEFAULT_LIGHT1_COLOUR.X);
        Lighting.Light1ColG.SetValue(Lighting.DEFAULT_LIGHT1_COLOUR.Y);
        Lighting.Light1ColB.SetValue(Lighting.DEFAULT_LIGHT1_COLOUR.Z);
        Lighting.Light2DirX.SetValue(Lighting.DEFAULT_LIGHT2_DIRECTION.X);
        Lighting.Light2DirY.SetValue(Lighting.DEFAULT_LIGHT2_DIRECTION.Y);
        Lighting.Light2DirZ.SetValue(Lighting.DEFAULT_LIGHT2_DIRECTION.Z);
        Lighting.Light2ColR.SetValue(Lighting.DEFAULT_LIGHT2_COLOUR.X);
        Lighting.Light2ColG.SetValue(Lighting.DEFAULT_LIGHT2_COLOUR.Y);
        Lighting.Light2ColB.SetValue(Lighting.DEFAULT_LIGHT2_COLOUR.Z);
        Lighting.AmbientCol.SetValue(Lighting.DEFAULT_AMBIENT_COLOUR);
    }

    /// <summary>
    /// Private, so the class is used only through its static members.
    /// </summary>
    private Lighting()
    {
    }
}
