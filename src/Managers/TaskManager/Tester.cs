/*
 * Writes test entries through the log manager: 60 pairs of ModbusTCP communication entries at high
 * log level, then 120 config entries at low level. Each communication entry is three bytes that
 * end with the loop counter, 0 to 59.
 */
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.LogManager;

namespace Welbetor.VZeroSettings.Managers.TaskManager
{
    public class Tester
    {
        public void Logtest()
        {
            var logMgr = Framework.Instance.LogManager;
            logMgr.LogLevel = logMgr.LOGLV_HIGH;
            for (byte count = 0; count < 60; count++)
            {
                byte[] testData1 = new byte[] { 0x11, 0x22, count };
                byte[] testData2 = new byte[] { 0x44, 0x55, count };

                logMgr.ComLog(true, true, Const.ComType.ModbusTCP, testData1);
                logMgr.ComLog(false, true, Const.ComType.ModbusTCP, testData2);
            }

            // The log level is left at LOGLV_LOW after the method returns, whatever it was before.
            logMgr.LogLevel = logMgr.LOGLV_LOW;
            for (int num = 0; num < 60 * 2; num++)
            {
                logMgr.ConfigLog(true, num.ToString(), "1", "2");
            }
        }
    }
}
