// Stand-in helper for Unity's texture PNG encoding/decoding (UnityEngine): a real PNG writer and a reader for 8-bit non-interlaced images.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Writes Unity-order pixels as a PNG with 8-bit RGB or RGBA, no filtering and one
    /// zlib-compressed IDAT chunk. It also reads 8-bit, non-interlaced PNG data back into
    /// bottom-row-first Color32 pixels. The reader checks the signature and each chunk's CRC,
    /// collects IHDR, PLTE, tRNS and IDAT, and requires IEND. It then inflates the joined IDAT data
    /// and undoes the five PNG row filters, keeping the previous row for reference. Any malformed
    /// input makes it return false instead of throwing.
    /// </summary>
    internal static class PngCodec
    {
        static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        // Pixels are bottom row first (Unity's texture order); PNG rows go top first.
        internal static byte[] Encode(Color32[] pixels, int width, int height, bool alpha)
        {
            int channels = alpha ? 4 : 3;
            int stride = width * channels;
            byte[] raw = new byte[(stride + 1) * height];
            for (int row = 0; row < height; row++)
            {
                int src = (height - 1 - row) * width;
                int dst = row * (stride + 1);
                raw[dst++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[src + x];
                    raw[dst++] = c.r;
                    raw[dst++] = c.g;
                    raw[dst++] = c.b;
                    if (alpha)
                    {
                        raw[dst++] = c.a;
                    }
                }
            }
            byte[] compressed;
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                {
                    z.Write(raw, 0, raw.Length);
                }
                compressed = ms.ToArray();
            }
            using (MemoryStream png = new MemoryStream())
            {
                png.Write(signature, 0, signature.Length);
                byte[] ihdr = new byte[13];
                WriteUInt(ihdr, 0, (uint)width);
                WriteUInt(ihdr, 4, (uint)height);
                ihdr[8] = 8;
                ihdr[9] = (byte)(alpha ? 6 : 2);
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        // Returns false for anything but a valid 8-bit, non-interlaced PNG (gray, RGB, palette, gray+alpha or RGBA).
        internal static bool TryDecode(byte[] data, out Color32[] pixels, out int width, out int height)
        {
            pixels = null;
            width = height = 0;
            if (data == null || data.Length < 8)
            {
                return false;
            }
            for (int i = 0; i < 8; i++)
            {
                if (data[i] != signature[i])
                {
                    return false;
                }
            }
            int colorType = -1;
            byte[] palette = null;
            byte[] trns = null;
            MemoryStream idat = new MemoryStream();
            bool sawEnd = false;
            int pos = 8;
            try
            {
                while (pos + 12 <= data.Length)
                {
                    int len = (int)ReadUInt(data, pos);
                    if (len < 0 || pos + 12 + len > data.Length)
                    {
                        return false;
                    }
                    string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                    if (Crc(data, pos + 4, len + 4) != ReadUInt(data, pos + 8 + len))
                    {
                        return false;
                    }
                    int body = pos + 8;
                    if (type == "IHDR")
                    {
                        if (len != 13)
                        {
                            return false;
                        }
                        width = (int)ReadUInt(data, body);
                        height = (int)ReadUInt(data, body + 4);
                        int bitDepth = data[body + 8];
                        colorType = data[body + 9];
                        int interlace = data[body + 12];
                        if (bitDepth != 8 || interlace != 0 || data[body + 10] != 0 || data[body + 11] != 0 || width <= 0 || height <= 0)
                        {
                            return false;
                        }
                        if (colorType != 0 && colorType != 2 && colorType != 3 && colorType != 4 && colorType != 6)
                        {
                            return false;
                        }
                    }
                    else if (type == "PLTE")
                    {
                        palette = new byte[len];
                        Array.Copy(data, body, palette, 0, len);
                    }
                    else if (type == "tRNS")
                    {
                        trns = new byte[len];
                        Array.Copy(data, body, trns, 0, len);
                    }
                    else if (type == "IDAT")
                    {
                        idat.Write(data, body, len);
                    }
                    else if (type == "IEND")
                    {
                        sawEnd = true;
                        break;
                    }
                    pos += 12 + len;
                }
                if (colorType < 0 || !sawEnd || (colorType == 3 && palette == null))
                {
                    return false;
                }
                int channels = colorType == 0 || colorType == 3 ? 1 : colorType == 2 ? 3 : colorType == 4 ? 2 : 4;
                if ((long)(width * (long)channels + 1) * height > int.MaxValue)
                {
                    return false;
                }
                int stride = width * channels;
                byte[] raw = new byte[(stride + 1) * height];
                idat.Position = 0;
                using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    int read = 0;
                    while (read < raw.Length)
                    {
                        int n = z.Read(raw, read, raw.Length - read);
                        if (n <= 0)
                        {
                            return false;
                        }
                        read += n;
                    }
                }
                byte[] cur = new byte[stride];
                byte[] prev = new byte[stride];
                pixels = new Color32[width * height];
                for (int row = 0; row < height; row++)
                {
                    int start = row * (stride + 1);
                    int filter = raw[start];
                    for (int i = 0; i < stride; i++)
                    {
                        int x = raw[start + 1 + i];
                        int a = i >= channels ? cur[i - channels] : 0;
                        int b = prev[i];
                        int c = i >= channels ? prev[i - channels] : 0;
                        switch (filter)
                        {
                            case 0: break;
                            case 1: x += a; break;
                            case 2: x += b; break;
                            case 3: x += (a + b) >> 1; break;
                            case 4: x += Paeth(a, b, c); break;
                            default: return false;
                        }
                        cur[i] = (byte)x;
                    }
                    int dst = (height - 1 - row) * width;
                    for (int px = 0; px < width; px++)
                    {
                        int o = px * channels;
                        Color32 col;
                        switch (colorType)
                        {
                            case 0:
                                col = new Color32(cur[o], cur[o], cur[o], (byte)(trns != null && trns.Length >= 2 && trns[1] == cur[o] && trns[0] == 0 ? 0 : 255));
                                break;
                            case 2:
                                col = new Color32(cur[o], cur[o + 1], cur[o + 2], 255);
                                break;
                            case 3:
                                int idx = cur[o];
                                if (idx * 3 + 2 >= palette.Length)
                                {
                                    return false;
                                }
                                col = new Color32(palette[idx * 3], palette[idx * 3 + 1], palette[idx * 3 + 2], trns != null && idx < trns.Length ? trns[idx] : (byte)255);
                                break;
                            case 4:
                                col = new Color32(cur[o], cur[o], cur[o], cur[o + 1]);
                                break;
                            default:
                                col = new Color32(cur[o], cur[o + 1], cur[o + 2], cur[o + 3]);
                                break;
                        }
                        pixels[dst + px] = col;
                    }
                    byte[] t = prev;
                    prev = cur;
                    cur = t;
                }
                return true;
            }
            catch (InvalidDataException)
            {
                pixels = null;
                return false;
            }
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc)
            {
                return a;
            }
            return pb <= pc ? b : c;
        }

        static void WriteChunk(Stream s, string type, byte[] body)
        {
            byte[] head = new byte[8];
            WriteUInt(head, 0, (uint)body.Length);
            for (int i = 0; i < 4; i++)
            {
                head[4 + i] = (byte)type[i];
            }
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            byte[] typeAndBody = new byte[4 + body.Length];
            Array.Copy(head, 4, typeAndBody, 0, 4);
            Array.Copy(body, 0, typeAndBody, 4, body.Length);
            byte[] crc = new byte[4];
            WriteUInt(crc, 0, Crc(typeAndBody, 0, typeAndBody.Length));
            s.Write(crc, 0, 4);
        }

        static uint Crc(byte[] buf, int offset, int count)
        {
            if (crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                crcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = offset; i < offset + count; i++)
            {
                crc = crcTable[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }

        static void WriteUInt(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24);
            b[o + 1] = (byte)(v >> 16);
            b[o + 2] = (byte)(v >> 8);
            b[o + 3] = (byte)v;
        }

        static uint ReadUInt(byte[] b, int o)
        {
            return ((uint)b[o] << 24) | ((uint)b[o + 1] << 16) | ((uint)b[o + 2] << 8) | b[o + 3];
        }
    }
}
