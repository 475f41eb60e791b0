/*
 * Builds a mesh from flat quads kept in CPU-side lists and copies them into this object's
 * MeshFilter mesh. Awake computes the texture ratio, fetches the mesh and runs Test, which adds
 * one quad through GenTree and then pushes the lists with UpdateMesh. Each GenTree call appends
 * four vertices, four normals, four UVs and six triangle indices, and uses m_treeCount to offset
 * those indices past earlier quads. New quads appear only after the next UpdateMesh call.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class TreeManager : MonoBehaviour
{
    public float m_texturesOnRow;
    public Vector2 m_tree1;
    public Vector2 m_tree2;

    private readonly List<Vector3> m_vertices = new List<Vector3>();
    private readonly List<int> m_triangles = new List<int>();
    private readonly List<Vector2> m_uvs = new List<Vector2>();
    private readonly List<Vector3> m_normals = new List<Vector3>();

    private MeshFilter m_meshFilter;
    private Mesh m_mesh;

    private Vector3[] m_squareCorners;
    private int m_treeCount;
    private float m_textureRatio;

    void Awake()
    {
        // The division is in floats, so an m_texturesOnRow of 0 gives infinity rather than an
        // exception; a value of 4 gives 0.25.
        m_textureRatio = 1f/m_texturesOnRow;
        Debug.Log(m_textureRatio);

        m_squareCorners = new[] {
		    new Vector3(0, 1, 0),   // left-upper  corner
		    new Vector3(1, 1, 0),   // right-upper corner
		    new Vector3(1, 0, 0),   // right-lower corner
		    new Vector3(0, 0, 0),   // left-lower  corner
	    };

        m_meshFilter = GetComponent<MeshFilter>();
        // Reading MeshFilter.mesh gives this object its own mesh instance, so the edits below do
        // not change a shared mesh asset.
        m_mesh = m_meshFilter.mesh;

        Test();
    }

    void Test()
    {
        GenTree(0, 0, 0, m_tree1);
        UpdateMesh();
    }

    void UpdateMesh()
    {
        // Vertices are assigned before triangles because Unity checks triangle indices against the
        // vertex count already set.
        m_mesh.vertices = m_vertices.ToArray();
        m_mesh.triangles = m_triangles.ToArray();
        m_mesh.uv = m_uvs.ToArray();
        m_mesh.normals = m_normals.ToArray();
        m_mesh.Optimize();
    }

    void GenTree(float x, float y, float z, Vector2 treeType)
    {
        float size = 5f;

        // Corners are added lower-left, lower-right, upper-right, upper-left, so the quad hangs
        // below and to the right of (x, y); with size 5 and origin (0, 0) it spans (0, -5) to (5,
        // 0).
        m_vertices.Add(new Vector3(x, y - 1 * size, 0));
        m_vertices.Add(new Vector3(x + 1 * size, y - 1 * size, 0));
        m_vertices.Add(new Vector3(x + 1 * size, y, 0));
        m_vertices.Add(new Vector3(x, y, 0));

        // The quad lies in the xy plane and its triangles' winding faces +z.
        m_normals.Add(Vector3.forward);
        m_normals.Add(Vector3.forward);
        m_normals.Add(Vector3.forward);
        m_normals.Add(Vector3.forward);

        // Each quad owns four consecutive vertices, so its indices start at m_treeCount * 4: the
        // first quad uses triangles 0,1,3 and 1,2,3, and the second uses 4,5,7 and 5,6,7.
        m_triangles.Add(m_treeCount * 4);
        m_triangles.Add(m_treeCount * 4 + 1);
        m_triangles.Add(m_treeCount * 4 + 3);

        m_triangles.Add(m_treeCount*4 + 1);
        m_triangles.Add(m_treeCount*4 + 2);
        m_triangles.Add(m_treeCount*4 + 3);
        
        // All four UVs are the same point, so the whole quad samples a single spot of the texture.
        m_uvs.Add(new Vector2(0,.5f));
        m_uvs.Add(new Vector2(0, .5f));
        m_uvs.Add(new Vector2(0, .5f));
        m_uvs.Add(new Vector2(0, .5f));

        m_treeCount++;
    }
}
