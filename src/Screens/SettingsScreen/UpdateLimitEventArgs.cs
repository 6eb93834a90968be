/*
 * Carries the channel number, the element that raised it and its originating event.
 */
using System;

namespace Welbetor.VZeroSettings.Screens.SettingsScreen
{
	class UpdateLimitEventArgs : EventArgs
	{
		public int Channel { get; set; }
    public System.Windows.FrameworkElement OriginalSender { get; set; }
    public EventArgs OriginalEvent { get; set; }
  }
}
