/*
 * Adds to ModbusRtuLibClass a settable SerialPort property and an empty parameterless constructor;
 * nothing in this class opens, reads or writes the port.
 */
using System.IO.Ports;

using Welbetor.VZeroSettings;
using Welbetor.VZeroSettings.Commons;
using static Welbetor.VZeroSettings.Commons.Const;

namespace Welbetor.VZeroSettings.Managers.CommunicationManager.Modbus.ModbusRTU
{
	/// <summary>
	/// ModbusRTUの拡張用のコードを記述するクラス。
	/// </summary>
	public class ModbusRTUEx : Modbus.ModbusRTU.ModbusRtuLibClass
    {
		public ModbusRTUEx()
        {}

		/// <summary>
		/// ClientInstance
		/// </summary>
		public SerialPort ClientInstance { get; set; }
	}
}
