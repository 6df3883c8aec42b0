// Stand-in for Unity's UnityEngine.ParticleSystemRenderer: the engine can't be had here.
namespace UnityEngine
{
	public class ParticleSystemRenderer : Renderer
	{
		public float velocityScale { get; set; }
	}
}
