/*
 * Holds one player's saved progress and settings, with a static current profile that the rest of
 * the game reads. Init or a successful Load sets it. Load and Save need a storage device from
 * SetStorageDevice that is connected and has free space, and they use XmlSerializer on the whole
 * profile, stored as Profile.sav in the "Miasma" container. A new profile starts at level 1 with
 * two healing and two revive potions, and takes its grid and vibration settings from whichever
 * profile is current.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

[Serializable()]
public class Profile
{
	public const float AUTOSAVE_TIME = 2.0f;
	public const int NUM_LEVELS = 6;
	/// <summary>
	/// The constructor stamps each new profile with this value; a loaded profile keeps the value
	/// read from its file.
	/// </summary>
	public const int GAME_VERSION = 6;

	public int				m_Version;
	public string			m_Gamertag;
	public PlayerCharacter	m_PlayerCharacter;
	public int				m_Exp;
	public int				m_EuroDollars;
	public int				m_Level;
	public SavePoint		m_SavePoint;
	public int[]			m_LinaUpgrades;
	public int[]			m_ErrickUpgrades;
	public int[]			m_PaulUpgrades;
	public Inventory		m_Inventory;
	public List<string>		m_PlotPoints;
	public int				m_NumTimesCompleted;
	public int				m_NumSaves;
	public int				m_NumTimesPlayedSurvival;
	public bool				m_DrawGrid;
	public bool				m_Vibration;

	private static Profile	s_CurrentProfile;
	private static StorageDevice s_CurrentStorageDevice;

	public static void		SetCurrentProfile( Profile profile ) { s_CurrentProfile = profile; }
	public static Profile	GetCurrentProfile() { return s_CurrentProfile; }
	public static void SetStorageDevice(StorageDevice device) { s_CurrentStorageDevice = device; }
	public static StorageDevice GetStorageDevice() { return s_CurrentStorageDevice; }

	public Profile()
	{
		m_Version = GAME_VERSION;
		m_Gamertag					= GuideWrapper.GetGamertagFromSignedInGamer();
		// Any character the game font cannot draw becomes '?'. Remove then Insert keeps the length
		// the same, so i stays on the next character; for example, a tag with one such character
		// in third place keeps its length with '?' at index 2.
		for( int i = 0; i < m_Gamertag.Length; i++ )
		{
			if( !Text.GetFont( Text.FontType.GAME ).Characters.Contains( m_Gamertag[i] ) )
			{
				m_Gamertag = m_Gamertag.Remove( i, 1 );
				m_Gamertag = m_Gamertag.Insert( i, "?" );
			}
		}
		m_PlayerCharacter			= PlayerCharacter.Paul;
		m_Exp						= 0;
		m_EuroDollars				= 0;
		m_Level						= 1;
		m_SavePoint					= SavePoint.HQ;
		// One counter per upgrade category for each of the three characters, all starting at zero.
		m_LinaUpgrades				= new int[(int)UpgradeCategory.Count];
		m_ErrickUpgrades			= new int[(int)UpgradeCategory.Count];
		m_PaulUpgrades				= new int[(int)UpgradeCategory.Count];
		m_Inventory					= new Inventory();
		m_Inventory.AddItem(		InventoryItemType.HealingPotion );
		m_Inventory.AddItem(		InventoryItemType.HealingPotion );
		m_Inventory.AddItem(		InventoryItemType.RevivePotion );
		m_Inventory.AddItem(		InventoryItemType.RevivePotion );
		m_PlotPoints				= new List<string>();
		m_NumTimesCompleted			= 0;
		m_NumSaves					= 0;
		m_NumTimesPlayedSurvival	= 0;
		// This reads the profile that is current before this one replaces it, so the grid and
		// vibration choices survive a new game. XmlSerializer also runs this constructor during
		// Load, and the values from the file then overwrite these fields.
		Profile oldProfile = GetCurrentProfile();
		if( oldProfile != null )
		{
			m_DrawGrid					= oldProfile.m_DrawGrid;
			m_Vibration					= oldProfile.m_Vibration;
		}
		else
		{
			m_DrawGrid					= false;
			m_Vibration					= true;
		}
	}

	public void IncrementLevel()
	{
		m_Level++;
	}

	public void DecrementLevel()
	{
		m_Level--;
	}
	/// <summary>
	/// Returns the raw level number, without the plot-point swap done by GetLevelDataIndex.
	/// </summary>
	public int GetLevelDataIndexDecisionIndependent()
	{
		return m_Level;
	}

	public int GetLevelDataIndex()
	{
		// With the "SisterFirst" plot point, levels 4 and 5 swap their data: level 4 loads data
		// index 5 and level 5 loads index 4. Every other level maps to itself.
		if( m_PlotPoints.Contains( "SisterFirst" ) )
		{
			if( m_Level == 4 )
			{
				return 5;
			}
			else if( m_Level == 5 )
			{
				return 4;
			}
		}
		return m_Level;
	}

	public bool HasPlotPoint(string plot_point)
	{
		return m_PlotPoints.Contains( plot_point );
	}

	// Static functions
	public static void Init()
	{
		s_CurrentProfile			= new Profile();
	}
	/// <summary>
	/// Returns the profile's own array, so changes to it change the current profile. The name match
	/// is exact and case-sensitive, and any other name gives null.
	/// </summary>
	public static int[]		GetUpgradesForCharacter( string character_name )
	{
		int[] result = null;

		if( character_name.Equals( "Lina" ) )
		{
			result = s_CurrentProfile.m_LinaUpgrades;
		}
		else if( character_name.Equals( "Paul" ) )
		{
			result = s_CurrentProfile.m_PaulUpgrades;
		}
		else if( character_name.Equals( "Errick" ) )
		{
			result = s_CurrentProfile.m_ErrickUpgrades;
		}
		return result;
	}

	public static bool IsCurrentStorageDeviceValid()
	{
		// Free space above zero is required even for Load.
		return s_CurrentStorageDevice != null && s_CurrentStorageDevice.IsConnected && s_CurrentStorageDevice.FreeSpace > 0;

	}

	public static bool		Load( )
	{
		if( !IsCurrentStorageDeviceValid() )
		{
			return false;
		}
		bool loaded = false;
		try
		{
			using StorageContainer container = s_CurrentStorageDevice.OpenContainer( "Miasma" );
			string filename = Path.Combine( container.Path, "Profile.sav" );
			if( File.Exists( filename ) )
			{
				FileStream fileHandle = File.OpenRead( filename );
				XmlSerializer serializer = new XmlSerializer( typeof( Profile ));
				try
				{
					// If this throws, the current profile stays as it was and Load returns false.
					Profile profile = (Profile)serializer.Deserialize( fileHandle );
					SetCurrentProfile( profile );
					loaded = true;
				}
				catch
				{
					System.Console.WriteLine( "Failed to open savegame, creating new profile..." );
					// This means the save was created by an older version of the game, just don't load it
				}
				fileHandle.Close();
			}

            // This runs even when no file exists; if no profile is current yet it throws, and the
            // outer catch makes Load return false.
            GetCurrentProfile().m_Gamertag = GuideWrapper.GetGamertagFromSignedInGamer();
		}
		catch
		{
			// Any exception, such as from opening the container, is reported as a failed load.
			loaded = false;
		}
		return loaded;
	}
	
	public static bool		Save()
	{
		if( !IsCurrentStorageDeviceValid() )
		{
			return false;
		}
		// The count goes up before the write, so the saved file includes this save, and the count
		// stays raised even if the write fails.
		GetCurrentProfile().m_NumSaves++;
		bool saved = false;
		try
		{
			// Both are closed when the block ends, also when the write throws.
			using StorageContainer container = s_CurrentStorageDevice.OpenContainer( "Miasma" );
			string filename = Path.Combine( container.Path, "Profile.sav" );
			using FileStream fileHandle = File.Open( filename, FileMode.Create );
			XmlSerializer serializer = new XmlSerializer( typeof( Profile ));
			serializer.Serialize( fileHandle, GetCurrentProfile() );
			saved = true;
		}
		catch
		{
			saved = false;
		}
		return saved;
	}
}
