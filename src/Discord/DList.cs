/*
 * Intrusive doubly linked list: each node stores its own next, previous and parent list, so a node
 * sits in at most one list, and every insert first detaches it from wherever it is. DObjRefNode
 * wraps an arbitrary value so it can be linked, and DPool recycles nodes by keeping released ones
 * in its own list. The count is kept in step by every insert and remove.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Discord
{
	/// <summary>
	/// The self-referencing constraint lets a node type link directly to its own subclass.
	/// </summary>
	public class DListNode<ObjType> where ObjType:DListNode<ObjType>, new()
  {
    /// <summary>
    /// Links are NonSerialized, so list membership is lost when the object is serialized.
    /// </summary>
    [NonSerialized]
    private ObjType m_Next;
    [NonSerialized]
    private ObjType m_Prev;
    [NonSerialized]
    private DList<ObjType> m_Parent;

    public bool HasPrev { get { return (m_Prev != null); } }
    public bool HasNext { get { return (m_Next != null); } }

    public ObjType Next { get{return m_Next;} set{m_Next = value;} }
    public ObjType Prev { get{return m_Prev;} set{m_Prev = value;} }
    public DList<ObjType> Parent { get{return m_Parent;} set{m_Parent = value;} }

    public bool InList { get {return m_Parent != null;} }

    /// <summary>
    /// Reference comparison against the owning list.
    /// </summary>
    public bool ParentIs(DList<ObjType> test)
    {
      return test == m_Parent;
    }

    /// <summary>
    /// Detaches the node from its owning list; a node in no list counts as success.
    /// </summary>
    public bool Remove()
    {
      if(m_Parent != null)
      {
        return m_Parent.RemoveNode(this);
      }
      return true;
    }
  }

  /// <summary>
  /// Node that carries a plain value in m_Ref.
  /// </summary>
  public class DObjRefNode<ObjType> : DListNode<DObjRefNode<ObjType>>
  {
    public ObjType m_Ref;

    public DObjRefNode()
    {
    }

    public DObjRefNode(ObjType value)
    {
      m_Ref = value;
    }
  }

  /// <summary>
  /// Count, root and tail are maintained only through the methods below; editing node links
  /// directly bypasses them.
  /// </summary>
  public class DList<ObjType> : IEnumerable<ObjType>
    where ObjType:DListNode<ObjType>, new()
  {
    [NonSerialized]
    private ObjType m_Tail;
    [NonSerialized]
    private ObjType m_Root;
    [NonSerialized]
    private int m_ChildCount;

    #region accessors
    public int Count{get{return m_ChildCount;} }
    public ObjType Root { get{return m_Root;} }
    public ObjType Tail { get{return m_Tail;} }
    public bool HasRoot { get { return (m_Root != null); } }
    public bool HasTail { get { return (m_Tail != null); } }
    public ObjType this[int i]{get{return Get(i);}}

    private ObjType SetRoot { set{ m_Root = value;} }
    private ObjType SetTail { set{ m_Tail = value;} }
    #endregion

    /// <summary>
    /// Collects the nodes and sorts them, then re-appends each with InsertAtEnd, which detaches and
    /// appends. For example, [C,A,B] becomes [C,B,A], then [C,A,B], then [A,B,C]. It allocates a
    /// new List on each call.
    /// </summary>
    public void Sort(IComparer<ObjType> comparer)
    {
      if(m_ChildCount > 1)
      {
        int count = m_ChildCount;
        List<ObjType> nodes = new List<ObjType>(m_ChildCount);
        ObjType curr = Root;
        int counter = 0;
        while(curr != null)
        {
          nodes.Add(curr);
          curr = curr.Next;
          counter += 1;
        }
        nodes.Sort(comparer);
        for(int i = 0; i < count; i++)
        {
          InsertAtEnd(nodes[i]);
        }
      }
    }

    //remove 'node' from the list. Returns true if the node was removed successfully. 
    public bool RemoveNode(DListNode<ObjType> node)
    {
      // A node owned by another list is handed to that list's RemoveNode.
      if (node != null && node.InList)
      {
        if (node.ParentIs(this))
        {
          // The tail is fixed before the links change, because Tail.Prev is read from the node
          // being removed.
          if (HasRoot)
          {
            //repair the linked list
            if (node == Tail)
            {
              SetTail = Tail.Prev;
            }
            if (node.HasPrev)
            {
              ObjType prev = node.Prev;
              prev.Next = node.Next;
              if (node.HasNext)
              {
                ObjType next = node.Next;
                next.Prev = node.Prev;
              }
            }
            else
            {
              SetRoot = Root.Next;
              if (HasRoot)
              {
                ObjType root = Root;
                root.Prev = null;
              }
            }
            m_ChildCount -= 1;
          }

          // Clearing the links lets the node be inserted anywhere afterwards.
          node.Parent = null;
          node.Next = null;
          node.Prev = null;
          return true;
        }
        else
        {
          return node.Parent.RemoveNode(node);
        }
      }
      return false;
    }

    #region collection enumerators
    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    /// <summary>
    /// Reads Next after each yield, so removing the yielded node (which nulls its Next) ends the
    /// enumeration early.
    /// </summary>
    public IEnumerator<ObjType> GetEnumerator ()
    {
      ObjType curr = Root;
      while(curr != null)
      {
        yield return curr;
        curr = curr.Next;
      }
    }
    #endregion

    //remove all well formed children from the list.
    public void RemoveAll()
    {
      // Each removal makes the next node the root, so the loop ends when the list is empty.
      while(HasRoot)
      {
        RemoveNode(Root);
      }
    }

    //Moves all nodes residing in list src and inserts them at the end of this one.
    public void AppendAtEnd(DList<ObjType> src)
    {
      // InsertAtEnd detaches each root from src, so src shrinks to empty and the order is
      // preserved.
      while(src.HasRoot)
      {
        InsertAtEnd(src.Root);
      }
    }

    //Moves all nodes residing in list src and inserts them at the start of this one.
    public void AppendAtStart(DList<ObjType> src)
    {
      // Moving src's tail to the front each time keeps src's order.
      while(src.HasTail)
      {
        InsertAtStart(src.Tail);
      }
    }

    #region insertion
    //inserts the node 'insert' at the end. Returns true if successful
    public bool InsertAtEnd(ObjType insert)
    {
      // Detaching first handles a node from another list or from this one; re-appending this
      // list's own tail puts it back at the end.
      if(insert != null)
      {
        insert.Remove();
        if(HasTail)
        {
          if(insert != Tail)
          {
            return InsertAfter(Tail, insert);
          }
        }
        else
        {
          insert.Parent = this;
          insert.Next = null;
          insert.Prev = null;
          SetRoot = insert;
          SetTail = insert;
          m_ChildCount += 1;
          return true;
        }
      }
      return false;
    }

    //inserts the node 'insert' at the start. Returns true if successful
    public bool InsertAtStart(ObjType insert)
    {
      if(insert != null)
      {
        // When the list is empty after the detach, the node becomes both root and tail.
        insert.Remove();
        if(HasRoot)
        {
          return InsertBefore(Root, insert);
        }
        else
        {
          insert.Parent = this;
          insert.Next = null;
          insert.Prev = null;
          SetRoot = insert;
          SetTail = insert;
          m_ChildCount += 1;
          return true;
        }
      }
      return false;
    }

    //Take insert and insert it into parent DList after the node 'existing'. 
    public bool InsertAfter(ObjType existing, ObjType insert)
    {
      // A null existing appends at the end.
      if(insert != null)
      {
        if(existing != null)
        {
          // existing must belong to this list and differ from insert. insert is detached before
          // existing.Next is read, so a node that was right after existing does not leave a stale
          // link.
          if(existing != insert && existing.ParentIs(this))
          {
            //do the insert;
            insert.Remove();
            insert.Parent = this;
            insert.Prev = existing;
            insert.Next = existing.Next;
            if(existing.HasNext)
            {
              ObjType tmpExistingNext = insert.Next;
              tmpExistingNext.Prev = insert;
            }
            else
            {
              SetTail = insert;
            }
            existing.Next = insert;
            m_ChildCount += 1;
            return true;
          }
        }
        else
        {
          // With no anchor the node goes after the current tail, or becomes root and tail of an
          // empty list.
          insert.Remove();
          insert.Parent = this;
          insert.Next = null;
          if(HasTail)
          {
            ObjType tmpTail = Tail;
            tmpTail.Next = insert;
            insert.Prev = Tail;
          }
          else
          {
            SetRoot = insert;
            insert.Prev = null;
          }
          SetTail = insert;
          m_ChildCount += 1;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Mirrors InsertAfter, but a null existing also appends at the end rather than at the start.
    /// </summary>
    public bool InsertBefore(ObjType existing, ObjType insert)
    {
      if(insert != null)
      {
        if(existing != null)
        {
          // insert is detached before existing.Prev is read, for the same reason as in
          // InsertAfter.
          if(existing != insert && existing.Parent == this)
          {
            //do the insert;
            insert.Remove();
            insert.Parent = this;
            insert.Next = existing;
            insert.Prev = existing.Prev;
            if(existing.HasPrev)
            {
              ObjType tmpExistingPrev = insert.Prev;
              tmpExistingPrev.Next = insert;
            }
            else
            {
              SetRoot = insert;
            }
            existing.Prev = insert;
            m_ChildCount += 1;
            return true;
          }
        }
        else
        {
          insert.Remove();
          insert.Parent = this;
          insert.Next = null;
          if(HasTail)
          {
            ObjType tmpTail = Tail;
            tmpTail.Next = insert;
            insert.Prev = Tail;
          }
          else
          {
            SetRoot = insert;
            insert.Prev = null;
          }
          SetTail = insert;
          m_ChildCount += 1;
          return true;
        }
      }
      return false;
    }
    #endregion

    //Move forward towards root.
    public bool MoveBefore(ObjType move)
    {
      // Swaps the node with its previous neighbour; returns false at the root.
      if(move != null && move.ParentIs(this))
      {
        ObjType replace = GetPrev(move);
        if(replace != null)
        {
          return InsertBefore(replace, move);
        }
      }
      return false;
    }

    //Move backward towards tail
    public bool MoveAfter(ObjType move)
    {
      // Swaps the node with its next neighbour; returns false at the tail.
      if(move != null && move.ParentIs(this))
      {
        ObjType replace = GetNext(move);
        if(replace != null)
        {
          return InsertAfter(replace, move);
        }
      }
      return false;
    }

    #region accessors
    /// <summary>
    /// A null current node starts a walk from the root.
    /// </summary>
    public ObjType GetNext(ObjType curr)
    {
      if(curr != null)
      {
        return curr.Next;
      }
      else
      {
        return Root;
      }
    }

    public ObjType GetPrev(ObjType curr)
    {
      if(curr != null)
      {
        return curr.Prev;
      }
      else
      {
        return Tail;
      }
    }

    /// <summary>
    /// Walks index steps from the root, so the cost grows with the index; out-of-range indices
    /// return null.
    /// </summary>
    public ObjType Get(int index)
    {
      if(index < Count && index >= 0)
      {
        int counter = index;
        ObjType current = Root;
        while(counter > 0)
        {
          current = GetNext(current);
          counter--;
        }
        return current;
      }
      return null;
    }
    #endregion
  } //end of collection class

  //-----------------------------------------
  //Poolable dobject class
  public class DPool<ObjType> where ObjType: DListNode<ObjType>, new()
  {
    /// <summary>
    /// Released nodes wait in this list until Pop hands them out again.
    /// </summary>
    DList<ObjType> m_Pool = new DList<ObjType>();

    /// <summary>
    /// Reuses the first pooled node, detaching it, or creates a new one when the pool is empty.
    /// </summary>
    public ObjType Pop()
    {
      ObjType ret = m_Pool.Root;
      if(ret == null)
      {
        ret = new ObjType();
      }
      else
      {
        ret.Remove();
      }
      return ret;
    }
    /// <summary>
    /// InsertAtEnd detaches the node from any list it is still in.
    /// </summary>
    public void Push(ObjType obj)
    {
      m_Pool.InsertAtEnd(obj);
    }
  }
}
