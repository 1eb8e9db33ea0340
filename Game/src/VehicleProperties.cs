using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.Storage;

/// <summary>
/// Defines a vehicle type which is loaded in from XML
/// </summary>
[Serializable()]
public class VehicleType
{
    public string TypeName;
    public string ModelFiles;

    public float scale;

    public int MaxHealth;
}

/// <summary>
/// The list of vehicle types defined in XML
/// </summary>
static class VehicleTypes
{

    /// <summary>
    /// The file's root element is read as a List of VehicleType, so this attribute on a static
    /// field does not shape the file.
    /// </summary>
    [XmlArray("mVehicleTypes")]
    static List<VehicleType> mVehicleTypes;

    public static void LoadTypes()
    {
        // Read from Content\Types under the title folder; a missing file or bad XML throws out of
        // this method.
        string fileSpec = Path.Combine(StorageContainer.TitleLocation, "Content/Types/VehicleTypes.xml");

        FileStream myStream = File.OpenRead(fileSpec);

        XmlSerializer myDeserializer = new XmlSerializer(typeof(List<VehicleType>));

        // All later lookups use this list; calling them before LoadTypes throws because the list
        // is null.
        mVehicleTypes = (List<VehicleType>)myDeserializer.Deserialize(myStream);

        myStream.Close();

    }

    // For testing purposes to create a base xml file
    public static void TestCreateXML()
    {
        // Writes three folders above the title location, and needs LoadTypes to have filled the
        // list first.
        string fileSpec = Path.Combine(StorageContainer.TitleLocation, "../../../VehicleTypes.xml");

        // FileMode.Create overwrites an existing file.
        FileStream myStream = File.Open(fileSpec, FileMode.Create);

        VehicleType type = new VehicleType();

        XmlSerializer myDeserializer = new XmlSerializer(typeof(List<VehicleType>));

        myDeserializer.Serialize(myStream, mVehicleTypes);

        myStream.Close();
    }

    /// <summary>
    /// Gets the VehicleType definition with the given name
    /// </summary>
    /// <param name="lTypeName">The VehicleType to find</param>
    /// <returns>The VehicleType with the given name</returns>
    public static VehicleType GetType(string lTypeName)
    {
        foreach (VehicleType type in mVehicleTypes)
        {
            // Exact, case-sensitive name match; the first match wins and a missing name returns
            // null.
            if (type.TypeName == lTypeName)
            {
                return type;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the total number of vehicle type definitions
    /// </summary>
    /// <returns>The total number of VehicleType defintions</returns>
    public static int GetNumTypes()
    {
        return mVehicleTypes.Count;
    }

    /// <summary>
    /// Gets the vehicle type at a given index
    /// </summary>
    /// <param name="lIndex">The index of the vehicle type to find</param>
    /// <returns>The VehicleType at lIndex</returns>
    public static VehicleType GetType(int lIndex)
    {
        return mVehicleTypes[lIndex];
    }

    public static int GetIndexOfType(string lTypeName)
    {
        foreach (VehicleType type in mVehicleTypes)
        {
            if (type.TypeName == lTypeName)
            {
                // IndexOf scans the list again and returns the first element equal to the match;
                // -1 means not found.
                return mVehicleTypes.IndexOf(type);
            }
        }

        return -1;
    }
}
