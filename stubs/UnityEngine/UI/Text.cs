// Stand-in for Unity's UnityEngine.UI.Text: the engine can't be had here.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		public string text = string.Empty;
	}
}
