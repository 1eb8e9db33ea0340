/*
 * Describes a level as XML-serializable data: surroundings, lighting, music, objectives, start
 * settings and lists of characters, cover, vehicles and conversation triggers. CreateFromFile
 * deserializes a level from Content/Levels under the title location, and Save writes one back out.
 * The add and remove methods edit the live lists in place. Field initialisers act as defaults,
 * because XmlSerializer creates the object first and then overwrites only the elements present in
 * the file.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

public class LevelDef
{
    // Surroundings
    public LevelSurroundings m_LevelSurroundings = LevelSurroundings.None;
    public string m_LevelSurroundingsType = "";

    // Settings
    public string m_Music = "";
    public Vector3 m_Light1Direction = Lighting.DEFAULT_LIGHT1_DIRECTION;
    public Vector3 m_Light1Colour = Lighting.DEFAULT_LIGHT1_COLOUR;
    public Vector3 m_Light2Direction = Lighting.DEFAULT_LIGHT2_DIRECTION;
    public Vector3 m_Light2Colour = Lighting.DEFAULT_LIGHT2_COLOUR;
    public float m_AmbientLight = Lighting.DEFAULT_AMBIENT_COLOUR;
    [XmlArray("m_GoalMarkerPositions")]
    public List<GridPosition> m_GoalMarkerPositions = new List<GridPosition>();

    // Objectives
    [XmlArray("m_Objectives")]
    public List<Objective> m_Objectives;

    public int m_CityscapeSeed = 7;
    public string m_GroundBlendTexture = "GroundBlendConcrete";

    // GridChars
    public GridPosition m_PlayerCursorStart = new GridPosition(24, 24);
    public float m_StartingCameraRotation = 180;

    // LevelContents

    [XmlArray("mConversations")]
    public List<ConversationTriggerDef> mConversations = new List<ConversationTriggerDef>();

    [XmlArray("mGridChars")]
    public List<GridCharacterDef> mGridChars = new List<GridCharacterDef>();
  
    [XmlArray("mCoverDefs")]
    public List<CoverDef> mCoverDefs = new List<CoverDef>();

    [XmlArray("mVehicles")]
    public List<VehicleDef> mVehicles = new List<VehicleDef>();

    // Serialize and deserialize
    public static LevelDef CreateFromFile(string lFileName)
    {                
        // Open a file stream
        string lFile = Path.Combine(StorageContainer.TitleLocation, "Content/Levels/" + lFileName);
        using Stream lStream = File.OpenRead(lFile);

        // Create the serializer
        XmlSerializer lSerializer = new XmlSerializer(typeof(LevelDef));

        // Deserialize from the stream into a new LevelDef object; the stream is closed on return,
        // also when this throws.
        LevelDef lResult = (LevelDef)lSerializer.Deserialize(lStream);

        return lResult;
    }

    // Contents
    public List<GridCharacterDef> GetCharList()
    {
        // The getters return the live lists, so any change a caller makes shows up in the level
        // and in the next Save.
        return mGridChars;
    }
    public void AddCharDef(GridCharacterDef lDef)
    {
        mGridChars.Add(lDef);
    }
    public void RemoveCharDef(GridCharacterDef lDef)
    {
        // List.Remove drops only the first matching entry and does nothing if the entry is absent.
        mGridChars.Remove(lDef);
    }

    public List<CoverDef> GetCoverList()
    {
        return mCoverDefs;
    }
    public void AddCoverDef(CoverDef lDef)
    {
        mCoverDefs.Add(lDef);
    }
    public void RemoveCoverDef(CoverDef lDef)
    {
        mCoverDefs.Remove(lDef);
    }

    public List<VehicleDef> GetVehicleList()
    {
        return mVehicles;
    }
    public void AddVehicleDef(VehicleDef lDef)
    {
        mVehicles.Add(lDef);
    }
    public void RemoveVehicleDef(VehicleDef lDef)
    {
        mVehicles.Remove(lDef);
    }

    public void Save(string lFileName)
    {
        // Open a file stream
        string lFile = Path.Combine(StorageContainer.TitleLocation, "../../../Content/Levels/" + lFileName);
        // FileMode.Create overwrites an existing level file of the same name.
        Stream lStream = File.Open(lFile, FileMode.Create);

        // Create the serializer
        XmlSerializer lSerializer = new XmlSerializer(typeof(LevelDef));

        // Save this object to the file
        lSerializer.Serialize(lStream, this);

        // Close down everything
        lStream.Close();
    }
}
