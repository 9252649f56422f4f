/*
 * Parses a dotted version string into three integers and orders versions by comparing those parts
 * from the major part down.
 */
using System;

public class GameVersion : IComparable<GameVersion>
{
  int m_ver0;
  int m_ver1;
  int m_ver2;

  public GameVersion(string s)
  {
    m_ver0 = m_ver1 = m_ver2 = 0;

    char[] sep = new char[] { '.' };
    string[] str = s.Split(sep);
    if (str.Length < 3)
    {
      return;
    }
    try
    {
      m_ver0 = Convert.ToInt32(str[0]);
      m_ver1 = Convert.ToInt32(str[1]);
      m_ver2 = Convert.ToInt32(str[2]);
    }
    catch
    {
      m_ver0 = m_ver1 = m_ver2 = 0;
    }
  }
  
  /// <summary>
  /// A null argument returns -1. Otherwise the first differing part decides: 1.10.0 is greater than
  /// 1.9.5 because 10 &gt; 9.
  /// </summary>
  public int CompareTo(GameVersion dobj)
  {
    if (dobj == null)
    {
      return -1;
    }

    if (m_ver0 < dobj.m_ver0)
    {
      return -1;
    }
    else if (m_ver0 > dobj.m_ver0)
    {
      return 1;
    }
    else
    {
      if (m_ver1 < dobj.m_ver1)
      {
        return -1;
      }
      else if (m_ver1 > dobj.m_ver1)
      {
        return 1;
      }
      else
      {
        if (m_ver2 < dobj.m_ver2)
        {
          return -1;
        }
        else if (m_ver2 > dobj.m_ver2)
        {
          return 1;
        }
        return 0;
      }
    }
  }
}
