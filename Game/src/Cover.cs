using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

/// <summary>
/// A cover is a scenery type or destructible cover.
/// </summary>
public class Cover : TargetableObject
{
	public enum State
	{
		Idle,
		Destroyed,
		OnFire,
	};
	
	private static float EXPLODE_DISTANCE_FLOAT = 5.0f;
	private const int EXPLODE_DISTANCE = 5;
	private static float EXPLODE_DAMAGE_FLOAT = 100.0f;
	private const float EXPLODE_DAMAGE = 100.0f;
	//Make this visible to other classes for shadows and highlights
	public Mesh m_Mesh;

	//These are only used upon creation to start things off
	private CoverDef m_Def;

	private CoverType m_Type;

	private float m_Scale;
	private string[] m_ModelNames;
	
	//This must be static as it must be set up before the distribution of gridcharacters per map
	private static ContentManager m_ContentManager;
	
	//For blowing up stuff etc.
	private State m_State;
	float m_Health;
	//Stores the time it entered the destroyed state. So can wait a while before deletion.
	float m_DestroyedTime;

	public static void SetContentManager(ContentManager lContMan)
	{
		m_ContentManager = lContMan;
	}
	
	public Cover(CoverDef lDef)
	{
		m_Type = CoverTypes.GetType(lDef.mDataName);
		m_Scale = m_Type.scale;
		m_Mesh = null;
		// ModelFiles is a comma-separated list. Each entry is passed on to Mesh.Load.
		m_ModelNames = m_Type.ModelFiles.Split(new char[] { ',' });
		m_GridPosition = lDef.mPosition;
		
		m_Alliance = lDef.mAlliance;
		
		m_Def = lDef;
		
		m_State = State.Idle;
		
		m_Health = m_Type.MaxHealth;
		
		m_DestroyedTime = 0.0f;
		
		// SetContentManager must have been called before any Cover is built, or Load receives a
		// null manager.
		Load(m_ContentManager);
	}
	
	//Necessary for MP
	public void Load(ContentManager content)
	{
		//Gotta load some stuff
		m_Mesh = new Mesh(m_Scale);
		m_Mesh.Load(content, m_ModelNames);
		
		// Uses the current m_GridPosition, which OnDefUpdated refreshes from the def before it
		// reloads.
		Vector3 lPos = Grid.GetWorldPosition(m_GridPosition) + m_Def.mPosTweak;
		//Gotta set this or we can't find its BV to work out where to put it
		//This does lose any rotational data from the gmx. The alternative would be to make ObjectInstanceData their
		//own thing, but I don't like the idea of gridcharacters subclassing them to allow that.
		m_Mesh.SetPosition(lPos);
		
		Vector3 lRotationVec = m_Def.mRotationTweak; 
		//Convert to radians and set rotation based on our 0-3 value
		lRotationVec.Y =  lRotationVec.Y + ((float)m_Def.mRotation * ((float)Math.PI/2.0f));
		
		m_Mesh.SetRotation(lRotationVec);

		//Can do this at load time once we've sorted out our own position and rotation
		m_Mesh.GetVertexDataForCollisions();

		// Load resets the state from the def, so reloading brings back the starting state even
		// after destruction.
		m_State = m_Def.mStartingState;
	}
	
	//Necessary for MP
	public void Unload()
	{
		if(m_Mesh != null)
		{
			m_Mesh.Unload();
			m_Mesh = null;
		}
	}
	
	public CoverDef GetDef()
	{
		return m_Def;
	}
	
	public override Mesh GetMesh()
	{
		return m_Mesh;
	}
	
	//Sometimes we need to move our models. So be it.
	public void SetPosition(Vector3 pos)
	{
		m_Mesh.SetPosition(pos);
	}
	
	//Sometimes we need to move our models. So be it.
	public void SetGridPosition(GridPosition grid_position)
	{
		m_GridPosition = grid_position;
		Vector3 pos = Grid.GetWorldPosition(grid_position);
		// Uses the plain grid world position, so the def's mPosTweak is not applied here, unlike
		// in Load.
		m_Mesh.SetPosition(pos);
	}
	
	//Work out how much space it uses
	public void GetGridExtents(out GridPosition start, out GridPosition end)
	{
		BoundingBox bounding_box = m_Mesh.GetTransformedBoundingBox();
		//Inefficient, but easy to walk through doing closed intervals
		start = Grid.GetGridPosition(bounding_box.Min);
		end = Grid.GetGridPosition(bounding_box.Max);
		if(start.m_I > end.m_I)
		{
			int i = start.m_I;
			start.m_I = end.m_I;
			end.m_I = i;
		}
		
		if(start.m_J > end.m_J)
		{
			int j = start.m_J;
			start.m_J = end.m_J;
			end.m_J = j;
		}
	}
	
