/*
 * Draws two heads-up stat panels: one for the player's current target anchored to the bottom-left
 * of the safe area, and one for an enemy anchored to the top-right. Callers choose what each panel
 * shows through the set and clear methods, and Draw skips a panel whose target is null. The three
 * status icon textures are static, so all instances share them; LoadContent must run before Draw
 * so the icons exist. Every layout position below is an offset from the top-left corner of its
 * panel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

public class PlayerStatsComponent : GuiComponent
{
  // These are purposefully floats so we remember to convert to ints separately.
  private const float PLAYER_STATS_WIDTH  = 420;
  /// <summary>
  /// Draw subtracts the height from the safe area's bottom, so the player panel sits flush against
  /// that edge.
  /// </summary>
  private const float PLAYER_STATS_HEIGHT = 150;

  private const float ENEMY_STATS_WIDTH  = 290;
  private const float ENEMY_STATS_HEIGHT = 90;

  private static Vector2 PLAYER_STATS_PORTRAIT_POS   = new Vector2(  30, 20);
  private static Vector2 PLAYER_STATS_PORTRAIT_SIZE  = new Vector2(137.5f, 110);

  /// <summary>
  /// Labels share one column at x 167.5, and their values sit 100 px to the right at x 267.5, each
  /// on the same row as its label.
  /// </summary>
  private static Vector2 PLAYER_STATS_TEXT1_POS      =  new Vector2(167.5f, 20);
  private static Vector2 PLAYER_STATS_TEXT2_POS      =  new Vector2(167.5f, 50);
  private static Vector2 PLAYER_STATS_TEXT3_POS      =  new Vector2(167.5f, 80);
  private static Vector2 PLAYER_STATS_TEXT4_POS      =  new Vector2(167.5f, 110);
                                                     
  private static Vector2 PLAYER_STATS_TEXT2_DATA_POS =  new Vector2(267.5f, 50);
  private static Vector2 PLAYER_STATS_TEXT3_DATA_POS =  new Vector2(267.5f, 80);
  /// <summary>
  /// This is the top-left of the ability charge bar, not of text, so it sits 5 px below its label
  /// row.
  /// </summary>
  private static Vector2 PLAYER_STATS_TEXT4_DATA_POS =  new Vector2(267.5f, 115);

  private static Vector2 ENEMY_STATS_TEXT1_POS       =  new Vector2(92.5f, 20);
  private static Vector2 ENEMY_STATS_TEXT2_POS       =  new Vector2(92.5f, 50);

  private static Vector2 PLAYER_STATS_SHIELD_POS     =  new Vector2(120, 90);
  private static Vector2 PLAYER_STATS_SHIELD_SIZE    =  new Vector2(32, 32);
  private static Vector2 PLAYER_STATS_STEALTH_POS    =  new Vector2(120, 35);
  private static Vector2 PLAYER_STATS_STEALTH_SIZE   =  new Vector2(32, 32);
  private static Vector2 PLAYER_STATS_STUN_POS       =  new Vector2(25.5f, 35);
  private static Vector2 PLAYER_STATS_STUN_SIZE      =  new Vector2(32, 32);

  private static Vector2 ENEMY_STATS_PORTRAIT_POS     =  new Vector2(25, 20);
  private static Vector2 ENEMY_STATS_PORTRAIT_SIZE    =  new Vector2(62.5f, 50);
  private static Vector2 ENEMY_STATS_STUN_POS         =  new Vector2(25, 46);
  private static Vector2 ENEMY_STATS_STUN_SIZE        =  new Vector2(24, 24);
  private static Vector2 ENEMY_STATS_STEALTH_POS      =  new Vector2(27, 22);
  private static Vector2 ENEMY_STATS_STEALTH_SIZE     =  new Vector2(24, 24);

  /// <summary>
  /// These textures are shared by every instance and stay null until the first LoadContent call
  /// loads them.
  /// </summary>
  private static Texture2D s_ShieldTexture = null;
  private static Texture2D s_StealthTexture = null;
  private static Texture2D s_StunTexture = null;

  /// <summary>
  /// While a target is null, Draw leaves out its whole panel, window included.
  /// </summary>
  private TargetableObject m_PlayerStatsTarget = null;
  private TargetableObject m_EnemyStatsTarget = null;

  GuiWindow m_PlayerStatsWindow = new GuiWindow();
  GuiWindow m_EnemyStatsWindow = new GuiWindow();

  public PlayerStatsComponent()
    : base()
  {

  }

  public void SetPlayerStatsTarget(TargetableObject target)
  {
    m_PlayerStatsTarget = target;
  }

  public void SetEnemyStatsTarget(TargetableObject enemy)
  {
    m_EnemyStatsTarget = enemy;
  }

  public void ClearAllTargets()
  {
    m_PlayerStatsTarget = null;
    m_EnemyStatsTarget = null;
  }

  public void ClearPlayerStatsTarget()
  {
    m_PlayerStatsTarget = null;
  }

  public void ClearEnemyStatsTarget()
  {
    m_EnemyStatsTarget = null;
  }

  public override void LoadContent(ContentManager content)
  {
    base.LoadContent(content);

    // The null checks make later instances reuse the textures that the first instance loaded.
    if (s_ShieldTexture == null)
      s_ShieldTexture = content.Load<Texture2D>("Textures\\shield_Icon");

    if (s_StealthTexture == null)
      s_StealthTexture = content.Load<Texture2D>("Textures\\stealth_icon");

    if (s_StunTexture == null)
      s_StunTexture = content.Load<Texture2D>("Textures\\stun_icon");
  }

  public override void Update()
  {
    base.Update();
  }

  public override void Draw()
  {
    Color outlineColour = new Color(10, 10, 10, 200);

    if (m_PlayerStatsTarget != null)
    {
      float left = GraphicsManager.GetSafeArea().Left;
      float bottom = GraphicsManager.GetSafeArea().Bottom;
      // The panel's top edge is the safe area's bottom minus the panel height. For example, a
      // bottom of 700 gives y = 550.
      float y = bottom - PLAYER_STATS_HEIGHT;

      Vector2 playerStatsPos = new Vector2(left, y);

      // SetPositionCentre takes a centre point, so half the size is added to the corner. With left
      // 40 and y 550, the centre is (250, 625).
      m_PlayerStatsWindow.SetPositionCentre(playerStatsPos + new Vector2(PLAYER_STATS_WIDTH, PLAYER_STATS_HEIGHT) * 0.5f);
      m_PlayerStatsWindow.SetSize(new Vector2(PLAYER_STATS_WIDTH, PLAYER_STATS_HEIGHT));
      // The progression is forced to 1 on every frame, so the window is always drawn fully open
      // rather than animating.
      m_PlayerStatsWindow.SetAnimationProgression(1.0f);
      m_PlayerStatsWindow.Draw();
      
      // Portraits are looked up by the target's mesh filename. If no portrait is found, that slot
      // is simply left empty.
      Texture2D portrait = Portraits.GetPortrait(m_PlayerStatsTarget.GetMesh().GetFilename());
      if (portrait != null)
        Primitives2D.AddBar(playerStatsPos + PLAYER_STATS_PORTRAIT_POS, PLAYER_STATS_PORTRAIT_SIZE, Color.White, portrait);

      // The shield icon appears while the target is crouching.
      if (m_PlayerStatsTarget.IsCrouching())
        Primitives2D.AddBar(playerStatsPos + PLAYER_STATS_SHIELD_POS, PLAYER_STATS_SHIELD_SIZE, Color.White, s_ShieldTexture);

      if (m_PlayerStatsTarget.IsStealthActive())
        Primitives2D.AddBar(playerStatsPos + PLAYER_STATS_STEALTH_POS, PLAYER_STATS_STEALTH_SIZE, Color.White, s_StealthTexture);
      
      if (m_PlayerStatsTarget.IsStunned())
        Primitives2D.AddBar(playerStatsPos + PLAYER_STATS_STUN_POS, PLAYER_STATS_STUN_SIZE, Color.White, s_StunTexture);

      // Builds the health value as "current/max", which is drawn beside the "Health" label.
      TALDEVANString string1 = Text.GetNewString();
      string1.Format(m_PlayerStatsTarget.GetHealth(), "/", m_PlayerStatsTarget.GetMaxHealth());

      TALDEVANString string2 = Text.GetNewString();
      
      // Only a GridCharacter has action points and an ability charge. Any other target shows "-"
      // for AP and an empty charge bar.
      GridCharacter gridCharacter = m_PlayerStatsTarget as GridCharacter;
      if (gridCharacter != null)
      {
        string2.Format(gridCharacter.GetAP(), "/", gridCharacter.GetMaxActionPoints());
      }
      else
      {
        string2.Set("-");
      }

      // Text is placed with separate x and y values, so each offset's X and Y are added to left
      // and y by hand.
      Text.AddText(Text.GetNewString(m_PlayerStatsTarget.GetName()), left + PLAYER_STATS_TEXT1_POS.X, y + PLAYER_STATS_TEXT1_POS.Y, Text.FontType.GAME, Color.White);

      Text.AddText(Text.GetNewString("Health"), left + PLAYER_STATS_TEXT2_POS.X, y + PLAYER_STATS_TEXT2_POS.Y, Text.FontType.GAME, Color.White);
      Text.AddText(string1, left + PLAYER_STATS_TEXT2_DATA_POS.X, y + PLAYER_STATS_TEXT2_DATA_POS.Y, Text.FontType.GAME, Color.White);
      
      Text.AddText(Text.GetNewString("AP"), left + PLAYER_STATS_TEXT3_POS.X, y + PLAYER_STATS_TEXT3_POS.Y, Text.FontType.GAME, Color.White);
      Text.AddText(string2, left + PLAYER_STATS_TEXT3_DATA_POS.X, y + PLAYER_STATS_TEXT3_DATA_POS.Y, Text.FontType.GAME, Color.White);

      Text.AddText(Text.GetNewString("Ability"), left + PLAYER_STATS_TEXT4_POS.X, y + PLAYER_STATS_TEXT4_POS.Y, Text.FontType.GAME, Color.White);
      float charge = 0.0f;
      if (gridCharacter != null)
      {
        charge = gridCharacter.GetAbilityCharge();
      }

      // The fill is charge × 100 px wide, drawn inside a 104 × 16 background and inset by 2 px on
      // each side. A charge of 0.5 gives a 50 px fill, and a charge of 1 fills the 100 px interior
      // exactly.
      Vector2 bar2Size = new Vector2(charge * 100, 12);
      Vector2 barBGSize = new Vector2(104, 16);
      Primitives2D.AddBar(playerStatsPos + PLAYER_STATS_TEXT4_DATA_POS, barBGSize, Color.DarkGray);
      Primitives2D.AddBar(playerStatsPos + PLAYER_STATS_TEXT4_DATA_POS + new Vector2(2, 2), bar2Size, Color.Green);
    }

    if (m_EnemyStatsTarget != null)
    {
      float screenright = GraphicsManager.GetSafeArea().Right;
      // The enemy panel is right-aligned in the safe area. For example, a right edge of 1240 gives
      // left = 950.
      float left = screenright - ENEMY_STATS_WIDTH;
      float y = GraphicsManager.GetSafeArea().Top;

      Vector2 enemyStatsPos = new Vector2(left, y);

      m_EnemyStatsWindow.SetPositionCentre(enemyStatsPos + new Vector2(ENEMY_STATS_WIDTH, ENEMY_STATS_HEIGHT) * 0.5f);
      m_EnemyStatsWindow.SetSize(new Vector2(ENEMY_STATS_WIDTH, ENEMY_STATS_HEIGHT));
      m_EnemyStatsWindow.SetAnimationProgression(1.0f);
      m_EnemyStatsWindow.Draw();

      Texture2D portrait = Portraits.GetPortrait(m_EnemyStatsTarget.GetMesh().GetFilename());
      if (portrait != null)
        Primitives2D.AddBar(enemyStatsPos + ENEMY_STATS_PORTRAIT_POS, ENEMY_STATS_PORTRAIT_SIZE, Color.White, portrait);

      if (m_EnemyStatsTarget.IsStunned())
        Primitives2D.AddBar(enemyStatsPos + ENEMY_STATS_STUN_POS, ENEMY_STATS_STUN_SIZE, Color.White, s_StunTexture);

      if (m_EnemyStatsTarget.IsStealthActive())
        Primitives2D.AddBar(enemyStatsPos + ENEMY_STATS_STEALTH_POS, ENEMY_STATS_STEALTH_SIZE, Color.White, s_StealthTexture);
      

      TALDEVANString string1 = Text.GetNewString();
      // Unlike the player panel, the enemy panel puts the "Health " label and the value into one
      // string.
      string1.Format("Health ", m_EnemyStatsTarget.GetHealth(), "/", m_EnemyStatsTarget.GetMaxHealth());


      Text.AddText(Text.GetNewString(m_EnemyStatsTarget.GetName()), left + ENEMY_STATS_TEXT1_POS.X, y + ENEMY_STATS_TEXT1_POS.Y, Text.FontType.GAME, Color.White);
      Text.AddText(string1, left + ENEMY_STATS_TEXT2_POS.X, y + ENEMY_STATS_TEXT2_POS.Y, Text.FontType.GAME, Color.White);
    }

    // The base class draws after both panels have been added.
    base.Draw();
  }
}
