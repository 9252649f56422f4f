/*
 * Loads a tab-separated string table from a Resources text asset into a hashtable keyed by its ID
 * column, and serves localized text and font sizes through static calls on one persistent
 * instance. Awake keeps the first instance, optionally restores the saved language, and then
 * builds the table, because the language picks which header columns the lookups use.
 * ChangeLanguage repoints those columns for GetText and Apply. Apply writes the text into every UI
 * Text whose GameObject name matches an ID. Awake also reads the device's date order from
 * Android's DateFormat.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;
using System.Collections;

public class Language : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake. Every static accessor dereferences it, so none of them can be called
    /// before that Awake has run.
    /// </summary>
    private static Language m_Instance = null;

    public enum LangId
    {
        Japanese = 0,
        English,

        None
    };

    public enum DateFormatOrder
    {
        YMD = 0,
        MDY,
        DMY
    };

    [SerializeField]
    private string          m_StringData;       // 定義テキストのファイル名

    [SerializeField]
    private LangId          m_Language;         // 使用する言語

    [SerializeField]
    private bool            m_SimplePrefs;

    private Hashtable       m_StringList;       // 文字列リスト

    private DateFormatOrder m_DateFormatOrder;

    private int m_ColText = -1;
    private int m_ColFont = -1;
    private int m_ColSize = -1;

    /// <summary>
    /// Text and size column of each language, indexed by (int)LangId: slot 0 is Japanese and slot 1
    /// is English. A slot is -1 when the header lacks that column.
    /// </summary>
    private int[] m_ColLang     = new int[2] { -1, -1 };
    private int[] m_ColLangSize = new int[2] { -1, -1 };

    private void Awake()
    {
        // A later copy of this object destroys itself, so the first instance and its loaded table
        // stay in use.
        if (m_Instance)
        {
            Destroy(gameObject);
            return;
        }

        m_Instance = this;
        DontDestroyOnLoad(gameObject);

		// Prefs are loaded before LoadString because the chosen language decides which columns
		// become m_ColText, m_ColFont and m_ColSize.
		if (m_SimplePrefs)
			LoadPrefs();

        LoadString();

		// Get Date Format.
		AndroidJavaClass  jc       = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo       = jc.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaClass  jcDF     = new AndroidJavaClass("android.text.format.DateFormat");
		// getDateFormatOrder gives the device's day, month and year order as a char array. Only
		// its first three entries are compared below.
		AndroidJavaObject joCs    = jcDF.CallStatic<AndroidJavaObject>("getDateFormatOrder", jo);
		char[]            buf      = AndroidJNI.FromCharArray(joCs.GetRawObject());

        // Only the exact orders M,d,y and d,M,y are recognised. Any other order, for example
        // y,M,d, falls back to YMD.
        if (buf[0] == 'M' && buf[1] == 'd' && buf[2] == 'y')
            m_DateFormatOrder = DateFormatOrder.MDY;
        else if (buf[0] == 'd' && buf[1] == 'M' && buf[2] == 'y')
            m_DateFormatOrder = DateFormatOrder.DMY;
        else
            m_DateFormatOrder = DateFormatOrder.YMD;
	}

    private void UpdateDateFormatOrder()
    {
    }

    private void LoadString()
    {
        TextAsset asset = Resources.Load(m_StringData) as TextAsset;
        StringReader reader = new StringReader(asset.text);

        m_StringList = new Hashtable();

        if (reader.Peek() > -1)
        {
            // The first line is a header naming the columns. For example, with English selected,
            // 'ID, Japanese, JapaneseFont, JapaneseSize, English, …' gives colId 0 and m_ColText
            // 4.
            int colId = -1;
            string line = reader.ReadLine();

            string[] cols = line.Split('\t');
            int i = 0;

            // Any language other than Japanese, including None, uses the English columns.
            string langName = (m_Language == LangId.Japanese) ? "Japanese" : "English";
            string colNameText = langName;
            string colNameFont = langName + "Font";
            string colNameSize = langName + "Size";

            foreach (string s in cols)
            {
                if (s == "ID")
                    colId = i;
                else if (s == colNameText) m_ColText = i;
                else if (s == colNameFont) m_ColFont = i;
                else if (s == colNameSize) m_ColSize = i;

                // These are recorded whatever the selected language is, so ChangeLanguage and the
                // per-language GetText can switch columns without reparsing.
                if (s == "Japanese")
                    m_ColLang[0] = i;
                if (s == "English")
                    m_ColLang[1] = i;
                if (s == "JapaneseSize")
                    m_ColLangSize[0] = i;
                if (s == "EnglishSize")
                    m_ColLangSize[1] = i;

                ++i;
            }

            // Rows load only when the ID column and the selected language's text, font and size
            // columns all exist. Otherwise the table stays empty and every lookup returns null.
            if (colId >= 0 && m_ColText >= 0 && m_ColFont >= 0 && m_ColSize >= 0)
            {
                while (reader.Peek() > -1)
                {
                    line = reader.ReadLine();
                    string[] s = line.Split('\t');
                    // A row whose first field is exactly '#' is skipped. A later row with the same
                    // ID overwrites the earlier one.
                    if (s[0] != "#")
                    {
                        // The array is stored before the replacement, but it is edited in place,
                        // so the stored row still gets real newlines. Only the language text
                        // columns have the two-character backslash-n turned into a newline.
                        m_StringList[s[colId]] = s;

                        for (i = 0; i < m_ColLang.Length; ++i)
                        {
                            int col = m_ColLang[i];
                            if (col >= 0)
                            {
                                s[col] = s[col].Replace("\\n", "\n");
                            }
                        }
                    }
                }
            }
        }

        reader.Close();
    }

    private void OnDestroy()
    {
        if (m_SimplePrefs)
            SavePrefs();
    }

    private void OnApplicationPause(bool pause)
	{
        // Saving on pause as well as in OnDestroy stores the language when the app is suspended.
        if (pause && m_SimplePrefs)
			SavePrefs();
	}

    public static void SavePrefs()
    {
        PlayerPrefs.SetInt("Language", (int)m_Instance.m_Language);
    }

    public static void LoadPrefs()
    {
		PlayerPrefs.DeleteKey("Language");
        m_Instance.m_Language = (LangId)PlayerPrefs.GetInt("Language", (int)m_Instance.m_Language);
    }

    /// <summary>
    /// Returns the current language's text and parses the size from its size column, giving -1 when
    /// that field is absent or not an integer. An unknown id returns null with size -1.
    /// </summary>
    public static string GetText(string id, out int size)
    {
        size = -1;

        string[] s = m_Instance.m_StringList[id] as string[];
        if (s != null)
        {
            size = StringConverter.GetInt(s, m_Instance.m_ColSize, -1);
            return s[m_Instance.m_ColText];
        }
        else
        {
            return null;
        }
    }

    public static string GetText(string id)
    {
        string[] s = m_Instance.m_StringList[id] as string[];
        if (s != null)
        {
            return s[m_Instance.m_ColText];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Reads the given language's columns regardless of the current selection.
    /// </summary>
    public static string GetText(LangId lang, string id, out int size)
    {
        size = -1;

        string[] s = m_Instance.m_StringList[id] as string[];
        if (s != null)
        {
            size = StringConverter.GetInt(s, m_Instance.m_ColLangSize[(int)lang], -1);
            return s[m_Instance.m_ColLang[(int)lang]];
        }
        else
        {
            return null;
        }
    }

    public static LangId GetLanguage()
    {
        return m_Instance.m_Language;
    }

    /// <summary>
    /// Only the column indices change. The table is not reloaded, and on-screen texts update only
    /// once Apply is called.
    /// </summary>
    public static void ChangeLanguage(LangId lang)
    {
        m_Instance.m_Language = lang;

        m_Instance.m_ColText = m_Instance.m_ColLang[(int)lang];
        m_Instance.m_ColSize = m_Instance.m_ColLangSize[(int)lang];

        m_Instance.UpdateDateFormatOrder();
    }

    public static void Apply()
    {
        // FindObjectsOfTypeAll also returns inactive objects, so hidden screens are updated too.
        // Objects flagged HideAndDontSave are skipped.
        UnityEngine.Object[] objs = Resources.FindObjectsOfTypeAll(typeof(GameObject));

        foreach (GameObject obj in objs)
        {
            if (obj.hideFlags == HideFlags.HideAndDontSave)
                continue;

            Text text = obj.GetComponent<Text>();
            if (text != null)
            {
                // The GameObject's name serves as the string ID. A Text without a matching row
                // keeps its current text.
                string[] s = m_Instance.m_StringList[obj.name] as string[];
                if (s != null)
                {
                    text.text = s[m_Instance.m_ColText];
                }
            }
        }
    }

    public static DateFormatOrder GetDateFormatOrder()
	{
        return m_Instance.m_DateFormatOrder;
	}

}
