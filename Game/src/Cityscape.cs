/*
 * Scatters randomly chosen building and ruin meshes in a band CITYSCAPE_DEPTH wide around a
 * rectangle on the XZ plane, then forwards per-frame update, draw and shadow calls to every placed
 * mesh. Initialise fills m_Objects by calling AddModelToQuadrant once per model. Each new model is
 * tested against all meshes already placed, so the order of the quadrant loops decides which
 * models get first pick of the free space. Initialise must run before Update, Draw, GetBounds or
 * Deinitialise, because m_Objects is created there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public class Cityscape
{
    private enum Quadrant
    {
        NORTH = 0,
        EAST = 1,
        SOUTH = 2,
        WEST = 3
    }

    /// <summary>
    /// Width of the band of models outside each side of inner_extents, in world units.
    /// </summary>
    private const float CITYSCAPE_DEPTH = 30.0f;
    private const int CITYSCAPE_MODELS_NORTH = 10;
    private const int CITYSCAPE_MODELS_EAST = 10;
    private const int CITYSCAPE_MODELS_SOUTH = 10;
    private const int CITYSCAPE_MODELS_WEST = 40;

	/// <summary>
	/// Placed meshes in placement order; it doubles as the collision set that CheckForCollision
	/// tests each new candidate against.
	/// </summary>
	private List<Mesh> m_Objects;
    /// <summary>
    /// Seeded in Initialise, so the same seed, the same meshes and the same call order reproduce
    /// the same layout.
    /// </summary>
    private System.Random m_Random;

    public Cityscape()
	{
	}

    public void Initialise(ContentManager content, BoundingBox inner_extents, int random_seed)
    {
        m_Random = new System.Random(random_seed);

        // Model paths and their scales are parallel lists: AddModelToQuadrant reads both with one
        // random index, so each Add pair must stay in step. Ruins use a tenth of the building
        // scale.
        List<string> Buildings = new List<string>();
        List<float> BuildingScales = new List<float>();
        Buildings.Add("Cityscape\\SimpleBuilding1"); BuildingScales.Add(0.05f);
        Buildings.Add("Cityscape\\SimpleBuilding2"); BuildingScales.Add(0.05f);
        Buildings.Add("Cityscape\\SimpleBuilding3"); BuildingScales.Add(0.05f);
        Buildings.Add("Cityscape\\SimpleBuilding4"); BuildingScales.Add(0.05f);

        List<string> Ruins = new List<string>();
        List<float> RuinScales = new List<float>();
        Ruins.Add("Cover\\Ruins\\Ruin1_Lod2"); RuinScales.Add(0.005f);
        Ruins.Add("Cover\\Ruins\\Ruin2_Lod1"); RuinScales.Add(0.005f);
        Ruins.Add("Cover\\Ruins\\Ruin3_Lod1"); RuinScales.Add(0.005f);
        Ruins.Add("Cover\\Ruins\\Ruin4_Lod1"); RuinScales.Add(0.005f);

        // North and south draw from buildings and ruins together, east from buildings only and
        // west from ruins only, 70 models in all.
        List<string> All_North_And_South = new List<string>();
        List<float> All_North_And_South_Scales = new List<float>();
        All_North_And_South.AddRange(Buildings);
        All_North_And_South.AddRange(Ruins);
        All_North_And_South_Scales.AddRange(BuildingScales);
        All_North_And_South_Scales.AddRange(RuinScales);

        m_Objects = new List<Mesh>();
        for (int i = 0; i < CITYSCAPE_MODELS_NORTH; i++)
        {
            AddModelToQuadrant(content, All_North_And_South, All_North_And_South_Scales, Quadrant.NORTH, inner_extents);
        }
        for (int i = 0; i < CITYSCAPE_MODELS_EAST; i++)
        {
            AddModelToQuadrant(content, Buildings, BuildingScales, Quadrant.EAST, inner_extents);
        }
        for (int i = 0; i < CITYSCAPE_MODELS_SOUTH; i++)
        {
            AddModelToQuadrant(content, All_North_And_South, All_North_And_South_Scales, Quadrant.SOUTH, inner_extents);
        }
        for (int i = 0; i < CITYSCAPE_MODELS_WEST; i++)
        {
            AddModelToQuadrant(content, Ruins, RuinScales, Quadrant.WEST, inner_extents);
        }
    }

    /// <summary>
    /// Example with inner X from -100 to 100: fOuterX is -130 and fWidth 260, so north and south
    /// models span the corners as well, while the west band takes X in [-130, -100) and the east
    /// band [100, 130).
    /// </summary>
    private void AddModelToQuadrant(ContentManager content, List<string> models, List<float> scales, Quadrant quadrant, BoundingBox inner_extents)
    {
        float fOuterX = inner_extents.Min.X - CITYSCAPE_DEPTH;
        float fWidth = inner_extents.Max.X - inner_extents.Min.X + (CITYSCAPE_DEPTH * 2);
        float fOuterZ = inner_extents.Min.Z - CITYSCAPE_DEPTH;
        float fDepth = inner_extents.Max.Z - inner_extents.Min.Z + (CITYSCAPE_DEPTH * 2);

        // The mesh is loaded once, then moved and rotated on each retry rather than reloaded.
        int i = m_Random.Next(models.Count);
        Mesh model = new Mesh(scales[i]);
        model.Load(content, models[i]);

        bool bPlaced = false;
        // The north band covers Z from Min.Z minus the depth up to Min.Z; the south band starts at
        // Max.Z and extends outward by the depth.
        if (quadrant == Quadrant.NORTH || quadrant == Quadrant.SOUTH)
        {
            float fStart = 0.0f;
            if (quadrant == Quadrant.NORTH)
            {
                fStart = fOuterZ;
            }
            else
            {
                fStart = inner_extents.Max.Z;
            }

            while (!bPlaced)
            {
                float fX = fOuterX + ((float)m_Random.NextDouble() * fWidth);
                float fZ = fStart + ((float)m_Random.NextDouble() * CITYSCAPE_DEPTH);

                model.SetPosition(new Vector3(fX, 0, fZ));
                // Rotation is one of 0, 90, 180 or 270 degrees. It is set before the bounding box
                // is taken, so the box tested is the rotated one.
                model.SetRotationYDegrees(90.0f * (float)m_Random.Next(4));
                // The candidate is not yet in m_Objects, so it cannot collide with itself; on a
                // hit the loop draws a fresh position and rotation.
                if (!CheckForCollision(model.GetTransformedBoundingBox()))
                {
                    m_Objects.Add(model);
                    bPlaced = true;
                }
            }
        }
        else
        {
            float fStart = 0.0f;
            if (quadrant == Quadrant.WEST)
            {
                fStart = fOuterX;
            }
            else
            {
                fStart = inner_extents.Max.X;
            }

            while (!bPlaced)
            {
                float fX = fStart + ((float)m_Random.NextDouble() * CITYSCAPE_DEPTH);
                float fZ = fOuterZ + ((float)m_Random.NextDouble() * fDepth);

                model.SetPosition(new Vector3(fX, 0, fZ));
                model.SetRotationYDegrees(90.0f * (float)m_Random.Next(4));
                if (!CheckForCollision(model.GetTransformedBoundingBox()))
                {
                    m_Objects.Add(model);
                    bPlaced = true;
                }
            }
        }
    }

    public void Deinitialise()
    {
        // Unloads each mesh before removing it and leaves the list empty, so GetBounds afterwards
        // returns an empty box.
        while (m_Objects.Count > 0)
        {
            m_Objects[0].Unload();
            m_Objects.RemoveAt(0);
        }
    }

    private bool CheckForCollision(BoundingBox new_model_bbox)
    {
        foreach (var model in m_Objects)
        {
            BoundingBox AABB = model.GetTransformedBoundingBox();
            if (AABB.Intersects(new_model_bbox))
            {
                return true;
            }
        }
        return false;
    }

    public virtual BoundingBox GetBounds() 
    {
        // With no meshes there is nothing to merge, so a default BoundingBox is returned.
        if (m_Objects.Count == 0)
        {
            return new BoundingBox();
        }

        // Seeding with the first box and then merging it again is harmless, since merging a box
        // with itself leaves it unchanged.
        BoundingBox result = m_Objects[0].GetTransformedBoundingBox();
        foreach (var node in m_Objects)
        {
            result = BoundingBox.CreateMerged(result, node.GetTransformedBoundingBox());
        }

        return result;
    }

    public virtual void Update()
    {
        foreach (var model in m_Objects)
        {
            model.Update();
        }
    }

    public virtual void Draw()
    {
        foreach (var model in m_Objects)
        {
            model.DrawOpaque();
        }
    }

    public virtual void DrawShadows()
    {
        foreach (var model in m_Objects)
        {
            model.DrawShadow();
        }
    }
}
