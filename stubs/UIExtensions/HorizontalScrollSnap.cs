// Stand-in for the UI extensions package (namespace UnityEngine.UI.Extensions): HorizontalScrollSnap is
// only held in a field by the scripts, so it is an empty component.
namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : MonoBehaviour
    {
    }
}
