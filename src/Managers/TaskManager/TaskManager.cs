/*
 * Creates one instance each of the diagnosis collector, device searcher, tester, settings updater,
 * calibrator and monitor when constructed. It exposes them through properties that only Initialize
 * assigns, so callers share these instances.
 */
namespace Welbetor.VZeroSettings.Managers.TaskManager
{
    public class TaskManager
    {
        public DiagnosisCollector DiagnosisCollector { get; private set; }
        public DeviceSearcher DeviceSearcher { get; private set; }
        public Tester Tester { get; private set; }
        public SettingsUpdater SettingsUpdater { get; private set; }
        public Calibrator Calibrator { get; private set; }
        public Monitor Monitor { get; private set; }

        public TaskManager()
        {
            Initialize();
        }

        private void Initialize()
        {
            DiagnosisCollector = new DiagnosisCollector();
            DeviceSearcher = new DeviceSearcher();
            Tester = new Tester();
            SettingsUpdater = new SettingsUpdater();
            Calibrator = new Calibrator();
            Monitor = new Monitor();
        }
    }
}
