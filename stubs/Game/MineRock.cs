// Stand-in for the game's MineRock class (the host game's assembly, not available here).
using UnityEngine;

public class MineRock : MonoBehaviour
{
    private float m_health = 1f;
    public DropTable m_dropItems = new DropTable();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void RPC_Hit(long sender, HitData hit, int hitAreaIndex)
    {
        if (m_health <= 0f) return;
        m_health -= hit.m_damage.GetTotalDamage();
        if (m_health > 0f) return;
        foreach (GameObject drop in m_dropItems.GetDropList())
        {
            Object.Instantiate(drop, hit.m_point, Quaternion.identity);
        }
        Object.Destroy(gameObject);
    }
}
