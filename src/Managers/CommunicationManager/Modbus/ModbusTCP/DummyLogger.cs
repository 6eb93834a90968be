/*
 * Keeps a file name but writes nothing: Write and Dispose are empty, and the finalizer only resets
 * the stored name to an empty string.
 */
namespace Welbetor.VZeroSettings.Managers.CommunicationManager.Modbus.ModbusTCP
{
    public class DummyLogger
    {
        private string _fileName = string.Empty;

        public DummyLogger(string fileName)
        {
            _fileName = fileName;
        }

        private DummyLogger()
        {
        }

        ~DummyLogger() {
            _fileName = string.Empty;
        }

        public void Dispose()
        {
        }

        public void Write(string data)
        {
        }
    }
}
