// Stand-in for the Perlin noise class of Unity's procedural examples. The game makes one from a seed and samples none, so it holds nothing.
public class Perlin
{
    public Perlin(int seed)
    {
    }
}
