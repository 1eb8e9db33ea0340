/*
 * Draws fading trails behind moving objects as chains of points: Start takes one node from a
 * shared pool, and Update appends a node each time the source gets another segment length from its
 * start point while inside the current game mode's mesh extents. Every node drifts sideways, fades
 * and thickens with age. DrawTransparent walks the chain from newest to oldest and queues two soft
 * lines for each segment that still has alpha and touches the camera frustum. ReturnNodes hands
 * the chain back to the pool, and ParticleVertex describes a 32-byte vertex layout for particles.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwampLib;



/// <summary>
/// One point of a trail, linked both ways so the chain can be walked forward in Update and backward
/// when drawing.
/// </summary>
public class TrailEffectNode
{
    public Vector3 m_Position;
    public Vector3 m_DriftDirection;
    /// <summary>
    /// Compared with Time.GetTime to get the node's age, which sets its alpha and thickness in
    /// TrailEffect.Update.
    /// </summary>
    public float m_BornTime;
    public float m_Alpha;
    public float m_Thickness;

    public TrailEffectNode m_PrevNode;
    public TrailEffectNode m_NextNode;


    #region Debug Functionality

    private static DebugFloat s_TrailDriftSpeed = new DebugFloat("Trails/TrailDriftSpeed", 0.2f, 0.0f, 1000.0f, 0.01f);
    #endregion


    public TrailEffectNode()
    {
        m_Position = Vector3.Zero;
        m_DriftDirection = Vector3.Zero;
        m_BornTime = 0.0f;
        m_Alpha = 0.0f;
        m_Thickness = 0.0f;

        m_PrevNode = null;
        m_NextNode = null;
    }

    public void Set(Vector3 position, Vector3 direction)
    {
        m_Position = position;

        Vector3 randomVector = MathUtils.GetRandomVector3();
        // The cross product makes the drift perpendicular to the trail direction; scaling by the
        // drift speed and a random factor gives each node its own sideways rate.
        m_DriftDirection = Vector3.Cross(direction, randomVector);
        m_DriftDirection *= s_TrailDriftSpeed * RandomNG.GetFloat();

        // Set defaults
        m_BornTime = Time.GetTime();
        m_Alpha = 1.0f;
        m_Thickness = 1.0f;

        // Links are cleared because pooled nodes are reused and may still point into an old chain.
        m_PrevNode = null;
        m_NextNode = null;
    }
}

public class TrailEffect
{
    public Vector3 m_StartPos;
    public Vector3 m_CurrentPos;

    public float m_SegmentLength;

    public float m_StartingAlpha;
    public float m_Lifetime;

    public float m_StartingThickness;
    public float m_ThicknessAdd;
    public float m_ThicknessMax;

    public Color m_Colour;

    public TrailEffectNode m_StartingNode;
    public int m_NumNodes;

    /// <summary>
    /// One pool of 1000 nodes is shared by every trail and created lazily by the first constructor.
    /// </summary>
    static Pool<TrailEffectNode> s_TrailNodePool;

    public TrailEffect()
    {
        if (s_TrailNodePool == null)
        {
            s_TrailNodePool = new Pool<TrailEffectNode>(1000);
        }

        m_StartingNode = null;
        m_NumNodes = 0;
    }

    public void Start(Vector3 pos, float segment_length, float starting_alpha, float lifetime, float starting_thickness, float thickness_add, float thickness_max, Color colour)
    {
        m_StartPos = pos;
        m_CurrentPos = pos;

        // Start must run before Update, which links each new node after the last one found from
        // this head.
        m_StartingNode = s_TrailNodePool.Get().Item;
        m_StartingNode.Set(m_StartPos, Vector3.Up);

        m_NumNodes = 1;

        m_SegmentLength = segment_length;

        m_StartingAlpha = starting_alpha;
        m_Lifetime = lifetime;

        m_StartingThickness = starting_thickness;
        m_ThicknessAdd = thickness_add;
        m_ThicknessMax = thickness_max;

        m_Colour = colour;
    }

    public void ReturnNodes()
    {
        // Walks the chain from the head, giving every node back to the shared pool, then leaves
        // the trail empty.
        TrailEffectNode node = m_StartingNode;
        while(node != null)
        {
            s_TrailNodePool.Return(node);
            node = node.m_NextNode;
        }

        m_StartingNode = null;
        m_NumNodes = 0;
    }

    public TrailEffectNode GetLastNode()
    {
        TrailEffectNode node = m_StartingNode;
        // Linear walk from the head; returns null only when the trail has no nodes.
        while (node != null && node.m_NextNode != null)
        {
                node = node.m_NextNode;
        }

        return node;
    }

    public void Update(float elapsed_time, Vector3 new_pos)
    {
        BoundingBox bb = GameModeManager.GetCurrentMode().GetMeshExtents();

        // Direction is measured from the start point, not from the previous node, and becomes the
        // axis new nodes drift away from.
        Vector3 direction = new_pos - m_StartPos;
        direction.Normalize();

        m_CurrentPos = new_pos;
        if (bb.Contains(m_CurrentPos) != ContainmentType.Disjoint)
        {
            // Spacing is straight-line distance from the start: with a 2.0 segment length and 3
            // nodes, a node is added once the source is more than 6.0 away. Outside the mesh
            // extents no nodes are added, but existing ones still age.
            if ((new_pos - m_StartPos).Length() > (m_SegmentLength * m_NumNodes))
            {
                TrailEffectNode lastNode = GetLastNode();
                TrailEffectNode newNode = s_TrailNodePool.Get().Item;
                newNode.Set(new_pos, direction);

                lastNode.m_NextNode = newNode;
                newNode.m_PrevNode = lastNode;

                m_NumNodes += 1;
            }
        }

        TrailEffectNode nodeToUpdate = m_StartingNode;
        while(nodeToUpdate != null)
        {
            float age = Time.GetTime() - nodeToUpdate.m_BornTime;

            nodeToUpdate.m_Position += nodeToUpdate.m_DriftDirection * elapsed_time;

            // Alpha falls linearly to zero over the lifetime, so lifetime 2.0 at age 0.5 gives
            // 0.75; thickness grows by m_ThicknessAdd per unit of age, clamped between 0 and
            // m_ThicknessMax.
            nodeToUpdate.m_Alpha = MathHelper.Clamp(1.0f - (age / m_Lifetime), 0.0f, 1.0f);
            nodeToUpdate.m_Thickness = MathHelper.Clamp(m_StartingThickness + age * m_ThicknessAdd, 0.0f, m_ThicknessMax);

            nodeToUpdate = nodeToUpdate.m_NextNode;
        }

        
    }

    public void DrawTransparent()
    {
        Camera camera = CameraManager.GetCurrentCamera();
        TrailEffectNode lastNode = GetLastNode();

        // Each node draws the segment toward its next, newer node; the newest has none, so it
        // joins m_CurrentPos and the trail reaches the source.
        for (TrailEffectNode nodePair = lastNode; nodePair != null; nodePair = nodePair.m_PrevNode)
        {
            Color c = m_Colour;
            // Combines trail and node alpha: starting alpha 0.8 and node alpha 0.5 give 255 * 0.4
            // = 102, and segments at zero are skipped.
            c.A = (byte)(255.0f * m_StartingAlpha * nodePair.m_Alpha);

            float thickness = nodePair.m_Thickness;

            if (c.A > 0)
            {
                Vector3 start = Vector3.Zero;
                Vector3 end = nodePair.m_Position;

                if (nodePair.m_NextNode == null)
                {
                    start = m_CurrentPos;
                }
                else
                {
                    start = nodePair.m_NextNode.m_Position;
                }

                // Segments wholly outside the camera frustum are culled before being queued.
                if (MathUtils.IsLineContainedByOrIntersectWithFrustum(start, end, camera.GetFrustum()) == true)
                {
                    Primitives.AddSoftLineHorizontal(start, end, thickness, c, true);
                    Primitives.AddSoftLineVertical(start, end, thickness, c, true);
                }

            }
        }
    }
}

/// <summary>
/// Vertex declaration for the particle effect.
/// </summary>
struct ParticleVertex
{
    // Stores the starting position of the particle.
    public Vector3 Position;

    // Stores the starting velocity of the particle.
    public Vector3 Velocity;

    // Four random values, used to make each particle look slightly different.
    public Color Random;

    // The age of the particle, in seconds.
    public float Time;

    /// <summary>
    /// Matches the element offsets below: two Vector3s of 12 bytes each, a packed 4-byte Color and
    /// one float make 32 bytes, or eight 4-byte words.
    /// </summary>
    public const int SizeInBytes = 8 * 4;

    // Describe the layout of this vertex structure.
    public static readonly VertexElement[] VertexElements = new VertexElement[]
    {
        new VertexElement(0,  0, VertexElementFormat.Vector3,
                               VertexElementMethod.Default,
                               VertexElementUsage.Position, 0),

        new VertexElement(0, 12, VertexElementFormat.Vector3,
                               VertexElementMethod.Default,
                               VertexElementUsage.Normal, 0),

        new VertexElement(0, 24, VertexElementFormat.Color,
                               VertexElementMethod.Default,
                               VertexElementUsage.Color, 0),

        new VertexElement(0, 28, VertexElementFormat.Single,
                               VertexElementMethod.Default,
                               VertexElementUsage.TextureCoordinate, 0),
    };
}
