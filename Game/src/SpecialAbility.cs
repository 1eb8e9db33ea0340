/*
 * Describes one special ability, chosen by type at construction, with its name, description,
 * action-point cost and range. Use checks that the acting character's ability is charged, that the
 * target is in range, that the character has enough AP and that a character stands on the target
 * square. It then applies the effect for the type and spawns powerup particles.
 * GenerateValidTargets fills a list with the characters the ability may target from a given
 * square, and DrawValidRange shades the reachable squares around the character.
 */
using System.Collections.Generic;
using SwampLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

public class SpecialAbility
{
	/// <summary>
	/// This range goes to every typed ability whose case does not set its own, namely Heal, Stealth
	/// and unknown types.
	/// </summary>
	private const int DEFAULT_RANGE = 4;
	
	private SpecialAbilityType m_Type;
	
	private TALDEVANString 		   m_Name;
	private TALDEVANString 		   m_Description;
	private int				   m_APCost;
	private int 			   m_Range;
	
	public virtual TALDEVANString GetName()
	{
		return m_Name;
	}
	
	public virtual TALDEVANString GetDescription()
	{
		return m_Description;
	}
	
	public virtual int GetAPCost()
	{
		return m_APCost;
	}
	
	public virtual int GetRange()
	{
		return m_Range;
	}
	
	/// <summary>
	/// The parameterless form has type None and range 0, unlike the typed form, where None keeps
	/// the default range of 4.
	/// </summary>
	public SpecialAbility()
	{
		m_Type = SpecialAbilityType.None;
		
		m_Name      = new TALDEVANString();
		m_Description = new TALDEVANString();
		m_APCost      = 0;
		m_Range       = 0;
	}
	
	public SpecialAbility(SpecialAbilityType type)
	{
		m_Type = type;
		
		m_Name      = new TALDEVANString();
		m_Description = new TALDEVANString();
		m_APCost      = 0;
		m_Range       = DEFAULT_RANGE;
		
		switch(m_Type)
		{
		case SpecialAbilityType.Grenade:
			m_Name.Set("Grenade");
			m_Description.Set("Throw a grenade towards the enemy, causing damage over a small area.");
			m_APCost      = 4;
			m_Range       = 8;
			break;
		
		case SpecialAbilityType.Heal:
			m_Name.Set("Heal");
			m_Description.Set("Heals a small amount of an ally's health.");
			m_APCost      = 4;
			break;
		
		case SpecialAbilityType.Stealth:
			m_Name.Set("Dynamic Camouflage");
			m_Description.Set("Makes an ally blend in with their surroundings, and difficult to hit by the enemy for a short time.");
			m_APCost      = 4;
			break;
		
		case SpecialAbilityType.Stun:
			m_Name.Set("EMP Stun");
			m_Description.Set("Stuns an enemy for a short length of time, making them unable to move or attack.");
			m_APCost      = 4;
			m_Range       = 8;
			break;
		
		case SpecialAbilityType.None:
		default:
			m_Name.Set("Unknown");
			m_Description.Set("Unknown");
			m_APCost      = 0;
			break;

		}
	}
	
	public virtual bool Use(GridCharacter using_character, GridPosition target_position)
	{
		if(!using_character.IsAbilityCharged())
		{
			return false;
		}
		
		// Checks run in the order charge, range, AP, occupancy, and any failure returns false
		// before any effect is applied.
		int dist = target_position.GridDistanceInt(using_character.GetGridPosition());
		if(dist > m_Range)
		{
			return false;
		}
		
		if(using_character.GetAP() < m_APCost)
		{
			return false;
		}
		
		GridCharacter other_character = PopulationManager.GetCharacter(target_position);
		if(other_character == null)
		{
			return false;
		}
		
		switch(m_Type)
		{
		// Heal and Stealth need a living target on the user's side, while Stun needs a living
		// target on a different side.
		case SpecialAbilityType.Heal:
			if(using_character.GetAlliance() == other_character.GetAlliance())
			{
				if(other_character.IsDead())
				{
					return false;
				}
				// Each use heals a fixed amount of 50.
				other_character.Heal(50.0f);
				
				GraphicsManager.s_PowerupParticles.AddParticles(other_character.GetMesh().GetPosition(), 
					Vector3.Zero, 40);
				
				return true;
			}
			return false;
		
		case SpecialAbilityType.Stealth:
			if(using_character.GetAlliance() == other_character.GetAlliance())
			{
				if(other_character.IsDead())
				{
					return false;
				}
				other_character.ActivateStealth();
			
				GraphicsManager.s_PowerupParticles.AddParticles(other_character.GetMesh().GetPosition(), 
					Vector3.Zero, 40);
				
				return true;
			}
			return false;
		
		case SpecialAbilityType.Stun:
			if(using_character.GetAlliance() != other_character.GetAlliance())
			{
				if(other_character.IsDead())
				{
					return false;
				}
				other_character.Stun();
				
				GraphicsManager.s_PowerupParticles.AddParticles(other_character.GetMesh().GetPosition(), 
					Vector3.Zero, 40);
				
				return true;
			}
			return false;

		case SpecialAbilityType.None:
		default:
			return false;
		}
	}
	
