/*
 * Connects to the manikin through the injected link, reading the device name, service and scan
 * time from ConfigManager. ActivateBraydenMonitor runs the recording loop: StartCycle installs a
 * fresh _currentCycle, and OnMessage parses each manikin reading into it and updates the shared
 * MonitorData. When a cycle is complete, OnMessage hands it over through CycleCompleted. While
 * _currentCycle is null, readings are dropped, so StartCycle must come before readings count.
 * CaptureCycleScreens turns the recorded cycles into per-cycle visualizers and renders each one to
 * a PNG file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Core.Bluetooth.CodeBase.BleModules.BluetoothCommands;
using Core.Bluetooth.CodeBase.Managers;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Breath.Inhalation;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Compression;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Cycle;
using Core.Bluetooth.CodeBase.Models.MainDataModels;
using Core.Bluetooth.CodeBase.Models.MonitorDataModels;
using Core.Bluetooth.CodeBase.Models.Report.Visualizers;
using Core.Bluetooth.Common;
using Core.Books;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using Zenject;

namespace Core.Bluetooth.CodeBase.BleModules
{
    /// <summary>
    /// Talks to the CPR manikin through the platform's Bluetooth link. The manikin reports each
    /// compression as "C:depth;frequency;decompression" and each breath as "B:volume;duration";
    /// they are collected into cycles of the required length.
    /// </summary>
    public class BleController : MonoBehaviour, IBleController
    {
        /// <summary>
        /// Shown only during a monitor run; Awake hides it.
        /// </summary>
        [SerializeField] private GameObject monitorRoot;
        [SerializeField] private Transform captureRoot;
        [SerializeField] private Camera captureCamera;
        [SerializeField] private BraydenCycleVisualizer cycleVisualizerPrefab;

        [Inject] private IBluetoothCommandsController _commands;
        [Inject] private IBrydenSettingsProvider _settingsProvider;

        /// <summary>
        /// Visualizers made by CaptureCycleScreens; they are destroyed on the next capture or by
        /// ResetData.
        /// </summary>
        private readonly List<BraydenCycleVisualizer> _capturedScreens = new List<BraydenCycleVisualizer>();
        /// <summary>
        /// One instance is reused for every update, so listeners always receive the same object,
        /// which keeps changing after they get it.
        /// </summary>
        private readonly MonitorData _monitorData = new MonitorData();
        /// <summary>
        /// Non-null while a monitor run is active; IsMonitorActive and the ownership check in
        /// ActivateBraydenMonitor's finally both read it.
        /// </summary>
        private CancellationTokenSource _monitorCts;
        /// <summary>
        /// The cycle receiving readings; it is null between cycles and outside a run.
        /// </summary>
        private BraydenCycle _currentCycle;
        /// <summary>
        /// Blocks a second ConnectAsync while one is awaiting.
        /// </summary>
        private bool _connecting;

        public SettingsManager SettingsManager { get; private set; }
        public bool IsConnected => _commands != null && _commands.State == BleConnectionState.Connected;
        public bool IsMonitorActive => _monitorCts != null;
        public event Action<MonitorData> OnMonitorDataChanged;

        /// <summary>
        /// Raised by OnMessage when a cycle meets both quotas; a monitor run subscribes to it only
        /// for its own length.
        /// </summary>
        private event Action<BraydenCycle> CycleCompleted;

        private void Awake()
        {
            // Later code reads ConfigManager and CycleManager from this object.
            SettingsManager = new SettingsManager(_settingsProvider);
            monitorRoot.SetActive(false);
        }

        private void Start()
        {
            if (_commands != null) _commands.OnMessageReceived += OnMessage;
        }

        private void OnDestroy()
        {
            DeactivateBraydenMonitor();
            if (_commands != null) _commands.OnMessageReceived -= OnMessage;
        }

        public void Initialize(Action onReady)
        {
            // Already connected: onReady runs at once and no scan starts.
            if (IsConnected)
            {
                onReady?.Invoke();
                return;
            }

            ConnectAsync(onReady).Forget();
        }

        private async UniTaskVoid ConnectAsync(Action onReady)
        {
            // A call made during a connect returns without ever running its onReady.
            if (_connecting || _commands == null) return;
            _connecting = true;
            try
            {
                var config = SettingsManager.ConfigManager;
                var deviceName = config.GetScanParameterValue("FilterName") ?? string.Empty;
                // ScanTime is parsed with invariant culture, so "7.5" gives 7.5 s; a missing or
                // unparsable value gives 5 s.
                var scanSeconds = float.TryParse(config.GetScanParameterValue("ScanTime"), NumberStyles.Float,
                    CultureInfo.InvariantCulture, out var seconds) ? seconds : 5f;

                // The timeout is at least 1 s, so a ScanTime of 0.2 still allows 1 s. If the link
                // is cancelled by it, the OperationCanceledException reaches the catch below.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(Mathf.Max(1f, scanSeconds)));
                var res = await _commands.Connect(deviceName, config.GetScanParameterValue("ServiceUuid"), cts.Token);
                // On failure the not-connected warning is shown and onReady does not run.
                if (res.IsErr(out var error))
                {
                    Debug.LogWarning($"[{nameof(BleController)}] Manikin not connected: {error.Message}");
                    // TextData supplies the localized text; the English sentence is used when it
                    // is empty.
                    Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(
                        Fallback(TextData.Get("MannequinNotConnected"), "The manikin could not be connected.")));
                    return;
                }

                onReady?.Invoke();
            }
            catch (OperationCanceledException)
            {
                Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(
                    Fallback(TextData.Get("MannequinNotFound"), "No manikin was found nearby.")));
            }
            finally
            {
                // Cleared on every exit path so that a later Initialize can try again.
                _connecting = false;
            }
        }

        public void ResetData()
        {
            // With no current cycle, OnMessage ignores readings until the next StartCycle.
            _currentCycle = null;
            foreach (var screen in _capturedScreens.Where(s => s != null)) Destroy(screen.gameObject);
            _capturedScreens.Clear();
        }

        public async UniTask SetMannequinState(MannequinState state)
        {
            // Without a connection the state change is skipped without a warning.
            if (!IsConnected) return;
            var res = await _commands.Send($"STATE:{state}");
            if (res.IsErr(out var error)) Debug.LogWarning($"[{nameof(BleController)}] State {state} not set: {error.Message}");
        }

        public async UniTask ActivateBraydenMonitor(int cyclesCount, Action onFinished, Action<List<BraydenCycle>> onCyclesRecorded)
        {
            // Cancels any earlier run first. That run's finally then finds _monitorCts no longer
            // its own, so it leaves monitorRoot alone.
            DeactivateBraydenMonitor();
            var cts = new CancellationTokenSource();
            _monitorCts = cts;
            // A count of 0 or less records one cycle.
            var total = Mathf.Max(1, cyclesCount);
            var done = 0;
            // The event queues finished cycles and the loop drains them, so a cycle completed
            // before the loop starts waiting is kept.
            var finishedCycles = new Queue<BraydenCycle>();
            void OnCycle(BraydenCycle cycle) => finishedCycles.Enqueue(cycle);

            CycleCompleted += OnCycle;
            monitorRoot.SetActive(true);
            // Readings that arrive before StartCycle below are dropped, because _currentCycle is
            // still null.
            await SetMannequinState(MannequinState.Compressions);
            StartCycle(0, total);
            try
            {
                while (done < total)
                {
                    // Checked every frame until a cycle is queued; DeactivateBraydenMonitor
                    // cancels the token, which throws out of the loop.
                    await UniTask.WaitUntil(() => finishedCycles.Count > 0, cancellationToken: cts.Token);
                    var cycle = finishedCycles.Dequeue();
                    done++;
                    // Each cycle is reported on its own, in a one-element list.
                    onCyclesRecorded?.Invoke(new List<BraydenCycle> { cycle });
                    // For 3 cycles: StartCycle(0) runs before the loop, StartCycle(1) and
                    // StartCycle(2) after the first two cycles; after the third, done equals total
                    // and the loop ends.
                    if (done < total) StartCycle(done, total);
                }

                _currentCycle = null;
                await SetMannequinState(MannequinState.Idle);
                onFinished?.Invoke();
            }
            catch (OperationCanceledException)
            {
                // Deactivated: the scenario goes on without the rest of the cycles.
            }
            finally
            {
                CycleCompleted -= OnCycle;
                // Only the run that still owns _monitorCts clears it and hides the monitor; a
                // newer run's token and view are left in place.
                if (_monitorCts == cts)
                {
                    _monitorCts = null;
                    monitorRoot.SetActive(false);
                }

                cts.Dispose();
            }
        }

        public void DeactivateBraydenMonitor()
        {
            if (_monitorCts == null) return;
            // Cancelling ends the pending WaitUntil in the running loop.
            _monitorCts.Cancel();
            _monitorCts = null;
            // Readings arriving after deactivation are dropped.
            _currentCycle = null;
            monitorRoot.SetActive(false);
        }

        public async UniTask CaptureCycleScreens(List<BraydenCycle> cycles)
        {
            // Pictures from an earlier capture are removed first; a null list leaves none.
            foreach (var screen in _capturedScreens.Where(s => s != null)) Destroy(screen.gameObject);
            _capturedScreens.Clear();
            if (cycles == null) return;

            for (var i = 0; i < cycles.Count; i++)
            {
                // One result model per CycleResultType value, in enum order.
                var models = Enum.GetValues(typeof(CycleResultType)).Cast<CycleResultType>()
                    .Select(type => SettingsManager.CycleManager.CalculateCycleResults(type, cycles[i])).ToList();
                var visualizer = Instantiate(cycleVisualizerPrefab, captureRoot);
                visualizer.Setup(i, models, true);
                _capturedScreens.Add(visualizer);
            }

            // Each cycle's block is rendered alone and saved where the report reads it by cycle index.
            foreach (var screen in _capturedScreens) screen.gameObject.SetActive(false);
            // Shown one at a time, so each PNG holds a single cycle's block.
            foreach (var screen in _capturedScreens)
            {
                screen.gameObject.SetActive(true);
                var png = await CapturePng();
                screen.gameObject.SetActive(false);
                // A failed write is logged, and the remaining cycles are still saved.
                var res = await MightyFileHandler.WriteBytesFileAsync(DirectoryPath.GetBraydenCycleVisualizerPathByIndex(screen.Index), png);
                if (res.IsErr(out var error)) Debug.LogError($"[{nameof(BleController)}] Cycle {screen.Index} picture not saved: {error.Message}");
            }
        }

        private async UniTask<byte[]> CapturePng()
        {
            // Every picture is 1024×768, with a 24-bit depth buffer.
            var target = new RenderTexture(1024, 768, 24);
            captureCamera.targetTexture = target;
            // The camera renders into the target by the end of the frame.
            await UniTask.WaitForEndOfFrame(this);
            // The active render texture is swapped because ReadPixels copies from
            // RenderTexture.active; the previous one is restored after reading.
            var previous = RenderTexture.active;
            RenderTexture.active = target;
            var texture = new Texture2D(target.width, target.height, TextureFormat.RGBA32, false);
            texture.ReadPixels(new Rect(0, 0, target.width, target.height), 0, 0);
            texture.Apply();
            RenderTexture.active = previous;
            captureCamera.targetTexture = null;
            var png = texture.EncodeToPNG();
            // The render texture and the Texture2D are freed here; only the PNG bytes outlive the
            // call.
            target.Release();
            Destroy(target);
            Destroy(texture);
            return png;
        }

        private void StartCycle(int index, int total)
        {
            // A fresh cycle with the required counts from the config; the MonitorData counters
            // restart at zero for it.
            _currentCycle = SettingsManager.CycleManager.CreateCycle();
            _monitorData.CycleIndex = index;
            _monitorData.CyclesCount = total;
            _monitorData.CompressionsDone = 0;
            _monitorData.BreathsDone = 0;
            _monitorData.RequiredCompressions = _currentCycle.RequiredCompressionsCount;
            _monitorData.RequiredBreaths = _currentCycle.RequiredVentilationsCount;
            OnMonitorDataChanged?.Invoke(_monitorData);
        }

        private void OnMessage(string message)
        {
            // Accepted messages are one letter, a colon, then at least one character, e.g.
            // "C:52;110;1". Shorter ones, and any reading outside a cycle, are dropped.
            if (_currentCycle == null || string.IsNullOrEmpty(message) || message.Length < 3 || message[1] != ':') return;

            // "C:52;110;1" gives [52, 110, 1]; a field that is not a number becomes NaN.
            var values = message.Substring(2).Split(';')
                .Select(v => float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : float.NaN)
                .ToArray();
            // One bad field drops the whole message, so "C:52;x;1" adds nothing.
            if (values.Any(float.IsNaN)) return;

            var config = SettingsManager.ConfigManager;
            // The letter is case-insensitive. Extra fields are ignored, and too few fields fall
            // through to default, which drops the message.
            switch (char.ToUpperInvariant(message[0]))
            {
                case 'C' when values.Length >= 3:
                    _currentCycle.AddCompression(new CompressionModel(values[0], values[1], values[2], config));
                    _monitorData.CompressionsDone = _currentCycle.FullCompressionModels.Count;
                    _monitorData.LastDepth = values[0];
                    _monitorData.LastFrequency = values[1];
                    // Once the compression quota is met, the manikin is told to switch to
                    // ventilations without waiting for the send.
                    if (_currentCycle.IsCompressionsDone) SetMannequinState(MannequinState.Ventilations).Forget();
                    break;
                case 'B' when values.Length >= 2:
                    _currentCycle.AddBreath(new InhalationModel(values[0], values[1], config));
                    _monitorData.BreathsDone = _currentCycle.FullBreatheModels.Count;
                    _monitorData.LastVolume = values[0];
                    break;
                default:
                    return;
            }

            OnMonitorDataChanged?.Invoke(_monitorData);
            // Completion needs both quotas. The cycle is detached before the event is raised, so
            // readings are dropped until the next StartCycle.
            if (_currentCycle.IsCompressionsDone && _currentCycle.IsVentilationsDone)
            {
                var cycle = _currentCycle;
                _currentCycle = null;
                CycleCompleted?.Invoke(cycle);
                // The manikin is switched back to compressions only while a run is still active.
                if (IsMonitorActive) SetMannequinState(MannequinState.Compressions).Forget();
            }
        }

        /// <summary>
        /// A null or empty text is replaced by the given English default.
        /// </summary>
        private static string Fallback(string text, string fallback) => string.IsNullOrEmpty(text) ? fallback : text;
    }
}