	//If we are a cover object, then block out all the squares we're LIKELY to be standing on.
	//We won't take up the corner squares.
	public void BlockOutCoverSquares()
	{
		GridPosition start, end;
		GetGridExtents(out start, out end);
		//Only a bounding box no-go area gets cover squares around it
		if(m_Def.mNoGoType != NoGoType.BoundingBoxIsNoGo)
		{
			return;
		}
		//Inflate not by one, but by one plus the white space around all cover objects
		start.m_I = start.m_I - (m_Def.mNoGoBorder + 1);
		start.m_J = start.m_J - (m_Def.mNoGoBorder + 1);
		
		end.m_I = end.m_I + (m_Def.mNoGoBorder + 1);
		end.m_J = end.m_J + (m_Def.mNoGoBorder + 1);
		
		// Loops run from start+1 to end-1 on the inflated box, which leaves out the four corner
		// squares. Only the ring one square outside the border gets cover squares.
		for(int i = start.m_I + 1; i <= end.m_I - 1; i++)
		{
			//Add to at least the top and bottom of the bounding box
			Grid.AddCoverSquare(new GridPosition(i, start.m_J), this);
			Grid.AddCoverSquare(new GridPosition(i, end.m_J), this);
		}
		
		for(int j = start.m_J + 1; j <= end.m_J - 1; j++)
		{
			//Add to at least the left and right of the bounding box
			Grid.AddCoverSquare(new GridPosition(start.m_I, j), this);
			Grid.AddCoverSquare(new GridPosition(end.m_I, j), this);
		}
	}
	
	//If we are a nogo area object, then mark a bunch of squares as no go only.
	public void BlockOutNoGoSquares()
	{
		GridPosition start, end;
		GetGridExtents(out start, out end);
		
		switch(m_Def.mNoGoType)
		{
		case NoGoType.BoundingBoxIsNoGo: //Fairly straightforward case.
			start.m_I = start.m_I - m_Def.mNoGoBorder;
			start.m_J = start.m_J - m_Def.mNoGoBorder;
			
			end.m_I = end.m_I + m_Def.mNoGoBorder;
			end.m_J = end.m_J + m_Def.mNoGoBorder;
			
			//The <= here is a result of needing a square at the end
			for(int i = start.m_I; i <= end.m_I; i++)
			{
				for(int j = start.m_J; j <= end.m_J; j++)
				{
					GridPosition pos = new GridPosition(i, j);
					
					Grid.AddNoGoSquare(pos, m_Type.ShieldingType, this);
				}
			}
			break;
		case NoGoType.EverythingElseIsNoGo:
			// The box is shrunk, not grown, by the border, which moves the no-go edge inward.
			start.m_I = start.m_I + m_Def.mNoGoBorder;
			start.m_J = start.m_J + m_Def.mNoGoBorder;
			
			end.m_I = end.m_I - m_Def.mNoGoBorder;
			end.m_J = end.m_J - m_Def.mNoGoBorder;		
			
			// Every square of a 50 by 50 grid outside the shrunken box becomes no-go, so only the
			// inside of the object's extents stays walkable.
			for(int i = 0; i < 50; i++)
			{
				for(int j = 0; j < 50; j++)
				{
					if(i < start.m_I || i > end.m_I || j < start.m_J || j > end.m_J)
					{					
						GridPosition pos = new GridPosition(i, j);
						Grid.AddNoGoSquare(pos, m_Type.ShieldingType, this);
					}
				}
			}
			break;
		case NoGoType.NothingIsNoGo:
			break;
		}
	}
	
	public void Update()
	{
		switch(m_State)
		{
		case State.Destroyed:
			Vector3 pos = GetBasePos();
			GraphicsManager.s_BigExplosionSmokeParticles.AddParticles(pos,
			    	new Vector3(0, RandomNG.GetFloat(0.2f), 0), RandomNG.GetInt(3));
			break;
		case State.OnFire:
			Vector3 pos1 = GetCentrePos();
			GraphicsManager.s_BigExplosionParticles.AddParticles(pos1,
			    	new Vector3(0, 0.4f, 0), RandomNG.GetInt(4));		
			
			GraphicsManager.s_BigExplosionSmokeParticles.AddParticles(pos1,
			    	new Vector3(0, 0.6f, 0), RandomNG.GetInt(2));	
			// On average, one frame in 120 plays a spark sound and burst.
			if(RandomNG.GetInt(120) == 0)
			{
				AudioManager.PlaySoundEffect("Spark_Quiet", pos1, Vector3.Zero);
				GraphicsManager.s_SparkParticles.AddParticles(pos1, 
					MathUtils.GetRandomVector3() * 10f, 20);
			}
			break;
		case State.Idle:
			break;
		}
		m_Mesh.Update();
	}
	
	public void OnDefUpdated()
	{
		m_Type = CoverTypes.GetType(m_Def.mDataName);
		m_ModelNames = m_Type.ModelFiles.Split(new char[] { ',' });
		m_Scale = m_Type.scale;
		m_GridPosition = m_Def.mPosition;
		m_Alliance = m_Def.mAlliance;
		m_Health = m_Type.MaxHealth;
		// Unload must come before Load so the old mesh is released before a new one takes its
		// place. Health is reset to full, but m_DestroyedTime is not.
		Unload();
		Load(m_ContentManager);
	}
	
