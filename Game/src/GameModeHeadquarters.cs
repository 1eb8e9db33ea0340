/*
 * Runs the headquarters screen between missions as a state machine. Initialise queues content
 * loading on a pool thread, and Update then moves m_HQMode forward through autosave, intro
 * dialogue, the main menu, the character and shop interiors, manual saving, and the outro that
 * hands over to the play mode. GoToInterior and ReturnToExterior swap the visible scene, lighting,
 * depth of field and camera view set between the city exterior and the comms room interior. Draw,
 * DrawTransparent, DrawShadows, GetMeshExtents and SetGui all branch on the same m_HQMode, so a
 * new state has to be added to every switch that should render or prompt for it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

/// <summary>
/// Most overrides call their base version first, so the shared game-mode work runs before the
/// headquarters-specific work.
/// </summary>
public class GameModeHeadquarters : GameMode
{
    /// <summary>
    /// Each value is one step of the headquarters flow. Update runs the current value's case once
    /// per frame, and the draw methods use it to choose between drawing the city and drawing the
    /// comms room.
    /// </summary>
    private enum HeadQuartersMode
    {
        Loading,
        StartAutosaving_WaitForDevice,
        StartAutosaving,
        Autosaving,
        Outside_IntroDialogue,
        Outside,
        Outside_ConfirmContinue,
        Outside_OutroDialogue,
        Setup_Character,
        Buy_Items,
        TrialVersionErrorMessage,
        StartManualSaving_WaitForDevice,
        StartManualSaving,
        ManualSaving,
        ConfirmReturn,
        ConfirmGameCompletion
    }
    /// <summary>
    /// The order matters: the values 0, 1 and 2 drive wrap-around character switching in
    /// Setup_Character, and Count (3) is the modulus. The member names are also passed as strings
    /// to PopulationManager.GetCharacter and ActivateFromCharacter, so they must match the names
    /// registered in LoadContentThreaded.
    /// </summary>
    private enum SetupCharacters
    {
        Lina,
        Errick,
        Paul,
        Count
    }

    private TALDEVANMenu m_Menu;
    private FrontendCity m_City;
    private Mesh m_CommsRoom;
    /// <summary>
    /// Holds the pending storage-device selector call. It is assigned just before entering either
    /// WaitForDevice state, and those states poll IsCompleted on it.
    /// </summary>
    private IAsyncResult m_AsyncResult;
    private HeadQuartersMode m_HQMode;
    /// <summary>
    /// Game time at which m_HQMode last changed. Every transition restamps it, but only Autosaving
    /// and ManualSaving read it, to keep their message up for over two seconds.
    /// </summary>
    private float m_TimeModeStarted;
    /// <summary>
    /// The character whose camera views and upgrade list are shown in Setup_Character. It is reset
    /// to Lina whenever the interior is entered from the menu, because GoToInterior always starts
    /// on Lina's views.
    /// </summary>
    private SetupCharacters m_CurrentCharacter;
    /// <summary>
    /// The three view collections are built on the loading thread and stay null until
    /// LoadContentThreaded assigns them. Update touches them only after the content-loaded flag is
    /// set.
    /// </summary>
    private List<TweeningCameraView> m_ExteriorViews;
    private Dictionary<SetupCharacters, List<TweeningCameraView>> m_InteriorCharacterViews;
    private List<TweeningCameraView> m_ShopViews;

    /// <summary>
    /// Read and then cleared in the Loading state, so the profile-load branch runs only on the
    /// first arrival after the flag is raised.
    /// </summary>
    public static bool s_JustLoadedProfile = false;

    public GameModeHeadquarters()
    {
        m_City = new FrontendCity();
        m_CommsRoom = new Mesh(0.045f);

        // The labels are matched as exact strings in the Outside state and in the SetCurrentOption
        // calls, so renaming one here needs the same change in those places.
        m_Menu = new TALDEVANMenu();
        m_Menu.AddMenuOption("Continue Story");
        m_Menu.AddMenuOption("Manage Characters");
        m_Menu.AddMenuOption("Manage Inventory");
        m_Menu.AddMenuOption("Save Game");
        m_Menu.AddMenuOption("Return to Main Menu");

        // Initialise repeats these resets, so each visit to the mode starts again from Loading.
        m_HQMode = HeadQuartersMode.Loading;
        m_TimeModeStarted = 0f;
        m_AsyncResult = null;
    }
    /// <summary>
    /// Starts the threaded load and the loading screen, hides the menu and enters Loading. Update
    /// stays in that state until LoadContentThreaded calls SetContentLoaded(true).
    /// </summary>
    public override void Initialise(ContentManager content)
    {
        TALDEVANLogger.Log(LogType.Info, "Initialising GameModeHeadquarters");
        BaseInitialise(content);

        AudioManager.ClearAmbient();
        
        Floor.Visible = true;
        Skybox.Visible = true;

        // Cleared before the work item is queued, so Update cannot see a true value left from an
        // earlier visit while the new load is still running.
        SetContentLoaded(false);
        ThreadPool.QueueUserWorkItem(new WaitCallback(LoadContentThreaded));

        m_Menu.SetActive(false);
        StartLoadingScreen();

        m_HQMode = HeadQuartersMode.Loading;
        m_TimeModeStarted = Time.GetTime();
        m_AsyncResult = null;
    }
    public override void LoadContentThreaded(Object state)
    {
        // Pins this worker thread to hardware thread 4 through XNA's Xbox-only
        // SetProcessorAffinity.
        Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });

        Thread.Sleep(1);
        // Delays the start of loading by about half a second, on top of the 1 ms sleep above.
        Thread.Sleep(500); // HACK - just to be late to the party for once
        
        BaseLoadContentThreaded(state);

        // Stops camera focus checks and unloads the population, cover and vehicle managers from
        // the previous level before the headquarters characters are added below.
        Camera.StopFocusChecks();
        PopulationManager.UnloadLevel();
        CoverManager.UnloadLevel();
        VehicleManager.UnloadLevel();

        m_City.Load(s_ContentManager);
        
        // Three looping exterior views. ReturnToExterior starts on the last view in this list.
        m_ExteriorViews = new List<TweeningCameraView>();
        m_ExteriorViews.Add(new TweeningCameraView(-97.59f, 2.63f, 39.96f, -57.47f, 55f, 0));
        m_ExteriorViews.Add(new TweeningCameraView(-96.09f, 3.59f, 40.76f, -36.85f, 45.83f, 0));
        m_ExteriorViews.Add(new TweeningCameraView(-96.99f, 5.2f, 34.17f, -123.94f, 52.71f, 0));

        // Keyed by SetupCharacters so that the interior states can look up the current character's
        // views. Every value except Count gets an entry, so indexing with Count would throw
        // KeyNotFoundException.
        m_InteriorCharacterViews = new Dictionary<SetupCharacters, List<TweeningCameraView>>();

        List<TweeningCameraView> linaViews = new List<TweeningCameraView>();
        linaViews.Add(new TweeningCameraView(1.61f, 1.98f, 0.34f, -178.21f, -21.06f, 0));
        linaViews.Add(new TweeningCameraView(1.41f, 2.05f, 0.34f, -179.21f, -21.06f, 2));
        linaViews.Add(new TweeningCameraView(1.71f, 1.95f, 0.44f, -178.21f, -20.06f, -4));
        linaViews.Add(new TweeningCameraView(1.51f, 1.9f, 0.81f, -142.49f, -9.94f, 1));
        linaViews.Add(new TweeningCameraView(2.36f, 1.79f, -1.14f, 141.77f, -14.49f, 0));
        m_InteriorCharacterViews.Add(SetupCharacters.Lina, linaViews);

        List<TweeningCameraView> errickViews = new List<TweeningCameraView>();
        errickViews.Add(new TweeningCameraView(2.58f, 1.21f, -0.83f, 27.7f, -9.08f, 3));
        errickViews.Add(new TweeningCameraView(2.39f, 1.22f, -1.54f, 72.35f, -2.84f, 2));
        errickViews.Add(new TweeningCameraView(2.48f, 1.14f, -1.68f, 79.8f, 2.72f, -5));
        m_InteriorCharacterViews.Add(SetupCharacters.Errick, errickViews);

        List<TweeningCameraView> paulViews = new List<TweeningCameraView>();
        paulViews.Add(new TweeningCameraView(3.84f, 2.21f, 2.94f, 89.08f, -33.41f, 0));
        paulViews.Add(new TweeningCameraView(3.78f, 1.51f, 2.23f, 122.06f, 1.09f, -2));
        paulViews.Add(new TweeningCameraView(3.18f, 1.71f, 2.82f, 135.99f, 14.94f, 3));
        m_InteriorCharacterViews.Add(SetupCharacters.Paul, paulViews);

        // Views used while the shop is open, both from the menu and from the items switch in
        // Setup_Character.
        m_ShopViews = new List<TweeningCameraView>();
        m_ShopViews.Add(new TweeningCameraView(2.94f, 1.51f, -0.44f, -150.23f, -6.0f, -3));
        m_ShopViews.Add(new TweeningCameraView(3.29f, 1.5f, -0.48f, -165.95f, -8.16f, 2.5f));
        m_ShopViews.Add(new TweeningCameraView(2.94f, 1.45f, 1.26f, -68.31f, -1.67f, -1));

        // The comms room sits at the origin and stays hidden until GoToInterior shows it. The
        // character positions set there are in the same space.
        m_CommsRoom.Load(s_ContentManager, "HeadQuarters\\CommsRoomCutdown");
        m_CommsRoom.SetPosition(new Vector3(0, 0, 0));
        m_CommsRoom.Visible = false;

        // The first argument is the lookup name used by GetCharacter, and it must equal a
        // SetupCharacters member name for the interior states to find the character.
        PopulationManager.AddCharacter(new GridCharacterDef("Paul", "Paul", 0, new GridPosition(0, 0), Alliance.Player, false, false, 0));
        PopulationManager.AddCharacter(new GridCharacterDef("Lina", "BWom0002", 0, new GridPosition(0, 0), Alliance.Player, false, false, 0));
        PopulationManager.AddCharacter(new GridCharacterDef("Errick", "Trooper_Head", 0, new GridPosition(0, 0), Alliance.Player, false, false, 0));

        List<GridCharacter> characters = PopulationManager.GetAllCharacters();
        // The characters stay hidden while the city exterior is shown. GoToInterior reveals them.
        foreach (GridCharacter c in characters) { c.GetMesh().Visible = false; }

        // Set last, after every field that Update will touch has been assigned, because Update
        // leaves Loading on the first frame this flag reads true.
        SetContentLoaded(true);

        TALDEVANLogger.Log(LogType.Info, "GameModeHeadquarters load complete");
    }
    /// <summary>
    /// Unloads the two meshes this mode loaded itself. The characters were added to
    /// PopulationManager, and the next mode's load clears them in the same way LoadContentThreaded
    /// does here.
    /// </summary>
    public override void Deinitialise()
    {
        base.Deinitialise();

        m_CommsRoom.Unload();
        m_City.Unload();
    }
    /// <summary>
    /// True only in the two comms-room states. Every other state, including the save and dialogue
    /// states, counts as exterior.
    /// </summary>
    public virtual bool IsInInterior() 
    {
        if (m_HQMode == HeadQuartersMode.Setup_Character ||
            m_HQMode == HeadQuartersMode.Buy_Items)
            { return true; }
        return false;
    }

    /// <summary>
    /// Runs at most one transition per call. The purchase hint and the menu are then updated for
    /// whichever state results. The city is updated in each exterior state after Loading, and the
    /// comms room in the two interior states.
    /// </summary>
    public override void Update()
    {
        base.Update();

        switch (m_HQMode)
        {
            case HeadQuartersMode.Loading:
                {
                    // Until the pool thread finishes, nothing here runs and the view lists may
                    // still be null.
                    if (IsContentLoaded())
                    {
                        AudioManager.SetMusic("MovingOn");
                        m_CurrentCharacter = SetupCharacters.Lina;
                        // Sets up the exterior scene for the first time, including the camera
                        // views and hiding the characters.
                        ReturnToExterior();

                        // The branches are checked in order: a freshly loaded profile, then trial
                        // mode, then an already valid storage device, and last the device
                        // selector. Only the last two lead to an autosave.
                        if (s_JustLoadedProfile)
                        {
                            // The autosave stores HQ_PreConversation, so reloading that save
                            // replays the intro. The Save Game option stores HQ, so reloading that
                            // save opens the menu straight away.
                            if (Profile.GetCurrentProfile().m_SavePoint == SavePoint.HQ_PreConversation)
                            {
                                StartIntroDialogue();
                            }
                            else
                            {
                                // not scripted - bring up menu straight away
                                m_Menu.SetActive(true);
                                m_Menu.SetCurrentOption("Manage Characters");

                                m_HQMode = HeadQuartersMode.Outside;
                                m_TimeModeStarted = Time.GetTime();
                            }
                        }
                        else if (GuideWrapper.IsTrialMode())
                        {
                            // Trial mode skips autosaving entirely and goes straight to the intro.
                            StartIntroDialogue();
                        }
                        else if (Profile.IsCurrentStorageDeviceValid())
                        {
                            // StartAutosaving shows the message on the next frame.
                            m_HQMode = HeadQuartersMode.StartAutosaving;
                            m_TimeModeStarted = Time.GetTime();
                        }
                        else
                        {
                            // No valid device yet, so the system selector is opened asynchronously
                            // and then polled each frame in StartAutosaving_WaitForDevice.
                            m_AsyncResult = GuideWrapper.BeginShowStorageDeviceSelector();

                            m_HQMode = HeadQuartersMode.StartAutosaving_WaitForDevice;
                            m_TimeModeStarted = Time.GetTime();
                        }

                        // Cleared on every path out of Loading, so a later visit in the same
                        // session takes the trial, autosave or selector path instead.
                        s_JustLoadedProfile = false;
                        Fade.StartFadeIn(1.0f);
                    }
                    break;
                }
            case HeadQuartersMode.StartAutosaving_WaitForDevice:
                {
                    m_City.Update();

                    // m_AsyncResult is non-null here because both transitions into this state
                    // assign it first.
                    if (m_AsyncResult.IsCompleted)
                    {
                        StorageDevice d = GuideWrapper.EndShowStorageDeviceSelector(m_AsyncResult);
                        Profile.SetStorageDevice(d);

                        // If the chosen device is still not valid, the autosave is skipped and the
                        // intro starts anyway.
                        if (Profile.IsCurrentStorageDeviceValid())
                        {
                            m_HQMode = HeadQuartersMode.StartAutosaving;
                            m_TimeModeStarted = Time.GetTime();
                        }
                        else
                        {
                            StartIntroDialogue();
                        }
                    }
                    break;
                }
            case HeadQuartersMode.StartAutosaving:
                {
                    m_City.Update();
                    // Shows the message once and leaves the state in the same frame, so the timer
                    // in Autosaving starts from this point.
                    GuiManager.GetConfirmComponent().Show(Text.GetNewString("Autosaving, please wait..."), false, false);
                    m_HQMode = HeadQuartersMode.Autosaving;
                    m_TimeModeStarted = Time.GetTime();
                    break;
                }
            case HeadQuartersMode.Autosaving:
                {
                    m_City.Update();
                    // For example, if the state is entered at time 10.0, the save happens on the
                    // first frame after 12.0.
                    if (Time.GetTime() > m_TimeModeStarted + 2.0f) // time must be long enough to actually see the message!
                    {
                        // The save point is set before Profile.Save, so the stored profile records
                        // that the intro has not yet been played.
                        Profile.GetCurrentProfile().m_SavePoint = SavePoint.HQ_PreConversation;
                        Profile.Save();

                        GuiManager.GetConfirmComponent().Hide();
                        StartIntroDialogue();
                    }
                    break;
                }
            case HeadQuartersMode.Outside_IntroDialogue:
                {
                    m_City.Update();
                    // Waits for the conversation started by StartIntroDialogue to finish before
                    // showing the menu.
                    if (ConversationManager.IsIdle())
                    {
                        m_Menu.SetActive(true);
                        m_Menu.SetCurrentOption("Manage Characters");

                        m_HQMode = HeadQuartersMode.Outside;
                        m_TimeModeStarted = Time.GetTime();
                    }
                    break;
                }
            case HeadQuartersMode.Outside:
                {
                    m_City.Update();
                                        
                    // A selection can come either from the Select action or from the menu's own
                    // item-selected flag.
                    if (InputManager.WasActionJustPressed(InputManager.eAction.Select) || m_Menu.WasItemSelected())
                    {
                        TALDEVANString option = m_Menu.GetCurrentMenuOption();
                        if (option.Equals("Continue Story"))
                        {
                            // The menu is deactivated while the confirm box is open, and
                            // Outside_ConfirmContinue reactivates it on Cancel.
                            GuiManager.GetConfirmComponent().Show(Text.GetNewString("Leave headquarters and start next mission?"), true, true);
                            m_Menu.SetActive(false);
                            m_HQMode = HeadQuartersMode.Outside_ConfirmContinue;
                            m_TimeModeStarted = Time.GetTime();

                            AudioManager.PlaySoundEffect("UI_Confirm");
                        }
                        else if (option.Equals("Manage Characters"))
                        {
                            m_Menu.SetActive(false);
                            // m_HQMode is set before GoToInterior is called, because GoToInterior
                            // chooses the shop or character camera views from it.
                            m_HQMode = HeadQuartersMode.Setup_Character;
                            m_TimeModeStarted = Time.GetTime();
                            m_CurrentCharacter = SetupCharacters.Lina;

                            // Opens the upgrade list for Lina, matching the reset of
                            // m_CurrentCharacter above.
                            GuiManager.GetPurchaseComponent().ActivateFromCharacter("Lina");

                            GoToInterior();
                            Fade.StartFadeIn(4.0f);

                            AudioManager.PlaySoundEffect("UI_Confirm");
                        }
                        else if (option.Equals("Manage Inventory"))
                        {
                            m_Menu.SetActive(false);
                            m_HQMode = HeadQuartersMode.Buy_Items;
                            m_TimeModeStarted = Time.GetTime();
                            m_CurrentCharacter = SetupCharacters.Lina;

                            // The shop is opened with m_CurrentCharacter reset to Lina, so a later
                            // switch to characters starts on Lina's views.
                            GuiManager.GetPurchaseComponent().ActivateAsShop();

                            GoToInterior();
                            Fade.StartFadeIn(4.0f);

                            AudioManager.PlaySoundEffect("UI_Confirm");
                        }
                        else if (option.Equals("Save Game"))
                        {
                            // In trial mode the save is refused with a message, and the state
                            // returns to Outside on any response.
                            if (GuideWrapper.IsTrialMode())
                            {
                                m_Menu.SetActive(false);
                                GuiManager.GetConfirmComponent().Show("Saving your game is only available " +
                                                                      "in the full version of Miasma.", 
                                                                      true, false);
                                m_HQMode = HeadQuartersMode.TrialVersionErrorMessage;
                                m_TimeModeStarted = Time.GetTime();
                            }
                            else if (Profile.IsCurrentStorageDeviceValid())
                            {
                                m_Menu.SetActive(false);
                                m_HQMode = HeadQuartersMode.StartManualSaving;
                                m_TimeModeStarted = Time.GetTime();
                            }
                            else
                            {
                                // Same selector flow as the autosave path, but it leads to
                                // StartManualSaving_WaitForDevice and back to the menu on failure.
                                m_AsyncResult = GuideWrapper.BeginShowStorageDeviceSelector();
                                m_Menu.SetActive(false);
                                m_HQMode = HeadQuartersMode.StartManualSaving_WaitForDevice;
                                m_TimeModeStarted = Time.GetTime();
                            }

                            AudioManager.PlaySoundEffect("UI_Confirm");
                        }
                        else if (option.Equals("Return to Main Menu"))
                        {
                            // m_HQMode stays at Outside. From here the game-mode manager takes
                            // over.
                            GameModeManager.SetCurrentMode(GameModeManager.s_FrontendMode);
                            AudioManager.PlaySoundEffect("UI_Confirm");
                        }
                    }
                    break;
                }
            case HeadQuartersMode.Outside_ConfirmContinue:
                {
                    m_City.Update();

                    // A None response matches neither branch, so the state polls again on the next
                    // frame.
                    if (GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Confirm)
                    {
                        StartOutroDialogue();
                        AudioManager.PlaySoundEffect("UI_Confirm");
                    }
                    else if (GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Cancel)
                    {
                        m_Menu.SetActive(true);
                        m_HQMode = HeadQuartersMode.Outside;
                        m_TimeModeStarted = Time.GetTime();

                        AudioManager.PlaySoundEffect("UI_Cancel");
                    }
                    break;
                }
            case HeadQuartersMode.Outside_OutroDialogue:
                {
                    m_City.Update();

                    if (ConversationManager.IsIdle())
                    {
                        // Switches to the play mode only once the outro conversation, if one
                        // started, has finished.
                        GameModeManager.SetCurrentMode (GameModeManager.s_PlayGameMode);
                    }
                    break;
                }
            case HeadQuartersMode.Setup_Character:
                {
                    m_CommsRoom.Update();

                    // The enum name is also the population name. For example, Errick becomes
                    // GetCharacter("Errick").
                    string name = m_CurrentCharacter.ToString();
                    GridCharacter c = PopulationManager.GetCharacter(name);
                    Vector3 sphereCentre = c.GetMesh().GetTransformedBoundingSphere().Center;
                    // The depth-of-field focus follows the distance from the camera to the centre
                    // of the character's bounding sphere. For example, a camera 2 units away
                    // focuses at 2.
                    float focusDistance = (CameraManager.GetCurrentCamera().GetPosition() - sphereCentre).Length();
                    float nearWeight = 1f, farWeight = 0.95f;
                    GraphicsManager.GetDoFComponent().SetDoFParameters(focusDistance, nearWeight, farWeight);

                    bool switchChar = false;
                    bool switchToItems = false;
                    // While the purchase component is confirming a purchase, none of the inputs
                    // below are handled in this state.
                    if (!GuiManager.GetPurchaseComponent().IsConfirmingPurchase())
                    {
                        if (InputManager.WasActionJustPressed(InputManager.eAction.Select) || GuiManager.GetPurchaseComponent().WasItemSelected())
                        {
                            // Plays the confirm sound if the purchase goes through and the cancel
                            // sound if it does not.
                            if (GuiManager.GetPurchaseComponent().TryBuyCurrentItem())
                            {
                                AudioManager.PlaySoundEffect("UI_Confirm");
                            }
                            else
                            {
                                AudioManager.PlaySoundEffect("UI_Cancel");
                            }
                        }
                        else if (InputManager.WasActionJustPressed(InputManager.eAction.Cancel))
                        {
                            // Leaves the interior directly for the menu, restoring the exterior
                            // scene, lighting and depth of field through ReturnToExterior.
                            GuiManager.GetPurchaseComponent().CloseImmediately();
                            m_Menu.SetActive(true);
                            m_HQMode = HeadQuartersMode.Outside;
                            m_TimeModeStarted = Time.GetTime();

                            ReturnToExterior();
                            AudioManager.PlaySoundEffect("UI_Cancel");
                        }
                        else if (InputManager.WasActionJustPressed(InputManager.eAction.SwitchHeadQuartersCharacterLeft))
                        {
                            // Steps left with wrap-around. Lina (0) goes to Paul (2), and
                            // otherwise the value is decremented, so Paul goes to Errick and
                            // Errick goes to Lina.
                            if (m_CurrentCharacter == SetupCharacters.Lina) { m_CurrentCharacter = SetupCharacters.Paul; }
                            else { m_CurrentCharacter--; }

                            switchChar = true;
                            AudioManager.PlaySoundEffect("UI_Move");
                        }
                        else if (InputManager.WasActionJustPressed(InputManager.eAction.SwitchHeadQuartersCharacterRight))
                        {
                            // Steps right with wrap-around. For example, Paul (2) gives (2 + 1) %
                            // 3 = 0, which is Lina.
                            m_CurrentCharacter = (SetupCharacters)(((int)m_CurrentCharacter + 1) % (int)SetupCharacters.Count);

                            switchChar = true;
                            AudioManager.PlaySoundEffect("UI_Move");
                        }
                        else if (InputManager.WasActionJustPressed(InputManager.eAction.SwitchHeadQuartersModeToItems))
                        {
                            switchToItems = true;
                            AudioManager.PlaySoundEffect("UI_Confirm");
                        }
                    }
                    // Both kinds of switch rebuild the camera loop the same way and differ only in
                    // the view list and the purchase component mode.
                    if (switchChar || switchToItems)
                    {
                        TweeningCamera cam = CameraManager.s_TweeningCamera;
                        List<TweeningCameraView> camViews = m_InteriorCharacterViews[m_CurrentCharacter];

                        cam.ClearViews();
                        // Uses the new character's views when switching characters, and the shop
                        // views when moving to items.
                        cam.AddCameraViews(switchChar ? camViews : m_ShopViews);
                        // Unlike GoToInterior, which starts on a fixed last view, this starts the
                        // new loop from wherever the camera is now.
                        cam.SetStartViewToCurrent();
                        cam.SetLoop(true);
                        cam.SetMinMaxTweenTime(8f, 30f);
                        // Passes 1.5 for the next tween, alongside the 8 to 30 range set just
                        // above.
                        cam.SetNextTweenTimeOnly(1.5f);

                        if (switchToItems)
                        {
                            m_HQMode = HeadQuartersMode.Buy_Items;
                            m_TimeModeStarted = Time.GetTime();

                            GuiManager.GetPurchaseComponent().ActivateAsShop();
                        }
                        else
                        {
                            // Reopens the upgrade list for the newly selected character. The name
                            // again comes from the enum member.
                            GuiManager.GetPurchaseComponent().ActivateFromCharacter(m_CurrentCharacter.ToString());
                        }
                    }
                    break;
                }
            case HeadQuartersMode.Buy_Items:
                {
                    m_CommsRoom.Update();

                    // Uses a fixed focus distance of 1, instead of the per-character distance
                    // computed in Setup_Character.
                    float focusDistance = 1f, nearWeight = 1f, farWeight = 0.95f;
                    GraphicsManager.GetDoFComponent().SetDoFParameters(focusDistance, nearWeight, farWeight);
                    
                    // Input is ignored while a purchase is being confirmed, the same as in
                    // Setup_Character.
                    if (!GuiManager.GetPurchaseComponent().IsConfirmingPurchase())
                    {
                        if (InputManager.WasActionJustPressed(InputManager.eAction.Select) || GuiManager.GetPurchaseComponent().WasItemSelected())
                        {
                            if (GuiManager.GetPurchaseComponent().TryBuyCurrentItem())
	                        {
		                        AudioManager.PlaySoundEffect("UI_Confirm");
	                        }
                            else
                            {
                                AudioManager.PlaySoundEffect("UI_Cancel");
                            }
                        }
                        else if (InputManager.WasActionJustPressed(InputManager.eAction.Cancel))
                        {
                            GuiManager.GetPurchaseComponent().CloseImmediately();
                            m_Menu.SetActive(true);
                            m_HQMode = HeadQuartersMode.Outside;
                            m_TimeModeStarted = Time.GetTime();

                            ReturnToExterior();
                            AudioManager.PlaySoundEffect("UI_Cancel");
                        }
                        else if (InputManager.WasActionJustPressed(InputManager.eAction.SwitchHeadQuartersModeToCharacters))
                        {
                            // Returns to the views of m_CurrentCharacter. This keeps the last
                            // selected character, or Lina if the shop was entered from the menu.
                            TweeningCamera cam = CameraManager.s_TweeningCamera;
                            List<TweeningCameraView> camViews = m_InteriorCharacterViews[m_CurrentCharacter];

                            cam.ClearViews();
                            cam.AddCameraViews(camViews);
                            cam.SetStartViewToCurrent();
                            cam.SetLoop(true);
                            cam.SetMinMaxTweenTime(8f, 30f);
                            cam.SetNextTweenTimeOnly(1.5f);

                            m_HQMode = HeadQuartersMode.Setup_Character;
                            m_TimeModeStarted = Time.GetTime();

                            GuiManager.GetPurchaseComponent().ActivateFromCharacter(m_CurrentCharacter.ToString());
                            AudioManager.PlaySoundEffect("UI_Confirm");
                        }
                    }
                    break;
                }
            case HeadQuartersMode.TrialVersionErrorMessage:
                {
                    m_City.Update();

                    // Any response other than None closes the trial message and returns to the
                    // menu.
                    if (GuiManager.GetConfirmComponent().GetResponse() != ConfirmComponent.Response.None)
                    {
                        m_HQMode = HeadQuartersMode.Outside;
                        m_TimeModeStarted = Time.GetTime();

                        m_Menu.SetActive(true);
                        AudioManager.PlaySoundEffect("UI_Confirm");
                    }
                    break;
                }
            case HeadQuartersMode.StartManualSaving_WaitForDevice:
                {
                    m_City.Update();

                    // m_AsyncResult was assigned when the Save Game option opened the selector.
                    if (m_AsyncResult.IsCompleted)
                    {
                        StorageDevice d = GuideWrapper.EndShowStorageDeviceSelector(m_AsyncResult);
                        Profile.SetStorageDevice(d);

                        if (Profile.IsCurrentStorageDeviceValid())
                        {
                            m_HQMode = HeadQuartersMode.StartManualSaving;
                            m_TimeModeStarted = Time.GetTime();
                        }
                        else
                        {
                            // Without a valid device the save is abandoned and the menu comes
                            // back, with no message shown.
                            m_Menu.SetActive(true);
                            m_HQMode = HeadQuartersMode.Outside;
                            m_TimeModeStarted = Time.GetTime();
                        }
                    }
                    break;
                }
            case HeadQuartersMode.StartManualSaving:
                {
                    m_City.Update();
                    // Shown once; the timer in ManualSaving starts from this transition.
                    GuiManager.GetConfirmComponent().Show(Text.GetNewString("Saving, please wait..."), false, false);

                    m_HQMode = HeadQuartersMode.ManualSaving;
                    m_TimeModeStarted = Time.GetTime();
                    break;
                }
            case HeadQuartersMode.ManualSaving:
                {
                    m_City.Update();
                    // Same two-second hold as Autosaving. For example, entering at 30.0 saves on
                    // the first frame after 32.0.
                    if (Time.GetTime() > m_TimeModeStarted + 2.0f) // time must be long enough to read the message!
                    {
                        // The HQ save point makes a later load of this profile open the menu
                        // directly, without the intro or an autosave.
                        Profile.GetCurrentProfile().m_SavePoint = SavePoint.HQ;
                        Profile.Save();

                        GuiManager.GetConfirmComponent().Hide();

                        m_Menu.SetActive(true);
                        m_HQMode = HeadQuartersMode.Outside;
                        m_TimeModeStarted = Time.GetTime();
                    }
                    break;
                }
            case HeadQuartersMode.ConfirmGameCompletion:
                {
                    m_City.Update();
                    // Only a Confirm response leaves this state. Any other response keeps it
                    // waiting.
                    if (GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Confirm)
                    {
                        AudioManager.PlaySoundEffect("UI_Confirm");

                        m_Menu.SetActive(true);
                        m_Menu.SetCurrentOption("Manage Characters");

                        m_HQMode = HeadQuartersMode.Outside;
                        m_TimeModeStarted = Time.GetTime();
                    }
                    break;
                }
        }

        // purchase hints are only shown while the menu or purchase screens are active
        switch (m_HQMode)
        {
            // The purchase hint is enabled in exactly these three states and disabled in every
            // other state, including Loading.
            case HeadQuartersMode.Outside:
            case HeadQuartersMode.Setup_Character:
            case HeadQuartersMode.Buy_Items:
                    GuiManager.GetPurchaseHintComponent().SetEnabled(true);
                    break;
            default:
                    GuiManager.GetPurchaseHintComponent().SetEnabled(false);
                    break;
        }

        // Runs every frame, even while the menu is inactive.
        m_Menu.Update();
    }

    /// <summary>
    /// Decides what follows loading or autosaving. Past the last level it shows a completion
    /// notice. Otherwise it plays the level's intro conversation if one exists, and if none exists
    /// it opens the menu.
    /// </summary>
    public virtual void StartIntroDialogue()
    {
        // For example, with GetLevelDataIndex at NUM_LEVELS + 1, the notice is shown and no
        // conversation is looked up.
        if (Profile.GetCurrentProfile().GetLevelDataIndex() > Profile.NUM_LEVELS)
        {
            // ConfirmGameCompletion waits for Confirm on this box, then opens the menu.
            GuiManager.GetConfirmComponent().Show(Text.GetNewString("You have completed the main story.  If you continue from here, " +
                                                                    "you will start the game again, but keep all your upgrades and items." +
                                                                    "  Further upgrades can still be purchased, and your team can be used " +
                                                                    "in survival mode."),
                                                  true, false);
            m_HQMode = HeadQuartersMode.ConfirmGameCompletion;
            m_TimeModeStarted = Time.GetTime();
            return;
        }

        // The conversation key is built from the decision-independent level index, not the index
        // checked above.
        int levelIndex = Profile.GetCurrentProfile().GetLevelDataIndexDecisionIndependent();
        string hqIntro = string.Format("HQIntroLevel{0}", levelIndex);

        // Only indices of 5 and above get the plot-point variant. For example, index 6 with
        // SisterFirst gives "HQIntroLevel6_SisterFirst", while index 3 gives "HQIntroLevel3"
        // whatever the plot points are.
        if (levelIndex >= 5 && Profile.GetCurrentProfile().HasPlotPoint("SisterFirst"))
        {
            hqIntro += "_SisterFirst";
        }

        // If no conversation with that key exists, the intro is skipped and the menu opens with
        // Manage Characters highlighted.
        if (ConversationManager.DoesConversationExist(hqIntro))
        {
            ConversationManager.StartConversation(hqIntro);
            m_HQMode = HeadQuartersMode.Outside_IntroDialogue;
            m_TimeModeStarted = Time.GetTime();
        }
        else
        {
            m_Menu.SetActive(true);
            m_Menu.SetCurrentOption("Manage Characters");

            m_HQMode = HeadQuartersMode.Outside;
            m_TimeModeStarted = Time.GetTime();
        }
    }

    /// <summary>
    /// Builds the outro key the same way StartIntroDialogue builds the intro key. For example,
    /// index 5 with SisterFirst gives "HQOutroLevel5_SisterFirst".
    /// </summary>
    public virtual void StartOutroDialogue()
    {
        int levelIndex = Profile.GetCurrentProfile().GetLevelDataIndexDecisionIndependent();
        string hqOutro = string.Format("HQOutroLevel{0}", levelIndex);

        if (levelIndex >= 5 && Profile.GetCurrentProfile().HasPlotPoint("SisterFirst"))
        {
            hqOutro += "_SisterFirst";
        }

        if (ConversationManager.DoesConversationExist(hqOutro))
        {
            ConversationManager.StartConversation(hqOutro);
        }

        // Enters Outside_OutroDialogue whether or not a conversation started. That state switches
        // to the play mode once ConversationManager reports idle.
        m_HQMode = HeadQuartersMode.Outside_OutroDialogue;
        m_TimeModeStarted = Time.GetTime();
    }

    /// <summary>
    /// Callers must set m_HQMode first, because the camera view set below is chosen from it.
    /// </summary>
    public virtual void GoToInterior()
    {
        // turn civilians off and weapons on
        m_City.SetVisible(false);
        Floor.Visible = false;
        m_CommsRoom.Visible = true;

        // All characters are shown and given their weapons before the three named ones are posed.
        List<GridCharacter> characters = PopulationManager.GetAllCharacters();
        foreach (GridCharacter c in characters) 
        { 
            c.GetMesh().Visible = true;
            c.TakeWeapon();
        }

        // interior setup
        GridCharacter ch0 = PopulationManager.GetCharacter("Lina"); 
        // These lookups use the names registered in LoadContentThreaded.
        GridCharacter ch1 = PopulationManager.GetCharacter("Errick"); 
        GridCharacter ch2 = PopulationManager.GetCharacter("Paul");

        // Each character gets its own looping animation clip for the comms room.
        ch0.GetSkinnedMesh().StartClip("useconsole", true);
        ch1.GetSkinnedMesh().StartClip("crouchidle", true);
        ch2.GetSkinnedMesh().StartClip("lean", true);

        // Positions are in comms room space, with the room placed at the origin in
        // LoadContentThreaded. Each character is then turned by its own Y rotation.
        ch0.GetSkinnedMesh().SetPosition(new Vector3(2.0f, 0.3f, 1f));
        ch1.GetSkinnedMesh().SetPosition(new Vector3(1.6f, 0.3f, -1.7f));
        ch2.GetSkinnedMesh().SetPosition(new Vector3(3f, 0.3f, 3.6f));

        ch0.GetSkinnedMesh().SetRotationYDegrees(270f);
        ch1.GetSkinnedMesh().SetRotationYDegrees(90f);
        ch2.GetSkinnedMesh().SetRotationYDegrees(180f);

        // Interior lighting replaces the defaults. ReturnToExterior restores them with
        // Lighting.RestoreDefaultLighting.
        Lighting.SetLight1Direction(new Vector3(1.3f, -0.699f, 8.4f));
        Lighting.SetLight1Colour(new Vector3(0.95f, 0.85f, 0.75f));
        Lighting.SetLight2Direction(new Vector3(-1, -4, -5));
        Lighting.SetLight2Colour(new Vector3(0.93f, 0.83f, 0.86f));

        Lighting.SetAmbientColour(0.26f);

        // camera setup
        TweeningCamera cam = CameraManager.s_TweeningCamera;
        // Clears the exterior views before the interior ones are added, so the loop contains only
        // one set.
        cam.ClearViews();

        // Buy_Items uses the shop views. Any other state starts on Lina's views, which is why both
        // menu branches reset m_CurrentCharacter to Lina before calling here.
        if (m_HQMode == HeadQuartersMode.Buy_Items)
        {
            cam.AddCameraViews(m_ShopViews);
            // The loop starts on the last view in the list.
            cam.SetStartView(m_ShopViews[m_ShopViews.Count - 1]);
        }
        else
        {
            List<TweeningCameraView> camViews = m_InteriorCharacterViews[SetupCharacters.Lina];
            cam.AddCameraViews(camViews);
            cam.SetStartView(camViews[camViews.Count - 1]);
        }

        cam.SetLoop(true);
        cam.SetMinMaxTweenTime(8f, 30f);
    }

    /// <summary>
    /// Reverses GoToInterior for the camera, city, floor, comms room and character visibility. It
    /// is also called once when loading completes, which sets up the first exterior view.
    /// </summary>
    public virtual void ReturnToExterior()
    {
        TweeningCamera cam = CameraManager.s_TweeningCamera;
        cam.ClearViews();
        // The exterior views loop between 8 and 30, starting from the last view in the list.
        cam.AddCameraViews(m_ExteriorViews);
        cam.SetLoop(true);
        cam.SetMinMaxTweenTime(8f, 30f);
        cam.SetStartView(m_ExteriorViews[m_ExteriorViews.Count - 1]);

        m_City.SetVisible(true);
        Floor.Visible = true;
        m_CommsRoom.Visible = false;

        // Hides every character so that none of them show in the city exterior.
        List<GridCharacter> characters = PopulationManager.GetAllCharacters();
        foreach (GridCharacter c in characters) 
        { 
            c.GetMesh().Visible = false;
        }

        // standard dof and lighting
        GraphicsManager.GetDoFComponent().SetDoFParameters(10f, 10f, 0.65f);
        // Removes the interior lights set by GoToInterior.
        Lighting.RestoreDefaultLighting();

        // Every return to the exterior fades in over 4.0, including the return from the interiors.
        Fade.StartFadeIn(4.0f);
    }
    /// <summary>
    /// Draws the city in each exterior state and the comms room in the interior states, then the
    /// menu. It ends by rebuilding the button prompts through SetGui.
    /// </summary>
    public override void Draw()
    {
        base.Draw();

        // Loading and ConfirmReturn match no case, so in those states only the base draw and the
        // menu run.
        switch (m_HQMode)
        {
            case HeadQuartersMode.StartAutosaving_WaitForDevice:
            case HeadQuartersMode.StartAutosaving:
            case HeadQuartersMode.Autosaving:
            case HeadQuartersMode.Outside_IntroDialogue:
            case HeadQuartersMode.Outside_ConfirmContinue:
            case HeadQuartersMode.Outside_OutroDialogue:
            case HeadQuartersMode.TrialVersionErrorMessage:
            case HeadQuartersMode.StartManualSaving_WaitForDevice:
            case HeadQuartersMode.StartManualSaving:
            case HeadQuartersMode.ManualSaving:
            case HeadQuartersMode.ConfirmGameCompletion:
                m_City.DrawOpaque();
                break;
            // Only the Outside state adds the red "HQ" title, drawn at screen position (100, 150).
            case HeadQuartersMode.Outside:
                {
                    m_City.DrawOpaque();

                    Color c = new Color(240, 50, 50);
                    float x = 100, y = 150;
                    Text.AddShadowText(Text.GetNewString("HQ"), x, y, Text.FontType.GAME_TITLE, c);
                    break;
                }
            case HeadQuartersMode.Setup_Character:
            case HeadQuartersMode.Buy_Items:
                m_CommsRoom.DrawOpaque();
                break;
        }

        m_Menu.Draw();
        SetGui();
    }

    /// <summary>
    /// Rebuilt from scratch on every call. All prompts, stats targets and the action arrow are
    /// cleared, then button prompts are added for the current state only.
    /// </summary>
    public void SetGui()
    {
        PromptComponent promptComponent = GuiManager.GetPromptComponent();
        PlayerStatsComponent playerStatsComponent = GuiManager.GetPlayerStatsComponent();
        ActionArrowComponent actionArrowComponent = GuiManager.GetActionArrowComponent();
        
        promptComponent.ClearAllPrompts();
        playerStatsComponent.ClearAllTargets();
        actionArrowComponent.ClearArrow();

        switch (m_HQMode)
        {
            case HeadQuartersMode.Outside_IntroDialogue:
            case HeadQuartersMode.Outside_OutroDialogue:
                // During dialogue, the Continue prompt appears only while the dialogue component
                // is waiting for input.
                if (GuiManager.GetDialogueComponent().IsWaitingForInput())
                {
                    promptComponent.SetPrompt("A", "Continue");
                }
                break;
            case HeadQuartersMode.Outside:
                promptComponent.SetPrompt("A", "Select");
                break;
            // Lists the buttons for the Setup_Character inputs: buy, leave, switch to items, and
            // switch character left or right.
            case HeadQuartersMode.Setup_Character:
                promptComponent.SetPrompt("A", "Upgrade");
                promptComponent.SetPrompt("B", "Return");
                promptComponent.SetPrompt("X", "Items");
                promptComponent.SetPrompt("LB", "Switch Left");
                promptComponent.SetPrompt("RB", "Switch Right");
                break;
            // Buy_Items has no switch prompts because switching characters is only possible in
            // Setup_Character.
            case HeadQuartersMode.Buy_Items:
                promptComponent.SetPrompt("A", "Purchase");
                promptComponent.SetPrompt("B", "Return");
                promptComponent.SetPrompt("X", "Characters");
                break;
        }
    }

    /// <summary>
    /// Splits states between the city and the comms room in the same way as Draw, except that
    /// Outside is grouped with the other exterior states here. Loading matches no case.
    /// </summary>
    public override void DrawTransparent()
    {
        base.DrawTransparent();

        switch (m_HQMode)
        {
            case HeadQuartersMode.StartAutosaving_WaitForDevice:
            case HeadQuartersMode.StartAutosaving:
            case HeadQuartersMode.Autosaving:
            case HeadQuartersMode.Outside_IntroDialogue:
            case HeadQuartersMode.Outside:
            case HeadQuartersMode.Outside_ConfirmContinue:
            case HeadQuartersMode.Outside_OutroDialogue:
            case HeadQuartersMode.TrialVersionErrorMessage:
            case HeadQuartersMode.StartManualSaving_WaitForDevice:
            case HeadQuartersMode.StartManualSaving:
            case HeadQuartersMode.ManualSaving:
            case HeadQuartersMode.ConfirmGameCompletion:
                m_City.DrawTransparent();
                break;
            case HeadQuartersMode.Setup_Character:
                m_CommsRoom.DrawTransparent();
                break;
            case HeadQuartersMode.Buy_Items:
            case HeadQuartersMode.ConfirmReturn:
                m_CommsRoom.DrawTransparent();
                break;
        }
    }
    /// <summary>
    /// Shadow pass with the same city and comms room split as DrawTransparent. Loading casts no
    /// headquarters shadows.
    /// </summary>
    public override void DrawShadows()
    {
        base.DrawShadows();

        switch (m_HQMode)
        {
            case HeadQuartersMode.StartAutosaving_WaitForDevice:
            case HeadQuartersMode.StartAutosaving:
            case HeadQuartersMode.Autosaving:
            case HeadQuartersMode.Outside_IntroDialogue:
            case HeadQuartersMode.Outside:
            case HeadQuartersMode.Outside_ConfirmContinue:
            case HeadQuartersMode.Outside_OutroDialogue:
            case HeadQuartersMode.TrialVersionErrorMessage:
            case HeadQuartersMode.StartManualSaving_WaitForDevice:
            case HeadQuartersMode.StartManualSaving:
            case HeadQuartersMode.ManualSaving:
            case HeadQuartersMode.ConfirmGameCompletion:
                m_City.DrawShadows();
                break;
            case HeadQuartersMode.Setup_Character:
                m_CommsRoom.DrawShadow();
                break;
            case HeadQuartersMode.Buy_Items:
            case HeadQuartersMode.ConfirmReturn:
                m_CommsRoom.DrawShadow();
                break;
        }
    }
    /// <summary>
    /// Returns the extents of whichever scene is visible: the city buildings outside and the comms
    /// room inside. Loading and ConfirmReturn get an empty default BoundingBox.
    /// </summary>
    public override BoundingBox GetMeshExtents()
    {
        switch (m_HQMode)
        {
            case HeadQuartersMode.StartAutosaving_WaitForDevice:
            case HeadQuartersMode.StartAutosaving:
            case HeadQuartersMode.Autosaving:
            case HeadQuartersMode.Outside_IntroDialogue:
            case HeadQuartersMode.Outside:
            case HeadQuartersMode.Outside_ConfirmContinue:
            case HeadQuartersMode.Outside_OutroDialogue:
            case HeadQuartersMode.TrialVersionErrorMessage:
            case HeadQuartersMode.StartManualSaving_WaitForDevice:
            case HeadQuartersMode.StartManualSaving:
            case HeadQuartersMode.ManualSaving:
            case HeadQuartersMode.ConfirmGameCompletion:
                return m_City.GetBuildingsMeshExtents();
            case HeadQuartersMode.Setup_Character:
            case HeadQuartersMode.Buy_Items:
                return m_CommsRoom.GetTransformedBoundingBox();
            default:
                return new BoundingBox();
        }
    }
    /// <summary>
    /// True only until the first Update after the threaded load finishes, because that Update
    /// always leaves Loading.
    /// </summary>
    public override bool IsLoading()
    {
        return (m_HQMode == HeadQuartersMode.Loading);
    }
}
