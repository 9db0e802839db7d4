/*
 * Keeps a triangle mesh as linked lists of Vertex and Face nodes, runs cleanup passes that remove,
 * merge, split and turn triangles, and then feeds the result to MeshBuilder to make Unity
 * geometry. Derived data is cached behind bits in m_Flags: sequential ids, the faces around each
 * vertex, the paired-edge list and the closed-manifold answer. Mutating calls clear every bit
 * through InvalidateInfo, and Reindex, RebuildVertexInfo, RebuildEdges and
 * RebuildClosedManifoldInfo rebuild their part when its bit is clear. Each face also stores one
 * neighbour link per edge (b0..b2), which RebuildBorders, EdgeHolder.ResetBorders and the local
 * edit methods fill in. Passes share the scratch fields flags, job and info on vertices and faces,
 * so each pass resets the ones it reads before using them. Edge is a value type built on demand
 * from a face and two of its corners, and it records which of the face's three edges it is.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{

    public class SMesh
    {
        /// <summary>
        /// Callbacks for ProcessVerts and ProcessFaces. Each receives the live node, so any change
        /// it makes lands directly in the mesh.
        /// </summary>
        public delegate void VertexProcessor(Vertex vert);
        public delegate void FaceProcessor(Face face);

        /// <summary>
        /// Bit 1 of m_Flags. While it is set, every vertex id and face id equals that node's
        /// position in its list, from 0 to Count-1. Several passes depend on this to use ids as
        /// array indices. Reindex sets the bit and InvalidateInfo clears it.
        /// </summary>
        public bool HasValidIndex
        {
            set
            {
                if (value)
                    m_Flags |= 1;
                else
                    m_Flags &= ~1;
            }

            get
            {
                return ((m_Flags & 1) == 0) ? false : true;
            }
        }

        /// <summary>
        /// Bit 2 of m_Flags. While it is set, every vertex that is a corner of at least one face
        /// has info.m_Faces listing those faces. RebuildVertexInfo leaves vertices with no faces
        /// holding whatever info they had before.
        /// </summary>
        public bool HasVertexInfo
        {
            set
            {
                if (value)
                    m_Flags |= 2;
                else
                    m_Flags &= ~2;
            }

            get
            {
                return ((m_Flags & 2) == 0) ? false : true;
            }
        }

        /// <summary>
        /// Bit 4 of m_Flags. While it is set, m_Edges matches the current faces, and the face pairs
        /// it found have been linked as neighbours.
        /// </summary>
        public bool HasEdgeInfo
        {
            set
            {
                if (value)
                    m_Flags |= 4;
                else
                    m_Flags &= ~4;
            }

            get
            {
                return ((m_Flags & 4) == 0) ? false : true;
            }
        }

        /// <summary>
        /// Bit 8 of m_Flags. While it is set, m_IsClosedManifold holds the answer computed from the
        /// current m_Edges.
        /// </summary>
        public bool HasClosedManifoldInfo
        {
            set
            {
                if (value)
                    m_Flags |= 8;
                else
                    m_Flags &= ~8;
            }

            get
            {
                return ((m_Flags & 8) == 0) ? false : true;
            }
        }

        public int FaceCount
        {
            get
            {
                return m_Faces.Count;
            }
        }

        public int VertCount
        {
            get
            {
                return m_Verts.Count;
            }
        }

        /// <summary>
        /// Returns 1 when a has fewer incident faces, so a sort puts the vertices with the most
        /// faces first: a vertex with 9 faces comes before one with 6. Both vertices must already
        /// have info built, because info.m_Faces is read directly.
        /// </summary>
        private class SortVertexByEdgeCount : IComparer<Vertex>
        {
            public int Compare(Vertex a, Vertex b)
            {
                if (a.info.m_Faces.Length < b.info.m_Faces.Length)
                    return 1;

                if (a.info.m_Faces.Length > b.info.m_Faces.Length)
                    return -1;

                return 0;
            }
        }

        /// <summary>
        /// Descending order by Flatness, so the face with the highest score sorts first.
        /// </summary>
        private class SortFaceByFlatness : IComparer<Face>
        {
            public int Compare(Face a, Face b)
            {
                if (a.Flatness < b.Flatness)
                    return 1;

                if (a.Flatness > b.Flatness)
                    return -1;

                return 0;
            }
        }

        /// <summary>
        /// Descending order by AngleRange. Dividing by PI does not change the order, so this is
        /// also descending AngleRangeRatio, which FixThinFaces depends on.
        /// </summary>
        private class SortFaceByAngleRange : IComparer<Face>
        {
            public int Compare(Face a, Face b)
            {
                if (a.AngleRange < b.AngleRange)
                    return 1;

                if (a.AngleRange > b.AngleRange)
                    return -1;

                return 0;
            }
        }

        /// <summary>
        /// Ascending order by squared length, so the shortest edges come first. Comparing squares
        /// skips a square root and gives the same order, because lengths are never negative.
        /// </summary>
        private class SortEdgeByLength : IComparer<EdgeHolder>
        {
            public int Compare(EdgeHolder a, EdgeHolder b)
            {
                if (a.LengthSquared > b.LengthSquared)
                    return 1;

                if (a.LengthSquared < b.LengthSquared)
                    return -1;

                return 0;
            }
        }

        public DList<Face> Faces
        {
            get
            {
                return m_Faces;
            }
        }

        public DList<Vertex> Verts
        {
            get
            {
                return m_Verts;
            }
        }

        /// <summary>
        /// Reading this property can rebuild m_Edges and the neighbour links as a side effect,
        /// because the manifold check runs over the edge list.
        /// </summary>
        public bool IsClosedManifold
        {
            get
            {
                RebuildClosedManifoldInfo();
                return m_IsClosedManifold;
            }
        }

        //	Main 

        public SMesh()
        {
        }

        /// <summary>
        /// Clears all four cache bits together but keeps the cached data. The next Reindex or
        /// Rebuild call then recomputes that data instead of reusing it.
        /// </summary>
        public void InvalidateInfo()
        {
            m_Flags = 0;
        }

        public Vertex GetVertex(int i)
        {
            return m_Verts[i];
        }

        public Face GetFace(int i)
        {
            return m_Faces[i];
        }

        /// <summary>
        /// The id comes from the running counter m_VertIndex, which only Reindex resets. After
        /// deletions, new ids can therefore exceed Count-1, which is why passes that size arrays by
        /// Count call Reindex first.
        /// </summary>
        public void AddVertex(Vertex vert)
        {
            vert.id = m_VertIndex++;
            m_Verts.InsertAtEnd(vert);
            InvalidateInfo();
        }	

        /// <summary>
        /// The vertex is removed from its list, but faces that still use it as a corner are left
        /// unchanged.
        /// </summary>
        public void DelVertex(Vertex vert)
        {
            vert.Remove();
            InvalidateInfo();
        }

        /// <summary>
        /// Each corner is added to m_Verts only when it does not report m_Verts as its parent, so a
        /// vertex shared with earlier faces is added once. Neighbour links are not set here.
        /// </summary>
        public void AddFaceAndVerts(Face face)
        {
            if (!face.v0.ParentIs(m_Verts))
                AddVertex(face.v0);

            if (!face.v1.ParentIs(m_Verts))
                AddVertex(face.v1);

            if (!face.v2.ParentIs(m_Verts))
                AddVertex(face.v2);

            m_Faces.InsertAtEnd(face);
            InvalidateInfo();
        }

        /// <summary>
        /// Returns null and adds nothing when any two corners are the same vertex, so this overload
        /// never creates a degenerate face.
        /// </summary>
        public Face AddFaceAndVerts(Vertex v0, Vertex v1, Vertex v2)
        {
            if (v0 == v1)
                return null;

            if (v0 == v2)
                return null;

            if (v1 == v2)
                return null;
            
            Face face = new Face(v0, v1, v2);
            AddFaceAndVerts(face);

            return face;
        }

        /// <summary>
        /// The face's corners must already be in m_Verts. The rebuild passes index arrays sized by
        /// m_Verts.Count with the corners' ids.
        /// </summary>
        public void AddFace(Face face)
        {
            m_Faces.InsertAtEnd(face);
            InvalidateInfo();
        }

        public void DelFace(Face face)
        {
            face.Remove();
            InvalidateInfo();
        }

        /// <summary>
        /// ORs bit number value into the flags of the corners of every face whose id equals id; for
        /// example, value 3 ORs in 8. Existing flags are not cleared. Face ids match list positions
        /// only after Reindex, and value must stay below 32 for the shift to hit a real bit.
        /// </summary>
        public void SetVertFlagsBasedOnFaceUV(int id, int value)
        {
            for (Face iter = m_Faces.Root; iter != null; iter = iter.Next)
            {
                if (iter.id == id)
                {
                    int flags = 1 << value;
                    iter.v0.flags |= flags;
                    iter.v1.flags |= flags;
                    iter.v2.flags |= flags;
                }
            }
        }

        /// <summary>
        /// Gives each vertex a bitmask of the idUV values of the faces that use it. A vertex shared
        /// by faces with idUV 0 and 2 ends with flags 5 (bits 0 and 2), which IsFlagSet can then
        /// test.
        /// </summary>
        public void SetVertFlagsAsFaceUV()
        {
            for (Vertex iter = m_Verts.Root; iter != null; iter = iter.Next)
                iter.flags = 0;

            for (Face iter = m_Faces.Root; iter != null; iter = iter.Next)
            {
                int flags = 1 << iter.idUV;
                iter.v0.flags |= flags;
                iter.v1.flags |= flags;
                iter.v2.flags |= flags;
            }
        }

        /// <summary>
        /// Sets flags to zero on every vertex, discarding any visit marks or bitmasks left by
        /// earlier passes.
        /// </summary>
        public void ClearVertFlags()
        {
            for (Vertex iter = m_Verts.Root; iter != null; iter = iter.Next)
                iter.flags = 0;
        }

        /// <summary>
        /// A list node that carries a Vertex reference. A vertex can then sit in a temporary queue
        /// without using its own links in m_Verts.
        /// </summary>
        public class VertexRef : DListNode<VertexRef>
        {
            public Vertex vertex;
            public int flags;

            public VertexRef()
            {
            }

            public VertexRef(Vertex v)
            {
                vertex = v;
            }
        }

        /// <summary>
        /// Breadth-first walk from startVertex that gathers connected vertices lying closer than
        /// range to startVertex, stopping when target holds limit vertices. A vertex counts as
        /// visited once its flags equal jobID, so the caller must pass a jobID that no vertex's
        /// flags already hold. Every visited vertex needs info built, and the start vertex is not
        /// placed in target. Returns target.Count.
        /// </summary>
        public int GetVertsInRange(Vertex startVertex, List<Vertex> target, float range, int jobID, int limit)
        {
            DList<VertexRef> queue = new DList<VertexRef>();
            DPool<VertexRef> refPool = new DPool<VertexRef>();
            target.Clear();
            // Compared against sqrMagnitude, so no square root is needed: range 2 gives rangeSq 4.
            float rangeSq = range * range;

            VertexRef currRef = refPool.Pop();
            currRef.vertex = startVertex;
            queue.InsertAtEnd(currRef);

            // Ends when the queue is empty or the limit has been reached, so target can hold at
            // most limit vertices.
            while (queue.Count > 0 && target.Count < limit)
            {
                currRef = queue.Root;

                Vertex currVert = currRef.vertex;
                // Writing the visit mark overwrites whatever flags the vertex held before.
                currVert.flags = jobID;

                if (startVertex != currVert)
                    target.Add(currVert);

                // The node is cleared and handed back to refPool so that later neighbours can
                // reuse it.
                currRef.vertex = null;
                refPool.Push(currRef);

                VertexInfo info = currVert.info;

                int numFaces = info.m_Faces.Length;
                for (int i = 0; i < numFaces; ++i)
                {
                    // Follows the edge that leaves currVert in each incident face. Around a closed
                    // fan, every neighbour is the end of exactly one face's next edge, so each
                    // neighbour gets checked.
                    Edge edge = info.m_Faces[i].NextEdge(currVert);
                    Vertex endVertex = edge.EndVertex(currVert);
                    // Distance is measured from startVertex, not from currVert. This keeps the
                    // walk inside a sphere around the start, while edges still decide which
                    // vertices can be reached.
                    if (endVertex.flags != jobID && (endVertex.position - startVertex.position).sqrMagnitude < rangeSq )
                    {
                        VertexRef newRef = refPool.Pop();
                        newRef.vertex = endVertex;
                        queue.InsertAtEnd(newRef);
                    }
                }
            }

            return target.Count;
        }

        //	Processing

        public void ProcessVerts(VertexProcessor process)
        {
            // The callback may move or change any vertex, so every cache is invalidated
            // afterwards.
            for (Vertex iter = m_Verts.Root; iter != null; iter = iter.Next)
                process(iter);

            InvalidateInfo();
        }

        public void ProcessFaces(FaceProcessor process)
        {
            // Same as ProcessVerts, but the callback runs on faces. Corners or neighbour links may
            // change, so the caches are invalidated.
            for (Face iter = m_Faces.Root; iter != null; iter = iter.Next)
                process(iter);

            InvalidateInfo();
        }

        /// <summary>
        /// Sets flags to zero on every vertex, in the same way as ClearVertFlags.
        /// </summary>
        public void ClearVertexFlags()
        {
            for (Vertex iter = m_Verts.Root; iter != null; iter = iter.Next)
                iter.flags = 0;
        }

        /// <summary>
        /// Numbers vertices and faces from 0 in list order. It also sets m_VertIndex to the vertex
        /// count, so the next AddVertex continues the numbering: with three vertices the ids are 0,
        /// 1, 2 and m_VertIndex becomes 3. It does nothing while HasValidIndex is set.
        /// </summary>
        public void Reindex()
        {
            if (!HasValidIndex)
            {
                Vertex iterVert = m_Verts.Root;
                m_VertIndex = 0;
                while (iterVert != null)
                {
                    iterVert.id = m_VertIndex;
                    iterVert = iterVert.Next;
                    ++m_VertIndex;
                }

                Face iterFace = m_Faces.Root;
                int faceIndex = 0;
                while (iterFace != null)
                {
                    iterFace.id = faceIndex;
                    iterFace = iterFace.Next;
                    ++faceIndex;
                }

                HasValidIndex = true;
            }
        }

        //	Operations

        public int RemoveOrphanVerts()
        {
            // Counts how many face corners refer to each vertex, then removes the vertices with no
            // references. Every face corner must be in m_Verts, because usages is indexed by id.
            // Returns the number removed.
            int numRemoved = 0;
            Reindex();

            int vertCount = m_Verts.Count;
            int[] usages = new int[vertCount];

            Face iterFace = m_Faces.Root;
            while (iterFace != null)
            {
                usages[iterFace.v0.id]++;
                usages[iterFace.v1.id]++;
                usages[iterFace.v2.id]++;
                iterFace = iterFace.Next;
            } 

            Vertex iter = m_Verts.Root;
            while (iter != null)
            {
                // The next pointer is read before Remove, so that unlinking the current node
                // cannot break the walk.
                Vertex next = iter.Next;

                if ( usages[iter.id] == 0)
                {
                    iter.Remove();
                    ++numRemoved;
                }

                iter = next;
            }

            // Invalidating before Reindex forces renumbering, which closes the gaps left by the
            // removed vertices.
            InvalidateInfo();
            Reindex();
            return numRemoved;
        }

        /// <summary>
        /// Finds pairs of faces built on the same three vertices, in either winding, and removes
        /// both faces of each pair. Each vertex gets a list of the faces that use it, so a face is
        /// compared only with faces that share its v0, v1 or v2. For example, faces (a,b,c) and
        /// (c,b,a) both get flags 1 and are both removed.
        /// </summary>
        public void RemoveEarFaces()
        {
            Reindex();

            int vertCount = m_Verts.Count;
            DList<FaceRef>[] lists = new DList<FaceRef>[vertCount];

            Face iter = m_Faces.Root;
            while (iter != null)
            {
                if (lists[iter.v0.id] == null)
                    lists[iter.v0.id] = new DList<FaceRef>();

                if (lists[iter.v1.id] == null)
                    lists[iter.v1.id] = new DList<FaceRef>();

                if (lists[iter.v2.id] == null)
                    lists[iter.v2.id] = new DList<FaceRef>();

                lists[iter.v0.id].InsertAtEnd(new FaceRef(iter));
                lists[iter.v1.id].InsertAtEnd(new FaceRef(iter));
                lists[iter.v2.id].InsertAtEnd(new FaceRef(iter));
                // flags is used as the removal mark in this pass, so it is reset here for every
                // face before any checks run.
                iter.flags = 0;
                iter = iter.Next;
            } 

            iter = m_Faces.Root;
            while (iter != null)
            {
                if (iter.flags == 0)
                {
                    // Looks for another face at v0 that also contains v1 and v2, which means it
                    // uses the same three vertices. Both faces are marked.
                    FaceRef currRef = lists[iter.v0.id].Root;
                    while (currRef != null)
                    {
                        if (currRef.face != iter )
                        {
                            if (currRef.face.ContainsVertex(iter.v1) &&
                                currRef.face.ContainsVertex(iter.v2) )
                            {
                                iter.flags = 1;
                                currRef.face.flags = 1;
                            }
                        }

                        currRef = currRef.Next;
                    }
                }

                // The scans from v1 and v2 run only if the face is still unmarked after the
                // previous scan.
                if (iter.flags == 0)
                {
                    FaceRef currRef = lists[iter.v1.id].Root;
                    while (currRef != null)
                    {
                        if (currRef.face != iter)
                        {
                            if (currRef.face.ContainsVertex(iter.v2) &&
                                currRef.face.ContainsVertex(iter.v0))
                            {
                                iter.flags = 1;
                                currRef.face.flags = 1;
                            }
                        }

                        currRef = currRef.Next;
                    }
                }

                if (iter.flags == 0)
                {
                    FaceRef currRef = lists[iter.v2.id].Root;
                    while (currRef != null)
                    {
                        if (currRef.face != iter)
                        {
                            if (currRef.face.ContainsVertex(iter.v0) &&
                                currRef.face.ContainsVertex(iter.v1))
                            {
                                iter.flags = 1;
                                currRef.face.flags = 1;
                            }
                        }

                        currRef = currRef.Next;
                    }
                }

                iter = iter.Next;
            }

            // Deletion happens in a separate pass, after all marking is done, so that marking
            // never walks a list that is being changed.
            iter = m_Faces.Root;
            Face iterNext = null;
            while (iter != null)
            {
                iterNext = iter.Next;
                if ( iter.flags == 1 )
                    iter.Remove();
                iter = iterNext;
            }
        }

        /// <summary>
        /// Removes every face that repeats a corner. It then drops vertices that no face uses any
        /// more and recomputes neighbour links from the remaining faces.
        /// </summary>
        public int RemoveDegenerateFaces()
        {
            int numRemoved = 0;
            Reindex();

            Face iterFace = m_Faces.Root;
            while (iterFace != null)
            {
                // The next pointer is saved before a possible Remove.
                Face iterNext = iterFace.Next;
                if (iterFace.v0 == iterFace.v1)
                {
                    iterFace.Remove();
                }
                else
                if (iterFace.v0 == iterFace.v2)
                {
                    iterFace.Remove();
                }
                else
                if (iterFace.v1 == iterFace.v2)
                {
                    iterFace.Remove();
                }
                iterFace = iterNext;
            }

            // Invalidation comes before the follow-up calls so that they renumber and rebuild
            // against the trimmed face list.
            InvalidateInfo();
            RemoveOrphanVerts();
            RebuildBorders();

            Reindex();
            return numRemoved;
        }

        /// <summary>
        /// Collapses edges shorter than range, shortest first, by merging endpoint v1 into v0 and
        /// dropping the two faces on that edge. v0 keeps its position. A collapsed vertex gets id
        /// -k, and remap[k] records the vertex that replaced it, so later edges can find the
        /// surviving vertex. Open edges are skipped, because an unpaired holder's edge1 has null
        /// vertices and ValidVerts stays false.
        /// </summary>
        public void RemoveShortEdges(float range)
        {
            RebuildEdges();
            RebuildVertexInfo();

            m_Edges.Sort(new SortEdgeByLength() );

            EdgeHolder iterEdge = m_Edges.Root;
            DList<Vertex> removedVerts = new DList<Vertex>();
            DList<Face> removedFaces = new DList<Face>();
            // Slot 0 is never written, because removal numbers start at 1 so that their negatives
            // cannot equal the valid id 0. That is why the array has Count+1 entries.
            Vertex[] remap = new Vertex[m_Verts.Count + 1];
            int removedIndex = 1;

            while (iterEdge != null)
            {
                EdgeHolder iterNext = iterEdge.Next;
                if (iterEdge.Length < range)
                {
                    // One or both endpoints were collapsed by an earlier edge, so their ids are
                    // negative.
                    if (!iterEdge.ValidVerts)
                    {
                        // Follows the remap chain until it reaches a vertex with a non-negative
                        // id. For example, if v1 became -1 with remap[1] = v0, and v0 later became
                        // -2 with remap[2] = w, then -1 leads to v0, then to index 2, then to w.
                        // edge1 runs in the opposite direction, so its v1 is updated together with
                        // edge0's v0.
                        if (iterEdge.edge0.v0 != null && iterEdge.edge0.v0.id < 0)
                        {
                            int idx = -iterEdge.edge0.v0.id;
                            bool retry = true;
                            while (retry)
                            {
                                retry = false;
                                if (remap[idx] != null)
                                {
                                    Vertex vert = remap[idx];
                                    if (vert.id >= 0)
                                    {
                                        iterEdge.edge0.v0 = vert;
                                        iterEdge.edge1.v1 = vert;
                                    }
                                    else
                                    {
                                        idx = -vert.id;
                                        retry = true;
                                    }
                                }
                            }
                        }

                        // Same chain walk for the other endpoint. Here edge0.v1 and edge1.v0 are
                        // the same vertex in opposite directions.
                        if (iterEdge.edge0.v1 != null && iterEdge.edge0.v1.id < 0)
                        {
                            int idx = -iterEdge.edge0.v1.id;
                            bool retry = true;
                            while (retry)
                            {
                                retry = false;
                                if (remap[idx] != null)
                                {
                                    Vertex vert = remap[idx];
                                    if (vert.id >= 0)
                                    {
                                        iterEdge.edge0.v1 = vert;
                                        iterEdge.edge1.v0 = vert;
                                    }
                                    else
                                    {
                                        idx = -vert.id;
                                        retry = true;
                                    }
                                }
                            }
                        }
                    }

                    // Checked again because the remap may have repaired the endpoints. If a chain
                    // ended at a null slot, the edge stays invalid and is skipped.
                    if (iterEdge.ValidVerts)
                    {
                        Face f0 = iterEdge.f0;
                        Face f1 = iterEdge.f1;

                        Vertex v0 = iterEdge.edge0.v0;
                        Vertex v1 = iterEdge.edge0.v1;

                        // The neighbours across the other two edges of each face on the collapsing
                        // edge. After the collapse, these pairs are stitched to each other.
                        Face f0Prev = iterEdge.f0.PrevBorderFace(iterEdge.edge0);
                        Face f0Next = iterEdge.f0.NextBorderFace(iterEdge.edge0);

                        Face f1Prev = iterEdge.f1.PrevBorderFace(iterEdge.edge1);
                        Face f1Next = iterEdge.f1.NextBorderFace(iterEdge.edge1);

                        Vertex v0Other = iterEdge.edge0.OtherVertex;
                        Vertex v1Other = iterEdge.edge1.OtherVertex;

                        // The collapse is refused when any of the four side neighbours is missing,
                        // when a previous neighbour on one side is the next neighbour on the
                        // other, when both faces share their opposite vertex, or when the edge's
                        // ends are the same vertex.
                        bool valid = true;

                        if (f0Prev == null)
                            valid = false;
                        else
                        if (f1Prev == null)
                            valid = false;
                        else
                        if (f0Next == null)
                            valid = false;
                        else
                        if (f1Next == null)
                            valid = false;
                        else
                        if (f1Next == f0Prev)
                            valid = false;
                        else
                        if (f0Next == f1Prev)
                            valid = false;
                        else
                        if (v0Other == v1Other)
                            valid = false;
                        else
                        if (v0 == v1)
                            valid = false;

                        if (valid)
                        {
                            // Merges v1's incident faces into v0's info, leaving out f0 and f1.
                            // The loop then rewrites v1 to v0 in every merged face, and faces that
                            // never used v1 are left as they are.
                            v0.CombineInfo(v1, f0, f1);

                            for (int i = 0, numV = v0.info.m_Faces.Length; i < numV; ++i)
                            {
                                Face face = v0.info.m_Faces[i];
                                face.ReplaceVertex(v1, v0);
                            }

                            v1.id = -removedIndex; // offset 1 because 0 - is valid id, thus negative offset from 0 , will be invalid
                            removedVerts.InsertAtEnd(v1);
                            remap[removedIndex] = v0;
                            ++removedIndex;

                            // The two faces that shared the collapsed edge are gathered here and
                            // dropped together after the loop.
                            removedFaces.InsertAtEnd(f0);
                            removedFaces.InsertAtEnd(f1);

                            // After the collapse, each pair of side neighbours shares an edge
                            // directly. SetBorder(Face) finds that edge by its vertices and
                            // relinks both faces in each pair.
                            f0Prev.SetBorder(f0Next);
                            f0Next.SetBorder(f0Prev);
                            f1Prev.SetBorder(f1Next);
                            f1Next.SetBorder(f1Prev);
                        }
                    }
                }
                iterEdge = iterNext;
            }

            // The collected vertices and faces are removed only after the loop, so the edge walk
            // never sees nodes disappear in the middle of the pass.
            removedVerts.RemoveAll();
            removedFaces.RemoveAll();
            InvalidateInfo();
        }

        /// <summary>
        /// Tries to turn the longest edge of faces whose AngleRangeRatio is above thresh, starting
        /// with the face that has the widest angle range. AttemptEdgeTurn sets flags 1 on faces it
        /// rewrites, and the loop skips flagged faces. safety allows at most two attempts per face
        /// in total: 10 faces give 20 passes.
        /// </summary>
        public void FixThinFaces(float thresh)
        {
            RebuildEdges();
            RebuildVertexInfo();

            int retry = 1;
            int safety = m_Faces.Count*2;

            Face iterFace= m_Faces.Root;
            while (iterFace != null)
            {
                // flags marks faces as already turned in this pass, so it starts at 0 for every
                // face.
                iterFace.flags = 0;
                iterFace = iterFace.Next;
            }

            DList<Face> processed = new DList<Face>();

            m_Faces.Sort(new SortFaceByAngleRange());

            while (retry == 1 && safety > 0)
            {
                retry = 0;
                --safety;

                // The first unflagged face in the sorted list has the widest angle range left, so
                // if it is at or below thresh, the loop ends.
                iterFace = m_Faces.Root;
                while (iterFace != null && iterFace.flags != 0)
                    iterFace = iterFace.Next;

                if (iterFace != null && iterFace.AngleRangeRatio > thresh)
                {
                    retry = 1;

                    Edge e = iterFace.LongestEdge();
                    // The neighbouring face across the longest edge is looked up before the turn,
                    // so it can be recorded together with iterFace.
                    Edge m = e.MatchingEdge;
                    Face f = m.face;

                    if (AttemptEdgeTurn(e))
                    {
                        processed.InsertAtEnd(f);
                        processed.InsertAtEnd(iterFace);
                    }
                    else
                    {
                        processed.InsertAtEnd(iterFace);
                    }
                }
            }

            // Faces gathered in processed are appended back to m_Faces.
            m_Faces.AppendAtEnd(processed);

            InvalidateInfo();
        }


        /// <summary>
        /// Labels connected groups of faces by flooding across neighbour links, then removes every
        /// face in a group with faceThresh or fewer faces. With faceThresh 2, a group of 2 faces is
        /// removed and a group of 3 is kept. Labels start at 1, so 0 means not yet visited. The
        /// flood reads job on all three neighbours of each face, so every face's border links must
        /// be set.
        /// </summary>
        public void RemovePolygonIslands(int faceThresh)
        {
            Reindex();
            RebuildEdges();

            int faceCount = FaceCount;

            // There can be at most one group per face, and label 0 is never used, so faceCount+1
            // slots are enough.
            int[] counts = new int[faceCount+1]; //NOTE: zero is never counted.

            int countIndex = 1;

            for (int i = 0, iend = faceCount; i < iend; ++i)
                counts[i] = 0;

            Face iter = m_Faces.Root;
            while (iter != null)
            {
                iter.job = 0;
                iter = iter.Next;
            }

            DList<FaceRef> process = new DList<FaceRef>();
            // Spent queue nodes are kept in pool and reused, instead of allocating a new FaceRef
            // for each neighbour.
            DList<FaceRef> pool = new DList<FaceRef>();

            iter = m_Faces.Root;
            while (iter != null)
            {
                if (iter.job == 0)
                {
                    FaceRef faceRef = new FaceRef(iter);
                    process.InsertAtEnd(faceRef);
                    while (process.Count > 0)
                    {
                        faceRef = process.Root;
                        Face face = faceRef.face;
                        faceRef.face = null;
                        pool.InsertAtEnd(faceRef);

                        face.job = countIndex;
                        counts[countIndex]++;

                        for (int i = 0; i < 3; ++i)
                        {
                            Face childFace = face.GetBorderFace(i);
                            if (childFace.job == 0)
                            {
                                // A face is labelled when it is queued, not when it is processed,
                                // so a face reached from several neighbours is queued once.
                                childFace.job = countIndex;

                                if (pool.Count > 0)
                                {
                                    faceRef = pool.Root;
                                    faceRef.face = childFace;
                                }
                                else
                                {
                                    faceRef = new FaceRef(childFace);
                                }
                                process.InsertAtEnd(faceRef);
                            }
                        }
                    }

                    ++countIndex;
                }
                iter = iter.Next;
            }

            iter = m_Faces.Root;
            Face iterNext = null;
            while (iter != null)
            {
                iterNext = iter.Next;

                // Each face looks up the size of its own group through its job label.
                if (counts[iter.job] <= faceThresh)
                    iter.Remove();

                iter = iterNext;
            }

            // The remaining faces go through the standard cleanup: degenerate faces, duplicate
            // face pairs, then unused vertices.
            InvalidateInfo();
            RemoveDegenerateFaces();
            RemoveEarFaces();
            RemoveOrphanVerts();
        }

        /// <summary>
        /// Groups vertices that are linked by chains of edges shorter than range, moves one member
        /// of each group to the group's average position, and rewires the other members' faces to
        /// it. The cleanup calls then remove the faces this leaves degenerate. A vertex's flags are
        /// 0 before it is reached, -1 while it is queued, and group number + 1 once it is assigned.
        /// </summary>
        public void MergeCloseVerts(float range)
        {
            RebuildEdges();
            RebuildVertexInfo();

            m_Edges.Sort(new SortEdgeByLength());

            for (Vertex iter = m_Verts.Root; iter != null; iter = iter.Next)
                iter.flags = 0;

            int mergeGroups = 0;

            EdgeHolder iterEdge = m_Edges.Root;
            List<DList<VertexRef>> mergeList = new List<DList<VertexRef>>();

            while (iterEdge != null)
            {
                // Edges are sorted shortest first, so the group search starts from the closest
                // pairs. An edge whose two endpoints already belong to a group adds nothing.
                if (iterEdge.Length < range)
                {
                    DList<VertexRef> pending = new DList<VertexRef>();
                    DList<VertexRef> merge = new DList<VertexRef>();

                    Vertex v0 = iterEdge.edge0.v0;
                    Vertex v1 = iterEdge.edge0.v1;

                    if (v0.flags == 0)
                    {
                        v0.flags = -1;
                        pending.InsertAtEnd(new VertexRef(v0));
                    }

                    if (v1.flags == 0)
                    {
                        v1.flags = -1;
                        pending.InsertAtEnd(new VertexRef(v1));
                    }

                    while (pending.Count > 0)
                    {
                        VertexRef vRef = pending.Root;
                        Vertex vert = vRef.vertex;
                        vert.flags = 1 + mergeGroups;
                        merge.InsertAtEnd(vRef);

                        for (int i = 0, numFaces = vert.info.m_Faces.Length; i < numFaces; ++i)
                        {
                            Face face = vert.info.m_Faces[i];
                            // Both the edge leaving vert and the edge entering it are checked, so
                            // every short edge at the vertex is followed, whatever the winding.
                            Edge iterEdgeFace =  face.NextEdge(vert);
                            Edge iterEdgeFacePrev =  face.PrevEdge(vert);

                            if (iterEdgeFace.Length < range)
                            {
                                Vertex endVert = iterEdgeFace.EndVertex(vert);
                                if (endVert.flags == 0)
                                {
                                    endVert.flags = -1;
                                    pending.InsertAtEnd(new VertexRef(endVert));
                                }
                            }

                            if (iterEdgeFacePrev.Length < range)
                            {
                                Vertex endVert = iterEdgeFacePrev.EndVertex(vert);
                                if (endVert.flags == 0)
                                {
                                    endVert.flags = -1;
                                    pending.InsertAtEnd(new VertexRef(endVert));
                                }
                            }
                        }
                    }

                    // merge is empty when both endpoints of the starting edge were already in
                    // groups. Such an empty group is not counted.
                    if (merge.Count > 0)
                    {
                        mergeList.Add(merge);
                        ++mergeGroups;
                    }
                }
                iterEdge = iterEdge.Next;
            }

            if (mergeGroups > 0)
            {
                Vector3[] pos = new Vector3[mergeGroups];

                int i = 0;
                foreach (DList<VertexRef> iter in mergeList)
                {
                    VertexRef cont = iter.Root;
                    Vector3 sum = cont.vertex.position;
                    cont = cont.Next;
                    while (cont != null)
                    {
                        sum += cont.vertex.position;
                        cont = cont.Next;
                    }

                    // The plain average of the group's positions. For three vertices at x = 0, 0.2
                    // and 0.4, the result is x = 0.2.
                    pos[i] = sum / iter.Count;
                    ++i;
                }

                i = 0;
                foreach (DList<VertexRef> iter in mergeList)
                {
                    VertexRef cont = iter.Root;
                    Vertex merged = null;

                    bool notFirst = false;
                    while (cont != null)
                    {
                        // Members more than twice range from the average keep their own vertex and
                        // faces. Such members can exist because a chain of short edges can stretch
                        // further than one edge length.
                        if ((cont.vertex.position - pos[i]).magnitude < range * 2)
                        {
                            if ( notFirst )
                            {
                                // No faces are excluded when combining info. Faces left with a
                                // repeated corner are removed later by RemoveDegenerateFaces.
                                merged.CombineInfo( cont.vertex, null, null );

                                for (int j = 0, numF = cont.vertex.info.m_Faces.Length; j < numF; ++j)
                                {
                                    Face face = cont.vertex.info.m_Faces[j];
                                    face.ReplaceVertex(cont.vertex, merged);
                                }
                            }
                            else
                            {
                                // The first member within reach becomes the surviving vertex and
                                // is moved to the average position.
                                merged = cont.vertex;
                                merged.position = pos[i];
                                notFirst = true;
                            }
                        }

                        cont = cont.Next;
                    }
                    ++i;
                }

                InvalidateInfo();
                RemoveDegenerateFaces();
                RemoveEarFaces();
                RemoveOrphanVerts();
            }
        }

        /// <summary>
        /// Reverses the winding of a face when more than one of its edges runs in the same
        /// direction as the matching edge on its neighbour. Consistently wound neighbours traverse
        /// a shared edge in opposite directions. RebuildEdges pairs only opposite-direction edges,
        /// so same-direction neighbours can only be found here when border links come from
        /// RebuildBorders or GatherFaceBorders.
        /// </summary>
        public void FixFlippedFaces()
        {
            RebuildEdges();

            for (Face iter = m_Faces.Root; iter != null; iter = iter.Next)
            {
                int flipped = 0;

                for (int i = 0; i < 3; ++i)
                {
                    Edge edge = iter.GetEdge(i);
                    // The Edge constructor orients the pair to the neighbour's own winding, so
                    // equal v0 and v1 mean both faces run the edge the same way. A missing
                    // neighbour gives an invalid edge with null vertices, which is not counted.
                    Edge borderEdge = iter.GetBorderEdge(i);

                    if (edge.v0 == borderEdge.v0 && edge.v1 == borderEdge.v1)
                        ++flipped;
                }

                if (flipped > 1)
                {
                    // Swapping v0 and v2 reverses the face's winding and keeps the same three
                    // corners.
                    Vertex vTemp = iter.v0;
                    iter.v0 = iter.v2;
                    iter.v2 = vTemp;
                }
            }
        }

        /// <summary>
        /// Per-vertex data built by RebuildVertexInfo. job is scratch state for FixStarVerts and
        /// RemoveRedundantVerts. m_Faces lists the incident faces in the order RebuildVertexInfo
        /// found them in m_Faces, or in HashSet order after CombineInfo, not in order around the
        /// vertex.
        /// </summary>
        public class VertexInfo
        {
            public int job;

            // sort data

            public Face[] m_Faces;
        }

        /// <summary>
        /// Collapses vertices that have exactly four faces when two opposite pairs of face normals,
        /// as stored in info.m_Faces, lie within threshAngDegs of each other. The vertex is moved
        /// onto a neighbour in all four faces. Two faces then repeat a corner, and
        /// RemoveDegenerateFaces drops them. GetSharedEdge uses neighbour links, so those links
        /// must be set.
        /// </summary>
        public void RemoveRedundantVerts(float threshAngDegs)
        {
            // The angle is turned into a cosine once, so that each test is a plain dot product: 10
            // degrees gives about 0.985. For unit normals, a dot product above this value means
            // the angle between them is below the threshold.
            float threshAngCos = Mathf.Cos(threshAngDegs*Mathf.Deg2Rad);

            RebuildVertexInfo();

            Vertex iterVert = m_Verts.Root;
            while (iterVert != null)
            {
                iterVert.info.job = 0;
                iterVert = iterVert.Next;
            }

            iterVert = m_Verts.Root;
            while (iterVert != null)
            {
                if (iterVert.info.m_Faces.Length == 4)
                {
                    Vector3 n0 = iterVert.info.m_Faces[0].FaceNormal;
                    Vector3 n1 = iterVert.info.m_Faces[1].FaceNormal;
                    Vector3 n2 = iterVert.info.m_Faces[2].FaceNormal;
                    Vector3 n3 = iterVert.info.m_Faces[3].FaceNormal;

                    float n01 = Vector3.Dot(n0, n1);
                    float n12 = Vector3.Dot(n1, n2);
                    float n23 = Vector3.Dot(n2, n3);
                    float n30 = Vector3.Dot(n3, n0);

                    // job 1 means faces 0 and 1 match and faces 2 and 3 match. job 2 means the
                    // pairs (1,2) and (3,0) match. The job value decides which shared edge the
                    // vertex collapses along.
                    if (n01 > threshAngCos && n23 > threshAngCos)
                    {
                        iterVert.info.job = 1;
                    }
                    else
                    if (n12 > threshAngCos && n30 > threshAngCos)
                    {
                        iterVert.info.job = 2;
                    }
                }
                iterVert = iterVert.Next;
            }

            iterVert = m_Verts.Root;
            while (iterVert != null)
            {
                if (iterVert.info.job > 0)
                {
                    Vertex endVert = null;

                    if (iterVert.info.job == 1)
                    {
                        // The collapse target is the far end of the edge that faces 0 and 3 share.
                        // The job 2 branch uses faces 0 and 1 instead.
                        Edge e = iterVert.info.m_Faces[0].GetSharedEdge(iterVert.info.m_Faces[3]);
                        endVert = e.EndVertex(iterVert);
                    }
                    else
                    if (iterVert.info.job == 2)
                    {
                        Edge e = iterVert.info.m_Faces[0].GetSharedEdge(iterVert.info.m_Faces[1]);
                        endVert = e.EndVertex(iterVert);
                    }

                    if (endVert != null)
                    {
                        // ReplaceVertex changes only the corner equal to iterVert, so each of the
                        // four faces now uses endVert at that corner.
                        for (int i = 0; i < 4; ++i)
                        {
                            iterVert.info.m_Faces[i].ReplaceVertex(iterVert, endVert);
                        }
                    }
                }
                iterVert = iterVert.Next;
            }

            InvalidateInfo();
            RemoveDegenerateFaces();
        }

        /// <summary>
        /// Reduces vertices that have more than thresh faces by turning one spoke edge per vertex
        /// on each pass, until no candidate remains or safety runs out: thresh 7 allows 14 passes.
        /// thresh is raised to at least 7. info.job is 0 for an ordinary vertex, 1 for a candidate,
        /// and 2 for a vertex already changed in this call, which is then left alone.
        /// </summary>
        public void FixStarVerts(int thresh = 7)
        {
            if (thresh < 7)
                thresh = 7;

            // Vertex info is built before this loop so every vertex with faces has info to reset.
            RebuildVertexInfo();
            Vertex iterVert = m_Verts.Root;
            while (iterVert != null)
            {
                iterVert.info.job = 0;
                iterVert = iterVert.Next;
            }

            int safety = 2 * thresh;
            bool retry = true;
            while ( retry && safety > 0)
            {
                --safety;
                retry = false;

                // Info is rebuilt on every pass because turns from the previous pass changed which
                // faces surround each vertex. The sort then puts the busiest vertices first.
                RebuildVertexInfo();
                m_Verts.Sort(new SortVertexByEdgeCount());

                bool valid = false;

                iterVert = m_Verts.Root;
                while (iterVert != null)
                {
                    // Vertices with job 2 are skipped here, so a vertex touched by a turn is never
                    // chosen again in the same call.
                    if ( iterVert.info.job <= 1 )
                    {
                        if (iterVert.info.m_Faces.Length > thresh)
                        {
                            iterVert.info.job = 1;
                            valid = true;
                        }
                        else
                        {
                            iterVert.info.job = 0;
                        }
                    }

                    iterVert = iterVert.Next;
                }

                if (valid)
                {
                    iterVert = m_Verts.Root;
                    while (iterVert != null)
                    {
                        if (iterVert.info.job == 1)
                        {
                            int numFaces = iterVert.info.m_Faces.Length;

                            bool foundEdge = false;

                            Edge bestEdge = new Edge();
                            Vertex e0 = null;
                            Vertex e1 = null;
                            float bestAngleRatioDelta = float.MaxValue;

                            for (int i = 0; i < numFaces; ++i)
                            {
                                // Each spoke is the edge leaving iterVert in one face.
                                // iterEdgeMatch is the same spoke seen from the neighbouring face.
                                // Turning it would link the two opposite corners instead, and
                                // iterVert would lose one face.
                                Edge iterEdge =  iterVert.info.m_Faces[i].NextEdge(iterVert);
                                Edge iterEdgeMatch = iterVert.info.m_Faces[i].GetBorderEdge(iterEdge);

                                Face face0 = iterEdge.face;
                                Face face1 = iterEdgeMatch.face;

                                Vertex edgeVert0 = face0.OtherVertex(iterEdge);
                                Vertex edgeVert1 = face1.OtherVertex(iterEdgeMatch);
                                Vertex endVert = iterEdge.EndVertex(iterVert);

                                // The spoke's far end must not be locked, and neither opposite
                                // corner may be a candidate or locked, so that one turn does not
                                // disturb another star.
                                if (endVert.info.job <= 1 && edgeVert0.info.job == 0 && edgeVert1.info.job == 0)
                                {
                                    float angleRangeSrc = Vector3.Dot( face0.FaceNormal, face1.FaceNormal );
                                    // Compares the normals of the two faces as they are now with
                                    // the normals of the two triangles the turn would create. A
                                    // turn is allowed to keep 95% of the current alignment: a
                                    // current dot of 1.0 needs at least 0.95 after the turn.
                                    float angleRangeDst = Vector3.Dot( MathUtils.TriangleNormal(iterVert.position, endVert.position, edgeVert0.position), MathUtils.TriangleNormal(endVert.position, iterVert.position, edgeVert1.position ) );
                                    if (angleRangeDst >= angleRangeSrc * 0.95f)
                                    {
                                        float angleRangeRatioSrc = face0.AngleRangeRatio + face1.AngleRangeRatio;
                                        // The new triangles' angle measures come straight from
                                        // their positions, scaled by PI in the same way as
                                        // AngleRangeRatio, so they can be compared with the
                                        // current faces.
                                        float angleRangeRatioDst = MathUtils.AngleRangeRads(iterVert.position, edgeVert1.position, edgeVert0.position) / Mathf.PI
                                                                 + MathUtils.AngleRangeRads(endVert.position, edgeVert0.position, edgeVert1.position) / Mathf.PI;

                                        float angleRatioDelta = Mathf.Abs(angleRangeRatioDst - angleRangeRatioSrc);

                                        // A turn may raise the summed ratio by up to 50%. Among
                                        // the spokes that pass, the one whose ratio sum changes
                                        // least is kept.
                                        if (angleRangeRatioDst < (angleRangeRatioSrc * 1.5f))
                                        {
                                            int endVertFaceCount = endVert.info.m_Faces.Length;
                                            if (endVertFaceCount < thresh)
                                            {
                                                if (angleRatioDelta < bestAngleRatioDelta)
                                                {
                                                    bestEdge = iterEdge;
                                                    e0 = edgeVert0;
                                                    e1 = edgeVert1;
                                                    bestAngleRatioDelta = angleRatioDelta;
                                                    foundEdge = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            if (foundEdge)
                            {
                                // The turn is forced with ignoreAngles, because the spoke has
                                // already been scored above. The four vertices of the quad are
                                // locked right after the call, whatever AttemptEdgeTurn returns.
                                AttemptEdgeTurn(bestEdge, true);
                                bestEdge.v0.info.job = 2;
                                bestEdge.v1.info.job = 2;
                                e0.info.job = 2;
                                e1.info.job = 2;

                                retry = true;
                            }
                        }

                        iterVert = iterVert.Next;
                    }

                    InvalidateInfo();
                }
            }
        }

        /// <summary>
        /// Builds info.m_Faces for each vertex in two steps: faces are bucketed by vertex id, then
        /// each bucket is copied into an array. A face appears once for each corner it holds, so a
        /// face that repeats a vertex is listed twice for that vertex. Reindex runs first, because
        /// the buckets are indexed by id.
        /// </summary>
        public void RebuildVertexInfo()
        {
            if (!HasVertexInfo)
            {
                Reindex();

                int vertCount = m_Verts.Count;
                List<Face>[] lists = new List<Face>[vertCount];

                Face iter = m_Faces.Root;
                while (iter != null)
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        Vertex v = iter.GetVertex(i);
                        if (lists[v.id] == null)
                            lists[v.id] = new List<Face>();
                        lists[v.id].Add(iter);
                    }
                    iter = iter.Next;
                }

                Vertex iterVert = m_Verts.Root;
                while (iterVert != null)
                {
                    if (lists[iterVert.id] != null)
                    {
                        int faceCount = lists[iterVert.id].Count;
                        iterVert.info = new VertexInfo();
                        iterVert.info.m_Faces = new Face[faceCount];
                        for (int i = 0; i < faceCount; ++i)
                            iterVert.info.m_Faces[i] = lists[iterVert.id][i];
                    }
                    iterVert = iterVert.Next;
                }

                HasVertexInfo = true;
            }
        }

        /// <summary>
        /// Recomputes every face's neighbour links from shared vertices. No cache flag guards this,
        /// so it runs on every call. For each edge of a face, it scans the faces at the edge's
        /// first vertex for one that also holds the second vertex. Winding is ignored, and when
        /// more than two faces share an edge, the last one scanned wins.
        /// </summary>
        public void RebuildBorders()
        {
            Reindex();

            int vertCount = m_Verts.Count;
            DList<FaceRef>[] lists = new DList<FaceRef>[vertCount];

            Face iter = m_Faces.Root;
            while (iter != null)
            {
                {
                    if (lists[iter.v0.id] == null)
                        lists[iter.v0.id] = new DList<FaceRef>();

                    if (lists[iter.v1.id] == null)
                        lists[iter.v1.id] = new DList<FaceRef>();

                    if (lists[iter.v2.id] == null)
                        lists[iter.v2.id] = new DList<FaceRef>();

                    lists[iter.v0.id].InsertAtEnd(new FaceRef(iter));
                    lists[iter.v1.id].InsertAtEnd(new FaceRef(iter));
                    lists[iter.v2.id].InsertAtEnd(new FaceRef(iter));
                }
                iter = iter.Next;
            }

            iter = m_Faces.Root;
            while (iter != null)
            {
                {
                    FaceRef faceRef = lists[iter.v0.id].Root;
                    while (faceRef != null)
                    {
                        if (faceRef.face != iter)
                        {
                            if (faceRef.face.ContainsVertex(iter.v1))
                                iter.SetBorder(faceRef.face);
                        }
                        faceRef = faceRef.Next;
                    }

                    faceRef = lists[iter.v1.id].Root;
                    while (faceRef != null)
                    {
                        if (faceRef.face != iter)
                        {
                            if (faceRef.face.ContainsVertex(iter.v2))
                                iter.SetBorder(faceRef.face);
                        }
                        faceRef = faceRef.Next;
                    }

                    faceRef = lists[iter.v2.id].Root;
                    while (faceRef != null)
                    {
                        if (faceRef.face != iter)
                        {
                            if (faceRef.face.ContainsVertex(iter.v0))
                                iter.SetBorder(faceRef.face);
                        }
                        faceRef = faceRef.Next;
                    }
                }
                iter = iter.Next;
            }
        }

        /// <summary>
        /// Builds m_Edges with one holder per shared edge. Each directed edge is bucketed under its
        /// lower vertex id. It pairs with an earlier holder only when that holder runs the opposite
        /// way on a different face and has no partner yet, and pairing links the two faces as
        /// neighbours. For faces (a,b,c) and (b,a,d) with a=0 and b=1, edge a→b is stored under 0,
        /// and b→a joins it with count 2.
        /// </summary>
        public void RebuildEdges()
        {
            if (!HasEdgeInfo)
            {
                Reindex();

                m_Edges = new DList<EdgeHolder>();

                int vertCount = m_Verts.Count;
                DList<EdgeHolder>[] lists = new DList<EdgeHolder>[vertCount];

                int edgeCount = 0;

                Face iter = m_Faces.Root;
                while (iter != null)
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        Edge iterEdge = iter.GetEdge(i);

                        int idx = Mathf.Min(iterEdge.v0.id, iterEdge.v1.id); // get the vertice's id , which has lesser id number

                        if (lists[idx] == null)
                            lists[idx] = new DList<EdgeHolder>();

                        bool process = true;
                        EdgeHolder rover = lists[idx].Root;
                        while (process && rover != null)
                        {
                            if (rover.edge0.IsMatchingEdge(iterEdge) == true)
                            {
                                if (rover.count == 1)
                                {
                                    rover.edge1 = iterEdge;
                                    rover.count = 2;
                                    rover.ResetBorders();
                                    process = false;
                                }
                            }
                            rover = rover.Next;
                        }

                        // No partner was found: a same-direction duplicate, a third face on the
                        // edge, or the edge's first appearance. A new holder with count 1 is
                        // started.
                        if (process)
                        {
                            rover = new EdgeHolder();

                            rover.edge0 = iterEdge;
                            rover.count = 1;
                            lists[idx].InsertAtEnd(rover);
                            ++edgeCount;
                        }
                    }
                    iter = iter.Next;
                }

                // The buckets are joined in vertex-id order, so the list is grouped by lower
                // endpoint until it is sorted.
                for (int i = 0; i < vertCount; ++i)
                {
                    if (lists[i] != null)
                    {
                        m_Edges.AppendAtEnd(lists[i]);
                    }
                }

                HasEdgeInfo = true;
            }
        }

        /// <summary>
        /// Returns the cached list object itself, so sorting or editing it affects later passes
        /// until the next rebuild.
        /// </summary>
        public DList<EdgeHolder> GetEdges()
        {
            Reindex();
            RebuildEdges();
            return m_Edges;
        }

        /// <summary>
        /// The mesh counts as closed when it has at least 4 faces, the smallest closed solid, and
        /// no holder is left unpaired. An edge shared by three faces produces one paired holder and
        /// one unpaired one, so such a mesh is reported as open.
        /// </summary>
        private void RebuildClosedManifoldInfo()
        {
            RebuildEdges();

            if (!HasClosedManifoldInfo)
            {
                HasClosedManifoldInfo = true;
                m_IsClosedManifold = m_Faces.Count >= 4;

                EdgeHolder iter = m_Edges.Root;
                while (iter != null && m_IsClosedManifold)
                {
                    if (iter.IsOpen)
                        m_IsClosedManifold = false;
                    iter = iter.Next;
                }
            }
        }

        /// <summary>
        /// Links face to every other face that shares one of its edges. This is a full scan of
        /// m_Faces, and it updates only the given face's links, not the links of the faces it
        /// finds.
        /// </summary>
        public void GatherFaceBorders(Face face)
        {
            for (Face iter = m_Faces.Root; iter != null; iter = iter.Next)
            {
                if (face != iter)
                    face.SetBorder(iter);
            }
        }

        /// <summary>
        /// Puts a new vertex at the midpoint of the edge and replaces the two faces on either side
        /// with four. edge1 is the matching edge, which runs the other way, so edge1.v0 is
        /// edge0.v1. SetBorders matches faces by shared vertices, so argument order does not
        /// matter, and any argument sharing no edge with the face is ignored. The outer neighbours
        /// come from edge0 and edge1 before the old faces are deleted.
        /// </summary>
        public void SplitEdgeInHalf(Edge edge)
        {
            Edge edge0 = edge;
            Edge edge1 = edge.MatchingEdge;

            Vertex mid = new Vertex(edge0.v0, edge0.v1, 0.5f);
            Vertex other0 = edge0.OtherVertex;
            Vertex other1 = edge1.OtherVertex;

            Face face00 = new Face(edge0.v0, mid, other0);
            Face face01 = new Face(mid, edge0.v1, other0);
            Face face10 = new Face(edge1.v0, mid, other1);
            Face face11 = new Face(mid, edge1.v1, other1);

            // face00 touches the outside only along its edge from other0 to edge0.v0. That edge
            // comes before edge0 in the old face, so its neighbour is edge0.PrevBorderFace.
            face00.SetBorders(face11, face01, edge0.PrevBorderFace);
            face01.SetBorders(face10, face00, edge0.NextBorderFace);
            face10.SetBorders(face11, face01, edge1.PrevBorderFace);
            face11.SetBorders(face10, face00, edge1.NextBorderFace);

            DelFace(edge0.face);
            DelFace(edge1.face);

            AddVertex(mid);
            AddFace(face00);
            AddFace(face01);
            AddFace(face10);
            AddFace(face11);
        }

        /// <summary>
        /// Splits face into three triangles that meet at a new interior vertex, with barycentric
        /// weights u for v0, v for v1 and 1-u-v for v2: u = v = 1/3 gives the centroid. Each new
        /// face keeps one original edge, so it takes the old neighbour across that edge, in slot
        /// order b0, b1, b2.
        /// </summary>
        public void AddVertex(Face face, float u, float v)
        {
            Vertex vert = new Vertex(face, u, v);

            Face face0 = new Face(face.v0, face.v1, vert);
            Face face1 = new Face(face.v1, face.v2, vert);
            Face face2 = new Face(face.v2, face.v0, vert);

            face0.SetBorders(face1, face2, face.GetBorderFace(0));
            face1.SetBorders(face0, face2, face.GetBorderFace(1));
            face2.SetBorders(face0, face1, face.GetBorderFace(2));

            DelFace(face);
            AddFace(face0);
            AddFace(face1);
            AddFace(face2);
            AddVertex(vert);
        }

        /// <summary>
        /// Swaps the shared edge of two faces for the other diagonal of their quad. For face0
        /// (A,B,C) and face1 (B,A,D) with edge A→B, the corners are q0=C, q1=A, q2=D, q3=B, and the
        /// new faces are (A,D,C) and (B,C,D), which share C-D. No convexity or angle test is made.
        /// </summary>
        public void TurnEdge(Edge edge)
        {
            Edge edge0 = edge;
            Edge edge1 = edge.MatchingEdge;

            Face face0 = edge0.face;
            Face face1 = edge1.face;

            Vertex other0 = edge0.OtherVertex;
            Vertex other1 = edge1.OtherVertex;

            Vertex q0 = other0;
            Vertex q1 = edge0.v0;
            Vertex q2 = other1;
            Vertex q3 = edge1.v0;

            Face newFace0 = new Face(q1, q2, q0);
            Face newFace1 = new Face(q3, q0, q2);

            newFace0.SetBorders(newFace1, edge0.PrevBorderFace, edge1.NextBorderFace);
            newFace1.SetBorders(newFace0, edge1.PrevBorderFace, edge0.NextBorderFace);

            DelFace(face0);
            DelFace(face1);
            AddFace(newFace0);
            AddFace(newFace1);
        }

        /// <summary>
        /// Turns the edge in the same way as TurnEdge, but refuses when two quad corners coincide
        /// or the quad is not convex along the averaged normal. It rewrites the two existing Face
        /// objects in place, so their list nodes, ids and UVs are kept, and marks them with flags
        /// 1. Unless ignoreAngles is set, the turn must lower the summed AngleRangeRatio without
        /// widening the gap between the two faces. Returns true when the turn was applied.
        /// </summary>
        public bool AttemptEdgeTurn(Edge edge, bool ignoreAngles = false)
        {
            Edge edge0 = edge;
            Edge edge1 = edge.MatchingEdge;

            Face face0 = edge0.face;
            Face face1 = edge1.face;

            Vertex other0 = edge0.OtherVertex;
            Vertex other1 = edge1.OtherVertex;

            // The two face normals are summed and normalised to give the average.
            Vector3 normal0 = edge0.face.FaceNormal;
            Vector3 normal1 = edge1.face.FaceNormal;
            Vector3 normalSum = normal0 + normal1;
            Vector3 avgNormal = normalSum.normalized;

            Vertex q0 = other0;
            Vertex q1 = edge0.v0;
            Vertex q2 = other1;
            Vertex q3 = edge1.v0;

            bool valid = true;

            if (q0 == q1)
                valid = false;
            else
            if (q0 == q2)
                valid = false;
            else
            if (q0 == q3)
                valid = false;
            else
            if (q1 == q2)
                valid = false;
            else
            if (q1 == q3)
                valid = false;
            else
            if (q2 == q3)
                valid = false;

            if (valid && MathUtils.IsConvexQuad(q0.position, q1.position, q2.position, q3.position, avgNormal))
            {
                // The six old neighbours and the two faces themselves. Relinking these eight
                // pairwise afterwards updates both the new faces and the outer faces that pointed
                // at them.
                Face[] borders = new Face[8];
                borders[0] = face0.GetBorderFace(0);
                borders[1] = face0.GetBorderFace(1);
                borders[2] = face0.GetBorderFace(2);
                borders[3] = face1.GetBorderFace(0);
                borders[4] = face1.GetBorderFace(1);
                borders[5] = face1.GetBorderFace(2);
                borders[6] = face0;
                borders[7] = face1;

                // These faces are built only to score the proposed layout. On success, the
                // existing faces take their corner order, and these objects are not added to the
                // mesh.
                Face newFace0 = new Face(q1, q2, q0);
                Face newFace1 = new Face(q3, q0, q2);

                bool apply = false;

                if (ignoreAngles)
                {
                    apply = true;
                }
                else
                if (newFace0.AngleRangeRatio + newFace1.AngleRangeRatio < face0.AngleRangeRatio + face1.AngleRangeRatio &&
                    Mathf.Abs(newFace0.AngleRangeRatio - newFace1.AngleRangeRatio) <= Mathf.Abs(face0.AngleRangeRatio - face1.AngleRangeRatio))
                {
                    apply = true;
                }

                if (apply)
                {
                    face0.v0 = q1;
                    face0.v1 = q2;
                    face0.v2 = q0;

                    face1.v0 = q3;
                    face1.v1 = q0;
                    face1.v2 = q2;

                    face0.flags = 1;
                    face1.flags = 1;

                    for (int i = 0; i < 8; ++i)
                    {
                        // SetBorder(Face) ignores itself and sets a slot only for a shared edge,
                        // so trying all 64 pairs links exactly the faces that meet.
                        for (int j = 0; j < 8; ++j)
                            borders[i].SetBorder(borders[j]);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Emits every face with its corners in reverse order (p2, p1, p0) and with negated
        /// normals, so the surface faces inward. Each face starts its own primitive with three
        /// fresh vertices, and no vertices are shared between faces. uv2 holds one random value
        /// repeated on all three corners, so each triangle gets its own constant value.
        /// </summary>
        public void GenerateInvertMeshKeepNormals(Transform parent, Material material, bool addCollisions, bool smooth, int subMeshVertLimit = 65500)
        {
            MeshBuilder builder = new MeshBuilder(parent, material, addCollisions, subMeshVertLimit);
            builder.m_Append = "inv";
            builder.m_ReceiveShadows = false;
            builder.m_CastShadows = false;

            for (Face iter = m_Faces.Root; iter != null; iter = iter.Next)
            {
                builder.StartNewPrimative();

                Vertex v0 = iter.v0;
                Vertex v1 = iter.v1;
                Vertex v2 = iter.v2;

                Vector3 n0 = -v0.normal;
                Vector3 n1 = -v1.normal;
                Vector3 n2 = -v2.normal;

                Vector3 p0 = v0.position;
                Vector3 p1 = v1.position;
                Vector3 p2 = v2.position;

                Vector2 uv = iter.faceUV;
                float rand = UnityEngine.Random.value;
                Vector2 uv2 = new Vector2(rand, rand);

                if (smooth)
                {
                    builder.AddVertex(p2, n2, uv, uv2);
                    builder.AddVertex(p1, n1, uv, uv2);
                    builder.AddVertex(p0, n0, uv, uv2);
                }
                else
                {
                    Vector3 faceNormal = -iter.FaceNormal;
                    builder.AddVertex(p2, faceNormal, uv, uv2);
                    builder.AddVertex(p1, faceNormal, uv, uv2);
                    builder.AddVertex(p0, faceNormal, uv, uv2);
                }

                builder.AddTriangleIndcies(0, 1, 2);
            }

            builder.Finish();
        }

        /// <summary>
        /// Sets up a builder with shadow settings taken from withShadows and delegates to the
        /// overload that takes a builder.
        /// </summary>
        public void GenerateMesh(Transform parent, Material material, bool addCollisions, bool smooth, int subMeshVertLimit = 65500, bool withShadows = true)
        {
            MeshBuilder builder = new MeshBuilder(parent, material, addCollisions, subMeshVertLimit);
            builder.m_ReceiveShadows = withShadows;
            builder.m_CastShadows = withShadows;
            GenerateMesh(builder, smooth);
        }

        /// <summary>
        /// Same as the inverted version, but with the original winding and normals. With smooth
        /// set, each corner uses its vertex normal; otherwise all three corners use the face
        /// normal. Every corner takes the face's faceUV, and the vertex uv field is not used here.
        /// </summary>
        public void GenerateMesh(MeshBuilder builder, bool smooth)
        {
            for (Face iter = m_Faces.Root; iter != null; iter = iter.Next)
            {
                builder.StartNewPrimative();

                Vertex v0 = iter.v0;
                Vertex v1 = iter.v1;
                Vertex v2 = iter.v2;

                Vector3 n0 = v0.normal;
                Vector3 n1 = v1.normal;
                Vector3 n2 = v2.normal;

                Vector3 p0 = v0.position;
                Vector3 p1 = v1.position;
                Vector3 p2 = v2.position;

                Vector2 uv = iter.faceUV;
                float rand = UnityEngine.Random.value;
                Vector2 uv2 = new Vector2(rand, rand);

                if (smooth)
                {
                    builder.AddVertex(p0, n0, uv, uv2);
                    builder.AddVertex(p1, n1, uv, uv2);
                    builder.AddVertex(p2, n2, uv, uv2);
                }
                else
                {
                    Vector3 faceNormal = iter.FaceNormal;
                    builder.AddVertex(p0, faceNormal, uv, uv2);
                    builder.AddVertex(p1, faceNormal, uv, uv2);
                    builder.AddVertex(p2, faceNormal, uv, uv2);
                }

                builder.AddTriangleIndcies(0, 1, 2);
            }

            builder.Finish();
        }

        /// <summary>
        /// One entry per shared edge, as built by RebuildEdges. edge0 is the first directed edge
        /// found, and edge1 is its opposite-direction partner, present only when count is 2. Length
        /// and LengthSquared read edge0 alone, so they also work for an unpaired edge.
        /// </summary>
        public class EdgeHolder : DListNode<EdgeHolder>
        {
            // primary data

            public Edge edge0;
            public Edge edge1;
            public int count;

            public int flag;

            // evaluated

            public float Length
            {
                get
                {
                    return edge0.Length;
                }
            }

            public float LengthSquared
            {
                get
                {
                    return edge0.LengthSquared;
                }
            }

            /// <summary>
            /// False for an unpaired holder, because edge1 keeps null vertices. It is also false
            /// once either endpoint has the negative id that RemoveShortEdges gives collapsed
            /// vertices.
            /// </summary>
            public bool ValidVerts
            {
                get
                {
                    if (count <= 0)
                        return false;

                    if (edge0.ValidVerts == false || edge1.ValidVerts == false)
                        return false;

                    return true;
                }
            }

            public bool IsOpen
            {
                get
                {
                    return count == 1;
                }
            }

            public Face f0
            {
                get
                {
                    return edge0.face;
                }
            }

            public Face f1	
            {
                get
                {
                    return edge1.face;
                }
            }

            public override string ToString()
            {
                return edge0.ToString() + " - " + edge1.ToString();
            }

            /// <summary>
            /// True when both edges are valid and run opposite ways over the same two vertices.
            /// </summary>
            public bool IsComplete
            {
                get
                {
                    if (edge0.Valid && edge1.Valid)
                    {
                        if (edge0.v0 == edge1.v1)
                        {
                            if (edge0.v1 == edge1.v0)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Edge is a struct, so the copy gets its own Edge values, though they still refer to
            /// the same Face and Vertex objects.
            /// </summary>
            public EdgeHolder Clone()
            {
                EdgeHolder result = new EdgeHolder();
                result.edge0 = edge0;
                result.edge1 = edge1;
                result.count = count;
                result.flag = flag;
                return result;
            }

            /// <summary>
            /// Links the two faces to each other across this edge, only when the pair is complete.
            /// </summary>
            public void ResetBorders()
            {
                if (IsComplete)
                {
                    f0.SetBorder(f1);
                    f1.SetBorder(f0);
                }
            }
        }

        /// <summary>
        /// A list node that carries a Face reference, used for per-vertex face lists and flood
        /// queues without touching the face's own links in m_Faces.
        /// </summary>
        public class FaceRef : DListNode<FaceRef>
        {
            public Face face;
            public int flags;

            public FaceRef()
            {
            }

            public FaceRef(Face f)
            {
                face = f;
                flags = 0;
            }
        }

        /// <summary>
        /// Base type for objects that Face.GetUtility attaches to a face.
        /// </summary>
        public abstract class UtilityInfo
        {  }

        /// <summary>
        /// A triangle wound v0→v1→v2. b0 is the neighbour across v0-v1, b1 across v1-v2, and b2
        /// across v2-v0. id equals the face's list position only after Reindex. flags and job are
        /// scratch fields that several passes overwrite.
        /// </summary>
        [CodeStandardsIgnore]
        public class Face : DListNode<Face>
        {
            // primary data

            public int id;
            public Vector2 faceUV;
            public int idUV;
            public int flags;
            
            public int job;

            public Vertex v0;
            public Vertex v1;
            public Vertex v2;

            private Face b0;
            private Face b1;
            private Face b2;

            // sort/stage data

            UtilityInfo utility;
            /// <summary>
            /// Computed from the current positions on every read, so moving a vertex changes it at
            /// once.
            /// </summary>
            public Vector3 FaceNormal
            {
                get
                {
                    return MathUtils.TriangleNormal(v0.position, v1.position, v2.position);
                }
            }

            public Vector3 Centre
            {
                get
                {
                    // The centroid, the average of the three corners.
                    return (v0.position + v1.position + v2.position) * 0.333333333f;
                }
            }

            public float AngleRangeDegs
            {
                get
                {
                    return MathUtils.AngleRangeRads(v0.position, v1.position, v2.position) * Mathf.Rad2Deg;
                }
            }

            public float AngleRange
            {
                get
                {
                    return MathUtils.AngleRangeRads(v0.position, v1.position, v2.position);
                }
            }

            /// <summary>
            /// Scales AngleRange by 1/PI, so a range of PI radians, or 180 degrees, gives 1.
            /// </summary>
            public float AngleRangeRatio
            {
                get
                {
                    return MathUtils.AngleRangeRads(v0.position, v1.position, v2.position) / Mathf.PI;
                }
            }

            public float Flatness
            {
                get
                {
                    return MathUtils.FlatnessScore(v0.position, v1.position, v2.position);
                }
            }

            public float FlatnessSquared
            {
                get
                {
                    // FlatnessScore is computed once and squared, rather than read through
                    // Flatness twice.
                    float temp = MathUtils.FlatnessScore(v0.position, v1.position, v2.position);
                    return temp*temp;
                }
            }

            public float Area
            {
                get
                {
                    return MathUtils.TriangleArea(v0.position, v1.position, v2.position);
                }
            }

            public float ShortestEdgeLen
            {
                get
                {
                    return MathUtils.ShortestEdgeLength(v0.position, v1.position, v2.position);
                }
            }

            public Face()
            {
            }

            public Face(Vertex v0, Vertex v1, Vertex v2)
            {
                this.v0 = v0;
                this.v1 = v1;
                this.v2 = v2;
            }

            public Face(Vertex v0, Vertex v1, Vertex v2, Vector2 uv)
            {
                this.v0 = v0;
                this.v1 = v1;
                this.v2 = v2;
                this.faceUV = uv;
            }

            public Face(Vertex v0, Vertex v1, Vertex v2, Vector2 uv, int uvid)
            {
                this.v0 = v0;
                this.v1 = v1;
                this.v2 = v2;
                this.faceUV = uv;
                this.idUV = uvid;
            }

            public Face(Vertex v0, Vertex v1, Vertex v2, Vector2 uv, int uvid, int flags)
            {
                this.v0 = v0;
                this.v1 = v1;
                this.v2 = v2;
                this.faceUV = uv;
                this.idUV = uvid;
                this.flags = flags;
            }

            public void Init(Vertex v0, Vertex v1, Vertex v2)
            {
                this.v0 = v0;
                this.v1 = v1;
                this.v2 = v2;
            }

            public bool LineIntersect(Vector3 rayStart, Vector3 rayEnd, ref Vector3 result)
            {
                return MathUtils.TriangleIntersection(rayStart, rayEnd, v0.position, v1.position, v2.position, ref result);
            }

            public override string ToString()
            {
                return id.ToString() +" : "+ v0.id + " , " + v1.id + " , " + v2.id;
            }

            /// <summary>
            /// Holds one utility object per face. When the stored object is not of the requested
            /// type, it is discarded and replaced by a new instance, so asking for two different
            /// types in turn loses the first one's data.
            /// </summary>
            public UtilityType GetUtility<UtilityType>() where UtilityType : SMesh.UtilityInfo, new()
            {
                if (utility as UtilityType == null )
                {
                    utility = null;
                }

                if (utility == null)
                {
                    utility = new UtilityType();
                }

                return utility as UtilityType;
            }

            /// <summary>
            /// u weights v0, v weights v1, and the rest goes to v2: u = 0.2 and v = 0.3 give w =
            /// 0.5.
            /// </summary>
            public Vector3 PosFromBarycentric(float u, float v)
            {
                float w = (1.0f - (u + v));
                return v0.position * u + v1.position * v + v2.position * w;
            }

            public Vector2 UVFromBarycentric(float u, float v)
            {
                float w = (1.0f - (u + v));
                return v0.uv * u + v1.uv * v + v2.uv * w;
            }

            public Vector3 NormalFromBarycentric(float u, float v)
            {
                float w = (1.0f - (u + v));
                // The blended normal is normalised because a weighted sum of unit vectors is
                // usually shorter than unit length.
                Vector3 x = (v0.normal * u + v1.normal * v + v2.normal * w).normalized;
                return x;
            }

            /// <summary>
            /// Returns the neighbour across edge 0, 1 or 2. A missing neighbour or any other index
            /// gives null.
            /// </summary>
            public Face GetBorderFace(int borderID)
            {
                if (borderID == 0)
                    return b0;

                if (borderID == 1)
                    return b1;

                if (borderID == 2)
                    return b2;

                return null;
            }

            /// <summary>
            /// Unit vector from the centroid toward the midpoint of the given edge, or zero for an
            /// index outside 0..2.
            /// </summary>
            public Vector3 GetBorderDir(int borderID)
            {
                if (borderID == 0)
                    return ((v0.position + v1.position) * 0.5f - Centre).normalized;

                if (borderID == 1)
                    return ((v1.position + v2.position) * 0.5f - Centre).normalized;

                if (borderID == 2)
                    return ((v2.position + v0.position) * 0.5f - Centre).normalized;

                return VectorUtils.zero3;
            }

            /// <summary>
            /// Assigns face as the neighbour across the edge tv0-tv1, given in either order. A pair
            /// that is not an edge of this face changes nothing.
            /// </summary>
            public void SetBorder(Vertex tv0, Vertex tv1, Face face)
            {
                if (tv0 == v0 && tv1 == v1)
                {
                    b0 = face;
                    return;
                }
                else
                if (tv0 == v1 && tv1 == v0)
                {
                    b0 = face;
                    return;
                }
                else
                if (tv0 == v1 && tv1 == v2)
                {
                    b1 = face;
                    return;
                }
                else
                if (tv0 == v2 && tv1 == v1)
                {
                    b1 = face;
                    return;
                }
                else
                if (tv0 == v2 && tv1 == v0)
                {
                    b2 = face;
                    return;
                }
                else
                if (tv0 == v0 && tv1 == v2)
                {
                    b2 = face;
                    return;
                }
            }

            /// <summary>
            /// Stores face as the neighbour across every edge of this face that face also contains,
            /// and returns how many were found. A normal neighbour gives 1, a face with the same
            /// three vertices gives 3, and the face itself gives 0.
            /// </summary>
            public int SetBorder(Face face)
            {
                int rval = 0;

                if (face != this)
                {
                    if (face.ContainsEdge(v0, v1))
                    {
                        b0 = face;
                        ++rval;
                    }

                    if (face.ContainsEdge(v1, v2))
                    {
                        b1 = face;
                        ++rval;
                    }

                    if (face.ContainsEdge(v2, v0))
                    {
                        b2 = face;
                        ++rval;
                    }
                }
                return rval;
            }

            public void SetBorders(Face f0, Face f1, Face f2)
            {
                SetBorder(f0);
                SetBorder(f1);
                SetBorder(f2);
            }

            public bool ContainsVertex(Vertex v)
            {
                if (v == v0)
                    return true;

                if (v == v1)
                    return true;

                if (v == v2)
                    return true;

                return false;
            }

            /// <summary>
            /// True when tv0 and tv1, in either order, are the two ends of one of this face's
            /// edges.
            /// </summary>
            public bool ContainsEdge(Vertex tv0, Vertex tv1)
            {
                if (tv0 == v0 && tv1 == v1)
                    return true;

                if (tv0 == v1 && tv1 == v0)
                    return true;

                if (tv0 == v1 && tv1 == v2)
                    return true;

                if (tv0 == v2 && tv1 == v1)
                    return true;

                if (tv0 == v2 && tv1 == v0)
                    return true;

                if (tv0 == v0 && tv1 == v2)
                    return true;

                return false;
            }

            /// <summary>
            /// Returns which edge (0..2) the pair forms and reorders tv0 and tv1 to follow this
            /// face's winding. For face (a,b,c), passing (c,b) swaps the pair to (b,c) and returns
            /// 1. Returns -1 and leaves the pair alone when it is not an edge of this face.
            /// </summary>
            public int ValidateEdgeData(ref Vertex tv0, ref Vertex tv1)
            {
                if (tv0 == v0 && tv1 == v1)
                    return 0;

                if (tv0 == v1 && tv1 == v0)
                {
                    Vertex temp = tv0;
                    tv0 = tv1;
                    tv1 = temp;
                    return 0;
                }

                if (tv0 == v1 && tv1 == v2)
                    return 1;

                if (tv0 == v2 && tv1 == v1)
                {
                    Vertex temp = tv0;
                    tv0 = tv1;
                    tv1 = temp;
                    return 1;
                }

                if (tv0 == v2 && tv1 == v0)
                    return 2;

                if (tv0 == v0 && tv1 == v2)
                {
                    Vertex temp = tv0;
                    tv0 = tv1;
                    tv1 = temp;
                    return 2;
                }

                return -1;
            }

            /// <summary>
            /// Returns the corner not on the edge. An edge from another face is read only by its
            /// EdgeID.
            /// </summary>
            public Vertex OtherVertex(Edge edge)
            {
                if (edge.EdgeID == 0)
                    return v2;

                if (edge.EdgeID == 1)
                    return v0;

                if (edge.EdgeID == 2)
                    return v1;

                return null;
            }

            /// <summary>
            /// Neighbour across the edge that ends where the given edge starts. For edge 0 (v0→v1)
            /// that is edge 2 (v2→v0), so the result is b2.
            /// </summary>
            public Face PrevBorderFace(Edge edge)
            {
                if (edge.EdgeID == 0)
                    return b2;

                if (edge.EdgeID == 1)
                    return b0;

                if (edge.EdgeID == 2)
                    return b1;

                return null;
            }

            /// <summary>
            /// Neighbour across the edge that starts where the given edge ends: for edge 0 that is
            /// b1.
            /// </summary>
            public Face NextBorderFace(Edge edge)
            {
                if (edge.EdgeID == 0)
                    return b1;

                if (edge.EdgeID == 1)
                    return b2;

                if (edge.EdgeID == 2)
                    return b0;

                return null;
            }

            /// <summary>
            /// Same lookup as GetBorderFace.
            /// </summary>
            public Face Border(int id)
            {
                if (id == 0)
                    return b0;

                if (id == 1)
                    return b1;

                if (id == 2)
                    return b2;

                return null;
            }

            public Vertex GetVertex(int id)
            {
                if (id == 0)
                    return v0;

                if (id == 1)
                    return v1;

                if (id == 2)
                    return v2;

                return null;
            }

            /// <summary>
            /// Returns whichever vertex of the pair comes first in this face's winding, or null
            /// when the pair is not an edge.
            /// </summary>
            public Vertex GetEdgeStartVertex(Vertex tv0, Vertex tv1)
            {
                if (tv0 == v0 && tv1 == v1)
                    return tv0;

                if (tv0 == v1 && tv1 == v0)
                    return tv1;

                if (tv0 == v1 && tv1 == v2)
                    return tv0;

                if (tv0 == v2 && tv1 == v1)
                    return tv1;

                if (tv0 == v2 && tv1 == v0)
                    return tv0;

                if (tv0 == v0 && tv1 == v2)
                    return tv1;

                return null;
            }

            /// <summary>
            /// Returns whichever vertex of the pair comes second in this face's winding, or null
            /// when the pair is not an edge.
            /// </summary>
            public Vertex GetEdgeEndVertex(Vertex tv0, Vertex tv1)
            {
                if (tv0 == v0 && tv1 == v1)
                    return tv1;

                if (tv0 == v1 && tv1 == v0)
                    return tv0;

                if (tv0 == v1 && tv1 == v2)
                    return tv1;

                if (tv0 == v2 && tv1 == v1)
                    return tv0;

                if (tv0 == v2 && tv1 == v0)
                    return tv1;

                if (tv0 == v0 && tv1 == v2)
                    return tv0;

                return null;
            }

            /// <summary>
            /// Edge index for the pair in either order, or -1 when the pair is not an edge.
            /// </summary>
            public int GetEdgeID(Vertex tv0, Vertex tv1)
            {
                if (tv0 == v0 && tv1 == v1)
                    return 0;

                if (tv0 == v1 && tv1 == v0)
                    return 0;

                if (tv0 == v1 && tv1 == v2)
                    return 1;

                if (tv0 == v2 && tv1 == v1)
                    return 1;

                if (tv0 == v2 && tv1 == v0)
                    return 2;

                if (tv0 == v0 && tv1 == v2)
                    return 2;

                return -1;
            }

            /// <summary>
            /// Replaces only the first corner equal to oldVert. If newVert is already a corner, the
            /// face ends up with a repeated vertex, which the collapse passes leave for
            /// RemoveDegenerateFaces.
            /// </summary>
            public void ReplaceVertex(Vertex oldVert, Vertex newVert)
            {
                if (v0 == oldVert)
                    v0 = newVert;
                else
                if (v1 == oldVert)
                    v1 = newVert;
                else
                if (v2 == oldVert)
                    v2 = newVert;
            }

            /// <summary>
            /// Any index outside 0..2 gives an invalid edge with null vertices.
            /// </summary>
            public Edge GetEdge(int index)
            {
                if (index == 0)
                {
                    return new Edge(v0, v1, this);
                }

                if (index == 1)
                {
                    return new Edge(v1, v2, this);
                }

                if (index == 2)
                {
                    return new Edge(v2, v0, this);
                }

                return new Edge(null, null, null);
            }

            /// <summary>
            /// The constructor orients the pair to this face's winding, or makes the edge invalid
            /// if the pair is not an edge of this face.
            /// </summary>
            public Edge GetEdge(Vertex tv0, Vertex tv1)
            {
                return new Edge(tv0, tv1, this);
            }

            /// <summary>
            /// The edge that starts at v in winding order, or an invalid edge when v is not a
            /// corner.
            /// </summary>
            public Edge NextEdge(Vertex v)
            {
                if (v == v0)
                {
                    return new Edge(v0, v1, this);
                }

                if (v == v1)
                {
                    return new Edge(v1, v2, this);
                }

                if (v == v2)
                {
                    return new Edge(v2, v0, this);
                }

                return new Edge(null, null, null);
            }

            /// <summary>
            /// The edge that ends at v in winding order, or an invalid edge when v is not a corner.
            /// </summary>
            public Edge PrevEdge(Vertex v)
            {
                if (v == v0)
                {
                    return new Edge(v2, v0, this);
                }

                if (v == v1)
                {
                    return new Edge(v0, v1, this);
                }

                if (v == v2)
                {
                    return new Edge(v1, v2, this);
                }

                return new Edge(null, null, null);
            }

            /// <summary>
            /// Finds the edge by comparing border with the stored neighbour links, not by vertices.
            /// Passing null matches the first empty slot, and a face that is not a neighbour gives
            /// an invalid edge.
            /// </summary>
            public Edge GetSharedEdge(Face border)
            {
                if (border == b0)
                {
                    return new Edge(v0, v1, this);
                }

                if (border == b1)
                {
                    return new Edge(v1, v2, this);
                }

                if (border == b2)
                {
                    return new Edge(v2, v0, this);
                }

                return new Edge(null, null, null);
            }

            /// <summary>
            /// The same vertex pair on the neighbour face. The constructor orients it to the
            /// neighbour's winding, and the result is invalid when there is no neighbour or it does
            /// not contain the pair.
            /// </summary>
            public Edge GetBorderEdge(int id)
            {
                Edge thisEdge = GetEdge(id);
                Face borderFace = null;
                if (thisEdge.EdgeID != -1)
                {
                    borderFace = GetBorderFace(thisEdge.EdgeID);
                }
                return new Edge(thisEdge.v0, thisEdge.v1, borderFace);
            }

            public Edge GetBorderEdge(Vertex tv0, Vertex tv1)
            {
                int edgeID = GetEdgeID(tv0, tv1);
                Face borderFace = null;
                if (edgeID != -1)
                {
                    borderFace = GetBorderFace(edgeID);
                }
                return new Edge(tv0, tv1, borderFace);
            }

            /// <summary>
            /// Passes the pair reversed, but the constructor orients it to the neighbour's winding
            /// anyway.
            /// </summary>
            public Edge GetBorderEdge(Edge edge)
            {
                int edgeID = edge.EdgeID;
                Face borderFace = null;
                if (edgeID != -1)
                {
                    borderFace = GetBorderFace(edgeID);
                }
                return new Edge(edge.v1, edge.v0, borderFace);
            }

            /// <summary>
            /// On ties the later edge wins: with all three lengths equal, the result is edge 2 (v2,
            /// v0).
            /// </summary>
            public Edge LongestEdge()
            {
                float e0 = (v0.position - v1.position).sqrMagnitude;
                float e1 = (v1.position - v2.position).sqrMagnitude;
                float e2 = (v2.position - v0.position).sqrMagnitude;

                if (e0 > e1)
                {
                    if (e0 > e2)
                        return new Edge(v0, v1, this);
                    else
                        return new Edge(v2, v0, this);
                }
                else
                {
                    if (e1 > e2)
                        return new Edge(v1, v2, this);
                    else
                        return new Edge(v2, v0, this);
                }
            }

            /// <summary>
            /// On ties the later edge wins: with all three lengths equal, the result is edge 2 (v2,
            /// v0).
            /// </summary>
            public Edge ShortestEdge()
            {
                float e0 = (v0.position - v1.position).sqrMagnitude;
                float e1 = (v1.position - v2.position).sqrMagnitude;
                float e2 = (v2.position - v0.position).sqrMagnitude;

                if (e0 < e1)
                {
                    if (e0 < e2)
                        return new Edge(v0, v1, this);
                    else
                        return new Edge(v2, v0, this);
                }
                else
                {
                    if (e1 < e2)
                        return new Edge(v1, v2, this);
                    else
                        return new Edge(v2, v0, this);
                }
            }

            /// <summary>
            /// Steps through the edges in the cycle 0→1→2→0. An invalid edge is returned unchanged.
            /// </summary>
            public Edge NextEdge(Edge curr)
            {
                if (curr.Valid)
                {
                    if (curr.EdgeID == 0)
                    {
                        return new Edge(v1, v2, this);
                    }

                    if (curr.EdgeID == 1)
                    {
                        return new Edge(v2, v0, this);
                    }

                    if (curr.EdgeID == 2)
                    {
                        return new Edge(v0, v1, this);
                    }
                }

                return curr;
            }

            /// <summary>
            /// Steps backwards through the edges in the cycle 0→2→1→0. An invalid edge is returned
            /// unchanged.
            /// </summary>
            public Edge PrevEdge(Edge curr)
            {
                if (curr.Valid)
                {
                    if (curr.EdgeID == 0)
                    {
                        return new Edge(v2, v0, this);
                    }

                    if (curr.EdgeID == 1)
                    {
                        return new Edge(v0, v1, this);
                    }

                    if (curr.EdgeID == 2)
                    {
                        return new Edge(v1, v2, this);
                    }
                }

                return curr;
            }
        }

        /// <summary>
        /// A mesh corner. id equals the vertex's list position after Reindex, and RemoveShortEdges
        /// sets it negative on vertices it collapses. flags is shared scratch state: a UV bitmask
        /// in some methods and a visit mark or group number in others. info is set by
        /// RebuildVertexInfo.
        /// </summary>
        [CodeStandardsIgnore]
        public class Vertex : DListNode<Vertex>
        {
            // primary data

            public Vector3 position;
            public Vector3 normal;
            public Vector2 uv;
            public int id;
            public int flags;

            // sort/stage data

            public VertexInfo info;

            public Vertex()
            {
            }

            /// <summary>
            /// Copies data fields, including id and flags, but not info.
            /// </summary>
            public Vertex(Vertex vert)
            {
                position = vert.position;
                normal = vert.normal;
                uv = vert.uv;
                id = vert.id;
                flags = vert.flags;
            }

            public Vertex(Vector3 pos)
            {
                position = pos;
            }

            public Vertex(Vector3 pos, Vector2 uv)
            {
                position = pos;
                this.uv = uv;
            }

            public Vertex(Vector3 pos, Vector3 norm)
            {
                position = pos;
                normal = norm;
            }

            public Vertex(Vector3 pos, Vector3 norm, Vector2 uv)
            {
                position = pos;
                normal = norm;
                this.uv = uv;
            }

            /// <summary>
            /// Position and uv are interpolated linearly, and the normal with Slerp so it stays
            /// close to unit length. flags keeps every bit set on either end.
            /// </summary>
            public Vertex(Vertex st, Vertex ed, float t)
            {
                position = Vector3.Lerp(st.position, ed.position, t);
                normal = Vector3.Slerp(st.normal, ed.normal, t);
                uv = Vector2.Lerp(st.uv, ed.uv, t);
                flags = st.flags | ed.flags;
            }

            /// <summary>
            /// Barycentric blend of three vertices with weights u, v and 1-u-v. flags combines the
            /// bits of all three.
            /// </summary>
            public Vertex(Vertex v0, Vertex v1, Vertex v2, float u, float v)
            {
                float w = (1.0f - (u + v));
                position = v0.position * u + v1.position * v + v2.position * w;
                normal = (v0.normal * u + v1.normal * v + v2.normal * w).normalized;
                uv = v0.uv * u + v1.uv * v + v2.uv * w;
                flags = v0.flags | v1.flags | v2.flags;
            }

            /// <summary>
            /// Same barycentric blend as the constructor above, but taking the corners from face.
            /// flags stays 0 here.
            /// </summary>
            public Vertex(Face face, float u, float v)
            {
                float w = (1.0f - (u + v));
                Vertex v0 = face.v0;
                Vertex v1 = face.v1;
                Vertex v2 = face.v2;

                position = v0.position * u + v1.position * v + v2.position * w;
                normal = (v0.normal * u + v1.normal * v + v2.normal * w).normalized;
                uv = v0.uv * u + v1.uv * v + v2.uv * w;
            }

            public override string ToString()
            {
                return id.ToString() + " : " + position.ToString();
            }

            /// <summary>
            /// Tests bit number slot in flags: slot 2 tests the value 4.
            /// </summary>
            public bool IsFlagSet(int slot)
            {
                int mask = 1 << slot;
                return (flags & mask) > 0 ? true : false;
            }

            public void SetAsBlend(Vertex st, Vertex ed, float t)
            {
                position = Vector3.Lerp(st.position, ed.position, t);
                normal = Vector3.Slerp(st.normal, ed.normal, t);
                uv = Vector2.Lerp(st.uv, ed.uv, t);
                flags = st.flags | ed.flags;
            }

            /// <summary>
            /// Replaces this vertex's info with the union of both face lists, with duplicates
            /// removed by a HashSet and the two ignored faces left out. The new array follows
            /// HashSet order. Nothing happens when either vertex lacks info, and the faces
            /// themselves are not rewired here.
            /// </summary>
            public void CombineInfo(Vertex source, Face ignore0, Face ignore1)
            {
                if (info != null && source.info != null)
                {
                    int faceCount0 = info.m_Faces.Length;
                    int faceCount1 = source.info.m_Faces.Length;

                    HashSet<Face> faces = new HashSet<Face>();

                    for (int i = 0; i < faceCount0; ++i)
                    {
                        Face face = info.m_Faces[i];
                        if (face != ignore0 && face != ignore1 )
                            faces.Add(face);
                    }

                    for (int i = 0; i < faceCount1; ++i)
                    {
                        Face face = source.info.m_Faces[i];
                        if (face != ignore0 && face != ignore1)
                            faces.Add(face);
                    }

                    VertexInfo newInfo = new VertexInfo();

                    int numFaces = faces.Count;
                    newInfo.m_Faces = new SMesh.Face[numFaces];
                    faces.CopyTo(newInfo.m_Faces);
                    info = newInfo;
                }
            }
        }

        /// <summary>
        /// A directed edge on one face. The constructor reorders the two vertices to the face's
        /// winding and stores which edge (0..2) it is. A pair that is not an edge of the face, or a
        /// null face, gives null members and edgeID -1. The default value new Edge() has a null
        /// face, so Valid is false.
        /// </summary>
        public struct Edge
        {
            // primary data

            private int edgeID;

            public Face face;
            public Vertex v0;
            public Vertex v1;

            public Edge(Vertex v0, Vertex v1, Face face)
            {
                if (face != null)
                {
                    this.v0 = v0;
                    this.v1 = v1;
                    this.face = face;
                    edgeID = face.ValidateEdgeData(ref this.v0, ref this.v1);
                    if (edgeID == -1)
                    {
                        this.v0 = null;
                        this.v1 = null;
                        this.face = null;
                    }
                }
                else
                {
                    this.v0 = null;
                    this.v1 = null;
                    this.face = null;
                    this.edgeID = -1;
                }
            }

            // evaluated

            public bool Valid
            {
                get
                {
                    if (edgeID < 0)
                        return false;

                    if (face == null)
                        return false;

                    return true;
                }
            }

            /// <summary>
            /// False when either vertex is null or carries the negative id that RemoveShortEdges
            /// gives collapsed vertices.
            /// </summary>
            public bool ValidVerts
            {
                get
                {
                    if (v0 == null)
                        return false;

                    if (v1 == null)
                        return false;

                    if (v0.id < 0)
                        return false;

                    if (v1.id < 0)
                        return false;

                    return true;
                }
            }

            public int EdgeID
            {
                get
                {
                    return edgeID;
                }
            }

            /// <summary>
            /// The same edge seen from the neighbouring face, oriented to that face's winding. With
            /// consistent winding its v0 is this edge's v1. It is invalid when there is no
            /// neighbour across this edge.
            /// </summary>
            public Edge MatchingEdge
            {
                get
                {
                    return face.GetBorderEdge(v0, v1);
                }
            }

            public Edge NextEdge
            {
                get
                {
                    return face.NextEdge(this);
                }
            }

            public Edge PrevEdge
            {
                get
                {
                    return face.PrevEdge(this);
                }
            }

            public Face NextBorderFace
            {
                get
                {
                    return face.NextBorderFace(this);
                }
            }

            public Face PrevBorderFace
            {
                get
                {
                    return face.PrevBorderFace(this);
                }
            }
            public Vertex OtherVertex
            {
                get
                {
                    return face.OtherVertex(this);
                }
            }

            public float Length
            {
                get
                {
                    return (v0.position - v1.position).magnitude;
                }
            }

            public float LengthSquared
            {
                get
                {
                    return (v0.position - v1.position).sqrMagnitude;
                }
            }

            /// <summary>
            /// Unit vector from v0 to v1, or zero when both ends are the same vertex.
            /// </summary>
            public Vector3 Direction
            {
                get
                {
                    if (IsDegenerate)
                        return VectorUtils.zero3;

                    return (v1.position - v0.position).normalized;
                }
            }

            public Vector3 StartPosition
            {
                get
                {
                    return v0.position;
                }
            }

            public Vector3 EndPosition
            {
                get
                {
                    return v1.position;
                }
            }

            public bool IsDegenerate
            {
                get
                {
                    return v0 == v1;
                }
            }

            public override string ToString()
            {
                if (Valid)
                    return "f: " + face.id + " (" + edgeID + ") " + v0.id + "->" + v1.id;
                return "invalid";
            }

            /// <summary>
            /// Same two vertices in either direction. The face is not compared.
            /// </summary>
            public bool IsSameEdgeIgnoreDirection(Edge test)
            {
                if (test.v0 == v0 && test.v1 == v1)
                    return true;

                if (test.v1 == v0 && test.v0 == v1)
                    return true;

                return false;
            }

            /// <summary>
            /// True for the partner edge: the same vertices in the opposite direction on a
            /// different face. RebuildEdges uses this to pair holders.
            /// </summary>
            public bool IsMatchingEdge(Edge test)
            {
                if (test.v0 == v1)
                {
                    if (test.v1 == v0)
                    {
                        return test.face != face;
                    }
                }
                return false;
            }

            /// <summary>
            /// Same direction and the same face.
            /// </summary>
            public bool IsSameEdge(Edge test)
            {
                if (test.v0 == v0)
                {
                    if (test.v1 == v1)
                    {
                        return face == test.face;
                    }
                }
                return false;
            }

            /// <summary>
            /// The other end of the edge from v, or null when v is not on it.
            /// </summary>
            public Vertex EndVertex(Vertex v)
            {
                if (v == v0)
                    return v1;

                if (v == v1)
                    return v0;

                return null;
            }
        }

        /// <summary>
        /// Vertex and face lists. Every id-indexed array above is sized from these counts.
        /// </summary>
        private DList<Vertex> m_Verts = new DList<Vertex>();
        private DList<Face> m_Faces = new DList<Face>();

        /// <summary>
        /// Edge list cached by RebuildEdges. It matches the faces only while HasEdgeInfo is set.
        /// </summary>
        private DList<EdgeHolder> m_Edges = new DList<EdgeHolder>();

        /// <summary>
        /// Next id given out by AddVertex. Reindex resets it to the vertex count.
        /// </summary>
        private int m_VertIndex;
        /// <summary>
        /// Bitmask of cache states: 1 valid index, 2 vertex info, 4 edges, 8 closed-manifold
        /// result.
        /// </summary>
        private int m_Flags;

        /// <summary>
        /// Cached answer for IsClosedManifold. It matches the mesh only while bit 8 is set.
        /// </summary>
        private bool m_IsClosedManifold;
    }
}
