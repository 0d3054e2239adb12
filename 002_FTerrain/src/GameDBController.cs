/*
 * Holds an inspector reference to an FGameDB component.
 */
using UnityEngine;
public class GameDBController : MonoBehaviour

{
	public FGameDB gameDB;
}
