using System;

namespace Welbetor.VZeroSettings.Managers.TaskManager
{
	/// <summary>
	/// 診断結果情報
	/// </summary>
	public class DiagnosisResult
	{
		/// <summary>TimeStamp</summary>
		public DateTime TimeStamp { get; set; }

		/// <summary>問題の文章</summary>
		public string ProblemString { get; set; }

		/// <summary>対処法</summary>
		public string HowToString { get; set; }

		/// <summary>優先度</summary>
		public int Priority { get; set; }
	}
}
