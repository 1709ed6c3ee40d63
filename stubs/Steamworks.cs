// Stand-in for Steamworks.NET: the Steam ID that a peer's socket carries.
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }
    }
}
