// Stand-in for the Perlin noise class of Unity's procedural examples: classic gradient noise in 1, 2 and 3 dimensions, its permutation shuffled by the seed; values in about [-1, 1].
using System;

public class Perlin
{
    const int Size = 256;

    readonly int[] perm = new int[Size * 2];

    static readonly int[,] Gradients3 =
    {
        { 1, 1, 0 }, { -1, 1, 0 }, { 1, -1, 0 }, { -1, -1, 0 },
        { 1, 0, 1 }, { -1, 0, 1 }, { 1, 0, -1 }, { -1, 0, -1 },
        { 0, 1, 1 }, { 0, -1, 1 }, { 0, 1, -1 }, { 0, -1, -1 },
        { 1, 1, 0 }, { 0, -1, 1 }, { -1, 1, 0 }, { 0, -1, -1 }
    };

    public Perlin(int seed)
    {
        int[] p = new int[Size];
        for (int i = 0; i < Size; i++)
        {
            p[i] = i;
        }
        Random random = new Random(seed);
        for (int i = Size - 1; i > 0; i--)
        {
            int j = random.Next(i + 1);
            int t = p[i];
            p[i] = p[j];
            p[j] = t;
        }
        for (int i = 0; i < Size * 2; i++)
        {
            perm[i] = p[i & (Size - 1)];
        }
    }

    public float Noise(float x)
    {
        return Noise(x, 0.5f, 0.5f);
    }

    public float Noise(float x, float y)
    {
        return Noise(x, y, 0.5f);
    }

    public float Noise(float x, float y, float z)
    {
        int xi = FastFloor(x), yi = FastFloor(y), zi = FastFloor(z);
        float xf = x - xi, yf = y - yi, zf = z - zi;
        xi &= Size - 1;
        yi &= Size - 1;
        zi &= Size - 1;
        float u = Fade(xf), v = Fade(yf), w = Fade(zf);
        int a = perm[xi] + yi, aa = perm[a] + zi, ab = perm[a + 1] + zi;
        int b = perm[xi + 1] + yi, ba = perm[b] + zi, bb = perm[b + 1] + zi;
        float x1 = Lerp(u, Grad(perm[aa], xf, yf, zf), Grad(perm[ba], xf - 1, yf, zf));
        float x2 = Lerp(u, Grad(perm[ab], xf, yf - 1, zf), Grad(perm[bb], xf - 1, yf - 1, zf));
        float y1 = Lerp(v, x1, x2);
        x1 = Lerp(u, Grad(perm[aa + 1], xf, yf, zf - 1), Grad(perm[ba + 1], xf - 1, yf, zf - 1));
        x2 = Lerp(u, Grad(perm[ab + 1], xf, yf - 1, zf - 1), Grad(perm[bb + 1], xf - 1, yf - 1, zf - 1));
        float y2 = Lerp(v, x1, x2);
        return Lerp(w, y1, y2);
    }

    static int FastFloor(float f)
    {
        return f >= 0f ? (int)f : (int)f - 1;
    }

    static float Fade(float t)
    {
        return t * t * t * (t * (t * 6f - 15f) + 10f);
    }

    static float Lerp(float t, float a, float b)
    {
        return a + t * (b - a);
    }

    static float Grad(int hash, float x, float y, float z)
    {
        int h = hash & 15;
        return Gradients3[h, 0] * x + Gradients3[h, 1] * y + Gradients3[h, 2] * z;
    }
}
