/*
 * Queues text draw requests during a frame and renders them all in one sprite batch in Draw, which
 * then empties the queue. Request objects come from a pool and scratch strings from a circular
 * pool, both sized by MAX_STRINGS_PER_FRAME. Init must run before any other call, because it loads
 * the fonts and creates these pools. Justified, shadowed and outlined text are each built by
 * queuing plain requests, and InsertNewlinesToFitWidth wraps text at spaces.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public class TextInstance
{
	/// <summary>
	/// Each request keeps a reference to the caller's string, so the string must keep its content
	/// until Draw runs.
	/// </summary>
	public TALDEVANString m_String { get; set; }
	public Vector2 m_Position { get; set; }
	public Text.FontType m_Font { get; set; }
	public Color m_Colour { get; set; }

	public TextInstance()
	{
		m_String = null;
		m_Position = Vector2.Zero;
		m_Font = Text.FontType.DEBUG;
		m_Colour = Color.White;
	}

	public TextInstance(TALDEVANString text, float pos_x, float pos_y, Text.FontType font, Color colour)
	{
		m_String = text;
		m_Position = new Vector2(pos_x, pos_y);
		m_Font = font;
		m_Colour = colour;
	}
}

public class Text
{
	private const int MAX_STRINGS_PER_FRAME = 300;

	private static Dictionary<int, SpriteFont> s_Fonts;
	private static SwampLib.Pool<TextInstance> s_TextPool;
	private static List<TextInstance> s_ActiveTextInstances;
	private static SpriteBatch s_SpriteBatch;
	private static Random s_Random;

	private static Text.FontType  s_CurrentFont = FontType.DEBUG;

	public enum FontType
	{
		DEBUG,
		DEBUG_SMALL,
		GAME,
		GAME_SUB_TITLE,
		GAME_TITLE,
		NUM
	}

	public enum Justification
	{
		Left,
		Centre,
		Right
	}

	/// <summary>
	/// GetNewString takes strings from this pool and clears or overwrites them, so a returned
	/// string should only be relied on briefly.
	/// </summary>
	public static CircularPool<TALDEVANString> s_StringsArray = null;

	private Text()
	{
	}

	public static void AddText(TALDEVANString text, float pos_x, float pos_y)
	{
		TextInstance text_instance = s_TextPool.Get().Item;
		text_instance.m_String = text;
		text_instance.m_Position = new Vector2(pos_x, pos_y);
		text_instance.m_Font = s_CurrentFont;
		text_instance.m_Colour = Color.White;
		s_ActiveTextInstances.Add(text_instance);
	}

	public static void AddText(TALDEVANString text, float pos_x, float pos_y, Text.FontType font, Color colour)
	{
		TextInstance text_instance = s_TextPool.Get().Item;
		text_instance.m_String = text;
		text_instance.m_Position = new Vector2(pos_x, pos_y);
		text_instance.m_Font = font;
		text_instance.m_Colour = colour;
		s_ActiveTextInstances.Add(text_instance);
	}

	public static void AddText(TALDEVANString text, float pos_x, float pos_y, Text.FontType font, Color colour, Justification justification)
	{
		Vector2 screen_scale = GraphicsManager.GetScreen2DScaling();
		// The measured width is divided by the 2D screen scale before the shift. For example, a
		// string measuring 200 at scale 2 moves 50 left when centred and 100 left when
		// right-justified.
		switch (justification)
		{
		case Justification.Left:
			// Do nothing.
			break;
		case Justification.Centre:
			pos_x -= MeasureString(font, text).X / 2.0f / screen_scale.X;
			break;
		case Justification.Right:
			pos_x -= MeasureString(font, text).X / screen_scale.X;
			break;
		}
		AddText(text, pos_x, pos_y, font, colour);
	}

	public static void AddShadowText(TALDEVANString text, float pos_x, float pos_y, Text.FontType font, Color colour)
	{
		AddShadowText(text, pos_x, pos_y, font, colour, colour);
	}

	public static void AddShadowText(TALDEVANString text, float pos_x, float pos_y, Text.FontType font, Color colour, Color shadow_colour)
	{
		AddShadowText(text, pos_x, pos_y, font, colour, shadow_colour, Justification.Left);
	}

	public static void AddShadowText(TALDEVANString text, float pos_x, float pos_y, Text.FontType font, Color colour, Color shadow_colour, Justification justification)
	{
		float shadow_pos_x = pos_x;
		float shadow_pos_y = pos_y;
		float alpha_delta = 1.0f;
		// Eight shadow copies are queued before the main text, so the main text draws on top. Each
		// copy steps up to 5 units in each axis from the previous copy, not from the original
		// position.
		for (int i = 0; i < 8; i++)
		{
			shadow_pos_x += -5.0f + (float)s_Random.NextDouble() * 10.0f;
			shadow_pos_y += -5.0f + (float)s_Random.NextDouble() * 10.0f;
			alpha_delta *= (float)s_Random.NextDouble();

			// Alpha is scaled by the running product each pass, so the fade compounds. Factors of
			// 0.5 and then 0.5 give A×0.5 and then A×0.125.
			shadow_colour.A = (byte)(shadow_colour.A * alpha_delta);

			AddText(text, shadow_pos_x, shadow_pos_y, font, shadow_colour, justification);
		}
		AddText(text, pos_x, pos_y, font, colour, justification);
	}

	public static void AddOutlineText(TALDEVANString text, float pos_x, float pos_y, Text.FontType font, Color colour, Color outline_colour)
	{
		// Four copies offset one unit diagonally are queued before the main colour, so the outline
		// shows around the edges underneath.
		AddText(text, pos_x - 1, pos_y - 1, font, outline_colour);
		AddText(text, pos_x + 1, pos_y - 1, font, outline_colour);
		AddText(text, pos_x - 1, pos_y + 1, font, outline_colour);
		AddText(text, pos_x + 1, pos_y + 1, font, outline_colour);
		AddText(text, pos_x, pos_y, font, colour);
	}

	public static SpriteFont GetFont(Text.FontType type)
	{
		return s_Fonts[(int)type];
	}

	public static Vector2 MeasureString(Text.FontType type, TALDEVANString text)
	{
		return s_Fonts[(int)type].MeasureString(text.GetString());
	}

	public static TALDEVANString GetNewString()
	{
		TALDEVANString string_temp = s_StringsArray.Get();
		string_temp.Clear();
		return string_temp;
	}

	public static TALDEVANString GetNewString(string starting_string)
	{
		TALDEVANString string_temp = s_StringsArray.Get();
		string_temp.Set(starting_string);
		return string_temp;
	}

	public static TALDEVANString GetNewString(TALDEVANString starting_string)
	{
		TALDEVANString string_temp = s_StringsArray.Get();
		string_temp.Set(starting_string.GetString());
		return string_temp;
	}

	public static TALDEVANString InsertNewlinesToFitWidth(TALDEVANString fitting_string, float width, Text.FontType font)
	{
		Vector2 screen_scale = GraphicsManager.GetScreen2DScaling();
		// Converts the target width into the unscaled units that MeasureString returns.
		width *= screen_scale.X;

		// Copy input text.
		TALDEVANString text_working_copy = GetNewString(fitting_string);
		TALDEVANString truncated_copy = GetNewString();
		
		// For as long as the string exceeds the given width.
		while (MeasureString(font, text_working_copy).X > width)
		{
			// Search along the text for positions at which the string could be wrapped.
			int last_breakpoint = 0;
			// Grows a prefix one character at a time and remembers the last space whose prefix
			// still fits. When a prefix first overflows, that space becomes a newline and the
			// outer loop measures again. For example, if only "aa bb" fits in "aa bb cc", the
			// space at index 5 becomes a newline.
			for (int i = 0; i <= text_working_copy.Length(); i++)
			{
				// Truncate copy of text to this breakpoint.
				truncated_copy.Set(text_working_copy);
				truncated_copy.Truncate(i);

				// If this truncated version of the text is too wide.
				if (MeasureString(font, truncated_copy).X > width)
				{
					// If no breakpoint was discovered, return original string.
					if (last_breakpoint == 0)
					{
						// A breakpoint of 0 means no usable space was found, so a leading space
						// never counts as a break and the text is returned unwrapped.
						return text_working_copy;
					}

					// Insert newline into target string at last breakpoint.
					text_working_copy.Replace(' ', '\n', last_breakpoint, 1);

					// Remove any additional whitespace either side of the inserted newline.
					while (text_working_copy.GetChar(last_breakpoint + 1) == ' ')
					{
						text_working_copy.GetStringBuilder().Remove(last_breakpoint + 1, 1);
					}
				}
				else if (text_working_copy.GetChar(i) == ' ')
				{
					last_breakpoint = i;
				}
			}
		}

		return text_working_copy;
	}

	public static void Init(ContentManager content_manager)
	{
		s_Fonts = new Dictionary<int, SpriteFont>();
		s_Fonts[(int)FontType.DEBUG]			= content_manager.Load<SpriteFont>("Fonts\\Arial");
		s_Fonts[(int)FontType.DEBUG_SMALL]		= content_manager.Load<SpriteFont>("Fonts\\ArialSmall");
		s_Fonts[(int)FontType.GAME]				= content_manager.Load<SpriteFont>("Fonts\\MadAve");
		s_Fonts[(int)FontType.GAME_SUB_TITLE]	= content_manager.Load<SpriteFont>("Fonts\\MadAveSubTitle");
		s_Fonts[(int)FontType.GAME_TITLE]		= content_manager.Load<SpriteFont>("Fonts\\MadAveTitle");

		s_StringsArray			= new CircularPool<TALDEVANString>(MAX_STRINGS_PER_FRAME);
		s_TextPool				= new SwampLib.Pool<TextInstance>(MAX_STRINGS_PER_FRAME);
		s_ActiveTextInstances	= new List<TextInstance>(MAX_STRINGS_PER_FRAME);
		s_SpriteBatch			= new SpriteBatch(GraphicsManager.GetDevice());

		s_Random = new Random();
	}

	public static void Draw()
	{
		s_SpriteBatch.Begin();
		// When the GUI debug flag is off nothing is drawn, but the queue is still emptied so
		// requests do not pile up across frames.
		if (Primitives2D.s_DebugEnableGui)
		{
			foreach (TextInstance text_instance in s_ActiveTextInstances)
			{
				s_SpriteBatch.DrawString(s_Fonts[(int)text_instance.m_Font], text_instance.m_String.GetString(), text_instance.m_Position, text_instance.m_Colour);
			}
		}
		s_ActiveTextInstances.Clear();
		s_TextPool.Clear();
		s_SpriteBatch.End();
	}

	public static void SetFont(Text.FontType type)
	{
		s_CurrentFont = type;
	}
}
