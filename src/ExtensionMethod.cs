/*
 * Copies a RenderTexture into a CPU-side RGB Texture2D by making it the active target, reading its
 * pixels, then restoring the previous active texture.
 */
using UnityEngine;
public static class ExtensionMethod
{
    public static Texture2D toTexture2D(this RenderTexture rTex)
    {
        Texture2D tex = new Texture2D(rTex.width, rTex.height, TextureFormat.RGB24, false);
        RenderTexture temp = RenderTexture.active;
        RenderTexture.active = rTex;
        tex.ReadPixels(new Rect(0, 0, rTex.width, rTex.height), 0, 0);
        tex.Apply();
        RenderTexture.active = temp;
        return tex;
    }
}
