/*
 * Brings a player profile up to schema version 2 by running ordered migrations, either on pages
 * stored in PlayerPrefs or on online state objects held in a map. The stored version is read
 * first; each migration whose target exceeds it is queued in ascending order, handed a dictionary
 * of the pages or states it names, and run. Local runs write every page back with the new version
 * after each step, while online runs pass the states' own Data dictionaries and store nothing
 * themselves.
 */
using System.Collections.Generic;
using SellariaMiniJSON;
using UnityEngine;


public class PersistentDataMigrator
{
	/// <summary>
	/// Each migration saves its pages and version before the next one loads them, so the second
	/// sees what the first wrote. Example: stored version 0 runs to 1 then 2; stored 1 runs only to
	/// 2.
	/// </summary>
	public static void MigrateLocalProfileIfNeeded( string playerProfileId )
	{
		int profileSchemaVersion = GetLocalProfileSchemaVersion( playerProfileId );
		var migrationsToExecute = GetMigrationsToExecute( profileSchemaVersion );

		if( migrationsToExecute.Count > 0 )
		{
			for( int i = 0; i < migrationsToExecute.Count; i++ )
			{
				ExecuteLocalMigration( playerProfileId, migrationsToExecute[ i ] );
			}
		}
	}


	/// <summary>
	/// Missing states are added to the caller's map, and nothing here uploads or stores the
	/// migrated result.
	/// </summary>
	public static void MigrateOnlineProfileIfNeeded( Dictionary<string, MirrorsPlayer.State> statesMap )
	{
		int profileSchemaVersion = GetOnlineProfileSchemaVersion( statesMap );
		var migrationsToExecute = GetMigrationsToExecute( profileSchemaVersion );

		if( migrationsToExecute.Count > 0 )
		{
			for( int i = 0; i < migrationsToExecute.Count; i++ )
			{
				ExecuteOnlineMigration( statesMap, migrationsToExecute[ i ] );
			}
		}
	}


	public static bool IsOnlineProfileSchemaSupported( Dictionary<string, MirrorsPlayer.State> statesMap )
	{
		// A version above 2 has no migration here to handle it; a missing SaveInfo counts as 2 and
		// unparsable text as 0, so both pass.
		return GetOnlineProfileSchemaVersion( statesMap ) <= 2;
	}


	private static List<MigrationExecutionInfo> GetMigrationsToExecute( int profileSchemaVersion )
	{
		var migrationExecutions = new List<MigrationExecutionInfo>();

		// A new schema version needs its migration added here in ascending target order, plus
		// raising the 2 used by the version checks and defaults in this class.
		AddToMigrationsToExecuteIfNeeded< MigrationToSchemaVersion1 >( 1, profileSchemaVersion, migrationExecutions );
		AddToMigrationsToExecuteIfNeeded< MigrationToSchemaVersion2 >( 2, profileSchemaVersion, migrationExecutions );

		return migrationExecutions;
	}


	private static void AddToMigrationsToExecuteIfNeeded< T >( int targetSchemaVersion, int profileSchemaVersion, List<MigrationExecutionInfo> migrationExecutions ) where T : IPersistentDataMigration, new()
	{
		if( profileSchemaVersion < targetSchemaVersion )
		{
			migrationExecutions.Add( new MigrationExecutionInfo( targetSchemaVersion, new T() ) );
		}
	}


	private class MigrationExecutionInfo
	{
		public MigrationExecutionInfo( int targetSchemaVersion, IPersistentDataMigration migration )
		{
			TargetSchemaVersion = targetSchemaVersion;
			Migration = migration;
		}


		public int TargetSchemaVersion { get; protected set; }

		public IPersistentDataMigration Migration { get; protected set; }
	}



	private static void ExecuteLocalMigration( string playerProfileId, MigrationExecutionInfo migrationExecution )
	{
		// Pages are read fresh from PlayerPrefs for every migration, which relies on the previous
		// step having saved them.
		var data = GetAndPreparePagesData( playerProfileId, migrationExecution.Migration.InvolvedStateNames );
		migrationExecution.Migration.Migrate( data );
		SavePagesData( playerProfileId, migrationExecution.TargetSchemaVersion, data );
	}



	private static void ExecuteOnlineMigration( Dictionary<string, MirrorsPlayer.State> statesMap, MigrationExecutionInfo migrationExecution )
	{
		var data = GetAndPrepareStatesData( statesMap, migrationExecution.Migration.InvolvedStateNames );
		migrationExecution.Migration.Migrate( data );
	}


	private static int GetLocalProfileSchemaVersion( string profileId )
	{
		// -1 marks a missing version key; then existing Progression data implies version 0, and a
		// profile without it counts as 2, so no migrations run.
		int savedSchemaVersion = PlayerPrefs.GetInt( string.Format( "PlayerProfile.{0}.SaveInfo.SchemaVersion.Local", profileId ), -1 );
		if( savedSchemaVersion == -1 )
		{
			// Assume which version of the schema this file has
			if( PlayerPrefs.GetString( string.Format( "PlayerProfile.{0}.Progression", profileId ), "#EMPTY#" ) != "#EMPTY#" )
			{
				savedSchemaVersion = 0;
			}
			else
			{
				// There is no local player profile, it has schema version 2 already
				savedSchemaVersion = 2;
			}
		}

		return savedSchemaVersion;
	}


