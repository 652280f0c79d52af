/*
 * Runs a status machine over check-up values. The constructor takes the initial values from the
 * transition leaving "start", and Launch follows the unconditional transition out of "start". Each
 * finished transition chains into the next unconditional transition from its target status.
 * Interpolate transitions move the shared current values toward the target status's values over a
 * number of seconds, polling once per frame, while stop transitions switch status at once.
 * OnStatesUpdate lets outside state changes start a conditional transition, and any new transition
 * first cancels a running interpolation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Books;
using Cysharp.Threading.Tasks;
using Modules.Type3.Common;

namespace Modules.Type3.Statuses
{
    public class Process
    {
        private readonly List<StatusTransition> _transitions;
        private readonly Dictionary<string, StatusInstance> _statuses;
        /// <summary>
        /// Replaced on each interpolation; Stop cancels only the latest one.
        /// </summary>
        private CancellationTokenSource _cts;
        
        private StatusTransition _currentTransition;

        public string CurrentStatus { get; private set; }
        
        private readonly Dictionary<string, CheckUpValue> _currentValues;
        /// <summary>
        /// Every key in _currentValues must also be present here, or the per-frame update throws.
        /// </summary>
        private Dictionary<string, CheckUpValue> _targetValues;
        
        public Process(Dictionary<string, StatusInstance> statuses, List<StatusTransition> transitions)
        {
            CurrentStatus = null;
            _transitions = transitions;
            _statuses = statuses;
            var initTransition = transitions.FirstOrDefault( x => x.FromStatus == "start" );
            // Initial values come from the first transition leaving "start", conditional or not,
            // read from its from-status.
            _currentValues = GetCheckUpValuesFromTransition(initTransition, false);
        }
        
        public void Launch()
        {
            var t = _transitions.Find( t => t.FromStatus == "start" && t.Conditions == null );
            if ( t != null )
            {
                StartTransition( t );
            }
        }

        void StartTransition( StatusTransition transition )
        {
            Stop();
            _currentTransition = transition;

            // Any other type only records the transition, leaving status and values unchanged.
            switch ( transition.Type )
            {
                case "interpolate":
                    StartTransitionOfTypeInterpolate().Forget();
                    break;

                case "stop":
                    StartTransitionOfTypeStop();
                    break;
            }
        }

        async UniTaskVoid StartTransitionOfTypeInterpolate()
        {
            _cts = new CancellationTokenSource();
            _targetValues = GetCheckUpValuesFromTransition( _currentTransition, true );

            // Parameter is the duration in seconds; an unreadable value gives 0, so the first poll
            // snaps every value to its target and ends.
            double.TryParse( _currentTransition.Parameter, out double endTime );
            var startDate = DateTime.Now;
            double time = 0;
            // Each frame the predicate passes the previous and current elapsed seconds to every
            // value, then keeps waiting until the duration has passed; cancelling the token makes
            // the wait throw, so the status change below is skipped.
            await UniTask.WaitWhile( () =>
            {
                var newTime = ( DateTime.Now - startDate ).TotalSeconds;
                foreach ( var key in _currentValues.Keys )
                {
                    _currentValues[ key ].UpdateValue( _targetValues[key], time, newTime, endTime );
                }

                time = newTime;
                return time < endTime;
            }, cancellationToken: _cts.Token );
            // The status changes only when the interpolation completes, so until then
            // OnStatesUpdate still looks at transitions from the old status.
            CurrentStatus = _currentTransition.ToStatus;
            var nextTransition = _transitions.FirstOrDefault( t => t.FromStatus == CurrentStatus && t.Conditions == null );
            if ( nextTransition != null )
            {
                StartTransition( nextTransition );
            }
        }

        private void StartTransitionOfTypeStop()
        {
            CurrentStatus = _currentTransition.ToStatus;
            var t = _transitions.FirstOrDefault( t => t.FromStatus == CurrentStatus && t.Conditions == null );
            if ( t != null )
            {
                StartTransition( t );
            }
        }

        public void OnStatesUpdate( IReadOnlyDictionary<string, string> globalStates )
        {
            // Takes the first conditional transition out of the current status ("start" until the
            // first transition ends), in list order, whose conditions all hold.
            var transition = _transitions.Where( transition => transition.Conditions != null && transition.FromStatus == ( CurrentStatus ?? "start" ) ).FirstOrDefault( transition => transition.Conditions.All( c => ConditionMeet(c, globalStates) ) );
            if ( transition == null )
            {
                return;
            }
            
            // Conditions can stay true across many updates, and without this check the running
            // transition would be cancelled and restarted on each one.
            if ( transition == _currentTransition )
            {
                return;
            }

            StartTransition( transition );
        }

        /// <summary>
        /// Matches by substring on both sides: a condition whose id is "5" is met by a state keyed
        /// "15" whose value contains the condition's value.
        /// </summary>
        private static bool ConditionMeet(string condition, IReadOnlyDictionary<string, string> states)
        {
            var (id, value) = Util.Get2ValuesFromString( condition );
            return states.Any( x => x.Key.Contains( id ) && x.Value.Contains( value ) );
        }

        /// <summary>
        /// Returns the live dictionary, so callers see each frame's interpolated values without
        /// calling again.
        /// </summary>
        public Dictionary<string, CheckUpValue> GetCurrentValues()
        {
            return _currentValues;
        }
        
        public CheckUpValue GetCurrentValue( string key )
        {
            return _currentValues.GetValueOrDefault( key );
        }

        public void Stop()
        {
            _cts?.Cancel();
        }

        private Dictionary<string, CheckUpValue> GetCheckUpValuesFromTransition( StatusTransition transition, bool to )
        {
            var result = new Dictionary<string, CheckUpValue>();
            foreach ( var id in transition.IdValues )
            {
                // Each id must exist among the chosen status's check-ups, and each of those needs
                // at least one child whose name is the raw reading; a repeated id makes Add throw.
                var checkUpRef = _statuses[to ? transition.ToStatus : transition.FromStatus].CheckUpsById[id];
                var raw = checkUpRef.Children[ 0 ].Name;
                var name = checkUpRef.Name;
                result.Add( id, CheckUpValue.Create( raw, id, name ) );
            }

            return result;
        }
    }
}