	public virtual void GenerateValidTargets(GridPosition from_pos, GridCharacter using_character, List<TargetableObject> list)
	{
		// The list is cleared first, so a caller reusing it gets an empty list when AP is short.
		list.Clear();
		
		if(using_character.GetAP() < m_APCost)
		{
			return;
		}
		
		List<GridCharacter> all_characters = PopulationManager.GetAllCharacters();
		foreach(GridCharacter other_character in all_characters)
		{
			// Distance is measured from from_pos rather than the character's own square, so
			// targets can be listed for a square the character has not moved to yet. The charge
			// check made in Use is not made here.
			if(from_pos.GridDistanceInt(other_character.GetGridPosition()) <= m_Range)
			{
				switch(m_Type)
				{
				case SpecialAbilityType.Heal:
					if(using_character.GetAlliance() == other_character.GetAlliance())
					{
						if(!other_character.IsDead())
						{
							list.Add(other_character);
						}
					}
					break;
				
				case SpecialAbilityType.Stealth:
					if(using_character.GetAlliance() == other_character.GetAlliance())
					{
						if(!other_character.IsDead())
						{
							list.Add(other_character);
						}
					}
					break;
				
				case SpecialAbilityType.Stun:
					if(other_character.IsOpposingAlliance(using_character.GetAlliance()))
					{
						if(!other_character.IsDead())
						{
							list.Add(other_character);
						}
					}
					break;
				}
			}
		}
	}
	
	public virtual void DrawValidRange(GridCharacter using_character)
	{
		GridPosition char_pos = using_character.GetGridPosition();
		
		// Scans the square box of side 2 * range + 1 around the character, keeping only squares
		// within grid distance, off the no-go list and on the grid.
		int min_i = char_pos.m_I - m_Range;
		int max_i = char_pos.m_I + m_Range;
		
		int min_j = char_pos.m_J - m_Range;
		int max_j = char_pos.m_J + m_Range;
		
		for(int i = min_i; i <= max_i; i++)
		{
			for(int j = min_j; j <= max_j; j++)
			{
				GridPosition cur_pos = new GridPosition(i, j);
				
				if(Grid.IsNoGoSquare(cur_pos))
				{
					continue;
				}
				
				int distance_i = char_pos.GridDistanceInt(cur_pos);
				if(distance_i > m_Range)
				{
					continue;
				}
				
				if(!Grid.IsOnGrid(cur_pos))
				{
					continue;
				}
				
				Vector3 cur_pos_c = Grid.GetWorldPosition(cur_pos);
				
				float half_width = 0.5f;
				
				Color col = new Color(100, 100, 255, 150);
				if(distance_i > 0)
				{
					// Alpha falls with distance: 150 at distance 1, 75 at 2, 50 at 3 and 37 at 4
					// after truncation, while the character's own square keeps 150.
					col.A = (byte)((float)col.A / (float)distance_i);
				}
						
				// Lifts the quad slightly above the square's world height so it sits on the
				// surface, and half_width 0.5 makes it one unit across.
				float vert_offset = 0.002f;
				
				Primitives.AddQuad(cur_pos_c + new Vector3(-half_width, vert_offset,  -half_width),
										cur_pos_c + new Vector3(-half_width, vert_offset,  half_width),
										cur_pos_c + new Vector3( half_width, vert_offset, -half_width),
										cur_pos_c + new Vector3( half_width, vert_offset,  half_width), col);
				
			}
		}
	}
}
