/*
 * Collects screen-space rectangles during a frame and draws them in one sprite batch. Callers add
 * bars through the static AddBar methods, which take recycled Bar objects from a pool sized for
 * 400. Draw renders every pooled bar in the order added and then clears the pool, so bars must be
 * added again each frame. Init must run first to create the sprite batch, the white texture and
 * the pool.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SwampLib;

/// <summary>
/// One queued rectangle; its texture is stretched by m_Scale so that it covers the requested pixel
/// size.
/// </summary>
public class Bar
{
	public Vector2	m_Position;
	public Vector2	m_Scale;
	public Color	m_Colour;
	public Texture2D m_Texture;
	public Bar()
	{
		m_Position	= Vector2.Zero;
		m_Colour	= Color.Black;
		m_Texture	= null;
		m_Scale		= Vector2.Zero;
	}
	public void Set(Vector2 top_left, Vector2 width_height, Color colour)
	{
		m_Position	= top_left;
		m_Colour	= colour;
		m_Texture	= Primitives2D.s_SmallWhiteTexture;
		// Scale is the requested size over the texture size, e.g. a 100 by 20 bar on a 4 by 4
		// texture gives (25, 5).
		m_Scale		= new Vector2(width_height.X / Primitives2D.s_SmallWhiteTextureSize.X, width_height.Y / Primitives2D.s_SmallWhiteTextureSize.Y);
	}
	public void Set(Vector2 top_left, Vector2 width_height, Color colour, Texture2D texture)
	{
		m_Position	= top_left;
		m_Colour	= colour;
		m_Texture	= texture;
		m_Scale		= new Vector2(width_height.X/texture.Width, width_height.Y/texture.Height);
	}
	public void SetUnscaled(Vector2 top_left, Vector2 width_height, Color colour, Texture2D texture)
	{
		m_Position	= top_left;
		m_Colour	= colour;
		m_Texture	= texture;
		m_Scale		= new Vector2(width_height.X/texture.Width, width_height.Y/texture.Height);
	}

}

public class Primitives2D 
{   
   public static DebugBool s_DebugEnableGui = new DebugBool("GUI/Enable", true);
         
   static SpriteBatch s_SpriteBatch;
   static Pool<Bar> s_Bars = null;
   
   public static Texture2D s_SmallWhiteTexture;
   
   public static Vector2 s_SmallWhiteTextureSize;
   
   private Primitives2D()
   {
   }
   
	public static void Init(ContentManager content_manager)
	{
		s_SpriteBatch = new SpriteBatch(GraphicsManager.GetDevice());
		s_SmallWhiteTexture = content_manager.Load<Texture2D>("Textures\\SmallWhiteTexture");
		s_SmallWhiteTextureSize = new Vector2(s_SmallWhiteTexture.Width, s_SmallWhiteTexture.Height);
		s_Bars = new Pool<Bar>(400);
	}
	public static void AddBar(Vector2 top_left, Vector2 width_height, Color colour)
	{
		Bar bar = s_Bars.Get().Item;
		bar.Set(top_left, width_height, colour);
	}
	public static void AddBar(Vector2 top_left, Vector2 width_height, Color colour, Texture2D texture)
	{
		Bar bar = s_Bars.Get().Item;
		bar.Set(top_left, width_height, colour, texture);
	}
	public static void AddBarUnscaled(Vector2 top_left, Vector2 width_height, Color colour, Texture2D texture)
	{
		Bar bar = s_Bars.Get().Item;
		bar.SetUnscaled(top_left, width_height, colour, texture);
	}
	public static void Draw()
	{
		// Deferred sorting draws bars in the order they were added, with alpha blending;
		// SaveStateMode.None means the batch does not restore device state afterwards.
		s_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);	
      
		DrawBars();
      
		s_SpriteBatch.End();	
	}
	static void DrawBars()
	{
      // The debug toggle only suppresses drawing; the pool is still cleared below, so hidden bars
      // do not pile up across frames.
      if (s_DebugEnableGui)
      {
         foreach (Bar bar in s_Bars)
         {
            s_SpriteBatch.Draw(bar.m_Texture, bar.m_Position, null, bar.m_Colour, 0f, Vector2.Zero, bar.m_Scale, SpriteEffects.None, 0f);
         }
      }
		s_Bars.Clear();
	}
}
