// Stands in for the 2D Toolkit asset's tk2dSpriteCollectionData: the collection's art is not part of the project,
// so it keeps the sprite names it is asked for and hands out a stable id per name (id 0 is the unnamed sprite a
// new sprite starts with). Sprites that were given no collection share Default.
using System.Collections.Generic;

public class tk2dSpriteCollectionData
{
	public static readonly tk2dSpriteCollectionData Default = new tk2dSpriteCollectionData();

	public List<tk2dSpriteDefinition> spriteDefinitions = new List<tk2dSpriteDefinition>();

	public tk2dSpriteCollectionData()
	{
		spriteDefinitions.Add(new tk2dSpriteDefinition());
	}

	public int GetSpriteIdByName(string spriteName)
	{
		int id = spriteDefinitions.FindIndex(d => d.name == spriteName);
		if (id < 0)
		{
			spriteDefinitions.Add(new tk2dSpriteDefinition { name = spriteName });
			id = spriteDefinitions.Count - 1;
		}
		return id;
	}

	public tk2dSpriteDefinition GetDefinition(int id)
	{
		while (spriteDefinitions.Count <= id)
		{
			spriteDefinitions.Add(new tk2dSpriteDefinition());
		}
		return spriteDefinitions[id < 0 ? 0 : id];
	}
}
