// Plain stand-in for Unity's textures, sprites and Graphics: CPU-side pixels, PNG/JPG through StbImageSharp and StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        // Row-major, y = 0 is the bottom row.
        internal Color[] pixels;

        public Texture2D(int width, int height) { Resize(width, height); }

        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, pixels.Length);
        public Color GetPixel(int x, int y) => pixels[(y % height + height) % height * width + (x % width + width) % width];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            Array.Fill(pixels, Color.white);
            return true;
        }

        /// <summary>
        /// Does nothing in this stub, since the pixels live only in the array; Unity's Apply
        /// uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true) { }

        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch { return false; }
            Resize(image.Width, image.Height);
            SetBytes(image.Data, true);
            return true;
        }

        public byte[] EncodeToPNG()
        {
            using MemoryStream stream = new MemoryStream();
            new ImageWriter().WritePng(GetBytes(true), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public byte[] GetRawTextureData() => GetBytes(false);
        public void LoadRawTextureData(byte[] data) => SetBytes(data, false);

        // RGBA32 bytes; topFirst for image files, whose rows start at the top.
        int ByteIndex(int i, bool topFirst) => ((topFirst ? height - 1 - i / width : i / width) * width + i % width) * 4;

        byte[] GetBytes(bool topFirst)
        {
            byte[] bytes = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                int j = ByteIndex(i, topFirst);
                Color c = pixels[i];
                bytes[j] = ColorUtility.Byte(c.r);
                bytes[j + 1] = ColorUtility.Byte(c.g);
                bytes[j + 2] = ColorUtility.Byte(c.b);
                bytes[j + 3] = ColorUtility.Byte(c.a);
            }
            return bytes;
        }

        void SetBytes(byte[] bytes, bool topFirst)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                int j = ByteIndex(i, topFirst);
                if (j + 3 < bytes.Length) pixels[i] = new Color(bytes[j] / 255f, bytes[j + 1] / 255f, bytes[j + 2] / 255f, bytes[j + 3] / 255f);
            }
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// depth is ignored in this stub, and the texture holds no pixels; Unity allocates a depth
        /// buffer with that many bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public static class Graphics
    {
        // Copies a Texture2D into another with nearest-neighbour scaling.
        public static bool ConvertTexture(Texture src, Texture dst)
        {
            if (!(src is Texture2D s) || !(dst is Texture2D d)) return false;
            for (int y = 0; y < d.height; y++)
                for (int x = 0; x < d.width; x++)
                    d.pixels[y * d.width + x] = s.pixels[y * s.height / d.height * s.width + x * s.width / d.width];
            return true;
        }
    }
}
