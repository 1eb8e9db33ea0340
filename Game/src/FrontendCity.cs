/*
 * Builds and runs the animated city backdrop: Load places a 5 by 5 grid of skyscraper meshes and
 * five fixed flight routes, then Update spawns hover vehicles on random routes at random gaps,
 * advances them and unloads any that report idle. Load must run before Update, because it creates
 * the random generator and stores the content manager that new vehicles load from. Building meshes
 * and live vehicles are held in two lists that every update, draw, visibility and unload pass
 * walks in turn, buildings first. Spawn gaps, speeds and height spread come from the tunable debug
 * values.
 */
using System;
using System.Collections.Generic;

using SwampLib;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

public class FrontendCity
{
    private const float MIN_TRANSITION_TIME = 15.0f;
    private const float MAX_TRANSITION_TIME = 45.0f;

    private List<Mesh> m_FrontendCity;
    private List<Hover> m_Traffic;
    private List<VehicleRoute> m_Routes;

    private float m_NextTrafficSpawnTime;
    private Random m_Random;

    private ContentManager m_Content;

    #region Debug Management

    /// <summary>
    /// Spawn gaps are drawn uniformly between these two values; with the defaults each gap lies
    /// between 0.5 and 1.0 in the units Time.GetElapsedTime reports.
    /// </summary>
    private static DebugFloat s_TrafficSpawnFrequencyMin = new DebugFloat("Frontend/TrafficSpawnFreqMin", 0.5f, 0.0f, 20.0f, 0.01f);
    private static DebugFloat s_TrafficSpawnFrequencyMax = new DebugFloat("Frontend/TrafficSpawnFreqMax", 1.0f, 0.0f, 20.0f, 0.01f);
    private static DebugFloat s_TrafficVelocity = new DebugFloat("Frontend/TrafficVelocity", 0.4f, 0.0f, 20.0f, 0.01f);
    /// <summary>
    /// A vehicle's speed is the base velocity plus up to this variance, and its height lift is up
    /// to the height variance; both are scaled by one shared random factor in UpdateTraffic.
    /// </summary>
    private static DebugFloat s_TrafficVelocityVariance = new DebugFloat("Frontend/TrafficVelocityVar", 1.0f, 0.0f, 20.0f, 0.01f);
    private static DebugFloat s_TrafficHeightVariance = new DebugFloat("Frontend/TrafficHeightVar", 3.1f, 0.0f, 20.0f, 0.01f);
    
    #endregion

    public FrontendCity()
    {
        m_FrontendCity = new List<Mesh>();
        m_Traffic = new List<Hover>();
        m_Routes = new List<VehicleRoute>();
    }

    public void Load(ContentManager content)
    {
        // A fixed seed makes building rotations, spawn gaps and route choices follow the same
        // sequence on each load.
        m_Random = new Random(5);
        m_Content = content;

        CameraManager.SetCurrentCamera(CameraManager.s_TweeningCamera);

        // Create the skyscrapers
        int ssWidth = 5;
        float ssSpacing = 55.0f;
        // Centres the grid on the origin: (5 - 1) * -0.5 * 55 = -110, so buildings sit at -110,
        // -55, 0, 55 and 110 on each axis.
        float xOffset = (ssWidth - 1) * -0.5f * ssSpacing;
        float zOffset = (ssWidth - 1) * -0.5f * ssSpacing;

        for (int i = 0; i < ssWidth; ++i)
        {
            for (int j = 0; j < ssWidth; ++j)
            {
                float x = xOffset + i * ssSpacing;
                float z = zOffset + j * ssSpacing;

                Mesh skyscraper = new Mesh(0.025f);
                skyscraper.Load(m_Content, "Cityscape\\skyscrapers");
                skyscraper.SetPosition(new Vector3(x, 0.0f, z));
                // Next(0, 4) yields 0 to 3, so each building faces 0, 90, 180 or 270 degrees.
                skyscraper.SetRotationYDegrees(m_Random.Next(0, 4) * 90.0f);
                m_FrontendCity.Add(skyscraper);
            }
        }

        // Create routes
        m_Routes.Add(new VehicleRoute(new Vector3(108.2f, 19.2f, 35.5f), new Vector3(-220.0f, 19.2f, 35.5f)));
        // These are base lines only; each spawn picks one and lifts it by a random height.
        m_Routes.Add(new VehicleRoute(new Vector3(-220.0f, 19.2f, 30.3f), new Vector3(108.2f, 19.2f, 30.3f)));

        m_Routes.Add(new VehicleRoute(new Vector3(-89.14f, 35.32f, 150.29f), new Vector3(-89.14f, 35.32f, -112.67f)));
        m_Routes.Add(new VehicleRoute(new Vector3(-89.14f, 55.32f, -112.29f), new Vector3(-89.14f, 55.32f, 150.67f)));

        m_Routes.Add(new VehicleRoute(new Vector3(-26.14f, 55.32f, -112.29f), new Vector3(-26.14f, 55.32f, 150.67f)));

        // Primes the first spawn countdown with the same formula UpdateTraffic uses after each
        // spawn.
        m_NextTrafficSpawnTime = s_TrafficSpawnFrequencyMin + (float)m_Random.NextDouble() * (s_TrafficSpawnFrequencyMax - s_TrafficSpawnFrequencyMin);
    }

