/*
 * Builds and applies per-vertex UVs for a MeshPathMapper's child meshes. U is a smoothed path cost
 * from an origin across neighbouring vertices, and V is the direction around that origin.
 * MPBuildData runs as a coroutine: it merges every child mesh into one world-space SMesh, buckets
 * its vertices into cubic sectors, and finds neighbours within a search radius. It then spreads
 * path costs outward from the vertex nearest the origin, smooths them and works out angles.
 * MeshPathMap.Set stores the results, writes them to a streaming-assets file and applies them.
 * MeshPathMapper applies map 0 on start and switches maps through Trigger, which MeshPathTrigger
 * calls on collider entry; it also scrolls the texture offset using SyncController timing.
 */
using Discord;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System;
using System.IO;
using System.Collections;
using UnityEngine;

/// <summary>
/// Holds one stored path map. m_ValsX and m_ValsY are flat across all child meshes, and
/// m_MeshStarts[i] gives the offset of mesh i's first vertex.
/// </summary>
[Serializable]
public class MeshPathMap : ISerializable
{
    [HideInInspector]
    public MeshPathMapper m_Owner;
    [HideInInspector]
    public Vector3 m_OriginPosition;
    /// <summary>
    /// The origin for both distance and angle; when data is read, it is found or created as a child
    /// of the owner under the stored name.
    /// </summary>
    public Transform m_OriginObject;
    
    //Base vals
    public float m_SearchRadius = 1.0f;
    /// <summary>
    /// Applied only when UVs are written, so the stored distances stay unscaled.
    /// </summary>
    public float m_DistanceScale = 0.1f;
    /// <summary>
    /// Multiplies world y before any distance is measured, so it affects the sectors, the neighbour
    /// tests and the hill term.
    /// </summary>
    public float m_HeightScale = 1.0f;
   

    //Path profiles
    public float m_HillEffect = -2.0f;
    /// <summary>
    /// As the angle runs from 0 to pi, V runs from 0 to this value.
    /// </summary>
    public int m_AngleRepeats = 3;
    public int m_SmoothingPasses = 3;

    //Serialised info
    string m_Name;
    private float[] m_ValsX;
    float[] m_ValsY;
    int[] m_MeshStarts;

    /// <summary>
    /// Makes Apply read the file only on its first call; Set also marks the map as loaded.
    /// </summary>
    bool m_Loaded = false;

    public MeshPathMap()
    {
        //NA
    }

    /// <summary>
    /// One method serves both directions, so the order (position, name, X, Y, starts) must stay the
    /// same for both. Reading needs m_Owner set, because it creates the origin child under it.
    /// </summary>
    public void OnSerialize(Serializer serializer)
    {
        if (serializer.IsReading)
        {
            serializer.Var(ref m_OriginPosition);
            serializer.Var(ref m_Name);

            GameObject childObj = ExtendedMonoBehaviour.CheckForOrAddChild(m_Owner.gameObject, m_Name);
            m_OriginObject = childObj.transform;
            m_OriginObject.position = m_OriginPosition;
        }

        if (serializer.IsWriting)
        {
            // When writing, the current origin transform is captured first, so m_OriginObject must
            // be assigned.
            m_OriginPosition = m_OriginObject.position;
            m_Name = m_OriginObject.name;

            serializer.Var(ref m_OriginPosition);
            serializer.Var(ref m_Name);
        }

        serializer.PrimativeArray(ref m_ValsX);
        serializer.PrimativeArray(ref m_ValsY);
        serializer.PrimativeArray(ref m_MeshStarts);
    }

