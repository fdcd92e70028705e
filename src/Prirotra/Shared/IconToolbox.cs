using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Prirotra.Shared;

/// <summary>
/// Icons drawn at run time, for mods that ship no art.
/// </summary>
internal static class IconToolbox
{
    private const int Size = 64;
    private const int UILayer = 5;

    /// <summary>
    /// Renders open + text + close as rich text in the built-in font into a square sprite, so the
    /// tags can color or style the glyph.
    /// </summary>
    public static Sprite TextGlyph(string text, string open, string close)
    {
        var target = new RenderTexture(Size, Size, 24);
        var holder = new GameObject("IconToolbox");
        Camera camera = holder.AddComponent<Camera>();
        camera.enabled = false; // Renders once, below, not every frame.
        camera.orthographic = true;
        camera.clearFlags = CameraClearFlags.SolidColor;
        camera.backgroundColor = Color.clear;
        camera.cullingMask = 1 << UILayer; // Only the glyph, none of the world.
        camera.targetTexture = target;

        var canvasObject = new GameObject("Canvas", typeof(RectTransform)) { layer = UILayer };
        canvasObject.transform.SetParent(holder.transform, false);
        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = camera;

        var glyphObject = new GameObject("Glyph", typeof(RectTransform)) { layer = UILayer };
        var rect = (RectTransform)glyphObject.transform;
        rect.SetParent(canvasObject.transform, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        Text glyph = glyphObject.AddComponent<Text>();
        glyph.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        glyph.fontSize = Size * 3 / 4;
        glyph.alignment = TextAnchor.MiddleCenter;
        glyph.text = open + text + close;

        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = target;
        camera.Render();
        var texture = new Texture2D(Size, Size);
        texture.ReadPixels(new Rect(0, 0, Size, Size), 0, 0);
        texture.Apply();
        RenderTexture.active = previous;

        camera.targetTexture = null;
        target.Release();
        Object.Destroy(target);
        Object.Destroy(holder);
        return Sprite.Create(texture, new Rect(0, 0, Size, Size), new Vector2(0.5f, 0.5f));
    }
}
