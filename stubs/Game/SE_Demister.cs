// Stand-in for the game's SE_Demister status effect (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class SE_Demister : StatusEffect
{
    public GameObject m_ballPrefab;
    public Vector3 m_offset = new Vector3(0f, 2f, 0f);
    public float m_ballAcceleration = 4f;
    public float m_ballFriction = 0.1f;
    private GameObject m_ballInstance;
    private Vector3 m_ballVel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Setup(Character character)
    {
        base.Setup(character);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        if (m_ballInstance == null && m_ballPrefab != null)
        {
            m_ballInstance = Instantiate(m_ballPrefab, m_character.GetCenterPoint(), Quaternion.identity);
        }
        if (m_ballInstance != null)
        {
            Vector3 target = m_character.transform.position + m_character.transform.TransformVector(m_offset);
            m_ballVel += (target - m_ballInstance.transform.position) * m_ballAcceleration * dt;
            m_ballVel -= m_ballVel * m_ballFriction * dt;
            m_ballInstance.transform.position += m_ballVel * dt;
        }
    }
}
