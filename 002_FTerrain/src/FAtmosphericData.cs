/*
 * Value struct of seven public floats; Serializable lets Unity save it inside components.
 */
using UnityEngine;

[System.Serializable]
public struct FAtmosphericData  {
	public float H;
	public float P;
	public float T;
	public float rho;
	public float Cs;
	public float dynV;
	public float kinV;
}
