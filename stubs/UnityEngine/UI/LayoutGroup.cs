// Stand-in for UnityEngine.UI's layout groups: a layout group is a component that can be switched
// on and off and keeps its spacing; nothing is laid out, the code sizes what it reads back.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public class HorizontalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
	}
}
