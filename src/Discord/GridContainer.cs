/*
 * Stores objects in a flat grid of square cells on the x and z axes, hashing each cell index pair
 * to a bucket, so that radius queries read only nearby buckets instead of every object. Add,
 * Remove and Update place entries by position, and pooled entries and buckets are reused so
 * objects can move often. Query picks between probing the covered cells and scanning every
 * non-empty bucket, and either way it checks the exact distance to each candidate. Callers must
 * pass the position an object was stored with whenever they update or remove it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{
  public class GridContainer<T>
  {
    public class ObjectInfo<U>
    {
      public Vector3 m_Position;
      public U m_Object;
    }

    /// <summary>
    /// Edge length of one cell in world units. The y axis never affects which cell an object falls
    /// in.
    /// </summary>
    private int m_GridSize = 10;

    /// <summary>
    /// Holds the same buckets as m_RawGrid, looked up by hash. Add and Remove keep the two in step,
    /// and empty buckets are dropped from both.
    /// </summary>
    Dictionary<uint, List<ObjectInfo<T>>> m_HashedGrid = new Dictionary<uint, List<ObjectInfo<T>>>();
    List<List<ObjectInfo<T>>> m_RawGrid = new List<List<ObjectInfo<T>>>();

    Stack<ObjectInfo<T>> m_FreeInfos = new Stack<ObjectInfo<T>>();
    /// <summary>
    /// Reused on every probing Query so that a bucket reached from two colliding cells is read only
    /// once.
    /// </summary>
    HashSet<uint> m_ProbedHashes = new HashSet<uint>();
    Stack<List<ObjectInfo<T>>> m_FreeBuckets = new Stack<List<ObjectInfo<T>>>();

    /// <summary>
    /// Different cells whose hashes collide share one bucket; Query scans each bucket once and
    /// still checks the real distance.
    /// </summary>
    private uint GetHash(int indexX, int indexZ)
    {
      return Noise.FastRaw2D((uint)indexX, (uint)indexZ);
    }

    private uint GetHash(Vector3 position)
    {
      // The casts truncate toward zero, so a position of (25, 0, 7) falls in cell (2, 0).
      int x = (int)(position.x / m_GridSize);
      int z = (int)(position.z / m_GridSize);

      return GetHash(x, z);
    }

    private ObjectInfo<T> GetFreeInfo(Vector3 position, T obj)
    {
      ObjectInfo<T> freeInfo;
      if (m_FreeInfos.Count > 0)
      {
        freeInfo = m_FreeInfos.Pop();
      }
      else
      {
        freeInfo = new ObjectInfo<T>();
      }

      freeInfo.m_Position = position;
      freeInfo.m_Object = obj;

      return freeInfo;
    }

    private List<ObjectInfo<T>> GetFreeBucket()
    {
      List<ObjectInfo<T>> freeBucket;
      if (m_FreeBuckets.Count > 0)
      {
        freeBucket = m_FreeBuckets.Pop();
      }
      else
      {
        freeBucket = new List<ObjectInfo<T>>();
      }

      return freeBucket;
    }

    /// <summary>
    /// Removing and adding again is needed only when the object crosses into a bucket with a
    /// different hash. If the hash stays the same but the object is not found, nothing is added.
    /// </summary>
    public void Update(Vector3 oldPosition, Vector3 newPosition, T obj)
    {
      uint oldHash = GetHash(oldPosition);
      uint newHash = GetHash(newPosition);

      // If these are equal, we can just avoid all this nonsense.
      if (oldHash == newHash)
      {
        List<ObjectInfo<T>> objs = null;
        if (m_HashedGrid.TryGetValue(oldHash, out objs) == true)
        {
          int index = Find(objs, obj);
          if (index >= 0)
          {
            objs[index].m_Position = newPosition;
          }
        }
        return;
      }

      // If oldPosition is not where the object was stored, Remove finds nothing and Add inserts a
      // second entry.
      Remove(oldPosition, obj);
      Add(newPosition, obj);
    }

    private int Find(List<ObjectInfo<T>> infos, T obj)
    {
      int count = infos.Count;
      for (int i = 0; i < count; ++i)
      {
        // Matching uses reference identity rather than Equals.
        if (ReferenceEquals(infos[i].m_Object, obj) == true)
        {
          return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// Duplicates are not checked, so adding the same object twice stores two entries.
    /// </summary>
    public void Add(Vector3 position, T obj)
    {
      uint hash = GetHash(position);

      List<ObjectInfo<T>> objs = null;
      if (m_HashedGrid.TryGetValue(hash, out objs) == false)
      {
        objs = GetFreeBucket();

        m_HashedGrid[hash] = objs;
        m_RawGrid.Add(objs);
      }

      objs.Add(GetFreeInfo(position, obj));
    }

    public void Remove(Vector3 position, T obj)
    {
      uint hash = GetHash(position);
      List<ObjectInfo<T>> objs = null;
      if (m_HashedGrid.TryGetValue(hash, out objs) == true)
      {
        int index = Find(objs, obj);
        if (index != -1)
        {
          m_FreeInfos.Push(objs[index]);
          objs.RemoveAt(index);
          if (objs.Count == 0)
          {
            // An emptied bucket goes back to the pool and leaves both maps, so m_RawGrid.Count
            // stays equal to the number of non-empty buckets.
            m_FreeBuckets.Push(objs);
            m_HashedGrid.Remove(hash);
            m_RawGrid.Remove(objs);
          }
        }
      }
    }

    public void Query(Vector3 position, float radius, List<T> result, bool ignoreY = false)
    {
      result.Clear();

      float sq = radius * radius;

      // For x = 15 and radius 7 this gives minX = 8 / 10 = 0 and maxX = 22 / 10 = 2, so three
      // columns of cells are covered.
      int minX = (int)(position.x - radius) / m_GridSize;
      int maxX = (int)(position.x + radius) / m_GridSize;
      int minZ = (int)(position.z - radius) / m_GridSize;
      int maxZ = (int)(position.z + radius) / m_GridSize;

      int minY = 0;
      int maxY = 0;

      int xs = maxX - minX + 1;
      // The y range is fixed at one layer, so numCells is really the x count times the z count.
      int ys = maxY - minY + 1;
      int zs = maxZ - minZ + 1;
      int numCells = xs * ys * zs;

      // If the quantity of cells is a lot less than the number of baked cells, probe more
      if (numCells < m_RawGrid.Count)
      {
        m_ProbedHashes.Clear();
        for (int x = minX; x <= maxX; ++x)
        {
          for (int z = minZ; z <= maxZ; ++z)
          {
            uint hash = GetHash(x, z);
            List<ObjectInfo<T>> bucket = null;
            // The hash is recorded before the lookup, so an empty cell also counts as probed.
            if (m_ProbedHashes.Add(hash) && m_HashedGrid.TryGetValue(hash, out bucket) == true)
            {
              int count = bucket.Count;
              for (int o = 0; o < count; ++o)
              {
                Vector3 p = position - bucket[o].m_Position;
                // With ignoreY the test becomes a flat circle, and without it a sphere checked
                // only against the x and z cells.
                if (ignoreY == true)
                {
                  p.y = 0.0f;
                }

                float dotp = p.sqrMagnitude;
                if (dotp <= sq)
                {
                  result.Add(bucket[o].m_Object);
                }
              }
            }
          }
        }
      }
      else
      {
        // If there are few baked cells, just search all cells;
        int count = m_RawGrid.Count;
        for (int i = 0; i < count; ++i)
        {
          List<ObjectInfo<T>> objs = m_RawGrid[i];

          int oc = objs.Count;
          for (int o = 0; o < oc; ++o)
          {
            float dotp;
            if (ignoreY == true)
            {
              Vector3 p = position - objs[o].m_Position;
              p.y = 0.0f;
              dotp = p.sqrMagnitude;
            }
            else
            {
              dotp = VectorUtils.DistanceSq(position, objs[o].m_Position);
            }
            if (dotp <= sq)
            {
              result.Add(objs[o].m_Object);
            }
          }
        }
      }
    }

    /// <summary>
    /// Every stored object is returned, grouped by bucket, and the result list is cleared first.
    /// </summary>
    public void QueryAll(ref List<T> result)
    {
      result.Clear();

      int count = m_RawGrid.Count;
      for (int i = 0; i < count; ++i)
      {
        List<ObjectInfo<T>> objs = m_RawGrid[i];
        int oc = objs.Count;
        for (int o = 0; o < oc; ++o)
        {
          result.Add(objs[o].m_Object);
        }
      }
    }
  }
}
