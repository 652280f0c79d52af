/*
 * Drives a pressure-sensing abdomen pad over a network link and turns each incoming 256-value
 * pressure frame into palpation, pain and sound feedback. Start wires _network's connect,
 * disconnect, matrix and NFC events to the handlers here, and Update drains the network queue once
 * per frame. Frames go first to _calibration until it reports calibrated. After that, each frame
 * updates per-organ pressures, checks them against the scenario's tenderness values to raise pain
 * and play scream clips, and is forwarded to listeners. Static tables map grid cells to organ
 * zones and remap display cells to sensor indices. Scream clips are downloaded or read from disk
 * by LoadAudio.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Core.Api.Files.Download;
using Core.Books;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Zenject;

namespace Core.Livepalp
{
    public class LivePalpController : MonoBehaviour
    {
        [Inject] private IMediaLoader _mediaLoader;
        [Inject] private IApiAccessProvider _apiAccessProvider;
        // The pad's default address; the LIVEPALP_URI player pref may name another.
        private const string WsUri = "ws://livepalp.local:8765";
        private const string WsUriPrefKey = "LIVEPALP_URI";
        private const int MatrixSize = 256;
        public const int GridRows = 16;
        public const int GridCols = 16;
        public const int GridCells = GridRows * GridCols;

        public event Action OnConnected;
        public event Action OnPalpationPerformed;
        public event Action<string> OnDisconnected;
        /// <summary>
        /// Subscribers receive the controller's own _latestMatrix buffer, which the next frame
        /// overwrites, so they must copy it to keep a frame.
        /// </summary>
        public event Action<int[]> OnMatrixUpdated;
        public event Action<string> OnPain;
        /// <summary>
        /// The flag is true when some organ with tenderness above 1 already has pressure at or
        /// above PainThreshold.
        /// </summary>
        public event Action<bool> OnFirstPalpationMovement;
        public event Action<string> OnStethoPoint;
        public event Action<string> OnEFastPoint;

        private readonly LivePalpNetwork _network = new();
        private readonly LivePalpCalibration _calibration = new();

        /// <summary>
        /// Keyed by organ name and rewritten every calibrated frame: each value is the highest
        /// baseline-corrected reading among that organ's mapped cells, never below 0.
        /// </summary>
        public readonly Dictionary<string, float> ZonePressure = new();

        private AudioSource _audioSource;
        /// <summary>
        /// Round-robin position into _screamAudioClips, reset to 0 whenever LoadAudio reloads the
        /// list.
        /// </summary>
        private int _screamClipIndex;

        /// <summary>
        /// Kept after use so that the retry button in the disconnect dialog can reconnect with the
        /// same callbacks.
        /// </summary>
        private Action _lastCallback;
        private Action _failCallback;
        /// <summary>
        /// While true, CheckPain returns at once; ClearPainCooldown clears it 1500 ms after each
        /// pain event.
        /// </summary>
        private bool _painCooldown;

        /// <summary>
        /// One value per index of TendernessZone and TendernessOrgan; a value of 1 or less means
        /// that organ never counts as painful.
        /// </summary>
        private readonly int[] _tenderness = { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };

        private bool _firstMovementFired;

        private readonly int[] _latestMatrix = new int[MatrixSize];

        private readonly List<AudioClip> _screamAudioClips = new();

        /// <summary>
        /// ZoneCells must stay declared before CellZone, because static initializers run in text
        /// order and BuildCellZoneIndex reads ZoneCells.
        /// </summary>
        private static readonly Dictionary<string, int[]> ZoneCells = BuildZoneMap();
        private static readonly string[] CellZone = BuildCellZoneIndex();

        private static readonly string[] TendernessZone =
        {
            "K", "H", "A", "N", "C", "B", "M", "E", "D", "G", "N", "R", "K", "F"
        };

        internal static readonly string[] TendernessOrgan =
        {
            "Gallbladder", "Liver", "Caecum", "UrinaryBladder", "SigmoidColon", "DescendingColon", "Appendix",
            "TransverseColon", "Spleen", "Pancreas", "RightOvaries", "LeftOvaries", "EnlargedLiver", "AscendingColon"
        };

        /// <summary>
        /// For each display cell, the sensor index to read, or -1 when the cell has no sensor.
        /// </summary>
        public static readonly int[] SRemap = BuildRemap();

        /// <summary>
        /// Compared with raw reading minus the cell's calibration baseline, not with the raw
        /// reading.
        /// </summary>
        public int PainThreshold => 250;
        public bool PalpationStarted { get; private set; }
        public bool AuscultationStarted { get; private set; }
        public bool IsConnected => _network.IsConnected;
        public bool IsInCase { get; set; }
        public ILivePalpModeProcessor Processor { get; private set; }
        public ILivePalpVisualizer Visualizer { get; private set; }

        public LivePalpReportController ReportController { get; set; }

        private void Awake()
        {
            // A visualizer on the same GameObject is attached here in Awake, so the SetMode call
            // in Start can already toggle its lattice.
            ILivePalpVisualizer lpVisualizer = GetComponent<ILivePalpVisualizer>();
            if (lpVisualizer != null)
                SetVisualizer(lpVisualizer);
        }

        private void Start()
        {
            // Created in Start, so a connection completing before Start would find
            // ReportController null in HandleConnected.
            ReportController = new LivePalpReportController(this);

            // SetPainSound and pain playback need this source, so they only work after Start has
            // run.
            _audioSource = gameObject.AddComponent<AudioSource>();

            SetMode(Mode.Learning);

            _network.OnConnected += HandleConnected;
            _network.OnDisconnected += HandleNetworkDisconnected;
            _network.OnMatrixData += ProcessMatrix;
            _network.OnNfcMessage += HandleNfcMessage;

            _calibration.OnComplete += () =>
            {
                Debug.Log("[LivePalpController] Calibration complete");
                Visualizer?.HideLoading();
            };
        }

        private void Update()
        {
            // Runs on Unity's main thread once per frame, and not at all while the component is
            // disabled.
            _network.DrainQueue();
        }

        private void OnDestroy()
        {
            _network.Disconnect();
        }

        public void SetVisualizer(ILivePalpVisualizer visualizer)
        {
            // The old visualizer is deactivated before the new one is activated; passing null
            // detaches without attaching anything.
            Visualizer?.Deactivate();
            Visualizer = visualizer;
            Visualizer?.Activate(this);
        }

        public void Connect(Action onSuccess = null, Action onFail = null)
        {
            // A second call while connected keeps the earlier callbacks and does not reconnect.
            if (_network.IsConnected) return;

            Visualizer?.Reset();
            Visualizer?.ShowLoading();

            _lastCallback = onSuccess;
            _failCallback = onFail;
            // The LIVEPALP_URI player pref overrides the default address when set.
            _network.Connect(PlayerPrefs.GetString(WsUriPrefKey, WsUri));
        }

        public void Disconnect() => _network.Disconnect();

        public void SendMotorCommand(int[] motors) => _network.Send(BuildMotorJson(motors));

        public void Calibrate() => _calibration.Reset();

        public static string GetZone(int cellIndex) => cellIndex < 0 || cellIndex >= MatrixSize ? null : CellZone[cellIndex];

        public float GetCellBaseline(int cellIndex) => _calibration.GetBaseline(cellIndex);

        public void ApplyScenario(int[] motors, int[] tenderness)
        {
            SendMotorCommand(motors);
            // Only the first 14 values are taken; a shorter array makes Array.Copy throw after the
            // motor command has already been sent.
            Array.Copy(tenderness, _tenderness, 14);
        }

        public void StartPalpation(Transform abdRoot, Vector3 localPos, Vector3 localRot)
        {
            // Palpation and auscultation are mutually exclusive, and neither can start without a
            // connection.
            if (!IsConnected) return;
            if (AuscultationStarted) StopAuscultation();

            // Re-arming this flag lets OnFirstPalpationMovement fire once again in the new
            // palpation session.
            _firstMovementFired = false;
            PalpationStarted = true;
            Visualizer?.StartPalpation(abdRoot, localPos, localRot);
        }

        public void StopPalpation()
        {
            Visualizer?.StopPalpation();
            PalpationStarted = false;
        }

        public void StartAuscultation()
        {
            if (!IsConnected) return;
            if (PalpationStarted) StopPalpation();

            AuscultationStarted = true;
        }

        public void StopAuscultation()
        {
            AuscultationStarted = false;
        }

        public void SetMode(Mode mode)
        {
            // A fresh processor is built on every call; any value other than Selfcheck or Exam
            // falls back to Learning.
            Processor = mode switch
            {
                Mode.Selfcheck => new SelfcheckModeProcessor(),
                Mode.Exam      => new ExamModeProcessor(),
                _              => new LearningModeProcessor()
            };
            Visualizer?.ToggleLattice(mode != Mode.Exam);
        }

        public void SetPainSound(AudioClip clip)
        {
            _audioSource.clip = clip;
        }

        // ── Network Events ────────────────────────────────────────────────────

        private void HandleConnected()
        {
            Debug.Log("[LivePalpController] Connected");
            // Order: listeners, loading UI, the caller's success callback, the third entry of the
            // scenario table pushed to the pad, then report setup.
            OnConnected?.Invoke();
            Visualizer?.HideLoading();
            _lastCallback?.Invoke();
            ApplyScenario(LivePalpScenarioSelector.All[2].Motors, LivePalpScenarioSelector.All[2].Tenderness);

            ReportController.Initialize();
        }

        private void HandleNetworkDisconnected(string networkReason)
        {
            // A null reason means a clean close, and listeners receive the string "1005" in its
            // place.
            OnDisconnected?.Invoke(networkReason ?? "1005");

            if (networkReason != null)
            {
                Debug.LogError("[LivePalpController] Disconnected with error: " + networkReason);

                // The first button retries: inside a case it reconnects without callbacks,
                // otherwise with the stored success and fail callbacks. The second button only
                // runs the fail callback.
                Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config(new WarningTextConfig(TextData.Get(778) + " " + networkReason, -1f), new WarningButtonConfig(TextData.Get(5), (UnityAction)(() =>
                {
                    if (IsInCase)
                    {
                        Connect();
                        return;
                    }

                    Connect(_lastCallback, _failCallback);
                })), new WarningButtonConfig(TextData.Get(10), (UnityAction)(() => { _failCallback?.Invoke(); }))));
            }
            else
            {
                Debug.Log("[LivePalpController] Disconnected cleanly");
            }

            // This cleanup runs for clean and failed disconnects alike, so both session flags are
            // cleared and the report is disposed.
            Visualizer?.HideLoading();
            Visualizer?.StopPalpation();
            ReportController.Dispose();
            PalpationStarted = false;
            AuscultationStarted = false;
        }

        private void HandleNfcMessage(string device, string point)
        {
            switch (device)
            {
                // Only the device "stetho" is told apart; any other device name, null included,
                // goes to OnEFastPoint.
                case "stetho":
                    OnStethoPoint?.Invoke(point);
                    break;
                default:
                    OnEFastPoint?.Invoke(point);
                    break;
            }
        }

        private void PalpationPerformed()
        {
            // _firstMovementFired is cleared only by StartPalpation, so the first-movement event
            // fires once per palpation session.
            if (!_firstMovementFired)
            {
                _firstMovementFired = true;

                bool painfulFirstMovement = IsFirstMovementPainful();
                if (painfulFirstMovement)
                {
                    Debug.Log("The first palpation is painful");
                }

                OnFirstPalpationMovement?.Invoke(painfulFirstMovement);
            }

            OnPalpationPerformed?.Invoke();
        }

        private bool IsFirstMovementPainful()
        {
            // Applies the same organ test as CheckPain but ignores the pain cooldown.
            for (int i = 0; i < 14; i++)
            {
                if (_tenderness[i] <= 1)
                    continue;

                if (ZonePressure.TryGetValue(TendernessOrgan[i], out float pressure) && pressure >= PainThreshold)
                    return true;
            }

            return false;
        }

        private void ProcessMatrix(int[] values)
        {
            // Array.Copy throws if the frame holds fewer than 256 values.
            Array.Copy(values, _latestMatrix, MatrixSize);

            // Uncalibrated frames only feed the baseline and are neither analysed nor forwarded to
            // OnMatrixUpdated.
            if (!_calibration.IsCalibrated)
            {
                _calibration.Accumulate(values);
                return;
            }

            // Zone pressures must be updated before CheckPain, which reads them.
            UpdateZonePressures(values);
            CheckPain();

            if (IsPressedAbovePainThreshold(values))
            {
                PalpationPerformed();
            }

            OnMatrixUpdated?.Invoke(_latestMatrix);
        }

        private bool IsPressedAbovePainThreshold(int[] values)
        {
            // Uses a strict greater-than, so a corrected reading of exactly 250 counts for pain in
            // CheckPain but does not count here as a palpation.
            for (int i = 0; i < MatrixSize; i++)
            {
                int s = SRemap[i];
                if (s >= 0 && values[s] - _calibration.GetBaseline(s) > PainThreshold)
                    return true;
            }

            return false;
        }

        private void UpdateZonePressures(int[] values)
        {
            foreach (KeyValuePair<string, int[]> kvp in ZoneCells)
            {
                float maxP = 0f;
                foreach (int raw in kvp.Value)
                {
                    // Zone cell numbers are display cells, so each one goes through SRemap before
                    // the frame is read; unmapped cells are skipped.
                    int s = SRemap[raw];
                    if (s < 0) continue;

                    float p = values[s] - _calibration.GetBaseline(s);
                    if (p > maxP) maxP = p;
                }

                // A zone whose cells are all unmapped, or all at or below baseline, gets 0.
                ZonePressure[kvp.Key] = maxP;
            }
        }

        private void CheckPain()
        {
            if (_painCooldown) return;

            int maxTend = 0;
            string painZone = null;

            // Picks the most tender organ among those pressed to at least PainThreshold; ties keep
            // the lower index. Example: Liver at 3 and Appendix at 5, both pressed to 300, gives
            // zone "M".
            for (int j = 0; j < 14; j++)
            {
                int tv = _tenderness[j];
                if (tv <= 1) continue;
                if (!ZonePressure.TryGetValue(TendernessOrgan[j], out float p) || p < PainThreshold) continue;

                if (tv > maxTend)
                {
                    maxTend = tv;
                    painZone = TendernessZone[j];
                }
            }

            if (painZone == null) return;

            _painCooldown = true;
            OnPain?.Invoke(painZone);
            PlayNextScreamClip();
            Debug.Log($"[LivePalpController] Pain detected in {painZone} zone");
            ClearPainCooldown().Forget();
        }

        private void PlayNextScreamClip()
        {
            if (_screamAudioClips.Count == 0)
            {
                // With no loaded clips, whatever clip the source already holds is played, such as
                // one set by SetPainSound.
                _audioSource.Play();
                return;
            }

            _audioSource.clip = _screamAudioClips[_screamClipIndex];
            _audioSource.Play();
            _screamClipIndex = (_screamClipIndex + 1) % _screamAudioClips.Count;
        }

        private async UniTaskVoid ClearPainCooldown()
        {
            // Pain events are limited to at most one per 1500 ms.
            await UniTask.Delay(1500);
            _painCooldown = false;
        }

        private static string BuildMotorJson(int[] motors)
        {
            var sb = new System.Text.StringBuilder();
            // Example: motors {1,0,2} gives {"type":"motors","data":[1,0,2]}.
            sb.Append("{\"type\":\"motors\",\"data\":[");
            for (int i = 0; i < motors.Length; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(motors[i]);
            }

            sb.Append("]}");
            Debug.Log($"[{nameof(LivePalpController)}] Sending motor command: {sb}");
            return sb.ToString();
        }

        private static int[] BuildRemap()
        {
            var remap = new int[MatrixSize];
            for (int i = 0; i < MatrixSize; i++)
            {
                // Each index is split into row and column, moved by rounded linear expressions,
                // and kept only when both results fall in 0..15. Example: i = 48 is row 3, column
                // 0, which gives rf = round(6.879) = 7 and cf = round(-0.155) = 0, so 112. For i =
                // 0, cf rounds to -2, so the result is -1.
                int r = i / GridCols, c = i % GridCols;
                int rf = (int)Math.Round(9.21 + -0.777 * r + 0.603 * c);
                int cf = (int)Math.Round(-2.03 + 0.625 * r + 0.667 * c);
                remap[i] = (rf >= 0 && rf <= 15 && cf >= 0 && cf <= 15) ? rf * GridCols + cf : -1;
            }

            return remap;
        }

        /// <summary>
        /// Cell numbers are display-grid indices from 0 to 255. UrinaryBladder and RightOvaries
        /// share one cell list, as do Gallbladder and EnlargedLiver, so each pair always reports
        /// equal pressure.
        /// </summary>
        private static Dictionary<string, int[]> BuildZoneMap() => new()
        {
            { "Gallbladder", new[] { 41, 56, 57, 58, 73 } },
            {
                "Liver", new[]
                {
                    3, 4, 5, 6, 7, 8, 18, 19, 20, 21, 22, 23, 24, 25, 34, 35, 36, 37, 38, 39, 40, 50, 51, 52, 53,
                    54, 55, 65, 66, 67, 68, 69, 70, 71, 72, 80, 81, 82, 84, 85, 87, 97
                }
            },
            { "Caecum", new[] { 161, 163, 164, 166, 178, 179, 180, 181, 182, 183, 195, 196, 197, 198, 212, 213, 214, 229, 230 } },
            { "UrinaryBladder", new[] { 232, 233, 248, 249 } },
            { "SigmoidColon", new[] { 170, 171, 172, 173, 174, 188, 189, 204, 219, 235 } },
            { "DescendingColon", new[] { 167, 168, 199, 215, 216, 231, 234, 250, 251 } },
            { "Appendix", new[] { 83, 99, 100, 115, 116, 131, 132, 148 } },
            {
                "TransverseColon", new[]
                {
                    86, 88, 89, 91, 101, 102, 103, 104, 105, 106, 119, 120, 121, 122, 134, 135, 136, 137, 138, 151,
                    152, 153, 154
                }
            },
            {
                "Spleen", new[]
                {
                    107, 108, 109, 110, 111, 123, 124, 125, 126, 127, 139, 140, 141, 142, 143, 155, 156, 157, 158,
                    159
                }
            },
            {
                "Pancreas", new[]
                {
                    9, 10, 11, 26, 27, 28, 29, 42, 43, 44, 59, 60, 61, 74, 75, 76, 77, 78, 79, 90, 92, 93, 94
                }
            },
            { "RightOvaries", new[] { 232, 233, 248, 249 } },
            { "LeftOvaries", new[] { 169, 184, 185, 186, 187, 200, 201, 202, 203, 217, 218 } },
            { "EnlargedLiver", new[] { 41, 56, 57, 58, 73 } },
            {
                "AscendingColon", new[]
                {
                    98, 113, 114, 117, 118, 129, 130, 133, 145, 146, 147, 149, 150, 162, 165
                }
            }
        };

        private static string[] BuildCellZoneIndex()
        {
            var idx = new string[MatrixSize];
            // When zones share a cell, the zone enumerated first keeps it, so GetZone reports one
            // name per cell. Cells in no zone stay null.
            foreach (KeyValuePair<string, int[]> kvp in ZoneCells)
            foreach (int raw in kvp.Value)
                if (raw < MatrixSize && idx[raw] == null)
                    idx[raw] = kvp.Key;
            return idx;
        }

        public async UniTask<Res> LoadAudio(
            int genderId,
            string languageCode,
            CancellationToken token,
            string localFolder = null)
        {
            string folderPath;

            // Without a local folder, the files are first brought up to date from the server; if
            // that fails, the previously loaded clips are kept.
            if (localFolder == null)
            {
                List<FileUpdateConfig> configs = GetFileUpdateConfigs(genderId, languageCode);
                Res res = await MediaBatchFileUpdater.UpdateFiles(_apiAccessProvider.GetApiAccess(), configs, null, null, token);
                if(res.IsErr(out Exception err))
                {
                    Debug.LogError($"[LivePalpController] Failed to update patient scream audios: {err}");
                    return Res.Err(err);
                }

                folderPath = DirectoryPath.LivePalpAudioLocalDir;
            }
            else
            {
                folderPath = localFolder;
            }

            // From here on the method returns Ok even if every clip fails, leaving the list empty
            // so pain falls back to the audio source's own clip.
            _screamAudioClips.Clear();
            _screamClipIndex = 0;
            
            for (int i = 1; i < 3; i++)
            {
                // Loads clips 1 and 2. Example: genderId 1 and "en" read 1/1_en.mp3 and 1/2_en.mp3
                // under the folder.
                string path = UnixPath.Combine(folderPath, genderId.ToString(), $"{i}_{languageCode}.mp3");
                if ((await LoadAudioClip(path, token)).IsOk(out AudioClip clip))
                {
                    _screamAudioClips.Add(clip);
                }
                else
                {
                    Debug.LogError($"[LivePalpController] Failed to load scream {path}");
                }
            }

            return Res.Ok();
        }

        private List<FileUpdateConfig> GetFileUpdateConfigs(int genderId, string languageCode)
        {
            var fileUpdateConfigs = new List<FileUpdateConfig>();
            
            for (int i = 1; i < 3; i++)
            {
                var remotePath = $"Resourses/LivePalp/PatientScream/{genderId}/{i}_{languageCode}.mp3";
                // The directory is joined by plain concatenation, so this path matches the one
                // LoadAudio reads only when LivePalpAudioLocalDir ends in a separator.
                var localPath = $"{DirectoryPath.LivePalpAudioLocalDir}{genderId}/{i}_{languageCode}.mp3";
                fileUpdateConfigs.Add(new FileUpdateConfig(remotePath, localPath));
            }
            
            return fileUpdateConfigs;
        }

        public async UniTask<Res<AudioClip>> LoadAudioClip(string path, CancellationToken token = default)
        {
            try
            {
                // The audio type is chosen by extension, ignoring case: .mp3 is MPEG, .ogg is Ogg
                // Vorbis, and anything else is read as WAV.
                AudioType type = path.ToLower().EndsWith(".mp3") ? AudioType.MPEG :
                    path.ToLower().EndsWith(".ogg") ? AudioType.OGGVORBIS : AudioType.WAV;
                var www = UnityWebRequestMultimedia.GetAudioClip("file://" + path, type);
                await www.SendWebRequest().ToUniTask(cancellationToken: token);
                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log($"[LivePalp] Loading AudioClip from {path} failed, while reading from disk.");
                    // The error string, the clip and any caught exception become the result
                    // through implicit conversion to Res<AudioClip>.
                    return www.error;
                }

                AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                if (clip == null)
                {
                    return $"[-] Loading AudioClip from {path} failed, while converting data.";
                }

                return clip;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown rather than returned, so callers that pass a token see
                // it as an exception.
                throw;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        // ── Enums ─────────────────────────────────────────────────────────────

        public enum Mode
        {
            Learning,
            Selfcheck,
            Exam,
        }
    }
}
