/*
 * Builds and frames a 3D preview of one or more hero characters for the out-of-game menus: the
 * profile, shop, news rotation and most-played views. Each public Download method sets a shared
 * shopPreview flag, the camera viewport and the lighting, then calls DownloadSkin for a single
 * hero or DownloadSkins for several. Those two methods tear down whatever is in
 * CurrentCharacterGameObjects and rebuild holders under heroPosition, each with a pedestal clone
 * and a skin applied by SkinManager. DisableCamera and RemoveSkin clear the scene and the cached
 * skin name. Viewport rects come from cubic fits of the screen aspect ratio.
 */
using System.Collections.Generic;
using _GUI._Daikon.Menu.Profile;
using UnityEngine;

public class OutGameCharacterPreview : MonoBehaviour
{
	public GameObject heroPedestal;

	public GameObject heroPedestalNews;

	public Transform heroPosition;

	/// <summary>
	/// Holders owned by this component; RemoveChampions destroys and clears all of them before each
	/// rebuild.
	/// </summary>
	public List<GameObject> CurrentCharacterGameObjects;

	public Transform LookAtPosition;

	public ParticleSystem DustStorm;

	public Light Light;

	public Camera camera;

	public UICharacterViewSettings neutralHeroView;

	public UICharacterViewSettings magicHeroView;

	public UICharacterViewSettings rangeHeroView;

	public UICharacterViewSettings meleeHeroView;

	public GameObject NewsDust;

	private Vector3 resPosition;

	private string currentSkinName;

	private string currentAlterName;

	/// <summary>
	/// Chooses the camera position DownloadSkin uses when it rebuilds: shop position when true,
	/// profile position when false.
	/// </summary>
	private bool shopPreview;

	private static int i;

	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy, so it is null whenever no preview object is
	/// alive.
	/// </summary>
	public static OutGameCharacterPreview instance = null;

	private void Start()
	{
		base.transform.position = new Vector3(0f, 0f, 0f);
	}

	private void Awake()
	{
		instance = this;
		resPosition = camera.transform.position;
	}

	private void OnDestroy()
	{
		instance = null;
	}

	public void DownloadProfileSkin(HeroInitValues hero, string alterName, string weaponName, ModelLoader.OnModelLoad del = null)
	{
		shopPreview = false;
		SetProfileCameraRect();
		DustStorm.gameObject.SetActive(true);
		SetParticlesColor(hero, false);
		DownloadSkin(hero.skinName, alterName, weaponName, del);
	}

	public void DownloadShopSkin(HeroInitValues hero, string alterName, string weaponName, ModelLoader.OnModelLoad del = null)
	{
		shopPreview = true;
		SetShopCameraRect();
		SetParticlesColor(hero, true);
		DustStorm.gameObject.SetActive(false);
		DownloadSkin(hero.skinName, alterName, weaponName, del);
	}

	/// <summary>
	/// The del callback is not forwarded here; DownloadSkins gets its default null.
	/// </summary>
	public void DownloadRotationSkins(HeroInitValues[] hero, string[] alterName, string[] weaponName, ModelLoader.OnModelLoad del = null)
	{
		shopPreview = true;
		DustStorm.gameObject.SetActive(false);
		Light.color = new Color(1f, 0.96862745f, 0.70980394f);
		SetNewsRotationCameraRect();
		DownloadSkins(hero, alterName, weaponName, true);
	}

	public void DownloadMostPlayedSkins(HeroInitValues[] hero, string[] alterName, string[] weaponName, ModelLoader.OnModelLoad del = null)
	{
		shopPreview = true;
		DustStorm.gameObject.SetActive(false);
		Light.color = new Color(1f, 0.96862745f, 0.70980394f);
		SetMostPlayedChampionsCameraRect();
		DownloadSkins(hero, alterName, weaponName, true);
		SeMostPlayedChampionsCameraPosition();
	}

	public void DownloadShopSkins(HeroInitValues[] hero, string[] alterName, string[] weaponName)
	{
		shopPreview = true;
		DustStorm.gameObject.SetActive(false);
		SetShopCameraRect();
		// Overrides only the x offset computed by SetShopCameraRect, keeping its y, width and
		// height.
		camera.rect = new Rect(0.204f, camera.rect.y, camera.rect.width, camera.rect.height);
		DownloadSkins(hero, alterName, weaponName);
	}

