// Stand-in for the Unity engine: shadow modes, the UI image and text, the one-peer network server, addressables.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.Networking
{
    // One host peer: the server is always active.
    public static class NetworkServer
    {
        public static bool active => true;
    }
}

namespace UnityEngine.AddressableAssets
{
    // Imported by the mod; nothing in it is used.
    public static class Addressables
    {
    }
}
