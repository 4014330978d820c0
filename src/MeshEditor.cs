/*
 * Edits the attached MeshFilter's shared mesh in edit mode. OnEnable copies its vertex positions
 * into the public verts array, and every Update writes them back and recalculates bounds and
 * normals. AddTriangle and RemoveTriangle rebuild the index array, and Save writes the mesh as
 * Wavefront OBJ text. OnEnable must run before the other methods, because it sets mesh.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

[ExecuteInEditMode]
public class MeshEditor : MonoBehaviour
{

    private Mesh mesh;
    public Vector3[] verts;
    public float size = 0.09f;
    private Vector3 meshVerts;
    private string path;

    void OnEnable()
    {
        mesh = GetComponent<MeshFilter>().sharedMesh;
        verts = mesh.vertices;
    }

    void Update()
    {
        mesh.vertices = verts;
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
    }


    public void AddTriangle(List<int> triangle)
    {
        Vector3 a = verts[triangle[1]] - verts[triangle[0]];
        Vector3 b = verts[triangle[2]] - verts[triangle[0]];
        var vect = Vector3.Cross(a,b);
        // Example: with edges a=(1,0,0) and b=(0,0,1), the cross product is (0,-1,0) and the dot
        // product is -1. The last two indices are swapped, so the triangle's normal points upward.
        if(Vector3.Dot(vect, Vector3.up) < 0)
        {
            triangle = new List<int>{triangle[0],triangle[2], triangle[1]};
        }
        // Unity's triangles getter returns an array, so the edited list has to be assigned back.
        List<int> m_tri = mesh.triangles.ToList();
        m_tri.AddRange(triangle);
        mesh.triangles = m_tri.ToArray();
        Debug.Log("Triangle added: " + string.Join(" " , triangle.Select(s=>s.ToString()).ToArray()));
    }

    public void Save()
    {
        if(string.IsNullOrEmpty(path))
            return;
        if(!path.EndsWith(".obj") && !path.EndsWith(".OBJ")){
            Debug.LogError("Mesh Editor supports only saving to obj file. Please implement save as...");
            return;
        }

        StringBuilder meshString = new StringBuilder();
        string fileName = Path.GetFileNameWithoutExtension(path);
        meshString.Append("g ")
            .Append(fileName)
            .AppendLine();
        int baseVertexIndex = 1;
        // This single texture coordinate is referenced by every face as /1.
        meshString.Append("vt 0 0\n");
        foreach(Vector3 v in mesh.vertices){
            // Negating x mirrors Unity's left-handed coordinates into OBJ's right-handed ones.
            meshString.Append(string.Format("v {0} {1} {2}\n", -v.x, v.y, v.z));
        }
        var meshIndices = mesh.triangles;
        for(int i = 0 ; i < meshIndices.Length; i+=3){
            // OBJ indices start at 1, and the second and third indices are swapped to undo the
            // winding flip caused by the mirror. Mesh triangle 0,1,2 is written as f 1/1 3/1 2/1.
            meshString.Append(string.Format("f {0}/1 {1}/1 {2}/1\n", meshIndices[i] + baseVertexIndex, meshIndices[i+2] + baseVertexIndex, meshIndices[i+1] + baseVertexIndex));
        }
        string str = meshString.ToString();

        using (StreamWriter outfile = 
                new StreamWriter(path))
        {
            outfile.Write(str);
        }
        Debug.LogError("Mesh saved succesfully");
    }

    public void RemoveTriangle(List<int> triangle)
    {
        List<int> m_tri = mesh.triangles.ToList();
        List<int> m_newTri = new List<int>();
        for(int j = 0 ; j < m_tri.Count / 3 ; ++j) {
            var i = 3*j;
            // Drops every triangle whose three indices all appear in the given list, in any order.
            // Duplicates are all removed.
            if(triangle.Contains(m_tri[i]) && triangle.Contains(m_tri[i+1]) && triangle.Contains(m_tri[i+2]))
                continue;
            m_newTri.Add(m_tri[i]);
            m_newTri.Add(m_tri[i + 1]);
            m_newTri.Add(m_tri[i + 2]);
        }
        mesh.triangles = m_newTri.ToArray();
    }
}
