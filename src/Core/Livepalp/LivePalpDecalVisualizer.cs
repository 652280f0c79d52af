/*
 * Paints a grid of UI cell images that a decal projector shows on an abdomen model, driven by
 * pressure frames from LivePalpController. Activate subscribes Refresh and OnPainReceived. On each
 * frame Refresh turns raw sensor values into excess over baseline, keeps per-cell peaks and flash
 * history in _cellState, fills _pixels and pushes them to the images through ApplyCellColors. The
 * Show, Highlight and Paint methods also write _pixels, so their colours last only until the next
 * Refresh replaces the whole buffer. StartPalpation places the projector through a pivot parented
 * to the model, and Update copies the pivot pose onto the projector every frame.
 * CaptureHistoryScreenshotAsync freezes live painting, renders the peak-history view to a PNG and
 * then restores resting colours.
 */
using Core.Common;
using Cysharp.Threading.Tasks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Livepalp
{
    /// <summary>
    /// Decal-projector visualizer.
    /// Cells are UI images in a 16×16 grid shown through the decal.
    /// Pressure excess above the pain threshold drives the cell color, and cells of a flashed zone show a cross.
    /// Zone cells get a tinted resting color (toggled by showZones).
    /// </summary>
    public class LivePalpDecalVisualizer : MonoBehaviour, ILivePalpVisualizer
    {
        /// <summary>
        /// Upper end of the excess range mapped onto the heat gradient; the report controller reads
        /// it to scale its own grading.
        /// </summary>
        public float MaxExcess => maxExcess;

        /// <summary>
        /// Maps a document cell index (row × column count + column) to the sensor matrix index; a
        /// negative entry marks a cell with no sensor, which Refresh gives zero excess and
        /// PaintResting paints NoDataBg.
        /// </summary>
        private static int[] SRemap => LivePalpController.SRemap;

        [Header("Decal")]
        [SerializeField] internal Transform decalProjector;
        /// <summary>
        /// Excess above PainThreshold is divided by this value and clamped to 0..1 for the
        /// gradient: with a threshold of 100 and the default 300, a peak of 250 gives (250 − 100) /
        /// 300 = 0.5.
        /// </summary>
        [SerializeField] float maxExcess = 300f;
        /// <summary>
        /// When false, zone cells rest on DarkBg like any other cell, and the Processor is told
        /// they are not zone cells.
        /// </summary>
        [SerializeField] bool showZones = true;
        /// <summary>
        /// Alpha of the dark base before ZoneRestingColor blends in 10% of the zone colour, so an
        /// opacity of 0 still yields an alpha of 0.1 for the opaque zone colours.
        /// </summary>
        [Range(0f, 1f)][SerializeField] float colorOpacity = 1f;
        [Header("Camera")]
        [SerializeField] Camera cam;

        [Header("Loading")]
        [SerializeField] GameObject loadingRoot;
        [SerializeField] GameObject loading;
        [SerializeField] Image loadingImage;
        [SerializeField] Button closeLoading;
        [SerializeField] Sprite[] loadingAnimSprites;

        [Header("Palpation visualization")]
        [SerializeField] RectTransform gridContainer;
        [SerializeField] GameObject lattice;
        [SerializeField] GameObject cellPrefab;

        /// <summary>
        /// The four arrays below are indexed by document cell, with row 0 at the top of the grid;
        /// image and cross entries can stay null, so every loop checks them.
        /// </summary>
        readonly Image[] _cellImages = new Image[LivePalpController.GridCells];
        readonly GameObject[] _cellCrosses = new GameObject[LivePalpController.GridCells];
        /// <summary>
        /// Only Reset clears this, so peaks and flash history survive Clear and the Show methods.
        /// </summary>
        readonly CellRenderState[] _cellState = new CellRenderState[LivePalpController.GridCells];
        /// <summary>
        /// Working colour buffer; nothing reaches the screen until ApplyCellColors copies it to the
        /// images.
        /// </summary>
        readonly Color[] _pixels = new Color[LivePalpController.GridCells];
        // Per-zone peaks, reset at start of each Refresh.
        float[] _zoneMaxExcess;

        LivePalpController _controller;
        Transform _decalPivot;
        Texture2D _currentScreenshot;
        CancellationTokenSource _animCts;
        string _flashZoneLetter; // null when no zone is flashing
        bool _isFlashing;        // true from OnPain until the animation completes
        bool _capturingScreenshot; // true while the headless history-screenshot pass runs; suppresses zone overlay updates
        /// <summary>
        /// Current frame of the loading animation; StartLoadingAnim seeds it at random and the loop
        /// wraps it to 0 past the last sprite.
        /// </summary>
        int _spriteIndex = 0;

        /// <summary>
        /// Each zone lists its document cells; BuildCellZoneIndex walks the zones in this order, so
        /// a cell listed in two zones ends up in the later one.
        /// </summary>
        static readonly ZoneEntry[] SZones = {
            new("H", "#00FFFF", new[]{3,4,5,6,7,8,18,19,20,21,22,23,24,25,34,35,36,37,38,39,40,50,51,52,53,54,55,65,66,67,68,69,70,71,72,80,81,82,84,85,87,97}),
            new("D", "#7cb9e8", new[]{107,108,109,110,111,123,124,125,126,127,139,140,141,142,143,155,156,157,158,159}),
            new("G", "#a8e8a8", new[]{9,10,11,26,27,28,29,42,43,44,59,60,61,74,75,76,77,78,79,90,92,93,94}),
            new("E", "#e8e87c", new[]{86,88,89,91,101,102,103,104,105,106,119,120,121,122,134,135,136,137,138,151,152,153,154}),
            new("B", "#c8a8e8", new[]{167,168,199,215,216,231,234,250,251}),
            new("F", "#e8c8a8", new[]{98,113,114,117,118,129,130,133,145,146,147,149,150,162,165}),
            new("A", "#a8e8e8", new[]{161,163,164,166,178,179,180,181,182,183,195,196,197,198,212,213,214,229,230}),
            new("C", "#e8a8c8", new[]{170,171,172,173,174,188,189,204,219,235}),
            new("K", "#f0e040", new[]{41,56,57,58,73}),
            new("M", "#ff8080", new[]{83,99,100,115,116,131,132,148}),
            new("R", "#ffb0e0", new[]{169,184,185,186,187,200,201,202,203,217,218}),
            new("N", "#80c0ff", new[]{232,233,248,249}),
        };

        // Inverse lookup built from SZones once at class init
        static readonly int[] SCellZone = BuildCellZoneIndex();

        /// <summary>Maps each document cell (0..255) to its zone index, or -1 if not assigned.</summary>
        static int[] BuildCellZoneIndex()
        {
            // Every cell starts unassigned (−1), so cells missing from all zones are skipped by
            // the zone lookups.
            var index = new int[LivePalpController.GridCells];
            for (int i = 0; i < LivePalpController.GridCells; i++) index[i] = -1;
            // Later zones overwrite earlier ones for a shared cell, and indices at or past
            // GridCells are skipped.
            for (int i = 0; i < SZones.Length; i++)
                foreach (var doc in SZones[i].Cells)
                    if (doc < LivePalpController.GridCells) index[doc] = i;
            return index;
        }

        readonly struct ZoneEntry
        {
            public readonly string Code;
            public readonly Color BaseColor;
            public readonly int[] Cells;

            public ZoneEntry(string code, string hex, int[] cells)
            {
                Code = code;
                // The hex strings carry no alpha, so each base colour parses as opaque.
                ColorUtility.TryParseHtmlString(hex, out BaseColor);
                Cells = cells;
            }
        }

        /// <summary>
        /// Excess is overwritten each frame and goes negative when a reading is under baseline,
        /// while PeakExcess starts at 0 and only rises, and WasFlashed latches true once the cell's
        /// zone flashes.
        /// </summary>
        struct CellRenderState
        {
            public bool WasFlashed;
            public float Excess;
            public float PeakExcess;
        }

        // ── ILivePalpVisualizer ──────────────────────────────────────────────

        void Awake()
        {
            // Hides the loading overlay first, then builds the cell images so the first
            // ApplyCellColors has targets to colour.
            HideLoading();
            _zoneMaxExcess = new float[SZones.Length];
            BuildGrid();
            PaintResting();
            ApplyCellColors();
        }

        void Update()
        {
            // The projector is not parented to the model; copying the pivot's world pose every
            // frame keeps the decal fixed on the abdomen as it moves.
            if (_decalPivot && decalProjector)
                decalProjector.SetPositionAndRotation(_decalPivot.position, _decalPivot.rotation);
        }

        void OnDestroy()
        {
            if (_currentScreenshot) Destroy(_currentScreenshot);
        }

        public void Activate(LivePalpController controller)
        {
            // Each call adds one more subscription of both handlers, so pair it with Deactivate
            // before activating again; the projector stays hidden until StartPalpation.
            _controller = controller;
            controller.OnMatrixUpdated += Refresh;
            controller.OnPain += OnPainReceived;

            if (decalProjector) decalProjector.gameObject.SetActive(false);
        }

        public void Deactivate()
        {
            if (_controller != null)
            {
                _controller.OnMatrixUpdated -= Refresh;
                _controller.OnPain -= OnPainReceived;
            }
            // Also stops the loading animation loop if it is running.
            _animCts?.Cancel();

            if (decalProjector) decalProjector.gameObject.SetActive(false);
            // Moves the pivot back under this object so it is not destroyed along with the model
            // it was attached to; SetDecalPivot reuses it later.
            if (_decalPivot) _decalPivot.SetParent(transform);
            _controller = null;
        }

        public void ShowLoading()
        {
            loadingRoot.SetActive(true);
            loading.SetActive(true);
            StartLoadingAnim();
        }
        public void HideLoading()
        {
            // Cancelling ends the sprite loop in StartLoadingAnimAsync at its next delay.
            _animCts?.Cancel();

            loadingRoot.SetActive(false);
            loading.SetActive(false);
        }

        public void Reset()
        {
            // Unlike Clear, this wipes peaks and flash history, so the next Refresh and any
            // screenshot start from an empty history; crosses are hidden here because PaintResting
            // does not touch them.
            Array.Clear(_cellState, 0, LivePalpController.GridCells);
            for (int i = 0; i < LivePalpController.GridCells; i++)
                if (_cellCrosses[i]) _cellCrosses[i].SetActive(false);
            PaintResting();
            ApplyCellColors();
        }

        public void Clear()
        {
            // Keeps _cellState intact; the next Refresh repaints colours and crosses from that
            // state.
            PaintResting();
            ApplyCellColors();
            SetCrossesVisible(false);
        }

        public void ShowAll(List<Vector2Int> zones, Color color)
        {
            // Every given cell takes the colour and every other cell goes back to rest.
            PaintResting();
            PaintCells(zones, color);
            ApplyCellColors();
        }

        /// <summary>
        /// Wraps the single position in a list for ShowMany, so it paints over the current colours
        /// instead of resetting the other cells.
        /// </summary>
        public void ShowZone(Vector2Int zone, Color color) => ShowMany(new List<Vector2Int> { zone }, color);

        public void ShowMany(List<Vector2Int> zones, Color color)
        {
            // Colours the given cells on top of what is shown.
            PaintCells(zones, color);
            ApplyCellColors();
        }

        public void HighlightMany(List<Vector2Int> zones, Color color)
        {
            // Blends the colour into the given cells, so the zone underneath stays readable.
            foreach (var i in CellIndices(zones))
                _pixels[i] = Color.Lerp(_pixels[i], color, 0.5f);
            // Color.Lerp blends all four channels, so a resting cell highlighted in red becomes
            // the midpoint of the two colours, alpha included.
            ApplyCellColors();
        }

        public void SetCrossesVisible(bool visible)
        {
            for (int i = 0; i < LivePalpController.GridCells; i++)
                if (_cellCrosses[i]) _cellCrosses[i].SetActive(visible);
        }

        void PaintCells(List<Vector2Int> zones, Color color)
        {
            foreach (var i in CellIndices(zones))
                _pixels[i] = color;
        }

        /// <summary>Grid positions are (column, row); positions outside the grid are skipped.</summary>
        static IEnumerable<int> CellIndices(List<Vector2Int> zones)
        {
            // A null list yields nothing. On the 16-column grid, position (3, 2) maps to 2 × 16 +
            // 3 = 35, while (16, 0) or (−1, 4) are dropped.
            if (zones == null) yield break;
            foreach (var z in zones)
                if (z.x >= 0 && z.x < LivePalpController.GridCols && z.y >= 0 && z.y < LivePalpController.GridRows)
                    yield return z.y * LivePalpController.GridCols + z.x;
        }

        public void ToggleLattice(bool value)
        {
            lattice.SetActive(value);
        }

        public void StartPalpation(Transform abdRoot, Vector3 localPos, Vector3 localRot)
        {
            // Places the pivot before showing the projector, so the next Update puts the decal at
            // the new model pose.
            SetDecalPivot(abdRoot, localPos, localRot);
            decalProjector.gameObject.SetActive(true);
        }

        public void StopPalpation()
        {
            decalProjector.gameObject.SetActive(false);
        }

        // ── Screenshot ───────────────────────────────────────────────────────

        public async UniTask<string> CaptureHistoryScreenshotAsync()
        {
            // The flag stops Refresh from repainting colours and crosses, while it keeps updating
            // Excess and PeakExcess, so the history painted here stays on the cells until the
            // capture ends.
            _capturingScreenshot = true;
            PaintHistoryColors();
            ApplyCellColors();
            ApplyHistoryCrosses(); // show crosses only on cells that were pressed at least once

            // Off-screen 1024×1024 target with a 24-bit depth buffer; the camera renders into it
            // instead of to the screen.
            var currentRT = new RenderTexture(1024, 1024, 24);
            // Explicitly show the decal before capture.
            decalProjector.gameObject.SetActive(true);

            cam.targetTexture = currentRT;
            cam.gameObject.SetActive(true);
            // Waits until the frame has been rendered, so the render texture holds the decal with
            // the history colours.
            await UniTask.WaitForEndOfFrame(this);

            // ReadPixels copies from RenderTexture.active, so the target is made active for the
            // read and the previous one is restored afterwards.
            var currentActiveRT = RenderTexture.active;
            RenderTexture.active = currentRT;
            var screenshot = new Texture2D(currentRT.width, currentRT.height, TextureFormat.RGBA32, false);
            screenshot.ReadPixels(new Rect(0, 0, currentRT.width, currentRT.height), 0, 0);
            screenshot.Apply();
            RenderTexture.active = currentActiveRT;

            cam.gameObject.SetActive(false);
            cam.targetTexture = null;
            // Restore to resting state after capture
            decalProjector.gameObject.SetActive(false);

            var bytes = screenshot.EncodeToPNG();
            var path = DirectoryPath.GetLivePalpScreenshotPath();
            // Any earlier screenshot at the same path is removed before the new bytes are written.
            if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
            await MightyFileHandler.WriteBytesFileAsync(path, bytes);

            // Releases the GPU target and destroys both textures; only the PNG on disk remains,
            // and its path is returned.
            currentRT.Release();
            Destroy(currentRT);
            Destroy(screenshot);
            // Clears the flag before repainting; crosses fall back to what the Processor shows for
            // non-flashing cells until the next Refresh.
            _capturingScreenshot = false;
            PaintResting();
            ApplyCellColors();
            RestoreCrosses();
            return path;
        }

        // ── Core logic ───────────────────────────────────────────────────────

        void SetDecalPivot(Transform abdRoot, Vector3 localPos, Vector3 localRot)
        {
            // Create a pivot on abdRoot so the decal "sticks" to it and inherits scale.
            // Re-parenting an existing pivot handles model changes after Activate().
            if (!_decalPivot)
            {
                // Created once and then reused; SetParent below moves it under the new abdRoot on
                // every call.
                var pivotGo = new GameObject("DecalPivot");
                _decalPivot = pivotGo.transform;
            }
            _decalPivot.SetParent(abdRoot);
            // localRot is Euler angles in degrees, relative to abdRoot.
            _decalPivot.SetLocalPositionAndRotation(localPos, Quaternion.Euler(localRot));
        }

        void Refresh(int[] matrix)
        {
            // Update per-cell excess in document-order array (0..255)
            for (int i = 0; i < LivePalpController.GridCells; i++)
            {
                // Example: if SRemap maps this cell to sensor 40, which reads 420 on a baseline of
                // 120, Excess is 300; a cell without a sensor gets 0, and PeakExcess keeps the
                // largest value seen.
                int os = SRemap[i];
                _cellState[i].Excess = os >= 0 ? matrix[os] - _controller.GetCellBaseline(os) : 0f;
                if (_cellState[i].Excess > _cellState[i].PeakExcess)
                    _cellState[i].PeakExcess = _cellState[i].Excess;
            }

            // While capturing the history screenshot the zone overlay freezes — prevents
            // concurrent firmware frames from repainting zone colors mid-pass.
            if (_capturingScreenshot) return;

            // Accumulate max excess per zone in a single pass over the 256 cells.
            Array.Clear(_zoneMaxExcess, 0, _zoneMaxExcess.Length);
            // The array was just cleared to 0, so a zone whose cells are all at or below baseline
            // keeps a peak of 0.
            for (int i = 0; i < LivePalpController.GridCells; i++)
            {
                int zi = SCellZone[i];
                if (zi >= 0 && _cellState[i].Excess > _zoneMaxExcess[zi])
                    _zoneMaxExcess[zi] = _cellState[i].Excess;
            }

            // Full color pass: colors + cross state recomputed together every frame.
            for (int i = 0; i < LivePalpController.GridCells; i++)
            {
                // The ref writes WasFlashed straight into the array element rather than into a
                // copy.
                ref CellRenderState cs = ref _cellState[i];
                int zi = SCellZone[i];
                // A cell flashes only while FlashZone is running and its zone code matches the
                // reported letter; cells outside every zone never flash.
                bool flash = _isFlashing && zi >= 0 && SZones[zi].Code == _flashZoneLetter;

                // WasFlashed latches here, so the cross decision and the later history screenshot
                // still mark the zone after the flash ends.
                if (flash) cs.WasFlashed = true;
                if (_cellCrosses[i]) _cellCrosses[i].SetActive(_controller.Processor.ShouldShowCross(cs.WasFlashed, flash));

                // The resting colour passed to the Processor is the ghost zone colour for zone
                // cells when showZones is on, and DarkBg otherwise.
                bool isZoneCell = zi >= 0 && showZones;
                _pixels[i] = _controller.Processor.GetCellColor(
                       cs.Excess, cs.PeakExcess, cs.WasFlashed, flash,
                       _controller.PainThreshold, maxExcess, isZoneCell
                           ? ZoneRestingColor(SZones[zi].BaseColor) : LivePalpPalette.DarkBg, LivePalpPalette.DarkBg,
                           isZoneCell);
            }
            ApplyCellColors();
        }

        /// <summary>
        /// Runs as a coroutine on this MonoBehaviour; the flash shows only through Refresh frames
        /// that arrive while it runs.
        /// </summary>
        void OnPainReceived(string zoneLetter) => StartCoroutine(FlashZone(zoneLetter));

        IEnumerator FlashZone(string zoneLetter)
        {
            _flashZoneLetter = zoneLetter;
            _isFlashing = true;

            // WaitForSeconds counts scaled game time, so the flash lasts 0.6 s of that time.
            yield return new WaitForSeconds(0.6f);

            _isFlashing = false;
            _flashZoneLetter = null;
        }

        // During screenshot capture: set each cell to its accumulated PeakExcess color.
        void PaintHistoryColors()
        {
            // Example with PainThreshold 100 and maxExcess 300: a peak of 100 gives norm 0, the
            // low end of the gradient; 220 gives 0.4, its mid colour; 90 keeps the resting colour.
            // Cells without a sensor have peak 0, so they show the zone or dark background here
            // instead of NoDataBg.
            for (int i = 0; i < LivePalpController.GridCells; i++)
            {
                int zi = SCellZone[i];
                Color zoneBg = zi >= 0 && showZones
                    ? ZoneRestingColor(SZones[zi].BaseColor)
                    : LivePalpPalette.DarkBg;
                _pixels[i] = _cellState[i].PeakExcess >= _controller.PainThreshold
                    ? LivePalpPalette.HeatGradient(Mathf.Clamp01((_cellState[i].PeakExcess - _controller.PainThreshold) / maxExcess))
                    : zoneBg;
            }
        }

        void PaintResting()
        {
            for (int i = 0; i < LivePalpController.GridCells; i++)
            {
                // Cells with no sensor get NoDataBg whatever their zone.
                if (SRemap[i] < 0) { _pixels[i] = LivePalpPalette.NoDataBg; continue; }
                int zi = SCellZone[i];
                _pixels[i] = zi >= 0 && showZones
                    ? ZoneRestingColor(SZones[zi].BaseColor)
                    : LivePalpPalette.DarkBg;
            }
        }

        /// <summary>Shows crosses only on cells flashed at least once — for the screenshot pass.</summary>
        void ApplyHistoryCrosses()
        {
            // No Processor call here, unlike the live pass: a cross appears exactly on the cells
            // whose WasFlashed is set.
            for (int i = 0; i < LivePalpController.GridCells; i++)
                if (_cellCrosses[i]) _cellCrosses[i].SetActive(_cellState[i].WasFlashed);
        }

        /// <summary>Restores crosses to real-time state after screenshot capture.</summary>
        void RestoreCrosses()
        {
            // Passes isFlashingZone false, so only the latched WasFlashed history decides each
            // cross.
            for (int i = 0; i < LivePalpController.GridCells; i++)
                if (_cellCrosses[i]) _cellCrosses[i].SetActive(_controller.Processor.ShouldShowCross(_cellState[i].WasFlashed, isFlashingZone: false));
        }

        /// <summary>Ghost zone color: the dark BG blended slightly with the zone hue,
        /// so the zone reads at rest without looking like an active reading.</summary>
        Color ZoneRestingColor(Color zoneColor)
            => Color.Lerp(new(LivePalpPalette.DarkBg.r, LivePalpPalette.DarkBg.g, LivePalpPalette.DarkBg.b, colorOpacity), zoneColor, 0.1f);

        // ── Grid construction ────────────────────────────────────────────────
        void BuildGrid()
        {
            // Anchors put row 0 at the top: on a 16×16 grid, row 0, column 3 spans x 3/16..4/16
            // and y 15/16..1, and zero offsets make each cell fill exactly its anchor box.
            for (int row = 0; row < LivePalpController.GridRows; row++)
                for (int col = 0; col < LivePalpController.GridCols; col++)
                {
                    int doc = row * LivePalpController.GridCols + col;

                    var go = Instantiate(cellPrefab, gridContainer);
                    var rt = go.GetComponent<RectTransform>();
                    rt.anchorMin = new Vector2((float)col / LivePalpController.GridCols, (float)(LivePalpController.GridRows - 1 - row) / LivePalpController.GridRows);
                    rt.anchorMax = new Vector2((float)(col + 1) / LivePalpController.GridCols, (float)(LivePalpController.GridRows - row) / LivePalpController.GridRows);
                    rt.offsetMin = Vector2.zero;
                    rt.offsetMax = Vector2.zero;

                    var img = go.GetComponent<Image>();
                    _cellImages[doc] = img;

                    // The prefab's first child, when present, is taken as the cross marker and
                    // starts hidden.
                    if (go.transform.childCount > 0)
                    {
                        _cellCrosses[doc] = go.transform.GetChild(0).gameObject;
                        _cellCrosses[doc].SetActive(false);
                    }

                    // Hide the three cells at each corner of the grid.
                    int lastRow = LivePalpController.GridRows - 1;
                    int lastCol = LivePalpController.GridCols - 1;
                    // Traced on a 16×16 grid, rows 0 and 15 lose columns 0, 1, 14 and 15, and rows
                    // 1 and 14 lose columns 0 and 15, twelve cells in all; only the Image is
                    // disabled, so the slot still exists and still receives colours.
                    bool isCornerCell =
                        ((row <= 1 || row >= lastRow - 1) && (col == 0 || col == lastCol)) ||
                        ((row == 0 || row == lastRow) && (col == 1 || col == lastCol - 1));
                    if (isCornerCell)
                        img.enabled = false;
                }
        }

        /// <summary>Pushes the computed colors to the cell images.</summary>
        void ApplyCellColors()
        {
            for (int i = 0; i < LivePalpController.GridCells; i++)
                if (_cellImages[i]) _cellImages[i].color = _pixels[i];
        }

        #region Anim Spawnner
        void StartLoadingAnim()
        {
            // Starts the animation on a random sprite index from 0 up to the sprite count minus
            // one.
            _spriteIndex = new System.Random().Next(0, loadingAnimSprites.Length);

            // Cancels the previous loop's token before starting a new loop, so only one loop
            // drives the image.
            ResetAnimCts();
            StartLoadingAnimAsync(_animCts.Token).Forget();
        }

        async UniTaskVoid StartLoadingAnimAsync(CancellationToken token)
        {
            // Shows one sprite every 0.1 s and wraps to the first after the last; cancellation
            // during the delay ends the loop.
            while (!token.IsCancellationRequested)
            {
                if (_spriteIndex >= loadingAnimSprites.Length)
                    _spriteIndex = 0;
                loadingImage.sprite = loadingAnimSprites[_spriteIndex++];
                await UniTask.Delay(TimeSpan.FromSeconds(0.100f), cancellationToken: token);
            }
        }

        void ResetAnimCts()
        {
            // Cancel comes before Dispose, so a loop awaiting the old token stops instead of
            // running on.
            _animCts?.Cancel();
            _animCts?.Dispose();
            _animCts = new CancellationTokenSource();
        }

        #endregion
    }
}
