using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

/// <summary>
/// An item the player carries between missions and uses on an ally from the item menu. Only the
/// type is saved; the name, description, cost and effect follow from it.
/// </summary>
public class InventoryItem
{
	private const int DEFAULT_RANGE = 4;
	private const int DEFAULT_AP_COST = 2;

	private const float HEAL_AMOUNT = 50.0f;
	private const float HEAL_PLUS_AMOUNT = 100.0f;
	private const float REVIVE_HEALTH = 50.0f;
	private const float REVIVE_PLUS_HEALTH = 100.0f;

	public InventoryItemType m_Type;

	private TALDEVANString m_Name;
	private TALDEVANString m_Description;

	/// <summary>
	/// For XmlSerializer; the type is then read from the save.
	/// </summary>
	public InventoryItem()
	{
		m_Type = InventoryItemType.None;
	}

	public InventoryItem(InventoryItemType type)
	{
		m_Type = type;
	}

	public InventoryItemType GetItemType()
	{
		return m_Type;
	}

	public virtual TALDEVANString GetName()
	{
		if (m_Name == null)
		{
			m_Name = new TALDEVANString(IsKnownType() ? InventoryItemInfo.ITEM_NAME[(int)m_Type] : "Unknown");
		}
		return m_Name;
	}

	public virtual TALDEVANString GetDescription()
	{
		if (m_Description == null)
		{
			m_Description = new TALDEVANString(IsKnownType() ? InventoryItemInfo.ITEM_DESCRIPTION[(int)m_Type] : "Unknown");
		}
		return m_Description;
	}

	public virtual int GetAPCost()
	{
		return DEFAULT_AP_COST;
	}

	public virtual int GetRange()
	{
		return DEFAULT_RANGE;
	}

	/// <summary>
	/// Checks range, AP and that a character of the user's alliance stands on the target in the
	/// state the item needs; returns true only when the item took effect.
	/// </summary>
	public virtual bool Use(GridCharacter using_character, GridPosition target_position)
	{
		int dist = target_position.GridDistanceInt(using_character.GetGridPosition());
		if (dist > GetRange())
		{
			return false;
		}

		if (using_character.GetAP() < GetAPCost())
		{
			return false;
		}

		GridCharacter other_character = PopulationManager.GetCharacter(target_position);
		if (other_character == null || !IsValidTarget(using_character, other_character))
		{
			return false;
		}

		switch (m_Type)
		{
		case InventoryItemType.HealingPotion:
			other_character.Heal(HEAL_AMOUNT);
			break;

		case InventoryItemType.HealingPotionPlus:
			other_character.Heal(HEAL_PLUS_AMOUNT);
			break;

		case InventoryItemType.RevivePotion:
			other_character.Resurrect(REVIVE_HEALTH);
			break;

		case InventoryItemType.RevivePotionPlus:
			other_character.Resurrect(REVIVE_PLUS_HEALTH);
			break;

		case InventoryItemType.AbilityRecharge:
			other_character.SetAbilityCharge(1.0f);
			break;

		default:
			return false;
		}

		GraphicsManager.s_PowerupParticles.AddParticles(other_character.GetMesh().GetPosition(), Vector3.Zero, 40);
		return true;
	}

	/// <summary>
	/// Clears the list first, then lists the characters in range of from_pos that the item can be
	/// used on; the list stays empty when AP is short.
	/// </summary>
	public virtual void GenerateValidTargets(GridPosition from_pos, GridCharacter using_character, List<TargetableObject> list)
	{
		list.Clear();

		if (using_character.GetAP() < GetAPCost())
		{
			return;
		}

		foreach (GridCharacter other_character in PopulationManager.GetAllCharacters())
		{
			if (from_pos.GridDistanceInt(other_character.GetGridPosition()) <= GetRange() &&
				IsValidTarget(using_character, other_character))
			{
				list.Add(other_character);
			}
		}
	}

	/// <summary>
	/// An ally: a dead one for a revive, a living one otherwise.
	/// </summary>
	private bool IsValidTarget(GridCharacter using_character, GridCharacter other_character)
	{
		if (using_character.GetAlliance() != other_character.GetAlliance())
		{
			return false;
		}

		bool revive = m_Type == InventoryItemType.RevivePotion || m_Type == InventoryItemType.RevivePotionPlus;
		return revive ? other_character.IsDead() : !other_character.IsDeadOrDying();
	}

	private bool IsKnownType()
	{
		return m_Type >= 0 && m_Type < InventoryItemType.Count;
	}
}
