// Stand-in for the game's DropOnDestroyed class (the host game's assembly, not available here).
using UnityEngine;

public class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();

    private void Awake()
    {
        Destructible destructible = GetComponent<Destructible>();
        if (destructible != null) destructible.m_onDestroyed += OnDestroyed;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnDestroyed()
    {
        foreach (GameObject drop in m_dropWhenDestroyed.GetDropList())
        {
            Object.Instantiate(drop, transform.position + Vector3.up * 0.5f, Quaternion.identity);
        }
    }
}
