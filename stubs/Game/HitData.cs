// Stand-in for the game's HitData class and its nested damage types (the host game's assembly, not available here).
using UnityEngine;

public class HitData
{
    public DamageTypes m_damage;
    public Vector3 m_point;
    public Vector3 m_dir;
    public short m_toolTier;
    public int m_statusEffectHash;
    public byte m_itemWorldLevel;
    public HitType m_hitType;
    private Character m_attacker;

    public void SetAttacker(Character attacker) => m_attacker = attacker;

    public Character GetAttacker() => m_attacker;

    public enum HitType
    {
        Undefined,
        PlayerHit,
        Fall,
    }

    public struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;
        public float m_pickaxe;
        public float m_frost;
        public float m_lightning;

        /// <summary>
        /// The game's total also adds fire, poison and spirit damage, which this stub's struct does
        /// not have; chop and pickaxe stay out of the total in both.
        /// </summary>
        public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce + m_frost + m_lightning;

        public void Add(DamageTypes other, int multiplier = 1)
        {
            m_damage += other.m_damage * multiplier;
            m_blunt += other.m_blunt * multiplier;
            m_slash += other.m_slash * multiplier;
            m_pierce += other.m_pierce * multiplier;
            m_chop += other.m_chop * multiplier;
            m_pickaxe += other.m_pickaxe * multiplier;
            m_frost += other.m_frost * multiplier;
            m_lightning += other.m_lightning * multiplier;
        }

        public void Modify(float multiplier)
        {
            m_damage *= multiplier;
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_pierce *= multiplier;
            m_chop *= multiplier;
            m_pickaxe *= multiplier;
            m_frost *= multiplier;
            m_lightning *= multiplier;
        }
    }
}
