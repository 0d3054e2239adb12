/*
 * Each member's value equals its multisample count, and Disabled is 0, so casting to int gives the
 * count.
 */
using UnityEngine;

public enum FAntiAlising
{
	Disabled=0,
	x2_Multy_Sampling=2,
	x4_Multy_Sampling=4,
	x8_Multy_Sampling=8
}
