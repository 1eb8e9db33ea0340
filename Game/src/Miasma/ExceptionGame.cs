/*
 * Runs a minimal stand-alone game whose only job is to show an exception's message on a black
 * screen. The constructor keeps the exception and sets up graphics, and LoadContent makes the
 * sprite batch and font that Draw needs. Update polls the four gamepads every frame and calls Exit
 * as soon as any of the four listed buttons is held.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Miasma
{
    /// <summary>
    /// Started when the game itself has thrown: shows the exception's message until a player
    /// presses A, B, Start or Back on any pad, then ends.
    /// </summary>
    public class ExceptionGame : Game
    {
        private Exception m_Exception;
        private GraphicsDeviceManager m_Graphics;
        private SpriteBatch m_SpriteBatch;
        private SpriteFont m_Font;

        public ExceptionGame(Exception exception)
        {
            m_Exception = exception;
            // The device manager is made in the constructor so that the graphics device exists by
            // the time LoadContent runs.
            m_Graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            m_SpriteBatch = new SpriteBatch(GraphicsDevice);
            m_Font = Content.Load<SpriteFont>("Fonts\\Arial");
        }

        protected override void Update(GameTime gameTime)
        {
            // Looping from PlayerIndex.One to Four covers every pad, so whichever controller a
            // player holds can dismiss the screen.
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; ++index)
            {
                GamePadState state = GamePad.GetState(index);
                if (state.Buttons.A == ButtonState.Pressed || state.Buttons.B == ButtonState.Pressed ||
                    state.Buttons.Start == ButtonState.Pressed || state.Buttons.Back == ButtonState.Pressed)
                {
                    Exit();
                }
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            m_SpriteBatch.Begin();
            m_SpriteBatch.DrawString(m_Font, "An error has occurred:", new Vector2(100, 100), Color.White);
            m_SpriteBatch.DrawString(m_Font, m_Exception.Message, new Vector2(100, 130), Color.White);
            m_SpriteBatch.DrawString(m_Font, "Press A to exit.", new Vector2(100, 190), Color.White);
            m_SpriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