	public void ResetRotation()
	{
		camera.transform.LookAt(LookAtPosition);
	}

	public void RemoveSkin()
	{
		DisableCamera(true);
	}

	private void DownloadSkin(string skinName, string alterName, string weaponName, ModelLoader.OnModelLoad del = null)
	{
		float num = 0f;
		bool flag = true;
		// Same skin as last time: the holders are rebuilt but the camera is left where it was, and
		// the idle animation resumes from the saved point.
		if (currentSkinName != string.Empty && currentSkinName == skinName)
		{
			flag = false;
			foreach (GameObject currentCharacterGameObject in CurrentCharacterGameObjects)
			{
				Animator componentInChildren = currentCharacterGameObject.GetComponentInChildren<Animator>();
				if (componentInChildren != null)
				{
					// With several holders, the time kept is the last one found that has an
					// Animator.
					num = componentInChildren.GetCurrentAnimatorStateInfo(0).normalizedTime;
				}
				Object.Destroy(currentCharacterGameObject);
			}
			CurrentCharacterGameObjects.Clear();
		}
		else
		{
			RemoveChampions();
		}
		// Camera is repositioned only for a new skin, so reloading the same skin with another
		// alter or weapon keeps the current framing.
		if (flag)
		{
			if (shopPreview)
			{
				SetShopCameraPosition();
			}
			else
			{
				SetProfileCameraPosition();
			}
		}
		currentSkinName = skinName;
		currentAlterName = alterName;
		GameObject gameObject = null;
		if (gameObject == null)
		{
			gameObject = new GameObject
			{
				transform = 
				{
					parent = base.gameObject.transform
				}
			};
		}
		gameObject.transform.parent = heroPosition;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.eulerAngles = new Vector3(0f, 0f, 0f);
		GameObject gameObject2 = (GameObject)Object.Instantiate(heroPedestal);
		gameObject2.transform.parent = gameObject.transform;
		gameObject2.transform.localPosition = new Vector3(0f, 0f, 0f);
		gameObject2.transform.localRotation = default(Quaternion);
		// The holder is added to the list after the skin is applied, so the Animator lookup below
		// can find a model placed by SetSkinToGameObject.
		SkinManager.SetSkinToGameObject(gameObject, skinName, lobby: true, alterName, weaponName, del);
		CurrentCharacterGameObjects.Add(gameObject);
		Animator componentInChildren2 = gameObject.GetComponentInChildren<Animator>();
		if (componentInChildren2 != null)
		{
			// Restarts Idle at the saved normalized time; with a new skin that time stays 0, so it
			// plays from the start.
			componentInChildren2.Play("Idle", 0, num);
		}
	}

