using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Merges every child SkinnedMeshRenderer into one renderer on this object, with one texture atlas
/// per listed shader property for each entry in materials.
/// </summary>
public class SkinnedMeshCombiner : MonoBehaviour
{
	//============================================================
	//
	// Fields
	//

	public Material[] materials;
	public SkinnedMeshRenderer rendererToMiss = null;
	public string[] textureShaderNames = new string[1] { "_Mask" };
	/// <summary>
	/// Width and height in pixels of every atlas; it is divided into square pieces whose count is
	/// rounded up to a power of two.
	/// </summary>
	public int atlasSize = 1024;
	//============================================================
	//
	// Methods
	//

	// Use this for initializationL
	void Start()
	{
		CombineMesh();
	}

	/// <summary>
	/// Combines the mesh.
	/// </summary>
	/// <returns>SkinnedMeshRederer with combined mesh.</returns>
	private Renderer CombineMesh()
	{
		// Get all SkinnedMeshRenderers
		SkinnedMeshRenderer[] smra = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		List<Transform> bonesList = new List<Transform>();
		List<BoneWeight> weights = new List<BoneWeight>();
		List<CombineInstance> combineInstances = new List<CombineInstance>();

		List<Texture2D> textures = new List<Texture2D>();

		Dictionary<string, List<Texture2D>>[] dictTexturesForShader = new Dictionary<string, List<Texture2D>>[materials.Length];
		for (int i = 0; i < materials.Length; i++)
		{
			dictTexturesForShader[i] = new Dictionary<string, List<Texture2D>>();
			foreach (string toAdd in textureShaderNames)
			{
				dictTexturesForShader[i].Add(toAdd, new List<Texture2D>());
			}
			// This is for Standart Shader searching on Android
			materials[i].shader = Shader.Find(materials[i].shader.name);
		}

		// The kept renderer goes first so its bones fill bonesList before any other mesh's weights
		// are remapped onto them by name.
		if (rendererToMiss != null)
		{
			// Moing rendererToMiss to the position [0]
			List<SkinnedMeshRenderer> tempListSMR = new List<SkinnedMeshRenderer>(smra);
			tempListSMR.Remove(rendererToMiss);
			tempListSMR.Insert(0, rendererToMiss);
			smra = tempListSMR.ToArray();
		}
		int vertexToMiss = 0;
		foreach (SkinnedMeshRenderer smr in smra)
		{
			if (rendererToMiss != null && smr == rendererToMiss)
			{
				continue;
			}
			// Counts submeshes, not vertices; the result sizes textureVertexCount and the atlas
			// grid.
			vertexToMiss += smr.sharedMesh.subMeshCount;
		}

		float logVertexToMiss = Mathf.Log(vertexToMiss, 2);

		// Calculating the size of piece
		int pieceSize = atlasSize / (Mathf.CeilToInt(Mathf.Pow(2, Mathf.Ceil(logVertexToMiss))));

		// textureVertexCount is array with count of every mesh without rendereToMiss
		int[] textureVertexCount = new int[vertexToMiss];

		int boneOffset = 0;

		int missMeshNumber = -1;
		// combine meshes
		for (int i = 0; i < smra.Length; i++)
		{
			SkinnedMeshRenderer smr = smra[i];
			bool isMissFlag = rendererToMiss != null ? smr == rendererToMiss : false;
			if (!isMissFlag)
			{
				BoneWeight[] meshBoneweight = smr.sharedMesh.boneWeights;

				foreach (BoneWeight bw in meshBoneweight)
				{
					BoneWeight bWeight = bw;
					// Without a kept renderer the bone lists are appended in order, so each mesh's
					// indices shift by the bones counted before it.
					if (rendererToMiss == null)
					{
						bWeight.boneIndex0 += boneOffset;
						bWeight.boneIndex1 += boneOffset;
						bWeight.boneIndex2 += boneOffset;
						bWeight.boneIndex3 += boneOffset;
					}
					else
					{
						// Find bone in previous frames
						Transform[] bones = smr.bones;
						// Indices are remapped by bone name into the kept renderer's skeleton; an
						// unmatched name falls back to bone 0.
						Transform[] boneListArray = bonesList.ToArray();
						bWeight.boneIndex0 = FindBoneIndex(bones[bWeight.boneIndex0].name, boneListArray);
						bWeight.boneIndex1 = FindBoneIndex(bones[bWeight.boneIndex1].name, boneListArray);
						bWeight.boneIndex2 = FindBoneIndex(bones[bWeight.boneIndex2].name, boneListArray);
						bWeight.boneIndex3 = FindBoneIndex(bones[bWeight.boneIndex3].name, boneListArray);
					}
					weights.Add(bWeight);
				}
				if (rendererToMiss == null)
				{
					boneOffset += smr.bones.Length;
				}
			}
			else
			{
				missMeshNumber = i;
			}

			// Bones are collected either from every mesh or only from the kept one, matching the
			// two weight-remapping modes above.
			if (rendererToMiss == null || isMissFlag)
			{
				// Fill bonesList with bones form current mesh
				Transform[] bonesList2 = smr.bones;
				
				foreach (Transform b in bonesList2)
				{
					bonesList.Add(b);
				}
			}
			if (!isMissFlag)
			{
				// This is for Standart Shader searching on Android
				for (int j = 0; j < materials.Length; j++)
				{
					Material mat = smr.renderer.material;
					if (smr.renderer.materials.Length > j)
					{
						mat = smr.renderer.materials[j];
					}
					mat.shader = Shader.Find(mat.shader.name);
				}
				
				// Add first valid texture
				if (smr.material.mainTexture != null)
				{
					textures.Add((Texture2D)smr.renderer.material.mainTexture);
				}
				
				// Add valid specific texture
				foreach (string toAdd in textureShaderNames)
				{
					for (int matIndex = 0; matIndex < materials.Length; matIndex++)
					{
						Material mat = smr.renderer.material;
						if (smr.renderer.materials.Length > matIndex)
						{
							mat = smr.renderer.materials[matIndex];
						}

						if (mat.HasProperty(toAdd))
						{
							Texture2D tempTexture = (Texture2D)mat.GetTexture(toAdd);
							// Reading one pixel only probes whether the texture is readable;
							// rescaling below needs read/write enabled.
							try
							{
								Color pixel = tempTexture.GetPixel(0, 0);
							}
							catch (UnityException ex)
							{
								if (ex.Message.Contains("is not readable"))
								{
									Debug.LogWarning("Please enable read/write on texture " + tempTexture.name, tempTexture);
								}
							}
							// Rescales the source texture itself, so every texture sharing this
							// asset also changes size.
							TextureScale.Bilinear(tempTexture, pieceSize, pieceSize);
							dictTexturesForShader[matIndex][toAdd].Add(tempTexture);
						}
					}
				}

				// Set mash and add to combin
				CombineInstance ci = new CombineInstance();
				ci.mesh = smr.sharedMesh;
				// Once the kept renderer at index 0 has been seen, slots shift down by one so the
				// array holds only the merged meshes.
				textureVertexCount[missMeshNumber != -1 ? i - 1 : i] = ci.mesh.vertexCount;
				ci.transform = this.transform.worldToLocalMatrix * smr.transform.localToWorldMatrix;
				combineInstances.Add(ci);
			}
			// Source objects are destroyed, including the kept renderer's object; the merged
			// renderer lives on this object.
			Destroy(smr.gameObject);
		}

		// Create a bind pose and set Combined skinned mesh renderer
		List<Matrix4x4> bindPoses = new List<Matrix4x4>();
		for (int i = 0; i < bonesList.Count; i++)
		{
			// One bind pose for each collected bone, in the same order as r.bones.
			bindPoses.Add(bonesList[i].worldToLocalMatrix * this.transform.localToWorldMatrix);
		}

		SkinnedMeshRenderer r = gameObject.AddComponent<SkinnedMeshRenderer>();
		r.sharedMesh = new Mesh();
		r.sharedMesh.CombineMeshes(combineInstances.ToArray(), true, true);
		// Create a new texture atlas for the combined skinned meshes
		Texture2D skinnedMeshAtlas = new Texture2D(atlasSize, atlasSize);
		
		// Rects come back in the same order as textures, which is what the UV remap below relies
		// on.
		var rects = skinnedMeshAtlas.PackTextures(textures.ToArray(), 0, atlasSize);

		// Create a new  uv to match the new texture altas
		Vector2[] uv = r.sharedMesh.uv;
		Vector2[] atlasUVs = new Vector2[uv.Length];
		int pointCounter = 0;
		int pointSum = 0;
		for (int i = 0; i < atlasUVs.Length; i++)
		{
			// Moves to the next rect after passing the running vertex total, so each mesh's UVs
			// land in its own region.
			if (i >= textureVertexCount[pointCounter] + pointSum)
			{
				pointSum += textureVertexCount[pointCounter];
				pointCounter++;
			}
			atlasUVs[i].x = Mathf.Lerp(rects[pointCounter].xMin, rects[pointCounter].xMax, uv[i].x);
			atlasUVs[i].y = Mathf.Lerp(rects[pointCounter].yMin, rects[pointCounter].yMax, uv[i].y);
		}

		Material[] mats = new Material[materials.Length];
		for (int i = 0; i < materials.Length; i++)
		{
			// Create material for r
			Material mat = new Material(materials[i]);
			// And set shader to him
			mat.shader = Shader.Find(materials[i].shader.name);

			foreach (string toAdd in textureShaderNames)
			{
				if (mat.HasProperty(toAdd))
				{
					Texture2D curToCombTex = new Texture2D(atlasSize, atlasSize);
					// And set texture
					curToCombTex.PackTextures(dictTexturesForShader[i][toAdd].ToArray(), 0, atlasSize);
					mat.SetTexture(toAdd, curToCombTex);
				}
			}
			mats[i] = mat;
		}
		
		r.sharedMesh.uv = atlasUVs;
		
		// Assigning sharedMaterials right after overrides this single-material assignment.
		r.sharedMaterial = mats[0];
		r.sharedMaterials = mats;

		r.bones = bonesList.ToArray();
		r.sharedMesh.boneWeights = weights.ToArray();

		r.sharedMesh.bindposes = bindPoses.ToArray();

		r.sharedMesh.RecalculateBounds();
		// This is for Standart Shader searching on Android
		for (int i = 0; i < r.materials.Length; i++)
		{
			r.sharedMaterials[i].shader = Shader.Find(materials[i].shader.name);
		}

		return r;
	}

