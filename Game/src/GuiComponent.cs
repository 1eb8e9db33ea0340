/*
 * Base for GUI elements: the virtual load, update, draw and mouse-over hooks do nothing here, and
 * subclasses share a pulsing highlight alpha derived from game time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

public class GuiComponent
{
	public static Color BACKGROUND_COLOUR = new Color(10,10,10,200);
	public static float HIGHLIGHT_FLASH_SPEED = 5.0f;
	public static float HIGHLIGHT_ALPHA_LOW = 0.2f;
	public static float HIGHLIGHT_ALPHA_HIGH = 0.8f;

	public GuiComponent()
	{
	}

	public virtual void LoadContent(ContentManager content)
	{

	}

	public virtual void Update()
	{

	}

	public virtual void Draw()
	{

	}

	protected virtual float GetHighlightAlpha()
	{
		float highAlphaDist = HIGHLIGHT_ALPHA_HIGH - HIGHLIGHT_ALPHA_LOW;
		// The sine is remapped from -1..1 to 0..1, so alpha swings between 0.2 and 0.8.
		float alpha = HIGHLIGHT_ALPHA_LOW + highAlphaDist * (float)(0.5 + Math.Sin(Time.GetTime() * HIGHLIGHT_FLASH_SPEED) * 0.5);

		return alpha;
	}

	protected virtual byte GetHighlightAlphaByte()
	{
		float alpha = GetHighlightAlpha();
		// Truncates, so 0.2 gives 51 and 0.8 gives 204.
		return (byte)(alpha * 255.0f);
	}

	public virtual bool IsMouseOver()
	{
		return false;
	}
}
