using System.Globalization;

namespace Welbetor.VZeroSettings.Managers.ScreenManager
{
    /// <summary>
    /// コントロールの表示/非表示/言語設定をインターフェイス
    /// </summary>
    internal interface IScreen
    {
        /// <summary>
        /// 隠す時の動作
        /// </summary>
        void Hide();
        /// <summary>
        /// 見せる時の動作
        /// </summary>
        void Show();
        /// <summary>
        /// 言語切り替え時の動作
        /// </summary>
        /// <param name="culture">言語CultureInfo</param>
        void ChangeLanguage(CultureInfo culture);
    }
}
