/*
 * Provides static geometry helpers for the game: float comparison and clamping, signed angles and
 * quaternion-to-Euler conversion, plane, frustum, box and triangle tests, bounding-box
 * construction, snapping and scaling, easing curves, random vectors, and minimal push-out vectors
 * for overlap resolution. Each method is independent except the four push-out functions. They
 * share the static s_Movement scratch array: each one fills candidates, picks the shortest, and
 * returns it as a struct copy before any later call overwrites the slots.
 */
using System.Linq;
using SwampLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

public class MathUtils
{
	/// <summary>
	/// Scratch slots for the push-out functions: six candidates in 3D, four in the XZ variants.
	/// </summary>
	static Vector3[] s_Movement = new Vector3[ 6 ];

	private MathUtils()
	{
	}

	public static bool AlmostEquals( float val1, float val2 )
	{
		// Absolute tolerance: a difference of exactly 0.001 counts as unequal.
		float epsilon = 0.001f;

		if ( Math.Abs( val1 - val2 ) < epsilon )
			return true;
		return false;
	}

	public static int Clamp( int value, int min, int max )
	{
		if ( value < min ) value = min;
		// If min exceeds max this check wins: Clamp( 5, 10, 3 ) sets 10, then returns 3.
		if ( value > max ) value = max;

		return value;
	}

	public static float AngleBetweenVectors( Vector3 a, Vector3 b, Vector3 around )
	{
		Vector3 aa;
		aa = (Vector3) a;
		aa.Normalize();

		Vector3 bb;
		bb = (Vector3) b;
		bb.Normalize();

		float value = Vector3.Dot( aa, bb );
		// Acos yields an unsigned angle from 0 to pi; the sign comes from the cross product below.
		double c = Math.Acos( value );

		Vector3 cross_up = Vector3.Cross( a, b );

		// Positive when the turn from a to b is counter-clockwise about around. Forward to Right
		// about Up gives a cross of (0,-1,0), so the result is -pi/2. Parallel inputs give a zero
		// cross and take the negative branch.
		if ( Vector3.Dot( cross_up, around ) > 0.0f )
			return (float) c;
		else
			return -(float) c;
	}

	public static Vector3 QuaternionToYawPitchRoll( Quaternion q )
	{
		float yaw;
		float pitch;
		float roll;

		float test = q.X * q.Y + q.Z * q.W;
		// 0.49902344 is just under 0.5. Near the poles the general Atan2 terms become unstable, so
		// yaw is folded into one term, the Asin angle (roll) is pinned to ±pi/2 and pitch is zero.
		if ( test > 0.49902344f || test < -0.49902344f )
		{ // singularity at north or south poles
			int sign = Math.Sign( test );
			yaw = sign * 2.0f * (float) Math.Atan2( q.X, q.W );
			pitch = 0.0f;
			roll = sign * (float) (Math.PI / 2f);
		}
		else
		{
			float sqx = q.X*q.X;
			float qxqz = q.X*q.Z;
			float qxqw = q.X*q.W;
			float sqy = q.Y*q.Y;
			float qyqw = q.Y*q.W;
			float qyqz = q.Y*q.Z;
			float sqz = q.Z*q.Z;
			yaw = (float) Math.Atan2(2*qyqw-2*qxqz, 1 - 2*sqy - 2*sqz);
			pitch = (float) Math.Atan2(2*qxqw-2*qyqz, 1 - 2*sqx - 2*sqz);
			roll = (float) Math.Asin( 2f * test );
		}

		return new Vector3( yaw, pitch, roll );
	}

	public static float GetPointDistanceFromPlane( Vector3 point, Plane plane )
	{
		// The normal is normalized but D is added unchanged; for a plane with normal Up and D -2,
		// point (0,5,0) gives 3.
		float a = Vector3.Dot( Vector3.Normalize( plane.Normal ), point );
		return a + plane.D;
	}

	// returns true if the intersection point was found
	public static bool GetLinePlaneIntersection( Vector3 point_a, Vector3 point_b, Plane plane, out Vector3 intersection )
	{
		intersection = Vector3.Zero;

		float side_a = GetPointDistanceFromPlane( point_a, plane );
		float side_b = GetPointDistanceFromPlane( point_b, plane );

		// dont both be on the same side
		if ( side_a * side_b > 0.0f )
			return false;

		Vector3 scan_dir = point_b - point_a;
		Vector3 scan_norm = Vector3.Normalize( scan_dir );
		Vector3 plane_norm = Vector3.Normalize( plane.Normal );

		float dist = Vector3.Dot( scan_norm, plane_norm );
		// A segment parallel to the plane has no single crossing point.
		if ( Math.Abs( dist ) == 0.0f )
			return false;

		// Distance along the unit segment direction to the plane. For plane y=2 (normal Up, D -2)
		// and points (0,0,0) to (0,4,0), side_a is -2 and dist is 1, so interp is 2 and the hit is
		// (0,2,0).
		float interp = -side_a / dist;

		intersection = point_a + scan_norm * interp;

		return true;
	}

