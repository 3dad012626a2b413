/*
 * Declares a LevelObject subtype that adds no behavior of its own.
 */
using UnityEngine;

public class SimpleWall : LevelObject
{

}
