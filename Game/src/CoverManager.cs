/*
 * Keeps the level's cover objects in two static lists: every cover, and the subset whose type is
 * visible. Init must run before any other call, since it creates both lists. Loading a level or
 * adding cover puts each object in the full list and, if visible, in the visible list too; removal
 * takes it from both. Update and the name and area lookups use the visible list, collision checks
 * use the full list, and drawing uses the visible list except in editor mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

public class CoverManager
{
    private static List<Cover> s_Cover;
    private static List<Cover> s_VisibleCover;
    private static ContentManager s_ContentManager;

    public static void Init(ContentManager content_manager)
    {
        s_Cover = new List<Cover>();
        s_VisibleCover = new List<Cover>();
        s_ContentManager = content_manager;
    }

    public static void LoadLevelDef(LevelDef levelDef)
    {
        List<CoverDef> coverDefs = levelDef.GetCoverList();
        foreach (CoverDef lDef in coverDefs)
        {
            Cover lCover = new Cover(lDef);
            s_Cover.Add(lCover);
            if (lCover.GetCoverType().m_VisibilityType == VisibilityType.Visible)
            {
                s_VisibleCover.Add(lCover);
            }
        }
        // Runs over all cover, not just the defs just loaded, so any cover already present is
        // blocked out again.
        BlockOutCoverAndNoGoSquares();
    }

    public static void UnloadLevel()
    {
        // Each mesh is unloaded before its cover leaves the list; the visible list holds the same
        // objects, so clearing it afterwards needs no second unload.
        while (s_Cover.Count > 0)
        {
            s_Cover[0].GetMesh().Unload();
            s_Cover.RemoveAt(0);
        }
        s_Cover.Clear();
        s_VisibleCover.Clear();
    }

    public static void BlockOutCoverAndNoGoSquares()
    {
        foreach (Cover cover in s_Cover)
        {
            cover.BlockOutCoverSquares();
            cover.BlockOutNoGoSquares();
        }
    }

    public static void Update()
    {
        Profiler.Start("CoverManagerUpdate");

        for( int coverIndex = 0; coverIndex < s_VisibleCover.Count; ++coverIndex )
        {
            s_VisibleCover[coverIndex].Update();
        }
        Profiler.End();
    }

    public static Cover GetCover(string cover_name)
    {
        foreach (Cover cover in s_VisibleCover)
        {
            // The name lookup only sees visible cover; a hidden cover with that name gives null.
            if (cover.GetName().Equals(cover_name)) return cover;
        }
        return null;
    }

    public static List<Cover> GetAllCover()
    {
        return s_Cover;
    }

    public static List<Cover> GetAllVisibleCover()
    {
        return s_VisibleCover;
    }

    public static Cover GetCoverAtPosition(GridPosition position)
    {
        // The square's world position is tested against each mesh's box in X and Z only, so height
        // is ignored; the first visible cover whose footprint holds the point wins.
        Vector3 worldPos = Grid.GetWorldPosition(position);
        foreach (Cover cover in s_VisibleCover)
        {
            BoundingBox bb = cover.GetMesh().GetTransformedBoundingBox();
            if (worldPos.X >= bb.Min.X && worldPos.X <= bb.Max.X && worldPos.Z >= bb.Min.Z && worldPos.Z <= bb.Max.Z)
            {
                return cover;
            }
        }
        return null;
    }

    public static int GetNumCoverObjects()
    {
        return s_Cover.Count;
    }

    public static int GetNumVisibleCoverObjects()
    {
        return s_VisibleCover.Count;
    }

    public static void DrawOpaque()
    {
        Profiler.Start("CoverManagerOpaque");
        List<Cover> cover_to_draw = s_VisibleCover;
        // In editor mode all cover, hidden included, is sorted and drawn.
        if (GameModeManager.GetCurrentMode() == GameModeManager.s_EditorMode)
        {
            cover_to_draw = s_Cover;
        }
        // This sorts the shared list in place; DrawTransparent reads it in the same order, so that
        // order depends on this call coming first.
        cover_to_draw.Sort(CompareCoverDistance);
        //draw back to front
        for( int coverIndex = 0; coverIndex < cover_to_draw.Count; ++coverIndex)
        {
            cover_to_draw[coverIndex].GetMesh().DrawOpaque();
        }
        Profiler.End();
    }

    public static void DrawTransparent()
    {
        Profiler.Start("CoverManagerTransparent");
        List<Cover> cover_to_draw = s_VisibleCover;
        if (GameModeManager.GetCurrentMode() == GameModeManager.s_EditorMode)
        {
            cover_to_draw = s_Cover;
        }
        //draw back to front
        for (int coverIndex = 0; coverIndex < cover_to_draw.Count; ++coverIndex)
        {
            cover_to_draw[coverIndex].GetMesh().DrawTransparent();
        }
        Profiler.End();
    }

    public static int CompareCoverDistance(Cover cover1, Cover cover2)
    {
        Camera camera = CameraManager.GetCurrentCamera();
        if (cover1 == cover2) return 0;
        Matrix m = camera.GetTransform();
        float t1 = Vector3.Dot(m.Forward, cover1.GetMesh().GetPosition() - camera.GetPosition());
        float t2 = Vector3.Dot(camera.GetTransform().Forward, cover2.GetMesh().GetPosition() - camera.GetPosition());
        // Larger depth along the camera's forward axis sorts first, so farther cover is drawn
        // before nearer; depths of 10 and 3 give -1, putting the first cover ahead.
        if (t1 < t2) return 1;
        else if (t1 > t2) return -1;
        return 0;
    }

    public static void DrawShadows()
    {
        List<Cover> cover_to_draw = s_VisibleCover;
        if (GameModeManager.GetCurrentMode() == GameModeManager.s_EditorMode)
        {
            cover_to_draw = s_Cover;
        }
        for (int coverIndex = 0; coverIndex < cover_to_draw.Count; ++coverIndex)
        {
            cover_to_draw[coverIndex].GetMesh().DrawShadow();
        }
    }

    public static Cover AddCover(CoverDef lDef)
    {
        Cover lCover = new Cover(lDef);
        s_Cover.Add(lCover);
        if (lCover.GetCoverType().m_VisibilityType == VisibilityType.Visible)
        {
            s_VisibleCover.Add(lCover);
        }
        return lCover;
    }

    public static bool TryAddCover(CoverDef lDef)
    {
        Cover lCover = new Cover(lDef);

        GridBoundingBox grid_bbox = new GridBoundingBox(lCover.GetMesh());
        // The same border of 2 is passed to both the cover and the character checks.
        int border = 2;
        if( CheckForGridCollisions( grid_bbox, border) || PopulationManager.CheckForGridCollisions( grid_bbox, border))
        {
            // A rejected cover is unloaded here because it was built before the check and never
            // enters either list.
            lCover.Unload();
            return false;
        }

        s_Cover.Add(lCover);
        if (lCover.GetCoverType().m_VisibilityType == VisibilityType.Visible)
        {
            s_VisibleCover.Add(lCover);
        }
        return true;
    }

    public static void RemoveCover(Cover lCover)
    {
        // List.Remove leaves a list unchanged when the item is absent, so calling it on both lists
        // also works for hidden cover; the mesh is not unloaded here.
        s_Cover.Remove(lCover);
        s_VisibleCover.Remove(lCover);
    }

    public static Cover FindCoverAtPosition(GridPosition lPos)
    {
        foreach( Cover lCover in s_Cover)
        {
            if( lCover.GetGridPosition().Equals(lPos) ) return lCover;
        }
        return null;
    }

    public static Cover FindVisibleCoverAtPosition(GridPosition lPos)
    {
        foreach (Cover lCover in s_VisibleCover)
        {
            if (lCover.GetGridPosition().Equals(lPos)) return lCover;
        }
        return null;
    }

    public static bool CheckForCollisions(BoundingBox bounding_box)
    {
        foreach (Cover lCover in s_Cover)
        {
            // Any overlap counts; only a Disjoint result lets the search go on.
            if (lCover.GetMesh().GetTransformedBoundingBox().Contains(bounding_box) != ContainmentType.Disjoint)
            {
                return true;
            }
        }
        return false;
    }

    public static bool CheckForGridCollisions(GridBoundingBox grid_bbox, int border)
    {
        foreach( Cover cover in s_Cover )
        {
            // A grid box is rebuilt from each mesh on every call rather than cached.
            GridBoundingBox cover_grid_bbox = new GridBoundingBox( cover.GetMesh() );
            if (cover_grid_bbox.Intersects(grid_bbox, border)) return true;
        }
        return false;
    }

    private CoverManager()
    {
    }
}
