// Stand-in for the noise library used to generate the galaxy, dissolve textures and hologram
// flicker: named channels of fractal 3D simplex or Perlin noise (NoiseStyle and Edge are in src/).
using System.Collections.Generic;
using UnityEngine;

public enum Algorithm { Simplex3d, Perlin3d }

public class Noise
{
    readonly Dictionary<string, Channel> channels = new Dictionary<string, Channel>();

    public void addChannel(Channel channel)
    {
        channels[channel.name] = channel;
    }

    public float getNoise(Vector3 position, string channelName)
    {
        return channels[channelName].getNoise(position);
    }
}

// scale is the feature size in the units of the sampled positions. The value is shaped by
// Edge (Smooth: the noise moved into 0..1; Sharp: ridges at the noise's zero crossings),
// raised to the power NoiseStyle counts (Linear 1, Second 2, ...) and mapped onto min..max.
public class Channel
{
    public readonly string name;
    readonly Algorithm algorithm;
    readonly float scale, min, max;
    readonly NoiseStyle style;
    readonly Edge edge;
    int octaves = 1;
    float lacunarity = 2f, gain = 0.5f;
    readonly int[] perm = new int[512];

    // The permutation is drawn from UnityEngine.Random, so a seeded generation repeats itself.
    public Channel(string name, Algorithm algorithm, float scale, NoiseStyle style, float min, float max, Edge edge)
    {
        this.name = name;
        this.algorithm = algorithm;
        this.scale = scale;
        this.style = style;
        this.min = min;
        this.max = max;
        this.edge = edge;
        for (int i = 0; i < 256; i++)
            perm[i] = i;
        for (int i = 255; i > 0; i--)
        {
            int j = Random.Range(0, i + 1), t = perm[i];
            perm[i] = perm[j];
            perm[j] = t;
        }
        for (int i = 0; i < 256; i++)
            perm[i + 256] = perm[i];
    }

    public Channel setFractal(int octaves, float lacunarity, float gain)
    {
        this.octaves = octaves;
        this.lacunarity = lacunarity;
        this.gain = gain;
        return this;
    }

    internal float getNoise(Vector3 p)
    {
        float sum = 0, total = 0, amplitude = 1, frequency = 1 / scale;
        for (int i = 0; i < octaves; i++)
        {
            Vector3 q = p * frequency;
            sum += amplitude * (algorithm == Algorithm.Simplex3d ? Simplex(q.x, q.y, q.z) : Perlin(q.x, q.y, q.z));
            total += amplitude;
            amplitude *= gain;
            frequency *= lacunarity;
        }
        float n = Mathf.Clamp(sum / total, -1f, 1f);
        float v = edge == Edge.Sharp ? 1 - Mathf.Abs(n) : (n + 1) / 2;
        return min + Mathf.Pow(v, (int)style + 1) * (max - min);
    }

    int Hash(int i, int j, int k)
    {
        return perm[perm[perm[i & 255] + (j & 255)] + (k & 255)];
    }

    // Dot product with one of twelve edge directions of a cube, picked by the hash.
    static float Grad(int hash, float x, float y, float z)
    {
        int h = hash & 15;
        float u = h < 8 ? x : y, v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
        return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
    }

    float Perlin(float x, float y, float z)
    {
        int i = Mathf.FloorToInt(x), j = Mathf.FloorToInt(y), k = Mathf.FloorToInt(z);
        x -= i; y -= j; z -= k;
        float u = x * x * x * (x * (x * 6 - 15) + 10), v = y * y * y * (y * (y * 6 - 15) + 10), w = z * z * z * (z * (z * 6 - 15) + 10);
        float n = 0;
        for (int c = 0; c < 8; c++)
        {
            int a = c & 1, b = (c >> 1) & 1, d = c >> 2;
            n += (a == 1 ? u : 1 - u) * (b == 1 ? v : 1 - v) * (d == 1 ? w : 1 - w) * Grad(Hash(i + a, j + b, k + d), x - a, y - b, z - d);
        }
        return n;
    }

    // The four corners of the simplex holding the point are taken in the order of the point's
    // coordinates within its skewed cell.
    float Simplex(float x, float y, float z)
    {
        const float G3 = 1f / 6f;
        float s = (x + y + z) / 3f;
        int i = Mathf.FloorToInt(x + s), j = Mathf.FloorToInt(y + s), k = Mathf.FloorToInt(z + s);
        float t = (i + j + k) * G3;
        float x0 = x - i + t, y0 = y - j + t, z0 = z - k + t;
        int rx = (x0 >= y0 ? 1 : 0) + (x0 >= z0 ? 1 : 0), ry = (y0 > x0 ? 1 : 0) + (y0 >= z0 ? 1 : 0), rz = (z0 > x0 ? 1 : 0) + (z0 > y0 ? 1 : 0);
        float n = 0;
        for (int c = 0; c < 4; c++)
        {
            int a = rx >= 3 - c ? 1 : 0, b = ry >= 3 - c ? 1 : 0, d = rz >= 3 - c ? 1 : 0;
            float px = x0 - a + c * G3, py = y0 - b + c * G3, pz = z0 - d + c * G3;
            float f = 0.6f - px * px - py * py - pz * pz;
            if (f > 0)
                n += f * f * f * f * Grad(Hash(i + a, j + b, k + d), px, py, pz);
        }
        return 32f * n;
    }
}
