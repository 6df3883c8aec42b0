// Stand-in for Unity's UnityEngine.Component: the engine can't be had here.
namespace UnityEngine
{
	public class Component : Object
	{
		[System.NonSerialized]
		internal GameObject owner;
		[System.NonSerialized]
		internal bool awoken;
		[System.NonSerialized]
		internal bool live;
		[System.NonSerialized]
		internal bool started;

		/// <summary>
		/// The owner is returned with no check that this component is still alive; for a destroyed
		/// component, Unity throws a MissingReferenceException instead.
		/// </summary>
		public GameObject gameObject { get { return owner; } }

		public Transform transform { get { return owner.transform; } }

		public override string name
		{
			get { return owner.name; }
			set { owner.name = value; }
		}

		public string tag
		{
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return owner.CompareTag(tag);
		}

		public T GetComponent<T>()
		{
			return owner.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return owner.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return owner.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return owner.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return owner.GetComponentInParent<T>();
		}
	}
}
