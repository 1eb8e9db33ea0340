/*
 * Maps model asset paths to portrait textures through a static lookup that Init fills from the
 * content manager. GetPortrait then returns the texture for a model path, or null when none is
 * registered.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

public class Portraits
{
    /// <summary>
    /// Null until Init runs, so calling GetPortrait before Init throws a NullReferenceException.
    /// </summary>
    private static Dictionary<string, Texture2D> s_PortraitList;
    
    /// <summary>
    /// Keys use the default string comparison, so case and the backslash separators must match
    /// exactly. An unknown model returns null, not an exception, and callers must check for that.
    /// </summary>
    public static Texture2D GetPortrait(string model)
    { 
        if(s_PortraitList.ContainsKey(model))
        { 
            return s_PortraitList[model];
        }

        return null;
    }
 
    public static void Init(ContentManager content)
    {
        // A fresh dictionary on each call, so calling Init again replaces the previous entries.
        // Within one call, a repeated key would make Add throw.
        s_PortraitList = new Dictionary<string, Texture2D>();

        // Every texture is loaded eagerly here, one per entry, keyed by the model's asset path.
        s_PortraitList.Add("BWom0002\\BWom0002", content.Load<Texture2D>("Portraits\\BWom0002"));
        s_PortraitList.Add("Paul\\Paul_Lod0", content.Load<Texture2D>("Portraits\\Paul"));
        s_PortraitList.Add("Trooper\\EliteTrooper_Head", content.Load<Texture2D>("Portraits\\trooper_head"));
        s_PortraitList.Add("Trooper\\EliteTrooper_Helmet2", content.Load<Texture2D>("Portraits\\trooper_helmet2"));
        s_PortraitList.Add("Trooper\\EliteTrooper_Helmet2B", content.Load<Texture2D>("Portraits\\Trooper2B"));
        s_PortraitList.Add("StrikeBot\\mechwarrior_lod0", content.Load<Texture2D>("Portraits\\strikebot"));
        s_PortraitList.Add("Assassin\\Assassin_Lod0", content.Load<Texture2D>("Portraits\\Assassin"));
        s_PortraitList.Add("Savoski\\Savoski_Lod0", content.Load<Texture2D>("Portraits\\Savoski"));
        s_PortraitList.Add("RobotWarrior\\RobotWarrior2_Lod0", content.Load<Texture2D>("Portraits\\SentryMech"));
        s_PortraitList.Add("Vehicles\\Tank2_Lod0", content.Load<Texture2D>("Portraits\\HoverTank2"));
        s_PortraitList.Add("Vehicles\\Tank4_Lod0", content.Load<Texture2D>("Portraits\\HoverTank4"));
        s_PortraitList.Add("Cover\\ExplosiveBarrel", content.Load<Texture2D>("Portraits\\ExplosiveBarrel"));
        s_PortraitList.Add("Cover\\AntennaA_Lod0", content.Load<Texture2D>("Portraits\\DesertAntennaA"));
        s_PortraitList.Add("CMan0002\\CMan0002", content.Load<Texture2D>("Portraits\\CMan0002"));
    }

    /// <summary>
    /// The private constructor means the class is only used through its static members.
    /// </summary>
    private Portraits()
    {
    }
}
