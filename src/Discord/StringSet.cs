/*
 * Holds a serializable set of strings and a cached comma-joined summary of them. All storage goes
 * through the Data property, which wraps a StringValueSet. Every method that changes the contents
 * sets m_SummaryDirty. ToString and Summary rebuild m_Summary only when that flag is set. Set
 * replaces the contents after trimming spaces and dropping empty entries, while Add inserts values
 * unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Discord
{
  [System.Serializable]
  public sealed class StringSet : IEnumerable<string>
  {
    [UnityEngine.SerializeField]
    private StringValueSet m_Set = new StringValueSet();
    /// <summary>
    /// Starts true so the first ToString builds the summary even though m_Summary begins empty.
    /// </summary>
    private bool m_SummaryDirty = true;
#pragma warning disable 649
    public string m_Summary = string.Empty;
#pragma warning restore 649

    public StringSet()
    {
      m_Set = new StringValueSet();
    }

    public StringSet(string[] set)
    {
      m_Set = new StringValueSet();
      Set(set);
    }

    public StringSet(string commaSeparated)
    {
      m_Set = new StringValueSet();
      Set(commaSeparated);
    }

    public int Count
    {
      get
      {
        return Data.Count;
      }
    }

    public bool IsEmpty
    {
      get
      {
        return this.Count == 0;
      }
    }

    public string Summary
    {
      get
      {
        return ToString();
      }
    }

    /// <summary>
    /// Recreates the backing set whenever m_Set is null, so no caller works with a null m_Set.
    /// </summary>
    StringValueSet Data
    {
      get
      {
        if (this.m_Set == null)
          this.m_Set = new StringValueSet();
        return this.m_Set;
      }
    }

    public void Clear()
    {
      this.Data.Clear();
      this.m_SummaryDirty = true;
    }

    public override string ToString()
    {
      GenerateSummary();
      return this.m_Summary;
    }

    public void Set(string commaSeparated)
    {
      // A null or empty string returns early and keeps the existing contents, whereas
      // Set(string[]) clears them first.
      if (string.IsNullOrEmpty(commaSeparated))
        return;
      // Only the outer spaces are trimmed here; each piece is trimmed in Set(string[]). For
      // example, " a, b " becomes "a, b", splits into "a" and " b", and ends up as "a" and "b".
      string str = commaSeparated.TrimStart(' ');
      char[] trimChars = new char[1] { ' ' };
      string commaSeparated1 = str.TrimEnd(trimChars);
      char[] chArray = new char[1] { ',' };
      this.Set(commaSeparated1.Split(chArray));
    }

    public void Set(string[] values)
    {
      char[] trimChars = new char[1] { ' ' };
      this.Data.Clear();
      int length = values.Length;
      for (int index = 0; index < length; ++index)
      {
        string str1 = values[index];
        if (!string.IsNullOrEmpty(str1))
        {
          string str2 = str1;
          // A value made only of spaces trims to an empty string, which the length check below
          // skips.
          if (str1.Contains(" "))
          {
            string str3 = str1.TrimStart(trimChars);
            str2 = str3.TrimEnd(trimChars);
          }
          if (str2.Length > 0)
            this.Data.Add(str2);
        }
      }
      this.m_SummaryDirty = true;
    }

    public void Add(string value)
    {
      this.Data.Add(value);
      this.m_SummaryDirty = true;
    }

    public void Add(StringSet vals)
    {
      foreach (string test in vals)
        this.Add(test);
    }

    public bool Remove(string value)
    {
      bool removed = this.Data.Remove(value);
      this.m_SummaryDirty = true;
      return removed;
    }

    public void Remove(StringSet vals)
    {
      foreach (string test in vals)
        this.Data.Remove(test);
      this.m_SummaryDirty = true;
    }

    public bool Contains(string test)
    {
      return this.Data.Contains(test);
    }

    public bool Contains(StringSet testSet)
    {
      if (testSet == null)
        return true;
      int count = testSet.Count;
      // A null or empty testSet counts as contained, even when this set is empty.
      if (count == 0 || this.Count == 0 && count == 0)
        return true;
      return this.Data.Contains(testSet.Data);
    }

    public bool Intersects(StringSet testSet)
    {
      // Compares the two underlying collections directly and returns true if they share at least
      // one element.
      return this.Data.Data.Overlaps(testSet.Data.Data);
    }

    public IEnumerator<string> GetEnumerator()
    {
      foreach (string curr in this.Data.Data)
        yield return curr;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    /// <summary>
    /// Joins entries with commas in the order the underlying collection enumerates them. For
    /// example, "a" and "b" give "a,b", and an empty set gives "[empty]".
    /// </summary>
    void GenerateSummary()
    {
      if (!this.m_SummaryDirty)
        return;
      StringBuilder stringBuilder = new StringBuilder(32);
      if (this.Count > 0)
      {
        // The flag puts commas between entries only, with none before the first.
        bool flag = false;
        foreach (string str in this.Data.Data)
        {
          if (flag)
            stringBuilder.Append(",");
          stringBuilder.Append(str);
          flag = true;
        }
        this.m_Summary = stringBuilder.ToString();
      }
      else
        this.m_Summary = "[empty]";
      this.m_SummaryDirty = false;
    }
  }
}
