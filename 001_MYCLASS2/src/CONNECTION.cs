/*
 * Maps a case-sensitive name to a connection kind; any other text, including null or lower-case
 * names, falls back to TCP.
 */
using System.Net.Sockets;
namespace MY_CLASS2
{
    public static class CONNECTION
    {
        public enum TYPE { TCP, UDP, SERIAL  }
        public static TYPE GET_TYPE(string CONNECTION_TYPE_NAME)
        {
            switch (CONNECTION_TYPE_NAME)
            {
                case "TCP": return TYPE.TCP; 
                case "UDP": return TYPE.UDP; 
                case "SERIAL": return TYPE.SERIAL;
                default: return TYPE.TCP; 
            }
        }
    }
}