	public CoverType GetCoverType()
	{
		return m_Type;
	}
	
	//Centre
	public virtual Vector3 GetCentrePos()
	{
		return m_Mesh.GetTransformedBoundingSphere().Center;
	}
	
	//Centre bottom
	public virtual Vector3 GetBasePos()
	{
		Vector3 pos = m_Mesh.GetTransformedBoundingSphere().Center;
		// Takes the bottom of the bounding sphere and lifts it by 0.5, so smoke and the explosion
		// origin sit just above the base.
		pos -= new Vector3(0, m_Mesh.GetTransformedBoundingSphere().Radius, 0);
		pos += new Vector3(0, 0.5f, 0);
		return pos;
	}
	
	public override void TakeFire(GridPosition from_position, float damage)
	{
		m_Health -= damage;
		// Health is clamped at zero so GetHealth never shows a negative value after overkill.
		m_Health = Math.Max(m_Health, 0.0f);
		Vector3 pos = GetCentrePos();
		GuiManager.GetGui3DComponent().AddDamageText(pos, damage);
		GraphicsManager.s_SparkParticles.AddParticles(pos, Vector3.Zero, 30);
		// Destruction runs inside TakeFire, so one explosion can recurse through DoDestroyAction
		// on nearby cover before this call returns. m_State is set only after the blast, while the
		// zero health already keeps this cover out of the chain.
		if(m_Health <= 0)
		{
			DoDestroyAction();
			m_DestroyedTime = Time.GetTime();
			m_State = State.Destroyed;
		}
	}

	public virtual void DoDestroyAction()
	{
		//Do some explosion and damage shit.
		if(m_Type.DestroyAction != null && m_Type.DestroyAction.Equals("Explode"))
		{
			Vector3 destroyPos = GetBasePos();
			SFXManager.StartProjectile(destroyPos, new Vector3(RandomNG.GetFloat(-1.0f, 1.0f), 
		  			  RandomNG.GetFloat(0.0f, 1.0f), RandomNG.GetFloat(-1.0f, 1.0f)));
			SFXManager.StartProjectile(destroyPos, new Vector3(RandomNG.GetFloat(-1.0f, 1.0f), 
		  			  RandomNG.GetFloat(0.0f, 1.0f), RandomNG.GetFloat(-1.0f, 1.0f)));
			SFXManager.StartProjectile(destroyPos, new Vector3(RandomNG.GetFloat(-1.0f, 1.0f), 
		  			  RandomNG.GetFloat(0.0f, 1.0f), RandomNG.GetFloat(-1.0f, 1.0f)));
			SFXManager.StartProjectile(destroyPos, new Vector3(RandomNG.GetFloat(-1.0f, 1.0f), 
		  			  RandomNG.GetFloat(0.0f, 1.0f), RandomNG.GetFloat(-1.0f, 1.0f)));
		  					
			//Sets anyone nearby on fire
			List<GridCharacter> characters = PopulationManager.GetAllCharacters();
			foreach (GridCharacter target in characters)
			{
				int dist = m_GridPosition.GridDistanceInt(target.GetGridPosition());
				if (dist <= EXPLODE_DISTANCE)
				{
					// Damage falls off linearly with grid distance: dist 1 gives 100, dist 3 gives
					// 60, dist 5 gives 20. Dist 0 gives 120, so a target on the same square takes
					// more than EXPLODE_DAMAGE.
					float actual_damage = EXPLODE_DAMAGE_FLOAT * (1 - ((float)(dist - 1) / EXPLODE_DISTANCE_FLOAT));
					target.TakeFire(m_GridPosition, actual_damage);
				}
			}
			
			//Damages other cover and can chain.
			List<Cover> coverObjects = CoverManager.GetAllVisibleCover();
			foreach (Cover cover in coverObjects)
			{
				// Skipping this and already-dead cover stops the blast from hitting itself. Chains
				// end because each cover that blows up has already set its health to zero and is
				// no longer targetable.
				if(cover != this && cover.IsTargetable())
				{
					int dist = m_GridPosition.GridDistanceInt(cover.GetGridPosition());
					if (dist <= EXPLODE_DISTANCE)
					{
						float actual_damage = EXPLODE_DAMAGE_FLOAT * (1 - ((float)(dist - 1) / EXPLODE_DISTANCE_FLOAT));
						cover.TakeFire(m_GridPosition, actual_damage);
					}
				}
			}
		}
	}
	
	public virtual bool IsDestroyed()
	{
		return m_State == State.Destroyed;	
	}
	
	public override bool IsTargetable()
	{
		return m_Health > 0 && m_State != State.Destroyed;
	}
	
	public override bool IsHighlightable()
	{
		//Doesn't appear to be much use giving 0 health to any cover object at the moment.
		return m_Type.MaxHealth > 0;
	}
	
	public override String GetName()
	{
		return m_Def.mName;
	}
	
	//For the cover info window.
	public override int GetHealth()
	{
		return (int)m_Health;
	}
	
	public override int GetMaxHealth()
	{
		return m_Type.MaxHealth;
	}
}