    //Immediately applies the pathing (Whatever is in there)
    public bool Apply()
    {

        //Auto-fill the values if not already loaded
        if(!m_Loaded)
        {
            // If the file is missing, the arrays keep their earlier values and may stay null, in
            // which case Apply returns false.
            LoadData();
            m_Loaded = true;
        }

        //We've got to find the child meshes
        MeshFilter[] targets = m_Owner.GetComponentsInChildren<MeshFilter>();

        //Presize & prefill info
        List<Vector2> uvCache = new List<Vector2>();

        //Match the values
        if(m_MeshStarts != null && targets.Length == m_MeshStarts.Length)
        {
            // Meshes are matched by the order GetComponentsInChildren returns them, which is the
            // same call BuildPathMap used.
            int count = targets.Length;
            for(int i = 0;i < count;i++)
            {
                //Clear the cache
                uvCache.Clear();

                // A skipped mesh keeps its slot in m_MeshStarts, so the later indices stay
                // aligned.
                if(targets[i].sharedMesh == null)
                    continue;

                int vertCount = targets[i].sharedMesh.vertexCount;
                for(int j = 0;j < vertCount;j++)
                {
                    // For example, with a start of 120, vertex 5 reads index 125; a stored X of 40
                    // with m_DistanceScale 0.1 gives U = 4, and V is used as stored.
                    uvCache.Add(new Vector2(m_ValsX[j + m_MeshStarts[i]] * m_DistanceScale, m_ValsY[j + m_MeshStarts[i]]));
                }

                //Assign
                targets[i].sharedMesh.SetUVs(0, uvCache);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Copies the arrays rather than keeping references. valsY is read with valsX's length; both
    /// come from the same vertex count in BuildPathMap.
    /// </summary>
    public void Set(MPBuildData.TargetUV[] meshes, float[] valsX, float[] valsY)
    {
        m_MeshStarts = new int[meshes.Length];
        m_ValsX = new float[valsX.Length];
        m_ValsY = new float[valsY.Length];

        int lim = meshes.Length;
        for(int i = 0;i < lim;i++)
        {
            // Null entries, from filters without a mesh, get start 0.
            m_MeshStarts[i] = meshes[i] != null ? meshes[i].m_FirstVertex : 0;
        }

        lim = valsX.Length;
        for(int i = 0;i < lim;i++)
        {
            m_ValsX[i] = valsX[i];
            m_ValsY[i] = valsY[i];
        }

        // Saves first, then marks the map as loaded so Apply uses these values instead of
        // reloading the file.
        SaveData();
        m_Loaded = true;

        Apply();
    }

    public void SaveData()
    {
        Serializer serializer = new Serializer(Serializer.Mode.Writing);
        OnSerialize(serializer);

        // The file name depends only on the owner's name, not on which entry of m_Maps is being
        // saved.
        string filename = m_Owner.gameObject.name + "_TexMap.dat";
        if(DataUtils.SaveSerializerToFile(serializer, Application.streamingAssetsPath, filename))
        {
            long sizeKB = serializer.SizeBytes / 1024;
        }
    }

    public void LoadData()
    {
        Serializer serializer = new Serializer(Serializer.Mode.Reading);
        string filename = m_Owner.gameObject.name + "_TexMap.dat";
        // If the read fails, OnSerialize is not run and the fields stay unchanged.
        if(DataUtils.ReadFileToSerializer(serializer, Application.streamingAssetsPath, filename))
        {
            OnSerialize(serializer);
            long sizeKB = serializer.SizeBytes / 1024;
        }
    }
}

/// <summary>
/// Working state for a single build job; MeshPathMapper creates a new one for each build.
/// </summary>
public class MPBuildData
{
    MeshFilter[] m_Filters;
    TargetUV[] m_UVTargets;
    Vector3 m_MinPos;
    Vector3 m_MaxPos;

    //Settings stolen from target once no longer needed
    float m_SearchRadius;
    float m_HillEffect;
    int m_SmoothingPasses;

    /// <summary>
    /// Keyed by packed sector id; only sectors that hold at least one vertex get an entry.
    /// </summary>
    private Dictionary<int, MapSector> m_Sectors;

    /// <summary>
    /// Only the x and y counts are needed to pack an id; z has no stored bound.
    /// </summary>
    int m_XSectorCount;
    int m_YSectorCount;

    /// <summary>
    /// Restarts near 0 in each phase; MeshPathMapper exposes it and m_BuildInfo for display while
    /// building.
    /// </summary>
    public float m_BuildProgress;
    public string m_BuildInfo = string.Empty;
    /// <summary>
    /// Checked only once, just before the result is handed to Set.
    /// </summary>
    public bool m_Cancelled;

    /// <summary>
    /// Pooled queue entry that holds a vertex index waiting to be processed.
    /// </summary>
    class MapJob : DListNode<MapJob>
    {
        public int index;
    }

    class MapSector
    {
        public List<SMesh.Vertex> verts = new List<SMesh.Vertex>();
    }

    public class TargetUV
    {
        public Mesh m_Mesh;
        public int m_FirstVertex;
    }

    //For use in a coroutine
    public IEnumerator BuildPathMap(MeshPathMapper obj, MeshPathMap target)
    {
        SMesh pathMesh = new SMesh();

        //Create our build sectors
        m_Sectors = new Dictionary<int, MapSector>();

        //Start by finding all our meshes
        m_Filters = obj.GetComponentsInChildren<MeshFilter>();
        int count = m_Filters.Length;

        //Steal settings
        m_SearchRadius = target.m_SearchRadius;
        m_HillEffect = target.m_HillEffect;
        m_SmoothingPasses = target.m_SmoothingPasses;

        m_UVTargets = new TargetUV[count];
        // Bounds start inverted, so the first vertex sets both of them.
        m_MinPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        m_MaxPos = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        m_BuildInfo = "Gathering meshes";
        //It's possible there will be a massive iteration over a lot of stuff
        for(int i = 0;i < count;i++)
        {
            MeshFilter filter = m_Filters[i];
            if(filter.sharedMesh != null)
            {
                AddMapMesh(pathMesh, filter.sharedMesh, filter.transform, i, target.m_HeightScale);
            }
        }

        // Yields one frame after all meshes have been gathered.
        yield return null;

        //Work out how many sectors x, y and z
        m_XSectorCount = Mathf.CeilToInt((m_MaxPos.x - m_MinPos.x) / (target.m_SearchRadius * 4.0f));
        m_YSectorCount = Mathf.CeilToInt((m_MaxPos.y - m_MinPos.y) / (target.m_SearchRadius * 4.0f));

        //Timing tools
        System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
        long startTick = sw.ElapsedTicks;
        // Each phase yields a frame once more than a tenth of a second of stopwatch time has
        // passed since the last yield.
        long tickLim = System.Diagnostics.Stopwatch.Frequency / 10;
        long currTick = startTick;

        int vcount = pathMesh.VertCount;

        //We need to sort through everything and put into buckets
        m_BuildInfo = "Building sectors";
        SMesh.Vertex v = pathMesh.Verts.Root;
        while(v != null)
        {
            AddSectorVertex(v);

            currTick = sw.ElapsedTicks;
            if(currTick - startTick > tickLim)
            {
                yield return null;
                startTick = currTick;
            }

            m_BuildProgress = v.id / (float)vcount;
            v = v.Next;
        }

        HashSet<int> doneVerts = new HashSet<int>();
        int vertCount = pathMesh.VertCount;

        // The origin's y is used as is, while vertex heights were multiplied by m_HeightScale.
        Vector3 origin = target.m_OriginObject.position;

        // Later phases index minDist both by list position and by v.id; these agree only when ids
        // follow list order from 0.
        SMesh.Vertex[] mVerts = new SMesh.Vertex[vertCount];

        v = pathMesh.Verts.Root;
        int n = 0;
        while(v != null)
        {
            mVerts[n] = v;
            v = v.Next;
            ++n;
        }

        //Start by ensuring our meshes are in contact
        float[] minDist = new float[vertCount];
        float[] carry = new float[vertCount];
        List<SMesh.Vertex>[] closeVerts = new List<SMesh.Vertex>[vertCount];

        m_BuildInfo = "Building mesh data";

        // Edges and vertex info must be built before smoothing reads v.info.m_Faces.
        pathMesh.RebuildEdges();
        pathMesh.RebuildVertexInfo();

        m_BuildInfo = "Building vertex proximity data";
        for (int i = 0;i < vertCount;i++)
        {
            closeVerts[i] = new List<SMesh.Vertex>();

            // Each neighbour list is filled once, up front, and reused for the whole path search.
            FillCloseVerts(mVerts[i], m_SearchRadius, closeVerts[i]);

            currTick = sw.ElapsedTicks;
            if(currTick - startTick > tickLim)
            {
                yield return null;
                startTick = currTick;
            }

            m_BuildProgress = i / (float)vertCount;
        }

        //Path job building
        m_BuildInfo = "Building path data";

        startTick = sw.ElapsedTicks;
        int timeout = 0;
        // Each pass seeds from the unvisited vertex nearest the origin and floods its connected
        // region. Islands that are not connected get their own pass, seeded from their
        // straight-line distance. The timeout caps the number of passes at the vertex count.
        while(doneVerts.Count < vertCount && timeout < vertCount)
        {
            timeout++;
            int startVert = -1;
            float minDistSq = float.MaxValue;
            for(int i = 0;i < vertCount;i++)
            {
                if(!doneVerts.Contains(i))
                {
                    float distSq = (origin - mVerts[i].position).sqrMagnitude;
                    if(distSq < minDistSq)
                    {
                        minDistSq = distSq;
                        startVert = i;
                    }
                }
            }

            currTick = sw.ElapsedTicks;
            if(currTick - startTick > tickLim)
            {
                yield return null;
                startTick = currTick;
            }

            //Found the new one, push it
            if(startVert >= 0)
            {
                DList<MapJob> jobs = new DList<MapJob>();
                DPool<MapJob> pool = new DPool<MapJob>();

                //Update the distance
                minDist[startVert] = Mathf.Sqrt(minDistSq);

                //Add to the stack
                MapJob job = pool.Pop();
                job.index = startVert;
                doneVerts.Add(startVert);
                m_BuildProgress = doneVerts.Count / (float)vertCount;
                jobs.InsertAtEnd(job);


                //The big loop
                while(jobs.Count > 0)
                {
                    job = jobs.Root;
                    pool.Push(job);
                    SMesh.Vertex v0 = mVerts[job.index];

                    count = closeVerts[v0.id].Count;
                    for(int i = 0; i < count;i++)
                    {
                        //Grab a check vert
                        SMesh.Vertex v1 = closeVerts[v0.id][i];
                        Vector3 dist = v1.position - v0.position;
                        // Climbing is cheaper when m_HillEffect is negative. With -2, a step of
                        // (3,1,0) costs √10 − 2 ≈ 1.16, while (3,−1,0) costs ≈ 5.16.
                        float hillScale = dist.magnitude + (dist.y * m_HillEffect);
                        //This path is faster than current
                        float checkDist = hillScale + minDist[v0.id];

                        //Not done, mark it as such
                        if(doneVerts.Contains(v1.id))
                        {
                            // A visited vertex is queued again whenever a cheaper route reaches
                            // it, so one vertex can be expanded several times.
                            if(checkDist < minDist[v1.id])
                            {
                                //Update path distance
                                minDist[v1.id] = checkDist;
                                //Check path
                                job = pool.Pop();
                                job.index = v1.id;
                                jobs.InsertAtEnd(job);
                            }
                        }
                        else
                        {
                            // The first visit takes the offered cost and marks the vertex as seen.
                            minDist[v1.id] = checkDist;
                            job = pool.Pop();
                            job.index = v1.id;
                            jobs.InsertAtEnd(job);
                            doneVerts.Add(v1.id);
                            m_BuildProgress = doneVerts.Count / (float)vertCount;
                        }
                    }

                    currTick = sw.ElapsedTicks;
                    if(currTick - startTick > tickLim)
                    {
                        yield return null;
                        startTick = currTick;
                    }
                }
            }
        }

        //Smooth the heights
        m_BuildInfo = "Smoothing results";
        // Each pass averages a vertex with one neighbour per adjacent face. Three faces with
        // values 10, 12, 14 and 16 give 52/4 = 13. carry keeps each pass reading only the previous
        // pass's values.
        for(int i = 0;i < m_SmoothingPasses;i++)
        {
            m_BuildProgress = i / (float)m_SmoothingPasses;
            for(int j = 0;j < vertCount;j++)
            {
                v = mVerts[j];
                SMesh.VertexInfo info = v.info;
                count = info.m_Faces.Length;
                float val = minDist[j];

                for(int k = 0;k < count;k++)
                {
                    SMesh.Edge e = info.m_Faces[k].NextEdge(v);
                    SMesh.Vertex other = e.EndVertex(v);
                    val += minDist[other.id];
                }

                carry[j] = val / (float)(count + 1);
            }

            //Copy the results
            for(int j = 0;j < vertCount;j++)
            {
                minDist[j] = carry[j];
            }
        }


        //Angle info (Height improvement)
        float[] yVal = new float[vertCount];
        float reps = target.m_AngleRepeats;

        for(int j = 0;j < vertCount;j++)
        {
            Vector3 toVert = mVerts[j].position - origin;
            //Only worry about xz angle
            Vector2 toVert2D = new Vector2(toVert.x, toVert.z);
            // A vertex directly above or below the origin has a zero-length xz vector.
            toVert2D = toVert2D.normalized;
            // acos(x)/pi maps the direction +x to 0, ±z to 0.5 and −x to 1, so mirrored directions
            // share a value. With 3 repeats, +z gives 1.5.
            yVal[j] = reps * (Mathf.Acos(toVert2D.x) / Mathf.PI);
        }

        //Apply to the maps
        m_BuildInfo = "Applying result";
        // A cancelled build stops here, without calling Set or EndBuild.
        if(m_Cancelled)
            yield break;
        target.Set(m_UVTargets, minDist, yVal);

        //Done
        obj.EndBuild();
    }

    void AddMapMesh(SMesh target, Mesh srcMesh, Transform posRot, int index, float heightScale)
    {
        Vector3[] srcVerts = srcMesh.vertices;
        Vector3[] srcNormals = srcMesh.normals;
        int[] srcTris = srcMesh.triangles;

        int numVerts = srcVerts.Length;
        int numTris = srcTris.Length / 3;

        m_UVTargets[index] = new TargetUV();
        m_UVTargets[index].m_Mesh = srcMesh;
        // The mesh's offset into the combined arrays is the vertex count before it is added; for
        // example, meshes of 100 and 50 vertices start at 0 and 100.
        m_UVTargets[index].m_FirstVertex = target.VertCount;

        //Presize & prefill
        SMesh.Vertex[] verts = new SMesh.Vertex[numVerts];

        for (int i = 0; i < numVerts; i++)
        {
            Vector3 realPos = posRot.TransformPoint(srcVerts[i]);
            verts[i] = new SMesh.Vertex(realPos);
            // Height is scaled after the world transform, so it applies in world space.
            verts[i].position.y *= heightScale;
            verts[i].normal = srcNormals[i];
            // Vertices and faces are tagged with the mesh index they came from.
            verts[i].flags = index;
            target.AddVertex(verts[i]);
            m_MaxPos = Vector3.Max(m_MaxPos, verts[i].position);
            m_MinPos = Vector3.Min(m_MinPos, verts[i].position);
        }

        //Overextend the max & min so we don't have to worry about it rounding
        m_MaxPos = m_MaxPos + VectorUtils.one3;
        m_MinPos = m_MinPos - VectorUtils.one3;

        //Import faces
        for (int t = 0; t < numTris; t++)
        {
            int j = t * 3;
            // Source triangle indices refer to the per-mesh verts array, not to combined ids.
            SMesh.Face face = target.AddFaceAndVerts(verts[srcTris[j]],
                verts[srcTris[j + 1]],
                verts[srcTris[j + 2]]);

            face.flags = index;
        }
    }

    #region Sectored Vertex Management
    int GetSectorID(Vector3 pos)
    {
        //Distance to the top or bottom of a voxel is what would be expected to fit within a search range of 1.0
        float sectorRadius = m_SearchRadius * 4.0f;

        // For example, a sector size of 4 and an x 9 units past the minimum give column
        // floor(2.25) = 2.
        int xSector = Mathf.FloorToInt((pos.x - m_MinPos.x) / (sectorRadius));
        int ySector = Mathf.FloorToInt((pos.y - m_MinPos.y) / (sectorRadius));
        int zSector = Mathf.FloorToInt((pos.z - m_MinPos.z) / (sectorRadius));

        int id = GetSectorID(xSector, ySector, zSector);

        //Test reading back
        int xCheck, yCheck, zCheck;

        // The unpack check throws when a coordinate falls outside the x or y count and the packed
        // id would land in another sector.
        GetSectorPos(id, out xCheck, out yCheck, out zCheck);

        if(xCheck != xSector)
        {
            throw new InvalidOperationException("Mismatch X");
        }

        if(yCheck != ySector)
        {
            throw new InvalidOperationException("Mismatch Y");
        }

        if(zCheck != zSector)
        {
            throw new InvalidOperationException("Mismatch Z");
        }

        return id;
    }

    int GetSectorID(int x, int y, int z)
    {
        // For example, with 6×5 sectors per layer, (2,3,1) packs to 1·30 + 3·6 + 2 = 50.
        return (z * (m_XSectorCount * m_YSectorCount)) + (y * m_XSectorCount) + x;
    }

    void GetSectorPos(int id, out int x, out int y, out int z)
    {
        int layer = m_XSectorCount * m_YSectorCount;
        // The inverse of the packing: 50 % 30 = 20, so z = 1, y = 20/6 = 3 and x = 20 % 6 = 2.
        int oy = id % layer;
        z = id / layer;
        y = oy / m_XSectorCount;
        x = oy % m_XSectorCount;
    }

    //Collect all vertices within the given range that we could connect to
    void FillCloseVerts(SMesh.Vertex origin, float range, List<SMesh.Vertex> target)
    {
        target.Clear();
        int sectorID = GetSectorID(origin.position);

        int xPos, yPos, zPos;
        float sqrRange = range * range;

        GetSectorPos(sectorID, out xPos, out yPos, out zPos);

        //For speed sake, only iterate a 3x3 grid, any more and it will be very hard to manage width such small sectors

        for(int z = -1;z <= 1;z++)
            for(int i = -1; i <= 1;i++)
                for(int j = -1;j <= 1;j++)
                {
                    // Covers the 3×3×3 block around the vertex. The ids are packed without range
                    // checks, and any id not in m_Sectors is skipped by TryGetValue.
                    sectorID = GetSectorID(xPos + j, yPos + i, zPos + z);

                    MapSector sector;

                    if(m_Sectors.TryGetValue(sectorID, out sector))
                    {
                        //Add stuff
                        int count = sector.verts.Count;
                        for(int k = 0;k < count;k++)
                        {
                            SMesh.Vertex v = sector.verts[k];

                            //Don't reference self
                            if(v == origin)
                                continue;

                            //Dont reference backface
                            float normDot = Vector3.Dot(v.normal, origin.normal);
                            // Drops neighbours whose normals are more than about 135° from the
                            // vertex's normal.
                            if(normDot <= -0.707f)
                                continue;

                            if((v.position - origin.position).sqrMagnitude < sqrRange)
                            {
                                target.Add(v);
                            }
                        }
                    }
                }
    }

    void AddSectorVertex(SMesh.Vertex vert)
    {
        // Sectors are created when their first vertex arrives, so empty space uses no memory.
        int sectorID = GetSectorID(vert.position);
        MapSector sector;

        if(m_Sectors.TryGetValue(sectorID, out sector))
        {
            sector.verts.Add(vert);
        }
        else
        {
            sector = new MapSector();
            sector.verts.Add(vert);
            m_Sectors[sectorID] = sector;
        }
    }

    #endregion
}

public class MeshPathMapper : MusicSyncMonoBehaviour
{
#region Cached Variables
    MeshRenderer[] m_Renderers;
    float m_OffsetX;
    float m_OffsetY;

    /// <summary>
    /// Non-null only while a build runs; the BuildInfo and BuildProgress getters dereference it.
    /// </summary>
    MPBuildData m_CurrentBuild;
#endregion
    public List<MeshPathMap> m_Maps = new List<MeshPathMap>();

    public Material m_Material;

    /// <summary>
    /// Start applies map 0 without setting this value, so a later Trigger(0) still applies it
    /// again.
    /// </summary>
    int m_ActiveIndex = -1;

    bool m_Applied;

    public bool IsBuilding { get { return m_CurrentBuild != null; } }
    public string BuildInfo { get { return m_CurrentBuild.m_BuildInfo; } }
    public float BuildProgress { get { return m_CurrentBuild.m_BuildProgress; } }

    public void OnValidate()
    {
        if(!m_Applied)
        {
            m_Renderers = GetComponentsInChildren<MeshRenderer>();
            if(m_Material != null)
            {
                foreach(MeshRenderer r in m_Renderers)
                {
                    // Assigning .material gives each renderer its own material instance; Trigger
                    // instead sets sharedMaterial.
                    r.material = m_Material;
                }
            }

            if(m_Maps.Count > 0)
            {
                m_Maps[0].Apply();
            }

            m_Applied = true;
        }
    }

    public bool Trigger(int index, float speed, Material material)
    {
        // Only switches when the index is valid and differs from the active one; otherwise it
        // returns false and changes nothing.
        if(index != m_ActiveIndex && index >= 0 && index < m_Maps.Count)
        {
            //Change data path
            m_Maps[index].Apply();
            m_ActiveIndex = index;

            //Change material
            if(material != null)
            {
                int count = m_Renderers.Length;
                for(int i = 0; i < count;i++)
                {
                    m_Material = material;
                    m_Renderers[i].sharedMaterial = m_Material;
                }
            }

            return true;
        }

        return false;
    }

    public void Start()
    {
        //Material Setup
        m_Renderers = GetComponentsInChildren<MeshRenderer>();
        if(m_Material != null)
        {
            foreach(MeshRenderer r in m_Renderers)
            {
                r.material = m_Material;
            }
        }

        if(m_Maps.Count > 0)
        {
            m_Maps[0].Apply();
        }
    }

    public void Update()
    {
        // X scrolls faster as TimeBeforeBar grows, since the step is 0.002·dt·TimeBeforeBar². With
        // TimeBeforeBar 2 at 0.016 s, that is 0.000128.
        m_OffsetX += 0.002f * Time.deltaTime * (SyncController.TimeBeforeBar * SyncController.TimeBeforeBar);
        m_OffsetY += 0.0004f * Time.deltaTime;
        // Y adds a beat-based nudge on top of its steady drift.
        Vector2 offset = new Vector2(m_OffsetX, m_OffsetY + (SyncController.TimeBeforeBeat * 0.03f));

        int count = m_Renderers.Length;
        for(int i = 0;i < count;i++)
        {
            m_Renderers[i].material.mainTextureOffset = offset;
        }
    }

    public void EndBuild()
    {
        m_CurrentBuild = null;
    }

    public void StartBuildJob(int index)
    {
        if(index >= 0 && index < m_Maps.Count)
        {
            m_CurrentBuild = new MPBuildData();
            // The owner must be set before building, because OnSerialize, Apply and Set all reach
            // it through m_Owner.
            m_Maps[index].m_Owner = this;
            EditorCoroutine.Start(m_CurrentBuild.BuildPathMap(this, m_Maps[index]));
        }
    }

    public void CancelBuild()
    {
        StopAllCoroutines();
        // The flag makes a build that is still running skip its final Set and EndBuild.
        if(m_CurrentBuild != null)
            m_CurrentBuild.m_Cancelled = true;
        m_CurrentBuild = null;
    }
}

//Players automatically trigger the mesh paths
public class MeshPathTrigger : MonoBehaviour
{
    public MeshPathMapper m_Mapper;
    public int m_MapIndex;
    public Material m_Material;

    public string m_ExpectedTag = "Player";

    public float m_Speed = 1.0f;

    GameEvent m_Triggered = new GameEvent();

    void OnTriggerEnter(Collider other)
    {
        if(m_Mapper != null)
        {
            // An empty tag accepts any collider.
            if(string.IsNullOrEmpty(m_ExpectedTag) || other.CompareTag(m_ExpectedTag))
            {
                // Signals only when Trigger actually switched maps.
                if(m_Mapper.Trigger(m_MapIndex, m_Speed, m_Material))
                {
                    m_Triggered.Signal();
                }
            }
        }
    }
}
