/*
 * Declares an empty Unity PropertyAttribute subclass that carries no data of its own.
 */
using UnityEngine;

public class DateTimeStringAttribute : PropertyAttribute 
{
}