	// true if either point is on the frustum's surface or within
	public static bool IsLineContainedByOrIntersectWithFrustum( Vector3 point_a, Vector3 point_b, BoundingFrustum frustum )
	{
		// Only the two endpoints are tested, and only full containment counts.
		bool a_cont = frustum.Contains( point_a ) == ContainmentType.Contains;
		bool b_cont = frustum.Contains( point_b ) == ContainmentType.Contains;

		if ( a_cont || b_cont )
			return true;

		return false;
	}

	// true if the line cuts across the frustum's surface
	public static bool DoesLineIntersectWithFrustum( Vector3 point_a, Vector3 point_b, BoundingFrustum frustum )
	{
		bool a_cont = frustum.Contains( point_a ) == ContainmentType.Contains;
		bool b_cont = frustum.Contains( point_b ) == ContainmentType.Contains;

		// True only when exactly one endpoint is inside; a segment passing through with both ends
		// outside gives false.
		if ( a_cont == b_cont )
			return false;

		return true;
	}

	public static bool DoesLineIntersectWithBoundingBox( Vector3 point_a, Vector3 point_b, BoundingBox bbox, out Vector3 intersection )
	{
		intersection = Vector3.Zero;

		Vector3 scan_dir = Vector3.Normalize( point_b - point_a );
		Ray ray = new Ray( point_a, scan_dir );

		// The ray is not cut off at point_b, so a box beyond point_b still counts as a hit; the
		// returned distance is along the unit direction.
		float? inter = bbox.Intersects( ray );
		if ( inter != null )
		{
			intersection = point_a + inter.Value * scan_dir;
			return true;
		}

		return false;
	}

	public static int RoundToInt( double d )
	{
		// Math.Round rounds halves to even by default: 2.5 gives 2, 3.5 gives 4.
		return (int) Math.Round( d );
	}

	public static BoundingBox CreateBoundingBoxFromPoints( Vector3[] points )
	{
		// points[0] is read unconditionally, so the array must hold at least one point.
		BoundingBox bb = new BoundingBox( points[ 0 ], points[ 0 ] );
		int ct = points.Length;
		for ( int i=1; i<ct; i++ )
		{
			bb.Min = Vector3.Min( bb.Min, points[ i ] );
			bb.Max = Vector3.Max( bb.Max, points[ i ] );
		}
		return bb;
	}

	public static BoundingBox ExpandTo( BoundingBox bbox, float nearest )
	{
		// Snaps outward to multiples of nearest, which must be nonzero. With nearest 0.5, Min.X
		// 0.3 becomes 0.6, floors to 0, and returns 0; Max.X 1.2 becomes 2.4, ceils to 3, and
		// returns 1.5.
		bbox.Min = bbox.Min / nearest;
		bbox.Max = bbox.Max / nearest;
		
		bbox.Min.X = (float) Math.Floor( bbox.Min.X );
		bbox.Min.Y = (float) Math.Floor( bbox.Min.Y );
		bbox.Min.Z = (float) Math.Floor( bbox.Min.Z );

		bbox.Max.X = (float) Math.Ceiling( bbox.Max.X );
		bbox.Max.Y = (float) Math.Ceiling( bbox.Max.Y );
		bbox.Max.Z = (float) Math.Ceiling( bbox.Max.Z );

		bbox.Min = bbox.Min * nearest;
		bbox.Max = bbox.Max * nearest;

		return bbox;
	}

	public static BoundingBox ScaleTo( BoundingBox bbox, float scale )
	{
		Vector3 len = bbox.Max - bbox.Min;
		Vector3 center = ( bbox.Min + bbox.Max ) / 2.0f;

		// Scales about the centre: scale 2 turns Min 0, Max 2 into Min -1, Max 3.
		BoundingBox b = new BoundingBox
		{
			Min = center - ( len * 0.5f ) * scale,
			Max = center + ( len * 0.5f ) * scale
		};

		return b;
	}

	//returns a value which values 0.0-1.0 have returns of 0.0-1.0, with a roundedish effect given between the range of 0.0-1.0
	public static float GetSmoothedProgression( float progression )
	{
		// Cosine ease: 0 gives 0, 0.5 gives 0.5, 1 gives 1, with flat slopes at both ends.
		return - 0.5f * ( (float) Math.Cos( Math.PI * progression ) - 1 );
	}

