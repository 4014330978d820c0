/*
 * Lets a user browse model sets at runtime. Arrow keys, Q/E, A/D, Z/C and the on-screen buttons
 * step four selection indices, and each change rebuilds a container holding spawnedMeshes copies
 * of the chosen model with the chosen material and animator state. Left and right mouse drags
 * rotate and pan that container, the scroll wheel zooms the main camera, and Update averages frame
 * rates over updateInterval for the FPS label. Nothing spawns until the first selection change.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ModelViewer : Singleton<ModelViewer>
{
	
	[System.Serializable]
	public class ModelData
	{
		public Transform[] models;
		public Material[] materials;
		public int[] animatorStates;
		
	}
	
	
	public ModelData[] modelsData;
	public float updateInterval = 0.5f; //2 times per sec fps updates
	
	private Transform currentTrans;
	private int dataId, modelId, materialId, animStateId; //selection params, it changes by arrows
	
	private Vector3 lastMousePos;
	private Vector3 rotation; //spawned meshes params that user can update
	private float accum;
	private int frames;
	private float timeleft;
	private float fps;
	private int spawnedMeshes = 1;
	
	void Start()
	{
		Renderer renderer = GetComponent<Renderer>();
		Destroy(renderer);
		
		timeleft = updateInterval;
	}
	
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.LeftArrow))
		{
			ChangeSelection(-1, 0, 0, 0);
		}
		if (Input.GetKeyDown(KeyCode.RightArrow))
		{
			ChangeSelection(1, 0, 0, 0);
		}
		if (Input.GetKeyDown(KeyCode.Q))
		{
			ChangeSelection(0, -1, 0, 0);
		}
		if (Input.GetKeyDown(KeyCode.E))
		{
			ChangeSelection(0, 1, 0, 0);
		}
		if (Input.GetKeyDown(KeyCode.A))
		{
			ChangeSelection(0, 0, -1, 0);
		}
		if (Input.GetKeyDown(KeyCode.D))
		{
			ChangeSelection(0, 0, 1, 0);
		}
		if (Input.GetKeyDown(KeyCode.Z))
		{
			ChangeSelection(0, 0, 0, -1);
		}
		if (Input.GetKeyDown(KeyCode.C))
		{
			ChangeSelection(0, 0, 0, 1);
		}
		// GetKey fires on every frame the key is held, so the count climbs quickly. It takes
		// effect only at the next rebuild.
		if (Input.GetKey(KeyCode.Plus) || Input.GetKey(KeyCode.KeypadPlus))
		{
			spawnedMeshes++;
		}
		if (Input.GetKey(KeyCode.Minus) || Input.GetKey(KeyCode.KeypadMinus))
		{
			spawnedMeshes--;
		}
		if (Input.GetAxis("Mouse ScrollWheel") != 0f)
		{
			// Scrolling forward gives a positive axis value, which narrows the field of view and
			// zooms in.
			Camera.main.fieldOfView -= Input.GetAxis("Mouse ScrollWheel") * 10f;	
		}
		if (Input.GetMouseButtonDown(0))
		{
			lastMousePos = Input.mousePosition;
		}
		else if (Input.GetMouseButton(0) && currentTrans)
		{
			Vector3 delta = Input.mousePosition - lastMousePos;
			// Dragging 180 pixels sideways turns the container one degree about Y. Pitch is
			// clamped to ±90 degrees.
			rotation.y += delta.x / 180.0f;
			rotation.x += delta.y / 180.0f;
			rotation.x = Mathf.Clamp(rotation.x, -90, 90);
			
			currentTrans.rotation = Quaternion.Euler(rotation);
			lastMousePos = Input.mousePosition;
		}
		if (Input.GetMouseButtonDown(1))
		{
			lastMousePos = Input.mousePosition;
		}
		else if (Input.GetMouseButton(1) && currentTrans)
		{
			Vector3 delta = (Input.mousePosition - lastMousePos) * 0.01f;
			
			// Subtracting (dx, -dy) moves the container against horizontal drags and with vertical
			// ones, so 100 pixels to the right shifts it 1 unit left.
			currentTrans.position -= new Vector3(delta.x, -delta.y, 0);
			lastMousePos = Input.mousePosition;
		}
		timeleft -= Time.deltaTime;
		// Each frame adds its own rate. With 30 frames of 1/60 s at timeScale 1, accum reaches
		// 1800 and fps becomes 60.
		accum += Time.timeScale / Time.deltaTime;
		++frames;
		
		// Interval ended - update GUI text and start new interval
		if (timeleft <= 0.0)
		{
			fps = accum / frames;
			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}
	
	void OnGUI()
	{
		if (GUI.Button(new Rect(10f, 10f, 100f, 20f), "Next character"))
		{
			ChangeSelection(1, 0, 0, 0);
		}
		if (GUI.Button(new Rect(110f, 10f, 130f, 20f), "Previous character"))
		{
			ChangeSelection(-1, 0, 0, 0);
		}
		if (GUI.Button(new Rect(10f, 40f, 100f, 20f), "Next model"))
		{
			ChangeSelection(0, 1, 0, 0);
		}
		if (GUI.Button(new Rect(110f, 40f, 130f, 20f), "Previous model"))
		{
			ChangeSelection(0, -1, 0, 0);
		}
		if (GUI.Button(new Rect(10f, 70f, 100f, 20f), "Next material"))
		{
			ChangeSelection(0, 0, 1, 0);
		}
		if (GUI.Button(new Rect(110f, 70f, 130f, 20f), "Previous material"))
		{
			ChangeSelection(0, 0, -1, 0);
		}
		if (GUI.Button(new Rect(10f, 100f, 100f, 20f), "Next animation"))
		{
			ChangeSelection(0, 0, 0, 1);
		}
		if (GUI.Button(new Rect(110f, 100f, 130f, 20f), "Previous animation"))
		{
			ChangeSelection(0, 0, 0, -1);
		}
		if (GUI.Button(new Rect(10f, 130f, 100f, 20f), "More"))
		{
			spawnedMeshes += 10;
		}
		if (GUI.Button(new Rect(110f, 130f, 130f, 20f), "Less"))
		{
			spawnedMeshes -= 10;
		}
		if (currentTrans)
		{
			// These labels index by the current selection, which LoadModelData keeps clamped.
			ModelData data = modelsData[dataId];
			GUI.Label(new Rect(240f, 40f, 600f, 20f), data.models[modelId].name + " (" + spawnedMeshes + ")");
			GUI.Label(new Rect(240f, 70f, 600f, 20f), data.materials[materialId].name);
			
		}
		GUI.Label(new Rect(0f, Screen.height - 20f, 130f, 20f), "FPS: " + fps);
	}
	
	private void ClearIds()
	{
		// Runs when the model set changes, so indices from the old set are not carried over. The
		// drag rotation is zeroed as well.
		modelId = materialId = animStateId = 0;
		rotation = Vector3.zero;
	}
	
	private void ChangeSelection(int dataIdChange, int modelIdChange, int materialIdChange, int animStateIdChange)
	{
		if (dataIdChange != 0)
		{
			dataId += dataIdChange;
			ClearIds();
		}
		modelId += modelIdChange;
		materialId += materialIdChange;
		animStateId += animStateIdChange;
		
		// Out-of-range values are left for LoadModelData to clamp, so modelId -1 becomes 0.
		LoadModelData();
	}
	
	private void LoadModelData()
	{
		// Clamping means Next at the last entry leaves the index unchanged instead of wrapping.
		dataId = Mathf.Clamp(dataId, 0, modelsData.Length-1);
		ModelData data = modelsData[dataId];
		modelId = Mathf.Clamp(modelId, 0, data.models.Length-1);
		materialId = Mathf.Clamp(materialId, 0, data.materials.Length-1);
		// With an empty animatorStates the clamp yields -1, and the check before SetInteger then
		// skips the animator.
		animStateId = Mathf.Clamp(animStateId, 0, data.animatorStates.Length-1);
		
		// The previous container and all its clones are destroyed, and a fresh container is built
		// on every change.
		if (currentTrans != null)
			Destroy(currentTrans.gameObject);
		GameObject go = new GameObject("Units container");
		currentTrans = go.transform;
		// A zero or negative spawnedMeshes runs no iterations and leaves an empty container.
		for (int i = 0; i < spawnedMeshes; i++)
		{
			Transform source = (Transform)Instantiate(data.models[modelId]);
			source.parent = currentTrans;
			// Each clone is nudged 0.01 units further in X and Y, so clone 10 sits 0.1 units off
			// the first.
			source.position += new Vector3(0.01f, 0.01f, 0) * i;
			
			Renderer[] renderers = source.GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in renderers)
			{
				renderer.material = data.materials[materialId];
			}
			if (animStateId < data.animatorStates.Length && data.animatorStates.Length > 0)
			{
				Animator animator = source.GetComponentInChildren<Animator>();
				// Sets the integer parameter State on the first Animator found under the clone.
				animator.SetInteger("State", data.animatorStates[animStateId]);
			}
		}
	}
}
