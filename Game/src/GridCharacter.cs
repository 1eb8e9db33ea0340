/*
 * Models one unit on the tactical grid: it holds health, action points, ability charge and stealth
 * and stun flags, drives a skinned mesh through a per-frame state machine, and resolves shooting
 * and damage. A constructor sets base stats from a definition and character type, and
 * ApplyUpgrades then adds profile or replay bonuses; Load must run next to build the mesh, keep
 * the content manager and attach a weapon. Actions such as RunTo, Shoot, DoSpecialAttack, TakeFire
 * and Stun set m_State and start a clip. Update then advances that state each frame until the clip
 * ends, when ReturnToIdle picks a resting pose. Damage travels from Shoot through the firing times
 * checked in Update to CalculateAttackDamage and the target's TakeFire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

public class GridCharacter : TargetableObject
{
    /// <summary>
    /// Alpha passed to DrawTransparent for the body and weapon while stealth is on, so a stealthed
    /// unit is drawn almost invisible with the "Stealth" technique.
    /// </summary>
    private static float STEALTH_ALPHA = 0.01f;

    // constants
    private const float DEFAULT_RUN_SPEED = 0.07f;

    public const float DEFAULT_STARTING_HEALTH = 100.0f;
    public const int DEFAULT_STARTING_AP = 8;

    /// <summary>
    /// Damage multiplier when the attacker stands in the target's side quadrant. ApplyUpgrades also
    /// uses it to raise enemy max health on replays.
    /// </summary>
    public const float SIDE_DAMAGE_SCALE = 1.25f;
    /// <summary>
    /// Damage multiplier when the attacker stands in the target's rear quadrant, checked through
    /// GetRelativeQuadrantToTarget.
    /// </summary>
    public const float REAR_DAMAGE_SCALE = 1.5f;

    /// <summary>
    /// Seconds given to every BlendIntoClip call in this class, so every clip change cross-fades
    /// over the same time.
    /// </summary>
    private const float ANIMATION_BLEND_IN_TIME = 0.3f;

    /// <summary>
    /// Amount added to m_AbilityCharge in each StartTurn after the first. At 0.4 the charge goes
    /// 0.4, 0.8, then is clamped to 1.0, so an ability is ready on the third turn.
    /// </summary>
    public const float DEFAULT_ABILITY_RECHARGE = 0.4f;

    /// <summary>
    /// Drives the switch in Update. Most action states fall back to ReturnToIdle when their clip
    /// finishes. Dying moves on to Dead, and Stunned lasts until StartTurn clears m_Stunned.
    /// </summary>
    public enum State
    {
        Idle,
        Running,
        Shooting,
        SpecialAttack,
        UsingItem,
        UsingAbility,
        Taking_Fire,
        Dying,
        Dead,
        GettingUp,
        Stunned
    }
    #region data members
    protected SkinnedMesh m_SkinnedMesh;
    private float m_Scale;
    public string[] m_ModelNames;

    private GridCharacterDef m_Def;
    private CharacterType m_Type;

    private ContentManager m_ContentManager;

    /// <summary>
    /// Sight range in grid squares for each Quadrant, read by CanSpot. The definition constructor
    /// fills it once, and every instance shares it.
    /// </summary>
    private static Dictionary<int, int> s_ActivationDistances;

    private State m_State;
    /// <summary>
    /// Time the current state began. Footstep timing in Running and the body-fall sounds in Dying
    /// are measured from it.
    /// </summary>
    private float m_StateStartedTime;
    private bool m_Crouching;
    /// <summary>
    /// World position of the waypoint now being run to, set by RunTo and approached a little each
    /// Update.
    /// </summary>
    private Vector3 m_LocoTarget;
    /// <summary>
    /// Remaining waypoints while running. RunTo removes entries from the front, and this is the
    /// same list object the caller passed in.
    /// </summary>
    private List<GridPosition> m_Route;
    private Weapon m_Weapon;
    private TargetableObject m_ShootingTarget;
    /// <summary>
    /// Index into the mesh's firing times. It counts the shots already taken in the current
    /// shooting clip and is reset by Shoot, DoSpecialAttack and ReturnToIdle.
    /// </summary>
    private int m_NumShotsFired;
    /// <summary>
    /// Footsteps played since the state started. The next one is due once elapsed time passes the
    /// footstep period times this count plus one.
    /// </summary>
    private int m_NumFootstepsTaken;

    private List<SpecialAbility> m_Abilities;
    /// <summary>
    /// Ability readiness from 0 to 1, raised in StartTurn and reset to zero by UseAbility.
    /// IsAbilityCharged needs it at 1.0 or more.
    /// </summary>
    private float m_AbilityCharge;
    private float m_AbilityRechargeAmount;

    private bool m_StealthActive;
    private bool m_Stunned;
    #endregion
    #region local attributes
    public TALDEVANString m_Name { get; set; }

    public int m_MaxHealth { get; set; }
    public int m_MaxActionPoints { get; set; }
    public float m_AttackBoost { get; set; }
    public float m_DefenseBoost { get; set; }

    public float m_Health { get; set; }
    public int m_ActionPoints { get; set; }

    public bool m_IsBoss { get; set; }
    public bool m_AiActivated { get; set; }
    #endregion
    /// <summary>
    /// Builds a character from a name and model list without a definition or character type. It
    /// uses the default health and action point values and then applies upgrades stored under this
    /// name.
    /// </summary>
    public GridCharacter(string name, float scale, string[] lModels)
    {
        m_Name = new TALDEVANString(name);
        m_Scale = scale;
        m_ModelNames = lModels;

        m_Alliance = Alliance.Player;
        m_Def = null;
        m_Type = null;
        m_State = State.Idle;
        m_StateStartedTime = 0.0f;
        m_Crouching = false;
        m_Health = DEFAULT_STARTING_HEALTH;
        m_MaxHealth = (int)DEFAULT_STARTING_HEALTH;
        m_ActionPoints = DEFAULT_STARTING_AP;
        m_MaxActionPoints = DEFAULT_STARTING_AP;
        m_IsBoss = false;
        m_AiActivated = false;
        m_Weapon = null;
        m_Route = null;

        m_AttackBoost = 0.0f;
        m_DefenseBoost = 0.0f;

        m_ShootingTarget = null;
        m_NumShotsFired = 0;

        m_NumFootstepsTaken = 0;

        m_Abilities = new List<SpecialAbility>();
        m_AbilityCharge = 0.0f;
        m_AbilityRechargeAmount = DEFAULT_ABILITY_RECHARGE;

        m_StealthActive = false;

        // Runs last because it reads the alliance and name just set and adds onto the base health,
        // action point and boost values.
        ApplyUpgrades();
    }
    /// <summary>
    /// Builds a character from a level definition. It looks up its CharacterType by data name to
    /// take model files, scale, health, action points, ability and starting stealth.
    /// </summary>
    public GridCharacter(GridCharacterDef lDef)
    {
        // Only the first definition-built character fills the shared table. Later constructions
        // reuse it.
        if(s_ActivationDistances == null)
        {
            s_ActivationDistances = new Dictionary<int, int>();
            s_ActivationDistances.Add((int)Quadrant.Front, 12);
            s_ActivationDistances.Add((int)Quadrant.Side_Left, 6);
            s_ActivationDistances.Add((int)Quadrant.Side_Right, 6);
            s_ActivationDistances.Add((int)Quadrant.Rear, 2);
        }

        // When the profile's chosen player character matches, the two swappable data names trade
        // places. The definition object passed in is edited directly, so its data name and display
        // name stay swapped for anyone else holding it.
        if (Profile.GetCurrentProfile().m_PlayerCharacter == PlayerCharacter.Lina)
        {
            if (lDef.mDataName == "Paul")
            {
                lDef.mDataName = "BWom0002";
                lDef.mName = "Lina";
            }
            else if (lDef.mDataName == "BWom0002")
            {
                lDef.mDataName = "Paul";
                lDef.mName = "Paul";
            }
        }

        m_Def = lDef;
        m_Name = new TALDEVANString(lDef.mName);
        m_GridPosition = lDef.mPosition;

        m_Type = CharacterTypes.GetCharacterType(lDef.mDataName);

        // With the same profile choice, the ability types of the two swapped character types are
        // exchanged as well. The change is written onto the object that GetCharacterType returned.
        if (Profile.GetCurrentProfile().m_PlayerCharacter == PlayerCharacter.Lina)
        {
            if (m_Type.TypeName.Equals("Paul"))
            {
                m_Type.AbilityType = SpecialAbilityType.Stealth;
            }
            else if(m_Type.TypeName.Equals("BWom0002"))
            {
                m_Type.AbilityType = SpecialAbilityType.Stun;
            }
        }

        // ModelFiles is a comma-separated list. For example, "A,B" gives two model names, and Load
        // gives the first one to the weapon choice.
        m_ModelNames = m_Type.ModelFiles.Split(',');
        m_Alliance = lDef.mAlliance;
        m_Scale = m_Type.scale;
        m_State = State.Idle;
        m_StateStartedTime = 0.0f;
        m_Crouching = false;
        m_MaxHealth = m_Type.MaxHealth;
        m_Health = m_Type.MaxHealth;
        m_ActionPoints = m_Type.ActionPoints;
        m_MaxActionPoints = m_Type.ActionPoints;
        m_IsBoss = false;
        m_Weapon = null;
        m_Route = null;

        m_AttackBoost = 0.0f;
        m_DefenseBoost = 0.0f;

        m_ShootingTarget = null;
        m_NumShotsFired = 0;
        m_NumFootstepsTaken = 0;

        m_Abilities = new List<SpecialAbility>();
        // A character gets at most one ability here, and none when its type's ability is None.
        if (m_Type.AbilityType != SpecialAbilityType.None)
        {
            m_Abilities.Add(new SpecialAbility(m_Type.AbilityType));
        }
        m_AbilityCharge = 0.0f;
        m_AbilityRechargeAmount = DEFAULT_ABILITY_RECHARGE;

        m_StealthActive = false;
        if (m_Type.StartingStealthOn)
        {
            m_StealthActive = true;
        }

        // Called after alliance, name and type-based stats are set, since upgrades add to those
        // values.
        ApplyUpgrades();
    }

    /// <summary>
    /// Reloads visuals after the definition changes. It looks up the type again by the definition's
    /// data name, rebuilds model names and scale, and then calls Load with the content manager
    /// stored by an earlier Load. Stats are left as they were.
    /// </summary>
    public void OnDefUpdated()
    {
        CharacterType lType = CharacterTypes.GetCharacterType(m_Def.mDataName);
        m_ModelNames = lType.ModelFiles.Split(',');
        m_Scale = lType.scale;

        // The weapon reference is dropped before reloading so that Load attaches a new weapon
        // matching the new model names.
        m_Weapon = null;

        Load(m_ContentManager);
    }
    /// <summary>
    /// Needs the content manager stored by Load, so it only works after Load. The weapon is
    /// positioned straight away from the current mesh pose.
    /// </summary>
    public virtual void GiveWeapon(float scale, string[] model_files, Weapon.Type type)
    {
        m_Weapon = new Weapon(scale);
        m_Weapon.Load(m_ContentManager, model_files, type);
        m_Weapon.Update(m_SkinnedMesh);
    }
    public virtual void TakeWeapon()
    {
        if (m_Weapon != null)
        {
            m_Weapon.Unload();
        }
        m_Weapon = null;
    }
    /// <summary>
    /// Called at the start of each turn. It always refills action points. Stealth, stun and ability
    /// charge are only handled from turn 1 on, so turn 0 keeps starting stealth and gives no
    /// recharge.
    /// </summary>
    public virtual void StartTurn(int turn)
    {
        m_ActionPoints = m_MaxActionPoints;

        if (turn > 0)
        {
            Alliance lAlliance = this.GetAlliance();
            // An enemy keeps stealth until its AI has been activated. Any other alliance drops
            // stealth at the start of every later turn.
            if (lAlliance == Alliance.Enemy)
            {
                if (m_AiActivated)
                {
                    if (m_StealthActive)
                    {
                        m_StealthActive = false;
                    }
                }
            }
            else
            {
                if (m_StealthActive)
                {
                    m_StealthActive = false;
                }
            }

            // The stun lasts until the owner's next turn starts. Clearing the flag before
            // ReturnToIdle lets that call pick a normal idle pose instead of staying dizzy.
            if (m_Stunned)
            {
                m_Stunned = false;
                ReturnToIdle();
            }

            // Clamped so repeated turns never push the charge past 1.0.
            m_AbilityCharge += m_AbilityRechargeAmount;
            m_AbilityCharge = MathHelper.Clamp(m_AbilityCharge, 0.0f, 1.0f);
        }
    }

    public virtual int GetMaxActionPoints()
    {
        return m_MaxActionPoints;
    }
    public virtual int GetWeaponRangeMax()
    {
        return m_Type.WeaponRangeMax;
    }
    public virtual int GetWeaponRangeMin()
    {
        return m_Type.WeaponRangeMin;
    }
    /// <summary>
    /// Base weapon damage from the character type plus the flat attack bonus from upgrades or
    /// replay scaling, e.g. 40 + 10 = 50.
    /// </summary>
    public virtual float GetWeaponDamage()
    {
        return m_Type.WeaponDamage + m_AttackBoost;
    }
    public virtual float GetDefense()
    {
        return m_DefenseBoost;
    }
    /// <summary>
    /// One shot per firing time marked in the mesh's current animation data.
    /// </summary>
    public virtual int GetNumShots()
    {
        return m_SkinnedMesh.GetFiringTimes().Count;
    }

    public override string GetName()
    {
        return m_Name.GetString();
    }
    public override int GetMaxHealth()
    {
        return m_MaxHealth;
    }
    public override int GetHealth()
    {
        return (int)m_Health;
    }

    /// <summary>
    /// Picks a resting state and clip. A stunned unit stays Stunned with a dizzy loop. On a cover
    /// square whose mesh can crouch, the unit crouches. Otherwise it stands, with an alert idle for
    /// an activated enemy or the plain idle.
    /// </summary>
    public virtual void ReturnToIdle()
    {
        m_State = State.Idle;
        m_StateStartedTime = Time.GetTime();
        m_SkinnedMesh.StopClip();

        if (m_Stunned)
        {
            if (m_SkinnedMesh.HasClip("dizzy"))
            {
                m_SkinnedMesh.BlendIntoClip("dizzy", true, ANIMATION_BLEND_IN_TIME, false);
            }

            m_Crouching = false;
            m_State = State.Stunned;
            m_StateStartedTime = Time.GetTime();
        }
        else if (Grid.IsCoverSquare(this.GetGridPosition()) && m_SkinnedMesh.HasClip("standtocrouch"))
        {
            // The crouch takes two passes. The first call plays the one-shot standtocrouch clip
            // and sets m_Crouching. When that clip finishes, the Idle case in Update calls this
            // method again, and it then loops crouchidle.
            if (m_Crouching)
            {
                if (m_SkinnedMesh.HasClip("crouchidle"))
                {
                    m_SkinnedMesh.BlendIntoClip("crouchidle", true, ANIMATION_BLEND_IN_TIME, false);
                    m_SkinnedMesh.RandomiseCurrentAnimationPoint();
                }
            }
            else
            {
                m_Crouching = true;
                m_SkinnedMesh.BlendIntoClip("standtocrouch", false, ANIMATION_BLEND_IN_TIME, false);
            }
        }
        else
        {
            m_Crouching = false;
            if(m_Alliance == Alliance.Enemy && m_AiActivated && m_SkinnedMesh.HasClip("alertidle"))
            {
                m_SkinnedMesh.BlendIntoClip("alertidle", true, ANIMATION_BLEND_IN_TIME, false);
                m_SkinnedMesh.RandomiseCurrentAnimationPoint();
            }
            else if (m_SkinnedMesh.HasClip("idle"))
            {
                m_SkinnedMesh.BlendIntoClip("idle", true, ANIMATION_BLEND_IN_TIME, false);
                m_SkinnedMesh.RandomiseCurrentAnimationPoint();
            }
        }

        // Clears per-action counters so the next Shoot or RunTo starts counting shots and
        // footsteps from zero.
        m_ShootingTarget = null;
        m_NumShotsFired = 0;
        m_NumFootstepsTaken = 0;
    }

    /// <summary>
    /// While running, the destination is reported as the grid position, even though m_GridPosition
    /// moves one waypoint at a time.
    /// </summary>
    public override GridPosition GetGridPosition()
    {
        if (m_State == State.Running && m_Route != null)
        {
            return m_Route[m_Route.Count - 1];
        }
        else
        {
            return base.GetGridPosition();
        }
    }
    public virtual bool IsIdle()
    {
        return (m_State == State.Idle);
    }
    public virtual bool IsDead()
    {
        return (m_State == State.Dead);
    }
    public virtual bool IsDeadOrDying()
    {
        return m_State == State.Dead || m_State == State.Dying;
    }
    public override bool IsTargetable()
    {
        return !IsDeadOrDying();
    }

    public override bool IsCrouching()
    {
        return m_Crouching;
    }
    /// <summary>
    /// Cover only counts when the unit is crouching and the grid says cover between the attacker's
    /// square and this unit's square protects it.
    /// </summary>
    public override bool IsInCover(GridPosition from_position)
    {
        if (m_Crouching && Grid.GetDoesCoverProtect(from_position, m_GridPosition))
        {
            return true;
        }
        else
        {
            return false;
        }
        
    }
    public virtual int GetAP()
    {
        return m_ActionPoints;
    }
    public virtual int GetAPToFire()
    {
        return m_Type.ActionPointsToFire;
    }
    public virtual float GetAbilityCharge()
    {
        return m_AbilityCharge;
    }
    public virtual void SetAbilityCharge(float charge)
    {
        m_AbilityCharge = charge;
    }
    public virtual float GetAbilityRechargeAmount()
    {
        return m_AbilityRechargeAmount;
    }
    public virtual bool IsAbilityCharged()
    {
        return m_AbilityCharge >= 1.0f;
    }
    /// <summary>
    /// Per-frame step of the state machine. Each case watches its clip or timing and moves to the
    /// next state. The mesh's own Update always runs at the end, whatever the state.
    /// </summary>
    public virtual void Update()
    {
        switch (m_State)
        {
            case State.Idle:
                if (m_SkinnedMesh.HasClipFinished())
                {
                    ReturnToIdle();
                }
                break;
            case State.Running:
                // While time is paused, a running unit neither moves nor plays footsteps.
                if (!Time.IsPaused())
                {
                    // A unit that started running from a crouch first plays crouchtostand. When
                    // that ends, the flag is cleared so RunTo takes its moving branch. Passing 0
                    // points means no action points are charged twice.
                    if (m_Crouching)
                    {
                        if (m_SkinnedMesh.HasClipFinished())
                        {
                            m_Crouching = false;
                            RunTo(m_Route, 0);
                        }
                    }
                    else
                    {
                        Vector3 lPos = m_SkinnedMesh.GetPosition();
                        float lDist = Vector3.Distance(lPos, m_LocoTarget);

                        // Within 0.1 world units the waypoint counts as reached. If more than one
                        // entry is left, RunTo drops the reached square and heads for the next.
                        // Otherwise the route is finished and the unit idles.
                        if (lDist <= 0.1f)
                        {
                            if (m_Route.Count > 1)
                            {
                                RunTo(m_Route, 0);
                            }
                            else
                            {
                                m_Route = null;
                                ReturnToIdle();
                            }
                        }
                        else
                        {

                            // The step has a fixed length per Update, the mesh's run speed, along
                            // the unit vector toward the waypoint. It does not depend on elapsed
                            // time.
                            Vector3 current = m_SkinnedMesh.GetPosition();
                            Vector3 final = m_LocoTarget - current;
                            final.Normalize();
                            final *= m_SkinnedMesh.GetRunSpeed();
                            m_SkinnedMesh.SetPosition(current + final);

                            float elapsed_time = Time.GetTime() - m_StateStartedTime;
                            // For example, with a footstep period of 0.3 the first step sounds
                            // after 0.3 seconds and the second after 0.6, both counted from when
                            // RunTo last started the state.
                            float next_footstep = m_SkinnedMesh.GetFootstepPeriod() * (m_NumFootstepsTaken + 1);
                            if (elapsed_time > next_footstep)
                            {
                                switch (m_Type.BodyType)
                                {
                                    case BodyType.Male:
                                    case BodyType.Female:
                                        AudioManager.PlaySoundEffect("Footstep", m_SkinnedMesh.GetPosition(), final);

                                        if (m_Alliance == Alliance.Player)
                                        {
                                            // Controller rumble comes only from the player's own
                                            // units' footsteps, and robots use a different
                                            // pattern.
                                            VibrationManager.AddSource(0.05f, 0.05f, 0.0f);
                                        }
                                        break;
                                    case BodyType.Robot:
                                        AudioManager.PlaySoundEffect("Footstep_Robot", m_SkinnedMesh.GetPosition(), final);

                                        if (m_Alliance == Alliance.Player)
                                        {
                                            VibrationManager.AddSource(0.08f, 0.0f, 0.08f);
                                        }
                                        break;
                                }

                                m_NumFootstepsTaken++;
                            }
                        }
                    }
                }
                break;
            case State.Shooting:
                // Shots are taken only after the blend into the shoot clip ends. At most one shot
                // is fired per Update, when the animation time passes the next marked firing time.
                bool more_to_do = m_SkinnedMesh.GetFiringTimes().Count > m_NumShotsFired;
                if (!m_SkinnedMesh.IsBlendingIntoClip())
                {
                    if (more_to_do)
                    {
                        float next_firing_time = m_SkinnedMesh.GetFiringTimes()[m_NumShotsFired];
                        float shooting_time = m_SkinnedMesh.GetAnimationTime();
                        if (shooting_time >= next_firing_time)
                        {
                            Weapon.Type lWeaponType = Weapon.Type.Unknown;
                            if (m_Weapon != null)
                            {
                                lWeaponType = m_Weapon.GetWeaponType();
                            }
                            Vector3 from = GetGunBarrelPosition();
                            Vector3 to = m_ShootingTarget.GetMesh().GetTransformedBoundingSphere().Center;

                            // Added to ensure that player always shoot directly ahead instead
                            // of shooting at the target's centre
                            if (m_ShootingTarget.GetGridPosition().GridDistanceInt(GetGridPosition()) <= 2)
                            {
                                Vector3 offset = Grid.GetWorldPosition(m_ShootingTarget.GetGridPosition()) - Grid.GetWorldPosition(GetGridPosition());
                                to = from + offset;
                            }
                            // The height is flattened to barrel height so the bullet travels
                            // level.
                            to.Y = from.Y;

                            BulletManager.FireBullet(this, 0.0005f, GetGunBarrelPosition(), to, lWeaponType, null);

                            // Each shot rolls its own damage, so a shoot clip with three firing
                            // times calls TakeFire on the target three times.
                            m_ShootingTarget.TakeFire(GetGridPosition(), CalculateAttackDamage(this, m_ShootingTarget));
                            m_NumShotsFired++;
                        }
                    }
                }
                if (m_SkinnedMesh.HasClipFinished())
                {
                    ReturnToIdle();
                }
                break;
            case State.SpecialAttack:
                // Only the "AutoRifle" special attack fires shots. Any other special attack just
                // plays its clip until it ends.
                if (m_SkinnedMesh.GetSpecialAttack().Equals("AutoRifle"))
                {
                    bool more_to_do2 = m_SkinnedMesh.GetFiringTimes().Count > m_NumShotsFired;
                    if (!m_SkinnedMesh.IsBlendingIntoClip())
                    {
                        if (more_to_do2)
                        {
                            float next_firing_time = m_SkinnedMesh.GetFiringTimes()[m_NumShotsFired];
                            float shooting_time = m_SkinnedMesh.GetAnimationTime();
                            if (shooting_time >= next_firing_time)
                            {
                                Weapon.Type lWeaponType = Weapon.Type.Unknown;
                                if (m_Weapon != null)
                                {
                                    lWeaponType = m_Weapon.GetWeaponType();
                                }
                                // Shots alternate barrels: even counts use barrel 0 and odd counts
                                // use barrel 1. Each shot follows its barrel's facing, not the
                                // target.
                                int lBarrel = m_NumShotsFired % 2;
                                Vector3 from = GetGunBarrelPosition(lBarrel);
                                Vector3 direction = GetGunBarrelDirection(lBarrel);
                                Vector3 to = from + direction;

                                to.Y = from.Y;
                                BulletManager.FireBullet(this, 0.0005f, from, to, lWeaponType, (float?)5.0f);

                                // The bullet is always drawn, but damage lands only with line of
                                // sight and when the target is not protected by cover.
                                if (Grid.GetLineOfSight(m_GridPosition, m_ShootingTarget.GetGridPosition()) && !m_ShootingTarget.IsInCover(m_GridPosition))
                                {
                                    m_ShootingTarget.TakeFire(GetGridPosition(), CalculateAttackDamage(this, m_ShootingTarget));
                                }
                                m_NumShotsFired++;
                            }
                        }
                    }
                }
                if (m_SkinnedMesh.HasClipFinished())
                {
                    ReturnToIdle();
                }
                break;

            case State.UsingItem:
                if (m_SkinnedMesh.HasClipFinished())
                {
                    ReturnToIdle();
                }
                break;

            case State.UsingAbility:
                if (m_SkinnedMesh.HasClipFinished())
                {
                    ReturnToIdle();
                }
                break;

            case State.Taking_Fire:
                if (m_SkinnedMesh.HasClipFinished())
                {
                    ReturnToIdle();
                }
                break;
            case State.Dying:

                // Body-fall sounds play twice, 0.55 and 0.45 seconds before the death clip ends.
                // For example, a 2-second clip started at time 10 plays them at 11.45 and 11.55.
                float corpse_fall_time_1 = 0.55f;
                float corpse_fall_time_2 = 0.45f;

                float corpse_1 = m_StateStartedTime + m_SkinnedMesh.GetCurrentClipDuration() - corpse_fall_time_1;
                float corpse_2 = m_StateStartedTime + m_SkinnedMesh.GetCurrentClipDuration() - corpse_fall_time_2;
                float prev_time = Time.GetTime() - Time.GetElapsedTime();
                // The time is tested as crossing a mark between the previous and current frame, so
                // each sound plays once no matter the frame rate.
                if (prev_time < corpse_1 && Time.GetTime() >= corpse_1 || prev_time < corpse_2 && Time.GetTime() >= corpse_2)
                {
                    switch (m_Type.BodyType)
                    {
                        case BodyType.Male:
                        case BodyType.Female:
                            AudioManager.PlaySoundEffect("BodyFall", Grid.GetWorldPosition(GetGridPosition()), Vector3.Zero);
                            break;
                        case BodyType.Robot:
                            AudioManager.PlaySoundEffect("RobotFall", Grid.GetWorldPosition(GetGridPosition()), Vector3.Zero);
                            break;
                    }
                }

                // Dead is entered only when the die clip ends, and from then on IsDead is true.
                if (m_SkinnedMesh.HasClipFinished())
                {
                    m_State = State.Dead;
                }
                break;

            case State.GettingUp:
                if (m_SkinnedMesh.HasClipFinished())
                {
                    ReturnToIdle();
                }
                break;

            case State.Stunned:
                // Stunned robots sometimes throw sparks and a quiet spark sound, when
                // RandomNG.GetInt(120) returns 0 on that frame.
                if (m_Type.BodyType == BodyType.Robot)
                {
                    Vector3 spark_pos = GetModelCentre();
                    if (RandomNG.GetInt(120) == 0)
                    {
                        AudioManager.PlaySoundEffect("Spark_Quiet", spark_pos, Vector3.Zero);
                        GraphicsManager.s_SparkParticles.AddParticles(spark_pos, MathUtils.GetRandomVector3() * 10.0f, 20);
                    }
                }
                break;
        }
        m_SkinnedMesh.Update();
    }
    public Matrix GetGunBarrelMatrix()
    {
        return GetGunBarrelMatrix(0);
    }
    /// <summary>
    /// Finds where shots come from, in this order: the held weapon's barrel (the index is not used
    /// then), a gunbarrel0 or gunbarrel1 bone, the biped right hand, the right or left wrist by
    /// index, and last the mesh's own transform.
    /// </summary>
    public Matrix GetGunBarrelMatrix(int barrel_index)
    {
        if (m_Weapon != null)
        {
            return m_Weapon.GetBarrelMatrix();
        }

        if (barrel_index == 0 && m_SkinnedMesh.HasBone("gunbarrel0"))
        {
            return m_SkinnedMesh.GetBoneWorldMatrix("gunbarrel0");
        }
        if (barrel_index == 1 && m_SkinnedMesh.HasBone("gunbarrel1"))
        {
            return m_SkinnedMesh.GetBoneWorldMatrix("gunbarrel1");
        }

        if (m_SkinnedMesh.HasBone("Bip01 R Hand"))
        {
            return m_SkinnedMesh.GetBoneWorldMatrix("Bip01 R Hand");
        }

        if (barrel_index == 0 && m_SkinnedMesh.HasBone("rt_wrist"))
        {
            return m_SkinnedMesh.GetBoneWorldMatrix("rt_wrist");
        }
        if (barrel_index == 1 && m_SkinnedMesh.HasBone("lf_wrist"))
        {
            return m_SkinnedMesh.GetBoneWorldMatrix("lf_wrist");
        }

        return m_SkinnedMesh.GetTransform();
    }

    public Vector3 GetGunBarrelPosition()
    {
        return GetGunBarrelPosition(0);
    }
    public Vector3 GetGunBarrelPosition(int barrel_index)
    {
        Matrix matrix = GetGunBarrelMatrix(barrel_index);
        return matrix.Translation;
    }

    public Vector3 GetGunBarrelDirection()
    {
        return GetGunBarrelDirection(0);
    }
    /// <summary>
    /// Uses the matrix's Backward vector, which in XNA is its +Z axis. That matches the +Z
    /// reference direction used for facing angles in this class.
    /// </summary>
    public Vector3 GetGunBarrelDirection(int barrel_index)
    {
        Matrix matrix = GetGunBarrelMatrix(barrel_index);
        return matrix.Backward;
    }

    /// <summary>
    /// A stealthed body and weapon are not drawn opaque and appear only through DrawTransparent.
    /// The route overlay is still drawn.
    /// </summary>
    public virtual void DrawOpaque()
    {
        if (!m_StealthActive)
        {
            m_SkinnedMesh.DrawOpaque(1.0f);

            if (m_Weapon != null)
            {
                m_Weapon.GetMesh().DrawOpaque(1.0f);
            }
        }

        // Each remaining waypoint gets a half-transparent yellow 1×1 quad, 0.5 each way from the
        // square's centre and raised 0.002.
        if (m_Route != null)
        {
            foreach (GridPosition position in m_Route)
            {
                Vector3 mid_position = Grid.GetWorldPosition(position);
                float d = 0.5f;
                float y = 0.002f;
                Primitives.AddQuad(mid_position + new Vector3(-d, y, -d), mid_position + new Vector3(-d, y, d), mid_position + new Vector3(d, y, -d), mid_position + new Vector3(d, y, d), new Color(255, 255, 0, 128));
            }
        }
    }
    /// <summary>
    /// The skeleton pose is advanced here, not in Update. It happens only for a living unit that is
    /// busy, or whose bounds touch the camera or light frustum. Otherwise elapsed animation time is
    /// cleared, so offscreen idle units do not build up animation time.
    /// </summary>
    public virtual void DrawShadow()
    {
        bool did_update_anim = false;
        if(!IsDead())
        {
            Camera lCurrentCamera = CameraManager.GetCurrentCamera();
            if (m_State != State.Idle || 
                lCurrentCamera.GetFrustum().Contains(m_SkinnedMesh.GetTransformedBoundingBox()) != ContainmentType.Disjoint ||
                lCurrentCamera.GetLightFrustum().Contains(m_SkinnedMesh.GetTransformedBoundingBox()) != ContainmentType.Disjoint)
            {
                m_SkinnedMesh.UpdateAnimation();
                // The weapon follows the newly updated pose so it stays attached to the hand or
                // barrel bone.
                if (m_Weapon != null)
                {
                    m_Weapon.Update(m_SkinnedMesh);
                }

                did_update_anim = true;
            }
        }
        if(!did_update_anim)
        {
            m_SkinnedMesh.ClearElapsedAnimationTime();
        }

        // A stealthed unit casts no shadow, but its animation has already been updated above.
        if (m_StealthActive)
        {
            return;
        }

        m_SkinnedMesh.DrawShadow();
        if (m_Weapon != null)
        {
            m_Weapon.Update(m_SkinnedMesh);
        }

        if (m_Weapon != null)
        {
            m_Weapon.GetMesh().DrawShadow();
        }
    }
    public virtual void DrawTransparent()
    {
        // Stealth switches the body and weapon to the "Stealth" technique only for this draw. It
        // then restores "BasicEffect" so the opaque and shadow passes are unchanged.
        if (m_StealthActive)
        {
            m_SkinnedMesh.SetAllTechniques("Stealth");
            m_SkinnedMesh.DrawTransparent(STEALTH_ALPHA);
            m_SkinnedMesh.SetAllTechniques("BasicEffect");

            if (m_Weapon != null)
            {
                m_Weapon.GetMesh().SetAllTechniques("Stealth");
                m_Weapon.GetMesh().DrawTransparent(STEALTH_ALPHA);
                m_Weapon.GetMesh().SetAllTechniques("BasicEffect");
            }
        }
        else
        {
            m_SkinnedMesh.DrawTransparent(1.0f);

            if (m_Weapon != null)
            {
                m_Weapon.GetMesh().DrawTransparent(1.0f);
            }
        }

        m_SkinnedMesh.DrawTransparent(-1.0f);
    }

    /// <summary>
    /// Must be called after construction and before any method that touches the mesh. It creates
    /// the mesh, places it on the current grid square, turns it to the definition's starting
    /// rotation, and keeps the content manager for later weapon and reload calls.
    /// </summary>
    public void Load(ContentManager content)
    {
        m_SkinnedMesh = new SkinnedMesh(m_Scale);
        m_SkinnedMesh.Load(content, m_ModelNames);

        Vector3 world_position = Grid.GetWorldPosition(m_GridPosition);
        m_SkinnedMesh.SetPosition(world_position);
        // A character made by name has no def: it keeps its default rotation and is not dead.
        if (m_Def != null)
        {
            // The starting rotation is counted in quarter turns, so a value of 2 faces the mesh
            // 180 degrees.
            m_SkinnedMesh.SetRotationYDegrees(90.0f * m_Def.mStartingRotation);
        }

        m_ContentManager = content;
        
        if (m_SkinnedMesh.HasClip("idle"))
        {
            m_SkinnedMesh.StartClip("idle", true);
            m_SkinnedMesh.RandomiseCurrentAnimationPoint();
        }

        // The weapon is chosen by a substring of the first model name. Other models get no weapon
        // and shoot from bones or the mesh transform.
        if (m_ModelNames[0].Contains("Paul"))
        {
            string[] weapon_model_names = {"Weapons\\pistol"};
            GiveWeapon(0.00025f, weapon_model_names, Weapon.Type.Pistol);
        }
        else if (m_ModelNames[0].Contains("BWom0002"))
        {
            string[] weapon_model_names = { "Weapons\\FuturisticRifle_Lod0", "Weapons\\FuturisticRifle_Lod1" };
            GiveWeapon(0.01f, weapon_model_names, Weapon.Type.SniperRifle);
        }
        else if (m_ModelNames[0].Contains("Assassin"))
        {
            string[] weapon_model_names = { "Weapons\\pistol" };
            GiveWeapon(0.00025f, weapon_model_names, Weapon.Type.Pistol);
        }

        // A definition marked dead starts in Dying with a non-looping die clip. Update then moves
        // it to Dead once the clip finishes.
        if (m_Def != null && m_Def.mDead && m_SkinnedMesh.HasClip("die"))
        {
            m_SkinnedMesh.StartClip("die", false);
            m_SkinnedMesh.SetAnimationTime(m_SkinnedMesh.GetAnimationTime());
            m_State = State.Dying;
        }
    }

    /// <summary>
    /// In play mode, on a profile completed at least once, an enemy gets 1.25 times max health (100
    /// becomes 125) and flat attack and defense bonuses. Otherwise the stored upgrades for this
    /// name are added, and no upgrades means no change.
    /// </summary>
    public void ApplyUpgrades()
    {
        if (GameModeManager.GetCurrentMode() == GameModeManager.s_PlayGameMode && Profile.GetCurrentProfile().m_NumTimesCompleted > 0 && GetAlliance() == Alliance.Enemy)
        {
            m_MaxHealth = (int)(m_MaxHealth * SIDE_DAMAGE_SCALE);
            m_Health = m_MaxHealth;
            m_AttackBoost = 10.0f;
            m_DefenseBoost = 5.0f;
        }
        else
        {
            int[] lUpgrades = Profile.GetUpgradesForCharacter(m_Name.GetString());
            if (lUpgrades == null)
            {
                return;
            }


            // lUpgrades must have at least UpgradeCategory.Count entries, and each count must not
            // exceed the length of that category's UPGRADE_VALUES row.
            for (int ii = 0; ii < (int)UpgradeCategory.Count; ++ii)
            {
                // Each category adds the first num_upgrades values of its row. For example, a
                // Health count of 2 with row values 10 and 20 adds 30 and refills health to the
                // new maximum.
                int num_upgrades = lUpgrades[ii];
                UpgradeCategory category = (UpgradeCategory)ii;
                switch (category)
                {
                    case UpgradeCategory.Health:
                        for (int jj = 0; jj < num_upgrades; jj++)
                        {
                            m_MaxHealth += (int)UpgradeInfo.UPGRADE_VALUES[ii][jj];
                            m_Health = m_MaxHealth;
                        }
                        break;
                    case UpgradeCategory.AP:
                        for (int jj = 0; jj < num_upgrades; jj++)
                        {
                            m_MaxActionPoints += (int)UpgradeInfo.UPGRADE_VALUES[ii][jj];
                            m_ActionPoints = m_MaxActionPoints;
                        }
                        break;
                    case UpgradeCategory.Attack:
                        for (int jj = 0; jj < num_upgrades; jj++)
                        {
                            m_AttackBoost += (int)UpgradeInfo.UPGRADE_VALUES[ii][jj];
                        }
                        break;
                    case UpgradeCategory.Defense:
                        for (int jj = 0; jj < num_upgrades; jj++)
                        {
                            m_DefenseBoost += (int)UpgradeInfo.UPGRADE_VALUES[ii][jj];
                        }
                        break;

                    case UpgradeCategory.AbilityRecharge:
                        for (int jj = 0; jj < num_upgrades; jj++)
                        {
                            // Ability recharge values are added without the int cast used for the
                            // other categories, so fractional increases count.
                            m_AbilityRechargeAmount += UpgradeInfo.UPGRADE_VALUES[ii][jj];
                        }
                        break;
                }
            }
        }
    }

    public virtual SkinnedMesh GetSkinnedMesh()
    {
        return m_SkinnedMesh;
    }
    public override Mesh GetMesh()
    {
        return m_SkinnedMesh;
    }

    /// <summary>
    /// Teleports the unit. The logical square and the mesh position change together, without
    /// animation or action point cost.
    /// </summary>
    public void SetGridPosition(GridPosition grid_position)
    {
        m_GridPosition = grid_position;
        Vector3 world_position = Grid.GetWorldPosition(grid_position);

        m_SkinnedMesh.SetPosition(world_position);
    }

    /// <summary>
    /// Starts or continues movement along waypoints. The first entry is taken to be the square
    /// being left and is removed, and the unit faces the next entry and heads for it. num_points is
    /// subtracted every call, so continuations from Update pass 0.
    /// </summary>
    public void RunTo(List<GridPosition> waypoints, int num_points)
    {
        m_State = State.Running;
        m_StateStartedTime = Time.GetTime();
        m_NumFootstepsTaken = 0;
        m_Route = waypoints;

        // From a crouch, only the stand-up clip plays here. The route is left untouched until
        // Update calls again after the clip ends.
        if (m_Crouching)
        {
            if (m_SkinnedMesh.HasClip("crouchtostand"))
            {
                m_SkinnedMesh.BlendIntoClip("crouchtostand", false, ANIMATION_BLEND_IN_TIME, false);
            }
        }
        else
        {
            // The caller's list is changed in place. On this branch it needs at least two entries
            // so that one remains after the removal.
            m_Route.Remove(m_Route[0]);

            m_LocoTarget = Grid.GetWorldPosition(m_Route[0]);

            // The logical square moves to the next waypoint as soon as the unit sets off, not when
            // it arrives.
            m_GridPosition = m_Route[0];

            Vector3 lAimVector = m_LocoTarget - m_SkinnedMesh.GetPosition();

            // The yaw is measured from +Z around the up axis. The rotation replaces the whole
            // transform, and the position is kept.
            float lAngle = MathUtils.AngleBetweenVectors(new Vector3(0.0f, 0.0f, 1.0f), lAimVector, Vector3.Up);

            Matrix lTempMatrix = Matrix.CreateFromAxisAngle(Vector3.Up, lAngle);
            lTempMatrix.Translation = m_SkinnedMesh.GetPosition();
            m_SkinnedMesh.SetTransform(lTempMatrix);


            if (m_SkinnedMesh.HasClip("run"))
            {
                m_SkinnedMesh.BlendIntoClip("run", true, ANIMATION_BLEND_IN_TIME, false);
            }
            else if (m_SkinnedMesh.HasClip("injuredwalk"))
            {
                m_SkinnedMesh.BlendIntoClip("injuredwalk", true, ANIMATION_BLEND_IN_TIME, false);
            }
        }
        m_ActionPoints -= num_points;
    }
    public virtual GridPosition? GetRunTarget()
    {
        if (m_Route != null)
        {
            return m_Route[m_Route.Count - 1];
        }
        return null;
    }

    /// <summary>
    /// Returns false and changes nothing when action points are short of the type's firing cost.
    /// Otherwise it pays, faces the target, and starts the shoot clip, whose firing times Update
    /// turns into shots.
    /// </summary>
    public virtual bool Shoot(TargetableObject target)
    {
        if (m_ActionPoints >= GetAPToFire())
        {
            m_ActionPoints -= GetAPToFire();
        }
        else
        {
            return false;
        }

        Vector3 mesh_centre = target.GetMesh().GetPosition();
        Vector3 d = target.GetMesh().GetTransformedBoundingSphere().Center - mesh_centre;

        SetFacing(target.GetGridPosition());

        // Without a "shoot" clip the state stays unchanged, so Update never fires at the stored
        // target.
        if (m_SkinnedMesh.HasClip("shoot"))
        {
            m_SkinnedMesh.BlendIntoClip("shoot", false, ANIMATION_BLEND_IN_TIME, true);
            m_State = State.Shooting;
            m_StateStartedTime = Time.GetTime();
        }
        m_ShootingTarget = target;
        m_NumShotsFired = 0;

        return true;
    }
    /// <summary>
    /// Allowed only when the mesh names a special attack. It uses the same action point cost and
    /// shoot clip as Shoot but enters SpecialAttack, and it does not turn to face the target.
    /// </summary>
    public virtual bool DoSpecialAttack(TargetableObject main_target)
    {
        if (m_SkinnedMesh.GetSpecialAttack().Length > 0)
        {
            if (m_ActionPoints >= GetAPToFire())
            {
                m_ActionPoints -= GetAPToFire();
            }
            else
            {
                return false;
            }

            Vector3 mesh_centre = main_target.GetMesh().GetPosition();
            Vector3 d = main_target.GetMesh().GetTransformedBoundingSphere().Center - mesh_centre;

            if (m_SkinnedMesh.HasClip("shoot"))
            {
                m_SkinnedMesh.BlendIntoClip("shoot", false, ANIMATION_BLEND_IN_TIME, true);
                m_State = State.SpecialAttack;
                m_StateStartedTime = Time.GetTime();
            }
            m_ShootingTarget = main_target;
            m_NumShotsFired = 0;

            return true;
        }
        return false;
    }


    /// <summary>
    /// When crouching, the height is halved. For example, a bounding sphere centre at Y 1.6 gives
    /// 0.8, which moves hit effects, damage text and alert icons down to the crouched body.
    /// </summary>
    public virtual Vector3 GetModelCentre()
    {
        Vector3 result = m_SkinnedMesh.GetTransformedBoundingSphere().Center;
        if (m_Crouching)
        {
            result.Y = result.Y / 2.0f;
        }
        return result;
    }

    /// <summary>
    /// Applies one hit. Dying or dead units ignore it, and indestructible definitions take zero
    /// damage. The unit turns toward the attacker and health is reduced but never below zero. It
    /// then either starts dying or plays a hit reaction, and it alerts an inactive enemy.
    /// </summary>
    public override void TakeFire(GridPosition from_position, float damage)
    {
        if (m_State == State.Dying || m_State == State.Dead)
        {
            return;
        }

        if (m_Def.mIndestructible)
        {
            damage = 0.0f;
        }


        SetFacing(from_position);

        m_Health -= damage;
        m_Health = Math.Max(m_Health, 0.0f);

        Vector3 lHitPosition = this.GetModelCentre();
        GuiManager.GetGui3DComponent().AddDamageText(lHitPosition, damage);

        switch (m_Type.BodyType)
        {
            case BodyType.Male:
            case BodyType.Female:
                for (int ii = 0; ii < 30; ii++)
                {
                    GraphicsManager.s_BloodSplurtParticles.AddParticle(lHitPosition, Vector3.Zero);
                }
                break;

            case BodyType.Robot:
                for (int ii = 0; ii < 30; ii++)
                {
                    GraphicsManager.s_SparkParticles.AddParticle(lHitPosition, Vector3.Zero);
                }
                break;
        }

        // With debug invincibility on, a killing hit leaves 0.1 health, so the unit plays a hit
        // reaction instead of dying.
        if (GameModePlayGame.s_DebugInvincibility && m_Health <= 0.0f)
        {
            m_Health = 0.1f;
        }

        if (m_Health <= 0.0f)
        {
            // Only the die-clip path records an enemy defeat with the game mode. Without the clip
            // the unit jumps straight to Dead.
            if (m_SkinnedMesh.HasClip("die"))
            {
                m_SkinnedMesh.BlendIntoClip("die", false, ANIMATION_BLEND_IN_TIME, false);
                m_State = State.Dying;
                m_StateStartedTime = Time.GetTime();

                if (m_Alliance == Alliance.Enemy)
                {
                    GameModeManager.GetCurrentMode().SaveEnemyDefeated(this);
                }
            }
            else
            {
                m_State = State.Dead;
                m_StateStartedTime = Time.GetTime();
            }

            if (m_Type.BodyType == BodyType.Robot)
            {
                SFXManager.StartProjectile(lHitPosition, new Vector3(-0.1f, 0.0f, 0.1f));
                SFXManager.StartProjectile(lHitPosition, new Vector3(0.1f, 0.1f, 0.1f));
                SFXManager.StartProjectile(lHitPosition, new Vector3(0.1f, -0.1f, 0.0f));
            }
        }
        else if (m_SkinnedMesh.HasClip("hitreaction"))
        {
            m_SkinnedMesh.BlendIntoClip("hitreaction", false, ANIMATION_BLEND_IN_TIME, true);
            m_State = State.Taking_Fire;
            m_StateStartedTime = Time.GetTime();
        }

        // A hit cry or spark sound plays only when RandomNG.GetInt(3) returns 0.
        if (RandomNG.GetInt(3) == 0)
        {
            switch (m_Type.BodyType)
            {
                case BodyType.Male:
                    AudioManager.PlaySoundEffect("Hitreaction_Yelp_Male", lHitPosition, Vector3.Zero);
                    break;
                case BodyType.Female:
                    AudioManager.PlaySoundEffect("Hitreaction_Yelp_Female", lHitPosition, Vector3.Zero);
                    break;
                case BodyType.Robot:
                    AudioManager.PlaySoundEffect("Hitreaction_Spark", lHitPosition, Vector3.Zero);
                    break;
            }
        }

        if (m_Alliance == Alliance.Enemy && !m_AiActivated)
        {
            Alert();
        }

        if (m_Alliance == Alliance.Player)
        {
            // For example, 30 damage gives a scale of 0.5, so the two rumble sources get 0.3, then
            // 0.1 and 0.5. Damage of 60 or more gives full strength.
            float vibration_scale = damage / 60.0f; // based on default firing rates
            vibration_scale = MathHelper.Clamp(vibration_scale, 0.0f, 1.0f);
            VibrationManager.AddSource(0.08f, 0.6f * vibration_scale, 0.0f);
            VibrationManager.AddSource(0.12f, 0.2f * vibration_scale, 1.0f * vibration_scale);
        }
    }
    /// <summary>
    /// Definitions marked never-activates ignore alerts. Otherwise the AI is activated, which also
    /// lets StartTurn drop an enemy's stealth and ReturnToIdle choose the alert idle.
    /// </summary>
    public virtual void Alert()
    {
        if(!m_Def.mNeverActivates)
        {
            m_AiActivated = true;
            GuiManager.GetGui3DComponent().AddAlertIcon(GetModelCentre() + new Vector3(0.0f, 0.5f, 0.0f));

            AudioManager.PlaySoundEffect("Alert", GetModelCentre(), Vector3.Zero);
        }
    }

    /// <summary>
    /// Turns the mesh to face a grid square's world position, keeping its location. The yaw is
    /// measured from +Z, as in RunTo.
    /// </summary>
    public virtual void SetFacing(GridPosition position)
    {
        Vector3 lWorldPosition = Grid.GetWorldPosition(position);
        Vector3 lAimVector = lWorldPosition - m_SkinnedMesh.GetPosition();

        float lAngle = MathUtils.AngleBetweenVectors(new Vector3(0.0f, 0.0f, 1.0f), lAimVector, Vector3.Up);


        Matrix lTransform = Matrix.CreateFromAxisAngle(Vector3.Up, lAngle);
        lTransform.Translation = m_SkinnedMesh.GetPosition();
        m_SkinnedMesh.SetTransform(lTransform);
    }
    /// <summary>
    /// Breaks the mesh transform into scale, rotation and translation. When that fails it returns
    /// zero. GetRelativeAngleToTarget reads the X component as the yaw.
    /// </summary>
    public virtual Vector3 GetCurrentRotation()
    {
        Matrix lTransform = m_SkinnedMesh.GetTransform();
        Vector3 lScale, lTranslation;
        Quaternion lRotation;
        if (lTransform.Decompose(out lScale, out lRotation, out lTranslation))
        {
            Vector3 lResult = MathUtils.QuaternionToYawPitchRoll(lRotation);
            return lResult;
        }
        else
        {
            return Vector3.Zero;
        }
    }
    public virtual float GetAbsoluteAngleToTarget(Vector3 target)
    {
        Vector3 lCentrePosition = m_SkinnedMesh.GetPosition();
        Vector3 lAimVector = target - lCentrePosition;

        return MathUtils.AngleBetweenVectors(new Vector3(0.0f, 0.0f, 1.0f), lAimVector, Vector3.Up);
    }

    /// <summary>
    /// The target's angle minus the unit's own yaw, wrapped into the range -π to π, so 0 is
    /// straight ahead and ±π is directly behind.
    /// </summary>
    public virtual float GetRelativeAngleToTarget(Vector3 target)
    {
        float lAngle = GetAbsoluteAngleToTarget(target);

        float lCharacterRotation = GetCurrentRotation().X;

        float lResult = lAngle - lCharacterRotation;
        lResult = MathHelper.WrapAngle(lResult);

        return lResult;
    }
    public virtual Quadrant GetRelativeQuadrantToTarget(GridPosition target)
    {
        return GetRelativeQuadrantToTarget(Grid.GetWorldPosition(target));
    }
    /// <summary>
    /// Within 45 degrees of straight ahead is Front, within 45 degrees of straight behind is Rear,
    /// and between them the sign picks the side. For example, +1.0 rad is Side_Right and -1.0 rad
    /// is Side_Left.
    /// </summary>
    public virtual Quadrant GetRelativeQuadrantToTarget(Vector3 target)
    {
        float lAngle = GetRelativeAngleToTarget(target);
        float lAbsValue = Math.Abs(lAngle);

        if (lAbsValue <= MathHelper.PiOver4)
        {
            return Quadrant.Front;
        }
        else if (lAbsValue >= MathHelper.Pi - MathHelper.PiOver4)
        {
            return Quadrant.Rear;
        }
        else if (lAngle > 0.0f)
        {
            return Quadrant.Side_Right;
        }
        else
        {
            return Quadrant.Side_Left;
        }
    }

    /// <summary>
    /// Spotting needs the square to be within the shared table's distance for its quadrant (front
    /// 12, sides 6, rear 2) and in line of sight. A square 5 away directly behind the unit is not
    /// spotted.
    /// </summary>
    public virtual bool CanSpot(GridPosition position)
    {
        int lDist = m_GridPosition.GridDistanceInt(position);
        Quadrant lRelQuad = GetRelativeQuadrantToTarget(Grid.GetWorldPosition(position));
        int lActivationDist = s_ActivationDistances[((int)lRelQuad)];
        if (lDist <= lActivationDist && Grid.GetLineOfSight(m_GridPosition, position))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Health is capped at max, and the text shows only what was actually gained. At 90 of 100,
    /// healing 25 shows 10.
    /// </summary>
    public virtual void Heal(float health)
    {
        float pre_health = m_Health;
        m_Health += health;
        m_Health = Math.Min(m_Health, m_MaxHealth);

        float health_inc = m_Health - pre_health;
        GuiManager.GetGui3DComponent().AddHealText(GetModelCentre(), health_inc);
    }

    /// <summary>
    /// Sets health directly, with no max cap, and plays a get-up clip when there is one. Otherwise
    /// it goes straight back to an idle pose.
    /// </summary>
    public virtual void Resurrect(float starting_health)
    {
        m_Health = starting_health;

        if (m_SkinnedMesh.HasClip("getup"))
        {
            m_SkinnedMesh.BlendIntoClip("getup", false, ANIMATION_BLEND_IN_TIME, false);
            m_State = State.GettingUp;
            m_StateStartedTime = Time.GetTime();
        }
        else
        {
            ReturnToIdle();
        }
    }

    public virtual void ActivateStealth()
    {
        m_StealthActive = true;
    }
    public override bool IsStealthActive()
    {
        return m_StealthActive;
    }

    /// <summary>
    /// Robots freeze their current clip, and others loop a dizzy clip. The flag holds the unit in
    /// Stunned, through ReturnToIdle too, until StartTurn clears it.
    /// </summary>
    public virtual void Stun()
    {
        m_Stunned = true;

        if (m_Type.BodyType == BodyType.Robot)
        {
            m_SkinnedMesh.StopClip();
        }
        else if (m_SkinnedMesh.HasClip("dizzy"))
        {
            m_SkinnedMesh.BlendIntoClip("dizzy", true, ANIMATION_BLEND_IN_TIME, false);
        }

        m_Crouching = false;
        m_State = State.Stunned;
        m_StateStartedTime = Time.GetTime();

    }

    public override bool IsStunned()
    {
        return m_Stunned;
    }

    /// <summary>
    /// Pays the item's action point cost and plays the use clip. m_State is left unchanged.
    /// </summary>
    public virtual void UseItem(InventoryItem item)
    {
        m_ActionPoints -= item.GetAPCost();

        if (m_SkinnedMesh.HasClip("useitem"))
        {
            m_SkinnedMesh.BlendIntoClip("useitem", false, ANIMATION_BLEND_IN_TIME, false);
        }
    }

    /// <summary>
    /// Like UseItem, and it also empties the ability charge so the ability must recharge over later
    /// turns.
    /// </summary>
    public virtual void UseAbility(SpecialAbility ability)
    {
        m_ActionPoints -= ability.GetAPCost();
        m_AbilityCharge = 0.0f;

        if (m_SkinnedMesh.HasClip("useitem"))
        {
            m_SkinnedMesh.BlendIntoClip("useitem", false, ANIMATION_BLEND_IN_TIME, false);
        }
    }

    public GridCharacterDef GetDef()
    {
        return m_Def;
    }
    public CharacterType GetCharacterType()
    {
        return m_Type;
    }
    public string GetSpecialAttack()
    {
        return m_SkinnedMesh.GetSpecialAttack();
    }

    /// <summary>
    /// Scales damage from 1.0 at minimum range down to 0.5 at maximum range. It is halved in cover,
    /// times 1.25 from the side and 1.5 from the rear. For example, range 1 to 9 at distance 5
    /// gives 0.75, and from the rear in cover 0.75 × 0.5 × 1.5 = 0.5625.
    /// </summary>
    public float CalculateAttackDamageProportion(GridCharacter lAttacker, TargetableObject lTarget)
    {
        GridCharacter lGridCharacter = lTarget as GridCharacter;
        float lMinDist = lAttacker.GetWeaponRangeMin();
        float lMaxDist = lAttacker.GetWeaponRangeMax();
        // The grid distance is rounded down before scaling, so 5.7 squares counts as 5.
        float lTargetDist = (float)(Math.Floor(lAttacker.GetGridPosition().GridDistance(lTarget.GetGridPosition())));

        float lTargetLocationDist = (lTargetDist - lMinDist) / (lMaxDist - lMinDist);
        float lResult = 1.0f - (lTargetLocationDist * 0.5f);

        if (lGridCharacter != null)
        {
            if (lGridCharacter.IsInCover(lAttacker.GetGridPosition()))
            {
                lResult *= 0.5f;
            }

            // The quadrant is judged from the target's facing toward the attacker, so hitting its
            // back gets the rear bonus.
            Quadrant lDir = lGridCharacter.GetRelativeQuadrantToTarget(lAttacker.GetMesh().GetPosition());
            switch (lDir)
            {
                case Quadrant.Front:
                    //no factor
                    break;
                case Quadrant.Side_Left:
                case Quadrant.Side_Right:
                    lResult *= GridCharacter.SIDE_DAMAGE_SCALE;
                    break;
                case Quadrant.Rear:
                    lResult *= GridCharacter.REAR_DAMAGE_SCALE;
                    break;
            }
        }

        return lResult;
    }
    /// <summary>
    /// Weapon damage times the proportion, times a random roll from RandomNG between 0.8 and 1.2.
    /// Then the target character's defense is subtracted, the result is held at zero or above, and
    /// it is rounded down. Non-character targets have no defense subtracted.
    /// </summary>
    public float CalculateAttackDamage(GridCharacter lAttacker, TargetableObject lTarget)
    {
        GridCharacter lGridCharacter = lTarget as GridCharacter;
        float lAttackStrength = lAttacker.GetWeaponDamage();
        float lAttackScale = CalculateAttackDamageProportion(lAttacker, lTarget);

        float lDamage = lAttackScale * lAttackStrength;
        float lRandomRoll = RandomNG.GetFloat(0.8f, 1.2f);
        lDamage *= lRandomRoll;

        if (lGridCharacter != null)
        {
            lDamage -= lGridCharacter.GetDefense();

            if (lDamage < 0.0f)
            {
                lDamage = 0.0f;
            }
        }

        return (float)Math.Floor(lDamage);
    }

    /// <summary>
    /// The same as CalculateAttackDamage without the random roll. For example, 50 damage at
    /// proportion 0.75 against 5 defense gives 37.5 - 5 = 32.5, which rounds down to 32.
    /// </summary>
    public float EstimateAttackDamage(GridCharacter attacker, TargetableObject target)
    {
        GridCharacter lGridCharacter = target as GridCharacter;
        float lAttackStrength = attacker.GetWeaponDamage();
        float lAttackScale = CalculateAttackDamageProportion(attacker, target);

        float lDamage = lAttackScale * lAttackStrength;

        if (lGridCharacter != null)
        {
            lDamage -= lGridCharacter.GetDefense();

            if (lDamage < 0.0f)
            {
                lDamage = 0.0f;
            }
        }

        return (float)Math.Floor(lDamage);
    }

    public List<SpecialAbility> GetAbilities()
    {
        return m_Abilities;
    }

    public void GenerateValidTargetList(List<TargetableObject> list)
    {
        GenerateValidTargetList(GetGridPosition(), list);
    }
    /// <summary>
    /// Rebuilds the list from empty, and leaves it empty when action points cannot pay for a shot.
    /// Range checks include both ends, so with range 1 to 6 a distance of 6 is added and 0 is not.
    /// </summary>
    public void GenerateValidTargetList(GridPosition from_pos, List<TargetableObject> list)
    {
        list.Clear();

        if (m_ActionPoints < GetAPToFire())
        {
            return;
        }

        int num_characters = PopulationManager.GetNumCharacters();
        for (int ii = 0; ii < num_characters; ii++)
        {
            GridCharacter lCharacter = PopulationManager.GetCharacter(ii);
            // Characters must be someone else, on an opposing alliance, and targetable, which
            // leaves out dying and dead units.
            if (this != lCharacter && IsOpposingAlliance(lCharacter.GetAlliance()) && lCharacter.IsTargetable())
            {
                int lDist = from_pos.GridDistanceInt(lCharacter.GetGridPosition());
                if (lDist <= GetWeaponRangeMax() && lDist >= GetWeaponRangeMin() && Grid.GetLineOfSight(from_pos, lCharacter.GetGridPosition()))
                {
                    list.Add(lCharacter);
                }
            }
        }

        int num_vehicles = VehicleManager.GetNumVehicles();
        for (int ii = 0; ii < num_vehicles; ii++)
        {
            Vehicle lVehicle = VehicleManager.GetVehicle(ii);
            if (IsOpposingAlliance(lVehicle.GetAlliance()) && lVehicle.IsTargetable())
            {
                // A vehicle's distance is taken to its nearest occupied square, while line of
                // sight is checked to its main grid position, with the vehicle passed to the
                // check.
                int lDist = from_pos.GridDistanceInt(lVehicle.GetClosestGridPosition(from_pos));
                if (lDist <= GetWeaponRangeMax() && lDist >= GetWeaponRangeMin() && Grid.GetLineOfSight(from_pos, lVehicle.GetGridPosition(), lVehicle))
                {
                    list.Add(lVehicle);
                }
            }
        }


        // Only cover pieces currently visible to the cover manager are considered, filtered by
        // alliance, targetability, range and line of sight like the other targets.
        List<Cover> cover_list = CoverManager.GetAllVisibleCover();
        foreach (Cover lCover in cover_list)
        {
            if (IsOpposingAlliance(lCover.GetAlliance()) && lCover.IsTargetable())
            {
                int lDist = from_pos.GridDistanceInt(lCover.GetGridPosition());
                if (lDist <= GetWeaponRangeMax() && lDist >= GetWeaponRangeMin() && Grid.GetLineOfSight(from_pos, lCover.GetGridPosition(), lCover))
                {
                    list.Add(lCover);
                }
            }
        }
    }
}
