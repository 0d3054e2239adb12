using UnityEngine;

/// <summary>
/// International Standard Atmosphere: temperature, pressure, density, speed of sound and air
/// viscosity at a height in metres (troposphere up to 11 km, isothermal layer above).
/// </summary>
public static class FAtmosphericModel
{
	const float T0 = 288.15f;		// K at sea level
	const float P0 = 101325f;		// Pa at sea level
	const float L = 0.0065f;		// K/m lapse rate
	const float R = 287.05f;		// J/(kg K) for dry air
	const float G = 9.80665f;
	const float Gamma = 1.4f;
	const float TropopauseH = 11000f;
	
	public static FAtmosphericData ComputeValues(float height)
	{
		FAtmosphericData d = new FAtmosphericData();
		d.H = height;
		
		float h = Mathf.Clamp(height, -1000f, 20000f);
		float expo = G / (R * L);
		
		if(h <= TropopauseH)
		{
			d.T = T0 - L * h;
			d.P = P0 * Mathf.Pow(d.T / T0, expo);
		}
		else
		{
			float t11 = T0 - L * TropopauseH;
			float p11 = P0 * Mathf.Pow(t11 / T0, expo);
			d.T = t11;
			d.P = p11 * Mathf.Exp(-G * (h - TropopauseH) / (R * t11));
		}
		
		d.rho = d.P / (R * d.T);
		d.Cs = Mathf.Sqrt(Gamma * R * d.T);
		// Sutherland's law
		d.dynV = 1.458e-6f * Mathf.Pow(d.T, 1.5f) / (d.T + 110.4f);
		d.kinV = d.dynV / d.rho;
		
		return d;
	}
}
