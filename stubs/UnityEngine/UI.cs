// Stand-in for the Unity engine's UI namespace (UnityEngine.UI): src imports it but uses none of its members.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
    }
}
