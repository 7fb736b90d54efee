using UnityEngine;

namespace ZALDELIA
{
    /// <summary>
    /// Build identifier shown in the menu and sent with bug reports; kept as the Resources asset
    /// "Settings/Version Info".
    /// </summary>
    public class VersionInfo : MonoBehaviour
    {
        public string buildId;
    }
}
