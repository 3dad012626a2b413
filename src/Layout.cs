/*
 * A level object type that adds nothing to LevelObject.
 */
using UnityEngine;

public class Layout : LevelObject
{
}
