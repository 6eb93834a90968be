using System.Collections.Generic;
using Welbetor.VZeroSettings.Managers.SettingsManager;
using Welbetor.VZeroSettings.Commons;

namespace Welbetor.VZeroSettings.Screens.SettingsScreen
{

    /// <summary>
    /// 親側（ISettingsHost）、子供側（ISettingsGuest）の共通インターフェイスなので、親側にも実体を作成
    /// </summary>
    public interface ISettingsHost
    {
        /// <summary>
        /// リスト化されたパラメータ<br/>
        /// Begin.Load でデータベースから、ロードされ、 ISettingsGuest に渡される
        /// </summary>
        List<Settings> DataSource { get; set; }
        /// <summary>
        /// <b>InputFieldItem</b> のリスト化したパラメータ
        /// </summary>
        List<InputFieldItem> InputFields { get; set; }
        
    }
}
