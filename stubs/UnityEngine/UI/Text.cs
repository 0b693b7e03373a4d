// Stand-in for UnityEngine.UI.Text: a UI label that keeps its text.
namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text { get; set; }
	}
}
