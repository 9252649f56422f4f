/*
 * Keeps a running total of values through native routines in the "cd" library, and separately
 * snapshots a checksum from an IValidater so later changes can be detected. Freeze records
 * m_data.Sum(), and IsValid compares the current sum with that snapshot. Numeric overloads reduce
 * each value to 32-bit pieces for SumUInt, bool goes to SumBool, and Reset clears the total.
 */
using System.Runtime.InteropServices;

public class DataChecker
{
  IValidater m_data;
  /// <summary>
  /// Stays 0 until Freeze runs, so IsValid called before Freeze compares against 0.
  /// </summary>
  uint m_sum = 0;
  uint m_total = 0;
  bool m_prot;
  
  [DllImport("cd")] static extern uint SumBool(bool b, uint t);
  [DllImport("cd")] static extern uint SumUInt(uint v, bool b, uint total);

  public DataChecker(IValidater data, bool prot)
  {
    m_data = data;
    m_prot = prot;
  }

  public bool IsValid()
  {
    return (m_data.Sum() == m_sum);
  }

  public void Freeze()
  {
    m_sum = m_data.Sum();
  }

  public void Reset()
  {
    m_total = 0;
  }

  public void Sum(int n)
  {
    Sum((uint)n);
  }
  
  public void Sum(uint n)
  {
    m_total = SumUInt(n, m_prot, m_total);
  }

  /// <summary>
  /// The cast keeps the two's-complement bits, so a negative long adds the same pieces as its ulong
  /// pattern.
  /// </summary>
  public void Sum(long n)
  {
    Sum((ulong)n);
  }

  /// <summary>
  /// Adds the low 32 bits, then the high 32 bits. For example, 0x0000000100000002 adds 2 and then
  /// 1.
  /// </summary>
  public void Sum(ulong n)
  {
    uint l = (uint)(n & 0xFFFFFFFF);
    uint h = (uint)((n & 0xFFFFFFFF00000000) >> 32);
    Sum(l);
    Sum(h);
  }
  
  /// <summary>
  /// Reinterprets the float's bits rather than converting its value. As a result 0.0f and -0.0f add
  /// different totals.
  /// </summary>
  public unsafe void Sum(float n)
  {
    uint u = *(uint*)&n;
    Sum(u);
  }

  public unsafe void Sum(double n)
  {
    ulong u = *(ulong*)&n;
    Sum(u);
  }

  public void Sum(bool b)
  {
    m_total = SumBool(b, m_total);
  }
  
  public uint Total()
  {
    return m_total;
  }
}
