using System;
using System.Collections.Generic;
using System.IO;

using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

/// <summary>
///  Code for serialising and deserialising a CoverType class to and from an xml file.    
/// </summary>
[Serializable]
public class CoverType
{
    // First we need to create a class that mirrors the base structure of the xml file. 
    public string TypeName;
    public string ModelFiles;
    public float scale;
    public CoverShieldingType ShieldingType;
    public VisibilityType m_VisibilityType;
    public int MaxHealth;
    public string DestroyAction;

    /// <summary>
    /// The defaults fill any element that is missing from the XML.
    /// </summary>
    public CoverType()
	{
        TypeName = "";
        ModelFiles = "";
        scale = 1.0f;
        ShieldingType = CoverShieldingType.Full;
        m_VisibilityType = VisibilityType.Visible;
        MaxHealth = 0;
        DestroyAction = "";
    }
}

/// <summary>
/// Class to describe the types of cover available and load them in from xml file.
/// </summary>
static class CoverTypes
{
    // Then declare a list of CoverTypes
    [XmlArray("mCoverTypes")]
    static List<CoverType> mCoverTypes;

	/// <summary>
	/// Initialisation function. Call from LoadContent() in Game
	/// </summary>
	static public void LoadTypes()
	{
		// The path is relative to the title's install folder; a missing file throws out of
		// LoadTypes.
		String lXMLPath = System.IO.Path.Combine(StorageContainer.TitleLocation, "Content/Types/CoverTypes.xml");
        FileStream lFile = File.OpenRead( lXMLPath );
        XmlSerializer lDeserializer = new XmlSerializer( typeof( List<CoverType> ) );

        // If Deserialize throws, the stream is left open because Close is not reached.
        mCoverTypes = (List<CoverType>)lDeserializer.Deserialize( lFile );
		
        lFile.Close();
	}

    // This creates a file for exporting from an in memory list.
    static public void TestCreateXML()
    {
        // Writes three folders above the title location and overwrites any existing file.
        String lXMLPath = System.IO.Path.Combine( StorageContainer.TitleLocation, "../../../CoverTypes.xml" );
        FileStream lFile = File.Open( lXMLPath, FileMode.Create );

         CoverType lCoverType1 = new CoverType();
        lCoverType1.ModelFiles = "Cover\\Barrel1";
        lCoverType1.scale = 0.01f;
        lCoverType1.TypeName = "Barrel1";

        mCoverTypes = new List<CoverType>();
        mCoverTypes.Add( lCoverType1 );

        XmlSerializer lSerializer = new XmlSerializer( typeof( List<CoverType> ) );
        lSerializer.Serialize( lFile, mCoverTypes );
     
        lFile.Close();
    }
	

	/// <summary>
	/// Get the cover type by name.
	/// </summary>
	/// <param name="lTypeName">The name of the cover type.</param>
	/// <returns>A templated CoverType class.</returns>
	static public CoverType GetType(String lTypeName)
	{
		foreach( CoverType lPossibleCover in mCoverTypes)
		{
			if( lPossibleCover.TypeName == lTypeName)
				return lPossibleCover;
		}
		return null;
	}

	/// <summary>
	/// Get the number of types of cover loaded in. 
	/// </summary>
	/// <returns>The number of types of cover loaded in from the main XML file.</returns>
	static public int GetNumTypes()
	{
		return mCoverTypes.Count;
	}

	/// <summary>
	/// Get a templated Cover type by index.
	/// </summary>
	/// <param name="lIndex">Index of the cover type to get.</param>
	/// <returns>A templated CoverType class.</returns>
	static public CoverType GetType(int lIndex)
	{
		// Throws when the index is outside 0 to GetNumTypes() - 1.
		return mCoverTypes[ lIndex ];
	}

	/// <summary>
	/// Get the index of a cover type by name
	/// </summary>
	/// <param name="lTypeName">Name of the cover type in the XML file</param>
	/// <returns>Index of the type</returns>
	static public int GetIndexOfType(String lTypeName)
	{
		foreach(CoverType lPossibleCover in mCoverTypes)
		{
			if(lPossibleCover.TypeName == lTypeName)
			{
				return mCoverTypes.IndexOf(lPossibleCover);
			}
		}
		return -1;
	}
}
