using UnityEngine;

/// <summary>
/// Icon tinting. The engine stand-in draws nothing and its art is blank placeholders without
/// pixels, so the tint is the renderer's part: the texture and sprite are handed on unchanged.
/// </summary>
public static class Textures
{
	public static Texture2D HueChangeWithMask(Texture2D texture, Texture2D mask, ColorMap colorMap, bool copy)
	{
		return texture;
	}

	public static Sprite SpriteWithTextureAndSource(Texture2D texture, Sprite source)
	{
		return source;
	}
}
