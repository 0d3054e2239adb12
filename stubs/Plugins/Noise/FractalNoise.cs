// Stand-in for the FractalNoise class of Unity's procedural examples: fractional Brownian motion, hybrid and ridged multifractals over a Perlin noise (Musgrave's forms), with spectral exponent h, lacunarity and a fractional octave count.
using System;

public enum FractalNoiseType
{
    fBm,
    HybridMultifractal,
    RidgedMultifractal
}

public class FractalNoise
{
    readonly Perlin noise;
    readonly float lacunarity;
    readonly float octaves;
    readonly float[] exponents;

    public FractalNoise(float inH, float inLacunarity, float inOctaves, Perlin inNoise)
    {
        noise = inNoise ?? new Perlin(0);
        lacunarity = inLacunarity;
        octaves = Math.Max(0f, inOctaves);
        exponents = new float[(int)octaves + 1];
        float frequency = 1f;
        for (int i = 0; i < exponents.Length; i++)
        {
            exponents[i] = (float)Math.Pow(frequency, -inH);
            frequency *= lacunarity;
        }
    }

    public float fBm(float x, float y)
    {
        float value = 0f;
        int i;
        for (i = 0; i < (int)octaves; i++)
        {
            value += noise.Noise(x, y) * exponents[i];
            x *= lacunarity;
            y *= lacunarity;
        }
        float remainder = octaves - (int)octaves;
        if (remainder > 0f)
        {
            value += remainder * noise.Noise(x, y) * exponents[i];
        }
        return value;
    }

    public float HybridMultifractal(float x, float y, float offset)
    {
        float result = (noise.Noise(x, y) + offset) * exponents[0];
        float weight = result;
        x *= lacunarity;
        y *= lacunarity;
        int i;
        for (i = 1; i < (int)octaves; i++)
        {
            if (weight > 1f)
            {
                weight = 1f;
            }
            float signal = (noise.Noise(x, y) + offset) * exponents[i];
            result += weight * signal;
            weight *= signal;
            x *= lacunarity;
            y *= lacunarity;
        }
        float remainder = octaves - (int)octaves;
        if (remainder > 0f && i < exponents.Length)
        {
            result += remainder * noise.Noise(x, y) * exponents[i];
        }
        return result;
    }

    public float RidgedMultifractal(float x, float y, float offset, float gain)
    {
        float signal = offset - Math.Abs(noise.Noise(x, y));
        signal *= signal;
        float result = signal;
        for (int i = 1; i < (int)octaves; i++)
        {
            x *= lacunarity;
            y *= lacunarity;
            float weight = Math.Min(1f, Math.Max(0f, signal * gain));
            signal = offset - Math.Abs(noise.Noise(x, y));
            signal *= signal;
            signal *= weight;
            result += signal * exponents[i];
        }
        return result;
    }
}
