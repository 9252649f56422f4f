/*
 * Static helpers for SHA-256 hashing, AES encryption and an install check, exposed through structs
 * whose strings and byte arrays have fixed sizes in the marshaled layout. MStringSet carries text
 * in both directions: Encrypt fills its IV and key, Decryption reads them back, and GetHs builds a
 * hash string from m_f and m_i. MByteSet carries raw ciphertext, IV and key bytes, which
 * Decryption2 turns into Base64 before calling the same string decryptor. MHSet carries a file
 * name or value in m_f and a hash in m_h. RS2 also stores a generated pass in s_magic, which
 * GetMagic later returns.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using UnityEngine;

public class Cryptograph : MonoBehaviour
{
  /// <summary>
  /// AES block size in bits; 128 gives the 16-byte IV that MByteSet.m_i is sized for.
  /// </summary>
  static int s_blockSize = 128;
  /// <summary>
  /// AES key size in bits; 256 gives the 32-byte key that MByteSet.m_k is sized for.
  /// </summary>
  static int s_keySize = 256;
  /// <summary>
  /// Assigned only by RS2, so GetMagic returns null until RS2 has run.
  /// </summary>
  static string s_magic;

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct MStringSet
  {
    /// <summary>
    /// ByValTStr makes each string an inline buffer of SizeConst characters in the marshaled
    /// struct.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
    public string m_f;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1280)]
    public string m_s;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string m_i;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string m_k;
    public int m_c;

    /// <summary>
    /// Sets the payload, IV and key and leaves m_f and m_c as they were.
    /// </summary>
    public void Set(string s, string i, string k)
    {
      m_s = s;
      m_i = i;
      m_k = k;
    }
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct MByteSet
  {
    /// <summary>
    /// Count of valid bytes at the start of m_d; Decryption2 encodes only that many.
    /// </summary>
    public int m_c;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32 * 1024)]
    public byte[] m_d;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] m_i;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] m_k;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32 * 1024)]
    public string m_s;

    /// <summary>
    /// Allocates all three arrays at the exact lengths their ByValArray SizeConst values declare.
    /// </summary>
    public void Init()
    {
      m_d = new byte[32 * 1024];
      m_i = new byte[16];
      m_k = new byte[32];
    }
  }
  
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct MHSet
  {
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
    public string m_f;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string m_h;
  }

  /// <summary>
  /// Stores the package signature in m_s, or an empty string if it has 1280 or more characters and
  /// so would not fit the m_s buffer.
  /// </summary>
  public static void Password(ref MStringSet ss)
  {
    string sign = Package.GetSignature();
    if (sign.Length >= 1280)
    {
      sign = string.Empty;
    }

    ss.m_s = sign;
  }

  /// <summary>
  /// Returns true when the platform reports the app as not genuine, or when the bundle identifier
  /// differs from the expected one. Returns false only for a matching identifier that is either
  /// genuine or could not be checked.
  /// </summary>
  public static bool Check()
  {
    if (Application.genuineCheckAvailable)
    {
      if (Application.genuine)
      {
        // 正規アプリ
        if (Application.bundleIdentifier != "com.ixlavio.haniworld")
        {
          return true;
        }
        return false;
      }
      else
      {
        // 非正規アプリ
        return true;
      }
    }
    else
    {
      // チェック出来なかった場合はバンドルIDで判定
      if (Application.bundleIdentifier != "com.ixlavio.haniworld")
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Encoding.ASCII turns any non-ASCII character into '?' before hashing. The result in m_s is
  /// m_f, then the Base64 hash with '+', '/' and '=' removed, then m_i again.
  /// </summary>
  public static void GetHs(ref MStringSet ss)
  {
    string s = ss.m_f + ss.m_i;  // S = apk + IV
    
    // S -> SHA-256 -> H
    byte[] bytesS = Encoding.ASCII.GetBytes(s);
    SHA256Managed sha = new SHA256Managed();
    // SHA-256 yields 32 bytes, which Base64 writes as 44 characters ending in one '='. After the
    // removals at most 43 characters remain.
    byte[] bytesH = sha.ComputeHash(bytesS);
    
    // H + Base64文字列化
    s = ss.m_f + Convert.ToBase64String(bytesH);
    
    // "+", "/", "="を削除
    s = s.Replace("+", string.Empty);
    s = s.Replace("/", string.Empty);
    s = s.Replace("=", string.Empty);
    
    // HS付加
    ss.m_s = s + ss.m_i;
  }

  /// <summary>
  /// Makes a new random IV and key on every call, encrypts m_s with them and stores all three. The
  /// caller must keep m_i and m_k to decrypt the result later.
  /// </summary>
  public static void Encrypt(ref MStringSet ss)
  {
    string data = ss.m_s;
    string iv;
    string key;
    GenerateKey(out iv, out key);
    
    ss.m_s = Encrypt(data, iv, key);
    ss.m_i = iv;
    ss.m_k = key;
  }

  /// <summary>
  /// Expects m_s, m_i and m_k in the Base64 form that Encrypt writes.
  /// </summary>
  public static void Decryption(ref MStringSet ss)
  {
    ss.m_s = Decryption(ss.m_s, ss.m_i, ss.m_k);
  }

  public static void Decryption2(ref MByteSet ss)
  {
    // Only the first m_c bytes of m_d are ciphertext. The IV and key arrays are encoded whole, so
    // they must hold exactly 16 and 32 bytes.
    string data = Convert.ToBase64String(ss.m_d, 0, ss.m_c);
    string iv = Convert.ToBase64String(ss.m_i);
    string key = Convert.ToBase64String(ss.m_k);
    ss.m_s = Decryption(data, iv, key);
  }

  /// <summary>
  /// Writes the Base64 SHA-256 of the file named in m_f into m_h, or an empty string if the file
  /// cannot be read.
  /// </summary>
  public static void HS(ref MHSet ss)
  {
    ss.m_h = GetH(ss.m_f);
  }
  
  public static void RS(ref MHSet ss)
  {
    ss.m_f = Application.version;
  }
  
  /// <summary>
  /// Keeps the generated pass in both s_magic and m_f, so GetMagic returns the same value
  /// afterward.
  /// </summary>
  public static void RS2(ref MHSet ss)
  {
    s_magic = mBaaSManager.GeneratePass(32);
    ss.m_f = s_magic;
  }
  
  public static void DebugOut(string s)
  {
  }

  public static string GetMagic()
  {
    return s_magic;
  }
  
  /// <summary>
  /// Hashes the whole file from position 0. Any exception, such as a missing file, produces an
  /// empty string instead of propagating. A successful hash is always 44 Base64 characters.
  /// </summary>
  public static string GetH(string fname)
  {
    SHA256Managed sha = new SHA256Managed();
    byte[] bytesH;

    try
    {
      using (FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read))
      {
        fs.Position = 0;
        bytesH = sha.ComputeHash(fs);
        fs.Close();
      }
    }
    catch
    {
      bytesH = null;
    }

    if (bytesH == null)
    {
      return string.Empty;
    }

    string hash = Convert.ToBase64String(bytesH);
    return hash;
  }
  
  /// <summary>
  /// These AES settings must match Encrypt and Decryption. A 128-bit block gives a 16-byte IV (24
  /// Base64 characters) and a 256-bit key gives 32 bytes (44 characters).
  /// </summary>
  public static void GenerateKey(out string iv, out string key)
  {
    iv = string.Empty;
    key = string.Empty;
    
    AesManaged aesManaged = new AesManaged();

    aesManaged.BlockSize = s_blockSize;
    aesManaged.KeySize = s_keySize;
    aesManaged.Mode = CipherMode.CBC;
    // ISO10126 fills the padding with random bytes plus a final length byte. The same text, key
    // and IV can therefore give different last blocks.
    aesManaged.Padding = PaddingMode.ISO10126;
    
    aesManaged.GenerateIV();
    aesManaged.GenerateKey();
    
    iv = Convert.ToBase64String(aesManaged.IV);
    key = Convert.ToBase64String(aesManaged.Key);
  }

  /// <summary>
  /// The text is written through a StreamWriter, which uses UTF-8 by default. Disposing the writer
  /// closes the CryptoStream, which writes the final padded block. That is why ms.ToArray runs only
  /// after the writer's using block ends.
  /// </summary>
  public static string Encrypt(string data, string iv, string key)
  {
    string encrypted = string.Empty;

    AesManaged aesManaged = new AesManaged();
    aesManaged.BlockSize = s_blockSize;
    aesManaged.KeySize = s_keySize;
    aesManaged.Mode = CipherMode.CBC;
    aesManaged.Padding = PaddingMode.ISO10126;

    // Malformed Base64 or a wrong-length IV or key throws here, outside the try, so the exception
    // reaches the caller.
    aesManaged.IV = Convert.FromBase64String(iv);
    aesManaged.Key = Convert.FromBase64String(key);

    try
    {
      using (MemoryStream ms = new MemoryStream())
      {
        using (ICryptoTransform encryptor = aesManaged.CreateEncryptor())
        {
          using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
          {
            using (StreamWriter writer = new StreamWriter(cs))
            {
              writer.Write(data);
            }

            encrypted = Convert.ToBase64String(ms.ToArray());
          }
        }
      }
    }
    catch
    {
      // Even empty input encrypts to one padded 16-byte block, so an empty return means the
      // encryption failed.
      encrypted = string.Empty;
    }

    return encrypted;
  }

  /// <summary>
  /// Reverses Encrypt: it decodes the Base64 ciphertext, decrypts it and reads the text back with
  /// StreamReader's default UTF-8. Malformed ciphertext or invalid padding returns an empty string.
  /// </summary>
  public static string Decryption(string encryptedData, string iv, string key)
  {
    string decrypted = string.Empty;

    AesManaged aesManaged = new AesManaged();
    aesManaged.BlockSize = s_blockSize;
    aesManaged.KeySize = s_keySize;
    aesManaged.Mode = CipherMode.CBC;
    aesManaged.Padding = PaddingMode.ISO10126;
    
    aesManaged.IV = Convert.FromBase64String(iv);
    aesManaged.Key = Convert.FromBase64String(key);
    
    try
    {
      using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(encryptedData)))
      {
        using (ICryptoTransform decryptor = aesManaged.CreateDecryptor())
        {
          using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
          {
            using (StreamReader reader = new StreamReader(cs))
            {
              decrypted = reader.ReadToEnd();
            }
          }
        }
      }
    }
    catch
    {
      decrypted = string.Empty;
    }

    return decrypted;
  }
}
