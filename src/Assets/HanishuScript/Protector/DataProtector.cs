/*
 * Singleton that passes ints, uints, longs, ulongs, floats, doubles and bools through native
 * functions in the "cd" library. Mask calls each native function with the flag true and Mask2
 * calls it with false. What the flag does is decided on the native side.
 */
using System.Runtime.InteropServices;

public class DataProtector
{
  static DataProtector s_instance;

  [DllImport("cd")] static extern int    CharM(int v, bool b);
  [DllImport("cd")] static extern int   IntM(int v, bool b);
  [DllImport("cd")] static extern uint  UIntM(uint v, bool b);
  [DllImport("cd")] static extern long  LongM(long v, bool b);
  [DllImport("cd")] static extern ulong ULongM(ulong v, bool b);
  [DllImport("cd")] static extern float SingleM(float v, bool b);
  [DllImport("cd")] static extern double DoubleM(double v, bool b);
  
  /// <summary>
  /// The private constructor makes Instance the only way to obtain an object.
  /// </summary>
  DataProtector()
  {
  }

  /// <summary>
  /// Created on first access and the same object is returned afterward.
  /// </summary>
  public static DataProtector Instance
  {
    get
    {
      if (s_instance == null)
      {
        s_instance = new DataProtector();
      }

      return s_instance;
    }
  }

  public int Mask(int v)
  {
    return IntM(v, true);
  }
  
  public uint Mask(uint v)
  {
    return UIntM(v, true);
  }
  
  public long Mask(long v)
  {
    return LongM(v, true);
  }

  public ulong Mask(ulong v)
  {
    return ULongM(v, true);
  }
  
  public float Mask(float v)
  {
    return SingleM(v, true);
  }
  
  public double Mask(double v)
  {
    return DoubleM(v, true);
  }

  /// <summary>
  /// Sends the bool as 0 or 1 and treats any nonzero low byte of the result as true. A result of
  /// 0x100, for example, becomes false.
  /// </summary>
  public bool Mask(bool v)
  {
    byte b = (byte)(v ? 1 : 0);
    int i = CharM(b, true);
    
    b = (byte)i;
    
    return (b != 0);
  }
  
  public int Mask2(int v)
  {
    return IntM(v, false);
  }
  
  public uint Mask2(uint v)
  {
    return UIntM(v, false);
  }
  
  public long Mask2(long v)
  {
    return LongM(v, false);
  }

  public ulong Mask2(ulong v)
  {
    return ULongM(v, false);
  }
  
  public float Mask2(float v)
  {
    return SingleM(v, false);
  }
  
  public double Mask2(double v)
  {
    return DoubleM(v, false);
  }
  
  /// <summary>
  /// Same byte round trip as Mask(bool), but with the flag false.
  /// </summary>
  public bool Mask2(bool v)
  {
    byte b = (byte)(v ? 1 : 0);
    int i = CharM(b, false);
    
    b = (byte)i;
    
    return (b != 0);
  }
}
