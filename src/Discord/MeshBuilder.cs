/*
 * Accumulates vertices and triangles in preallocated buffers and turns each full batch into a
 * numbered child GameObject of a parent transform, with a MeshFilter, a MeshRenderer and an
 * optional MeshCollider. Callers add vertices with AddVertex or AddVerts. They add triangles
 * either as local indices, offset by the current primitive base that StartNewPrimative advances,
 * or as references into a MeshMarcher.VertexPositionCalculator that are resolved to a compacted
 * vertex list at build time. The single-triangle and quad add methods check the vertex and polygon
 * limits and, once one is reached, flush the batch to a child and reset the counters. Finish
 * flushes the remainder, hides renderers on leftover higher-numbered children and returns how many
 * children this build wrote.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Discord
{
    public class MeshBuilder
    {
        #region private members
        /// <summary>
        /// Triangle slots are allocated once by SetVertLimit; the Add methods fill the entry at
        /// m_PolyCount instead of allocating.
        /// </summary>
        private MeshTriangleIndex[] m_Index = null;
        private MeshVertex[] m_Verts = null;
        /// <summary>
        /// Used only in reference mode, so SetVertexSource must be called before a batch added
        /// through the Ref methods is built.
        /// </summary>
        private MeshMarcher.VertexPositionCalculator m_VertCalculator;
        /// <summary>
        /// Base added to every local index; StartNewPrimative moves it past the vertices of the
        /// primitive just finished.
        /// </summary>
        private int m_PrimIndexStart = 0;
        /// <summary>
        /// Number of vertices the current primitive is counted as using, e.g. 4 after one default
        /// quad.
        /// </summary>
        private int m_PrimIndexCount = 0;
        /// <summary>
        /// Suffix number for the next child mesh name; Finish sets it back to 0.
        /// </summary>
        private int m_SubMeshIndex = 0;

        private int m_VertCount = 0;
        /// <summary>
        /// SetVertLimit runs in both constructors and replaces these initial values and the poly
        /// limit below.
        /// </summary>
        private int m_VertLimit = 65536;

        private int m_PolyCount = 0;
        private int m_PolyLimit = 32700;


        private Material m_Material = null;
        private Transform m_Parent = null;
        private bool m_AddCollisions = false;

        /// <summary>
        /// Set by the Ref add methods and cleared once Generate has resolved the references.
        /// </summary>
        private bool m_IndicesAreReferences = false;
        #endregion

        #region public members

        /// <summary>
        /// Inserted between "_sub" and the number in child names, so builders sharing one parent
        /// can keep their children apart.
        /// </summary>
        public string m_Append = string.Empty;
        public bool m_CastShadows = true;
        public bool m_ReceiveShadows = true;
        #endregion

        #region constructors
        public MeshBuilder()
        {
            m_Parent = null;
            m_Material = null;
            m_AddCollisions = false;

            // The default constructor leaves no parent, and GenerateSubmesh and Finish read
            // m_Parent.name.
            SetVertLimit(65500);
        }

        public MeshBuilder(Transform parent, Material material, bool addcollisions, int vertLimit = 65500)
        {
            m_Parent = parent;
            m_Material = material;
            m_AddCollisions = addcollisions;
            
            SetVertLimit(vertLimit);
        }
        #endregion

        #region api
        public void SetVertexSource(MeshMarcher.VertexPositionCalculator vpc)
        {
            m_VertCalculator = vpc;
        }

        /// <summary>
        /// Caps the limit at 65500 and rounds it down to even, with the poly limit at half; e.g.
        /// 1001 gives 1000 vertices and 500 triangles, and 65500 gives 65500 and 32750.
        /// </summary>
        void SetVertLimit(int vertLimit)
        {
            vertLimit = Mathf.Min(vertLimit, 65500);
            int Half = (vertLimit / 2);
            m_VertLimit = Half*2;
            m_PolyLimit = Half;

            // Spare slots let AddQuadIndices write two triangles before the limit check runs, and
            // let a few vertices be added past the vertex limit.
            m_Index = new MeshTriangleIndex[Half +2];
            m_Verts = new MeshVertex[m_VertLimit + 6];

            int length = m_Index.Length;
            for (int i = 0; i < length; ++i)
            {
                m_Index[i] = new MeshTriangleIndex();
            }

            length = m_Verts.Length;
            for (int i = 0; i < length; ++i)
            {
                m_Verts[i] = new MeshVertex();
            }
        }

        /// <summary>
        /// Builds from the current batch without resetting the counters; when nothing qualifies,
        /// the new Mesh is returned empty.
        /// </summary>
        public Mesh Generate()
        {
            Mesh mesh = new Mesh();
            Generate(mesh);
            return mesh;
        }

        /// <summary>
        /// Maps reference indices to a compact vertex list in first-use order and writes the
        /// remapped triangle list into idx, which must hold m_PolyCount*3 entries.
        /// </summary>
        public void ExtractVertsFromReferences(int[] idx)
        {
            m_VertCount = 0;

            // Each entry stores output index plus one, so the default 0 means not yet emitted;
            // every reference must be below GetMaxIndex().
            int[] anVertIndciesOffsets = new int[m_VertCalculator.GetMaxIndex()];


            for (int i = 0; i < m_PolyCount; ++i)
            {
                int n = i * 3;

                MeshTriangleIndex refIdx = m_Index[i];
                // E.g. triangle refs (7,9,7) emit vertex 7 as 0 and vertex 9 as 1, and the second
                // 7 finds stored 1, giving tris 0,1,0.
                int Idx0 = anVertIndciesOffsets[refIdx.v0] - 1;
                if (Idx0 == -1)
                {
                    Idx0 = m_VertCount;
                    anVertIndciesOffsets[refIdx.v0] = (m_VertCount+1);

                    m_Verts[m_VertCount].m_Position = m_VertCalculator.GetPosition(refIdx.v0);
                    m_Verts[m_VertCount].m_Norm = m_VertCalculator.GetNormal(refIdx.v0);

                    m_VertCount++;
                }
                idx[n] = Idx0;

                int Idx1 = anVertIndciesOffsets[refIdx.v1] - 1;
                if (Idx1 == -1)
                {
                    Idx1 = m_VertCount;
                    anVertIndciesOffsets[refIdx.v1] = (m_VertCount + 1);

                    m_Verts[m_VertCount].m_Position = m_VertCalculator.GetPosition(refIdx.v1);
                    m_Verts[m_VertCount].m_Norm = m_VertCalculator.GetNormal(refIdx.v1);

                    m_VertCount++;
                }
                idx[n+1] = Idx1;

                int Idx2 = anVertIndciesOffsets[refIdx.v2] - 1;
                if (Idx2 == -1)
                {
                    Idx2 = m_VertCount;
                    anVertIndciesOffsets[refIdx.v2] = (m_VertCount + 1);

                    m_Verts[m_VertCount].m_Position = m_VertCalculator.GetPosition(refIdx.v2);
                    m_Verts[m_VertCount].m_Norm = m_VertCalculator.GetNormal(refIdx.v2);

                    m_VertCount++;
                }
                idx[n+2] = Idx2;
            }

            
        }

        /// <summary>
        /// Returns false and leaves target untouched when there are no triangles, or when there are
        /// no vertices in local-index mode.
        /// </summary>
        public bool Generate(Mesh target)
        {
            if (m_PolyCount > 0)
            {
                // In reference mode m_VertCount is still 0 here, because the vertices only come
                // into being in ExtractVertsFromReferences.
                if (m_VertCount > 0 || m_IndicesAreReferences)
                {
                    int[] tris = new int[m_PolyCount * 3];

                    if(m_IndicesAreReferences)
                    {
                        ExtractVertsFromReferences(tris);
                        // Cleared so that a second Generate on the same batch copies the
                        // already-remapped data stored in m_Verts.
                        m_IndicesAreReferences = false;
                    }
                    else
                    {
                        for (int i = 0; i < m_PolyCount; ++i)
                        {
                            MeshTriangleIndex triangle = m_Index[i];
                            int n = i * 3;
                            tris[n] = triangle.v0;
                            tris[n + 1] = triangle.v1;
                            tris[n + 2] = triangle.v2;
                        }
                    }
                    
                    int Length = m_VertCount;
                    Vector3[] norms = new Vector3[Length];
                    Vector3[] verts = new Vector3[Length];
                    Vector2[] uvs0 = new Vector2[Length];
                    Vector2[] uvs1 = new Vector2[Length];

                    for (int i = 0; i < Length; ++i)
                    {
                        MeshVertex vert = m_Verts[i];
                        verts[i] = vert.m_Position;
                        norms[i] = vert.m_Norm;
                        uvs0[i] = vert.m_UV0;
                        uvs1[i] = vert.m_UV1;
                    }

                    // Clearing first, then assigning vertices before triangles, keeps Unity from
                    // checking the new triangles against a stale vertex count.
                    target.Clear();
                    target.vertices = verts;
                    target.normals = norms;
                    target.uv = uvs0;
                    target.uv2 = uvs1;
                    target.triangles = tris;
                  
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Call after finishing one primitive's vertices so the next primitive's local indices
        /// start at 0 again.
        /// </summary>
        public void StartNewPrimative()
        {
            m_PrimIndexStart += m_PrimIndexCount;
            m_PrimIndexCount = 0;
        }

        /// <summary>
        /// Adds one triangle offset by the primitive base and counts 3 vertices toward the
        /// primitive, then may flush the batch.
        /// </summary>
        public void AddTriangleIndcies(int locIndex0 = 0, int locIndex1 = 1, int locIndex2 = 2)
        {
            MeshTriangleIndex indices = m_Index[m_PolyCount];

            indices.v0 = locIndex0 + m_PrimIndexStart;
            indices.v1 = locIndex1 + m_PrimIndexStart;
            indices.v2 = locIndex2 + m_PrimIndexStart;

            m_PolyCount++;
            m_PrimIndexCount += 3;

            GenerateSubmeshIfNeeded();
        }

        /// <summary>
        /// Stores raw calculator indices with no offset and without touching the primitive count.
        /// </summary>
        public void AddTriangleIndciesRef(int Index0, int Index1, int Index2)
        {
            MeshTriangleIndex indices = m_Index[m_PolyCount];

            indices.v0 = Index0;
            indices.v1 = Index1;
            indices.v2 = Index2;

            m_PolyCount++;
            m_IndicesAreReferences = true;

            GenerateSubmeshIfNeeded();
        }


        public void AddQuadIndices(int locIndex0 = 0, int locIndex1 = 1, int locIndex2 = 2, int locIndex3 = 3)
        {
            /*
             * 0 1 2 (0)
             * 2 3 0 (1)
             */

            MeshTriangleIndex indices = m_Index[m_PolyCount];

            indices.v0 = locIndex0 + m_PrimIndexStart;
            indices.v1 = locIndex1 + m_PrimIndexStart;
            indices.v2 = locIndex2 + m_PrimIndexStart;

            m_PolyCount++;

            indices = m_Index[m_PolyCount];

            indices.v0 = locIndex2 + m_PrimIndexStart;
            indices.v1 = locIndex3 + m_PrimIndexStart;
            indices.v2 = locIndex0 + m_PrimIndexStart;

            m_PolyCount++;
            // A quad counts four vertices, so after StartNewPrimative a second default quad uses
            // vertices 4 to 7.
            m_PrimIndexCount += 4;

            GenerateSubmeshIfNeeded();
        }

        public void AddQuadIndicesRef(int Index0, int Index1, int Index2, int Index3)
        {
            /*
             * 0 1 2 (0)
             * 2 3 0 (1)
             */

            MeshTriangleIndex indices = m_Index[m_PolyCount];

            indices.v0 = Index0;
            indices.v1 = Index1;
            indices.v2 = Index2;

            m_PolyCount++;

            indices = m_Index[m_PolyCount];

            indices.v0 = Index2;
            indices.v1 = Index3;
            indices.v2 = Index0;

            m_PolyCount++;
            m_IndicesAreReferences = true;

            GenerateSubmeshIfNeeded();
        }

        /// <summary>
        /// Rejects, without adding anything, any array whose length is not a multiple of 3; it does
        /// not check the limits.
        /// </summary>
        public bool AddIndicies(int[] idx)
        {
            int nLen = idx.Length;
            if((nLen%3)==0)
            {

                // All triangles share the current primitive base, and that base moves forward by
                // the highest local index plus one.
                int nMax = -1;
                for (int i = 0; i < nLen; i += 3)
                {
                    nMax = Mathf.Max(nMax, Mathf.Max(idx[i], Mathf.Max(idx[i + 1], idx[i + 2])));
                    MeshTriangleIndex indices = m_Index[m_PolyCount];

                    indices.v0 = idx[i] + m_PrimIndexStart;
                    indices.v1 = idx[i + 1] + m_PrimIndexStart; ;
                    indices.v2 = idx[i + 2] + m_PrimIndexStart; ;

                    m_PolyCount++;
                }
                // E.g. {0,1,2,2,1,3} gives nMax 3, so the primitive grows by 4; an empty array
                // leaves nMax at -1 and adds 0.
                m_PrimIndexCount += nMax + 1;

                return true;
            }
            return false;
        }

        /// <summary>
        /// The single UV is written to both UV channels.
        /// </summary>
        public void AddVertex(Vector3 pos, Vector3 norm, Vector2 uv)
        {
            MeshVertex vert = m_Verts[m_VertCount];
            vert.m_Position = pos;
            vert.m_Norm = norm;
            vert.m_UV0 = uv;
            vert.m_UV1 = uv;
            m_VertCount++;
        }

        public void AddVertex(Vector3 pos, Vector3 norm, Vector2 uv0, Vector2 uv1)
        {
            MeshVertex vert = m_Verts[m_VertCount];
            vert.m_Position = pos;
            vert.m_Norm = norm;
            vert.m_UV0 = uv0;
            vert.m_UV1 = uv1;
            m_VertCount++;
        }

        /// <summary>
        /// norm and uv must be at least as long as pos.
        /// </summary>
        public void AddVerts(Vector3[] pos, Vector3[] norm, Vector2[] uv)
        {
            int nL = pos.Length;
            for (int i = 0; i < nL; ++i)
            {
                MeshVertex vert = m_Verts[m_VertCount];
                vert.m_Position = pos[i];
                vert.m_Norm = norm[i];
                vert.m_UV0 = uv[i];
                vert.m_UV1 = vert.m_UV0;
                m_VertCount++;
            }
        }

        public void AddVerts(Vector3[] pos, Vector3[] norm, Vector2[] uv0, Vector2[] uv1)
        {
            int nL = pos.Length;
            for (int i = 0; i < nL; ++i)
            {
                MeshVertex vert = m_Verts[m_VertCount];
                vert.m_Position = pos[i];
                vert.m_Norm = norm[i];
                vert.m_UV0 = uv0[i];
                vert.m_UV1 = uv1[i];
                m_VertCount++;
            }
        }

        /// <summary>
        /// Box-projects pos onto the face picked by the dominant normal axis, normalised by bounds
        /// and mapped into uvBox.
        /// </summary>
        public Vector2 CalcBoxUVMapping(Vector3 pos, Vector3 norm, Bounds bounds, Rect uvBox)
        {
            int step = 0;
            Vector3 absNorm = new Vector3(Mathf.Abs(norm.x), Mathf.Abs(norm.y), Mathf.Abs(norm.z));
            // Ties between the largest components match none of these tests, so step stays 0 and
            // the ZY plane is used.
            if (absNorm.x > absNorm.y && absNorm.x > absNorm.z)
            {
                step = 0;
            }
            if (absNorm.y > absNorm.x && absNorm.y > absNorm.z)
            {
                step = 1;
            }
            if (absNorm.z > absNorm.x && absNorm.z > absNorm.y)
            {
                step = 2;
            }

            float Ux = 0;
            float Uy = 0;
            Vector3 vInvSize = Vector3.zero;



            // An axis thinner than 0.001 keeps an inverse of 0, so its coordinate maps to uvBox's
            // minimum edge.
            if (bounds.size.x > 0.001f)
            {
                vInvSize.x = 1.0f / bounds.size.x;
            }
            if (bounds.size.y > 0.001f)
            {
                vInvSize.y = 1.0f / bounds.size.y;
            }
            if (bounds.size.z > 0.001f)
            {
                vInvSize.z = 1.0f / bounds.size.z;
            }


            // E.g. pos (1,2,3), normal (0,1,0), bounds min 0 size (2,4,6) picks case 1: Ux 0.5, Uy
            // 0.5, giving (0.5,0.5) in a unit uvBox.
            switch (step)
            {
                case 0:
                    Ux = (pos.z - bounds.min.z) * vInvSize.z;
                    Uy = (pos.y - bounds.min.y) * vInvSize.y;
                    break;

                case 1:
                    Ux = (pos.x - bounds.min.x) * vInvSize.x;
                    Uy = (pos.z - bounds.min.z) * vInvSize.z;
                    break;

                case 2:
                    Ux = (pos.x - bounds.min.x) * vInvSize.x;
                    Uy = (pos.y - bounds.min.y) * vInvSize.y;
                    break;

            }

            Vector2 out_uv = Vector2.zero;

            out_uv.x = uvBox.xMin + Ux * uvBox.width;
            out_uv.y = uvBox.yMin + Uy * uvBox.height;

            return out_uv;
        }

        /// <summary>
        /// Writes the batch into child "&lt;parent&gt;_sub&lt;append&gt;&lt;n&gt;", then resets
        /// every counter so the next batch starts at vertex 0.
        /// </summary>
        bool GenerateSubmesh()
        {
            bool b = false;
            if (m_PolyCount > 0)
            {
                //Output mesh
                string meshName = m_Parent.name + "_sub" + m_Append + m_SubMeshIndex.ToString();
                m_SubMeshIndex++;
                //!> Generate parts
                GameObject go = ExtendedMonoBehaviour.CheckForOrAddChild(m_Parent.gameObject,meshName);
                go.layer = m_Parent.gameObject.layer;
                go.transform.position = VectorUtils.zero3;
                go.transform.rotation = Quaternion.identity;

                // Inverting the parent's local scale cancels that scale, so the child's vertices
                // keep their own units under the parent.
                var parentScale = m_Parent.transform.localScale;
                go.transform.localScale = new Vector3(1f / parentScale.x, 1f / parentScale.y, 1f / parentScale.z);


                MeshFilter mf = ExtendedMonoBehaviour.CheckForOrAddComponent<MeshFilter>(go, true);
                MeshRenderer mr = ExtendedMonoBehaviour.CheckForOrAddComponent<MeshRenderer>(go, true);
                mr.enabled = true;
                MeshCollider mc = null;
                if (mf.sharedMesh == null)
                {
                    mf.sharedMesh = new Mesh();
                }
                mf.sharedMesh.name = mf.gameObject.name;
                mr.receiveShadows = m_ReceiveShadows;
                mr.shadowCastingMode = m_CastShadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.material = m_Material;


             
                // Filling the shared mesh resolves reference-mode indices as well.
                Generate(mf.sharedMesh);

                //!> Setup collisions
                if (m_AddCollisions)
                {
                    // The collider shares the render mesh, and the child moves to the "Terrain"
                    // layer instead of the parent's.
                    mc = ExtendedMonoBehaviour.CheckForOrAddComponent<MeshCollider>(go, true);
                    mc.sharedMesh = mf.sharedMesh;
                    go.layer = LayerMask.NameToLayer("Terrain");
                }
                else
                {
                    // Without collisions, any collider left from an earlier build is destroyed.
                    mc = go.GetComponent<MeshCollider>();
                    UnityEngine.Object.DestroyImmediate(mc);
                }

                // The primitive base also goes back to 0, because the next child's vertex buffer
                // starts empty.
                m_PolyCount = 0;
                m_VertCount = 0;
                m_PrimIndexStart = 0;
                m_PrimIndexCount = 0;

                b = true;
            }
            return b;
        }

        /// <summary>
        /// Searches only direct children of m_Parent and returns the first name match, or null.
        /// </summary>
        GameObject GetChildGameObject(string name)
        {
            foreach (Transform t in m_Parent)
            {
                if (t.name == name)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// True only when a limit is reached and a child is actually written; limits count as
        /// reached once they are equalled.
        /// </summary>
        bool GenerateSubmeshIfNeeded()
        {
            bool generated = true;
            if ((m_VertCount >= m_VertLimit || m_PolyCount >= m_PolyLimit))
            {
                generated = GenerateSubmesh();
            }
            else
            {
                generated = false;
            }
            return generated;
        }

        /// <summary>
        /// Flushes the last partial batch; GenerateSubmesh does nothing if it is empty.
        /// </summary>
        public int Finish()
        {
            GenerateSubmesh();

            int subMeshCount = m_SubMeshIndex;

            string nextMeshName = m_Parent.name + "_sub" + m_Append + subMeshCount.ToString();
            GameObject nextmeshgo = GetChildGameObject(nextMeshName);
            // Hides children left by a longer earlier build, e.g. with 5 old children and 3 new
            // ones, _sub3 and _sub4 are disabled; the walk stops at the first missing number.
            while (nextmeshgo != null)
            {
                MeshRenderer mr = nextmeshgo.GetComponent<MeshRenderer>();
                if (mr != null)
                {
                    mr.enabled = false;
                }

                subMeshCount++;
                nextMeshName = m_Parent.name + "_sub" + m_Append + subMeshCount.ToString();
                nextmeshgo = GetChildGameObject(nextMeshName);
            }
            subMeshCount = m_SubMeshIndex;

            // Reset so the next build reuses names from _sub0; GenerateSubmesh re-enables the
            // renderers of reused children.
            m_SubMeshIndex = 0;

            return subMeshCount;
        }
        #endregion


        
    }
}
