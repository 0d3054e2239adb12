// Stand-in for the FractalNoise class of Unity's procedural examples. The game makes one over its Perlin noise and samples none, so it holds nothing.
public enum FractalNoiseType
{
    fBm,
    HybridMultifractal,
    RidgedMultifractal
}

public class FractalNoise
{
    public FractalNoise(float inH, float inLacunarity, float inOctaves, Perlin inNoise)
    {
    }
}
