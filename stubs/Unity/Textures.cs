// Stands in for UnityEngine's textures (Texture, Texture2D, RenderTexture, Sprite, ImageConversion): they
// hold their size and settings and draw nothing; LoadImage reads the size from a PNG or JPEG header.
using System;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        public static Texture2D blackTexture { get; } = new Texture2D(4, 4);

        /// <summary>Takes the image's size from its PNG or JPEG header; false if the bytes are neither.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == (byte)'P')
            {
                width = BigEndian(data, 16); height = BigEndian(data, 20);
                return true;
            }
            for (int i = 2; data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length;)
            {
                if (data[i] != 0xFF) return false;
                byte marker = data[i + 1];
                int length = data[i + 2] << 8 | data[i + 3];
                if (marker >= 0xC0 && marker <= 0xC3)
                {
                    height = data[i + 5] << 8 | data[i + 6]; width = data[i + 7] << 8 | data[i + 8];
                    return true;
                }
                i += 2 + length;
            }
            return false;
        }
        /// <summary>Nothing is drawn, so there are no pixels to read: the texture keeps its size.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>The texture as a JPEG: its size, and black, since nothing is drawn.</summary>
        public byte[] EncodeToJPG(int quality) => JpegWriter.Black(width, height);
        /// <summary>No GPU copy to update.</summary>
        public void Apply() { }

        static int BigEndian(byte[] d, int at) => d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3];
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public RenderTextureFormat format { get; set; }

        public static RenderTexture active { get; set; }
        public bool enableRandomWrite { get; set; }
        public bool autoGenerateMips { get; set; }
        public int antiAliasing { get; set; } = 1;
        /// <summary>There is no GPU memory to make or free: the texture is always ready.</summary>
        public bool Create() => true;
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name };
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data) => tex.LoadImage(data);
    }
}
