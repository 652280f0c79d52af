/*
 * Decides that the simulated patient has died and raises Died: on a death-state event, after five
 * minutes of simulation time with no UserAction call, or after five minutes in which heart rate
 * and the awrr value both read exactly zero. Reset must run before each session and picks learning
 * mode, in which Update skips the idle and zero checks while HandleEvent still reports death.
 */
using System;
using Pulse.CDM;
using UnityEngine;

namespace Core.Pulse.Wrap
{
    public class DeathWatcher : IEventHandler
    {
        public event Action Died;

        const int MAXIMUM_IDLE_TIME_MINUTES = 5;
        double _idleTime;
        double _zeroTime;
        double _lastSimTime;
        bool _died;
        bool _learning;

        /// <summary>
        /// Puts _lastSimTime back to zero, so the first Update afterwards counts its whole simTime
        /// as elapsed.
        /// </summary>
        public void Reset(bool learning)
        {
            _learning = learning;
            _died = false;
            _idleTime = 0.0;
            _zeroTime = 0.0;
            _lastSimTime = 0.0;
        }

        public void HandleEvent(SEEventChange change)
        {
            if (_died) return;
            if (change.Event != eEvent.StateDeath) return;
            Debug.Log("[DeathWatcher] State death");
            OnDied();
        }

        public void Update(double simTime, double heartRate, double awrr)
        {
            if (_learning) return;
            if (_died) return;
            
            var deltaTime = simTime - _lastSimTime;
            
            _idleTime += deltaTime;
            // Example: with updates every 2 s of simulation time and no user action, the total
            // passes 300 s on the 151st call.
            if (TimeSpan.FromSeconds(_idleTime) > TimeSpan.FromMinutes(MAXIMUM_IDLE_TIME_MINUTES))
            {
                Debug.Log("[DeathWatcher] IDLE death");
                OnDied();
            }

            if (heartRate == 0.0 && awrr == 0.0)
            {
                _zeroTime += deltaTime;
            }
            else
            {
                _zeroTime = 0.0;
            }

            if (TimeSpan.FromSeconds(_zeroTime) > TimeSpan.FromMinutes(MAXIMUM_IDLE_TIME_MINUTES))
            {
                Debug.Log("[DeathWatcher] Zero death");
                OnDied();
            }

            _lastSimTime = simTime;
        }

        public void UserAction()
        {
            _idleTime = 0.0;
        }

        void OnDied()
        {
            if (_died) return;
            Died?.Invoke();
            _died = true;
        }
    }
}
