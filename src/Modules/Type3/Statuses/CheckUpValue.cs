/*
 * Holds check-up readings that can glide toward a later reading over time. Create parses raw text
 * into either a single number or, for one check-up id, a two-part value split on a slash.
 * UpdateValue is called repeatedly with growing times and moves the held value linearly toward
 * another value of the same kind. Once the end time is reached, it snaps to that value.
 */
using System;

namespace Modules.Type3.Statuses
{
    public abstract class CheckUpValue
    {
        public abstract void UpdateValue( CheckUpValue endValue, double lastTime, double currentTime, double endTime );

        /// <summary>
        /// Only the id "7766" yields the slash-separated form; every other id, null included,
        /// parses raw as a single number.
        /// </summary>
        public static CheckUpValue Create( string raw, string checkUpId, string name )
        {
            switch ( checkUpId )
            {
                case "7766":
                    return new CheckUpValuePressure( raw, name );
                default:
                    return new CheckUpValueStandard( raw, name );
            }
        }

        public readonly string name;

        public CheckUpValue(string name)
        {
            this.name = name;
        }
    }

    public class CheckUpValueStandard : CheckUpValue
    {
        private double _value;

        public CheckUpValueStandard( string raw, string name ) : base( name )
        {
            // A failed parse leaves _value at 0, so unreadable text shows as "0" instead of
            // throwing.
            double.TryParse( raw, out _value );
        }

        public override string ToString()
        {
            return _value.ToString( "0" );
        }

        public override void UpdateValue( CheckUpValue endValue, double lastTime, double currentTime, double endTime )
        {
            if ( !( endValue is CheckUpValueStandard t ) )
            {
                throw new Exception( $"CheckUpValueStandart.UpdateValue: endValue is not CheckUpValueStandart" );
            }

            // Reaching or passing endTime, or a window with no time left, copies the target
            // exactly, which also keeps the division below off a zero or negative span.
            if ( currentTime >= endTime || endTime <= lastTime )
            {
                _value = t._value;
                return;
            }

            // Covers the remaining gap in proportion to the elapsed share of the remaining time,
            // which keeps the motion linear: from 10 toward 20 with end 4, the step from 0 to 1
            // gives 12.5 and the step from 1 to 2 gives 12.5 + 7.5/3 = 15.
            _value += ( t._value - _value ) / ( endTime - lastTime ) * ( currentTime - lastTime );
        }
    }

    public class CheckUpValuePressure : CheckUpValue
    {
        private double _valueBeforeSlash;
        private double _valueAfterSlash;

        public CheckUpValuePressure( string raw, string name ) : base( name )
        {
            // Raw must hold numbers on both sides of a slash; otherwise the index or double.Parse
            // throws.
            var split = raw.Split('/');
            _valueBeforeSlash = double.Parse( split[ 0 ] );
            _valueAfterSlash = double.Parse( split[ 1 ] );
        }

        public override string ToString()
        {
            return $"{_valueBeforeSlash:0}/{_valueAfterSlash:0}";
        }

        public override void UpdateValue( CheckUpValue endValue, double lastTime, double currentTime, double endTime )
        {
            if ( !( endValue is CheckUpValuePressure t ) )
            {
                throw new Exception( $"CheckUpValueStandart.UpdateValue: endValue is not CheckUpValuePressure" );
            }

            if ( currentTime >= endTime || endTime <= lastTime )
            {
                _valueBeforeSlash = t._valueBeforeSlash;
                _valueAfterSlash = t._valueAfterSlash;
                return;
            }

            _valueBeforeSlash += ( t._valueBeforeSlash - _valueBeforeSlash ) / ( endTime - lastTime ) * ( currentTime - lastTime );
            _valueAfterSlash += ( t._valueAfterSlash - _valueAfterSlash ) / ( endTime - lastTime ) * ( currentTime - lastTime );
        }
    }
}
