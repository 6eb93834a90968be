namespace Welbetor.VZeroSettings.Managers.TaskManager
{
    /// <summary>
    /// Represents each ch's settings viewModel.
    /// </summary>
    public class ChSettings
    {
        #region Properties
        // 小数点の位置（壱百拾の位で左から何番目かを0-2で表現）
        public int DecimalPointPosition { get; set; }

        // 表示最大値
        public decimal Max { get; set; } = 10m;

        // 表示最小値
        public decimal Min { get; set; } = 0;
        #endregion Properties
    }
}
