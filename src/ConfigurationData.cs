/*
 * Holds two support email strings, both empty by default, on a DataPage asset.
 */
using UnityEngine;

public class ConfigurationData : DataPage 
{
	public System.String SupportEmailTo = string.Empty;
	public System.String SupportEmailTitle = string.Empty;
}
