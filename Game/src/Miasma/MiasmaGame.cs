#define BETA_QA_CODE

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;


namespace Miasma
{
    public class MiasmaGame : Game
    {
        public Highscores2.Storage m_HighscoresStorage;
        public Highscores2.Network m_HighscoresNetwork;

        public static MiasmaGame s_Instance;

        DebugBool m_PrintFPS = new DebugBool("Graphics/PrintFPS", false);

        FrameRateCounter m_UpdateRate = new FrameRateCounter(30);
        FrameRateCounter m_RenderRate = new FrameRateCounter(30);
        
        public MiasmaGame()
        {
           	TALDEVANLogger.Log(LogType.Info, "Started game creation");

            Content.RootDirectory = "Content";

            TargetElapsedTime = new TimeSpan(333333);

            GraphicsManager.Create(this);
            Lighting.Init();
            InputManager.Init();
            AudioManager.Init();

            MiasmaGame.s_Instance = this;

            // Create Xbox Live Aspects
            Components.Add(new GamerServicesComponent(this));

	        TALDEVANLogger.Log(LogType.Info, "Finished game creation");
        }

        protected override void Initialize()
        {
	        TALDEVANLogger.Log(LogType.Info, "Starting game initialisation");

            Profiler.Init();
            RandomNG.Init();
            GraphicsManager.Init();
            Debug.Init();
            
            CameraManager.Init();
            CameraManager.SetCurrentCamera(CameraManager.s_GridCamera);
            
            CharacterTypes.LoadTypes();
            CoverTypes.LoadTypes();
            VehicleTypes.LoadTypes();
            
           	GuiManager.Init();
           	GameModeManager.Init();
           	SFXManager.Init();
           	VibrationManager.Init();

			// call highscore
			m_HighscoresStorage = Highscores2.Storage.Attach(this, true);
			m_HighscoresNetwork = Highscores2.Network.Attach(this);

            Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
			
            base.Initialize();

            TALDEVANLogger.Log(LogType.Info, "Finished game initialisation");
        }


        protected override void LoadContent()
        {
            // Call audiomanager to prevent silence at start
            AudioManager.Update();

            GraphicsManager.SetContentManager(Content);

            // Intialise graphics
            EffectManager.Init(Content);

            // Generic geometry
            Primitives.Init(Content);

            // 2D Primatives
            Primitives2D.Init(Content);

            // Create our grid
            Grid.Init();
            AStarGridSearch.Init();

            Skybox.Init(Content);
            Floor.Init(Content);
            Cover.SetContentManager(Content);
            Portraits.Init(Content);
            Text.Init(Content);
            
            GuiManager.LoadContent(Content);

            PopulationManager.Init(Content);
            CoverManager.Init(Content);
            VehicleManager.Init(Content);
            BulletManager.Init(Content);
            ConversationManager.Init(Content);
            
            GameModeManager.SetContentManager(Content);
            GameModeManager.SetCurrentMode(GameModeManager.s_FrontendMode);
            
            Profile.Init();

            System.GC.Collect();
        }


        protected override void UnloadContent()
        {

        }


        protected override void Update(GameTime gameTime)
        {
            try
            {
                Profiler.Update();
                Profiler.Start("GameUpdate");

                Time.SetGameTime(gameTime);
                Time.Update();

                m_UpdateRate.Update();

                // Input first, so debug menu works
                InputManager.Update();

                // Do loading update here
                if (GameModeManager.GetCurrentMode() != null && GameModeManager.GetCurrentMode().IsLoading())
                {
                    GameModeManager.Update();

                    // Only components which can cope with being updated during load state
                    AudioManager.Update();
                    Fade.Update();

                    // XNA - Update non-drawable (and non-gui?) components after everything else
                    base.Update(gameTime);

                    Profiler.End();
                    return;
                }

                // Update camera, so mouse picking works in GameModes
                CameraManager.Update();

                GameModeManager.Update();

                // Make sure not to update anything below if Game mode has finished on update
                if (GameModeManager.GetCurrentMode().IsLoading())
                {
                    // Only components which can cope with being updated during load state
                    AudioManager.Update();
                    Fade.Update();

                    // XNA - Update non-drawable (and non-gui?) components after everything else
                    base.Update(gameTime);

                    Profiler.End();
                    return;
                }

                // --- From here on, the game mode is active ---                

                // Managers
                CoverManager.Update();
                PopulationManager.Update();
                VehicleManager.Update();
                BulletManager.Update();
                ConversationManager.Update();

                
                // Debug menu
                Debug.Update();
                
                // GUI Manager
                GuiManager.Update();
                
                // General screen effects
                Fade.Update();
                
                // Graphics manager
                GraphicsManager.Update();
                
                // Audio manager
                AudioManager.Update();
                
                // VFX
                SFXManager.Update();
            
                // Controller Vibration
                VibrationManager.Update();
    
            	// XNA - Update non-drawable (and non-gui?) components after everything else
            	Profiler.Start("UpdateComponents");
                base.Update(gameTime);
                Profiler.End();
            
                Profiler.End();
            }
#if BETA_QA_CODE
            catch (Exception e)
            {
                TALDEVANLogger.Log(LogType.Error, "Caught update exception " + e.ToString());
            }
#endif
        }

