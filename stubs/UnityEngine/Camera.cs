// Stand-in for Unity's UnityEngine.Camera: the engine can't be had here. It renders nothing into
// a blank target texture, and projects points as a camera looking along +z from its position.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		float? fixedAspect;

		public RenderTexture targetTexture { get; set; } = new RenderTexture();
		public float fieldOfView { get; set; } = 60f;

		public float aspect
		{
			get { return fixedAspect ?? (float)pixelWidth / pixelHeight; }
			set { fixedAspect = value; }
		}

		int pixelWidth { get { return targetTexture != null && targetTexture.width != 0 ? targetTexture.width : Screen.width; } }
		int pixelHeight { get { return targetTexture != null && targetTexture.height != 0 ? targetTexture.height : Screen.height; } }

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 d = position - transform.position;
			float f = 1f / System.MathF.Tan(fieldOfView * System.MathF.PI / 360f);
			return new Vector3((d.x * f / aspect / d.z + 1f) * pixelWidth * 0.5f, (d.y * f / d.z + 1f) * pixelHeight * 0.5f, d.z);
		}
	}
}
