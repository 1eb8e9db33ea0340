/*
 * Static holder for pooled visual effects, where Init must run first to build projectile and trail
 * pools of 100 and thirty randomly started dust clouds. StartProjectile takes a projectile from
 * the pool and tracks it as active. Update advances the clouds and every active projectile,
 * returning finished ones to the pool, and DrawOpaque draws the clouds.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SwampLib;

public class SFXManager
{
    public static Pool<TrailEffect> s_TrailEffectPool;
    public static Pool<Projectile> s_ProjectilePool;
    static List<DustCloud> s_DustClouds;
    static List<Projectile> s_ActiveProjectiles;

    private SFXManager()
    {
    }

    static public void StartProjectile( Vector3 position, Vector3 velocity )
    {
        Projectile projectile = s_ProjectilePool.Get().Item;
        projectile.Start( position, velocity );

        s_ActiveProjectiles.Add( projectile );
    }

    static public void Init()
    {
        s_TrailEffectPool = new Pool<TrailEffect>( 100 );
        s_ProjectilePool = new Pool<Projectile>( 100 );
        s_DustClouds = new List<DustCloud>();
        s_ActiveProjectiles = new List<Projectile>( 100 ); 

        for ( int i=0; i<30; ++i )
        {
            DustCloud d = new DustCloud();
            d.RandomStart();
            s_DustClouds.Add( d );
        }
    }

    static public void Update()
    {
        foreach ( DustCloud d in s_DustClouds )
        {
            d.Update();
        }

        // i advances only past live projectiles; after RemoveAt the next one slides into slot i,
        // so none is skipped, and each dead projectile goes back to the pool before it leaves the
        // active list.
        for ( int i=0; i<s_ActiveProjectiles.Count; )
        {
            bool alive = s_ActiveProjectiles[i].Update();
            if ( alive )
            {
                ++i;
                continue;
            }

            s_ProjectilePool.Return( s_ActiveProjectiles[i] );
            s_ActiveProjectiles.RemoveAt( i );
        }
    }

    static public void DrawOpaque()
    {
        foreach ( DustCloud dust in s_DustClouds )
        {
            dust.DrawOpaque();
        }
    }

    static public void DrawTransparent()
    {
    }
}
