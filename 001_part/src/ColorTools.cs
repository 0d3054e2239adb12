/*
 * Decides whether two colors match by comparing their dominant RGB channel and how far each
 * channel falls below it. CompareColors first requires the dominant values to differ by strictly
 * less than luminosity_toll. It then requires each channel's gap ratio (dominant - channel) /
 * dominant to differ by strictly less than delta_toll. For example, (0.8, 0.4, 0) has red dominant
 * with ratios (0, 0.5, 1).
 */
using UnityEngine;
using System;

#pragma warning disable 0108, 0219, 0162, 0164, 0168

[Serializable]
public class ColorTools : MonoBehaviour
{
	
	public virtual void Main()
	{
		
	}
	
	public static bool CompareColors(Color cl, Color original, float luminosity_toll, float delta_toll)
	{
		float[] cl_idf = new float[3];
		int cl_main_id = ColorTools.GetDominantColorId(cl);
		for (int i = 0; i < 3; i++)
		{
			cl_idf[i] = ((cl[cl_main_id] - cl[i]) / (float)cl[cl_main_id]);
		}
		
		float cl_main_lum = ((float)cl[cl_main_id] / 1f);
		
		float[] original_idf = new float[3];
		int original_main_id = ColorTools.GetDominantColorId(original);
		for (int i = 0; i < 3; i++)
		{
			original_idf[i] = ((original[original_main_id] - original[i]) / (float)original[original_main_id]);
		}
		
		float original_main_lum = ((float)original[original_main_id] / 1f);
		
		int true_counter = default(int);
		// Both bounds are strict, so a difference exactly equal to luminosity_toll is rejected.
		if (!(cl_main_lum >= original_main_lum + luminosity_toll) && !(cl_main_lum <= original_main_lum - luminosity_toll))
		{
			UnityEngine.Debug.Log("compare color cl_main_lum = " + cl_main_lum + "   original_main_lum = " + original_main_lum);
		}
		else
		{
			UnityEngine.Debug.Log("compare color returning false after luminosity check");
			return false;
		}
		
		for (int i = 0; i < 3; i++)
		{
			if (!(cl_idf[i] >= original_idf[i] + delta_toll) && !(cl_idf[i] <= original_idf[i] - delta_toll))
			{
				true_counter++;
			}
		}
		
		// All three channel ratios must pass; a single miss returns false.
		if (true_counter == 3)
		{
			UnityEngine.Debug.Log("compare color returning true");
			return true;
		}
		else
		{
			UnityEngine.Debug.Log("Compare color returning false");
			return false;
		}
	}
	
	
	/// <summary>
	/// Returns 0, 1 or 2 for the largest of R, G and B, ignoring alpha; ties keep the lower index,
	/// and an all-zero color returns 0.
	/// </summary>
	public static int GetDominantColorId(Color cl)
	{
		float maxim_comp = default(float);
		int result = default(int);
		for (int i = 0; i < 3; i++)
		{
			if (cl[i] > maxim_comp)
			{
				maxim_comp = cl[i];
				result = i;
			}
		}
		
		return result;
	}
	
}
