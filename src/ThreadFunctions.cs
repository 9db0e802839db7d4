using Discord;
using UnityEngine;

public class ThreadFunctions
{
    /// <summary>
    /// Returns true when the bubble lies closer to the box than the attractor's ownership distance;
    /// the distance is negative inside the box.
    /// </summary>
    public static bool CompareDistance(BubbleThreadData bubble, AttractorThreadData attractor, ref float distance, ref Vector3 separationA)
    {        
        CollideBubbleBox(bubble.m_CachedPosition, attractor.m_CachedTransform, attractor.m_CachedSize, ref distance, ref separationA);

        if (distance < attractor.m_CachedOwnershipDistance)
            return true;

        return false;
    }
    
    /// <summary>
    /// Returns true when the spheres touch or overlap; the normal points from bubble1 to bubble2,
    /// or straight up when the centres coincide.
    /// </summary>
    public static bool CompareDistance(BubbleThreadData bubble1, BubbleThreadData bubble2, out float distance, out Vector3 normal)
    {
        Vector3 dif = (bubble2.m_CachedPosition - bubble1.m_CachedPosition);
        float difMag = dif.magnitude;

        distance = difMag;
        distance -= bubble1.m_Radius;
        distance -= bubble2.m_Radius;

        if (difMag > Mathf.Epsilon)
            normal = (dif / difMag);
        else
            normal = VectorUtils.up3;

        return distance <= 0;
    }
    
    
    public static Vector3 Force(BubbleThreadData bubble, AttractorThreadData attractor, bool owned, float distance, Vector3 separationA)
    {  
        Vector3 force = VectorUtils.zero3;

        // If different genus then pass through, not intended to effect this bubble
        if (bubble.m_Genus != attractor.m_Genus)
            return force;
        
        if (owned)
        {
            float fullness = attractor.m_Fullness;
            // An owned bubble is pushed at the fixed strength for m_DistanceLimit, not for its
            // real distance.
            force = attractor.m_CachedTransform.MultiplyVector(separationA).normalized * Force(attractor, attractor.m_DistanceLimit);
            // Related attractors are pulled using 90% of the limit, which makes that pull stronger
            // than the strength at the limit.
            distance = attractor.m_DistanceLimit * 0.9f;
            
            if (attractor.m_Parent != null)
            {
                // A zero parent volume divides to infinity or NaN, so the comparison below fails
                // and the parent is skipped.
                float parentFullness = attractor.m_ParentBubbleVolume/attractor.m_ParentVolume;
                if (parentFullness < attractor.m_Fullness)
                {
                    if (attractor.m_ForceTarget == attractor.m_Parent)
                        fullness = attractor.m_ForceTargetFullness;
                    else
                        fullness = parentFullness;

                    // The weight 0.1/fullness is capped at 1, so relations that are at most 10%
                    // full pull at full strength; for example 0.2 full gives a weight of 0.5.
                    force += RelationForce(bubble, attractor.m_Parent, distance) * Mathf.Clamp01(0.1f / (fullness));
                }
            }

            for (int i = 0; i < attractor.m_Children.Length; ++i)
            {
                AttractorThreadData child = attractor.m_Children[i];

                float childFullness = attractor.m_ChildBubbleVolume[i] / attractor.m_ChildVolume[i];
                // The volume is read before the null check, so the arrays must match m_Children in
                // length even where a child is null.
                if (childFullness < attractor.m_Fullness && child != null)
                {
                    if (attractor.m_ForceTarget == child)
                        fullness = attractor.m_ForceTargetFullness;
                    else
                        fullness = childFullness;

                    force += RelationForce(bubble, child, distance) * Mathf.Clamp01(0.1f / (fullness));
                }
            }
        }
        else if (distance > 0.001f)
        {
            // The distance is clamped to [m_DistanceLimit, m_DistanceMaxLimit], which keeps the
            // inverse-square force finite near the box and nonzero far away.
            distance = Mathf.Max(attractor.m_DistanceLimit, distance);
            distance = Mathf.Min(distance, attractor.m_DistanceMaxLimit);
            force = attractor.m_CachedTransform.MultiplyVector(separationA).normalized * (Force(attractor, distance) * bubble.m_Attraction);
        }

        // Both branches are scaled by twice the attractor scale; a different genus returns early
        // and is left at zero.
        force *= 2.0f * attractor.m_CachedScale;

        return force;
    }

    static float Force(AttractorThreadData attractor, float distance)
    {
        // Inverse square: with constant 4 and distance 2 the result is 1; a zero distance gives
        // infinity.
        return attractor.m_ForceConstant / (distance * distance);
    }

    static Vector3 RelationForce(BubbleThreadData bubble, AttractorThreadData relation, float distance)
    {
        if (bubble.m_Genus != relation.m_Genus)
            return VectorUtils.zero3;

        return (((Vector3)relation.m_CachedTransform.GetColumn(3) - bubble.m_CachedPosition).normalized * Force(relation, distance));
    }

