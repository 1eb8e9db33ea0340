/*
 * Keeps the static list of vehicles in the current level. Init must run first to create the list
 * and store the content manager that loading uses. LoadLevelDef and AddVehicle build a Hover when
 * the data name contains "Hover" and a plain Vehicle otherwise, then load it and append it. Update
 * and the draw calls walk the list each frame, DrawOpaque re-sorts it by camera depth, and
 * UnloadLevel releases every mesh and empties the list.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

public class VehicleManager
{
    private static List<Vehicle> s_Vehicles;
    static private ContentManager s_ContentManager = null;

    private VehicleManager()
    {
    }
    
    public static void Init( ContentManager content_manager )
    {
        s_Vehicles = new List<Vehicle>();
        s_ContentManager = content_manager;
    }

    public static void LoadLevelDef( LevelDef levelDef )
    {
        List<VehicleDef > vehicles = levelDef.GetVehicleList();
        foreach( VehicleDef lDef in vehicles )
        {
            Vehicle vehicle = null;

            if( lDef.mDataName.Contains( "Hover" ) )
            {
                vehicle = new Hover( lDef );
            }
            else
            {
                vehicle = new Vehicle( lDef );
            }

            vehicle.Load( s_ContentManager );

            s_Vehicles.Add( vehicle );
        }
    }

    public static void UnloadLevel()
    {
        while ( s_Vehicles.Count > 0 )
        {
            // Each vehicle's mesh is unloaded before the vehicle is dropped from the list.
            s_Vehicles[0].GetMesh().Unload();
            s_Vehicles.RemoveAt(0);
        }

        s_Vehicles.Clear();
    }

    public static void Update()
    {
        for ( int i=0; i<s_Vehicles.Count; ++i )
        {
            s_Vehicles[i].Update();
        }
    }

    public static void DrawOpaque()
    {
        // Sorted farthest first from the camera's forward axis. Transparent drawing walks the list
        // in the same order, back to front.
        s_Vehicles.Sort( CompareVehicleDistance );

        for( int i=0; i<s_Vehicles.Count; ++i )
        {
            s_Vehicles[i].GetMesh().DrawOpaque();
        }
    }

    public static void DrawTransparent()
    {
        for( int i=0; i<s_Vehicles.Count; ++i )
        {
            s_Vehicles[i].GetMesh().DrawTransparent();
        }
    }

    /// <summary>
    /// Builds a Hover for "Hover" data names and a plain Vehicle otherwise, as LoadLevelDef does.
    /// </summary>
    public static Vehicle AddVehicle( VehicleDef lDef )
    {
        Vehicle vehicle = lDef.mDataName.Contains( "Hover" ) ? new Hover( lDef ) : new Vehicle( lDef );
        vehicle.Load( s_ContentManager );

        s_Vehicles.Add( vehicle );

        return vehicle;
    }

    public static void RemoveVehicle( Vehicle vehicle  )
    {
        // Only removes the vehicle from the list; its mesh stays loaded, and unloading it is up to
        // the caller.
        s_Vehicles.Remove( vehicle );
    }


    public static List<Vehicle> GetAllVehicles()
    {
        // Returns the live list rather than a copy, and its order changes with every DrawOpaque
        // sort.
        return s_Vehicles;
    }

    public static void GetAllVehiclesOfAlliance( Alliance alliance, List<TargetableObject> list )
    {
        // Matches are appended to the caller's list, which is not cleared first.
        foreach( Vehicle vehicle in s_Vehicles )
        {
            if( vehicle.GetAlliance() == alliance )
                list.Add( vehicle );
        }
    }

    public static Vehicle GetVehicleAtPosition( GridPosition position )
    {
        Vector3 pos = Grid.GetWorldPosition( position );
        foreach ( Vehicle vehicle in s_Vehicles )
        {
            BoundingBox bounds = vehicle.GetMesh().GetTransformedBoundingBox();
            // Only X and Z are tested, so height is ignored; where boxes overlap, the first
            // vehicle in the current sorted order wins, and null means no vehicle covers the cell.
            if ( pos.X >= bounds.Min.X && pos.X <= bounds.Max.X
            &&   pos.Z >= bounds.Min.Z && pos.Z <= bounds.Max.Z )
            {
                return vehicle;
            }
        }

        return null;
    }

    public static Vehicle GetVehicle( int vehicle_index )
    {
        // Throws ArgumentOutOfRangeException outside 0 to GetNumVehicles()-1, and indices shift
        // whenever DrawOpaque re-sorts.
        return s_Vehicles[vehicle_index];
    }

    public static Vehicle GetVehicle( string vehicle_name )
    {
        foreach ( Vehicle vehicle in s_Vehicles )
        {
            // Exact, case-sensitive name match; the first match wins, and null is returned if none
            // matches.
            if ( vehicle.GetDef().mName.Equals( vehicle_name ) )
            {
                return vehicle;
            }
        }

        return null;
    }

    public static int GetNumVehicles()
    {
        return s_Vehicles.Count;
    }

    public static int CompareVehicleDistance( Vehicle vehicle1, Vehicle vehicle2 )
    {
        Camera camera = CameraManager.GetCurrentCamera();
        float dist_from_camera_1, dist_from_camera_2;
        Matrix transform = camera.GetTransform();
        // Depth is the offset projected onto the camera's forward axis, not straight-line
        // distance. With vehicle1 at depth 5 and vehicle2 at depth 10 the method returns 1,
        // placing vehicle1 after vehicle2, so farther vehicles sort first.
        dist_from_camera_1 = Vector3.Dot( transform.Forward, vehicle1.GetMesh().GetPosition() - camera.GetPosition() );
        dist_from_camera_2 = Vector3.Dot( camera.GetTransform().Forward, vehicle2.GetMesh().GetPosition() - camera.GetPosition() );

        if ( dist_from_camera_1 < dist_from_camera_2 )
            return 1;
        if ( dist_from_camera_1 > dist_from_camera_2 )
            return -1;

        return 0;
    }

    public static void DrawShadows()
    {
        for ( int i=0; i<s_Vehicles.Count; ++i )
        {
            s_Vehicles[i].GetMesh().DrawShadow();
        }
    }
}
