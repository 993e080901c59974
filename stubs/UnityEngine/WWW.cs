// Stand-in for the Unity engine: WWW, WWWForm and Texture2D, doing real file, zip and HTTP reads and image decoding.
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using StbImageSharp;

namespace UnityEngine
{
    /// <summary>
    /// Reads file://, jar:file://zip!/entry and http URLs in the background; POSTs a form when one is given.
    /// </summary>
    public class WWW
    {
        static HttpClient client = new HttpClient();
        volatile bool done;

        public WWW(string url, WWWForm form = null)
        {
            Task.Run(async () =>
            {
                try
                {
                    bytes = await Load(url, form);
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                done = true;
            });
        }

        public bool isDone => done;
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        /// <summary>
        /// Jumps from 0 to 1 when done in this stub, unlike Unity, which reports partial progress
        /// while loading.
        /// </summary>
        public float progress => done ? 1 : 0;
        public float uploadProgress => done ? 1 : 0;

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            // The version is ignored and nothing is cached in this stub, unlike Unity, which keeps
            // a versioned cache.
            return new WWW(url);
        }

        static async Task<byte[]> Load(string url, WWWForm form)
        {
            if (url.StartsWith("file://"))
            {
                return File.ReadAllBytes(url.Substring(7));
            }
            if (url.StartsWith("jar:file://"))
            {
                string[] parts = url.Substring(11).Split("!/", 2);
                using (ZipArchive zip = ZipFile.OpenRead(parts[0]))
                using (MemoryStream data = new MemoryStream())
                {
                    ZipArchiveEntry entry = zip.GetEntry(parts[1]) ?? throw new FileNotFoundException(parts[1] + " is not in " + parts[0]);
                    entry.Open().CopyTo(data);
                    return data.ToArray();
                }
            }
            HttpResponseMessage response = form == null ? await client.GetAsync(url) : await client.PostAsync(url, form.content);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase);
            }
            return await response.Content.ReadAsByteArrayAsync();
        }
    }

    /// <summary>A multipart/form-data body.</summary>
    public class WWWForm
    {
        internal MultipartFormDataContent content = new MultipartFormDataContent();

        public void AddField(string fieldName, string value)
        {
            content.Add(new StringContent(value), fieldName);
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            content.Add(new ByteArrayContent(contents), fieldName, fileName);
        }
    }

    public class Texture2D
    {
        internal byte[] rgba;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }
        public int height { get; private set; }

        /// <summary>Decodes a PNG or JPEG into the texture's pixels.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            width = image.Width;
            height = image.Height;
            rgba = image.Data;
            // Never returns false in this stub, unlike Unity, which returns false for data it
            // cannot load.
            return true;
        }
    }
}