    public static void CollideBubbleBox(Vector3 pos, Matrix4x4 mat, Vector3 scale, ref float closestDistance, ref Vector3 closestSeparationA)
    {
        // Transform to the 2Dbox's oriented space             
        Vector3 boxX = new Vector3(mat.m00, mat.m10, mat.m20);
        Vector3 boxY = new Vector3(mat.m01, mat.m11, mat.m21);
        Vector3 boxZ = new Vector3(mat.m02, mat.m12, mat.m22);
        // This is the vector from the bubble to the box centre, so the separation points toward
        // the box.
        Vector3 p = new Vector3(mat.m03 - pos.x, mat.m13 - pos.y, mat.m23 - pos.z);

        // Vector p in the OBB's transformed space
        float pbx = Vector3.Dot(boxX, p);
        float pby = Vector3.Dot(boxY, p);
        float pbz = Vector3.Dot(boxZ, p);

        // Reduce to positive quadrant
        float dbx = Mathf.Sign(pbx);
        float dby = Mathf.Sign(pby);
        float dbz = Mathf.Sign(pbz);
        float pdbx = pbx * dbx;
        float pdby = pby * dby;
        float pdbz = pbz * dbz;

        // Minkowski difference
        float mx = pdbx - scale[0] * 0.5f;
        float my = pdby - scale[1] * 0.5f;
        float mz = pdbz - scale[2] * 0.5f;

        // Clamp to face planes
        float cx = Mathf.Max(mx, 0);
        float cy = Mathf.Max(my, 0);
        float cz = Mathf.Max(mz, 0);

        // Reconstruct vector in original quadrant
        closestSeparationA.Set(cx * dbx, cy * dby, cz * dbz);
        closestDistance = closestSeparationA.sqrMagnitude;

        // Zero means the point is inside the box, so the separation is set to the least-deep face
        // and the distance is made negative.
        if (closestDistance == 0.0f)
        {
            // All the face minkowski differences are all negative which means we're actually projecting out
            // the computed closest point...
            if (mx > my && mx > mz)
            {
                closestSeparationA.Set(mx * dbx * -1, 0, 0);
            }
            else if (my > mz)
            {
                closestSeparationA.Set(0, my * dby * -1, 0);
            }
            else
            {
                closestSeparationA.Set(0, 0, mz * dbz * -1);
            }
            closestDistance = -1 * closestSeparationA.magnitude;
        }
        else
        {
            closestDistance = Mathf.Sqrt(closestDistance);
        }    
    }

    
    /// <summary>
    /// Stores the change in velocity in m_CalculatedVelocityChange and does not change the position
    /// or velocity.
    /// </summary>
    public static void BubbleUpdate(BubbleThreadData bub, AttractorThreadData owner, Vector3 force, Vector3 baseWind, float buoyancy)
    {
        // If buoyancy is 1 then bubble is falling upwards, it goes up, if it is 0 it goes down. 
        float gravityMul = 1 - (buoyancy * 2);

        Vector3 wind = VectorUtils.zero3;
        Vector3 swirl = VectorUtils.zero3;        

        float dragMaxSpeed = bub.m_DragMaxSpeed;
        float dragCoeff = bub.m_DragCoeff;

        Vector3 gravity = bub.m_Gravity * gravityMul;

        float strength = bub.m_WindStrength;

        bub.m_Owned = !(owner == null);

        if (owner != null)
        {
            owner.m_FrameInfo.GetPointInformation(bub.m_CachedPosition, ref wind, ref swirl);
            dragMaxSpeed = bub.m_OwnedDragMaxSpeed;
            dragCoeff = bub.m_OwnedDragCoeff;
            gravity = owner.m_Gravity * gravityMul;
            strength = bub.m_OwnedWindStrength;
        }

        // Buoyant drag overrides the owned drag values.
        if (buoyancy > 0)
        {
            dragMaxSpeed = bub.m_BuoyantDragMaxSpeed;
            dragCoeff = bub.m_BuoyantDragCoeff;
        }

        // If the bubble is trying to move AGAINST the wind then damp out the velocity of the bubble,
        // this is to try and stop bubbles dancing around the attractor.
        Vector3 forceDir = force.normalized;
        float winDot = Vector3.Dot(wind, forceDir);
        if (winDot < 0)
        {
            // Only the part of the wind against the force is removed; the sideways part stays.
            wind -= winDot * forceDir;
        }

        Vector3 newVelocity = bub.m_CachedVelocity + (gravity + (force / bub.m_Mass)) * bub.m_FixedDeltaTime;   // by(v) 

        if (buoyancy == 0.0f)
        {            
            // Perlin noise
            wind[0] += (Mathf.PerlinNoise(bub.m_CachedPosition[0], (bub.m_Age) * 0.1f) - 0.5f) * strength;
            wind[1] += (Mathf.PerlinNoise(bub.m_CachedPosition[1] + bub.m_CachedPosition[0], bub.m_Age * 0.1f) - 0.5f + Mathf.Clamp01(1.0f - bub.m_CachedPosition[1])) * strength;
            wind[2] += (Mathf.PerlinNoise(bub.m_CachedPosition[2], bub.m_Age * 0.1f) - 0.5f) * strength;

            // The Perlin terms sample the position and the age, so neighbouring bubbles drift in a
            // similar way.
            baseWind *= strength;
        }
        else
        {
            baseWind *= bub.m_CurrentStrength;
        }

        wind = wind + baseWind;

        Vector3 relativeVelocity = (newVelocity - wind);
        float magnitude = Vector3.Magnitude(relativeVelocity);        

        // Bias drag towards max drag coeffecient because as bubbles go too slow they seem to randomise direction too much.
        // By increasing drag as they slow down we restrict the amount a bubble which has no force and lower than threshold can move away
        float coeff = (Mathf.Clamp(magnitude / dragMaxSpeed, 0.0f, 0.5f));
        float dragcoeffslow = 1 - Mathf.Pow(coeff, dragCoeff);

        Vector3 final = wind + (relativeVelocity * dragcoeffslow); // bv(t)

        // Add breath effect, making bubbles deviate from there linear paths
        final -= swirl * bub.m_FixedDeltaTime;

        // Use the change in velocity as an origin, "to apply shocks to world motion, we simply add visible impulses v directly into the position.'
        bub.m_CalculatedVelocityChange = final - bub.m_CachedVelocity;
    }
}
