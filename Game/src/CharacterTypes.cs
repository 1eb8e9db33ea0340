using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.Storage;

/// <summary>
/// Defines a character type which is loaded in from XML
/// </summary>
[Serializable()]
public class CharacterType
{
    // GRAPHICS
    public string TypeName;
    public string ModelFiles;
    public float scale;

    // GAMEPLAY

    // WEAPONS
    public int WeaponRangeMin;
    public int WeaponRangeMax;

    // DEFENCE
    public int MaxHealth;

    // OFFENCE
    public float WeaponDamage;

    // ACTION POINTS
    public int ActionPoints;
    public int ActionPointsToFire;

    // SPECIAL ABILITY
    public SpecialAbilityType AbilityType;

    // BODY TYPES
    public BodyType BodyType;

    // GAME STATE
    public bool StartingStealthOn;
}

/// <summary>
/// The list of character types defined in XML
/// </summary>
static class CharacterTypes
{

    /// <summary>
    /// The file's root element is read as a List of CharacterType, so this attribute on a static
    /// field does not shape the file.
    /// </summary>
    [XmlArray("mCharTypes")]
    static List<CharacterType> mCharTypes;

    public static void LoadTypes()
    {
        // Read from Content\Types under the title folder; a missing file or bad XML throws out of
        // this method, and the file is closed either way.
        string fileSpec = Path.Combine(StorageContainer.TitleLocation, "Content/Types/CharTypes.xml");

        using FileStream myStream = File.OpenRead(fileSpec);

        XmlSerializer myDeserializer = new XmlSerializer(typeof(List<CharacterType>));

        // All later lookups use this list; calling them before LoadTypes throws because the list
        // is null.
        mCharTypes = (List<CharacterType>)myDeserializer.Deserialize(myStream);
    }

    // For testing purposes to create a base xml file
    public static void TestCreateXML()
    {        
        // Writes three folders above the title location, and needs LoadTypes to have filled the
        // list first.
        string fileSpec = Path.Combine(StorageContainer.TitleLocation, "../../../CharTypes.xml");

        // FileMode.Create overwrites an existing file.
        FileStream myStream = File.Open(fileSpec, FileMode.Create);

        CharacterType type = new CharacterType();

        XmlSerializer myDeserializer = new XmlSerializer(typeof(List<CharacterType>));

        myDeserializer.Serialize(myStream, mCharTypes);

        myStream.Close();
    }

    /// <summary>
    /// Gets the CharacterType definition with the given name
    /// </summary>
    /// <param name="lTypeName">The CharacterType to find</param>
    /// <returns>The CharacterType with the given name</returns>
    public static CharacterType GetCharacterType(string lTypeName)
    {
        foreach(CharacterType type in mCharTypes)
        {
            // Exact, case-sensitive name match; the first match wins and a missing name returns
            // null.
            if(type.TypeName == lTypeName)
            {
                return type;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the total number of character type definitions
    /// </summary>
    /// <returns>The total number of CharacterType defintions</returns>
    public static int GetNumTypes()
    {
        return mCharTypes.Count;
    }

    /// <summary>
    /// Gets the character type at a given index
    /// </summary>
    /// <param name="lIndex">The index of the character type to find</param>
    /// <returns>The CharacterType at lIndex</returns>
    public static CharacterType GetType(int lIndex)
    {
        return mCharTypes[lIndex];
    }

    public static int GetIndexOfType(string lTypeName)
    {
        foreach (CharacterType type in mCharTypes)
        {
            if (type.TypeName == lTypeName)
            {
                // IndexOf scans the list again and returns the first element equal to the match;
                // -1 means not found.
                return mCharTypes.IndexOf(type);
            }
        }

        return -1;
    }

}
