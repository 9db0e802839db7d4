/*
 * Combines the meshes under this object's children into generated meshes under a "Combined" child
 * and records how in m_CombineType. If a LOD root is set, CreateCombinedMesh just activates it. A
 * single filter has its mesh reused. Otherwise submeshes are grouped by a settings hash into
 * CombineMaterialSets, which split into vertex-limited job lists, and
 * CombineFromMultipleMaterialsBig builds one child per list. ApplyFate then hides the originals
 * and records them, after which colliders are added and MeshCombined is sent upward;
 * RemoveCombinedMesh undoes each combine type and restores what was recorded.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace Discord {
	public class MeshCombiner : ExtendedMonoBehaviour {


		/// <summary>
		/// This class assigns only NotCombined, CombinedEmpty, ReuseSingleMesh, MultiMaterialBig
		/// and UsingLODObject.
		/// </summary>
		[Serializable]
		public enum CombineType { NotCombined, CombinedEmpty, ReuseSingleMesh, SingleMaterial, SingleMaterialBig, MultiMaterial, MultiMaterialBig, UsingLODObject };

		[Serializable]
		public enum CombineFate { DoNothing, Deactivate, DisableRenderer, Destroy };

		/// <summary>
		/// The persistent record of the current combine, read by IsCombined, ValidateState,
		/// InjectColliders and RemoveCombinedMesh.
		/// </summary>
		public CombineType m_CombineType = CombineType.NotCombined;
		/// <summary>
		/// When set, each generated mesh has vertices that no triangle references removed after
		/// combining.
		/// </summary>
		public bool m_RemoveDeadVerts = true;
		public CombineFate m_OriginalObjectFate = CombineFate.DisableRenderer;

		[HideInInspector]
		public GameObject m_CombineRoot = null;
		[HideInInspector]
		public GameObject m_KeepRoot = null;
		/// <summary>
		/// When assigned, combining just activates this object instead of building meshes, and
		/// dismantling deactivates it.
		/// </summary>
		[HideInInspector]
		public GameObject m_LODRoot = null;
		public bool m_CreateColliders = false;

		public StringSet m_ObjectTagsToIgnore = new StringSet();
		private StringBuilder m_NameBuilder;
		private HashSet<MeshRenderer> m_Skipped = new HashSet<MeshRenderer>();
		// What the fate hid, to be shown again on dismantle.
		[SerializeField, HideInInspector] private List<GameObject> m_Deactivated = new List<GameObject>();
		[SerializeField, HideInInspector] private List<Renderer> m_Disabled = new List<Renderer>();



		/// <summary>
		/// Holds the instances for one settings hash and splits them into job lists of at most
		/// UInt16.MaxValue - 35, that is 65500, vertices each.
		/// </summary>
		private class CombineMaterialSet {
			private List<List<CombineInstance>> m_Jobs;
			private List<CombineInstance> m_Current;
			public Material[] m_Materials;
			public int m_Layer;
			public string m_Tag;
			public int m_Shadows;
			private int m_VertCount = 0;

			public CombineMaterialSet() {
			}

			public bool IsMultiPart {
				get {
					return m_Jobs.Count > 1;
				}
			}

			public int JobListCount {
				get {
					return m_Jobs.Count;
				}
			}

			public List<CombineInstance> GetJobList( int index ) {
				return m_Jobs[index];
			}

			/// <summary>
			/// Returns the only job list when there is exactly one, and null otherwise.
			/// </summary>
			public List<CombineInstance> GetSingleJobList() {
				if( !IsMultiPart && m_Current != null ) {
					return m_Jobs[0];
				}
				return null;
			}

			public void Add( CombineInstance inst ) {
				if( m_Jobs == null ) {
					m_Jobs = new List<List<CombineInstance>>();
				}
				// Starts a new list when the incoming mesh would push the running total past
				// 65500. Example: 60000 vertices plus a 6000-vertex mesh gives 66000, so the mesh
				// opens a new list. An oversized mesh lands in a list of its own, and no list is
				// ever left empty.
				if( m_Current == null || inst.mesh.vertexCount + m_VertCount > UInt16.MaxValue - 35 ) {
					m_Current = new List<CombineInstance>();
					m_Jobs.Add( m_Current );
					m_VertCount = 0;
				}
				m_Current.Add( inst );
				m_VertCount += inst.mesh.vertexCount;
			}


		}

		/// <summary>
		/// CombinedEmpty counts as combined with no root at all; every other combined type needs
		/// the Combined root or the LOD root to be set.
		/// </summary>
		public bool IsCombined
		{
			get {
				return m_CombineType != CombineType.NotCombined && (m_CombineType == CombineType.CombinedEmpty || m_CombineRoot != null || m_LODRoot != null);
			}
		}


		public string TaggedObjectsToIgnore
		{
			set
			{
				m_ObjectTagsToIgnore.Set(value);
			}
		}


		/// <summary>
		/// Falls back to NotCombined when a type that builds a "Combined" child can no longer find
		/// it, so a later SetCombined(true) rebuilds instead of doing nothing. CombinedEmpty and
		/// UsingLODObject are not checked.
		/// </summary>
		public void ValidateState() {
			if( IsCombined ) {
				bool keepState = true;
				switch(m_CombineType) {
				case CombineType.ReuseSingleMesh:
				case CombineType.SingleMaterialBig:
				case CombineType.MultiMaterial:
				case CombineType.MultiMaterialBig:
					Transform t = FindTransformInChildrenOnly( transform, "Combined" );
					if( t == null ) {
						keepState = false;
					}
					break;
				}
				if( !keepState ) {
					m_CombineType = CombineType.NotCombined;
				}

			}
		}
		[ContextMenu("Combine")]
		public void StartCombining() {
			SetCombined( true );
		}
		[ContextMenu("Dismantle")]
		public void DismantleCombined() {
			SetCombined( false );
		}

		/// <summary>
		/// Checks the state first, then acts only when the request differs from the checked state.
		/// </summary>
		public void SetCombined( bool combine ) {
			ValidateState();
			if( combine != IsCombined ) {
				if( combine ) {
					CreateCombinedMesh();
				}
				else {
					RemoveCombinedMesh();
				}

			}
		}



		/// <summary>
		/// Searches include inactive objects. Children whose subtree has no renderer at all are
		/// left untouched whatever the fate.
		/// </summary>
		private void ApplyFate() {
			List<Transform> validChildren = new List<Transform>();
			int childCount = transform.childCount;
			for( int i = 0; i < childCount; i++ ) {
				Transform child = transform.GetChild(i);
				// Skips the generated roots so the combined output is never hidden or destroyed
				// along with the originals, and children holding a renderer left out of the combine.
				if( child.gameObject != m_LODRoot && child.gameObject != m_CombineRoot && !Array.Exists( child.GetComponentsInChildren<MeshRenderer>(true), m_Skipped.Contains ) ) {
					validChildren.Add(child);
				}
			}
			childCount = validChildren.Count;
			for( int i = 0; i < childCount; i++ ) {
				Renderer[] rs = validChildren[i].GetComponentsInChildren<Renderer>(true);
				if( rs.Length > 0 ) {
					switch( m_OriginalObjectFate ) {
					case CombineFate.Deactivate:
						// Records only objects that were active, so dismantling won't switch on
						// something that was already off.
						if( validChildren[i].gameObject.activeSelf ) m_Deactivated.Add( validChildren[i].gameObject );
						validChildren[i].gameObject.SetActive(false);
						break;
					case CombineFate.DisableRenderer:
						int count = rs.Length;
						for( int r = 0; r < count; r++ ) {
							if( rs[r].enabled ) m_Disabled.Add( rs[r] );
							rs[r].enabled = false;
						}
						break;
					case CombineFate.Destroy:
						CorrectDestroy(validChildren[i].gameObject);
						break;
					}
				}
			}
			if( m_CombineRoot != null ) {
				m_CombineRoot.SetActive( true );
			}
			if( m_LODRoot != null ) {
				m_LODRoot.SetActive( true );
			}
		}


		// Gets the mesh filters on active objects below the active children, to be combined.
		private MeshFilter[] GetCombineList() {
			List<MeshFilter> filters = new List<MeshFilter>();
			int childCount = transform.childCount;
			for( int i = 0; i < childCount; i++ ) {
				Transform child = transform.GetChild(i);
				if( child.gameObject != m_LODRoot && child.gameObject != m_CombineRoot && child.gameObject.activeSelf ) {

					MeshFilter[] childFilters = child.GetComponentsInChildren<MeshFilter>(true);
					int F = childFilters.Length;
					for( int f = 0; f < F; f++ ) {
						// Checks only the filter object's own flag, not the flags of the objects
						// between it and the child.
						if( childFilters[f].gameObject.activeSelf ) {
							filters.Add( childFilters[f] );
						}
					}
				}
			}
			return filters.ToArray();
		}

		/// <summary>
		/// Chains Noise.Raw2D over the shadow mode, the submesh's material instance id (if any) and
		/// the tag hash, then mixes in the layer for a second word. Both words are packed into one
		/// long key, so equal settings always give equal keys.
		/// </summary>
		private long GenerateHash( MeshRenderer renderer, int subMesh ) {
			long hash;
			uint A = 492366587;
			uint B = 0;
			A = Noise.Raw2D( A, (uint)renderer.shadowCastingMode );

			if( subMesh < renderer.sharedMaterials.Length && renderer.sharedMaterials[subMesh] != null ) {
				A = Noise.Raw2D( A, (uint)renderer.sharedMaterials[subMesh].GetInstanceID() );
			}
			A = Noise.Raw2D( A, (uint)Animator.StringToHash( renderer.gameObject.tag ) );
			B = Noise.Raw2D( A, (uint)renderer.gameObject.layer );

			hash = A + ((long)B << 31);
			return hash;
		}

		/// <summary>
		/// Same hash, but over every shared material of the renderer in order.
		/// </summary>
		private long GenerateHash( MeshRenderer renderer ) {
			long hash;
			uint A = 492366587;
			uint B = 0;
			A = Noise.Raw2D( A, (uint)renderer.shadowCastingMode );
			int M = renderer.sharedMaterials.Length;
			for( int m = 0; m < M; m++ ) {
				A = Noise.Raw2D( A, (uint)renderer.sharedMaterials[m].GetInstanceID() );
			}
			A = Noise.Raw2D( A, (uint)Animator.StringToHash( renderer.gameObject.tag ) );
			B = Noise.Raw2D( A, (uint)renderer.gameObject.layer );

			hash = A + ((long)B << 31);
			return hash;
		}

		/// <summary>
		/// Renumbers vertices in the order the triangle list first uses them and drops any vertex
		/// no triangle uses. Example with 5 vertices and triangles [3,1,0]: the new order is v3,
		/// v1, v0, the triangles become [0,1,2], and v2 and v4 are gone. Attribute arrays are
		/// copied only when they have one entry per vertex.
		/// </summary>
		private void RemoveDeadVerts( Mesh mesh ) {
			int[] triangles = mesh.triangles;
			int toVertCount = mesh.vertexCount;
			int[] vertLookup = new int[toVertCount];
			int subVertCounter = 0;
			for( int z = 0; z < vertLookup.Length; z++ )
				vertLookup[z] = -1;

			for( int t = 0; t < triangles.Length; t++ ) {
				int indexer = triangles[t];
				if( vertLookup[indexer] == -1 ) {
					vertLookup[indexer] = subVertCounter;
					++subVertCounter;
				}
			}
			// When every vertex is used, the mesh is left exactly as it was.
			if( toVertCount != subVertCounter ) {

				Vector3[] vertices = mesh.vertices;
				Vector2[] uvA = mesh.uv;
				Vector2[] uvB = mesh.uv2;
				Vector3[] normals = mesh.normals;
				Vector4[] tangents = mesh.tangents;
				BoneWeight[] boneWeights = mesh.boneWeights;
				bool hasUvA = uvA.Length == toVertCount;
				bool hasUvB = uvB.Length == toVertCount;
				bool hasNormals = normals.Length == toVertCount;
				bool hasTangents = tangents.Length == toVertCount;
				bool hasBoneWeights = boneWeights.Length == toVertCount;
				Vector3[] nVertices = new Vector3[subVertCounter];
				Vector2[] nUvA = new Vector2[subVertCounter];
				Vector2[] nUvB = new Vector2[subVertCounter];
				Vector3[] nNormals = new Vector3[subVertCounter];
				Vector4[] nTangents = new Vector4[subVertCounter];
				BoneWeight[] nBoneWeights = new BoneWeight[subVertCounter];


				int[] nTris = new int[triangles.Length];
				for( int i = 0; i < triangles.Length; i++ ) {
					int tri = triangles[i];
					int lookup = vertLookup[tri];
					nTris[i] = lookup;
					nVertices[lookup] = vertices[tri];
					if( hasUvA ) nUvA[lookup] = uvA[tri];
					if( hasUvB ) nUvB[lookup] = uvB[tri];
					if( hasNormals ) nNormals[lookup] = normals[tri];
					if( hasTangents ) nTangents[lookup] = tangents[tri];
					if( hasBoneWeights ) nBoneWeights[lookup] = boneWeights[tri];
				}
				// Every new index is below the old vertex count, so assigning triangles while the
				// larger vertex array is still in place keeps every index in range.
				mesh.triangles = nTris;
				mesh.vertices = nVertices;
				if( hasUvA ) mesh.uv = nUvA;
				if( hasUvB ) mesh.uv2 = nUvB;
				if( hasNormals ) mesh.normals = nNormals;
				if( hasTangents ) mesh.tangents = nTangents;
				if( hasBoneWeights ) mesh.boneWeights = nBoneWeights;


			}
		}

		/// <summary>
		/// Creates the mesh, assigns it to the filter, merges the instances into it and optionally
		/// trims unused vertices. Each mesh is owned by this component and freed by CleanUpMeshes.
		/// </summary>
		private void ApplyCombineMesh(string name, MeshFilter filter, CombineInstance[] combineList) {
			Mesh mesh = new Mesh();
			mesh.name = name;
			filter.sharedMesh = mesh;
			filter.sharedMesh.CombineMeshes(combineList);
			if( m_RemoveDeadVerts ) {
				RemoveDeadVerts(filter.sharedMesh);
			}
		}

		/// <summary>
		/// Adds a MeshCollider, sharing the rendered mesh, to each active filter under the Combined
		/// root, or under the LOD root for UsingLODObject. NotCombined and CombinedEmpty add
		/// nothing.
		/// </summary>
		public void InjectColliders() {
			if( IsCombined && m_CreateColliders ) {
				switch( m_CombineType  ) {
				case CombineType.ReuseSingleMesh:
				case CombineType.SingleMaterialBig:
				case CombineType.MultiMaterial:
				case CombineType.MultiMaterialBig:
				case CombineType.UsingLODObject:
					// The LOD object stands in for the combined root in the UsingLODObject case.
					MeshFilter[] filters = (m_CombineType == CombineType.UsingLODObject ? m_LODRoot : m_CombineRoot).GetComponentsInChildren<MeshFilter>(true);
					int count = filters.Length;
					for( int f = 0; f < count; f++ ) {
						if( filters[f].gameObject.activeSelf ) {
							MeshFilter filter = filters[f];
							MeshCollider collider = CheckForOrAddComponent<MeshCollider>( filter.gameObject, true );
							collider.sharedMesh = filter.sharedMesh;
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Uses the single source's mesh and materials directly rather than copying them. The root
		/// is given the source's world position and rotation, and a uniform scale equal to the
		/// ratio of the x lossy scales, so a source at 4 under a combiner at 2 gets local scale 2.
		/// Without a MeshRenderer nothing is built and the type stays NotCombined.
		/// </summary>
		private void CombineFromSingleMesh( MeshFilter singleFilter ) {
			MeshRenderer singleRenderer = singleFilter.transform.GetComponent<MeshRenderer>();
			if(singleRenderer) {
				GameObject combineObject = CheckForOrAddChild( gameObject, "Combined" );
				combineObject.transform.SetAsFirstSibling();
				combineObject.layer = singleFilter.gameObject.layer;
				combineObject.tag = singleFilter.gameObject.tag;
				m_CombineRoot = combineObject;

				m_CombineRoot.transform.position = singleFilter.transform.position;
				m_CombineRoot.transform.rotation = singleFilter.transform.rotation;
				float iLocalScale = 1.0f / transform.lossyScale.x;
				float scale = singleFilter.transform.lossyScale.x * iLocalScale;
				m_CombineRoot.transform.localScale = new Vector3(scale, scale, scale);

				MeshFilter filter = CheckForOrAddComponent<MeshFilter>( m_CombineRoot, true );
				MeshRenderer renderer = CheckForOrAddComponent<MeshRenderer>( m_CombineRoot, true );
				filter.sharedMesh = singleFilter.sharedMesh;
				renderer.sharedMaterials = singleRenderer.sharedMaterials;
				renderer.shadowCastingMode = singleRenderer.shadowCastingMode;
				renderer.enabled = true;
				m_CombineType = CombineType.ReuseSingleMesh;
			}
		}

		/// <summary>
		/// Creates or reuses the Combined root at unit scale, then builds one child per job list of
		/// every set. A single counter names the children across all sets, and the type is set to
		/// MultiMaterialBig.
		/// </summary>
		private void CombineFromMultipleMaterialsBig( Dictionary<long, CombineMaterialSet> combineMap ) {

			GameObject combineObject = CheckForOrAddChild( gameObject, "Combined" );
			combineObject.transform.SetAsFirstSibling();
			combineObject.layer = gameObject.layer;
			combineObject.tag = gameObject.tag;
			combineObject.transform.localScale = VectorUtils.one3;
			m_CombineRoot = combineObject;

			const string divider = "_";
			const string combinedString = "Combined";
			const string meshString = "mesh";
			int uniqueSubNameCounter = 0;

			foreach( KeyValuePair<long, CombineMaterialSet> pair in combineMap ) {
				int count = pair.Value.JobListCount;
				for( int i = 0; i < count; i++ ) {
					m_NameBuilder.Length = 0;
					m_NameBuilder.Append(meshString);
					m_NameBuilder.Append(divider);
					m_NameBuilder.Append(uniqueSubNameCounter.ToStringLookup());
					uniqueSubNameCounter++;
					string uniqueSubName = m_NameBuilder.ToString();

					GameObject partObject = CheckForOrAddChild( combineObject, uniqueSubName );
					partObject.layer = pair.Value.m_Layer;
					partObject.tag = pair.Value.m_Tag;
					partObject.transform.localScale = VectorUtils.one3;
					MeshFilter filter = CheckForOrAddComponent<MeshFilter>( partObject, true );
					MeshRenderer renderer = CheckForOrAddComponent<MeshRenderer>( partObject, true );
					List<CombineInstance> instances = pair.Value.GetJobList(i);
					m_NameBuilder.Append(combinedString);
					String finalName = m_NameBuilder.ToString();
					ApplyCombineMesh( finalName, filter, instances.ToArray());

					renderer.sharedMaterials = pair.Value.m_Materials;
					renderer.shadowCastingMode = (UnityEngine.Rendering.ShadowCastingMode)pair.Value.m_Shadows;
					renderer.enabled = true;
				}
			}
			m_CombineType = CombineType.MultiMaterialBig;
		}

		/// <summary>
		/// Destroys the mesh on every filter below obj, including inactive ones; only meshes this
		/// component created should be reachable here.
		/// </summary>
		private void CleanUpMeshes( GameObject obj ) {
			MeshFilter[] meshes = obj.GetComponentsInChildren<MeshFilter>(true);
			int count = meshes.Length;
			for( int m = 0; m < count; m++ ) {
				CorrectDestroy(meshes[m].sharedMesh);
			}
		}

		/// <summary>
		/// Undoes the combine according to its type, shows again what ApplyFate recorded, and
		/// always finishes with NotCombined.
		/// </summary>
		private void RemoveCombinedMesh() {
			if( IsCombined ) {
				switch( m_CombineType ) {
				case CombineType.UsingLODObject:
					// The LOD root is only hidden, so the next combine can reactivate it.
					m_LODRoot.SetActive( false );
					break;
				case CombineType.ReuseSingleMesh:
				case CombineType.SingleMaterialBig:
				case CombineType.MultiMaterial:
				case CombineType.MultiMaterialBig:
					if( m_CombineRoot == null ) {
						Transform checkChild = FindTransformInChildrenOnly( transform, "Combined" );
						if( checkChild ) {
							m_CombineRoot = checkChild.gameObject;
						}
					}
					if( m_CombineRoot ) {
						if( m_CombineType != CombineType.ReuseSingleMesh ) CleanUpMeshes( m_CombineRoot ); // a reused mesh is the original's
						DestroyImmediate( m_CombineRoot );
						m_CombineRoot = null;
					}
					break;
				}
				foreach( GameObject hidden in m_Deactivated ) hidden.SetActive( true );
				foreach( Renderer hidden in m_Disabled ) hidden.enabled = true;
				m_Deactivated.Clear();
				m_Disabled.Clear();
				m_CombineType = CombineType.NotCombined;
			}
		}

		/// <summary>
		/// Does nothing when already combined. It chooses the LOD, single-mesh or multi-material
		/// path, then always applies the fate, injects colliders and sends MeshCombined upward.
		/// Even with no filters found, the type becomes CombinedEmpty and the originals still
		/// receive their fate.
		/// </summary>
		private void CreateCombinedMesh() {
			if( !IsCombined ) {
				m_Skipped.Clear();
				if( m_LODRoot != null ) {
					m_LODRoot.SetActive( true );
					m_CombineType = CombineType.UsingLODObject;
				}
				else {
					MeshFilter[] combineList = GetCombineList();
					if( m_NameBuilder == null ) {
						m_NameBuilder = new StringBuilder();
						m_NameBuilder.Capacity = 128;
					}



					if( combineList.Length > 0 ) {

						int count = combineList.Length;
						if( combineList.Length > 1 ) {

							Dictionary<long, CombineMaterialSet> combineMap = new Dictionary<long, CombineMaterialSet>();
							CombineMaterialSet current = null;
							// Caches the last hash so that consecutive submeshes with the same
							// settings keep using current without a dictionary lookup.
							long currentHash = 0;
							// separate all meshes, separate all submeshes and possibly break up huge submeshes
							MeshRenderer meshRenderer = null;
							for( int i = 0; i < count; i++ ) {
								MeshFilter filter = combineList[i];
								

								if( filter.sharedMesh != null ) {
									meshRenderer = filter.transform.GetComponent<MeshRenderer>();
									if(meshRenderer != null) {
										// Added before the checks and removed once a submesh is
										// taken, so a renderer left out of the combine keeps
										// ApplyFate off its child branch.
										m_Skipped.Add( meshRenderer ); // until one of its submeshes is taken
										bool combine = true;
										if(meshRenderer.isPartOfStaticBatch) {
											combine = false;
										}
										else {
											if(!string.IsNullOrEmpty(filter.tag) && m_ObjectTagsToIgnore.Contains(filter.tag)) {
												combine = false;
											}
										}



										if(combine) {
										
									
											int subMeshCount = filter.sharedMesh.subMeshCount;
											for( int s = 0; s < subMeshCount; s++ ) {
												if( s < meshRenderer.sharedMaterials.Length && meshRenderer.sharedMaterials[s] != null ) {
													long hash = GenerateHash( meshRenderer, s );
													if( hash != currentHash ) {
														currentHash = hash;
														if( !combineMap.ContainsKey( currentHash ) ) {
															current = new CombineMaterialSet();
															current.m_Materials = new Material[1];
															current.m_Materials[0] = meshRenderer.sharedMaterials[s];
															current.m_Layer = meshRenderer.gameObject.layer;
															current.m_Shadows = (int)meshRenderer.shadowCastingMode;
															current.m_Tag = meshRenderer.gameObject.tag;
															combineMap.Add( currentHash, current );
														}
														else {
															current = combineMap[currentHash];
														}
													}

													CombineInstance instance = new CombineInstance();
													instance.mesh = filter.sharedMesh;
													instance.subMeshIndex = s;
													instance.transform = transform.worldToLocalMatrix * filter.transform.localToWorldMatrix;

													current.Add( instance );
													m_Skipped.Remove( meshRenderer );
												}
											}
										}


									}
								}
							} // For all mesh filters combineList[i]

							if( combineMap.Count > 0) {
								CombineFromMultipleMaterialsBig(combineMap);
							}
							else {
								// Every filter was left out, so nothing is built, but the state
								// still counts as combined.
								m_CombineType = CombineType.CombinedEmpty;
							}



						} // Use MultiMaterialBig
						else {
							// Only one mesh filter, we can reuse its mesh and materials
							CombineFromSingleMesh( combineList[0] );
						}
					} // combineList > 0
					else {
						m_CombineType = CombineType.CombinedEmpty;
					}

				}
				ApplyFate();
				InjectColliders();
				// Sent to this object and its ancestors; DontRequireReceiver avoids an error when
				// nothing handles it.
				SendMessageUpwards("MeshCombined", SendMessageOptions.DontRequireReceiver );
			} // Not marked Combined already

		}




	}

}