	/// <summary>
	/// The three arrays are read by the same index up to hero.Length, so they must be equally long;
	/// a mismatch is logged but the method carries on.
	/// </summary>
	private void DownloadSkins(HeroInitValues[] hero, string[] alterName, string[] weaponName, bool charactersInLine = false, ModelLoader.OnModelLoad del = null)
	{
		EnableCamera();
		if (hero.Length != alterName.Length || alterName.Length != weaponName.Length)
		{
			Debug.LogError(string.Concat("Wrong parameters! arrays have diffrend lenghts hero - ", hero.Length, " altername - ", alterName.Length, " weaponname - ", weaponName.Length));
		}
		RemoveChampions();
		if (charactersInLine)
		{
			SetNewsCameraPosition();
		}
		for (int i = 0; i < hero.Length; i++)
		{
			GameObject gameObject = new GameObject();
			CurrentCharacterGameObjects.Add(gameObject);
			gameObject.transform.parent = heroPosition;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localPosition = Vector3.zero;
			// Only the last hero receives the callback, so a caller gets one notification per
			// batch.
			if (i == hero.Length - 1)
			{
				SkinManager.SetSkinToGameObject(gameObject, hero[i].skinName, lobby: true, alterName[i], weaponName[i], del);
			}
			else
			{
				SkinManager.SetSkinToGameObject(gameObject, hero[i].skinName, lobby: true, alterName[i], weaponName[i]);
			}
		}
		if (charactersInLine)
		{
			float num = 2.25f;
			// In-line layout with a 2.25 step. With 3 heroes, -3 / 2 truncates to -1, giving x =
			// -2.25, 0, 2.25; with 4 it gives -4.5, -2.25, 0, 2.25.
			float num2 = (float)(-hero.Length / 2) * num;
			for (int j = 0; j < hero.Length; j++)
			{
				CurrentCharacterGameObjects[j].transform.localPosition = new Vector3(num2, 0f, 0f);
				num2 += num;
			}
		}
		else
		{
			// Staggered layout at 0.8 scale: the first hero sits at the front centre and the rest
			// alternate left and right while stepping back. Traced: (0,0), (-1,-1), (1,-1),
			// (-2,-2), (2,-2), as (x, z).
			int num3 = 0;
			int num4 = 0;
			for (int k = 0; k < hero.Length; k++)
			{
				CurrentCharacterGameObjects[k].transform.localPosition = new Vector3(num3, 0f, -num4);
				CurrentCharacterGameObjects[k].transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
				num4 += (k + 1) % 2;
				num3 += (k + 1) % 2;
				num3 *= -1;
			}
		}
		// The pedestal is parented to each holder after positioning, so it inherits the holder's
		// place and, in staggered mode, its 0.8 scale.
		for (int l = 0; l < hero.Length; l++)
		{
			GameObject gameObject2;
			if (charactersInLine)
			{
				gameObject2 = (GameObject)Object.Instantiate(heroPedestalNews);
			}
			else
			{
				gameObject2 = (GameObject)Object.Instantiate(heroPedestal);
			}
			gameObject2.transform.parent = CurrentCharacterGameObjects[l].transform;
			gameObject2.transform.localPosition = new Vector3(0f, 0f, 0f);
			gameObject2.transform.localRotation = default(Quaternion);
		}
	}

	/// <summary>
	/// Reactivates the whole preview object as well, because DisableCamera(true) deactivates it.
	/// </summary>
	public void EnableCamera()
	{
		camera.enabled = true;
		if (!base.gameObject.activeInHierarchy)
		{
			base.gameObject.SetActive(true);
		}
	}

