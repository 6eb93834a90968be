/*
 * Holds one device found by a search, with an equality test that lets DeviceSearcher skip a
 * response it has already listed.
 */
using System;

namespace Welbetor.VZeroSettings.Managers.TaskManager
{
    /// <summary>
    /// 検索結果として画面に表示する構造体
    /// </summary>
    public class DeviceSearchResult
    {
        public string Tag { get; set; }
        public string Serial { get; set; }

        public string IP { get; set; }
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// Equals は、IP・シリアル・タグ・最終更新日（日付部分）が一致していることをもって等しいと判断させる
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            DeviceSearchResult result = obj as DeviceSearchResult;
            if (result == null) { return false; }

            // IP・シリアル・タグが一致していれば
            if ((this.IP == result.IP) && (this.Serial == result.Serial) && (this.Tag == result.Tag))
            {
                // Only the date part of LastUpdate is compared, so 10:00 and 18:30 on the same day
                // count as equal; the three strings compare by value, and two nulls match.
                if (this.LastUpdate.Date == result.LastUpdate.Date)
                {
                    return true;
                }
            }
            return false;

        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

    }
}