	public static float GetCubedInProgression( float progression )
	{
		return (float) Math.Pow( progression, 3 );
	}

	public static float GetCubedOutProgression( float progression )
	{
		progression--;
		// Shifting to progression-1 makes the curve fast at the start: 0.5 gives -0.125+1 = 0.875.
		return (float) Math.Pow( progression, 3 ) + 1;
	}

	public static float GetBackOutProgression( float progression )
	{
		float s = 1.70158f; // how much to go over by
		progression--;
		// Rises past 1 then settles: 0 gives 0, 1 gives 1, 0.8 gives about 1.046.
		return ( progression ) * progression * ( ( s + 1 ) * progression + s ) + 1;
	}

	public static Vector3 GetRandomVector3()
	{
		Vector3 v = new Vector3(
			RandomNG.GetFloat( -1.0f, 1.0f ),
			RandomNG.GetFloat( -1.0f, 1.0f ),
			RandomNG.GetFloat( -1.0f, 1.0f )
			);
		// Components are drawn independently in [-1,1] before normalizing to unit length.
		v.Normalize();

		return v;
	}

	public static Vector3 GetRandomVector3( Vector3 min, Vector3 max )
	{
		// Unlike the overload above, the result is not normalized; each axis is drawn within its
		// own range.
		Vector3 v = new Vector3(
			RandomNG.GetFloat( min.X, max.X ),
			RandomNG.GetFloat( min.Y, max.Y ),
			RandomNG.GetFloat( min.Z, max.Z )
			);

		return v;
	}

	public static Vector3 GetRandomVector3( BoundingBox bbox )
	{
		Vector3 v = new Vector3(
			RandomNG.GetFloat( bbox.Min.X, bbox.Max.X ),
			RandomNG.GetFloat( bbox.Min.Y, bbox.Max.Y ),
			RandomNG.GetFloat( bbox.Min.Z, bbox.Max.Z )
			);

		return v;
	}

	public static Matrix RemoveScalingFromMatrix( Matrix mtx )
	{
		Vector3 scale;
		Vector3 trans;
		Quaternion rot;

		mtx.Decompose( out scale, out rot, out trans );

		// Decompose splits off the scale; rebuilding from rotation and translation alone leaves it
		// out.
		Matrix m = Matrix.CreateFromQuaternion( rot );
		m.Translation = trans;
		
		return m;
	}

	public static Vector3 PushOutOfBoundingBox( Vector3 moving_item, BoundingBox bbox )
	{
		s_Movement[ 0 ] = new Vector3( bbox.Min.X - moving_item.X, 0, 0 );
		s_Movement[ 1 ] = new Vector3( bbox.Max.X - moving_item.X, 0, 0 );
		s_Movement[ 2 ] = new Vector3( 0, bbox.Min.Y - moving_item.Y, 0 );
		s_Movement[ 3 ] = new Vector3( 0, bbox.Max.Y - moving_item.Y, 0 );
		s_Movement[ 4 ] = new Vector3( 0, 0, bbox.Min.Z - moving_item.Z );
		s_Movement[ 5 ] = new Vector3( 0, 0, bbox.Max.Z - moving_item.Z );

		int n = 0;
		float min = s_Movement[ 0 ].LengthSquared();
		// Strict less-than keeps the earlier slot on ties, in order Min X, Max X, Min Y, Max Y,
		// Min Z, Max Z. For point (1,2,2) in box 0–4, squared moves are 1,9,4,4,4,4, so (-1,0,0)
		// is returned.
		for ( int i = 1; i < 6; i++ )
		{
			float l = s_Movement[ i ].LengthSquared();
			if ( l < min )
			{
				min = l;
				n = i;
			}
		}

		return s_Movement[ n ];
	}

	public static Vector3 PushOutOfBoundingBoxXZ( Vector3 moving_item, BoundingBox bbox )
	{
		// Same search without Y candidates, so the push stays horizontal.
		s_Movement[ 0 ] = new Vector3( bbox.Min.X - moving_item.X, 0, 0 );
		s_Movement[ 1 ] = new Vector3( bbox.Max.X - moving_item.X, 0, 0 );
		s_Movement[ 2 ] = new Vector3( 0, 0, bbox.Min.Z - moving_item.Z );
		s_Movement[ 3 ] = new Vector3( 0, 0, bbox.Max.Z - moving_item.Z );

		int n = 0;
		float min = s_Movement[ 0 ].LengthSquared();
		for ( int i = 1; i < 4; i++ )
		{
			float l = s_Movement[ i ].LengthSquared();
			if ( l < min )
			{
				min = l;
				n = i;
			}
		}

		return s_Movement[ n ];
	}

