/*
 * Builds a masked ceiling quad for a polygon given by areaPoints on the XZ plane. On enable, Reset
 * copies the points into a 2D polygon. At the end of the frame, GenerateCeil rasterizes the
 * polygon into an Alpha8 mask over its bounding box and builds a quadSize square quad at the
 * component's position. The quad gets a material copy with that mask and the box origin and size.
 * If autodestroyComponent is set, the component then destroys itself and leaves the generated
 * ceiling object in place.
 */
using System.Collections;
using System.Collections.Generic;
using Assets;
using UnityEngine;

public class LimitedEffectArea : MonoBehaviour {
    public List<Transform> areaPoints;
    public Material areaCeilMat;
    public float ceilDensity = 1f;
    public float quadSize = 250f;

    public bool limitedInside;
    public bool autodestroyComponent = true;

    private Texture2D ceilMask;
    private Vector2[] poly;

    private Vector3 lastHeroPos;
    private float lastCheck;

    private GameObject areaWallGo;
    private GameObject areaCeilGo;

    private Vector3 minAreaRow;
    private Vector3 maxAreaRow;

    private Vector3 areaSize;

    void OnEnable() {
        Reset();
    }

    public void Reset() {
        // With no points nothing is rebuilt and any earlier ceiling object stays.
        if (areaPoints == null || areaPoints.Count == 0) return;
        poly = new Vector2[areaPoints.Count];
        for (int a = 0; a < poly.Length; a++) {
            poly[a] = new Vector2(areaPoints[a].position.x, areaPoints[a].position.z);
        }
        StartCoroutine(GenerateCeil());
    }

    private IEnumerator GenerateCeil() {
        // Point positions are read at the end of the frame, after that frame's updates.
        yield return new WaitForEndOfFrame();
        minAreaRow = areaPoints[0].position;
        maxAreaRow = areaPoints[0].position;
        for (int a = 0; a < areaPoints.Count; a++) {
            Transform t = areaPoints[a];
            Vector3 apos = t.position;
            for (int v3 = 0; v3 < 3; v3++) {
                if (apos[v3] < minAreaRow[v3]) minAreaRow[v3] = apos[v3];
                if (apos[v3] > maxAreaRow[v3]) maxAreaRow[v3] = apos[v3];
            }
        }

        areaSize = maxAreaRow - minAreaRow;
        // One texel per ceilDensity world units; a 20 × 10 box at density 0.5 gives a 40 × 20
        // mask.
        int texWidth = Mathf.CeilToInt(areaSize.x/ceilDensity);
        int texHeight = Mathf.CeilToInt(areaSize.z/ceilDensity);

        ceilMask = new Texture2D(texWidth, texHeight, TextureFormat.Alpha8, false);
        // limitedInside flips the mask: when set, white marks inside the polygon; otherwise white
        // marks outside.
        Color allowedC = limitedInside ? Color.white : Color.clear;
        Color notAllowedC = limitedInside ? Color.clear : Color.white;
        for (int x = 0; x < texWidth; x++) {
            // Each texel samples its lower world edge, not its centre; with 40 texels over 20
            // units, texel 1 samples 0.5 units past minAreaRow.x.
            float worldX = (((float) x)/((float) texWidth))*areaSize.x + minAreaRow.x;
            for (int y = 0; y < texHeight; y++) {
                float worldZ = (((float) y)/((float) texHeight))*areaSize.z + minAreaRow.z;
                if (MathSupport.IsInPoly(poly, new Vector2(worldX, worldZ))) {
                    ceilMask.SetPixel(x, y, allowedC);
                } else {
                    ceilMask.SetPixel(x, y, notAllowedC);
                }
            }
        }
        // SetPixel changes are uploaded to the texture only by Apply.
        ceilMask.Apply();

        // Regenerating replaces the previous ceiling object instead of adding another.
        if (areaCeilGo) Destroy(areaCeilGo);

        areaCeilGo = new GameObject("AreaCeilGO "+name);
        MeshFilter filter = areaCeilGo.AddComponent<MeshFilter>();
        MeshRenderer renderer = areaCeilGo.AddComponent<MeshRenderer>();
        Mesh mesh = new Mesh();
        Vector3[] vertices = new Vector3[4];
        Vector2[] coords = new Vector2[4];
        Vector3 pos = transform.position;
        // The quad sits at the lower of the component's height and the lowest area point. It is
        // centred on the component, not on the area box.
        pos.y = Mathf.Min(minAreaRow.y, pos.y);
        float halfSize = quadSize*0.5f;
        vertices[0] = new Vector3(pos.x - halfSize, pos.y, pos.z - halfSize);
        vertices[1] = new Vector3(pos.x + halfSize, pos.y, pos.z - halfSize);
        vertices[2] = new Vector3(pos.x + halfSize, pos.y, pos.z + halfSize);
        vertices[3] = new Vector3(pos.x - halfSize, pos.y, pos.z + halfSize);
        coords[0] = new Vector2(0, 0);
        coords[1] = new Vector2(1, 0);
        coords[2] = new Vector2(1, 1);
        coords[3] = new Vector2(0, 1);
        int[] indices = new int[]{0, 2, 1, 0, 3, 2};

        mesh.vertices = vertices;
        mesh.uv = coords;
        mesh.triangles = indices;
        mesh.RecalculateBounds();
        filter.mesh = mesh;

        Material mat = new Material(areaCeilMat);
        mat.SetTexture("_Mask", ceilMask);

        // _Params holds the box origin x, z and size x, z that the mask covers, while the quad's
        // UVs span the whole quad.
        Vector4 p = new Vector4(MinAreaRow.x, MinAreaRow.z, AreaSize.x, AreaSize.z);
        mat.SetVector("_Params", p);
        renderer.material = mat;

        if (autodestroyComponent) Destroy(this);
    }

    public Vector3 MinAreaRow {
        get { return minAreaRow; }
    }

    public Vector3 MaxAreaRow {
        get { return maxAreaRow; }
    }

    public Vector3 AreaSize {
        get { return areaSize; }
    }

    public Vector2[] Poly {
        get { return poly; }
    }

    /// <summary>
    /// Draws the polygon outline, closing back to the last point, its bounding box in green and the
    /// quad extent in white. Points still named AreaPoint get their index appended.
    /// </summary>
    void OnDrawGizmosSelected() {
        if (areaPoints != null && areaPoints.Count > 0) {
            Gizmos.color = Color.red;
            var lastPoint = areaPoints[areaPoints.Count - 1];
            Vector3 lowerPos = lastPoint.position;
            Vector3 higherPos = lastPoint.position;

            for (int a = 0; a < areaPoints.Count; a++) {
                Transform t = areaPoints[a];
                if (t.name == "AreaPoint") t.name += a;
                Vector3 apos = t.position;
                for (int v3 = 0; v3 < 3; v3++) {
                    if (apos[v3] < lowerPos[v3]) lowerPos[v3] = apos[v3];
                    if (apos[v3] > higherPos[v3]) higherPos[v3] = apos[v3];
                }
                Gizmos.DrawSphere(apos, 0.1f);
                Gizmos.DrawLine(apos, lastPoint.position);
                lastPoint = t;
            }
            Gizmos.color = Color.green;
            var boundsize = higherPos - lowerPos;
            Gizmos.DrawWireCube(lowerPos + boundsize*0.5f, boundsize);
        }

        Gizmos.color = Color.white;
        Gizmos.DrawWireCube(transform.position,new Vector3(quadSize,1,quadSize));
    }
}
