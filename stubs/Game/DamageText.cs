// Stand-in for the game's DamageText class (the host game's assembly, not available here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class DamageText : MonoBehaviour
{
    public static DamageText instance;

    private readonly List<float> m_worldTexts = new List<float>();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowText(Vector3 pos, float dmg, bool player = false)
    {
        m_worldTexts.Add(dmg);
    }
}
