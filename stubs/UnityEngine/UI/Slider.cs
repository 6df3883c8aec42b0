// Stand-in for Unity's UnityEngine.UI.Slider: the engine can't be had here. The value stays
// between minValue and maxValue.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[System.Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		float min;
		float max = 1f;
		float current;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public float minValue
		{
			get { return min; }
			set { min = value; Set(current); }
		}

		public float maxValue
		{
			get { return max; }
			set { max = value; Set(current); }
		}

		public float value
		{
			get { return current; }
			set { Set(value); }
		}

		void Set(float input)
		{
			float clamped = System.Math.Max(min, System.Math.Min(max, input));
			if (clamped == current)
			{
				return;
			}
			current = clamped;
			onValueChanged.Invoke(current);
		}
	}
}
