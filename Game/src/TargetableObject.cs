using System;
using Microsoft.Xna.Framework;


/// <summary>
/// Anything that implements this interface is considered to be targetable; that is, can be shot or melee'd, and
/// selected by weapon targeting cursors.
/// To be targetable, there must be only a single spatial position on the grid that the object resides in, therefore
/// humans , door objects and the player is targetable, but wall/floor/doorway tiles are not since they spawn
/// at multiple spatial grid positions.
/// </summary>
public class TargetableObject
{
	protected GridPosition m_GridPosition;
	protected Alliance m_Alliance;

	public TargetableObject()
	{
		this.m_GridPosition = default(GridPosition);
		this.m_Alliance = Alliance.None;
	}
	
	public virtual GridPosition GetGridPosition() { return this.m_GridPosition; }
	/// <summary>
	/// Base objects occupy one cell, so the closest position to anything is that cell; subclasses
	/// may override.
	/// </summary>
	public virtual GridPosition GetClosestGridPosition(GridPosition to) { return this.m_GridPosition; }

	/// <summary>
	/// Does nothing by default; objects that can be damaged override it.
	/// </summary>
	public virtual void TakeFire(GridPosition from_position, float damage) { }

	/// <summary>
	/// Enemy opposes both Player and Ally, while Player and Ally each oppose only Enemy, so Player
	/// and Ally never target each other. None and unknown values oppose nothing.
	/// </summary>
	public virtual bool IsOpposingAlliance(Alliance other_alliance)
	{
		switch (this.m_Alliance)
		{
			case Alliance.None:
				return false;

			case Alliance.Player:
				return (other_alliance == Alliance.Enemy);

			case Alliance.Enemy:
				return (other_alliance == Alliance.Player || other_alliance == Alliance.Ally);

			case Alliance.Ally:
				return (other_alliance == Alliance.Enemy);

			default:
				return false;
		}
	}

	/// <summary>
	/// Null by default; callers must handle a missing name.
	/// </summary>
	public virtual System.String GetName() { return null; }

	public virtual Alliance GetAlliance() { return this.m_Alliance; }

	public virtual bool IsTargetable() { return true; }

	public virtual Mesh GetMesh() { return null; }

	/// <summary>
	/// Zero max and current health by default, so health ratios need a guard against dividing by
	/// zero.
	/// </summary>
	public virtual int GetMaxHealth() { return 0; }
	public virtual int GetHealth() { return 0; }
	public virtual bool IsStunned() { return false; }

	public virtual bool IsInCover(GridPosition from_position) { return false; }

	public virtual bool IsCrouching() { return false; }
	public virtual bool IsStealthActive() { return false; }
	public virtual bool IsHighlightable() { return true; }
}
