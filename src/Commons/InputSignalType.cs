/*
 * Describes one input range. InputSignalType pairs an ID and a SignalType with up to two
 * SignalRange values, and SignalRange holds a unit, a decimal position and lower and upper limits.
 * Const.SIGNAL_RANGE_DIC builds one instance per range code. InputSignalType properties can be set
 * only by its constructor, while SignalRange properties are publicly settable.
 */
using System.Windows.Controls;
using System.Windows;

namespace Welbetor.VZeroSettings.Commons {
    public class InputSignalType {
        public enum SignalType {
            OFF,
            Voltage,
            UniSignal,
            Resistor,
            TC,
            RTD
        }

        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; private set; }

        public SignalType SType { get; private set; }

        public SignalRange Range1 { get; private set; }

        public SignalRange Range2 { get; private set; }
                
        public string NameResourceID { get; private set; }

        public InputSignalType(int id, SignalType type, SignalRange range1, SignalRange range2) {
            this.ID = id;
            this.SType = type;
            this.Range1 = range1;
            this.Range2 = range2;
        }

        /// <summary>
        /// 現在がINPUT信号レンジ設定値が温度か?
        /// </summary>
        /// <param name="typeInfo"></param>
        /// <returns></returns>
        public static bool IsTemperatureInput(InputSignalType typeInfo) {
            // Only TC and RTD count as temperature input. A null typeInfo throws when SType is
            // read.
            if (typeInfo.SType == InputSignalType.SignalType.TC || typeInfo.SType == InputSignalType.SignalType.RTD) {
                return true;
            }

            return false;
        }
    }

    public class SignalRange {

        public enum UnitType {
            None,
            V,
            mV,
            ohm,
            Celsius,
            Fahrenheit
        }

        public UnitType Unit { get; set; }

        public int PointPosition { get; set; }

        public decimal UpperLimitF { get; set; }

        public decimal LowerLimitF { get; set; }

        /// <summary>
        /// Arguments arrive as min then max but are stored upper first: a call with (-60, 60) gives
        /// LowerLimitF -60 and UpperLimitF 60.
        /// </summary>
        public SignalRange(UnitType ut, int pos, decimal min, decimal max) {
            this.Unit = ut;
            this.PointPosition = pos;
            this.UpperLimitF = max;
            this.LowerLimitF = min;
        }
    }

}
