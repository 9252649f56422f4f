/*
 * Loads sprite animation data by id through native calls and shows one form of it as a mesh. Each
 * load asks NewSpriteMesh for sizes and allocates arrays to match. SpriteMeshStoreData then fills
 * the vertices, UVs, RGBA4444 pixels, forms and animations, and the native instance is freed. Load
 * keeps all vertices and UVs in one mesh; SetAnim and SetTime choose a form, and UpdateTriangle
 * indexes only that form's quads. GetData returns the same data without touching any component.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class SpriteMesh : MonoBehaviour
{
    Anim[] m_Anim;

    Form[] m_Form;

    int m_AnimNum = 0;

    int m_CurrentAnim = 0;

    int m_CurrentForm = 0;

    /// <summary>
    /// Sizes reported by the native call. Struct fields are laid out sequentially, so their order
    /// must match what the native side writes.
    /// </summary>
    struct Info
    {
        public int m_SpriteNum;

        public int m_FormNum;

        public int m_AnimNum;

        public int m_TexWidth;

        public int m_TexHeight;

        public int m_ImageSize;

        public override string ToString()
        {
            return "s:" + m_SpriteNum + " f:" + m_FormNum + " a:" + m_AnimNum
                + " t:" + m_TexWidth + "," + m_TexHeight + " i:" + m_ImageSize;
        }
    }

    /// <summary>
    /// A range of consecutive entries in the form array: the index of the first form and how many
    /// forms follow.
    /// </summary>
    public struct Anim
    {
        public int m_FormOffset;

        public int m_FormNum;

        public override string ToString()
        {
            return "o:" + m_FormOffset + " n:" + m_FormNum;
        }
    }

    /// <summary>
    /// A range of consecutive sprite quads, four vertices each, plus m_Time, the end time SetTime
    /// compares against. The forms of one animation must be in ascending m_Time.
    /// </summary>
    public struct Form
    {
        public int m_SpriteOffset;

        public int m_SpriteNum;

        public int m_Time;

        public override string ToString()
        {
            return "o:" + m_SpriteOffset + " n:" + m_SpriteNum
                + " t:" + m_Time;
        }
    }

     [DllImport("pellevio")]
    static extern IntPtr NewSpriteMesh(int id, out Info info);
    [DllImport("pellevio")]
    static extern void SpriteMeshStoreData(IntPtr instance, [Out] Vector3[] v, [Out] Vector2[] t, [Out] byte[] img, [Out] Form[] form, [Out] Anim[] anim);
    [DllImport("pellevio")]
    static extern void DeleteSpriteMesh(IntPtr instance);

    public enum DataId
    {
        None = -3,
        Hanimaster_Self = -1,
        Hanimaster_Enemy = -2,
        c_0001 = 0,
        c_0002 = 1,
        c_0003 = 2,
        c_0004 = 3,
        c_0005 = 4,
        c_0006 = 5,
        c_0007 = 6,
        c_0008 = 7,
        c_0009 = 8,
        c_0010 = 9,
        c_0011 = 10,
        c_0012 = 11,
        c_0013 = 12,
        c_0014 = 13,
        c_0015 = 14,
        c_0016 = 15,
        c_0017 = 16,
        c_0018 = 17,
        c_0019 = 18,
        c_0020 = 19,
        c_0021 = 20,
        c_0022 = 21,
        c_0023 = 22,
        c_0024 = 23,
        c_0025 = 24,
        c_0026 = 25,
        c_0027 = 26,
        c_0028 = 27,
        c_0029 = 28,
        c_0030 = 29,
        c_0031 = 30,
    }

    // Use this for initialization
    void Start()
    {
    }

    void OnDestroy()
    {
        Release(true);
    }

    /// <summary>
    /// Destroys the material's texture and the mesh. With false, the material itself is kept so
    /// Load can put a new texture on it.
    /// </summary>
    void Release(bool destroyMaterial)
    {
        Renderer renderer = GetComponent<Renderer>();
        Material material = renderer.material;
        if (material != null)
        {
            Texture tex = material.mainTexture;
            if (tex != null)
            {
                material.mainTexture = null;
                Destroy(tex);
            }
            if (destroyMaterial)
            {
                renderer.material = null;
                Destroy(material);
            }
        }
        MeshFilter filter = GetComponent<MeshFilter>();
        Mesh mesh = filter.sharedMesh;
        if (mesh != null)
        {
            filter.sharedMesh = null;
            Destroy(mesh);
        }
    }

    public static int GetData(int dataId, out Anim[] anim, out Form[] form,
        out Vector3[] v, out Vector2[] t, out Texture tex)
    {
        Info info;
        IntPtr instance = NewSpriteMesh(dataId, out info);
        int animNum = info.m_AnimNum;
        anim = new Anim[info.m_AnimNum];
        form = new Form[info.m_FormNum];
        v = new Vector3[info.m_SpriteNum * 4];
        t = new Vector2[info.m_SpriteNum * 4];
        byte[] imageData = new byte[info.m_ImageSize];
        // Every array must be allocated at the sizes from info before this call fills it, and the
        // native instance is freed only afterwards.
        SpriteMeshStoreData(instance, v, t, imageData, form, anim);
        DeleteSpriteMesh(instance);

        Texture2D texture = new Texture2D(info.m_TexWidth, info.m_TexHeight,
            TextureFormat.RGBA4444, false);
        texture.LoadRawTextureData(imageData);
        texture.Apply();
        tex = texture;
        return animNum;
    }

    /// <summary>
    /// Replaces any loaded data with the data for dataId and shows the first form of animId.
    /// </summary>
    public void Load(int dataId, int animId)
    {
        Release(false);
        Info info;
        IntPtr instance = NewSpriteMesh(dataId, out info);
        m_AnimNum = info.m_AnimNum;
        m_Anim = new Anim[info.m_AnimNum];
        m_Form = new Form[info.m_FormNum];
        Vector3[] v = new Vector3[info.m_SpriteNum * 4];
        Vector2[] t = new Vector2[info.m_SpriteNum * 4];
        byte[] imageData = new byte[info.m_ImageSize];
        SpriteMeshStoreData(instance, v, t, imageData, m_Form, m_Anim);
        DeleteSpriteMesh(instance);

        Mesh mesh = new Mesh();
        mesh.vertices = v;
        mesh.uv = t;
        // Bounds are set to a fixed unit box at the origin rather than computed from the vertices.
        mesh.bounds = new Bounds(Vector3.zero, new Vector3(1.0f, 1.0f, 0.0f));
        MeshFilter filter = GetComponent<MeshFilter>();
        filter.sharedMesh = mesh;
        // The mesh must already be on the filter here, because UpdateTriangle writes into
        // filter.sharedMesh.
        UpdateTriangle(ref m_Form[0]);

        Texture2D texture = new Texture2D(info.m_TexWidth, info.m_TexHeight,
            TextureFormat.RGBA4444, false);
        texture.LoadRawTextureData(imageData);
        texture.Apply();

        Renderer renderer = GetComponent<Renderer>();
        renderer.material.mainTexture = texture;
        SetAnim(animId);
    }

    public void SetAnim(int anim)
    {
        // Ids at or beyond the animation count fall back to animation 0. The form shown becomes
        // that animation's first form.
        if (anim >= m_AnimNum)
        {
            anim = 0;
        }
        m_CurrentAnim = anim;
        m_CurrentForm = m_Anim[anim].m_FormOffset;
        UpdateTriangle(ref m_Form[m_CurrentForm]);
    }

    private Color32 m_FilterColor = Color.clear;

    public void SetFilterColor(Color32 color)
    {
        // The material is written only when a channel changes. Because the stored color starts
        // clear, setting clear first does nothing.
        if ((m_FilterColor.r != color.r)
            || (m_FilterColor.g != color.g)
            || (m_FilterColor.b != color.b)
            || (m_FilterColor.a != color.a))
        {
            m_FilterColor = color;
            Renderer renderer = GetComponent<Renderer>();
            renderer.material.SetColor("_Filter", color);
        }
    }

    private float m_Alpha = 1.0f;

    public void SetAlpha(float alpha)
    {
        // Unchanged values are skipped. The tint is white with the given alpha, and because
        // m_Alpha starts at 1, a first call with 1 does nothing.
        if (m_Alpha != alpha)
        {
            m_Alpha = alpha;
            Color color;
            color.a = alpha;
            color.r = color.g = color.b = 1.0f;
            GetComponent<Renderer>().material.color = color;
        }
    }

    /// <summary>
    /// Does nothing before Load. Otherwise it wraps time by the last form's m_Time, which must be
    /// non-zero, and binary-searches the current animation for the first form whose m_Time is at
    /// least time. Example: times 10, 20 and 30 with time 45 wrap to 15; mid 1 sets max to 1, then
    /// mid 0 sets min to 1, so form 1 is shown.
    /// </summary>
    public void SetTime(int time)
    {
        if (m_Anim == null)
        {
            return;
        }
        int formMin = m_Anim[m_CurrentAnim].m_FormOffset;
        int formMax = formMin + m_Anim[m_CurrentAnim].m_FormNum - 1;
        time = time % m_Form[formMax].m_Time;
        do
        {
            int mid = (formMin + formMax) / 2;
            if (time <= m_Form[mid].m_Time)
            {
                formMax = mid;
            }
            else
            {
                formMin = mid + 1;
            }
        } while (formMin < formMax);

        if (m_CurrentForm != formMin)
        {
            m_CurrentForm = formMin;
            UpdateTriangle(ref m_Form[formMin]);
        }
    }

    /// <summary>
    /// Writes six indices per sprite of the form, making two triangles over its four vertices.
    /// Example: offset 3 with two sprites gives 13,12,14,14,15,13 then 17,16,18,18,19,17.
    /// </summary>
    void UpdateTriangle(ref Form form)
    {
        int spriteNum = form.m_SpriteNum;
        int v = form.m_SpriteOffset * 4;
        int[] triangle = new int[spriteNum * 6];
        for (int i = 0; i < spriteNum; i++)
        {
            int index = i * 6;
            // 左右反転
            triangle[index + 0] = v + 1;
            triangle[index + 1] = v + 0;
            triangle[index + 2] = v + 2;
            triangle[index + 3] = v + 2;
            triangle[index + 4] = v + 3;
            triangle[index + 5] = v + 1;
            v += 4;
        }

        MeshFilter filter = GetComponent<MeshFilter>();
        filter.sharedMesh.triangles = triangle;
    }
}
