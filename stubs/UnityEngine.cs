// Stand-in for the few UnityEngine members src/ uses; the engine itself is not rebuilt. The log
// goes to the console, and textures and sprites only keep what they are given.
using System;

namespace UnityEngine {

    public static class Mathf {

        public static int Clamp(int value, int min, int max) {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp(float value, float min, float max) {
            return value < min ? min : value > max ? max : value;
        }
    }

    public static class Debug {

        public static void Log(object message) {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message) {
            Console.WriteLine($"Warning: {message}");
        }
    }

    public enum TextureFormat {
        RGBA32,
    }

    public struct Rect {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Vector2 {
        public float x, y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }
    }

    public class Texture2D {
        public int width { get; }
        public int height { get; }
        public TextureFormat format { get; }
        private readonly byte[] data;

        /// <summary>
        /// mipChain is ignored and the buffer is always width*height*4 bytes. In Unity, a true
        /// mipChain adds mip levels, which makes the raw data larger.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
            this.width = width;
            this.height = height;
            format = textureFormat;
            data = new byte[width * height * 4];
        }

        /// <summary>
        /// Keeps the width*height*4 bytes the texture needs; fewer throw.
        /// </summary>
        public void LoadRawTextureData(byte[] data) {
            if(data.Length < this.data.Length) {
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            Array.Copy(data, this.data, this.data.Length);
        }

        public byte[] GetRawTextureData() {
            return (byte[])data.Clone();
        }

        // Nothing to upload without a graphics card.
        public void Apply() {
        }
    }

    public class Sprite {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// The pivot is kept as passed. Unity's Sprite.pivot reports it in pixels rather than in
        /// the normalized form that Create takes.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }
    }
}
