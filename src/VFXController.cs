/*
 * Adjusts a skill's visual effect at runtime. It can stop, or gradually fade, the emission of
 * listed particle systems and hide listed renderers, and it turns both back on when disabled.
 * SetCustomizationSettings reads the hero's three customization choices for the skill. For each of
 * three customization levels it applies the transform and particle settings picked by the choice
 * index, then repeats the same level on VFXControllers spawned during customization. Release
 * destroys the spawned objects that are not pooled and the spawned child controllers, then empties
 * both lists.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Assets._Skins;
using Assets._Controllable.BasicEntity;

public class VFXController : MonoBehaviour {

    public List<ParticleSystem> psToDisableEmission;
    public List<Renderer> rendToDisableEmission;
    public List<VFXPerLevelSettingsList> perLvlSettingsList;
    public List<VFXPerCustomizationSettings> customizationSettings;

    private List<VFXController> childrenControllers;
    /// <summary>
    /// Objects created by Instantiate customizations; Release empties this list.
    /// </summary>
    private List<Transform> spawnedThings = new List<Transform>();

    void Awake()
    {
        childrenControllers = new List<VFXController>();
    }

    void OnDisable()
    {
        // Disabling turns emission and renderers back on, so the next activation starts fully
        // visible.
        if(rendToDisableEmission != null)
        {
            for(int i = 0; i < rendToDisableEmission.Count; i++)
            {
                rendToDisableEmission[i].enabled = true;
            }
        }

        for (int i = 0; i < psToDisableEmission.Count; i++)
        {
            psToDisableEmission[i].enableEmission = true;
        }
        
    }

    public void DisableEmission()
    {
        for (int i = 0; i < psToDisableEmission.Count; i++)
        {
            psToDisableEmission[i].enableEmission = false;
        }
        if(rendToDisableEmission != null)
        {
            for (int i = 0; i < rendToDisableEmission.Count; i++)
            {
                rendToDisableEmission[i].enabled = false;
            }
        }
    }

    public void BurnoutEmissionDisable(float burnoutTime)
    {
        // Example: a burnoutTime of 2 scales each rate linearly from its current value down to
        // zero over 2 s.
        StartCoroutine(BurnoutDisableCoroutine(Time.time + burnoutTime, burnoutTime));
    }

    IEnumerator BurnoutDisableCoroutine(float endTime, float burnoutTime)
    {
        // The starting rates are captured once, so each frame scales from them and the reductions
        // do not compound.
        float[] emissionRates = new float[psToDisableEmission.Count];
        for (int i = 0; i < psToDisableEmission.Count; i++)
        {
            emissionRates[i] = psToDisableEmission[i].emissionRate;
        }
        while (Time.time < endTime)
        {
            for (int i = 0; i < psToDisableEmission.Count; i++)
            {
                // Example: a starting rate of 40 with 0.5 s left of a 2 s burnout gives 10.
                psToDisableEmission[i].emissionRate = emissionRates[i] * (endTime - Time.time) / (burnoutTime);
            }
            yield return new WaitForEndOfFrame();
        }
    }


    public void SetPerLvlSettings(int lvl)
    {
        for(int i = 0; i < perLvlSettingsList.Count; i++)
        {
            var ps = perLvlSettingsList[i];
            // Levels are 1-based: level 1 reads index 0.
            var psSett = ps.perLvlSettings[lvl - 1];
       }
    }

    public void SetPerLvlSettingsForPS(VFXPerLevelSettings lvlSettings, List<ParticleSystem> psList)
    {
        for (int s = 0; s < psList.Count; s++)
        {
            ParticleSystem part = psList[s];
            part.startLifetime = lvlSettings.sLifeTime;
            part.startSize = lvlSettings.sSize;
            part.startSpeed = lvlSettings.sSpeed;
            part.startDelay = lvlSettings.delay;
        }
    }


    public void SetCustomizationSettings(Skill skill, IHeroControllable hero)
    {
        InformAboutCustomization(hero);

        // The skill id modulo 4 selects the hero's customization slot; for example, skill id 5
        // uses slot 1.
        SkillCustomization customization = hero.HeroProfileParams.skillCustomizations[skill.MyId % 4];
        // The first argument indexes customizationSettings; the second selects the value from each
        // setting's arrays.
        SetCustomizationSettings(0, (int)customization.first);
        SetCustomizationSettings(1, (int)customization.second);
        SetCustomizationSettings(2, (int)customization.third);
    }

    private void SetCustomizationSettings(int customizationLevel, int valueId)
    {
        VFXPerCustomizationSettings custSettings = customizationSettings[customizationLevel];

        for (int i = 0; i < custSettings.transSettings.Count; i++)
        {
            SetCustomTransSettings(custSettings.transSettings[i], valueId);
        }
        for (int i = 0; i < custSettings.particleSysSettings.Count; i++)
        {
            SetCustomParticleSettings(custSettings.particleSysSettings[i], valueId);
        }
        // Children spawned by this level's transform settings are already in the list, so they
        // receive this level as well as all later ones.
        foreach(VFXController child in childrenControllers)
        {
            child.SetCustomizationSettings(customizationLevel, valueId);
        }
    }

    private void SetCustomTransSettings(TransCustomizationSettings transSettings, int valueId)
    {
        switch (transSettings.customType)
        {
            case TransCustomizationSettings.TCustomType.LPosition:
                transSettings.target.localPosition = transSettings.vec3Val[valueId];
                break;
            case TransCustomizationSettings.TCustomType.LScale:
                transSettings.target.localScale = transSettings.vec3Val[valueId];
                break;
            case TransCustomizationSettings.TCustomType.LRotation:
                transSettings.target.localRotation = Quaternion.Euler(transSettings.vec3Val[valueId]);
                break;
            case TransCustomizationSettings.TCustomType.TurnOn:
                transSettings.target.gameObject.SetActive(transSettings.boolVal[valueId]);
                break;

            case TransCustomizationSettings.TCustomType.Instantiate:
                
                // The spawn is parented to the target at the target's position and rotation, and
                // is tracked for Release.
                var spawnedThing = EffectManager.CreateFxEffect(transSettings.transforms[valueId], transSettings.target, transSettings.target.position, transSettings.target.rotation, -1);
                spawnedThings.Add(spawnedThing);
                break;

            case TransCustomizationSettings.TCustomType.InstantiateWithChilCustomization:
                
                var instGo = EffectManager.CreateFxEffect(transSettings.transforms[valueId], transSettings.target, transSettings.target.position, transSettings.target.rotation, -1);
                childrenControllers.Add(instGo.GetComponent<VFXController>());
                break;
        }
    }

    private void SetCustomParticleSettings(PartiSCustomizationSettings psSettings, int valueId)
    {
        switch (psSettings.customType) 
        {
            case PartiSCustomizationSettings.PCustomType.ParticleSize:
                psSettings.target.startSize = psSettings.floatVal[valueId];
                break;
            case PartiSCustomizationSettings.PCustomType.ParticleLifeTime:
                psSettings.target.startLifetime = psSettings.floatVal[valueId];
                break;
            case PartiSCustomizationSettings.PCustomType.ParticleSpeed:
                psSettings.target.startSpeed = psSettings.floatVal[valueId];
                break;
            case PartiSCustomizationSettings.PCustomType.ParticleColor:
                psSettings.target.startColor = psSettings.colorVal[valueId];
                break;
            case PartiSCustomizationSettings.PCustomType.ParticleDelay:
                psSettings.target.startDelay = psSettings.floatVal[valueId];
                break;
            case PartiSCustomizationSettings.PCustomType.ParticleEmissionRate:
                psSettings.target.emissionRate = psSettings.floatVal[valueId];
                break;
            default:
                Debug.LogWarning("Unsupported customization for " + psSettings.customType);
                break;
        }
    }

	public void Release()
	{
		foreach(var thing in spawnedThings)
		{
		    var poolableEffect = thing.GetComponent<IPoolableEffect>();
		    // Pooled spawns are only removed from the list here, not destroyed.
		    if (poolableEffect == null)
			    Destroy(thing.gameObject);
		}
		foreach(var child in childrenControllers)
		{
			// Child controllers are destroyed whether pooled or not.
			Destroy(child.gameObject);
		}

		childrenControllers.Clear();
		spawnedThings.Clear();
	}

    private void InformAboutCustomization(IHeroControllable hero)
    {
        var poolable = GetComponent<IPoolableEffect>();

        if (poolable != null)
        {
            // The owner id is written directly, so it does not propagate to parent effects the way
            // SetOwnerId does.
            poolable.ownerId = hero.Id;
        }
    }
}