        protected override void Draw(GameTime gameTime)
        {
            try
            {
                Profiler.Start("GameDraw");

                m_RenderRate.Update();


                GraphicsManager.StartFrame();

                // Do loading draw here
                if (GameModeManager.GetCurrentMode() != null && GameModeManager.GetCurrentMode().IsLoading())
                {
                    lock (GameMode.s_LoadingLock)
                    {
	                    GraphicsManager.StartColourAndDepth();
                        // Just draw loading screen
                        GameModeManager.GetCurrentMode().DrawLoadingScreen();
	                    GraphicsManager.EndColourAndDepth();

                        // XNA - Drawables are stored in components, call to draw them
                        base.Draw(gameTime);

                        // Immediate mode debug primatives
                        Debug.Draw2D();

                        // GUI stuff
                        Fade.Draw();
                        Primitives2D.Draw();
                        Text.Draw();

                        GraphicsManager.EndFrame();
                    }

                    // Let managed thread continue on single core
                    System.Threading.Thread.Sleep(1);

                    Profiler.End();
                    return;
                }


                // Draw shadows/depth [Render to Shadow Map]
                Profiler.Start("DrawShadows");
                GraphicsManager.StartShadows();

                PopulationManager.DrawShadows();
                CoverManager.DrawShadows();
                VehicleManager.DrawShadows();
                GameModeManager.DrawShadows();

                GraphicsManager.EndShadows();
                Profiler.End();

                
                // Draw grid [Render to Screen]
                Profiler.Start("DrawColourAndDepth");
                GraphicsManager.StartColourAndDepth();

                PopulationManager.DrawOpaque();
                CoverManager.DrawOpaque();
                VehicleManager.DrawOpaque();
                BulletManager.DrawOpaque();
                Floor.Draw();
                Skybox.Draw();
                GameModeManager.Draw();
                SFXManager.DrawOpaque();

                Debug.Draw3D(); // These effects are written to assume
                Primitives.Draw(); // ...being drawn before transparents
                                       
                GameModeManager.DrawTransparent();
                PopulationManager.DrawTransparent();
                CoverManager.DrawTransparent();
                VehicleManager.DrawTransparent();
                BulletManager.DrawTransparent();

                GraphicsManager.EndColourAndDepth();
                Profiler.End();


            	// XNA - Drawables are stored in components, call to draw them
            	Profiler.Start("DrawComponents");
                base.Draw(gameTime);
                Profiler.End();
                
                
                    //Debug draw textures to screen
                    GraphicsManager.DebugDrawMapsToScreen();
                
                    // Camera draws widgets
                    CameraManager.Draw(); // Make sure this is drawn after game mode draw 3D
                
                    // Immediate mode debug primatives
                    Debug.Draw2D();
                    

                    if (m_PrintFPS)
                    {
                        // Draw frame rate to screen
                        TALDEVANString num_update_update_str = Text.GetNewString();
                        num_update_update_str.Format("Update FPS: ", m_UpdateRate.GetAverageFrameRate(), ", Total Ticks: ", m_UpdateRate.NumTicks);
                        Text.AddText(num_update_update_str, 50f, 50f);

                        TALDEVANString num_draw_call_str = Text.GetNewString();
                        num_draw_call_str.Format("Draw FPS: ", m_RenderRate.GetAverageFrameRate(), ", Total Ticks: ", m_RenderRate.NumTicks);
                        Text.AddText(num_draw_call_str, 50f, 70f);
                    }


                Profiler.Start("DrawGui");
                GuiManager.Draw();
                Profiler.End();
                
                Fade.Draw();
                
                Profiler.Start("DrawPrimitives2D");
                Primitives2D.Draw();
                Profiler.End();
                
                Profiler.Start("DrawText");
                Text.Draw();
                Profiler.End();
            
                Profiler.End();
                
                Profiler.Draw();

                GraphicsManager.EndFrame();
            }
#if BETA_QA_CODE
            catch(Exception e)
            {
                TALDEVANLogger.Log(LogType.Error, "Caught draw exception " + e.ToString());
            }
#endif
        }


        private void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            if (InputManager.GetIsControllerPlayerIndexSet() && e.Gamer.PlayerIndex == InputManager.GetControllingPlayerIndex())
            {
                GameModeManager.ForceReturnToFrontend();

                GameModeManager.s_FrontendMode.m_WasPlayerJustSignedOut = true;
            }
        }


		public void ExitGame()
		{
			TALDEVANLogger.Log(LogType.Info, "Exiting game");
			Exit();
		}
    }
}