	private static int GetOnlineProfileSchemaVersion( Dictionary<string, MirrorsPlayer.State> statesMap )
	{
		MirrorsPlayer.State saveInfoState;
		if( statesMap.TryGetValue( "SaveInfo", out saveInfoState ) )
		{
			int schemaVersion;
			// SchemaVersion is text; null, empty or non-numeric values count as version 0, which
			// runs every migration.
			if( int.TryParse( saveInfoState.SchemaVersion, out schemaVersion ) )
			{
				return schemaVersion;
			}

			return 0;
		}

		// An absent SaveInfo state is taken as version 2, so no migration runs.
		return 2;
	}


	private static Dictionary<string, Dictionary<string, object>> GetAndPreparePagesData( string playerProfileId, List<string> pageNames )
	{
		var data = new Dictionary<string, Dictionary<string, object>>();

		for( int i = 0; i < pageNames.Count; i++ )
		{
			string pageName = pageNames[ i ];

			// A missing or empty page, or JSON that is not an object, becomes an empty dictionary
			// that migrations can write into.
			string stateString = PlayerPrefs.GetString( string.Format( "PlayerProfile.{0}.{1}", playerProfileId, pageName ), null );

			Dictionary<string, object> stateData = null;

			if( !string.IsNullOrEmpty( stateString ) )
			{
				stateData = Json.Deserialize( stateString ) as Dictionary<string, object>;
			}

			if( stateData == null )
			{
				stateData = new Dictionary<string, object>();
			}

			data[ pageName ] = stateData;
		}

		return data;
	}


	private static void SavePagesData( string playerProfileId, int schemaVersion, Dictionary<string, Dictionary<string, object>> data )
	{
		Log( "<b>Saving Local Persistent Data</b>" );
		foreach( var kvp in data )
		{
			string pageName = kvp.Key;
			Dictionary<string, object> pageData = kvp.Value;

			string jsonString = Json.Serialize( pageData );
			// A page serializing to null or empty is neither written nor given a page version,
			// though the profile-wide version is still updated.
			if( !string.IsNullOrEmpty( jsonString ) )
			{
				PlayerPrefs.SetString( string.Format( "PlayerProfile.{0}.{1}", playerProfileId, pageName ), jsonString );
				PlayerPrefs.SetInt( string.Format( "PlayerProfile.{0}.{1}.SchemaVersion.Local", playerProfileId, pageName ), schemaVersion );
		
				Log( string.Format( "\t<b>{0}</b> <size=10><color=#008C8CFF>[Schema {1}]</color></size> <size=8>{2}</size>", pageName, schemaVersion, imJSONLib.JSON.Parse( jsonString ).ToString( 1 ) ) );
			}
		}

		// Save the new schema version
		PlayerPrefs.SetInt( string.Format( "PlayerProfile.{0}.SaveInfo.SchemaVersion.Local", playerProfileId ), schemaVersion );
	}


	private static Dictionary<string, Dictionary<string, object>> GetAndPrepareStatesData( Dictionary<string, MirrorsPlayer.State> statesMap, List<string> stateNames )
	{
		var data = new Dictionary<string, Dictionary<string, object>>();

		for( int i = 0; i < stateNames.Count; i++ )
		{
			string stateName = stateNames[ i ];

			MirrorsPlayer.State state;
			// A state missing from the map is created with its key and added, so the migration
			// always gets a dictionary to fill.
			if( !statesMap.TryGetValue( stateName, out state ) )
			{
				state = new MirrorsPlayer.State();
				state.Key = stateName;
				statesMap[ stateName ] = state;
			}

			// Make sure the needed data dictionary is never null
			if( state.Data == null )
			{
				state.Data = new Dictionary<string, object>();
			}

			data[ stateName ] = state.Data;
		}

		return data;
	}


	/// <summary>
	/// Calls to these are removed at compile time unless SELLARIA_DEBUG_ON is defined, so their
	/// arguments are not evaluated.
	/// </summary>
	[System.Diagnostics.Conditional("SELLARIA_DEBUG_ON")]
	protected static void Log ( string message )
	{
	}


	[System.Diagnostics.Conditional("SELLARIA_DEBUG_ON")]
	protected static void LogWarning ( string message )
	{
	}


	[System.Diagnostics.Conditional("SELLARIA_DEBUG_ON")]
	protected static void LogError ( string message )
	{
	}


	/// <summary>
	/// Wraps the message in a color rich-text tag.
	/// </summary>
	protected static string FormatLog( string message )
	{
		return "<color=#808000ff>" + message + "</color>";
	}
}
