// Stand-in for the game's EnvSetup environment description (the host game's assembly, not available here).
using System;

[Serializable]
public class EnvSetup
{
    public string m_name = "";
}
