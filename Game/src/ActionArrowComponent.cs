/*
 * Draws an animated dashed line on the ground between two grid cells, and at the end cell's screen
 * position a label giving starting AP, AP cost and optional extra info over a translucent bar.
 * SetArrow fills the state and turns drawing on, and ClearArrow only turns it off. Update sets the
 * dash offset from game time each frame, and Draw does nothing while the arrow is off.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public class ActionArrowComponent : GuiComponent
{
	private const float					ARROW_THICKNESS = 0.05f;
	private const float					ARROW_HEIGHT = 0.005f;
	private const float					DASH_SEPERATION = 0.4f;
	private static Color				OUTLINE_COLOR = new Color(10, 10, 10, 40);
	private const float					ANIMATION_SPEED = -2.5f;
	private static Vector2				OUTLINE_BORDER = new Vector2(5, 1);

	public bool							m_Enabled;
	public GridPosition					m_StartPosition;
	public GridPosition					m_EndPosition;
	private float						m_DashAnimation;
	public int							m_StartingAP;
	public int							m_APCost;
	public TALDEVANString					m_Info;
	public Color						m_Colour;

	public ActionArrowComponent()
	{
		m_Enabled = false;
		m_StartPosition = new GridPosition();
		m_EndPosition = new GridPosition();
		m_DashAnimation = 0.0f;
		m_StartingAP = 0;
		m_APCost = 0;
		m_Info = new TALDEVANString();
	}

	public void SetArrow(GridPosition start, GridPosition end, Color colour, int starting_ap, int ap_cost, TALDEVANString info)
	{
		m_Enabled = true;
		m_StartPosition = start;
		m_EndPosition = end;
		m_StartingAP = starting_ap;
		m_APCost = ap_cost;
		m_Colour = colour;
		// Only SetArrow enables the arrow or sets its colour, so a component that was only
		// constructed is never drawn and its colour stays at the default.
		m_Info.Set(info);
	}

	public void ClearArrow()
	{
		m_Enabled = false;
	}

	public override void LoadContent(ContentManager content)
	{
		base.LoadContent(content);
	}

	public override void Update()
	{
		base.Update();

		// The offset is recomputed from total game time rather than accumulated per frame, so the
		// dashes stop moving while Time is paused.
		m_DashAnimation = Time.GetTime() * ANIMATION_SPEED;
	}

	public override void Draw()
	{
		if (m_Enabled == false)
		{
			return;
		}

		base.Draw();

		Vector3 start = Grid.GetWorldPosition(m_StartPosition);
		Vector3 end = Grid.GetWorldPosition(m_EndPosition);

		// The height is overwritten rather than added to, so the line sits at a fixed height
		// whatever the world heights of the two cells.
		start.Y = ARROW_HEIGHT;
		end.Y = ARROW_HEIGHT;

		Primitives.AddSoftDashedLine(start, end, ARROW_THICKNESS, m_Colour, DASH_SEPERATION, m_DashAnimation);

		Camera camera = CameraManager.GetCurrentCamera();
		Vector2 screen_pos = camera.GetScreenPositionFromWorld(end);

		TALDEVANString string_info = Text.GetNewString();
		// For example, a starting AP of 6 and a cost of 2 give "6 - 2 AP". The string is a pooled
		// temporary that GetNewString hands out again later, so it is only used within this call.
		string_info.Format(m_StartingAP, " - ", m_APCost, " AP");
		if (m_Info.Length() > 0)
		{
			string_info.Append("\n");
			string_info.Append(m_Info);
		}

		Vector2 string_measurement = Text.MeasureString(Text.FontType.GAME, string_info);
		// The bar and the text are both centred on the end point, and the bar grows by
		// OUTLINE_BORDER on each side. For example, a 100x20 label gives a 110x22 bar whose corner
		// is 55 left of and 11 above the point.
		Primitives2D.AddBar(screen_pos - (string_measurement * 0.5f) - OUTLINE_BORDER, string_measurement + (OUTLINE_BORDER * 2), OUTLINE_COLOR);
		Text.AddOutlineText(string_info, screen_pos.X - (string_measurement.X * 0.5f), screen_pos.Y - (string_measurement.Y * 0.5f), Text.FontType.GAME, Color.Black, Color.White);
	}
}
