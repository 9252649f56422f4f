/// <summary>
/// Parses ints and floats from a string or from one field of a split row. They return the given
/// default when the index is past the end or the text does not convert, and GetString returns an
/// empty string for a past-the-end index. Floats use the invariant culture, so '1.5' parses the
/// same under every device locale.
/// </summary>
public class StringConverter
{
    public static int GetInt(string s, int defV)
    {
        try
        {
            return System.Convert.ToInt32(s);
        }
        catch
        {
            return defV;
        }
    }

    public static int GetInt(string[] sv, int idx, int defV)
    {
        if (sv.Length <= idx)
        {
            return defV;
        }
        return GetInt(sv[idx], defV);
    }

    public static float GetSingle(string s, float defV)
    {
        try
        {
            return System.Convert.ToSingle(s, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch
        {
            return defV;
        }
    }

    public static float GetSingle(string[] sv, int idx, float defV)
    {
        if (sv.Length <= idx)
        {
            return defV;
        }
        return GetSingle(sv[idx], defV);
    }

    public static string GetString(string[] sv, int idx)
    {
        if (sv.Length <= idx)
        {
            return string.Empty;
        }
        return sv[idx];
    }
}
