/*
 * Builds a polygon surface from a scalar field sampled on a cubic grid by marching tetrahedra.
 * Each grid cell is split into six tetrahedra around its corner 0 to corner 7 diagonal, and every
 * tetrahedron whose corners straddle the surface value emits a triangle or a quad. A public March
 * overload chooses the output: an SMesh, where shared edge points are averaged and optional
 * cleanup runs afterwards, or a MeshBuilder, which gets the nested VertexPositionCalculator as its
 * vertex source. Each march stores grid placement and thresholds, then runs BuildTables and
 * BuildValueCache before visiting any cell. MarchFast replaces the full sweep with a breadth-first
 * flood over blocks of subScale cells, seeded from the data source's start positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Discord {
public class MeshMarcher
{
  /// <summary>
  /// Supplies field values through Get and, for MarchFast, seed points through GetStartPos.
  /// </summary>
  MarchDataSource m_Data = null;
  Vector3 m_Scale;
  /// <summary>
  /// Offset of grid point (0,0,0) from m_Position, set to -steps*scale/2 so the sample grid is
  /// centred on the requested centre.
  /// </summary>
  Vector3 m_Origin;
  Vector3 m_Position;
  /// <summary>
  /// Output for the SMesh overload and null during a MeshBuilder march; GetVertex and the Add
  /// methods choose their output by testing m_MeshBuilder for null.
  /// </summary>
  SMesh   m_Target;
  MeshBuilder m_MeshBuilder;

  /// <summary>
  /// Samples per axis and per z-layer; every flat sample index is x + y*m_Steps + z*m_LayerSteps.
  /// </summary>
  int     m_Steps = 0;
  int     m_LayerSteps = 0;
  /// <summary>
  /// Clamped to 0..1 by the marches; GetRatio blends from the edge midpoint at 0 to the exact
  /// interpolated crossing at 1.
  /// </summary>
  float   m_Smoothness = 0;
  /// <summary>
  /// A corner counts as above the surface only when its value is strictly greater; the marches keep
  /// this at zero or more so that corners read as 0 outside the grid interior are never above it.
  /// </summary>
  float   m_Surface = 0;
  
  /// <summary>
  /// Fine cells per block edge in MarchFast; m_SubStepStop is the block count per axis, rounded up.
  /// </summary>
  int m_SubScale = 1;
  int m_SubStepStop;
  
  /// <summary>
  /// Sample cache in flat-index order; in lazy mode an entry is valid only while its m_ValsFlag
  /// entry equals m_CurrentFlag, so bumping the counter invalidates the whole cache without
  /// clearing it.
  /// </summary>
  float[] m_Vals = null;
  int[]   m_ValsFlag = null;
  int     m_CurrentFlag = 0;
  
  /// <summary>
  /// SMesh-path vertices keyed by split index and reallocated for each march, so an edge point
  /// reached from several tetrahedra or cells maps to one vertex.
  /// </summary>
  SMesh.Vertex[] m_VertMap = null;
  int m_VertMapLimit = 0;
  
  /// <summary>
  /// Twelve cube edges as corner pairs, and for each of the 256 corner masks a 12-bit set of the
  /// edges whose ends differ; BuildTables fills both.
  /// </summary>
  int[]   m_CubeEdges = new int[24];
  int[]   m_EdgeTable = new int[256];
  /// <summary>
  /// Six tetrahedra of four corner numbers each; tetrahedron k occupies entries 4k to 4k+3.
  /// </summary>
  int[]   m_TetVerts = new int[24];
  /// <summary>
  /// Cell corner offsets in corner-bit order; this same array instance is handed to
  /// VertexPositionCalculator, so BuildTables overwrites its elements rather than replacing the
  /// array.
  /// </summary>
  Vector3[]   m_CellVerts = new Vector3[8];
  
  VertexPositionCalculator m_VertexPos;
  
  /// <summary>
  /// When true, cells are polygonised through AddTetPolysFast and the VertexPositionCalculator; the
  /// SMesh overload forces it off, so it only takes effect in a MeshBuilder march.
  /// </summary>
  public bool m_FastPoly = false;
  /// <summary>
  /// When true, BuildValueCache skips the full sampling pass and GetValue samples each grid point
  /// on its first use within the current march.
  /// </summary>
  public bool m_LazyValueCalc = false;
  
  /// <summary>
  /// When not -1, only tetrahedra whose 4-bit corner mask equals this value are polygonised.
  /// </summary>
  public int m_debugval = -1;

  public MeshMarcher(MarchDataSource source)
  {
    m_Data = source;
    // The calculator keeps this marcher for GetRatio and the shared m_CellVerts array for corner
    // offsets.
    m_VertexPos = new VertexPositionCalculator(this, m_CellVerts);
  }
  
  private void BuildValueCache()
  {
    int steps = m_Steps;
    // Sized for (steps+1)^3 samples, for example 1331 entries when steps is 10; the arrays only
    // ever grow, so buffers from a larger earlier march are reused.
    int max = (steps + 1) * (steps + 1) * (steps + 1);
    
    if (m_Vals == null)
      m_Vals = new float[ max ];
    else if ( m_Vals.Length < max )
        m_Vals = new float[ max ];
    
    if ( m_ValsFlag == null || m_ValsFlag.Length < max )
      m_ValsFlag = new int[ max ];

    // A new flag value makes every m_ValsFlag entry stale at once; newly allocated flag arrays
    // hold 0 and the counter is at least 1 after this increment, so they start stale too.
    if (m_LazyValueCalc) {

      m_CurrentFlag++; 
    } 
    else
    {
      // Eager mode samples every point with x, y and z below steps, which covers every point the
      // marches read, since they only read interior points.
      for (int z = 0; z < steps; z++)
      {
        for (int y = 0; y < steps; y++)
        {
          for (int x = 0; x < steps; x++)
          {
            int index = x + y * steps + z * steps * steps;
            
            Vector3 pos = GetWorldPos(x,y,z);
            m_Vals[ index ] = m_Data.Get(pos.x,pos.y,pos.z);
          }
        }
      }
    }
    
    // Split indices live on a doubled lattice, so eight slots are reserved per sample; the fast
    // path keeps its own arrays in VertexPositionCalculator and needs no m_VertMap.
    m_VertMapLimit = max * 8;
    if (!m_FastPoly)
      m_VertMap = new SMesh.Vertex[ m_VertMapLimit ];
    else
      m_VertMap = null;
  }
  
  
  /// <summary>
  /// Returns the cached sample at grid point (x,y,z); in lazy mode it first fetches the value from
  /// the data source when the flag is out of date, and in eager mode it relies on BuildValueCache
  /// having filled the entry.
  /// </summary>
  private float GetValue(int x, int y, int z)
  {
    int index = x + y * m_Steps + z * m_LayerSteps;

    if (m_LazyValueCalc) {
      if (m_ValsFlag[index] != m_CurrentFlag)
      {
        Vector3 pos = GetWorldPos(x,y,z);
        m_Vals[ index ] = m_Data.Get(pos.x,pos.y,pos.z);
        m_ValsFlag[index] = m_CurrentFlag;
      }
    }
    
    return m_Vals[ index ];
  }
  
  
  /// <summary>
  /// Scales grid coordinates per axis, without origin or centre, to give an offset relative to a
  /// cell; BuildTables uses it for the eight cell corners.
  /// </summary>
  private Vector3 GetSkewedPosWithoutOrigin(int x, int y, int z)
  {
    float fx = x * m_Scale.x;
    float fy = y * m_Scale.y;
    float fz = z * m_Scale.z;
    return new Vector3(fx,fy,fz);
  }
  
  private Vector3 GetWorldPos(int x, int y, int z)
  {
    Vector3 local = GetPos(x,y,z);
    Vector3 p = m_Position + local;
    return p;
  }

  /// <summary>
  /// Position relative to the march centre; with steps 10 and scale 1, point (0,0,0) lies at
  /// (-5,-5,-5) and point (5,5,5) lies at the centre.
  /// </summary>
  private Vector3 GetPos(int x, int y, int z)
  {
    float fx = x * m_Scale.x + m_Origin.x;
    float fy = y * m_Scale.y + m_Origin.y;
    float fz = z * m_Scale.z + m_Origin.z;
    return new Vector3(fx,fy,fz);
  }

  private int GetIndex(int x, int y, int z)
  {
    return x + y * m_Steps + z * m_LayerSteps;
  }

  private void BuildTables()
  {
    // Build cube edge table
    {
      int c = 0;
      
      // Each corner is joined to the three corners that differ by one coordinate bit, and keeping
      // only i <= j records each of the 12 edges once; corner 0 yields edges (0,1), (0,2) and
      // (0,4).
      for (int i = 0; i < 8; ++i)
      {   
        for ( int ib = 1; ib <= 4; ib <<= 1 )
        { 
          int j = i ^ ib;
          
          if (i <= j)
          { 
            m_CubeEdges[c++] = i;
            m_CubeEdges[c++] = j;
          }
        }
      }
      
      // An edge is flagged for a mask when exactly one of its corners is set; mask 1 (corner 0
      // only) flags edges 0, 1 and 2, giving 7.
      for (int eTableN = 0; eTableN < 256; ++eTableN)
      {
        int eTableE = 0;

        for (int i = 0; i < 24; i += 2)
        { 
          int c0 = eTableN & (1 << m_CubeEdges[i]);
          int c1 = eTableN & (1 << m_CubeEdges[i+1]);

          if (c0 != c1)
          { 
            int iEdge = i >> 1;
            eTableE |= 1 << iEdge;
          }
        }

        m_EdgeTable[eTableN] = eTableE;
      }
    }


    // Corner n sits at offset (n&1, (n>>1)&1, (n>>2)&1) scaled per axis, matching the bit order
    // the marches use when they build cell masks.
    m_CellVerts[0] = GetSkewedPosWithoutOrigin(0,0,0);
    m_CellVerts[1] = GetSkewedPosWithoutOrigin(1,0,0);
    m_CellVerts[2] = GetSkewedPosWithoutOrigin(0,1,0);
    m_CellVerts[3] = GetSkewedPosWithoutOrigin(1,1,0);
    m_CellVerts[4] = GetSkewedPosWithoutOrigin(0,0,1);
    m_CellVerts[5] = GetSkewedPosWithoutOrigin(1,0,1);
    m_CellVerts[6] = GetSkewedPosWithoutOrigin(0,1,1);
    m_CellVerts[7] = GetSkewedPosWithoutOrigin(1,1,1);
    
    // The six tetrahedra are the six edge paths from corner 0 to corner 7, so together they fill
    // the cell and neighbouring cells split each shared face along the same diagonal.
    m_TetVerts[0] = 0;
    m_TetVerts[1] = 1;
    m_TetVerts[2] = 5;
    m_TetVerts[3] = 7;
    
    m_TetVerts[4] = 0;
    m_TetVerts[5] = 2;
    m_TetVerts[6] = 3;
    m_TetVerts[7] = 7;
    
    m_TetVerts[8] = 0;
    m_TetVerts[9] = 1;
    m_TetVerts[10] = 7;
    m_TetVerts[11] = 3;
    
    m_TetVerts[12] = 0;
    m_TetVerts[13] = 4;
    m_TetVerts[14] = 7;
    m_TetVerts[15] = 5;
    
    m_TetVerts[16] = 0;
    m_TetVerts[17] = 2;
    m_TetVerts[18] = 7;
    m_TetVerts[19] = 6;
    
    m_TetVerts[20] = 0;
    m_TetVerts[21] = 4;
    m_TetVerts[22] = 6;
    m_TetVerts[23] = 7;
  }
  
  
  /// <summary>
  /// Returns the SMesh vertex for a split index and creates it on first use. On later hits, flags
  /// counts the contributions and normal holds the running sum of positions, so position becomes
  /// their mean: hits at x=1.0 and x=1.2 leave x=1.1. With a MeshBuilder, the raw position is also
  /// added to the builder on every call, so the builder gets one vertex per use.
  /// </summary>
  SMesh.Vertex GetVertex(int index, Vector3 position)
  {
    if (m_VertMap[index] == null)
    {
      m_VertMap[index] = new SMesh.Vertex( position );
      m_VertMap[index].id = index;
      m_VertMap[index].flags = 1;
      m_VertMap[index].normal = position;
      
      if (m_MeshBuilder != null)
        m_MeshBuilder.AddVertex(position, VectorUtils.up3, VectorUtils.zero2);
      else
        m_Target.AddVertex( m_VertMap[index] );
    }
    else
    {
      m_VertMap[index].flags++;
      m_VertMap[index].normal += position;
      m_VertMap[index].position = m_VertMap[index].normal / (float)m_VertMap[index].flags;
      
      if (m_MeshBuilder != null)
        m_MeshBuilder.AddVertex(position, VectorUtils.up3, VectorUtils.zero2);
    }

    return m_VertMap[index];
  }
  
  /// <summary>
  /// Unit normal from the cross product of two edges; near-degenerate triangles, with a cross
  /// length below 1e-5, fall back to up.
  /// </summary>
  Vector3 FaceNormal(Vector3 v0, Vector3 v1, Vector3 v2)
  { 
    Vector3 e0 = v1-v0;
    Vector3 e1 = v2-v0;
  
    Vector3 normal = Vector3.Cross(e0, e1);
    if (normal.magnitude < 0.00001f)
      return VectorUtils.up3;
    return normal.normalized;
  }
  
  /// <summary>
  /// Adds one triangle by vertex-source index and adds its face normal into each vertex's normal
  /// sum, so GetNormal later gives the normalised average over all faces that touch the vertex.
  /// </summary>
  void AddTetTriangleFast(int id0, int id1, int id2)
  {
    m_MeshBuilder.StartNewPrimative();
        
    Vector3 v0 = m_VertexPos.GetPosition(id0);
    Vector3 v1 = m_VertexPos.GetPosition(id1);
    Vector3 v2 = m_VertexPos.GetPosition(id2);
    
    Vector3 normal = FaceNormal(v0, v1, v2);
    
    m_VertexPos.SetNormal(id0, normal);
    m_VertexPos.SetNormal(id1, normal);
    m_VertexPos.SetNormal(id2, normal);
    
    m_MeshBuilder.AddTriangleIndciesRef(id0, id1, id2);
  }
  
  /// <summary>
  /// Quad form of the above: the normal is taken from the first three vertices and added to all
  /// four.
  /// </summary>
  void AddTetQuadFast(int id0, int id1, int id2, int id3)
  {
    m_MeshBuilder.StartNewPrimative();
        
    Vector3 v0 = m_VertexPos.GetPosition(id0);
    Vector3 v1 = m_VertexPos.GetPosition(id1);
    Vector3 v2 = m_VertexPos.GetPosition(id2);
    
    Vector3 normal = FaceNormal(v0, v1, v2);
    
    m_VertexPos.SetNormal(id0, normal);
    m_VertexPos.SetNormal(id1, normal);
    m_VertexPos.SetNormal(id2, normal);
    m_VertexPos.SetNormal(id3, normal);
    
    m_MeshBuilder.AddQuadIndicesRef(id0, id1, id2, id3);
  }
  
  // Keep consistent face normals.
  // NOTE that the tets I'm using are congruent, ie rotations are "folding"
  // a tethedron. This enables us to get consistent normals programatically,
  // but they may need some modification when we rotate them to form cubes.
  [CodeStandardsIgnore]
  void AddTetTriangle(Vector3 refVertex, Vector3 v0, Vector3 v1, Vector3 v2, int id0, int id1, int id2)
  {
    // Every caller passes as reference the corner, or the centroid of corners, that lies above the
    // surface; the vertex order is kept when TriangleNormal points away from that reference and
    // reversed otherwise, so each face is wound consistently relative to the above-surface side.
    if (m_MeshBuilder != null) 
      m_MeshBuilder.StartNewPrimative();
    
    Vector3 normal = MathUtils.TriangleNormal(v0, v1, v2);
    Vector3 center = (v0 + v1 + v2) * 0.3333f;
    Vector3 edge = center - refVertex;
    
    // Vertices are fetched before the winding test so each edge point is registered exactly once
    // whatever the final order; indices 0,1,2 below follow the order of these three calls.
    SMesh.Vertex e0 = GetVertex(id0, v0);
    SMesh.Vertex e1 = GetVertex(id1, v1);
    SMesh.Vertex e2 = GetVertex(id2, v2);
    
    if (Vector3.Dot(normal,edge) > 0)
    {
      if (m_MeshBuilder != null) 
        m_MeshBuilder.AddTriangleIndcies(0,1,2);
      else
        m_Target.AddFaceAndVerts(e0,e1,e2);
    }
    else
    {
      if (m_MeshBuilder != null) 
        m_MeshBuilder.AddTriangleIndcies(2,1,0);
      else
        m_Target.AddFaceAndVerts(e2,e1,e0);
    }
  }
  
  
  [CodeStandardsIgnore]
  void AddTetTriangle(Vector3 refVertex0, Vector3 refVertex1, Vector3 refVertex2, Vector3 v0, Vector3 v1, Vector3 v2, int id0, int id1, int id2)
  {   
    // Used when three tetrahedron corners are above the surface; their centroid stands in as the
    // single reference point.
    Vector3 refJoin = (refVertex0 + refVertex1 + refVertex2) * 0.33333f;
    AddTetTriangle(refJoin, v0,v1,v2, id0, id1,id2);
  }

  [CodeStandardsIgnore]
  void AddTetQuad(Vector3 refVertex0, Vector3 refVertex1, Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3, int id0, int id1, int id2, int id3)
  { 
    // Same winding rule as AddTetTriangle, using the midpoint of the two above-surface corners as
    // reference and the centre of all four points; an SMesh receives the quad as triangles (0,1,2)
    // and (2,3,0), or the reverse.
    if (m_MeshBuilder != null) 
      m_MeshBuilder.StartNewPrimative();
      
    Vector3 refJoin = (refVertex0+refVertex1) * 0.5f;
    
    Vector3 normal = MathUtils.TriangleNormal(v0, v1, v2);
    Vector3 center = (v0 + v1 + v2 + v3) * 0.25f;
    Vector3 edge = center - refJoin;
    
    SMesh.Vertex e0 = GetVertex(id0, v0);
    SMesh.Vertex e1 = GetVertex(id1, v1);
    SMesh.Vertex e2 = GetVertex(id2, v2);
    SMesh.Vertex e3 = GetVertex(id3, v3);
    
    if (Vector3.Dot(normal,edge) > 0)
    {
      if (m_MeshBuilder != null) 
        m_MeshBuilder.AddQuadIndices(0,1,2,3);
      else
      {
        m_Target.AddFaceAndVerts(e0,e1,e2);
        m_Target.AddFaceAndVerts(e2,e3,e0);
      }
    }
    else
    {
      if (m_MeshBuilder != null) 
        m_MeshBuilder.AddQuadIndices(2,1,0,3);
      else
      {
        m_Target.AddFaceAndVerts(e2,e1,e0);
        m_Target.AddFaceAndVerts(e0,e3,e2);
      }
    }
  }
  
  /// <summary>
  /// Returns where the surface crosses the edge from corner st to corner ed as a fraction from st,
  /// clamped to 0..1 and then blended toward 0.5 by smoothness. With stVal 1, edVal 0 and surface
  /// 0.25 the fraction is 0.75, and smoothness 0.5 turns it into 0.625. Callers only pass edges
  /// with one end above the surface and one end not, so the two values differ and neither division
  /// is by zero.
  /// </summary>
  private float GetRatio(int st, int ed, ref float[] grid)
  {
    float stVal = grid[st];
    float edVal = grid[ed];
    
    float diff = 0;
    
    // Both branches measure from st; the first handles a value falling along the edge and the
    // second a rising one.
    if (stVal >= edVal) {
      if (m_Surface < edVal)
        diff = 1;
      else if (m_Surface > stVal)
        diff = 0;
      else
        diff = 1 - (m_Surface - edVal) / (stVal - edVal);
    }
    else
    {
      if (m_Surface > edVal)
        diff = 1;
      else if (m_Surface < stVal)
        diff = 0;
      else
        diff = (m_Surface - stVal) / (edVal - stVal);
    }
    
    diff = Mathf.Lerp(0.5f, diff, m_Smoothness);
    return diff;
  }

  /// <summary>
  /// Maps a cell edge to a slot on a lattice of twice the resolution: the lower corner gives even
  /// coordinates and each axis the edge spans adds 1. For cell (2,0,0), corners 0 and 1 give
  /// (5,0,0), which is index 5. An edge shared by neighbouring cells gets the same slot, so its
  /// vertex is shared.
  /// </summary>
  private int GetSplitVertexIndex(int x, int y, int z, int tetEdgeStart, int tetEdgeEnd)
  {
    int edgeVert = tetEdgeStart ^ tetEdgeEnd;
    
    // Ordering the corners makes (a,b) and (b,a) give the same slot.
    if (tetEdgeStart > tetEdgeEnd) {
      int swap = tetEdgeStart;
      tetEdgeStart = tetEdgeEnd;
      tetEdgeEnd = swap;
    }
    
    int vx = x + (tetEdgeStart & 1);
    int vy = y + ((tetEdgeStart & 2) >> 1);
    int vz = z + ((tetEdgeStart & 4) >> 2);
    
    int ox = edgeVert & 1;
    int oy = (edgeVert & 2) >> 1;
    int oz = (edgeVert & 4) >> 2;
    
    int gx = (vx << 1) + ox;
    int gy = (vy << 1) + oy;
    int gz = (vz << 1) + oz;
    
    int index = gx + gy * m_Steps * 2 + gz * m_LayerSteps * 4;

    return index;
  }
  
  /// <summary>
  /// Polygonises one tetrahedron of a cell on the non-fast path. The six possible edge points are
  /// the tetrahedron edges 0-1, 0-2, 0-3, 1-2, 1-3 and 2-3 in slots 0 to 5; only the edges the
  /// surface crosses get a ratio and an index, and the rest keep 0.5 and -1 and are never passed
  /// on.
  /// </summary>
  private void AddTetPolys(int tetID, int allVertexCoverMask, Vector3 cellPos, int x, int y, int z, ref float[] grid)
  {
    int unqVertexMask = 0;
    
    // Translates the cell's 8-bit mask to this tetrahedron's corners: tetrahedron 0 uses corners
    // 0, 1, 5 and 7, so a cell mask with only bit 5 set gives 4.
    for (int v = 0; v < 4; v++) {
      int vertMask = (1 << m_TetVerts[tetID*4 + v]);
      if ((allVertexCoverMask & vertMask) != 0) 
        unqVertexMask |= (1 << v);
    }
    
    if (unqVertexMask > 0 && unqVertexMask != 15)
    {   
      int tetVert0 = m_TetVerts[tetID*4+0];
      int tetVert1 = m_TetVerts[tetID*4+1];
      int tetVert2 = m_TetVerts[tetID*4+2];
      int tetVert3 = m_TetVerts[tetID*4+3];
      
      int id0 = -1;
      int id1 = -1;
      int id2 = -1;
      int id3 = -1;
      int id4 = -1;
      int id5 = -1;

      Vector3 pos0 = cellPos + m_CellVerts[tetVert0];
      Vector3 pos1 = cellPos + m_CellVerts[tetVert1];
      Vector3 pos2 = cellPos + m_CellVerts[tetVert2];
      Vector3 pos3 = cellPos + m_CellVerts[tetVert3];
      
      float ratio0 = 0.5f;
      float ratio1 = 0.5f;
      float ratio2 = 0.5f;
      float ratio3 = 0.5f;
      float ratio4 = 0.5f;
      float ratio5 = 0.5f;
      
      if (m_debugval != -1 && unqVertexMask != m_debugval)
        return;
      
      // Complementary masks, such as 1 and 14, 2 and 13, or 3 and 12, cut the same edges; they
      // differ only in which side lies above the surface.
      if (unqVertexMask == 1 ) {
        ratio0 = GetRatio(tetVert0, tetVert1, ref grid);
        ratio1 = GetRatio(tetVert0, tetVert2, ref grid);
        ratio2 = GetRatio(tetVert0, tetVert3, ref grid);
        
        id0 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert1);
        id1 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert2);
        id2 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert3);
      }
      else if (unqVertexMask == 2) {
        ratio0 = GetRatio(tetVert0, tetVert1, ref grid);
        ratio3 = GetRatio(tetVert1, tetVert2, ref grid);
        ratio4 = GetRatio(tetVert1, tetVert3, ref grid);
        
        id0 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert1);
        id3 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert2);
        id4 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert3);
      }
      else if (unqVertexMask == 3) {
        ratio1 = GetRatio(tetVert0, tetVert2, ref grid);
        ratio3 = GetRatio(tetVert1, tetVert2, ref grid);
        ratio4 = GetRatio(tetVert1, tetVert3, ref grid);
        ratio2 = GetRatio(tetVert0, tetVert3, ref grid);
        
        id1 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert2);
        id3 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert2);
        id4 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert3);
        id2 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert3);
      }
      else if (unqVertexMask == 4) {
        ratio1 = GetRatio(tetVert0, tetVert2, ref grid);
        ratio3 = GetRatio(tetVert1, tetVert2, ref grid);
        ratio5 = GetRatio(tetVert2, tetVert3, ref grid);

        id1 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert2);
        id3 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert2);
        id5 = GetSplitVertexIndex(x,y,z, tetVert2, tetVert3);
      }
      else if (unqVertexMask == 5) {
        ratio2 = GetRatio(tetVert0, tetVert3, ref grid);
        ratio5 = GetRatio(tetVert2, tetVert3, ref grid);
        ratio3 = GetRatio(tetVert1, tetVert2, ref grid);
        ratio0 = GetRatio(tetVert0, tetVert1, ref grid);
          
        id2 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert3);
        id5 = GetSplitVertexIndex(x,y,z, tetVert2, tetVert3);
        id3 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert2);
        id0 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert1);
      }
      else if (unqVertexMask == 6) {
        ratio4 = GetRatio(tetVert1, tetVert3, ref grid);
        ratio0 = GetRatio(tetVert0, tetVert1, ref grid);
        ratio1 = GetRatio(tetVert0, tetVert2, ref grid);
        ratio5 = GetRatio(tetVert2, tetVert3, ref grid);
          
        id4 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert3);
        id0 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert1);
        id1 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert2);
        id5 = GetSplitVertexIndex(x,y,z, tetVert2, tetVert3);
      }
      else if (unqVertexMask == 7) {
        ratio2 = GetRatio(tetVert0, tetVert3, ref grid);
        ratio5 = GetRatio(tetVert2, tetVert3, ref grid);
        ratio4 = GetRatio(tetVert1, tetVert3, ref grid);

        id2 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert3);
        id5 = GetSplitVertexIndex(x,y,z, tetVert2, tetVert3);
        id4 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert3);
      }
      else if (unqVertexMask == 8) {
        ratio2 = GetRatio(tetVert0, tetVert3, ref grid);
        ratio5 = GetRatio(tetVert2, tetVert3, ref grid);
        ratio4 = GetRatio(tetVert1, tetVert3, ref grid);
        
        id2 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert3);
        id5 = GetSplitVertexIndex(x,y,z, tetVert2, tetVert3);
        id4 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert3);
      }
      else if (unqVertexMask == 9) {
        ratio0 = GetRatio(tetVert0, tetVert1, ref grid);
        ratio4 = GetRatio(tetVert1, tetVert3, ref grid);
        ratio5 = GetRatio(tetVert2, tetVert3, ref grid);
        ratio1 = GetRatio(tetVert0, tetVert2, ref grid);
        
        id0 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert1);
        id4 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert3);
        id5 = GetSplitVertexIndex(x,y,z, tetVert2, tetVert3);
        id1 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert2);
      }
      else if (unqVertexMask == 10) {
        ratio0 = GetRatio(tetVert0, tetVert1, ref grid);
        ratio2 = GetRatio(tetVert0, tetVert3, ref grid);
        ratio5 = GetRatio(tetVert2, tetVert3, ref grid);
        ratio3 = GetRatio(tetVert1, tetVert2, ref grid);
        
        id0 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert1);
        id2 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert3);
        id5 = GetSplitVertexIndex(x,y,z, tetVert2, tetVert3);
        id3 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert2);
      }
      else if (unqVertexMask == 11) {
        ratio1 = GetRatio(tetVert0, tetVert2, ref grid);
        ratio3 = GetRatio(tetVert1, tetVert2, ref grid);
        ratio5 = GetRatio(tetVert2, tetVert3, ref grid);

        id1 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert2);
        id3 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert2);
        id5 = GetSplitVertexIndex(x,y,z, tetVert2, tetVert3);
      }
      else if (unqVertexMask == 12) {
        ratio3 = GetRatio(tetVert1, tetVert2, ref grid);
        ratio4 = GetRatio(tetVert1, tetVert3, ref grid);
        ratio2 = GetRatio(tetVert0, tetVert3, ref grid);
        ratio1 = GetRatio(tetVert0, tetVert2, ref grid);
          
        id3 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert2);
        id4 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert3);
        id2 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert3);
        id1 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert2);
      }
      else if (unqVertexMask == 13) {
        ratio0 = GetRatio(tetVert0, tetVert1, ref grid);
        ratio3 = GetRatio(tetVert1, tetVert2, ref grid);
        ratio4 = GetRatio(tetVert1, tetVert3, ref grid);
        
        id0 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert1);
        id3 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert2);
        id4 = GetSplitVertexIndex(x,y,z, tetVert1, tetVert3);
      }
      else if (unqVertexMask == 14) {
        ratio0 = GetRatio(tetVert0, tetVert1, ref grid);
        ratio1 = GetRatio(tetVert0, tetVert2, ref grid);
        ratio2 = GetRatio(tetVert0, tetVert3, ref grid);
        
        id0 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert1);
        id1 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert2);
        id2 = GetSplitVertexIndex(x,y,z, tetVert0, tetVert3);
      }

      Vector3 vert0 = Vector3.Lerp(pos0, pos1, ratio0);
      Vector3 vert1 = Vector3.Lerp(pos0, pos2, ratio1);
      Vector3 vert2 = Vector3.Lerp(pos0, pos3, ratio2);
      
      Vector3 vert3 = Vector3.Lerp(pos1, pos2, ratio3);
      Vector3 vert4 = Vector3.Lerp(pos1, pos3, ratio4);
      Vector3 vert5 = Vector3.Lerp(pos2, pos3, ratio5);

      // The reference corners passed to AddTetTriangle and AddTetQuad are exactly the tetrahedron
      // corners set in the mask; mask 5 (corners 0 and 2) passes pos0 and pos2.
      if (unqVertexMask == 1) {
        AddTetTriangle(pos0, vert0,vert1,vert2, id0,id1,id2);
      }
      else if (unqVertexMask == 2) {
        AddTetTriangle(pos1, vert0,vert3,vert4, id0,id3,id4);
      }
      else if (unqVertexMask == 3) {
        AddTetQuad(pos0, pos1, vert1,vert3,vert4,vert2, id1,id3,id4, id2);
      }
      else if (unqVertexMask == 4) {
        AddTetTriangle(pos2, vert1,vert3, vert5,  id1,id3, id5);
      }
      else if (unqVertexMask == 5) {
        AddTetQuad(pos0, pos2, vert2, vert5, vert3, vert0,  id2, id5, id3, id0);
      }
      else if (unqVertexMask == 6) {
        AddTetQuad(pos1, pos2,  vert4, vert0, vert1, vert5,    id4,id0,id1,id5);
      }
      else if (unqVertexMask == 7) {
        AddTetTriangle(pos2, pos1, pos0,  vert2,vert5,vert4, id2, id5, id4);
      }
      else if (unqVertexMask == 8) {
        AddTetTriangle(pos3,  vert2, vert5,vert4,  id2,id5, id4);
      }
      else if (unqVertexMask == 9) {
        AddTetQuad(pos0, pos3,  vert0, vert4, vert5, vert1  ,id0,id4,id5,id1);
      }
      else if (unqVertexMask == 10) {
        AddTetQuad(pos1,pos3,   vert0,vert2,vert5, vert3  ,id0,id2,id5,id3);
      }
      else if (unqVertexMask == 11) {
        AddTetTriangle(pos3,pos1,pos0, vert1,vert3,vert5,  id1,id3,id5);
      }
      else if (unqVertexMask == 12) {
        AddTetQuad(pos2,pos3,   vert3,vert4,vert2,vert1, id3,id4,id2,id1);
      }
      else if (unqVertexMask == 13) {
        AddTetTriangle(pos3,pos2,pos0,   vert0,vert3,vert4,   id0,id3,id4);
      }
      else if (unqVertexMask == 14) {
        AddTetTriangle(pos3,pos2,pos1,  vert0, vert1, vert2, id0, id1, id2);
      }
    }
  }
  
  /// <summary>
  /// Fast-path counterpart of AddTetPolys for all six tetrahedra of a cell. Edge points come from
  /// VertexPositionCalculator, which computes each point once per march, and winding is fixed per
  /// case rather than tested. Complementary masks list the same edges in reverse order: mask 1
  /// emits edges (0-1, 0-3, 0-2) and mask 14 emits (0-1, 0-2, 0-3).
  /// </summary>
  private void AddTetPolysFast(int allVertexCoverMask, Vector3 cellPos, int x, int y, int z, ref float[] grid)
  {
    // Must come before the split lookups, because it sets the cell coordinates and corner values
    // the calculator uses and clears its per-cell index cache.
    m_VertexPos.SetBasePos(x,y,z, ref grid, cellPos);
    
    for (int tetID = 0; tetID < 6; tetID ++) {

      int unqVertexMask = 0;
      
      for (int v = 0; v < 4; v++) {
        int vertMask = (1 << m_TetVerts[tetID*4 + v]);
        if ((allVertexCoverMask & vertMask) != 0) 
          unqVertexMask |= (1 << v);
      }
      
      if (m_debugval != -1 && unqVertexMask != m_debugval)
        continue;
      
        
      if (unqVertexMask > 0 && unqVertexMask != 15)
      {   
        int tetVert0 = m_TetVerts[tetID*4+0];
        int tetVert1 = m_TetVerts[tetID*4+1];
        int tetVert2 = m_TetVerts[tetID*4+2];
        int tetVert3 = m_TetVerts[tetID*4+3];
        
        
        switch(unqVertexMask)
        {
          case 1 :
          {
            int id0 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert1);
            int id1 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert2);
            int id2 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert3);
        
            AddTetTriangleFast( id0,id2,id1);
            break;
          }
          
          case 2 :
          {
            int id0 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert1);
            int id1 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert2);
            int id2 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert3);
            
            AddTetTriangleFast( id0,id1,id2);
            break;
          }
          
          case 3 :
          {
            int id0 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert2);
            int id1 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert2);
            int id2 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert3);
            int id3 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert3);
            
            AddTetQuadFast( id0,id1,id2,id3);
            break;
          }
          
          case 4 :
          {
            int id0 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert2);
            int id1 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert2);
            int id2 = m_VertexPos.GetSplitVertexIndex(tetVert2, tetVert3);
            
            AddTetTriangleFast( id0,id2,id1);
            break;
          }
            
          case 5 :
          {
            int id0 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert3);
            int id1 = m_VertexPos.GetSplitVertexIndex(tetVert2, tetVert3);
            int id2 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert2);
            int id3 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert1);
          
            AddTetQuadFast( id0,id1,id2,id3);
            break;
          }
      
          case 6 :
          {
            int id0 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert3);
            int id1 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert1);
            int id2 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert2);
            int id3 = m_VertexPos.GetSplitVertexIndex(tetVert2, tetVert3);
       
            AddTetQuadFast( id0,id1,id2,id3);
            break;
          }
          
          case 7 :
          {
            int id0 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert3);
            int id1 = m_VertexPos.GetSplitVertexIndex(tetVert2, tetVert3);
            int id2 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert3);
         
            AddTetTriangleFast( id0,id1,id2);
            break;
          }
          
          case 8 :
          {
            int id0 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert3);
            int id1 = m_VertexPos.GetSplitVertexIndex(tetVert2, tetVert3);
            int id2 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert3);
         
            AddTetTriangleFast( id0,id2,id1);
            break;
          }

          case 9 :
          {
            int id0 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert1);
            int id1 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert3);
            int id2 = m_VertexPos.GetSplitVertexIndex(tetVert2, tetVert3);
            int id3 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert2);
            
            AddTetQuadFast(id0,id1,id2,id3);
            break;
          }
          
          case 10 :
          {
            int id0 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert1);
            int id1 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert3);
            int id2 = m_VertexPos.GetSplitVertexIndex(tetVert2, tetVert3);
            int id3 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert2);
            
            AddTetQuadFast(id2,id1,id0,id3);
            break;
          }
    
          case 11 :
          {
            int id0 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert2);
            int id1 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert2);
            int id2 = m_VertexPos.GetSplitVertexIndex(tetVert2, tetVert3);
            
            AddTetTriangleFast( id0,id1,id2);
            break;
          }
        
          case 12 :
          {
            int id0 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert2);
            int id1 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert3);
            int id2 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert3);
            int id3 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert2);
            
            AddTetQuadFast(id2,id1,id0,id3);
            break;
          }
          
          case 13 :
          {
            int id0 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert1);
            int id1 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert2);
            int id2 = m_VertexPos.GetSplitVertexIndex(tetVert1, tetVert3);
            
            AddTetTriangleFast( id0,id2,id1);
            break;
          }
          
          case 14 :
          {
            int id0 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert1);
            int id1 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert2);
            int id2 = m_VertexPos.GetSplitVertexIndex(tetVert0, tetVert3);
            
            AddTetTriangleFast( id0,id1,id2);
            break;
          }
        }
      }
    }
  }
  
  /// <summary>
  /// Marches into a MeshBuilder. The vertex calculator is resized first, which also starts a new
  /// vertex generation, and is installed as the builder's vertex source before any cell is visited;
  /// Finish runs after either march.
  /// </summary>
  [CodeStandardsIgnore]
  public bool March(MeshBuilder target, Vector3 centre, Vector3 scale, int steps, float smoothness, float surfaceValue, bool marchFast, int subScale) {
    m_VertexPos.SetScale(steps, steps*steps);
    
    m_MeshBuilder = target;
    m_MeshBuilder.SetVertexSource(m_VertexPos);
    m_Target = null;
    
    // marchFast chooses block flooding over the full sweep, while m_FastPoly, left as the caller
    // set it, chooses the polygon path.
    if (marchFast) {
      MarchFast(centre, scale, steps, smoothness, surfaceValue, subScale);
    }
    else {
      March(centre, scale, steps, smoothness, surfaceValue);
    }
    
    m_MeshBuilder.Finish();

    return true;
  }
  
  /// <summary>
  /// Marches into an SMesh with the full sweep and forces the non-fast polygon path, since the fast
  /// path writes only to a MeshBuilder.
  /// </summary>
  [CodeStandardsIgnore]
  public bool March(SMesh target, Vector3 centre, Vector3 scale, int steps, float smoothness, float surfaceValue, bool fixMesh, float thinThresh, float closeThresh) {
    m_Target = target;
    m_MeshBuilder = null;
    m_FastPoly = false;
    
    March(centre, scale, steps, smoothness, surfaceValue);
    
    // Optional cleanup; the merge distance scales with the cell diagonal, so scale (1,1,1) and
    // closeThresh 0.1 merge vertices closer than about 0.173.
    if (fixMesh)
    {
      m_Target.RebuildEdges();
      m_Target.RemoveDegenerateFaces();
      m_Target.FixFlippedFaces();
      m_Target.MergeCloseVerts(m_Scale.magnitude * closeThresh);
      m_Target.FixThinFaces(thinThresh);
      m_Target.RemoveEarFaces();
    }
    
    return true;
  }

  /// <summary>
  /// Full sweep over every cell of the grid; fewer than two steps returns false before any state is
  /// changed.
  /// </summary>
  private bool March(Vector3 centre, Vector3 scale, int steps, float smoothness, float surfaceValue)
  {
    if (steps < 2)
      return false;
    
    // Centres the grid; steps 10 and scale 1 give an origin of (-5,-5,-5).
    Vector3 origin = new Vector3(steps * (-0.5f * scale.x), steps * (-0.5f * scale.y), steps * (-0.5f * scale.z) );
    
    m_Scale = scale;
    m_Origin = origin;
    m_Position = centre;
    
    m_Steps = steps;
    m_LayerSteps = steps*steps;

    m_Surface = Mathf.Max(surfaceValue, 0);
    m_Smoothness = Mathf.Clamp01(smoothness);
    
    // BuildTables needs m_Scale and BuildValueCache needs m_Steps and m_Position, so both run
    // after these assignments.
    BuildTables();
    BuildValueCache();
    
    float[] grid = new float[8];
    
    // Cells run from 0 to steps-2, so the far corner of each cell stays at or below steps-1.
    int stopx = steps-1;
    int stopy = steps-1;
    int stopz = steps-1;

    for (int z = 0; z < stopz; z++)
    {
      for (int y = 0; y < stopy; y++)
      {
        for (int x = 0; x < stopx; x++)
        {
          int maskval = 0;
          
          int pos = 0;
          // Corner bit pos is cx + 2*cy + 4*cz, the same order as m_CellVerts.
          for (int cz = 0; cz < 2; cz++)
          {
            for (int cy = 0; cy < 2; cy++)
            {
              for (int cx = 0; cx < 2; cx++)
              {
                int gx = x + cx;
                int gy = y + cy;
                int gz = z + cz;
                
                float val = 0f;
                
                // Only interior points are sampled; points on the outer shell read as 0, which
                // never exceeds the non-negative surface value, so the surface is closed off at
                // the grid boundary.
                if (gx > 0 && gx < stopx && gy > 0 && gy < stopy && gz > 0 && gz < stopz) {
                  val = GetValue(x+cx,y+cy,z+cz);
                }
                
                if (val > m_Surface)
                  maskval |= (1 << pos);
                  
                grid[pos] = val;
                pos++;
              }
            }
          }

          // Masks 0 and 255 put all corners on one side, so no tetrahedron in the cell can cross
          // the surface.
          if (maskval != 0 && maskval != 255)
          {
            // World position of corner 0; tetrahedron corners are this plus the m_CellVerts
            // offsets.
            Vector3 cellPos = GetPos(x,y,z) + m_Position;
            
            if (m_FastPoly) {
              AddTetPolysFast(maskval, cellPos, x,y,z, ref grid);
            }
            else {
            
              for (int tetID = 0; tetID < 6; tetID ++) {
                AddTetPolys(tetID, maskval, cellPos, x,y,z, ref grid);
              }
            }
          }
        }
      }
    }
    
    return true;
  }
  
  /// <summary>
  /// Computes and caches split-vertex positions and summed normals for the fast path, keyed by the
  /// same doubled-lattice index as MeshMarcher.GetSplitVertexIndex. SetScale runs once per march,
  /// SetBasePos once per cell, and GetSplitVertexIndex once per edge; a generation flag ensures
  /// each position is computed only once per march, while SetNormal keeps adding face normals into
  /// it.
  /// </summary>
  public class VertexPositionCalculator
  {
    int m_x;
    int m_y;
    int m_z;
    Vector3 m_BasePos;
    int m_Steps;
    int m_LayerSteps;
    /// <summary>
    /// Per-cell cache of split indices by corner pair, with -1 meaning empty.
    /// </summary>
    int[,] m_IndexCache;
    float[] m_Grid;
    
    Vector3[] m_VertMapPos = null;
    Vector3[] m_VertMapNorm = null;
    /// <summary>
    /// A slot is valid for the current march only while its flag equals m_CurrentFlag.
    /// </summary>
    int[] m_VertMapFlag = null;
    int m_VertMapLimit = 0;
    int m_CurrentFlag = 0;
    
    Vector3[] m_CellVerts;
    MeshMarcher m_Marcher;
    
    public VertexPositionCalculator(MeshMarcher marcher, Vector3[] cellVerts)
    {
      m_IndexCache = new int[8,8];
      ClearCache();
      
      m_CellVerts = cellVerts;
      m_Marcher = marcher;
    }
    
    /// <summary>
    /// Keeps the caller's corner-value array itself, not a copy, so its values must stay unchanged
    /// until this cell's edges have been resolved.
    /// </summary>
    public void SetBasePos(int x, int y, int z, ref float[] grid, Vector3 basePos)
    {
      m_x = x;
      m_y = y;
      m_z = z;
      m_BasePos = basePos;
      m_Grid = grid;
      
      ClearCache();
    }
  
    /// <summary>
    /// Grows the position, normal and flag arrays to 8*(steps+1)^3 entries and bumps the
    /// generation, so slots written by an earlier march are recomputed.
    /// </summary>
    public void SetScale(int steps, int layerSteps)
    {
      m_Steps = steps;
      m_LayerSteps = layerSteps;
      
      int max = (steps + 1) * (steps + 1) * (steps + 1);
    
      m_VertMapLimit = max * 8;
      if (m_VertMapPos == null || m_VertMapPos.Length < m_VertMapLimit)
        m_VertMapPos = new Vector3[ m_VertMapLimit ];
      
      if (m_VertMapNorm == null || m_VertMapNorm.Length < m_VertMapLimit)
        m_VertMapNorm = new Vector3[ m_VertMapLimit ];
      
      if ( m_VertMapFlag == null || m_VertMapFlag.Length < m_VertMapLimit )
        m_VertMapFlag = new int[ m_VertMapLimit ];
      
      ClearCache();
      m_CurrentFlag++;
    }
    
    public int GetMaxIndex()
    {
      return m_VertMapLimit;
    }
    
    public Vector3 GetPosition(int id) {
      return m_VertMapPos[id];
    }
    
    /// <summary>
    /// Normals are stored as unnormalised sums of face normals; normalising here gives their
    /// average direction.
    /// </summary>
    public Vector3 GetNormal(int id) {
      return m_VertMapNorm[id].normalized;
    }
    
    public void SetNormal(int id, Vector3 norm) {
      m_VertMapNorm[id] += norm;
    }

    private void ClearCache()
    {
      for (int i = 0; i < 8; i++) {
      for (int j = 0; j < 8; j++) {
        m_IndexCache[i,j] = -1;
      }
      }
    }

    /// <summary>
    /// Returns the slot for the edge between two cell corners and computes its position the first
    /// time the edge is met in this march: the GetRatio fraction interpolates between the
    /// cell-local corner offsets, and the cell's base position is added. The normal sum is reset at
    /// the same moment, so sums from an earlier march do not carry over.
    /// </summary>
    public int GetSplitVertexIndex(int startVert, int endVert)
    {
      if (m_IndexCache[startVert,endVert] != -1)
        return m_IndexCache[startVert,endVert];
      
      int high = endVert;
      int low = startVert;
      if (high < low) {
        int swap = low;
        low = high;
        high = swap;
      }
      
      int edgeVert = low ^ high;
      
      int vx = m_x + (low & 1);
      int vy = m_y + ((low & 2) >> 1);
      int vz = m_z + ((low & 4) >> 2);
      
      int ox = edgeVert & 1;
      int oy = (edgeVert & 2) >> 1;
      int oz = (edgeVert & 4) >> 2;
      
      int gx = (vx << 1) + ox;
      int gy = (vy << 1) + oy;
      int gz = (vz << 1) + oz;
      
      int index = gx + gy * m_Steps * 2 + gz * m_LayerSteps * 4;
      
      // Stored under the ordered pair; a lookup with the corners reversed recomputes the index but
      // still meets the per-march flag check below.
      m_IndexCache[low,high] = index;
      
      
      if (m_VertMapFlag[index] != m_CurrentFlag)
      {
        float ratio = m_Marcher.GetRatio(low, high, ref m_Grid);
        m_VertMapPos[index] = m_BasePos + Vector3.Lerp(m_CellVerts[low], m_CellVerts[high], ratio);
        m_VertMapNorm[index] = VectorUtils.zero3;
        m_VertMapFlag[index] = m_CurrentFlag;
      }
      
      return index;
    }
  }
  
  /// <summary>
  /// Block coordinates queued by MarchFast.
  /// </summary>
  private class Cell
  {
    public int m_x;
    public int m_y;
    public int m_z;
    
    public Cell(int x, int y, int z) {
      m_x = x;
      m_y = y;
      m_z = z;
    }
  }
  
  /// <summary>
  /// Only Unconsidered blocks can be queued; Pending and Finished blocks are never queued again.
  /// </summary>
  private enum CellState
  {
    Unconsidered = 0,
    Pending = 1,
    Finished = 2
  };
  
  /// <summary>
  /// Flood-fill march: block corners are tested at coarse resolution, and only blocks reached from
  /// a seed through faces with above-surface corners are marched cell by cell. Because each block
  /// is queued at most once, the loop ends after at most m_SubStepStop^3 blocks.
  /// </summary>
  private bool MarchFast(Vector3 centre, Vector3 scale, int steps, float smoothness, float surfaceValue, int subscale)
  { 
    if (steps < 2)
      return false;
    
    Vector3 origin = new Vector3(steps * (-0.5f * scale.x), steps * (-0.5f * scale.y), steps * (-0.5f * scale.z) );
    
    m_Scale = scale;
    m_Origin = origin;
    m_Position = centre;
    
    m_Steps = steps;
    m_LayerSteps = steps*steps;

    m_Surface = Mathf.Max(surfaceValue, 0);
    m_Smoothness = Mathf.Clamp01(smoothness);
    
    BuildTables();
    BuildValueCache();
    
    m_SubScale = subscale;
    // Blocks per axis, rounded up; steps 10 and subscale 4 give 3.
    m_SubStepStop = (m_Steps + m_SubScale - 1) / m_SubScale;
    
    Queue<Cell> pending = new Queue<Cell>();
    float[] grid = new float[8];
    
    CellState[,,] cellStates = new CellState[m_SubStepStop,m_SubStepStop,m_SubStepStop];
    
    Vector3 pt0;
    int startIndex = 0;

    // Seeds come from the data source until it returns false, and each is mapped to a block by
    // truncating its offset from the grid corner. With centre 0, scale 1, steps 10 and subscale 4,
    // point (1,0,0) has offset (6,5,5) and lands in block (1,1,1). AddToPending drops blocks that
    // are out of range.
    while (m_Data.GetStartPos(startIndex, out pt0)) {

      Vector3 scaled = m_Scale * m_SubScale;
      
      Vector3 startPos = pt0 - m_Origin - m_Position;
      int startx = (int)( startPos.x / scaled.x );
      int starty = (int)( startPos.y / scaled.y );
      int startz = (int)( startPos.z / scaled.z );
      
      AddToPending(pending, cellStates, startx, starty, startz);
      
      startIndex++;
    }
    
    while (pending.Count > 0)
    {
      Cell cube = pending.Dequeue();
      // The block's corner values go into grid, and marking it Finished before expanding keeps it
      // from being queued again.
      int maskVal = GetMaskVal(cube.m_x, cube.m_y, cube.m_z, ref grid);
      cellStates[cube.m_x, cube.m_y, cube.m_z] = CellState.Finished;
      
      // A block with no corner above the surface neither spreads nor is marched.
      if (maskVal == 0)
        continue;
      
      // Each neighbour across a face is queued when any of that face's four corner bits is set: 15
      // is the low-z face, 240 high-z, 204 high-y, 51 low-y, 170 high-x and 85 low-x.
      if ((maskVal & 15) != 0) {
        AddToPending(pending, cellStates, cube.m_x, cube.m_y, cube.m_z-1);
      }
      
      if ((maskVal & 240) != 0) {
        AddToPending(pending, cellStates, cube.m_x, cube.m_y, cube.m_z+1);
      }
      
      if ((maskVal & 204) != 0) {
        AddToPending(pending, cellStates, cube.m_x, cube.m_y+1, cube.m_z);
      }
      
      if ((maskVal & 51) != 0) {
        AddToPending(pending, cellStates, cube.m_x, cube.m_y-1, cube.m_z);
      }
      
      if ((maskVal & 170) != 0) {
        AddToPending(pending, cellStates, cube.m_x+1, cube.m_y, cube.m_z);
      }
      
      if ((maskVal & 85) != 0) {
        AddToPending(pending, cellStates, cube.m_x-1, cube.m_y, cube.m_z);
      }
  
      // A block whose eight coarse corners are all above the surface still spreads to its
      // neighbours but is not marched.
      if (maskVal != 255) {
        SubMarch(cube.m_x, cube.m_y, cube.m_z);
      }
    }
    
    return true;
  }
  
  /// <summary>
  /// Queues a block only if it lies inside the block grid and has not been queued before.
  /// </summary>
  void AddToPending(Queue<Cell> queue, CellState[,,] state, int x, int y, int z)
  {
    if (x < 0 || x >= m_SubStepStop || y < 0 || y >= m_SubStepStop || z < 0 || z >= m_SubStepStop)
      return;
  
    if (state[x,y,z] == CellState.Unconsidered) {
      state[x,y,z] = CellState.Pending;
      queue.Enqueue( new Cell(x,y,z) );
    }
  }
  
  /// <summary>
  /// Builds the 8-bit corner mask of a block from fine-grid samples at its corners, using the same
  /// bit order and interior rule as the full sweep; with subscale 4, block (1,1,1) reads points
  /// (4,4,4) to (8,8,8).
  /// </summary>
  int GetMaskVal(int x, int y, int z, ref float[] grid)
  {
    int stop = m_Steps-1;
    
    int maskval = 0;
    int pos = 0;
    for (int cz = 0; cz < 2; cz++)
    {
      for (int cy = 0; cy < 2; cy++)
      {  
        for (int cx = 0; cx < 2; cx++)
        {
          int gx = (x + cx) * m_SubScale;
          int gy = (y + cy) * m_SubScale;
          int gz = (z + cz) * m_SubScale;
          
          float val = 0f;
          
          if (gx > 0 && gx < stop && gy > 0 && gy < stop && gz > 0 && gz < stop) {
            val = GetValue((x+cx)*m_SubScale,(y+cy)*m_SubScale,(z+cz)*m_SubScale);
          }
          
          if (val > m_Surface)
            maskval |= (1 << pos);
            
          grid[pos] = val;
          pos++;
        }
      }
    }
    
    return maskval;
  }
  
  /// <summary>
  /// Marches the subscale^3 fine cells of one block in the same way as the full sweep. When steps
  /// is not a multiple of subscale, the last blocks reach past the grid, but their outside corners
  /// read 0 through the interior test, so no sample outside the grid is requested.
  /// </summary>
  bool SubMarch(int subX, int subY, int subZ)
  {  
    float[] grid = new float[8];
    int stop = m_Steps-1;
    
    for (int z = (subZ) * m_SubScale, baseZ = z + m_SubScale; z < baseZ ; z++)
    {
      for (int y = (subY) * m_SubScale, baseY = y + m_SubScale; y < baseY ; y++)
      {
        for (int x = (subX) * m_SubScale, baseX = x + m_SubScale; x < baseX ; x++)
        {
          int maskval = 0;
          int pos = 0;
          for (int cz = 0; cz < 2; cz++)
          {
            for (int cy = 0; cy < 2; cy++)
            {  
              for (int cx = 0; cx < 2; cx++)
              {
                int gx = x + cx;
                int gy = y + cy;
                int gz = z + cz;
                
                float val = 0f;
                
                if (gx > 0 && gx < stop && gy > 0 && gy < stop && gz > 0 && gz < stop)
                {
                  val = GetValue(x+cx,y+cy,z+cz);
                }
                
                if (val > m_Surface)
                  maskval |= (1 << pos);
                  
                grid[pos] = val;
                pos++;
              }
            }
          }
  
          if (maskval != 0 && maskval != 255)
          {
            Vector3 cellPos = GetPos(x,y,z) + m_Position;
            
            if (m_FastPoly) {
              AddTetPolysFast(maskval, cellPos, x,y,z, ref grid);
            }
            else {  
              for (int tetID = 0; tetID < 6; tetID ++) {
                AddTetPolys(tetID, maskval, cellPos, x,y,z, ref grid);
              }
            }
          }
        }
      }
    }
    
    return true;
  }
}
}
