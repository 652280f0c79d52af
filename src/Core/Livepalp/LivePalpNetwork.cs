/*
 * Runs a websocket-sharp client to the sensor device and hands its traffic to the Unity main
 * thread. Socket callbacks arrive on other threads, so each one only queues an action under a
 * lock. DrainQueue, called each frame, runs those actions in arrival order, which raises
 * OnConnected, OnDisconnected, OnMatrixData and OnNfcMessage on the main thread. A text message is
 * parsed as JSON twice: first for its type, then for the matrix or NFC payload. Connect,
 * Disconnect and Send push the blocking socket calls onto the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using WebSocketSharp;

namespace Core.Livepalp
{
    /// <summary>
    /// Manages the WebSocket connection to the sensor device.
    /// Receives matrix data and NFC events; queues them for main-thread delivery.
    /// </summary>
    internal class LivePalpNetwork
    {
        /// <summary>
        /// Matrix messages with any other length are dropped in ParseMessage.
        /// </summary>
        const int MatrixSize = 256; // GridCells — 16 cols × 16 rows

        public event Action OnConnected;
        public event Action<string> OnDisconnected;
        public event Action<int[]> OnMatrixData;
        public event Action<string, string> OnNfcMessage;

        /// <summary>
        /// False right after Disconnect, since the socket field is cleared at once.
        /// </summary>
        public bool IsConnected => _ws?.IsAlive == true;

        readonly Queue<Action> _mainQueue = new();
        readonly object _queueLock = new();
        WebSocket _ws;

        public void Connect(string uri)
        {
            // Closing the previous socket can still queue its OnDisconnected, because its handlers
            // stay attached.
            _ws?.Close();
            _ws = new WebSocket(uri);

            _ws.OnOpen += (_, _) => Enqueue(() => OnConnected?.Invoke());

            _ws.OnMessage += (_, e) =>
            {
                if (e.IsText)
                {
                    var data = e.Data;
                    Enqueue(() => ParseMessage(data));
                }
            };

            _ws.OnError += (_, e) => Debug.LogError($"[LivePalpNetwork] Error: {e.Message}");

            // Close code 1005 means no status was given and is reported as a null reason;
            // otherwise the reason is passed on, or the code as text when the reason is null.
            _ws.OnClose += (_, e) =>
                Enqueue(() => OnDisconnected?.Invoke(e.Code == 1005 ? null : e.Reason ?? e.Code.ToString()));

            // The package's Async calls use delegate BeginInvoke, which .NET lacks: its blocking
            // calls run off the main thread instead.
            Task.Run(_ws.Connect);
        }

        public void Disconnect()
        {
            if (_ws != null) Task.Run(_ws.Close);
            _ws = null;
        }

        public void Send(string json)
        {
            // The socket is copied, so the queued send uses this socket even if Connect or
            // Disconnect later replaces the field.
            var ws = _ws;
            if (IsConnected)
                Task.Run(() => ws.Send(json));
        }

        /// <summary>Drain queued actions on the Unity main thread. Call from MonoBehaviour.Update().</summary>
        public void DrainQueue()
        {
            while (true)
            {
                Action action;
                lock (_queueLock)
                {
                    // Actions are dequeued under the lock but invoked outside it, so socket
                    // threads are not blocked and handlers can queue more work; actions queued
                    // during the drain run in the same call.
                    if (_mainQueue.Count == 0) break;
                    action = _mainQueue.Dequeue();
                }
                action.Invoke();
            }
        }

        void Enqueue(Action action)
        {
            lock (_queueLock)
                _mainQueue.Enqueue(action);
        }

        void ParseMessage(string json)
        {
            // JsonUtility only uses public fields — no [SerializeField] needed.
            var envelope = JsonUtility.FromJson<WsEnvelope>(json);
            if (envelope == null) return;

            if (envelope.type == "matrix")
            {
                var msg = JsonUtility.FromJson<MatrixMessage>(json);
                // Null or wrong-length data is ignored rather than raised.
                if (msg?.data != null && msg.data.Length == MatrixSize)
                    OnMatrixData?.Invoke(msg.data);
            }
            else if (envelope.type == "nfc")
            {
                var msg = JsonUtility.FromJson<NfcMessage>(json);
                if (msg != null)
                    OnNfcMessage?.Invoke(msg.device, msg.point);
            }
        }

        // ── JSON DTOs ────────────────────────────────────────────────────────────

        [Serializable] class WsEnvelope
        {
            public string type;
        }

        [Serializable] class MatrixMessage
        {
            public string type;
            public int[] data;
        }

        [Serializable] class NfcMessage
        {
            public string type;
            public string device;
            public string tagId;
            public string point;
        }
    }
}
