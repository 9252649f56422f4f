/*
 * At Start, puts each setting's texture on its target renderer's material when that setting's
 * language equals Language.GetLanguage(). When several settings match the same target, the last
 * one in the list wins.
 */
using System;
using UnityEngine;

public class ImageSetFromLanguage : MonoBehaviour
{
    [Serializable]
    public class Setting
    {
        public Language.LangId m_Language;

        public Renderer m_Target;

        public Texture m_Texture;
    }

    public Setting[] m_SettingList;

    // Use this for initialization
    void Start()
    {
        Language.LangId langId = Language.GetLanguage();
        foreach (Setting s in m_SettingList)
        {
            if (langId == s.m_Language)
            {
                s.m_Target.material.mainTexture = s.m_Texture;
            }
        }
    }
}
