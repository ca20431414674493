// Stand-in for the game's StationExtension class (the host game's assembly, not available here).
using System.Collections.Generic;
using UnityEngine;

public class StationExtension : MonoBehaviour
{
    private static readonly List<StationExtension> m_allExtensions = new List<StationExtension>();

    private void Awake()
    {
        m_allExtensions.Add(this);
    }

    private void OnDestroy()
    {
        m_allExtensions.Remove(this);
    }

    public bool OtherExtensionInRange(float radius)
    {
        foreach (StationExtension extension in m_allExtensions)
        {
            if (extension != this && Vector3.Distance(extension.transform.position, transform.position) < radius) return true;
        }
        return false;
    }
}
