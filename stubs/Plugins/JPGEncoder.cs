// Stand-in for the outside JPGEncoder script: encodes a texture's pixels with StbImageWriteSharp.
using System.IO;
using System.Threading;
using StbImageWriteSharp;
using UnityEngine;

/// <summary>
/// Encodes a texture as JPEG on a worker thread; GetBytes once isDone.
/// </summary>
public class JPGEncoder
{
    public volatile bool isDone;
    private byte[] bytes;

    public JPGEncoder(Texture2D texture, float quality)
    {
        new Thread(() =>
        {
            MemoryStream stream = new MemoryStream();
            new ImageWriter().WriteJpg(texture.rgba, texture.width, texture.height, ColorComponents.RedGreenBlueAlpha, stream, (int)quality);
            bytes = stream.ToArray();
            isDone = true;
        }).Start();
    }

    public byte[] GetBytes()
    {
        return bytes;
    }
}
