// Stand-in for the game's MineRock5 class (the host game's assembly, not available here).
using UnityEngine;

public class MineRock5 : MonoBehaviour
{
    private float m_health = 1f;
    public DropTable m_dropItems = new DropTable();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private bool DamageArea(int hitAreaIndex, HitData hit)
    {
        if (m_health <= 0f) return false;
        m_health -= hit.m_damage.GetTotalDamage();
        if (m_health > 0f) return false;
        foreach (GameObject drop in m_dropItems.GetDropList())
        {
            Object.Instantiate(drop, hit.m_point, Quaternion.identity);
        }
        Object.Destroy(gameObject);
        return true;
    }
}
