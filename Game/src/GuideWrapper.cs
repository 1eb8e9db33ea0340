/*
 * Static helpers over the XNA Guide and Gamer.SignedInGamers. Each looks up the player through
 * InputManager's controlling player index, and the private constructor stops instances from being
 * made.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using System;

/* -----------------------------------------------

	These are wrapper classes for all the necessary
	functions, extend these as needed.

----------------------------------------------- */
 
public class GuideWrapper
{

	public static bool IsVisible( )
	{
		return Guide.IsVisible;
	}



	public static void ShowSignInUI( int player_index, bool online_only )
	{
        Guide.ShowSignIn( player_index, online_only );
	}



	public static bool IsTrialMode()
	{
		return Guide.IsTrialMode;
	}


    /// <summary>
    /// Returns true when no controlling index is set; otherwise true only if a gamer is signed in
    /// at that index.
    /// </summary>
    public static bool IsGamerValid()
    {
        if (InputManager.IsControllingPlayerIndexSet())
        {
            SignedInGamer gamer = Gamer.SignedInGamers[InputManager.GetControllingPlayerIndex()];
            return (gamer != null);
        }

        return true;
    }
	
	/// <summary>
	/// Returns false when no index is set or nobody is signed in there.
	/// </summary>
	public static bool IsGamerGuest( )
	{
        if (InputManager.IsControllingPlayerIndexSet())
        {
            SignedInGamer gamer = Gamer.SignedInGamers[InputManager.GetControllingPlayerIndex()];
            return gamer != null && gamer.IsGuest;
        }
        return false;
	}

    /// <summary>
    /// Falls back to "Guest" when no index is set or no gamer is signed in at it.
    /// </summary>
    public static string GetGamertagFromSignedInGamer()
    {
        if (InputManager.GetIsControllerPlayerIndexSet())
        {
            SignedInGamer gamer = Gamer.SignedInGamers[InputManager.GetControllingPlayerIndex()];
            if (gamer != null)
            {
                return gamer.Gamertag;
            }
        }
        return "Guest";
    }


	
	/// <summary>
	/// Passes no callback or state; hand the returned result to EndShowStorageDeviceSelector to get
	/// the chosen device.
	/// </summary>
	public static IAsyncResult BeginShowStorageDeviceSelector()
	{
		PlayerIndex lIndex = InputManager.GetControllingPlayerIndex();

		return Guide.BeginShowStorageDeviceSelector( lIndex, null, null);
	}


	
	public static StorageDevice EndShowStorageDeviceSelector( IAsyncResult async_result )
	{
		return Guide.EndShowStorageDeviceSelector( async_result );
	}
	
	
	
	/// <summary>
	/// Returns true only when a gamer is signed in at the controlling index and their privileges
	/// allow online sessions.
	/// </summary>
	public static bool CanSignedInGamerPlayMultiplayer( )
	{
		SignedInGamer lGamer = Gamer.SignedInGamers[ InputManager.GetControllingPlayerIndex() ];
		if( lGamer != null && lGamer.Privileges.AllowOnlineSessions )
		{
			return true;
		}

		return false;
	}

	private GuideWrapper() {}
}