	public void DisableCamera(bool destroyPreview)
	{
		if (camera != null)
		{
			camera.enabled = false;
		}
		// Clearing the cached name forces the next DownloadSkin to rebuild and reposition the
		// camera.
		currentSkinName = string.Empty;
		if (destroyPreview)
		{
			RemoveChampions();
			if (DustStorm != null)
			{
				DustStorm.Stop();
			}
			// The null checks let this run during teardown, when the component or its objects may
			// already be destroyed.
			if (this != null && base.gameObject != null)
			{
				base.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Destroy is deferred by Unity, so destroyed holders can still exist for the rest of the frame
	/// even though the list is already empty.
	/// </summary>
	private void RemoveChampions()
	{
		foreach (GameObject currentCharacterGameObject in CurrentCharacterGameObjects)
		{
			Object.Destroy(currentCharacterGameObject);
		}
		CurrentCharacterGameObjects.Clear();
	}

	/// <summary>
	/// neutralLight takes priority. Otherwise a magic ranged hero gets the magic view, any other
	/// ranged hero the range view, and everything else the melee view.
	/// </summary>
	private void SetParticlesColor(HeroInitValues hero, bool neutralLight)
	{
		if (neutralLight)
		{
			SetColor(neutralHeroView);
		}
		else if (hero.powerType == Assets._Controllable.BasicEntity.AttackPowerType.Magic && hero.fightStyle == HeroFightStyle.Range)
		{
			SetColor(magicHeroView);
		}
		else if (hero.fightStyle == HeroFightStyle.Range)
		{
			SetColor(rangeHeroView);
		}
		else
		{
			SetColor(meleeHeroView);
		}
	}

	private void SetColor(UICharacterViewSettings setting)
	{
		// Deactivating and then reactivating the dust object re-enables it before it is tinted.
		DustStorm.gameObject.SetActive(false);
		DustStorm.gameObject.SetActive(true);
		DustStorm.renderer.material.SetColor("_TintColor", setting.heroParticlesColor);
		Light.color = setting.directionalColor;
		Light.intensity = setting.directionalIntensity;
		// Changes the global ambient light, which affects every scene rendering with
		// RenderSettings, not only this preview.
		RenderSettings.ambientLight = setting.ambientColor;
	}

	private void SetProfileCameraRect()
	{
		// Width over height gives the aspect ratio that drives the cubic fits. At 16:9 (about
		// 1.778), ComputeX returns about 0.206 and ComputeW about 0.177.
		float num = Screen.width;
		float num2 = Screen.height;
		float num3 = num / num2;
		camera.rect = new Rect(ComputeX(num3), 0.118f, ComputeW(num3), 0.57f);
		camera.isOrthoGraphic = false;
	}

	private void SetNewsRotationCameraRect()
	{
		float num = Screen.width;
		float num2 = Screen.height;
		float num3 = num / num2;
		// Cubic fits in the aspect ratio for viewport x and width, with fixed y and height. The
		// orthographic projection makes the in-line row keep its size regardless of depth.
		float num4 = -0.282298f * num3 * num3 * num3 + 0.955137f * num3 * num3 - 0.779487f * num3 + 0.34532f;
		float num5 = -0.24708f * num3 * num3 * num3 + 1.38597f * num3 * num3 - 2.85441f * num3 + 2.55101f;
		camera.rect = new Rect(num4, 0.475f, num5, 0.35f);
		camera.isOrthoGraphic = true;
		camera.orthographicSize = 1.5f;
	}

	private void SetMostPlayedChampionsCameraRect()
	{
		float num = Screen.width;
		float num2 = Screen.height;
		float num3 = num / num2;
		float num4 = 0.197859f * num3 * num3 * num3 - 1.12768f * num3 * num3 + 2.33123f * num3 - 1.55535f;
		float num5 = -0.3375f * num3 * num3 * num3 + 1.75875f * num3 * num3 - 3.21875f * num3 + 2.355f;
		camera.rect = new Rect(num4, 0.505f, num5, 0.22f);
		camera.isOrthoGraphic = true;
		camera.orthographicSize = 1.45f;
	}

	/// <summary>
	/// Called after DownloadSkins, so it overrides the position set by SetNewsCameraPosition.
	/// Unlike the other positions, no LookAt is applied here.
	/// </summary>
	private void SeMostPlayedChampionsCameraPosition()
	{
		camera.transform.localPosition = new Vector3(0.02f, 2.3f, 6f);
	}

	private void SetProfileCameraPosition()
	{
		camera.transform.localPosition = new Vector3(3.18f, 2.92f, -5.47f);
		camera.transform.LookAt(LookAtPosition);
	}

	private void SetShopCameraRect()
	{
		float num = Screen.width;
		float num2 = Screen.height;
		float num3 = num / num2;
		camera.rect = new Rect(ComputeShopX(num3), 0.03f, 1f, 0.87f);
		camera.isOrthoGraphic = false;
	}

	private void SetShopCameraPosition()
	{
		camera.transform.localPosition = new Vector3(4.7f, 1.87f, -7.5f);
		camera.transform.LookAt(LookAtPosition);
	}

	private void SetNewsCameraPosition()
	{
		camera.transform.localPosition = new Vector3(0f, 2.1f, 6f);
		camera.transform.LookAt(LookAtPosition);
		// After aiming at LookAtPosition, the camera tilts a further 3.8 degrees about its local x
		// axis.
		camera.transform.Rotate(new Vector3(1f, 0f, 0f), 3.8f);
	}

	private float ComputeX(float aspectRatio)
	{
		// Cubic in aspect ratio, evaluated term by term. Example: 1.778 gives -1.2426 + 3.7146 -
		// 3.4091 + 1.1430, which is about 0.206.
		return -1.2426f + 2.08948f * aspectRatio - 1.07864f * aspectRatio * aspectRatio + 0.203428f * aspectRatio * aspectRatio * aspectRatio;
	}

	private float ComputeW(float aspectRatio)
	{
		return 0.838722f - 0.837691f * aspectRatio + 0.372389f * aspectRatio * aspectRatio - 0.0621902f * aspectRatio * aspectRatio * aspectRatio;
	}

	private float ComputeShopX(float aspectRatio)
	{
		return 0.173612f + 0.404271f * aspectRatio - 0.441181f * aspectRatio * aspectRatio + 0.116938f * aspectRatio * aspectRatio * aspectRatio;
	}
}
