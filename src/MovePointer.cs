/*
 * Shows a marker where a move order lands and animates it away. SetTarget places the shared
 * instance at the point, restarts the texture scroll, and asks the A* graph for the nearest
 * walkable point. It shows a grey circle when that point is within maxPointerDislocation of the
 * target, and a red-tinted marker with a cross otherwise. Update then scrolls the texture until it
 * hides the main renderer. It fades and grows whichever of circle or cross is active, and it
 * deactivates the whole object once that part is fully transparent. Start must run before
 * SetTarget, because SetTarget works through the static instance and its cached transform.
 */
using UnityEngine;

public class MovePointer : MonoBehaviour {
    public static MovePointer instance;
    public Transform circle;
    public Transform cross;
    /// <summary>
    /// Height added to the target point before the marker is placed.
    /// </summary>
    public float beginOffset;

    /// <summary>
    /// Largest horizontal distance between the clicked point and the nearest graph point that still
    /// counts as reachable. It is compared squared, so 0.05 becomes 0.0025.
    /// </summary>
    public float maxPointerDislocation = 0.05f;

    [HideInInspector]
    public Transform trans;
    ParticleSystem circleParticles;

	// Use this for initialization
	void Start () {
        trans = transform;
        // Moves the marker far below the map until the first SetTarget call.
        trans.Translate(0, -1000, 0);
        instance = this;

        // If the material has no _Color property, a shader that is looked up by name is swapped
        // in, because SetTarget and Update set the material color.
        if (!renderer.material.HasProperty("_Color"))
        {
            renderer.material.shader = Shader.Find("Galmetec/Move Pointer");
        }

        if (circle)
        {
            circleParticles = circle.GetComponent<ParticleSystem>();
        }
	}
	
	// Update is called once per frame
	void Update () {       
        if (!gameObject.activeSelf)
        {
            return;
        }

        // The scroll starts at 0.75 and grows by 0.04 each frame, so the main renderer hides after
        // about 18 frames: (1.45 - 0.75) / 0.04 = 17.5.
        if (renderer.material.mainTextureOffset.y < 1.45f)
        {
            renderer.material.mainTextureOffset = 
                new Vector2(0, renderer.material.mainTextureOffset.y + 0.04f);
        }
        else
        {
            renderer.enabled = false;  
        }

        if (circle.gameObject.activeSelf)
        {
            // Alpha falls by 0.03 each frame from 1, so the fade takes about 34 frames while the
            // scale grows by 0.13 on x and z each frame.
            if (circle.renderer.material.color.a > 0)
            {
                circle.renderer.material.color =
                    new Color(0.5f, 0.5f, 0.5f, circle.renderer.material.color.a - 0.03f);
                circle.localScale = new Vector3(circle.localScale.x + 0.13f, 1f, circle.localScale.z + 0.13f);
            }
            else
            {
                // Deactivating the whole object stops Update until the next SetTarget.
                gameObject.SetActive(false);
            }
        }

        if (cross.gameObject.activeSelf)
        {
            if (cross.renderer.material.color.a > 0)
            {
                cross.renderer.material.color =
                    new Color(0.5f, 0.5f, 0.5f, cross.renderer.material.color.a - 0.03f);
                cross.localScale = new Vector3(cross.localScale.x + 0.13f, 1f, cross.localScale.z + 0.13f);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
	}

    public void SetTarget(Vector3 pos)
    {
        pos.y += instance.beginOffset;
        instance.trans.position = pos;
        instance.renderer.material.mainTextureOffset = new Vector2(0, 0.75f);
        instance.renderer.enabled = true;
        
        Vector3 posOnPath = AstarPath.active.GetNearest(pos).clampedPosition;
        // The height is copied so that only the horizontal offset decides between circle and
        // cross.
        posOnPath.y = pos.y;
        Vector3 dif = pos - posOnPath;
        if (dif.sqrMagnitude < maxPointerDislocation * maxPointerDislocation)
        {
            instance.renderer.material.color = new Color(0.5f, 0.5f, 0.5f, 1);
            instance.circle.gameObject.SetActive(true);
            instance.cross.gameObject.SetActive(false);
            instance.circle.localScale = new Vector3(1f, 1f, 1f);
            instance.circle.renderer.material.color = new Color(0.5f, 0.5f, 0.5f, 1);
        }
        else
        {
            instance.renderer.material.color = new Color(0.8f, 0f, 0f, 1f);
            instance.circle.gameObject.SetActive(false);
            instance.cross.gameObject.SetActive(true);
            instance.cross.localScale = new Vector3(1f, 1f, 1f);
            instance.cross.renderer.material.color = new Color(0.5f, 0.5f, 0.5f, 1);
        }

        instance.gameObject.SetActive(true);
        // circleParticles is assigned only when circle was set in Start.
        this.circleParticles.Emit(1);
    }

    void OnDestroy()
    {
        instance = null;
    }
}
