// Stand-in for the game's platform user id (the host game's Splatform assembly, not available here).
namespace Splatform
{
    public struct PlatformUserID
    {
        public string m_userID;

        public PlatformUserID(string userID)
        {
            m_userID = userID;
        }

        public override string ToString() => m_userID ?? "";
    }
}
