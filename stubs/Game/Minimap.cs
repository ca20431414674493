// Stand-in for the game's Minimap map and pins (the host game's assembly, not available here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Splatform;
using TMPro;
using UnityEngine;

public class Minimap : MonoBehaviour
{
    public enum MapMode
    {
        None,
        Small,
        Large
    }

    public enum PinType
    {
        Icon0,
        Icon1,
        Icon2,
        Icon3,
        Death,
        Bed,
        Icon4
    }

    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
        public bool m_save;
        public bool m_checked;
        public long m_ownerID;
        public PlatformUserID m_author;
    }

    public static Minimap instance;

    public TMP_Text m_biomeNameSmall;
    private MapMode m_mode = MapMode.Small;
    private List<PinData> m_pins = new List<PinData>();

    private void Awake()
    {
        instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (ZInput.GetButtonDown("Map"))
        {
            m_mode = m_mode == MapMode.Large ? MapMode.Small : MapMode.Large;
        }
        if (Player.m_localPlayer != null && m_biomeNameSmall != null)
        {
            m_biomeNameSmall.text = Localization.instance.Localize("$biome_" + Player.m_localPlayer.GetCurrentBiome().ToString().ToLower());
        }
    }

    public static bool IsOpen() => instance != null && instance.m_mode == MapMode.Large;

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID, PlatformUserID author)
    {
        var pin = new PinData
        {
            m_name = name,
            m_type = type,
            m_pos = pos,
            m_save = save,
            m_checked = isChecked,
            m_ownerID = ownerID,
            m_author = author
        };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        m_pins.Remove(pin);
    }

    /// <summary>
    /// mustBeVisible is ignored in this stub, while the game's map uses it to skip pins that are
    /// not shown.
    /// </summary>
    private PinData GetClosestPin(Vector3 pos, float radius, bool mustBeVisible)
    {
        PinData closest = null;
        float closestDistance = radius;
        foreach (PinData pin in m_pins)
        {
            float distance = Vector3.Distance(pos, pin.m_pos);
            if (pin.m_save && distance < closestDistance)
            {
                closest = pin;
                closestDistance = distance;
            }
        }
        return closest;
    }
}
