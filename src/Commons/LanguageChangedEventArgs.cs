/*
 * Event arguments carrying one culture name string, fixed at construction.
 */
using System;

namespace Welbetor.VZeroSettings.Commons {
    public class LanguageChangedEventArgs : EventArgs {

        public string CultureName { get; }

        public LanguageChangedEventArgs(string cultureName) {
            CultureName = cultureName;
        }
    }
}
