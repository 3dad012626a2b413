using System.Collections.Generic;

/// <summary>
/// One step of the save schema: changes the data of the pages (states) it names, keyed by page
/// name, in place.
/// </summary>
public interface IPersistentDataMigration
{
	List<string> InvolvedStateNames { get; }
	void Migrate(Dictionary<string, Dictionary<string, object>> data);
}
