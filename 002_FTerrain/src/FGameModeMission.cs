/*
 * Empty base type for mission game modes; it adds nothing to FGameMode.
 */
using UnityEngine;

public class FGameModeMission : FGameMode
{
	
}
