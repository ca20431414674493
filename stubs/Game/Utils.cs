// Stand-in for the game's Utils helper class (the host game's assembly, not available here).
using UnityEngine;

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int clone = name.IndexOf("(Clone)");
        return clone >= 0 ? name.Substring(0, clone) : name;
    }

    public static Camera GetMainCamera()
    {
        return Object.FindObjectOfType<Camera>();
    }
}
