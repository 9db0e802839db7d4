/*
 * Merges the meshes found under this object's children into fewer generated meshes. Submeshes are
 * grouped first by a hash of shadow mode, material, tag and layer, and then into spatial clusters
 * of nearby instances. CreateCombinedMesh collects MeshFilters from active children and fills one
 * CombineMaterialSet per hash. CombineIntoMultiClusters has each set cluster its instances, then
 * builds one child under a "Combined" root for each vertex-limited chunk of a cluster. ApplyFate
 * then hides, disables or destroys the originals and records what it hid, so RemoveCombinedMesh
 * can destroy the root and its meshes and show those objects again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;


namespace Discord
{
    public class ClusteringMeshCombiner : ExtendedMonoBehaviour
    {
        /// <summary>
        /// One cluster: a centre point, indices into the owning set's m_Jobs and m_Positions lists,
        /// and a running total of the vertices of the jobs listed.
        /// </summary>
        class ClusterIndex
        {
            public Vector3 m_Position;
            public List<int> m_Index = new List<int>();
            public int m_VertexCount;
        }

        /// <summary>
        /// All the submesh instances that share one settings hash. Add must receive every job
        /// before BuildClusterIndex runs, because BuildClusterIndex computes m_Positions and
        /// m_Clusters from m_Jobs, and GetCluster and ClusterCount only read them afterwards.
        /// </summary>
        class CombineMaterialSet
        {
            public List<ClusterIndex> m_Clusters;
            public Material[] m_Materials;
            public int m_Layer;                 // max of layers used
            public string m_Tag;                    // single value
            public int m_Shadows;       // single Value shadow casting mode
            
            /// <summary>
            /// Cluster indices and m_Positions entries refer to jobs by their position in this
            /// list, so its order must not change once clustering has run.
            /// </summary>
            public List<CombineInstance> m_Jobs = new List<CombineInstance>();
            private int m_VertCount;
            private List<Vector3> m_Positions;

            public int ClusterCount { get { return m_Clusters.Count; } }

            /// <summary>
            /// Clears the reused target list and copies in the jobs of the given cluster. It
            /// returns false for a cluster that lost all its members in the last pass, so callers
            /// skip that cluster without building anything.
            /// </summary>
            public bool GetCluster(int index, List<CombineInstance> target)
            {
                target.Clear();
                int count = m_Clusters[index].m_Index.Count;                

                if (count > 0)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        target.Add(m_Jobs[m_Clusters[index].m_Index[i]]);                        
                    }

                    return true;
                }

                return false;
            }

            public void Add(CombineInstance inst)
            {
                if (m_Jobs == null)
                {
                    m_Jobs = new List<CombineInstance>();
                }

                m_Jobs.Add(inst);
                m_VertCount += inst.mesh.vertexCount;
            }

            /// <summary>
            /// Returns the cluster whose centre is nearest to pos and lies strictly inside
            /// radiusLimit, or null if there is none. Squared distances sort in the same order as
            /// real ones. Example with radius 50: the limit is 2500, a centre 30 away (900) beats
            /// one 40 away (1600), and one exactly 50 away is rejected by the strict comparison.
            /// </summary>
            ClusterIndex GetBestCluster(Vector3 pos, float radiusLimit)
            {
                float sqlimit = radiusLimit * radiusLimit; // avoid the sqrt, as we don't care about it
                ClusterIndex bestMatch = null;
                // Seeding the best distance with the limit means only clusters inside the radius
                // can ever be chosen.
                float bestDistance = sqlimit;

                int count = m_Clusters.Count;
                for(int i = 0; i < count; ++i)
                {
                    float dist = (pos - m_Clusters[i].m_Position).sqrMagnitude;

                    if (dist < bestDistance)
                    {
                        bestMatch = m_Clusters[i];
                        bestDistance = dist;
                    }
                }

                return bestMatch;
            }

            /// <summary>
            /// When no cluster is near enough, a new one is seeded at pos and added at once, so
            /// later positions in the same pass can join it.
            /// </summary>
            ClusterIndex GetOrAddBestCluster(Vector3 pos, float radiusLimit)
            {
                ClusterIndex cluster = GetBestCluster(pos, radiusLimit);
                if (cluster == null)
                {
                    cluster = new ClusterIndex();
                    cluster.m_Position = pos;
                    m_Clusters.Add(cluster);
                }

                return cluster;
            }

            /// <summary>
            /// Assigns job index to its nearest cluster and adds the job's mesh vertex count to
            /// that cluster's total.
            /// </summary>
            void AddToBestCluster(Vector3 pos, float radiusLimit, int index)
            {
                ClusterIndex bestCluster = GetOrAddBestCluster(pos, radiusLimit);
                bestCluster.m_Index.Add(index);
                bestCluster.m_VertexCount += m_Jobs[index].mesh.vertexCount;
            }

            /// <summary>
            /// Moves each cluster centre to the mean of its current members' positions, then
            /// empties its membership and vertex total so the next pass can reassign every job from
            /// scratch.
            /// </summary>
            void AdjustClusterCentersAndClear()
            {
                int count = m_Clusters.Count;
                for (int cl = 0; cl < count; ++cl)
                {
                    Vector3 centre = VectorUtils.zero3;
                    int jobCount = m_Clusters[cl].m_Index.Count;

                    for (int j = 0; j < jobCount; ++j)
                    {
                        centre += m_Positions[m_Clusters[cl].m_Index[j]];
                    }

                    // With no members, jobCount is 0, so the zero vector is scaled by infinity and
                    // the centre becomes NaN. No later distance comparison picks such a cluster,
                    // and GetCluster reports it as empty.
                    m_Clusters[cl].m_Position = centre * (1f / jobCount);
                    
                    m_Clusters[cl].m_Index.Clear();
                    m_Clusters[cl].m_VertexCount = 0;
                }
            }

            /// <summary>
            /// One refinement pass: recentre and clear all clusters, then reassign every job, in
            /// m_Jobs order, to its nearest cluster within the radius, or to a new cluster.
            /// Clusters are kept across passes, so their count can grow but never shrink.
            /// </summary>
            public void IterateClusters(float radiusLimit)
            {
                AdjustClusterCentersAndClear();

                // for each combineInstance, find the closest cluster
                int cmax = m_Jobs.Count;
                for (int i = 0; i < cmax; ++i)
                {
                    AddToBestCluster(m_Positions[i], radiusLimit, i);
                }
            }

            /// <summary>
            /// Computes each job's position as its mesh bounds centre mapped through the job's
            /// transform, which is in this combiner's local space. It then runs refinement passes
            /// with a shrinking radius, so clusters start coarse and become tighter.
            /// </summary>
            public void BuildClusterIndex(float radiusLimit)
            {
                m_Clusters = new List<ClusterIndex>();

                int count = m_Jobs.Count;
                m_Positions = new List<Vector3>();
                m_Positions.Capacity = count;
                for (int i = 0; i < count; ++i)
                {
                    Vector3 pos;
                    pos = m_Jobs[i].transform.MultiplyPoint3x4(m_Jobs[i].mesh.bounds.center);
                    m_Positions.Add(pos);
                }

                // ndx runs from 5 down to 1, so the multipliers are 32, 16, 8, 4 and 2. With
                // radiusLimit 50 the radii are 1600, 800, 400, 200 and 100, which means the last
                // passes use twice radiusLimit, not radiusLimit itself.
                for (int ndx = 5; ndx > 0; --ndx) // iterate a few times through, to make it better
                {
                    float rad = (1 << ndx) * radiusLimit;
                    IterateClusters(rad);
                    IterateClusters(rad); // do it twice per limit as the cluster centre moves towards the calculated centre
                }
            }
        }

        /// <summary>
        /// What ApplyFate does to the original children after combining; DoNothing leaves them
        /// untouched.
        /// </summary>
        public enum CombineFate
        {
            DoNothing,
            Deactivate,
            DisableRenderer,
            Destroy
        }


        public CombineFate          m_OriginalObjectFate = CombineFate.DisableRenderer;
        /// <summary>
        /// Mesh filters whose object tag is in this set are left out of the combine, so their
        /// renderers stay in m_Skipped and their child branch is spared by ApplyFate.
        /// </summary>
        public StringSet            m_ObjectTagsToIgnore = new StringSet();
        /// <summary>
        /// Base value for the radius schedule in BuildClusterIndex.
        /// </summary>
        public float                m_MaxClusterRadius = 50f;

        /// <summary>
        /// The generated "Combined" child. Whether it is set is the whole of IsCombined, so
        /// clearing it counts as not combined.
        /// </summary>
        public GameObject           m_CombineRoot;

        private StringBuilder       m_NameBuilder;
        /// <summary>
        /// Renderers that were examined but had none of their submeshes taken. It is rebuilt on
        /// each combine and is not serialized.
        /// </summary>
        private HashSet<MeshRenderer> m_Skipped = new HashSet<MeshRenderer>();
        // What the fate hid, to be shown again on dismantle.
        [SerializeField, HideInInspector] private List<GameObject> m_Deactivated = new List<GameObject>();
        [SerializeField, HideInInspector] private List<Renderer> m_Disabled = new List<Renderer>();

        public bool IsCombined { get { return m_CombineRoot != null; } }

        [ContextMenu("Combine")]
        public void              StartCombining()
        {
            SetCombined(true);
        }

        [ContextMenu("Dismantle")]
        public void              DismantleCombined()
        {
            SetCombined(false);
        }

        /// <summary>
        /// Does nothing when the requested state already matches IsCombined, so repeated calls
        /// don't rebuild or double-restore.
        /// </summary>
        public void SetCombined(bool combine)
        {
            if (combine != IsCombined)
            {
                if (combine)
                {
                    CreateCombinedMesh();
                }
                else
                {
                    RemoveCombinedMesh();
                }
            }
        }

        /// <summary>
        /// Undoes a combine: destroys the generated meshes and the root, then shows again only what
        /// ApplyFate recorded.
        /// </summary>
        private void RemoveCombinedMesh()
        {
            if (IsCombined)
            {
                if (m_CombineRoot == null)
                {
                    Transform track = FindTransformInChildrenOnly(transform, "Combined");
                    if (track)
                    {
                        m_CombineRoot = track.gameObject;
                    }
                }

                if (m_CombineRoot)
                {
                    // The meshes are destroyed first because they were created with new Mesh and
                    // are not freed with the GameObject, and their filters can't be reached once
                    // the root is gone.
                    CleanUpMeshes(m_CombineRoot);
                    DestroyImmediate(m_CombineRoot);
                    m_CombineRoot = null;
                } 

                // Only objects and renderers that ApplyFate itself switched off were recorded, so
                // anything hidden before the combine stays hidden. Objects that were destroyed
                // can't be restored.
                foreach (GameObject hidden in m_Deactivated) hidden.SetActive(true);
                foreach (Renderer hidden in m_Disabled) hidden.enabled = true;
                m_Deactivated.Clear();
                m_Disabled.Clear();
            }
        }

        /// <summary>
        /// When set, InjectColliders gives each combined mesh child a MeshCollider that shares its
        /// mesh.
        /// </summary>
        public bool m_CreateColliders;

        /// <summary>
        /// Does nothing when already combined. Otherwise it buckets every eligible submesh by
        /// settings hash and builds the clusters, then applies the fate and adds colliders.
        /// </summary>
        private void CreateCombinedMesh()
        {
            if (!IsCombined) // if it has already been combined and injected, we've nothing to do
            {
                MeshFilter[] combineTargets = GetCombineList();

                if (m_NameBuilder == null)
                {
                    m_NameBuilder = new StringBuilder();
                    m_NameBuilder.Capacity = 128;
                }

                if (combineTargets.Length > 0) // if none present, then skip meshing process
                {
                    int count = combineTargets.Length;
                    // Maps each settings hash to its set; sets are created the first time a hash
                    // is seen.
                    Dictionary<long, CombineMaterialSet> combineMap = new Dictionary<long, CombineMaterialSet>();
                    CombineMaterialSet currentSet = null;
                    // Caches the last hash so that consecutive submeshes with the same settings
                    // reuse currentSet without a dictionary lookup.
                    long oldHash = 0;

                    MeshRenderer renderer = null;
                    m_Skipped.Clear();
                    for (int i = 0; i < count; ++i) // mesh has been found
                    {
                        MeshFilter filter = combineTargets[i];

                        if (filter.sharedMesh != null)
                        {
                            renderer = filter.transform.GetComponent<MeshRenderer>();

                            if (renderer != null) // and a renderer component has been found
                            {
                                // Added before the checks and removed as soon as one submesh is
                                // taken. Renderers that are statically batched, carry an ignored
                                // tag, or have no usable materials stay in the set, which keeps
                                // ApplyFate off their child branch.
                                m_Skipped.Add(renderer); // until one of its submeshes is taken
                                bool includeInCombine = true;
                                if (renderer.isPartOfStaticBatch) // shouldn't happen, this class must run before the static batch builder
                                {
                                    includeInCombine = false;
                                }
                                else if (!string.IsNullOrEmpty(filter.tag) && m_ObjectTagsToIgnore.Contains(filter.tag))
                                {
                                    includeInCombine = false;
                                }

                                if (includeInCombine)
                                {
                                    int sublen = filter.sharedMesh.subMeshCount;
                                    
                                    for (int z = 0; z < sublen; ++z) // for each submesh
                                    {
                                        // Submeshes past the end of the materials array, or with a
                                        // null material, are skipped, because a set needs a real
                                        // material to render with.
                                        if (z < renderer.sharedMaterials.Length && renderer.sharedMaterials[z] != null) // if a valid material
                                        {
                                            long matHash = GenerateHash(renderer, z); // get the hash of shadow+material (combineable)

                                            if (matHash != oldHash)
                                            {
                                                oldHash = matHash;

                                                // find the CombineMaterialSet
                                                if (!combineMap.ContainsKey(oldHash))
                                                {
                                                    currentSet = new CombineMaterialSet();
                                                    // Each set holds exactly one material. CombineMeshes
                                                    // merges submeshes by default, so each generated
                                                    // mesh renders with that single material.
                                                    currentSet.m_Materials = new Material[1];
                                                    currentSet.m_Materials[0] = renderer.sharedMaterials[z];
                                                    currentSet.m_Layer = renderer.gameObject.layer;
                                                    currentSet.m_Shadows = (int)renderer.shadowCastingMode;
                                                    currentSet.m_Tag = renderer.gameObject.tag;
                                                    combineMap.Add(oldHash, currentSet);
                                                }
                                                else
                                                {
                                                    currentSet = combineMap[oldHash];
                                                }
                                            }

                                            // The job's matrix expresses the source mesh in this
                                            // object's local space, so the merged vertices keep
                                            // their placement relative to the combiner.
                                            CombineInstance job = new CombineInstance();
                                            job.mesh = filter.sharedMesh;
                                            job.subMeshIndex = z;


                                            // correct for parent moved
                                            job.transform = this.transform.worldToLocalMatrix * filter.transform.localToWorldMatrix;
                                            currentSet.m_Layer = Mathf.Max(renderer.gameObject.layer, currentSet.m_Layer);
                                            currentSet.Add(job);
                                            m_Skipped.Remove(renderer);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Runs only when at least one filter was found, which is the only path that
                    // creates m_CombineRoot.
                    CombineIntoMultiClusters(combineMap);
                }

                // Runs even when nothing was combined; the originals then get their fate although
                // no Combined root was made, except children holding a renderer left out of it.
                ApplyFate();
                // Adds colliders only when a Combined root exists and m_CreateColliders is set.
                InjectColliders();
            }
        }

        /// <summary>
        /// Builds one child of the Combined root from a chunk of jobs. The child is named from the
        /// prefix, separator and id; the mesh asset name adds the "Combined" suffix. The child
        /// takes the set's layer, tag, single material and shadow mode.
        /// </summary>
        void BuildNextCombinedMesh(GameObject combineObj, List<CombineInstance> meshes, CombineMaterialSet set, int id)
        {
            const string Separator = "_";
            const string CombinedSuffix = "Combined";
            const string MeshPrefix = "mesh";

            m_NameBuilder.Length = 0;
            m_NameBuilder.Append(MeshPrefix);
            m_NameBuilder.Append(Separator);
            m_NameBuilder.Append(id.ToStringLookup());
            // This increment changes only the local parameter; callers advance their own id after
            // each call.
            ++id;

            string meshname = m_NameBuilder.ToString();

            GameObject obj = CheckForOrAddChild(combineObj, meshname);

            obj.layer = set.m_Layer;
            obj.tag = set.m_Tag;
            obj.transform.localScale = VectorUtils.one3;

            MeshFilter filter = CheckForOrAddComponent<MeshFilter>(obj, true);
            MeshRenderer renderer = CheckForOrAddComponent<MeshRenderer>(obj, true);

            m_NameBuilder.Append(CombinedSuffix);
            string name = m_NameBuilder.ToString();
            CreateClusterSet(name, filter, meshes.ToArray());
            renderer.sharedMaterials = set.m_Materials;
            renderer.shadowCastingMode = (UnityEngine.Rendering.ShadowCastingMode)set.m_Shadows;
            renderer.enabled = true;
        }

        /// <summary>
        /// Creates or reuses the Combined root as the first child and records it as m_CombineRoot.
        /// It then walks every set's clusters and cuts each cluster into meshes under 65500
        /// vertices. One id counter runs across all sets, so the child names don't collide.
        /// </summary>
        void CombineIntoMultiClusters(Dictionary<long, CombineMaterialSet> combineMap)
        {
            GameObject combineObj = CheckForOrAddChild(gameObject, "Combined");
            combineObj.transform.SetAsFirstSibling();
            combineObj.layer = gameObject.layer;
            combineObj.transform.localScale = VectorUtils.one3;
            m_CombineRoot = combineObj;

            int id = 0;
            List<CombineInstance> allMeshes = new List<CombineInstance>();
            List<CombineInstance> meshes = new List<CombineInstance>();

            foreach (var iter in combineMap)
            {
                CombineMaterialSet set = iter.Value;

                set.BuildClusterIndex(m_MaxClusterRadius);
                int amount = set.ClusterCount;

                for (int i = 0; i < amount; ++i)
                {
                    if (set.GetCluster(i, allMeshes))
                    {
                        int verts = 0;
                        meshes.Clear();

                        // j moves forward only when a job is added. When the next job would bring
                        // the chunk to 65500 vertices or more, the chunk is built and the same job
                        // is tried again in an empty chunk. An empty chunk accepts anything, so an
                        // oversized mesh gets a chunk to itself. Example with 40000, 30000 and
                        // 10000 vertices: the chunks are [40000] and [30000, 10000].
                        for(int j = 0; j < allMeshes.Count;)
                        {
                            if (meshes.Count == 0 || verts + allMeshes[j].mesh.vertexCount < 65500)
                            {
                                meshes.Add(allMeshes[j]);
                                verts += allMeshes[j].mesh.vertexCount;
                                ++j;
                            }
                            else
                            {
                                BuildNextCombinedMesh(combineObj, meshes, set, id);

                                ++id;
                                verts = 0;
                                meshes.Clear();
                            }
                        }

                        // Builds whatever is left after the last split.
                        if (meshes.Count > 0)
                        {
                            BuildNextCombinedMesh(combineObj, meshes, set, id);

                            ++id;
                            verts = 0;
                            meshes.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        ///  Create a new mesh and assign it to a filter and combine list
        /// </summary>
        private void CreateClusterSet(string name, MeshFilter filter, CombineInstance[] combineList)
        {
            // Each call makes a new Mesh owned by this component; CleanUpMeshes frees it on
            // dismantle.
            Mesh compound = new Mesh();
            compound.name = name;
            filter.sharedMesh = compound;
            filter.sharedMesh.CombineMeshes(combineList);
        }

        /// <summary>
        /// destroy all the meshes created in the Combined section
        /// </summary>
        void CleanUpMeshes(GameObject obj)
        {
            // The parameterless GetComponentsInChildren skips inactive objects, so only meshes on
            // active children are found here.
            MeshFilter[] allFilters = obj.GetComponentsInChildren<MeshFilter>();

            for (int i = 0, imax = allFilters.Length; i < imax; ++i)
            {
                CorrectDestroy(allFilters[i].sharedMesh); // destroy the meshes that we created, as they are so tiny!
            }
        }
                
        /// <summary>
        /// Inject colliders into the combined meshes
        /// </summary>
        public void InjectColliders()
        {
            // Works on every filter under the root, each collider reusing that filter's combined
            // mesh.
            if (IsCombined && m_CreateColliders)
            {
                MeshFilter[] filters = m_CombineRoot.GetComponentsInChildren<MeshFilter>();

                for (int i = 0, imax = filters.Length; i < imax; ++i)
                {
                    MeshFilter filt = filters[i];
                    MeshCollider collider = CheckForOrAddComponent<MeshCollider>(filt.gameObject, true);
                    collider.sharedMesh = filt.sharedMesh; // reuse the mesh
                }
            }
        }
                
        /// <summary>
        /// Reshape the layout hierarchy, and apply the combined mesh
        /// </summary>
        void ApplyFate()
        {
            // Children are gathered first because Destroy would alter the child list while it is
            // being walked. A child with a renderer left out of the combine keeps its fate off.
            List<Transform> needFixing = new List<Transform>();

            int len = transform.childCount;
            for (int i = 0; i < len; ++i)
            {
                Transform child = transform.GetChild(i);

                // Leaves out the Combined root itself and any child whose subtree holds a renderer
                // that was left out of the combine.
                if (child.gameObject != m_CombineRoot && !System.Array.Exists(child.GetComponentsInChildren<MeshRenderer>(), m_Skipped.Contains))
                {
                    needFixing.Add(child);
                }
            }

            len = needFixing.Count;

            for (int i = 0; i < len; ++i)
            {

                switch (m_OriginalObjectFate)
                {
                    case CombineFate.Deactivate:
                        // Records only objects that were active, so dismantling won't switch on
                        // something that was already off.
                        if (needFixing[i].gameObject.activeSelf) m_Deactivated.Add(needFixing[i].gameObject);
                        needFixing[i].gameObject.SetActive(false);
                        break;
                    case CombineFate.DisableRenderer:
                        Renderer[] renderers = needFixing[i].GetComponentsInChildren<Renderer>();
                        int rlen = renderers.Length;
                       
                        for (int r = 0; r < rlen; ++r)
                        {
                            // Records only renderers that were enabled, for the same reason.
                            if (renderers[r].enabled) m_Disabled.Add(renderers[r]);
                            renderers[r].enabled = false;
                        }
                        break;
                    case CombineFate.Destroy:
                        // Destroyed children are not recorded and can't be brought back by
                        // dismantling.
                        CorrectDestroy(needFixing[i].gameObject);
                        break;
                }
            }

            if (m_CombineRoot != null)
            {
                // Makes sure the generated root is visible after the originals are hidden.
                m_CombineRoot.SetActive(true);
            }
        }

        /// <summary>
        /// Chains Noise.Raw2D over the shadow mode, the submesh's material instance id (if any) and
        /// the tag's string hash. It then mixes in the layer to get a second word, and packs both
        /// words into one long key. Renderers with equal settings always produce equal keys;
        /// different settings are told apart only as far as the mixing separates them.
        /// </summary>
        long GenerateHash(MeshRenderer renderer, int subMesh)
        {
            uint a = 492366587;
            uint b = 0;

            a = Noise.Raw2D(a, (uint)(int)renderer.shadowCastingMode);
            if (subMesh < renderer.sharedMaterials.Length && renderer.sharedMaterials[subMesh] != null)
            {
                a = Noise.Raw2D(a, (uint)renderer.sharedMaterials[subMesh].GetInstanceID());
            }

            a = Noise.Raw2D(a, (uint)Animator.StringToHash(renderer.gameObject.tag));
            b = Noise.Raw2D(a, (uint)renderer.gameObject.layer);
            long hash = a + (((long)b) << 31);

            return hash;
        }

        /// <summary>
        /// Variant over the whole renderer that hashes every shared material in order, instead of
        /// the material of one submesh.
        /// </summary>
        long GenerateHash(MeshRenderer renderer)
        {
            uint a = 492366587;
            uint b = 0;

            int mtColen = renderer.sharedMaterials.Length;
            a = Noise.Raw2D(a, (uint)renderer.shadowCastingMode);
            for (int mt = 0; mt < mtColen; ++mt)
            {
                a = Noise.Raw2D(a, (uint)renderer.sharedMaterials[mt].GetInstanceID());
            }
            a = Noise.Raw2D(a, (uint)Animator.StringToHash(renderer.gameObject.tag));
            b = Noise.Raw2D(a, (uint)renderer.gameObject.layer);

            long hash = a + (((long)b) << 31);

            return hash;
        }

        /// <summary>
        /// Collects the MeshFilters on active objects below each active child. The false argument
        /// leaves out filters on inactive objects.
        /// </summary>
        MeshFilter[] GetCombineList()
        {
            List<MeshFilter> storage = new List<MeshFilter>();
            int len = transform.childCount;
            for (int i = 0; i < len; ++i) // iterate all children
            {
                Transform child = transform.GetChild(i);

                if (child != m_CombineRoot && child.gameObject.activeInHierarchy) // if this is not the CombineRoot and is active
                {
                    storage.AddRange(child.GetComponentsInChildren<MeshFilter>(false));
                }
            }

            return storage.ToArray();
        }
    }
}
