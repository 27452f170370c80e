/*
 * Enumerates properties an animation can target: positions, single axes, scale, color.
 */
using UnityEngine;

public enum LeanProp{ position, localPosition, x, y, z, localX, localY, localZ, scale, color }
