/*
 * Attaches a weapon mesh to a character's skinned mesh and finds the weapon's barrel. Load stores
 * the model file names and weapon type. Each Update finds the hand bone and builds a per-weapon
 * offset from debug-tunable rotations and a translation, picked by substrings of the first model
 * file name and the character's file name, then sets the mesh transform. GetBarrelMatrix offsets
 * the transform stored by the last Update, so it lags until Update has run. Load must run before
 * Update or GetBarrelMatrix, since both read m_MeshNames[0].
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using SkinnedModel;
using System;
using System.Linq;

public class Weapon
{
	public enum Type
	{
		Unknown,
		Pistol,
		Rifle,
		SniperRifle,
	}

	//Used to set the relevant values
	private static DebugFloat PistolRotationX = new DebugFloat("Weapons/Pistol/RotationX", -0.4f, -6.0f, 6.0f, 0.1f);
	private static DebugFloat PistolRotationY = new DebugFloat("Weapons/Pistol/RotationY", -1.6f, -6.0f, 6.0f, 0.1f);
	private static DebugFloat PistolRotationZ = new DebugFloat("Weapons/Pistol/RotationZ", 1.5f, -6.0f, 6.0f, 0.1f);
	private static DebugFloat PistolTranslationX = new DebugFloat("Weapons/Pistol/TranslationX", 15.68f, -100.0f, 100.0f, 0.5f);
	private static DebugFloat PistolTranslationY = new DebugFloat("Weapons/Pistol/TranslationY", -6.98f, -100.0f, 100.0f, 0.5f);
	private static DebugFloat PistolTranslationZ = new DebugFloat("Weapons/Pistol/TranslationZ", -5.46f, -100.0f, 100.0f, 0.5f);

	/// <summary>
	/// Barrel offsets are in the weapon mesh's own space: GetBarrelMatrix applies them before the
	/// mesh transform.
	/// </summary>
	private static DebugFloat PistolBarrelPosX = new DebugFloat("Weapons/Pistol/BarrelPosX", -5.0f, -2000.0f, 2000.0f, 5.0f);
	private static DebugFloat PistolBarrelPosY = new DebugFloat("Weapons/Pistol/BarrelPosY", 50.0f, -2000.0f, 2000.0f, 5.0f);
	private static DebugFloat PistolBarrelPosZ = new DebugFloat("Weapons/Pistol/BarrelPosZ", -380.0f, -2000.0f, 2000.0f, 5.0f);

	private static DebugFloat PistolRotationXAsn = new DebugFloat("Weapons/Pistol/RotationXAsn", -0.5f, -6.0f, 6.0f, 0.1f);
	private static DebugFloat PistolRotationYAsn = new DebugFloat("Weapons/Pistol/RotationYAsn", -1.7f, -6.0f, 6.0f, 0.1f);
	private static DebugFloat PistolRotationZAsn = new DebugFloat("Weapons/Pistol/RotationZAsn", 1.5f, -6.0f, 6.0f, 0.1f);
	private static DebugFloat PistolTranslationXAsn = new DebugFloat("Weapons/Pistol/TranslationXAsn", 17.18f, -100.0f, 100.0f, 0.5f);
	private static DebugFloat PistolTranslationYAsn = new DebugFloat("Weapons/Pistol/TranslationYAsn", -7.48f, -100.0f, 100.0f, 0.5f);
	private static DebugFloat PistolTranslationZAsn = new DebugFloat("Weapons/Pistol/TranslationZAsn", -3.96f, -100.0f, 100.0f, 0.5f);

	/// <summary>
	/// Used for meshes whose first file name contains "FuturisticRifle". SniperPostRotationZ is
	/// applied after the other three rotations, so it turns about the already rotated axes.
	/// </summary>
	private static DebugFloat SniperRotationX = new DebugFloat("Weapons/Sniper/RotationX", 2.11f, -6.0f, 6.0f, 0.01f);
	private static DebugFloat SniperRotationY = new DebugFloat("Weapons/Sniper/RotationY", 0.09f, -6.0f, 6.0f, 0.01f);
	private static DebugFloat SniperRotationZ = new DebugFloat("Weapons/Sniper/RotationZ", -0.03f, -6.0f, 6.0f, 0.01f);
	private static DebugFloat SniperPostRotationZ = new DebugFloat("Weapons/Sniper/PostRotationZ", 0.42f, -6.0f, 6.0f, 0.01f);
	
	private static DebugFloat SniperTranslationX = new DebugFloat("Weapons/Sniper/TranslationX", 0.144f, -100.0f, 100.0f, 0.002f);
	private static DebugFloat SniperTranslationY = new DebugFloat("Weapons/Sniper/TranslationY", 0.018f, -100.0f, 100.0f, 0.002f);
	private static DebugFloat SniperTranslationZ = new DebugFloat("Weapons/Sniper/TranslationZ", 0.036f, -100.0f, 100.0f, 0.002f);

	private static DebugFloat SniperBarrelPosX = new DebugFloat("Weapons/Sniper/BarrelPosX", 50.0f, -2000.0f, 2000.0f, 1.0f);
	private static DebugFloat SniperBarrelPosY = new DebugFloat("Weapons/Sniper/BarrelPosY", 5.0f, -2000.0f, 2000.0f, 1.0f);
	private static DebugFloat SniperBarrelPosZ = new DebugFloat("Weapons/Sniper/BarrelPosZ", 0.0f, -2000.0f, 2000.0f, 1.0f);


	//---------------------------------------------------------




	Mesh m_Mesh;
	string[] m_MeshNames;
	Type m_Type;

	public Weapon(float scale)
	{
		m_Mesh = new Mesh(scale);
		m_Type = Type.Unknown;
	}
	public virtual void Load(ContentManager content, string[] model_files, Type type)
	{
		m_Mesh.Load(content, model_files);
		m_MeshNames = new string[model_files.Length];
		// The names go into a new array, so later changes to the caller's array don't change which
		// offsets Update picks.
		Array.Copy(model_files, m_MeshNames, model_files.Length); 
		m_Type = type;
	}
	public virtual void Unload()
	{
		m_Mesh.Unload();
		m_Mesh = null;
		m_MeshNames = null;
		m_Type = Type.Unknown;
	}
	
	public virtual Type GetWeaponType()
	{
		return m_Type;
	}

	/// <summary>
	/// The names are tried in order, and the first bone the skeleton has wins. A rig with both
	/// bones uses "Bip01 R Hand".
	/// </summary>
	static string[] ATTACHMENT_BONES = { "Bip01 R Hand", "RightHand" };
	
	public virtual void Update(SkinnedMesh skinned_mesh)
	{
		// This is the fallback when neither bone exists: the weapon then follows the character's
		// overall transform.
		Matrix bone_matrix = skinned_mesh.GetTransform();
		for (int i = 0; i < ATTACHMENT_BONES.Length; i++)
		{
			if(skinned_mesh.HasBone(ATTACHMENT_BONES[i]))
			{
				bone_matrix = skinned_mesh.GetBoneWorldMatrix(ATTACHMENT_BONES[i]);
				break;
			}
		}

		// The offset stays identity when the first name matches neither weapon, so the mesh sits
		// exactly on the bone. With XNA's row-vector order, the Z rotation applies first, then X,
		// then Y.
		Matrix offset_matrix = Matrix.Identity;
		if (m_MeshNames[0].Contains("pistol"))
		{
			if(skinned_mesh.GetFilename().Contains("Assassin"))
			{
				offset_matrix *= Matrix.CreateRotationZ(PistolRotationZAsn);
				offset_matrix *= Matrix.CreateRotationX(PistolRotationXAsn);
				offset_matrix *= Matrix.CreateRotationY(PistolRotationYAsn);

				// The translation is set after the rotations. It overwrites only the translation
				// row, so the rotations stay unchanged.
				offset_matrix.Translation = new Vector3(PistolTranslationXAsn, PistolTranslationYAsn, PistolTranslationZAsn);
			}
			else
			{
				offset_matrix *= Matrix.CreateRotationZ(PistolRotationZ);
				offset_matrix *= Matrix.CreateRotationX(PistolRotationX);
				offset_matrix *= Matrix.CreateRotationY(PistolRotationY);

				offset_matrix.Translation = new Vector3(PistolTranslationX, PistolTranslationY, PistolTranslationZ);
			}			
		}
		else if (m_MeshNames[0].Contains("FuturisticRifle"))
		{
			offset_matrix *= Matrix.CreateRotationZ(SniperRotationZ);
			offset_matrix *= Matrix.CreateRotationX(SniperRotationX);
			offset_matrix *= Matrix.CreateRotationY(SniperRotationY);
			offset_matrix *= Matrix.CreateRotationZ(SniperPostRotationZ);

			offset_matrix.Translation = new Vector3(SniperTranslationX, SniperTranslationY, SniperTranslationZ);
		}

		// The offset comes first, so it is expressed in bone space and then carried into world
		// space by the bone matrix.
		Matrix final_matrix = offset_matrix * bone_matrix;
		final_matrix = MathUtils.RemoveScalingFromMatrix(final_matrix);

		m_Mesh.SetTransform(final_matrix);
		m_Mesh.Update();
	}
	
	public virtual Mesh GetMesh()
	{
		return m_Mesh;
	}

	public Matrix GetBarrelMatrix()
	{
		Vector3 offset_pos = Vector3.Zero;
		// The weapon kind is chosen by the first file name rather than m_Type, so a name matching
		// neither case gets a zero offset and the barrel sits at the mesh origin.
		if (m_MeshNames[0].Contains("pistol"))
		{
			offset_pos = new Vector3(PistolBarrelPosX, PistolBarrelPosY, PistolBarrelPosZ);
		}
		else if (m_MeshNames[0].Contains("FuturisticRifle"))
		{
			offset_pos = new Vector3(SniperBarrelPosX, SniperBarrelPosY, SniperBarrelPosZ);
		}
		Matrix current_transform = m_Mesh.GetTransform();
		// This gives the barrel's world matrix, built from the transform set by the most recent
		// Update.
		return Matrix.CreateTranslation(offset_pos) * current_transform;
	}
}
