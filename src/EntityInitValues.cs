using Assets._Controllable._EntityPreferences;

using Pathfinding.Serialization.JsonFx;

[System.Serializable]
public class EntityInitValues
{
	public string entityName;
	public string codeName;
	public float armor;
	public float maxLife;
	public float lifeRegen;
	public float visibilityRange;
	public float magicResistance;

	/// <summary>
	/// While this is null, hero base and level-up stats stay empty.
	/// </summary>
	public PreferenceBoost afterLvlBoost;

	/// <summary>
	/// e.g. charachter has invisibility buff by default and temporarily became visible for allies by casting ally-visibility spell
	/// </summary>
	public bool isInvisibleForEnemies;

	//1) localized part

	public string description;

	//2)nested

	public GoldInitValues goldValues;
	public ExpInitValues expValues;

	public string dataPackage;
	public string lobbyDataPackage;

	[JsonIgnore]
	public string localizedEntityName;

	[JsonIgnore]
	public string LocalizedEntityName
	{
		// A null or empty localized name falls back to the raw entityName.
		get { return localizedEntityName.IsEmptyOrNull() ? entityName : localizedEntityName; }
		set { localizedEntityName = value; }
	}

	[JsonIgnore]
	public string localizedDescription;
	public string LocalizedDescription
	{
		// A null or empty localized description falls back to the raw description.
		get { return localizedDescription.IsEmptyOrNull() ? description : localizedDescription; }
		set { localizedDescription = value; }
	}
}
