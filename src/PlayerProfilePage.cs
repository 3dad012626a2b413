/// <summary>
/// Base of every profile page. A page keeps its data as a JSON Blob and one version counter per
/// provider: Memory counts in-memory changes, Local is the version last written locally and Online
/// the version last known to be online. A page is outdated for a provider when its Memory version
/// differs from that provider's.
/// </summary>
public abstract class PlayerProfilePage
{
	private int[] _versions = new int[3];
	private int[] _schemaVersions = new int[3];

	public string Name { get; set; }
	public string Blob { get; set; }

	public abstract void Serialize();
	public abstract void Deserialize();

	/// <summary>
	/// Marks the page as changed, so every provider sees it as outdated until it saves it.
	/// </summary>
	public void Unsync()
	{
		_versions[(int)PlayerProfile.ProviderTypes.Memory]++;
	}

	public bool IsOutdated(PlayerProfile.ProviderTypes providerType)
	{
		return GetVersion(providerType) != GetVersion(PlayerProfile.ProviderTypes.Memory);
	}

	public int GetVersion(PlayerProfile.ProviderTypes providerType)
	{
		return _versions[(int)providerType];
	}

	public void SetVersion(PlayerProfile.ProviderTypes providerType, int version)
	{
		_versions[(int)providerType] = version;
	}

	public int GetSchemaVersion(PlayerProfile.ProviderTypes providerType)
	{
		return _schemaVersions[(int)providerType];
	}

	public void SetSchemaVersion(PlayerProfile.ProviderTypes providerType, int schemaVersion)
	{
		_schemaVersions[(int)providerType] = schemaVersion;
	}
}
