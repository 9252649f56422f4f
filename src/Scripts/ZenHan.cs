/*
 * Converts between half-width and full-width characters. It also finds a keyword by trying three
 * comparisons and keeping the earliest hit.
 */
using System;
using System.Text;
using System.Globalization;

public class ZenHan
{
    /// <summary>
    /// Both converters clear and reuse this single static buffer, so calls must not overlap.
    /// </summary>
    private static StringBuilder	m_sb = new StringBuilder( 256);

	public static string HanToZen( string s)
	{
        m_sb.Length = 0;
		for( int i = 0; i < s.Length; i++)
		{
			int n = (int)s[ i];
			if( n == '\'')
			{
				n = 0x2019;
			}
			else if( 33 <= n && n <= 126)
			{
				// An offset of 65248 moves ASCII 33..126 onto U+FF01..U+FF5E; for example, 'A'
				// (65) becomes 0xFF21.
				n += 65248;
			}
			else if( n == 32)
			{
				n = 12288;
			}
			else if( n == 162)
			{
				n = 65504;
			}
			else if( n == 163)
			{
				n = 65505;
			}
			else if( n == 165)
			{
				n = 65509;
			}
			else if( n == 171)
			{
				n = 8810;
			}
			else if( n == 187)
			{
				n = 8811;
			}
			m_sb.Append( ( char)n);
		}
		
		return m_sb.ToString();
	}
	
	public static string ZenToHan( string s)
	{
        m_sb.Length = 0;
		for( int i = 0; i < s.Length; i++)
		{
			int n = (int)s[ i];
			// Only full-width letters and U+FF01..U+FF1F are converted back. Other characters,
			// including the full-width space, are returned unchanged.
			if( 0xff21 <= n && n <= 0xff3a)
			{
				n = (int)'A' + ( n - 0xff21);
			}
			else if( 0xff41 <= n && n <= 0xff5a)
			{
				n = (int)'a' + ( n - 0xff41);
			}
			else if( 0xff01 <= n && n <= 0xff1f)
			{
				n = (int)'!' + ( n - 0xff01);
			}
			m_sb.Append( ( char)n);
		}
		return m_sb.ToString();
	}
	
	private	static CompareInfo	m_ci = CultureInfo.CurrentCulture.CompareInfo;
	
	/// <summary>
	/// Returns the smallest non-negative index among the kana-insensitive, width-insensitive and
	/// ordinal case-insensitive searches, or -1 if all three fail. For example, -1, 5 and 3 give 3.
	/// </summary>
	public static int IndexOf( string s, string kw)
	{
		var ch1	= m_ci.IndexOf( s, kw, CompareOptions.IgnoreKanaType);
		var ch2	= m_ci.IndexOf( s, kw, CompareOptions.IgnoreWidth);
		var sys	= s.IndexOf( kw, StringComparison.OrdinalIgnoreCase);
		
		var rch	= ch1;
		if( rch < 0) {
			rch = ch2;
		} else if( ch2 >= 0 && ch2 < rch) {
			rch = ch2;
		}
		if( rch < 0) {
			rch = sys;
		} else if( sys >= 0 && sys < rch) {
			rch = sys;
		}
		
		return rch;
	}
}
