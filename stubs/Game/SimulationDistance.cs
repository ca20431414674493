// Stand-in for the game's SimulationDistance struct (the host game's assembly, not available here).
public struct SimulationDistance
{
    private readonly int m_area;
    private readonly int m_distantArea;
    private readonly bool m_includeCenter;

    public SimulationDistance(int area, int distantArea, bool includeCenter)
    {
        m_area = area;
        m_distantArea = distantArea;
        m_includeCenter = includeCenter;
    }
}
