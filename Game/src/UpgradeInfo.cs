/*
 * Static tables for character upgrades, indexed first by category in the order of
 * UPGRADE_CATEGORY_NAMES (Health, Action Points, Attack, Defense, Ability Charge) and then by tier
 * 0 to 2. For one category and tier, UPGRADE_VALUES gives the bonus, UPGRADE_DESCRIPTION_FORMATS
 * gives text whose {0} takes that bonus, and UPGRADE_COST gives the price. All four tables must
 * keep the same category order, and each row must hold one entry per tier.
 */
using System;

class UpgradeInfo
{
	/// <summary>
	/// Every row below is declared with this length, so the C# compiler rejects a row whose number
	/// of initializers differs from it.
	/// </summary>
	public const int UPGRADES_PER_CATEGORY = 3;

	public static string[] UPGRADE_CATEGORY_NAMES = new string[]
	{
		"Health",
		"Action Points",
		"Attack",
		"Defense",
		"Ability Charge",
	};

	/// <summary>
	/// Values are per tier, not totals; for example, Attack tier index 1 gives 8 points.
	/// </summary>
	public static float[][] UPGRADE_VALUES = new float[][]
	{
		new float[UPGRADES_PER_CATEGORY] { 10f, 15f, 25f }, // Health
		new float[UPGRADES_PER_CATEGORY] {  2f,  2f,  4f }, // AP
		new float[UPGRADES_PER_CATEGORY] {  5f,  8f, 12f }, // Attack
		new float[UPGRADES_PER_CATEGORY] {  2f,  3f,  5f }, // Defense
		new float[UPGRADES_PER_CATEGORY] {0.1f,0.2f,0.3f }, // Ability Charge
	};

	/// <summary>
	/// Each entry is a format string for string.Format; Health tier index 0 with the value 10 reads
	/// "...boosted by 10 HP (Health Points)."
	/// </summary>
	public static string[][] UPGRADE_DESCRIPTION_FORMATS = new string[][]
	{
		new string[UPGRADES_PER_CATEGORY] { 
			"Through hardened battle experience, this character's health is boosted by {0} HP (Health Points).",
			"Through hardened battle experience, this character's health is boosted by {0} HP (Health Points).",
			"Through hardened battle experience, this character's health is boosted by {0} HP (Health Points)." }, // Health
		new string[UPGRADES_PER_CATEGORY] { 
			"Grants this character {0} extra AP (Action Points).",
			"Grants this character {0} extra AP (Action Points).",
			"Grants this character {0} extra AP (Action Points)." }, // AP
		new string[UPGRADES_PER_CATEGORY] {
			"By employing hollow-point rounds, the attack power of this character's weapon is boosted by {0} points.",
			"An advanced streamlined barrel boosts this character's weapon damage by {0} points.",
			"A durable zirconium shell casing boosts this character's weapon damage by {0} points." }, // Attack
		new string[UPGRADES_PER_CATEGORY] {
			"A micro-fibre weave is threaded through this character's clothing, boosting defense by {0} points.",
			"Battle hardiness inreased this character's toughness, boosting defense by {0} points.",
			"A portable kinetic shield slows incoming projectiles, boosting defense by {0} points." }, // Defense
		new string[UPGRADES_PER_CATEGORY] {
			"Quick thinking on the battlefield has produced faster reactions, increasing ability recharge by {0} points.",
			"Quick thinking on the battlefield has produced faster reactions, increasing ability recharge by {0} points.",
			"Quick thinking on the battlefield has produced faster reactions, increasing ability recharge by {0} points." }, // Ability Charge
	};

	/// <summary>
	/// Every category costs the same; buying all three tiers of one category costs 200 + 350 + 600
	/// = 1150.
	/// </summary>
	public static int[][] UPGRADE_COST = new int[][]
	{
		new int[UPGRADES_PER_CATEGORY] { 200, 350, 600 }, // Health
		new int[UPGRADES_PER_CATEGORY] { 200, 350, 600 }, // AP
		new int[UPGRADES_PER_CATEGORY] { 200, 350, 600 }, // Attack
		new int[UPGRADES_PER_CATEGORY] { 200, 350, 600 }, // Defense
		new int[UPGRADES_PER_CATEGORY] { 200, 350, 600 }, // Ability Charge
	};
}
