/*
 * Adds a settable TcpClient to the TCP library class, and Wrapper sends raw text through it.
 */
using System.Net.Sockets;

namespace Welbetor.VZeroSettings.Managers.CommunicationManager.Modbus.ModbusTCP
{
    public class ModbusTcpEx : ModbusTcpLibClass
    {
        public ModbusTcpEx()
        {
        }
        public TcpClient ClientInstance { get; set; }
    }
}
