/*
 * Enum of AI states; values follow declaration order, from Attacking 0 to Aiming 6.
 */
using UnityEngine;

public enum AiState {
	Attacking,
	Chasing,
	Patrolling,
	Investigating,
	RegularLifing,
	ReachingDestination,
	Aiming
}