	/// <summary>
	/// Returns the first index whose name matches; logs every bone name and returns 0 when none
	/// does.
	/// </summary>
	private int FindBoneIndex(string name, Transform[] bones)
	{
		for (int i = 0; i < bones.Length; i++)
		{
			if (bones[i].name == name)
			{
				return i;
			}
		}

		string tmp = string.Empty;
		foreach (Transform t in bones)
		{
			tmp += t.name + " ";
		}

		Debug.LogWarning("Unable to find bone " + name + " in :" + tmp);
		return 0;
	}

	/// <summary>
	/// Creates new skinned mesh renderer component and copy bones from list of skinnedMeshRenderers.
	/// </summary>
	/// <param name="root">Root game object.</param>
	/// <param name="materials">Array of materials for combined skinned mesh renderer.</param>
	/// <param name="textureNames">The name of the textures to be combined together.</param>
	/// <param name="atlasSize">Size of the combined atlas.</param>
	public static Renderer CombineMesh(GameObject root, Material[] materials, string[] textureNames, int atlasSize, SkinnedMeshRenderer rendererToMiss = null)
	{
		// Runs the merge on a temporary component, then removes the component once the renderer
		// exists.
		SkinnedMeshCombiner theScript = root.AddComponent<SkinnedMeshCombiner>();
		theScript.materials = materials;
		theScript.textureShaderNames = textureNames;
		theScript.atlasSize = atlasSize;
		theScript.rendererToMiss = rendererToMiss;
		Renderer r = theScript.CombineMesh();
		UnityEngine.Object.Destroy(theScript);
		return r;
	}
}
