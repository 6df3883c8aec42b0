// Stand-in for Unity's UnityEngine.Rect: the engine can't be had here.
namespace UnityEngine
{
	public struct Rect
	{
		public float x;
		public float y;
		float w;
		float h;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			w = width;
			h = height;
		}

		public float width { get { return w; } set { w = value; } }
		public float height { get { return h; } set { h = value; } }
	}
}
