/*
 * Models a level vehicle that can stand still, drive a straight route, and be shot until it blows
 * up. A Vehicle is built from a VehicleDef, but its type, mesh and health come only from Load, so
 * Load must run before positioning, drawing or damage. Each Update acts on the current state:
 * Driving_Route moves toward the route's finish, and TakeFire at zero health switches to
 * Blowing_Up. After BLOW_UP_DROP_TIME that becomes Destroyed, which emits smoke and fire on every
 * update. VehicleRoute is a plain pair of start and finish points.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

public class VehicleRoute
{
    public Vector3 m_Start { get; set; }
    public Vector3 m_Finish { get; set; }

    public VehicleRoute()
    {
        m_Start = Vector3.Zero;
        m_Finish = Vector3.Zero;
    }

    public VehicleRoute( Vector3 start, Vector3 finish )
    {
        m_Start  = start;
        m_Finish = finish;
    }
}

public class Vehicle : TargetableObject
{
    protected enum State
    {
        Idle,
        Driving_Route,
        Blowing_Up,
        Destroyed
    };

    /// <summary>
    /// Time from reaching zero health to entering the Destroyed state, measured with Time.GetTime.
    /// </summary>
    static protected float BLOW_UP_DROP_TIME = 2.0f;

    private VehicleDef m_Def;
    private VehicleType m_Type;
    protected Mesh m_Mesh;

    protected State m_State;

    // position
    private Matrix m_BaseTransform;

    // following a route
    protected VehicleRoute m_Route;
    protected float m_Speed;

    // turning
    protected Vector3 m_ForwardDirection;

    // Health
    protected float m_Health;
    protected Matrix m_DestroyedTransform;
    /// <summary>
    /// Set when health reaches zero; Blowing_Up compares it with the current time.
    /// </summary>
    protected float m_DestroyedTime;

    public Vehicle( VehicleDef def )
    {
        m_Def = def;
        // m_Type stays null until Load, so GetMaxHealth and any other type lookup need Load first.
        m_Type = null;
        m_State = State.Idle;
        m_Health = 0;

        m_GridPosition = m_Def.mPosition;
        m_Alliance = def.mAlliance;
        m_BaseTransform = Matrix.Identity;
        m_Route = null;
        m_Speed = 0;
        m_ForwardDirection = new Vector3( 1, 0, 0 );
        m_DestroyedTransform = Matrix.Identity;
        m_DestroyedTime = 0;
    }

    public virtual void Load( ContentManager content )
    {
        m_Type = VehicleTypes.GetType( m_Def.mDataName );

        // The mesh must exist before SetBasePosition, which writes its transform; health starts at
        // the type's maximum.
        m_Mesh = new Mesh( m_Type.scale );
        m_Mesh.Load( content, m_Type.ModelFiles );
        SetBasePosition( m_GridPosition, m_Def.mRotation );
        m_Mesh.GetVertexDataForCollisions();

        m_Health = m_Type.MaxHealth;
    }

    /// <summary>
    /// Reapplies position and rotation from the def, for use after the def's values change.
    /// </summary>
    public virtual void OnDefUpdated()
    {
        m_GridPosition = m_Def.mPosition;
        SetBasePosition( m_GridPosition, m_Def.mRotation );
    }

    public virtual VehicleDef GetDef()
    {
        return m_Def;
    }

    public virtual void Unload()
    {
        m_Mesh.Unload();
    }

    public override GridPosition GetClosestGridPosition( GridPosition to )
    {
        BoundingBox bounds = m_Mesh.GetTransformedBoundingBox();

        // get closest grid position from the unit to the bounding box of the vehicle
        Vector3 to_pos = Grid.GetWorldPosition( to );

        // Clamping each axis gives the point of the box nearest the caller's cell centre. If that
        // point still maps to the caller's own cell, as when the cell lies inside or against the
        // box, it is pushed one world unit toward the box centre and mapped again.
        to_pos = Vector3.Min( to_pos, bounds.Max );
        to_pos = Vector3.Max( to_pos, bounds.Min );

        GridPosition gp = Grid.GetGridPosition( to_pos );
        if ( gp == to )
        {
            Vector3 towardsCenter = ( ( bounds.Min + bounds.Max ) / 2.0f ) - Grid.GetWorldPosition( to );
            towardsCenter.Normalize();
            to_pos += towardsCenter;
            gp = Grid.GetGridPosition( to_pos );
        }
        return gp;
    }

    public override string GetName()
    {
        return m_Def.mName;
    }

    public override Mesh GetMesh()
    {
        return m_Mesh;
    }

    public override int GetMaxHealth()
    {
        return m_Type.MaxHealth; 
    }

    public override int GetHealth()
    {
        return (int)m_Health;
    }

    public virtual void SetBasePosition( GridPosition grid_position )
    {
        m_GridPosition = grid_position;
        m_BaseTransform = Matrix.CreateTranslation( Grid.GetWorldPosition( m_GridPosition ) );
        m_Mesh.SetTransform( m_BaseTransform );
    }

    public virtual void SetBasePosition( GridPosition grid_position, int rotation )
    {
        m_GridPosition = grid_position;
        // rotation counts quarter turns about Y (1 is 90 degrees, 2 is 180), and the translation
        // is written after the rotation matrix is built because CreateRotationY has none.
        m_BaseTransform = Matrix.CreateRotationY( MathHelper.PiOver2 * rotation );
        m_BaseTransform.Translation = Grid.GetWorldPosition( m_GridPosition );
        m_Mesh.SetTransform( m_BaseTransform );
    }

    public virtual Matrix GetBaseTransform()
    {
        return m_BaseTransform;
    }

    public virtual bool IsIdle()
    {
        return m_State == State.Idle;
    }

    public virtual void Update()
    {
        switch ( m_State )
        {
            case State.Driving_Route:
            {
                Vector3 cur_pos = m_BaseTransform.Translation;
                Vector3 diff = m_Route.m_Finish - cur_pos;
                // The heading is rebuilt each update from the angle between the fixed forward axis
                // and the remaining offset, and the vehicle steps m_Speed world units per update,
                // not per second.
                float rot = MathUtils.AngleBetweenVectors( m_ForwardDirection, diff, Vector3.Up  );
                m_BaseTransform = Matrix.CreateRotationY( rot );
                Vector3 new_pos = cur_pos + ( Vector3.Normalize( diff ) * m_Speed );
                m_BaseTransform.Translation = new_pos;
                
                m_Mesh.SetTransform( m_BaseTransform );
                // Arrival is when the mesh's bounding sphere first touches the finish point, so
                // the vehicle stops up to about its radius short of it.
                if ( m_Mesh.GetTransformedBoundingSphere().Contains( m_Route.m_Finish ) != ContainmentType.Disjoint )
                {
                    // we've arrived
                    m_State = State.Idle;
                    m_Route = null;
                }
            }
            break;

            case State.Blowing_Up:
            {
                // t is the fraction of BLOW_UP_DROP_TIME elapsed since destruction; at 1 the
                // vehicle becomes Destroyed and launches four more projectiles with larger upward
                // velocity than those fired from TakeFire.
                float t = ( Time.GetTime() - m_DestroyedTime ) / BLOW_UP_DROP_TIME;
                t = MathHelper.Clamp( t, 0.0f, 1.0f );

                if ( t >= 1 )
                {
                    m_State = State.Destroyed;

                    Vector3 centrePos = GetCentrePos();
                    SFXManager.StartProjectile( centrePos, new Vector3( 0.1f, 0.7f, 0.1f ) );
                    SFXManager.StartProjectile( centrePos, new Vector3( -0.1f, 0.7f, -0.1f ) );
                    SFXManager.StartProjectile( centrePos, new Vector3( -0.2f, 0.4f, 0.2f ) );
                    SFXManager.StartProjectile( centrePos, new Vector3( 0.2f, 0.4f, -0.2f ) );
                }
            }
            break;

            case State.Destroyed:
            {
                Vector3 centrePos = GetCentrePos();
                // Runs on every update while Destroyed; the sparks and their sound fire on average
                // once in 60 updates.
                GraphicsManager.s_BigExplosionParticles.AddParticles( centrePos, new Vector3( 0, 0.4f, 0 ), 5 );
                GraphicsManager.s_SmokePlumeParticles.AddParticles( centrePos, new Vector3( 0, 0.6f, 0 ), 2 );
                if ( RandomNG.GetInt( 60 ) == 0 )
                {
                    AudioManager.PlaySoundEffect( "Spark_Quiet", centrePos, Vector3.Zero );
                    GraphicsManager.s_SparkParticles.AddParticles( centrePos, MathUtils.GetRandomVector3() * 10, 20 );
                }
            }
            break;
        }

        // The mesh is updated in every state, Idle included.
        m_Mesh.Update();
    }

    public virtual void DriveRoute( VehicleRoute route, float speed )
    {
        m_Route = route;
        m_Speed = speed;
        // The vehicle jumps to the route start at once; the mesh follows on the next Update, which
        // also sets the heading.
        m_BaseTransform.Translation = route.m_Start;
        m_State = State.Driving_Route;
    }

    public virtual void DrawOpaque()
    {
        m_Mesh.DrawOpaque();
    }

    public virtual void DrawTransparent()
    {
        m_Mesh.DrawTransparent();
    }

    public virtual void DrawShadow()
    {
        m_Mesh.DrawShadow();
    }

    public virtual Vector3 GetCentrePos()
    {
        return m_Mesh.GetTransformedBoundingSphere().Center;
    }

    public override void TakeFire( GridPosition from_position, float damage )
    {
        // Indestructible vehicles still go through the hit path with zero damage, so they show a
        // damage text of 0 and sparks but lose no health.
        if ( !m_Def.mIsDestructible )
        {
            damage = 0;
        }

        m_Health -= damage;
        m_Health = Math.Max( m_Health, 0 );

        Vector3 projectilePosition = GetCentrePos();
        GuiManager.GetGui3DComponent().AddDamageText( projectilePosition, damage );
        GraphicsManager.s_SparkParticles.AddParticles( projectilePosition, Vector3.Zero, 30 );
        
        // Reaching zero records the destroy time that Blowing_Up measures from and fires four
        // projectiles from the centre.
        if ( m_Health <= 0 )
        {
            m_DestroyedTransform = m_Mesh.GetTransform();
            m_DestroyedTime = Time.GetTime();

            SFXManager.StartProjectile( projectilePosition, new Vector3( 0.1f, 0.5f, 0.1f ) );
            SFXManager.StartProjectile( projectilePosition, new Vector3( -0.1f, 0.5f, -0.1f ) );
            SFXManager.StartProjectile( projectilePosition, new Vector3( -0.1f, 0.2f, 0.1f ) );
            SFXManager.StartProjectile( projectilePosition, new Vector3(  0.1f, 0.2f, -0.1f ) );

            m_State = State.Blowing_Up;
        }
    }

    public virtual bool IsDestroyed()
    {
        // Counts as destroyed from the moment health hits zero, before the blow-up finishes.
        return m_State == State.Blowing_Up || m_State == State.Destroyed;
    }

    public override bool IsTargetable()
    {
        // Only destructible vehicles that have not reached zero health can be targeted.
        return m_Def.mIsDestructible && !IsDestroyed();
    }
}
