/*
 * MultiplayerModeSignal dispatches a readonly Config struct. It says whether multiplayer is on and
 * whether it uses LAN, and it holds a join code and a disconnect callback.
 * PlayersListUpdatedSignal sends a list of uint values.
 */
using System;
using System.Collections.Generic;
using Supyrb;

namespace Core.Signals
{
    public class MultiplayerModeSignal : Signal<MultiplayerModeSignal.Config>
    {
        public struct Config
        {
            public readonly bool IsEnabled;
            public readonly bool IsLan;
            public readonly long JoinCode;
            public readonly Action Disconnect;

            /// <summary>
            /// Only isEnabled is required, so new Config(false) yields LAN off, join code 0 and a
            /// null Disconnect.
            /// </summary>
            public Config(
                bool isEnabled,
                bool isLan = false,
                long joinCode = 0,
                Action disconnect = null
            )
            {
                IsEnabled = isEnabled;
                IsLan = isLan;
                JoinCode = joinCode;
                Disconnect = disconnect;
            }
        }
    }

    public class PlayersListUpdatedSignal : Signal<List<uint>> { }
}
