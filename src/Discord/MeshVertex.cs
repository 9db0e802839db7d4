/*
 * Plain data holders: MeshVertex keeps one vertex's position, normal and two UV sets, all starting
 * at zero, and MeshTriangleIndex keeps a triangle's three vertex indices.
 */
using UnityEngine;

namespace Discord
{
    public class MeshVertex
    {
        public Vector3 m_Position = VectorUtils.zero3;
        public Vector3 m_Norm = VectorUtils.zero3;
        public Vector2 m_UV0 = VectorUtils.zero2;
        public Vector2 m_UV1 = VectorUtils.zero2;
    }

    public class MeshTriangleIndex
    {
        public int v0, v1, v2;
    }
}
