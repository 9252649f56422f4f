/*
 * Builds, and keeps updating, a filled rectangle spanning X and Z between two corners, with a
 * border of transparent outer vertices so its edge fades outward. Start replaces equal corners
 * with a default box, then creates the mesh and its fixed triangle list once. Each Update
 * recomputes the 12 positions and colors from m_Start, m_End, m_Edge and the material color into
 * that same mesh. OnDestroy destroys the mesh and the renderer's material.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class BoxFillEdgeMesh : MonoBehaviour
{
    public Vector3 m_Start;

    public Vector3 m_End;

    public float m_Edge = 2f;

    Vector3[] m_VertexList;

    Color32[] m_ColorList;

    // Use this for initialization
    void Start()
    {
        Vector3[] v = new Vector3[12];
        Color32[] c = new Color32[12];

        // Equal corners would collapse the rectangle, so a 20-by-20 box at height 1, centred on
        // the origin, is used instead.
        if (m_Start == m_End)
        {
            m_Start.x = -10;
            m_Start.y = 1;
            m_Start.z = -10;
            m_End.x = 10;
            m_End.y = 1;
            m_End.z = 10;
        }
        m_VertexList = v;
        m_ColorList = c;
        UpdateVertex(ref v, ref c);
        // 42 indices: the same 12 border triangles as the outline mesh, plus two triangles that
        // fill the interior.
        int[] triangle = new int[28 * 3 / 2];
        //三角ポリゴンの結線順を指定
        triangle[0] = 1;
        triangle[1] = 0;
        triangle[2] = 2;
        triangle[3] = 3;
        triangle[4] = 1;
        triangle[5] = 2;

        triangle[6] = 3;
        triangle[7] = 2;
        triangle[8] = 5;
        triangle[9] = 4;
        triangle[10] = 3;
        triangle[11] = 5;
        triangle[12] = 4;
        triangle[13] = 5;
        triangle[14] = 6;

        triangle[15] = 6;
        triangle[16] = 5;
        triangle[17] = 8;
        triangle[18] = 6;
        triangle[19] = 8;
        triangle[20] = 7;

        triangle[21] = 7;
        triangle[22] = 8;
        triangle[23] = 9;
        triangle[24] = 8;
        triangle[25] = 11;
        triangle[26] = 9;
        triangle[27] = 9;
        triangle[28] = 11;
        triangle[29] = 10;

        triangle[30] = 0;
        triangle[31] = 10;
        triangle[32] = 11;
        triangle[33] = 0;
        triangle[34] = 11;
        triangle[35] = 2;

        // These two triangles span the inner corners 2, 5, 8 and 11 and fill the rectangle
        // opaquely.
        triangle[36] = 5;
        triangle[37] = 2;
        triangle[38] = 8;
        triangle[39] = 8;
        triangle[40] = 2;
        triangle[41] = 11;

        Mesh mesh = new Mesh();
        mesh.vertices = v;
        mesh.colors32 = c;
        mesh.triangles = triangle;

        MeshFilter filter = GetComponent<MeshFilter>();
        filter.sharedMesh = mesh;
    }

    void OnDestroy()
    {
        Renderer renderer = GetComponent<Renderer>();
        Material material = renderer.material;
        if (material != null)
        {
            renderer.material = null;
            Destroy(material);
        }
        MeshFilter filter = GetComponent<MeshFilter>();
        Mesh mesh = filter.sharedMesh;
        if (mesh != null)
        {
            filter.sharedMesh = null;
            Destroy(mesh);
        }
    }

    // Update is called once per frame
    void Update()
    {
        UpdateVertex(ref m_VertexList, ref m_ColorList);
        MeshFilter filter = GetComponent<MeshFilter>();
        // Reassigning the arrays pushes each frame's recomputed positions and colors into the
        // mesh.
        filter.sharedMesh.vertices = m_VertexList;
        filter.sharedMesh.colors32 = m_ColorList;
    }

    public void SetBox(ref Vector3 start, ref Vector3 end)
    {
        m_Start = start;
        m_End = end;
    }

    void UpdateVertex(ref Vector3[] v, ref Color32[] c)
    {
        Renderer renderer = GetComponent<Renderer>();
        Material material = renderer.material;
        Color32 color;
        // Inner corners take the material's RGB at full alpha, and outer vertices take the same
        // RGB with alpha 0.
        color.a = 255;
        color.r = (byte)(material.color.r * 255);
        color.g = (byte)(material.color.g * 255);
        color.b = (byte)(material.color.b * 255);
        Color32 edge;
        edge.a = 0;
        edge.r = color.r;
        edge.g = color.g;
        edge.b = color.b;

        // The locals named startz and endz hold the X coordinates, and startx and endx hold the Z
        // coordinates. They are written back to .x and .z respectively, so the rectangle spans X
        // and Z. The start row sits at m_Start.y and the end row at m_End.y.
        float startz = m_Start.x;
        float starty = m_Start.y;
        float startx = m_Start.z;
        float endz = m_End.x;
        float endy = m_End.y;
        float endx = m_End.z;

        float range = m_Edge;
        float haf = range * 0.5f;
        float rangeA = range;
        float rangeB = haf;
        // Negating the offsets when a start coordinate exceeds its end keeps the border outward
        // for either corner order.
        if (startz > endz)
        {
            rangeA = -rangeA;
            rangeB = -rangeB;
        }
        if (startx > endx)
        {
            range = -range;
            haf = -haf;
        }

        // Example: m_Edge 2, m_Start (0,1,0) and m_End (10,1,5) give v0 (-2,1,-1), v1 (-1,1,-2),
        // v2 (0,1,0) and v4 (12,1,-1).
        v[0].x = startz - rangeA;
        v[0].y = starty;
        v[0].z = startx - haf;
        c[0] = edge;
        v[1].x = startz - rangeB;
        v[1].y = starty;
        v[1].z = startx - range;
        c[1] = edge;
        v[2].x = startz;
        v[2].y = starty;
        v[2].z = startx;
        c[2] = color;
        v[3].x = endz + rangeB;
        v[3].y = starty;
        v[3].z = startx - range;
        c[3] = edge;
        v[4].x = endz + rangeA;
        v[4].y = starty;
        v[4].z = startx - haf;
        c[4] = edge;
        v[5].x = endz;
        v[5].y = starty;
        v[5].z = startx;
        c[5] = color;
        v[6].x = endz + rangeA;
        v[6].y = endy;
        v[6].z = endx + haf;
        c[6] = edge;
        v[7].x = endz + rangeB;
        v[7].y = endy;
        v[7].z = endx + range;
        c[7] = edge;
        v[8].x = endz;
        v[8].y = endy;
        v[8].z = endx;
        c[8] = color;
        v[9].x = startz - rangeB;
        v[9].y = endy;
        v[9].z = endx + range;
        c[9] = edge;
        v[10].x = startz - rangeA;
        v[10].y = endy;
        v[10].z = endx + haf;
        c[10] = edge;
        v[11].x = startz;
        v[11].y = endy;
        v[11].z = endx;
        c[11] = color;
    }
}
