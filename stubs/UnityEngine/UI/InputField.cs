// Stand-in for Unity's UnityEngine.UI.InputField: the engine can't be had here.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[System.Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		string current = string.Empty;

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		public string text
		{
			get { return current; }
			set
			{
				value = value ?? string.Empty;
				if (current == value)
				{
					return;
				}
				// No character limit or line-type trimming is applied here.
				current = value;
				onValueChanged.Invoke(current);
			}
		}
	}
}
