/*
 * A bindable record of one diagnosis result: a time stamp, a problem text and a how-to text. Each
 * setter raises PropertyChanged with its own property name, so bound views refresh when a value is
 * set.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Welbetor.VZeroSettings.Screens.SelfCheckScreen
{
    public class DiagnosisItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills name with the name of the calling property, so a set of
        /// ProblemString raises "ProblemString".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }


        public DateTime TimeStamp
        {
            get
            {
                return mTimeStamp;
            }
            set
            {
                // The event is raised on every set, even when the new value equals the old one.
                mTimeStamp = value;
                OnPropertyChanged();
            }
        }
        private DateTime mTimeStamp;

        public string ProblemString 
        { 
            get
            {
                return mProblemString;
            }
            set
            {
                mProblemString = value;
                OnPropertyChanged();
            }
        }
        private string mProblemString;

        public string HowToString
        {
            get
            {
                return mHowToString;
            }
            set
            {
                mHowToString = value;
                OnPropertyChanged();
            }
        }
        private string mHowToString;

        /// <summary>
        /// A new item starts at DateTime.MinValue with empty strings, so a view bound before the
        /// setters run finds no null text.
        /// </summary>
        public DiagnosisItem() 
        {
            mTimeStamp = DateTime.MinValue;
            mHowToString = "";
            mProblemString = "";
        }
    }
}
