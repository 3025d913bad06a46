using WatsonTcp;

namespace LANVIRIA.classes
{
    /// <summary>The one connection to the player that every page sends through.</summary>
    public static class ClientTCP
    {
        public static WatsonTcpClient client;
    }
}