	public static Vector3 PushOutOfBoundingBox( BoundingBox moving_item, BoundingBox bbox )
	{
		// Each candidate slides the moving box until its far face meets the opposite face of bbox.
		// A moving box X 1–2 inside bbox X 0–4 gets -2 or +3 on X.
		s_Movement[ 0 ] = new Vector3( bbox.Min.X - moving_item.Max.X, 0, 0 );
		s_Movement[ 1 ] = new Vector3( bbox.Max.X - moving_item.Min.X, 0, 0 );
		s_Movement[ 2 ] = new Vector3( 0, bbox.Min.Y - moving_item.Max.Y, 0 );
		s_Movement[ 3 ] = new Vector3( 0, bbox.Max.Y - moving_item.Min.Y, 0 );
		s_Movement[ 4 ] = new Vector3( 0, 0, bbox.Min.Z - moving_item.Max.Z );
		s_Movement[ 5 ] = new Vector3( 0, 0, bbox.Max.Z - moving_item.Min.Z );

		int n = 0;
		float min = s_Movement[ 0 ].LengthSquared();
		for ( int i = 1; i < 6; i++ )
		{
			float l = s_Movement[ i ].LengthSquared();
			if ( l < min )
			{
				min = l;
				n = i;
			}
		}

		return s_Movement[ n ];
	}

	public static Vector3 PushOutOfBoundingBoxXZ( BoundingBox moving_item, BoundingBox bbox )
	{
		s_Movement[ 0 ] = new Vector3( bbox.Min.X - moving_item.Max.X, 0, 0 );
		s_Movement[ 1 ] = new Vector3( bbox.Max.X - moving_item.Min.X, 0, 0 );
		s_Movement[ 2 ] = new Vector3( 0, 0, bbox.Min.Z - moving_item.Max.Z );
		s_Movement[ 3 ] = new Vector3( 0, 0, bbox.Max.Z - moving_item.Min.Z );

		int n = 0;
		float min = s_Movement[ 0 ].LengthSquared();
		for ( int i = 1; i < 4; i++ )
		{
			float l = s_Movement[ i ].LengthSquared();
			if ( l < min )
			{
				min = l;
				n = i;
			}
		}

		return s_Movement[ n ];
	}

	public static Vector3 ClampToBoundingBox( Vector3 pos, BoundingBox bbox )
	{
		// Each axis is clamped separately, so the result is the nearest point in or on the box.
		return Vector3.Clamp( pos, bbox.Min, bbox.Max );
	}

	public static BoundingBox GetBoundingBox( Vector3 point1, Vector3 point2 )
	{
		// Any two opposite corners work, whatever their order.
		return new BoundingBox( Vector3.Min( point1, point2 ), Vector3.Max( point1, point2 ) );
	}

	public static void RayIntersectsTriangle( ref Ray ray, ref Vector3 vertex1, ref Vector3 vertex2, ref Vector3 vertex3, out float? result )
	{
		Vector3 edge1;
		Vector3 edge2;
		Vector3 pvec;
		Vector3 direction = ray.Direction;
		Vector3.Subtract( ref vertex2, ref vertex1, out edge1 );
		Vector3.Subtract( ref vertex3, ref vertex1, out edge2 );
		Vector3.Cross( ref direction, ref edge2, out pvec );
		float det;
		Vector3.Dot( ref edge1, ref pvec, out det );
		// A determinant in a tiny band around zero means the ray lies parallel to the triangle's
		// plane.
		if ( det > -1.0E-45f && det < 1.401298E-45f )
		{
			result = null;
			return;
		}
		float inv_det = 1f / det;
		Vector3 tvec;
		Vector3.Subtract( ref ray.Position, ref vertex1, out tvec );
		float u;
		Vector3.Dot( ref tvec, ref pvec, out u );
		u *= inv_det;
		// u and v are the hit's weights along edge1 and edge2; the hit is inside the triangle only
		// when both are non-negative and their sum is at most 1.
		if ( u < 0f || u > 1f )
		{
			result = null;
		}
		else
		{
			Vector3 qvec;
			Vector3.Cross( ref tvec, ref edge1, out qvec );
			float v;
			Vector3.Dot( ref ray.Direction, ref qvec, out v );
			v *= inv_det;
			if ( v < 0f || u + v > 1f )
			{
				result = null;
			}
			else
			{
				float dist;
				Vector3.Dot( ref edge2, ref qvec, out dist );
				dist *= inv_det;
				// Hits behind the ray origin are rejected; dist is in units of ray.Direction's
				// length.
				if ( dist < 0f )
				{
					result = null;
				}
				else
				{
					result = new float?( dist );
				}
			}
		}
	}

}