    public void SetVisible(bool visibility)
    {
        foreach (Mesh mesh in m_FrontendCity)
        {
            mesh.Visible = visibility;
        }

        // Only vehicles alive at the time of this call are affected.
        foreach (Hover traffic in m_Traffic)
        {
            traffic.GetMesh().Visible = visibility;
        }		
    }
	
	public void Unload()
	{
        // Each mesh is unloaded before it is removed, draining the list from the front until it is
        // empty for a later Load.
        while (m_FrontendCity.Count > 0)
        {
            m_FrontendCity[0].Unload();
            m_FrontendCity.RemoveAt(0);
        }

        while (m_Traffic.Count > 0)
        {
            m_Traffic[0].Unload();
            m_Traffic.RemoveAt(0);
        }

        m_Routes.Clear();
	}

    public void Update()
    {
        foreach(Mesh mesh in m_FrontendCity)
        {
            mesh.Update();
        }

        UpdateTraffic();
    }

    private void UpdateTraffic()
    {
        // Remove idle ones
        int index = 0;
        // The index advances only when nothing is removed, because RemoveAt shifts the next
        // vehicle into the current slot and it still has to be checked.
        while (index < m_Traffic.Count)
        {
            if (m_Traffic[index].IsIdle())
            {
                m_Traffic[index].Unload();
                m_Traffic.RemoveAt(index);
            }
            else
            {
                ++index;
            }
        }

        // Spawn new ones
        m_NextTrafficSpawnTime -= Time.GetElapsedTime();
        // At most one vehicle spawns per call; any overshoot below zero is dropped when the
        // countdown is reset rather than carried into the next gap.
        if (m_NextTrafficSpawnTime <= 0.0f)
        {
            VehicleDef vehicleDef = new VehicleDef("HoverTank", "HoverTank2", new GridPosition(), 0, Alliance.Enemy, false);
            
            m_NextTrafficSpawnTime = s_TrafficSpawnFrequencyMin + (float)m_Random.NextDouble() * (s_TrafficSpawnFrequencyMax - s_TrafficSpawnFrequencyMin);

            // New one
            Hover newVehicle = new Hover(vehicleDef);
            newVehicle.Load(m_Content);
            newVehicle.GetMesh().SetScale(0.0005f);

            // One random factor drives both speed and height: with defaults, factor 0.5 gives
            // velocity 0.4 + 0.5 * 1.0 = 0.9 and lift 3.1 * 0.5 = 1.55, so faster vehicles always
            // fly higher.
            float startFactor = (float)m_Random.NextDouble();

            // Set it going
            float driveVelocity = s_TrafficVelocity + startFactor * s_TrafficVelocityVariance;

            // Find a route
            VehicleRoute route = m_Routes[m_Random.Next(m_Routes.Count)];
            // The lift goes into a new route so the entries in m_Routes keep their base heights
            // for later spawns.
            VehicleRoute actualRoute = new VehicleRoute();

            // Convert it to a random height 
            
            float heightOffset = s_TrafficHeightVariance * startFactor;
            actualRoute.m_Start = route.m_Start + new Vector3(0.0f, heightOffset, 0.0f);
            actualRoute.m_Finish = route.m_Finish + new Vector3(0.0f, heightOffset, 0.0f);
            
            newVehicle.DriveRoute(actualRoute, driveVelocity);
            
            m_Traffic.Add(newVehicle);
        }

        // Runs after spawning, so a vehicle added in this call gets its first update in the same
        // call.
        foreach (Hover traffic in m_Traffic)
        {
            traffic.Update();
        }
    }

    public void DrawOpaque()
    {
        // Each Profiler.Start is paired with an End, timing buildings and traffic separately.
        Profiler.Start("FrontendCityDrawCity");
        foreach (Mesh mesh in m_FrontendCity)
        {
            mesh.DrawOpaque();
        }
        Profiler.End();

        Profiler.Start("FrontendCityDrawTraffic");
        foreach(Hover traffic in m_Traffic)
        {
            traffic.DrawOpaque();
        }
        Profiler.End();
    }

    public void DrawTransparent()
    {
        Profiler.Start("FrontendCityDrawCityTrans");
        foreach(Mesh mesh in m_FrontendCity)
        {
            mesh.DrawTransparent();
        }
        Profiler.End();

        Profiler.Start("FrontendCityDrawTrafficTrans");
        foreach (Hover traffic in m_Traffic)
        {
            traffic.DrawTransparent();
        }
        Profiler.End();
    }

    public void DrawShadows()
    {
        foreach(Mesh mesh in m_FrontendCity)
        {
            mesh.DrawShadow();
        }

        foreach(Hover vehicle in m_Traffic)
        {
            vehicle.DrawShadow();
        }
    }

    public BoundingBox GetBuildingsMeshExtents()
    {
        // The merge starts from a default box at the origin, so the result always contains the
        // origin and an empty city returns that zero-size box.
        BoundingBox boundingBox = new BoundingBox();
        
        foreach (Mesh building in m_FrontendCity)
        {
            boundingBox = BoundingBox.CreateMerged(boundingBox, building.GetTransformedBoundingBox());
        }
        
        return boundingBox;

    }
}
