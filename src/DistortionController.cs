/*
 * A singleton picks the camera's post-process material from the highest distortion level among
 * visible registered DistortionRenderers. Every frame it also publishes the camera position for
 * shaders. Renderers join and leave through AddRenderer and RemoveRenderer. Update rescans them at
 * most every updateInterval seconds, and only while EffectManager has a post-process component.
 * GenerateCollisionObject is a separate static helper that builds a black mesh on the
 * DistortionPass layer from the map heightmap.
 */
using System.Collections.Generic;
using Assets.maps;
using Assets._Debug;
using UnityEngine;

public class DistortionController : Singleton<DistortionController> {
    public float updateInterval = 0.05f;
    public const int maxDistortionLevel = 1;

    private float nextUpdateTime;

    private List<DistortionRenderer> renderers;

    protected override void Awake() {
        base.Awake();

        // Only the instance that became the singleton creates the renderer list.
        if (Singleton<DistortionController>.instance != this) return;
        renderers = new List<DistortionRenderer>();
    }

    void Update() {
        var heroPos = CameraController.instance.trans.position;
        // w is 1 so shaders can treat the vector as a position.
        Shader.SetGlobalVector("_CameraDistortionPos",new Vector4(heroPos.x,heroPos.y,heroPos.z,1));
        if (Time.time < nextUpdateTime || EffectManager.instance.CamPostprocess == null) return;
        nextUpdateTime = Time.time + updateInterval;

        int maxDistLevel = 0;
        for (int a = 0; a < renderers.Count; a++) {
            var dr = renderers[a];
            // Destroyed renderers compare equal to null under Unity's operator. Each one is
            // removed, the index steps back so the item shifted into its place is not skipped, and
            // nextUpdateTime is reset so the next frame rescans.
            if (dr == null) {
                RemoveRenderer(dr);
                nextUpdateTime = Time.time;
                a--;
                continue;
            }
            if (!dr.baseRenderer.isVisible) continue;
            if (dr.distortionLevel > maxDistLevel) maxDistLevel = dr.distortionLevel;
            // Stops early at the cap; with maxDistortionLevel 1, the first visible level-1
            // renderer ends the scan. The result indexes inGameEffects, and it is 0 when no
            // visible renderer has a level above 0.
            if (maxDistLevel >= maxDistortionLevel) break;
        }

        EffectManager.instance.CamPostprocess.mat = EffectManager.instance.inGameEffects[maxDistLevel];
    }

    public void AddRenderer(DistortionRenderer r) {
        renderers.Add(r);
    }

    public void RemoveRenderer(DistortionRenderer r) {
        renderers.Remove(r);
    }

    /// <summary>
    /// Samples the heightmap on a 1-unit grid over the current map bounds. A vertex is kept for the
    /// first sampled column, or where the height differs by more than maxHeightOffset from the
    /// sample one unit back in both x and z. Kept vertices get consecutive indices in iMap, skipped
    /// cells get -1, and row and column 0 are never filled or read.
    /// </summary>
    public static void GenerateCollisionObject() {
        var mapSizeX = (int) MapManager.instance.currentMapSize.x;
        var mapSizeZ = (int) MapManager.instance.currentMapSize.y;
        int[,] iMap = new int[mapSizeX, mapSizeZ];
        var startPos = new Vector3(MapManager.instance.currentMapLeftBot.x, 0, MapManager.instance.currentMapLeftBot.y);
        var endPos = new Vector3(startPos.x + MapManager.instance.currentMapSize.x, 0 , startPos.z + MapManager.instance.currentMapSize.y);
        var workPos = startPos;
        var addPos = new Vector3(1, 0, 1);
        float maxHeightOffset = 0.5f;
        int indexId = 0;
        List<Vector3> colVertices = new List<Vector3>();
        for (int x = 1; x < mapSizeX; x++) {
            for (int z = 1; z < mapSizeZ; z++) {
                workPos.y = HeightMap.GetHeight(workPos);

                if (x == 1 || Mathf.Abs(HeightMap.GetHeight(workPos - addPos) - workPos.y) > maxHeightOffset) {
                    colVertices.Add(workPos);
                    iMap[x, z] = indexId++;
                } else {
                    iMap[x, z] = -1;
                }

                workPos.z += addPos.z;
            }
            workPos.z = startPos.z;
            workPos.x += addPos.x;
        }

        var distortionCol = new GameObject("DistorstionColiObj");
        distortionCol.layer = LayerMask.NameToLayer("DistortionPass");
        var dMF = distortionCol.AddComponent<MeshFilter>();
        var dMR = distortionCol.AddComponent<MeshRenderer>();

        var mesh = new Mesh();
        mesh.name = distortionCol.name;
        List<int> indexes = new List<int>();

        // For each kept cell, bot0 is the nearest kept cell at lower x in the same row. bot1 is
        // the nearest kept cell at or below x in row z+1, and top is the next kept cell below
        // bot1. A neighbour not found keeps the value main, so the cell is skipped. The second
        // triangle is added only when top was found.
        for (int x = 2; x < mapSizeX; x++) {
            for (int z = 1; z < mapSizeZ - 1; z++) {
                if (iMap[x, z] == -1) continue;
                int main = iMap[x, z]; //xz
                int bot0 = main, bot1 = main, top = main;
                int i;
                for (i = x - 1; i > 0; i--) {
                    if (iMap[i, z] != -1) {
                        bot0 = iMap[i, z];
                        break;
                    }
                }
                int newZ = z + 1;
                for (i = x; i > 0; i--) {
                    if (iMap[i, newZ] != -1) {
                        bot1 = iMap[i, newZ];
                        break;
                    }
                }
                for (i--; i > 0; i--) {
                    if (iMap[i, newZ] != -1) {
                        top = iMap[i, newZ];
                        break;
                    }
                }

                if (bot1 == main || bot0 == main) continue;

                indexes.Add(bot0);
                indexes.Add(bot1);
                indexes.Add(main);

                if (top == main) continue;

                indexes.Add(bot0);
                indexes.Add(top);
                indexes.Add(bot1);
            }
        }
        mesh.vertices = colVertices.ToArray();
        mesh.triangles = indexes.ToArray();
        mesh.Optimize();
        dMF.mesh = mesh;
        // The flat black material uses a shader looked up by name at runtime.
        dMR.material = new Material(Shader.Find("Galmetec/ColorOnly"));
        dMR.material.SetColor("_Color", Color.black);
    }

}
