/*
 * Controls a patient character in a Unity scene. It adds lip-sync and eye and head tracking
 * components to the model, moves the model between named action points with matching animations,
 * blends head and hand animator layers, and plays player and patient dialog lines through the
 * shared speaker and hint-panel modules. The constructor first indexes the patient's child
 * transforms by name. It then adds the chest look-aim and body mesh colliders, applies the dressed
 * look, sets up lip-sync and eyes, and tints untextured clothing. Pose changes pass from
 * LaunchPatientStateById into LaunchState, which hides the switch behind a blackout fade, places
 * the model, plays the animation, resets the head and sends camera limit signals. The dialog
 * methods share the isDialogInProgress flag and the hint panel, and each waits for the flag to
 * clear before taking it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Blackout;
using Core.Books.V2.Source;
using Core.Common;
using Core.SpeechKit;
using Core.Miscellaneous;
using Core.ArtificialIntelligence;
using Core.Diagnostic.Characters.Patient;
using Core.Signals;
using CrazyMinnow.SALSA;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Communication
{
    /// <summary>
    /// Plain C# class, not a component. It holds the patient root, model and module references
    /// given to its constructor. At construction it adds MeshCollider components to the body
    /// renderers and, when the rig has the needed bones and blend shapes, SALSA, Eyes and
    /// AudioSource components to the model.
    /// </summary>
    public class PatientController
    {
        // Saving children.
        private Transform _frontLookAim;
        /// <summary>
        /// First Animator found under the patient root. AddCollider reads its humanoid avatar, and
        /// the head, hand and pose methods return early or skip animation when it is null.
        /// </summary>
        private readonly Animator _animator;
        /// <summary>
        /// Holds only the renderers named CC_Base_Body. _colliders and _bakedMeshes are
        /// index-aligned with this array, so entry i of each belongs to the same body mesh.
        /// </summary>
        private SkinnedMeshRenderer[] _meshes;
        private Collider[] _colliders;
        /// <summary>
        /// One entry per body or leg submesh: the shared mesh, its original triangle list and the
        /// submesh index. RestoreHiddenMat fills it once, on its first call.
        /// </summary>
        private List<(Mesh, int[], int)> _savedMeshes;
        /// <summary>
        /// Original triangles per shared mesh and submesh, captured by the first patient built from
        /// that mesh, so later patients sharing it still get the intact lists.
        /// </summary>
        private static readonly Dictionary<(Mesh, int), int[]> OriginalTriangles = new();
        /// <summary>
        /// Latest mesh baked for each collider. It is kept so that RebakeBodyCollider can destroy
        /// it when a newer bake replaces it, instead of leaving one unused Mesh behind per rebake.
        /// </summary>
        private Mesh[] _bakedMeshes;

        // References.
        private readonly Transform _transform; // Patient GO.
        /// <summary>
        /// The character model, reparented under the patient root in the constructor. It receives
        /// the lip-sync and eye components and is the object LaunchState moves onto action points.
        /// </summary>
        private readonly Transform _model; // ThirdAssets/Human.
        private Eyes _eyes;
        private Salsa _salsa;
        private AudioSource _audioSource;
        /// <summary>
        /// Animation name of the last LaunchState, kept in the caller's spelling. Together with
        /// LastActionPoint it lets a repeated launch of the same pose at the same point return at
        /// once.
        /// </summary>
        private string _currentAnimName;

        // Station state variables.
        public PatientActionPoint LastActionPoint { get; private set; }
        /// <summary>
        /// Pose of the last launched animation. SetHeadActiveStatus, ControlHead and LaunchState's
        /// fade-skip rule all read it, so it must be set before those run.
        /// </summary>
        public PatientPose CurrentPosition { get; private set; }
        public Transform CurrentPointTransform { get; private set; }

        /// <summary>
        /// Holds only direct children of the root tagged ContactPoint, keyed by name. LaunchState
        /// indexes it directly for LayDownPoint, StandPoint and SitPoint, so those children must
        /// exist whenever the poses that use them launch.
        /// </summary>
        private readonly Dictionary<string, Transform> _actionPointById = new();
        /// <summary>
        /// Every transform under the patient root, the root included, keyed by name. When names
        /// repeat, the first transform found is kept and the others are only logged.
        /// </summary>
        private readonly Dictionary<string, Transform> _allChildren = new();
        /// <summary>
        /// True means undressed. It starts true so that the constructor's ShowClothesHelper(true)
        /// passes the guard and dresses the patient.
        /// </summary>
        public bool IsNaked = true;
        /// <summary>
        /// Indices 0 to 3 are outer clothes and 4 to 5 are underwear. ShowClothesHelper loops over
        /// exactly these two ranges, so reordering the array changes which items it shows.
        /// </summary>
        private readonly string[] _patientClothes = { "Top", "Bottom", "Shoes", "Hat", "Pants", "Bra" };
        /// <summary>
        /// Last head state requested through ControlHead. It is recorded even when the animator or
        /// eyes are missing and nothing else happens.
        /// </summary>
        public string CurrentPositionHead = string.Empty;
        /// <summary>
        /// Player line of the last StartDialogAsync that passed its repeat check. PatientAiSpeech
        /// resets it to null.
        /// </summary>
        private string _lastPlayerText = string.Empty;

        // Dialog state variables.
        public bool isDialogInProgress;
        /// <summary>
        /// When true, the dialog methods skip the panel and speech. StartDialogAsync and
        /// StartMultipleDialogAsync still register their triggers in this mode.
        /// </summary>
        private bool _isSkipDialogModeEnabled;
        /// <summary>
        /// Updated only when a hand blend in ControlHands runs to the end.
        /// </summary>
        [HideInInspector] public string CurrentPositionHands = "HandsDown";

        // Modules.
        private readonly CommunicationModules _modules;


        #region Initialize

        /// <summary>
        /// The order of the steps matters. _modules is stored before SetupSalsa, because SetupEyes
        /// reads the player's look target from it. The model is reparented before the children are
        /// indexed, so its bones land in _allChildren.
        /// </summary>
        public PatientController(Transform transform, Transform model, CommunicationModules modules)
        {
            _modules = modules;
            _transform = transform;
            _model = model;
            _model.transform.SetParent(_transform);

            // Initializing dictionary with action points children to move patient to that positions.
            foreach (Transform child in transform)
            {
                // Only direct children of the root are checked here. ContactPoint-tagged children
                // become the action points that LaunchState moves the model to, and TryAdd keeps
                // the first of two same-named points.
                if (!child.CompareTag("ContactPoint"))
                    continue;

                _actionPointById.TryAdd(child.name, child);
            }

            _animator = transform.GetComponentInChildren<Animator>();
            // Unlike the loop above, GetComponentsInChildren walks every descendant, the root
            // included.
            foreach (var child in transform.GetComponentsInChildren<Transform>())
            {
                if (!_allChildren.TryAdd(child.name, child))
                    Debug.LogError($"[PatientAssetInit] -> FINDED DUPLICATE -> {child.name}");
            }

            // AddCollider needs both the animator and _allChildren to be filled first.
            AddCollider();
            // Dresses the patient: it shows the outer clothes, hides the underwear and empties the
            // body and leg submeshes through RestoreHiddenMat.
            ShowClothesHelper(true);
            // Lip-sync is added only when every needed blend shape and the jaw bone exist, and
            // eyes only when the eye rig exists. Otherwise _salsa, _audioSource or _eyes stay
            // null, and the methods that use them return early or pass null on.
            SetupSalsa();
            PaintModelCloth();
        }

        /// <summary>
        /// Gives each untextured material on the Top, Bottom and Shoes renderers a colour picked at
        /// random from a per-garment palette. Textured materials keep their look, and a missing
        /// garment or renderer is skipped. Reading renderer.materials returns per-renderer copies,
        /// so the tint stays on this patient and does not reach other models that share the source
        /// materials.
        /// </summary>
        private void PaintModelCloth()
        {
            // Top and Bottom each have their own palette, and every other name, here Shoes, uses
            // the last one. The list is shuffled and then read at a random index in range, so each
            // entry can be picked.
            Color GetRandomColor(string cloth)
            {
                var randomSuggestions = cloth switch
                {
                    "Top" => new List<string>
                    {
                        "#A7BEBC",
                        "#262B29",
                        "#20BA71",
                        "#EA2F3E",
                        "#3D51D3",
                        "#16A3CA",
                        "#CA6516",
                    },
                    "Bottom" => new List<string>
                    {
                        "#4A82B3",
                        "#937366",
                        "#373639",
                        "#A6A8B5",
                        "#434939",
                        "#7E5251",
                        "#A1A3A2",
                        "#1B474D",
                        "#6A6E5B",
                    },
                    _ => new List<string>
                    {
                        "#32394D",
                        "#241F20",
                        "#9AB3BF",
                        "#282B50",
                        "#CBB4AC",
                        "#792B68",
                        "#9DA2EF",
                        "#853C40",
                    },
                };
                var index = new System.Random().Next(0, randomSuggestions.Count);
                randomSuggestions = randomSuggestions.OrderBy(_ => Guid.NewGuid()).ToList();
                ColorUtility.TryParseHtmlString(randomSuggestions[index], out var color);
                return color;
            }

            // Transform.Find searches only direct children of the model, by name. The
            // null-conditional call plus Unity's bool conversion skip both a missing child and a
            // child without a SkinnedMeshRenderer.
            var topMesh = _model.Find("Top")?.GetComponent<SkinnedMeshRenderer>();

            if (topMesh)
            {
                foreach (var limbMat in topMesh.materials)
                {
                    if (limbMat.mainTexture == null)
                    {
                        limbMat.color = GetRandomColor("Top");
                    }
                }
            }

            var bottomMesh = _model.Find("Bottom")?.GetComponent<SkinnedMeshRenderer>();

            if (bottomMesh)
            {
                foreach (var limbMat in bottomMesh.materials)
                {
                    if (limbMat.mainTexture == null)
                    {
                        limbMat.color = GetRandomColor("Bottom");
                    }
                }
            }

            var shoesMesh = _model.Find("Shoes")?.GetComponent<SkinnedMeshRenderer>();

            if (shoesMesh)
            {
                foreach (var limbMat in shoesMesh.materials)
                {
                    if (limbMat.mainTexture == null)
                    {
                        limbMat.color = GetRandomColor("Shoes");
                    }
                }
            }
        }

        /// <summary>
        /// Creates the FrontLookAim transform under the chest bone and attaches a MeshCollider to
        /// each CC_Base_Body renderer. RebakeBodyCollider later fills those colliders with meshes
        /// baked from the current pose.
        /// </summary>
        private void AddCollider()
        {
            // Maps the humanoid Chest slot to the rig's own bone name, which is then looked up in
            // _allChildren. This requires a humanoid avatar that has the Chest slot mapped.
            var chestBoneName = _animator.avatar.humanDescription.human.FirstOrDefault(x => x.humanName == "Chest").boneName;
            _allChildren.TryGetValue(chestBoneName, out var frontLook);

            _frontLookAim = new GameObject("FrontLookAim").transform;
            // Parenting without keeping world position puts the offset below in the chest's local
            // space: 0.5 along its up axis and 1 along its forward axis. The aim therefore moves
            // and turns with the chest.
            _frontLookAim.SetParent(frontLook, false);
            _frontLookAim.localPosition = new Vector3(0f, 0.5f, 1f);

            _meshes = _model
                .GetComponentsInChildren<SkinnedMeshRenderer>()
                .Where(x => x.gameObject.name == "CC_Base_Body")
                .ToArray();
            // Adds one collider per body renderer, in the same order as _meshes, which
            // RebakeBodyCollider depends on when it pairs them by index.
            _colliders = _meshes.Select(x => x.gameObject.AddComponent<MeshCollider>()).ToArray();
            _bakedMeshes = new Mesh[_meshes.Length];
        }

        /// <summary>
        /// Show patient clothes and hide underwear, pass false to hide clothes and show underwear.
        /// </summary>
        private void ShowClothesHelper(bool val)
        {
            // Runs only when the request flips the current state. ShowClothesHelper(true) proceeds
            // only while IsNaked is true, and ShowClothesHelper(false) only while it is false. For
            // example, the constructor's call with true sees IsNaked true, proceeds, and leaves
            // IsNaked false.
            if (IsNaked != val) return;

            if (_allChildren == null) return;
            IsNaked = !val;
            // Dressing passes false, which empties the body and leg submeshes so they are not
            // drawn under the clothes. Undressing passes true and puts their triangles back.
            RestoreHiddenMat(!val);

            for (var i = 0; i < 4; i++)
            {
                _allChildren.TryGetValue(_patientClothes[i], out var patientCloth);
                if (patientCloth != null)
                {
                    patientCloth.gameObject.SetActive(val);
                }
            }

            // Pants and Bra take the opposite of val, so the underwear shows only while the outer
            // clothes are hidden.
            for (var i = 4; i < 6; i++)
            {
                _allChildren.TryGetValue(_patientClothes[i], out var patientCloth);
                if (patientCloth != null)
                {
                    patientCloth.gameObject.SetActive(!val);
                }
            }
        }

        /// <summary>
        /// Restoring body/legs mats for native undershorts hiding.
        /// </summary>
        private void RestoreHiddenMat(bool isToRestore)
        {
            // The triangles are captured on the first call. The original lists of a shared mesh
            // are taken once, while its submeshes are still intact, and reused by later patients.
            // Capturing them later, after they were emptied, would save empty lists.
            if (_savedMeshes == null)
            {
                // This list is built only once per patient, so later calls just toggle the entries
                // collected here.
                _savedMeshes = new List<(Mesh, int[], int)>();
                foreach (var mesh in _transform.GetComponentsInChildren<SkinnedMeshRenderer>())
                {
                    var materials = mesh.sharedMaterials;
                    for (var i = 0; i < materials.Length; i++)
                    {
                        // Submeshes are chosen by material name: any material whose lowercase name
                        // contains body or leg. A material named Skin_Leg, for example, matches.
                        var matName = materials[i].name.ToLower();
                        if (matName.Contains("body") || matName.Contains("leg"))
                        {
                            if (!OriginalTriangles.TryGetValue((mesh.sharedMesh, i), out var triangles))
                            {
                                triangles = mesh.sharedMesh.GetTriangles(i);
                                OriginalTriangles[(mesh.sharedMesh, i)] = triangles;
                            }
                            _savedMeshes.Add((mesh.sharedMesh, triangles, i));
                        }
                    }
                    // Keeps the skinned mesh updating even when Unity considers it offscreen.
                    mesh.updateWhenOffscreen = true;
                }
            }

            // Meshes whose name contains MB_ are skipped, so their submeshes keep their triangles
            // in both states. SetTriangles edits the shared mesh, so the change shows on every
            // renderer that uses that mesh, not only on this patient.
            foreach (var (item1, item2, item3) in _savedMeshes.Where(x => !x.Item1.name.Contains("MB_")))
            {
                item1.SetTriangles(isToRestore ? item2 : Array.Empty<int>(), item3);
            }
        }

        /// <summary>
        /// Adds a SALSA lip-sync component driven by a new AudioSource on the model, then builds
        /// five visemes: etc, L, FV, O and AI. Each viseme drives the jaw bone, blend shapes found
        /// by name, or both. The check below confirms that all of them exist before anything is
        /// added.
        /// </summary>
        private void SetupSalsa()
        {
            // Every check scans all renderers again. If any shape or the jaw bone is missing, the
            // model gets the eyes-only setup and no AudioSource.
            var isValidMouthRelatedExpressions =
                GetSmrAndBlendIndex("Lip_Open", _transform.GetComponentsInChildren<SkinnedMeshRenderer>()).Item2 != -1
                && GetSmrAndBlendIndex("Tongue_Raise", _transform.GetComponentsInChildren<SkinnedMeshRenderer>()).Item2 != -1
                && GetSmrAndBlendIndex("Tongue_Out", _transform.GetComponentsInChildren<SkinnedMeshRenderer>()).Item2 != -1
                && GetSmrAndBlendIndex("Mouth_Bottom_Lip_Bite", _transform.GetComponentsInChildren<SkinnedMeshRenderer>()).Item2 != -1
                && GetSmrAndBlendIndex("Open", _transform.GetComponentsInChildren<SkinnedMeshRenderer>()).Item2 != -1
                && GetSmrAndBlendIndex("Tight", _transform.GetComponentsInChildren<SkinnedMeshRenderer>()).Item2 != -1
                && GetSmrAndBlendIndex("Mouth_Bottom_Lip_Under", _transform.GetComponentsInChildren<SkinnedMeshRenderer>()).Item2 != -1
                && GetBone("JawRoot") != null;

            if (!isValidMouthRelatedExpressions)
            {
                SetupEyes(_transform.GetComponentsInChildren<SkinnedMeshRenderer>());
                return;
            }

            var smrs = _transform.GetComponentsInChildren<SkinnedMeshRenderer>();

            var modelObj = _model.gameObject;
            _salsa = modelObj.AddComponent<Salsa>();
            _audioSource = modelObj.AddComponent<AudioSource>();
            _salsa.audioSrc = _audioSource;
            _salsa.queueProcessor = modelObj.AddComponent<QueueProcessor>();
            _salsa.useTimingsOverride = false;
            _salsa.originalUpdateDelay = 0.08509f;

            // Clears any default visemes, so indices 0 to 4 used below refer to the ones added
            // here.
            _salsa.visemes.Clear();
            _salsa.visemes.Add(new LipsyncExpression("etc",
                new InspectorControllerHelperData(),
                0f,
                true)
            );
            // The first viseme drives only the Lip_Open shape, through its single default
            // component.
            var lipOpen = _salsa.visemes[0].expData;
            var lipOpenIndex = GetSmrAndBlendIndex("Lip_Open", smrs);
            lipOpen.components[0].durationOn = 0.084f;
            lipOpen.components[0].durationOff = 0.105f;
            lipOpen.controllerVars[0].smr = lipOpenIndex.Item1;
            lipOpen.controllerVars[0].blendIndex = lipOpenIndex.Item2;


            _salsa.visemes.Add(new LipsyncExpression("L",
                new InspectorControllerHelperData(),
                0f,
                true)
            );
            var letterL = _salsa.visemes[1].expData;
            letterL.components[0].durationOn = 0.084f;
            letterL.components[0].durationOff = 0.105f;
            // Component 0 of L is switched to bone control of the jaw. StoreStartTform and
            // StoreEndTform capture the jaw's current transform, and the end rotation is then
            // turned about Z by a fixed angle, so the expression moves the jaw from rest to that
            // angle.
            letterL.components[0].controlType = ExpressionComponent.ControlType.Bone;
            var jawRoot = GetBone("JawRoot");
            letterL.controllerVars[0].bone = jawRoot;
            letterL.controllerVars[0].StoreStartTform();
            letterL.controllerVars[0].StoreEndTform();
            letterL.controllerVars[0].endTform.rot = Quaternion.Euler(letterL.controllerVars[0].endTform.rot.eulerAngles + new Vector3(0f, 0f, -5.416f));
            // Each added component needs a controllerVars entry at the same index, so both lists
            // grow together. Here index 1 drives Tongue_Raise and index 2 drives Tongue_Out.
            letterL.controllerVars.Add(new InspectorControllerHelperData());
            letterL.components.Add(new ExpressionComponent());
            letterL.components[1].name = "component 1";
            letterL.components[1].durationOn = 0.084f;
            letterL.components[1].durationOff = 0.105f;
            letterL.components[1].easing = LerpEasings.EasingType.Cosine;
            letterL.components[1].controlType = ExpressionComponent.ControlType.Shape;
            var tongueRaiseIndex = GetSmrAndBlendIndex("Tongue_Raise", smrs);
            letterL.controllerVars[1].smr = tongueRaiseIndex.Item1;
            letterL.controllerVars[1].blendIndex = tongueRaiseIndex.Item2;
            letterL.controllerVars.Add(new InspectorControllerHelperData());
            letterL.components.Add(new ExpressionComponent());
            letterL.components[2].name = "component 2";
            letterL.components[2].durationOn = 0.084f;
            letterL.components[2].durationOff = 0.105f;
            letterL.components[2].easing = LerpEasings.EasingType.Cosine;
            letterL.components[2].controlType = ExpressionComponent.ControlType.Shape;
            var tongueOutIndex = GetSmrAndBlendIndex("Tongue_Out", smrs);
            letterL.controllerVars[2].smr = tongueOutIndex.Item1;
            letterL.controllerVars[2].blendIndex = tongueOutIndex.Item2;


            _salsa.visemes.Add(new LipsyncExpression("FV",
                new InspectorControllerHelperData(),
                0f,
                true)
            );
            // FV uses two blend shapes: the lip-under shape on its default component and the
            // lip-bite shape on an added component.
            var letterFv = _salsa.visemes[2].expData;
            var letterFvBiteIndex = GetSmrAndBlendIndex("Mouth_Bottom_Lip_Under", smrs);
            letterFv.controllerVars[0].smr = letterFvBiteIndex.Item1;
            letterFv.controllerVars[0].blendIndex = letterFvBiteIndex.Item2;
            letterFv.controllerVars.Add(new InspectorControllerHelperData());
            letterFv.components.Add(new ExpressionComponent());
            letterFv.components[1].name = "component 1";
            letterFv.components[1].durationOn = 0.084f;
            letterFv.components[1].durationOff = 0.105f;
            letterFv.components[1].easing = LerpEasings.EasingType.Cosine;
            letterFv.components[1].controlType = ExpressionComponent.ControlType.Shape;
            var letterFvBite2Index = GetSmrAndBlendIndex("Mouth_Bottom_Lip_Bite", smrs);
            letterFv.controllerVars[1].smr = letterFvBite2Index.Item1;
            letterFv.controllerVars[1].blendIndex = letterFvBite2Index.Item2;


            _salsa.visemes.Add(new LipsyncExpression("O",
                new InspectorControllerHelperData(),
                0f,
                true)
            );
            // O uses the same jaw rotation as L together with the Tight shape, whose strength is
            // capped by maxShape.
            var letterO = _salsa.visemes[3].expData;
            letterO.components[0].durationOn = 0.084f;
            letterO.components[0].durationOff = 0.105f;
            letterO.components[0].controlType = ExpressionComponent.ControlType.Bone;
            letterO.controllerVars[0].bone = jawRoot;
            letterO.controllerVars[0].StoreStartTform();
            letterO.controllerVars[0].StoreEndTform();
            letterO.controllerVars[0].endTform.rot = Quaternion.Euler(letterO.controllerVars[0].endTform.rot.eulerAngles + new Vector3(0f, 0f, -5.416f));
            letterO.controllerVars.Add(new InspectorControllerHelperData());
            letterO.components.Add(new ExpressionComponent());
            letterO.components[1].name = "component 1";
            letterO.components[1].durationOn = 0.084f;
            letterO.components[1].durationOff = 0.105f;
            letterO.components[1].easing = LerpEasings.EasingType.Cosine;
            letterO.components[1].controlType = ExpressionComponent.ControlType.Shape;
            var letterOIndexes = GetSmrAndBlendIndex("Tight", smrs);
            letterO.controllerVars[1].smr = letterOIndexes.Item1;
            letterO.controllerVars[1].blendIndex = letterOIndexes.Item2;
            letterO.controllerVars[1].maxShape = 0.5486f;

            _salsa.visemes.Add(new LipsyncExpression("AI",
                new InspectorControllerHelperData(),
                0f,
                true)
            );
            // AI turns the jaw by a larger angle than L and O, and adds the Open shape.
            var letterAi = _salsa.visemes[4].expData;
            letterAi.components[0].durationOn = 0.084f;
            letterAi.components[0].durationOff = 0.105f;
            letterAi.components[0].controlType = ExpressionComponent.ControlType.Bone;
            letterAi.controllerVars[0].bone = jawRoot;
            letterAi.controllerVars[0].StoreStartTform();
            letterAi.controllerVars[0].StoreEndTform();
            letterAi.controllerVars[0].endTform.rot = Quaternion.Euler(letterAi.controllerVars[0].endTform.rot.eulerAngles + new Vector3(0f, 0f, -7.348f));
            letterAi.controllerVars.Add(new InspectorControllerHelperData());
            letterAi.components.Add(new ExpressionComponent());
            letterAi.components[1].name = "component 1";
            letterAi.components[1].durationOn = 0.084f;
            letterAi.components[1].durationOff = 0.105f;
            letterAi.components[1].easing = LerpEasings.EasingType.Cosine;
            letterAi.components[1].controlType = ExpressionComponent.ControlType.Shape;
            var letterAiIndexes = GetSmrAndBlendIndex("Open", smrs);
            letterAi.controllerVars[1].smr = letterAiIndexes.Item1;
            letterAi.controllerVars[1].blendIndex = letterAiIndexes.Item2;

            // Trigger thresholds rise with the viseme index, from etc at index 0 up to AI at index
            // 4.
            _salsa.visemes[0].trigger = 0.013f;
            _salsa.visemes[1].trigger = 0.116f;
            _salsa.visemes[2].trigger = 0.291f;
            _salsa.visemes[3].trigger = 0.397f;
            _salsa.visemes[4].trigger = 0.513f;

            // Pushes all the edits above into SALSA's runtime controllers, so it has to come after
            // them.
            _salsa.UpdateExpressionControllers();

            // Eyes are set up after SALSA so that SetupEyes can reuse the QueueProcessor added
            // here.
            SetupEyes(smrs);
        }

        /// <summary>
        /// Returns the first renderer whose shared mesh has the named blend shape, together with
        /// that shape's index. It returns (null, -1) when no renderer has it, and callers test
        /// Item2 against -1.
        /// </summary>
        private static (SkinnedMeshRenderer, int) GetSmrAndBlendIndex(string blendShapeName, SkinnedMeshRenderer[] skinMeshes)
        {
            foreach (var skinMesh in skinMeshes)
            {
                if (skinMesh.sharedMesh.GetBlendShapeIndex(blendShapeName) != -1)
                {
                    return (skinMesh, skinMesh.sharedMesh.GetBlendShapeIndex(blendShapeName));
                }
            }

            return (null, -1);
        }

        /// <summary>
        /// Case-insensitive substring match over the names in _allChildren. It returns the first
        /// hit in the dictionary's enumeration, or null when nothing matches. A short name such as
        /// Head therefore also matches any longer bone name that contains it.
        /// </summary>
        private Transform GetBone(string boneName)
        {
            return _allChildren
                .Where(child => child.Key.ToLower().Contains(boneName.ToLower()))
                .Select(child => child.Value)
                .FirstOrDefault();
        }

        /// <summary>
        /// Adds SALSA's Eyes component only when the Eye_Blink shape and the Head, L_Eye and R_Eye
        /// bones all exist. It builds head, eye and eyelid templates, binds them to those bones and
        /// the blink shape, and then initializes the component.
        /// </summary>
        private void SetupEyes(SkinnedMeshRenderer[] smrs)
        {
            var isValidEyeRelatedExpressions = GetSmrAndBlendIndex("Eye_Blink", smrs).Item2 != -1
                && GetBone("Head") != null
                && GetBone("L_Eye") != null
                && GetBone("R_Eye") != null;

            if (!isValidEyeRelatedExpressions)
            {
                return;
            }

            var modelObj = _model.gameObject;
            _eyes = modelObj.AddComponent<Eyes>();
            _eyes.characterRoot = _model;
            // Reuses the QueueProcessor that SetupSalsa added when lip-sync was set up, and adds
            // one otherwise.
            _eyes.queueProcessor = modelObj.GetComponent<QueueProcessor>();
            if (_eyes.queueProcessor == null)
            {
                _eyes.queueProcessor = modelObj.AddComponent<QueueProcessor>();
            }

            // The eyes start on the player's look target. FollowPlayer swaps this target later.
            _eyes.lookTarget = _modules.PlayerManager.GetLookTarget();
            _eyes.affinityPercentage = 0.4f;
            _eyes.useAffinity = true;
            _eyes.BuildHeadTemplate(Eyes.HeadTemplates.HeadHorizontalVertical);
            _eyes.heads[0].expData.controllerVars[0].bone = GetBone("Head");
            _eyes.heads[0].expData.components[0].easing = LerpEasings.EasingType.SineIn;
            _eyes.heads[0].expData.components[0].durationOn = 3.3f;
            _eyes.heads[0].expData.components[0].durationOff = 0.2f;
            _eyes.heads[0].expData.components[0].isAnimatorControlled = true;
            _eyes.headClamp = new Vector3(45f, 60f, 0f);
            _eyes.BuildEyeTemplate(Eyes.EyeTemplates.EyesHorizontalVertical);
            // Removes the eye template entry at index 2. Entries 0 and 1 are then bound to the
            // left and right eye bones.
            _eyes.RemoveExpression(ref _eyes.eyes, 2);
            _eyes.eyes[0].expData.controllerVars[0].bone = GetBone("L_Eye");
            _eyes.eyes[1].expData.controllerVars[0].bone = GetBone("R_Eye");
            _eyes.eyeClamp = new Vector3(5f, 45f);
            _eyes.BuildEyelidTemplate(Eyes.EyelidTemplates.Blink);
            _eyes.eyelidSelection = Eyes.EyelidSelection.Track;
            // Blinking and eyelid tracking both use the Eye_Blink shape. The second blink
            // component points at the same shape but is disabled.
            _eyes.RemoveExpression(ref _eyes.blinklids, 1);
            var eyeBlinkIndexes = GetSmrAndBlendIndex("Eye_Blink", smrs);
            _eyes.blinklids[0].expData.controllerVars[0].smr = eyeBlinkIndexes.Item1;
            _eyes.blinklids[0].expData.controllerVars[0].blendIndex = eyeBlinkIndexes.Item2;
            _eyes.blinklids[0].expData.components[0].durationOn = 0.02f;
            _eyes.blinklids[0].expData.components[0].durationHold = 0.05f;
            _eyes.blinklids[0].expData.controllerVars[1].smr = eyeBlinkIndexes.Item1;
            _eyes.blinklids[0].expData.controllerVars[1].blendIndex = eyeBlinkIndexes.Item2;
            _eyes.blinklids[0].expData.components[1].durationOn = 0.02f;
            _eyes.blinklids[0].expData.components[1].durationHold = 0.05f;
            _eyes.blinklids[0].expData.components[1].enabled = false;
            _eyes.EnableEyelidTrack(true);
            _eyes.CopyBlinkToTrack();
            _eyes.eyelidPercentEyes = 0.03f;
            _eyes.tracklids[0].expData.controllerVars[0].smr = eyeBlinkIndexes.Item1;
            _eyes.tracklids[0].expData.controllerVars[0].blendIndex = eyeBlinkIndexes.Item2;
            _eyes.tracklids[0].expData.components[0].durationOn = 0.1f;
            _eyes.tracklids[0].expData.components[0].durationHold = 0.1f;
            // Runtime controllers are rebuilt for each expression list after all the edits, and
            // Initialize runs last.
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.heads);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.eyes);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.blinklids);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.tracklids);
            _eyes.Initialize();
        }

        #endregion

        #region Launch states


        /// <summary>
        /// Moves and animates the patient into a pose, hidden behind a blackout fade unless the
        /// fade is skipped. It returns at once when both the animation name and the action point
        /// match the last launch.
        /// </summary>
        private async UniTask LaunchState(string animName, string actionPointId, bool skipBlackout, CancellationToken token = default)
        {
            if (_currentAnimName == animName && GetPatientActionPointByID(actionPointId) == LastActionPoint)
            {
                return;
            }

            // From here on, names are compared in lowercase. _currentAnimName and Animator.Play
            // keep the caller's spelling.
            var animationName = animName.ToLower();
            var needToLookAt = true;

            // Going from one flat lying pose to the other does not point the camera at the action
            // point again.
            if (animationName == "lie_down" || animationName == "lie_flat")
            {
                switch (_currentAnimName)
                {
                    case "lie_down":
                    case "lie_flat":
                        needToLookAt = false;
                        break;
                }
            }

            BlackoutSignals blackoutSignals = null;
            // A switch between LieDown and LieFlat always skips the fade, whatever the caller
            // passed. For example, current LieDown with target lie_flat makes skipBlackout true.
            skipBlackout |= CurrentPosition is PatientPose.LieDown or PatientPose.LieFlat &&
                GetPatientPoseByName(animationName) is PatientPose.LieDown or PatientPose.LieFlat;
            if (!skipBlackout)
            {
                // Waits for the fade-in to finish. The returned signals are used later to start
                // the fade-out.
                blackoutSignals = await _modules.Blackout.ShowAndGetHideTask();
            }
            // A cancelled launch still releases the fade.
            var blackoutRegistration = token.Register(() => blackoutSignals?.FireOperation());

            _currentAnimName = animName;
            // Set before the signal and head logic below, because that logic reads
            // CurrentPosition.
            CurrentPosition = GetPatientPoseByName(animationName);
            var needCollider = CurrentPosition is PatientPose.LieDown
                or PatientPose.LieFlat
                or PatientPose.LieLeftSide
                or PatientPose.PainfulAbdomen
                or PatientPose.LieWithKnees
                or PatientPose.LieRightSide;
            // Tells listeners whether the new pose lies on the couch: stand sends false, and
            // lie_down sends true.
            Supyrb.Signals.Get<PatientLayDownSignal>().Dispatch(needCollider);

            // While the model moves, the eyes look at the chest aim without random head motion.
            FollowPlayer(false, false, _frontLookAim, false);

            // An unknown action point id leaves the position, LastActionPoint and the camera
            // untouched, but the animation still plays.
            _actionPointById.TryGetValue(actionPointId, out var t);
            if (t != null)
            {
                LastActionPoint = GetPatientActionPointByID(actionPointId);
                CurrentPointTransform = t;
                _model.SetPositionAndRotation(t.position, t.rotation);

                if (needToLookAt)
                {
                    // Points whose name contains lay also set the orbit camera rotation from
                    // LayDownPoint's angles, so that child must exist.
                    if (t.name.ToLower().Contains("lay"))
                    {
                        Supyrb.Signals.Get<SetOrbitCameraRotationToLayDownPointSignal>()
                            .Dispatch(_actionPointById["LayDownPoint"].eulerAngles);
                    }

                    Supyrb.Signals.Get<CameraLookAtObjectSignal>().Dispatch(t);
                }

                // Waits for the next fixed update after moving the model, and before starting the
                // animation.
                await UniTask.WaitForFixedUpdate(token);
            }

            // Without an animator, the fade is released right away and no animation, head reset or
            // camera limits are applied.
            if (_animator == null)
            {
                blackoutRegistration.Dispose();
                blackoutSignals?.FireOperation();

                return;
            }

            _animator.Play(animName);

            // Resets the head layer as the new pose starts; see ControlHead for what happens in
            // lying poses.
            await ControlHead("HeadStraight", token);
            // Upright poses follow the player. A painful pose contains neither lie nor
            // sit_lean_forward, so it follows the player here and is then switched off by the next
            // block.
            if (!(animationName.Contains("lie") || animationName.Contains("sit_lean_forward")))
            {
                FollowPlayer(true, false);
            }

            // Lying, leaning-forward and painful poses stop following, turn off head tracking and
            // wait 0.2 s.
            if (animationName.Contains("lie") || animationName.Contains("sit_lean_forward") ||
                animationName.Contains("painful"))
            {
                FollowPlayer(false, false);
                SetHeadActiveStatus(false);
                await UniTask.Delay(TimeSpan.FromSeconds(0.2f), cancellationToken: token);
            }

            // Waits for the end of this frame's late update before sending the camera limits.
            await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);

            // Each check is a substring test, so one name can match several. In practice
            // lie_down_knees matches only lie, sit_lean_forward only sit, and painfulabdomen only
            // painful.
            if (animationName.Contains("painful"))
            {
                Supyrb.Signals.Get<SetOrbitCameraLimitSignal>()
                    .Dispatch(SetOrbitCameraLimitSignal.Limit.Both, _actionPointById["LayDownPoint"]);
            }

            if (animationName.Contains("lie"))
            {
                Supyrb.Signals.Get<SetOrbitCameraLimitSignal>()
                    .Dispatch(SetOrbitCameraLimitSignal.Limit.VerticalAxis, _actionPointById["LayDownPoint"]);
            }

            if (animationName.Contains("stand"))
            {
                // Stand limits pass the chest's height when FindChildRecursive finds a Chest
                // child, and null otherwise.
                Supyrb.Signals.Get<SetOrbitCameraLimitSignal>()
                    .Dispatch(SetOrbitCameraLimitSignal.Limit.HorizontalAxis,
                        _actionPointById["StandPoint"],
                        _transform.FindChildRecursive("Chest") is { } chestBone ? chestBone.position.y : null);
            }

            if (animationName.Contains("sit"))
            {
                Supyrb.Signals.Get<SetOrbitCameraLimitSignal>()
                    .Dispatch(SetOrbitCameraLimitSignal.Limit.Loose, _actionPointById["SitPoint"]);
            }

            _modules.PlayerManager.GetCamera().transform.position += new Vector3(0f, 0.00001f, 0f);

            // The registration is disposed before firing, so a later cancellation cannot fire the
            // fade a second time. The method then waits until the fade reports that it is hidden.
            blackoutRegistration.Dispose();
            if (blackoutSignals != null)
            {
                blackoutSignals.FireOperation();

                await UniTask.WaitUntil(() => blackoutSignals.HideSignal, cancellationToken: token);
            }
        }

        /// <summary>
        /// Launches patient state by state id.
        /// </summary>
        /// <param name="id">The Id of the state.</param>
        /// <param name="doctorSpeak">Doctor should speak?</param>
        /// <param name="skipBlackout">Skip the overlap?</param>
        /// <param name="withRegister">Does patient register state trigger.</param>
        /// <param name="token">Unity cancellation token</param>
        public async UniTask LaunchPatientStateById(int id, bool doctorSpeak, bool skipBlackout = false,
            bool withRegister = true, CancellationToken token = default)
        {
            // First throws InvalidOperationException when no state in the list has this id.
            var state = _modules.Data.DbRef.SourceLoader.PatientStateCaseList.First(s => s.Id == id);

            // Waits for the hint panel to close, so a pose change does not start while a message
            // is showing.
            await UniTask.WaitUntil(() => !_modules.MessageHintController.IsActive, cancellationToken: token);

            if (withRegister)
            {
                // Registration happens before the pose runs, so it stays recorded even if the
                // launch is later cancelled.
                _modules.ProgressTracker.TriggerProcessor.RegisterTriggerInvoke(state.State, true, true, doctorSpeak);
            }

            // Only PatientSit, PatientSitForward and PatientStand are recognized. Any other state
            // string logs an error and stands the patient up.
            switch (state.State)
            {
                case "PatientSit":
                    await LaunchState("sit", "SitPoint", skipBlackout, token);
                    break;
                case "PatientSitForward":
                    await LaunchState("sit_lean_forward", "SitPoint", skipBlackout, token);
                    break;
                case "PatientStand":
                    await LaunchState("stand", "StandPoint", skipBlackout, token);
                    break;
                default:
                    Debug.LogError($"[PatientController] Unknown patient state for diagnostic: {state.State}, will use PatientStand");
                    await LaunchState("stand", "StandPoint", skipBlackout, token);
                    break;
            }

            // Rebakes once the pose has settled, so the colliders match the new body shape.
            RebakeBodyCollider();
        }
        
        /// <summary>
        /// Case-insensitive, trimmed mapping from an action point name to the enum. Null, empty or
        /// unknown names give None, and weightpoint maps to WeightScalePoint.
        /// </summary>
        private PatientActionPoint GetPatientActionPointByID(string actionPointID)
        {
            if (string.IsNullOrEmpty(actionPointID))
            {
                return PatientActionPoint.None;
            }

            switch (actionPointID.ToLower().Trim())
            {
                case "sitpoint":
                    return PatientActionPoint.SitPoint;
                case "laydownpoint":
                    return PatientActionPoint.LayDownPoint;
                case "standpoint":
                    return PatientActionPoint.StandPoint;
                case "weightpoint":
                    return PatientActionPoint.WeightScalePoint;
                default:
                    return PatientActionPoint.None;
            }
        }

        /// <summary>
        /// Maps animation names to poses using the same rules. painfulabdomen is written without an
        /// underscore, unlike the other multi-word names.
        /// </summary>
        private static PatientPose GetPatientPoseByName(string poseName)
        {
            if (string.IsNullOrEmpty(poseName))
            {
                return PatientPose.None;
            }

            return poseName.ToLower().Trim() switch
            {
                "sit" => PatientPose.SitDown,
                "lie_down" => PatientPose.LieDown,
                "lie_flat" => PatientPose.LieFlat,
                "sit_lean_forward" => PatientPose.SitLeanForward,
                "lie_left_side" => PatientPose.LieLeftSide,
                "stand" => PatientPose.Stand,
                "painfulabdomen" => PatientPose.PainfulAbdomen,
                "lie_right_side" => PatientPose.LieRightSide,
                "lie_down_knees" => PatientPose.LieWithKnees,
                _ => PatientPose.None
            };
        }

        #endregion

        /// <summary>
        /// Does nothing without eyes. A val of true targets the player's look target and ignores
        /// newTarget. A val of false uses newTarget, so FollowPlayer(false, false) with no target
        /// leaves the eyes with a null target. isStraightLook turns affinity off.
        /// </summary>
        public void FollowPlayer(bool val, bool isStraightLook, Transform newTarget = null,
            bool isHeadRandom = true)
        {
            if (_eyes == null)
            {
                return;
            }

            if (val)
            {
                _eyes.lookTarget = _modules.PlayerManager.GetLookTarget();
            }
            else
            {
                _eyes.lookTarget = newTarget;
            }

            _eyes.useAffinity = !isStraightLook;
            _eyes.headRandom = isHeadRandom;
        }

        /// <summary>
        /// Blends the animator's Head layer toward a named head state. HeadStraight does not blend.
        /// When the layer weight is under 0.1, it rebakes and, for upright poses, turns tracking
        /// back on aimed straight at the chest. Otherwise it plays Idle on the layer and turns
        /// tracking on.
        /// </summary>
        private async UniTask ControlHead(string state, CancellationToken cancellationToken = default)
        {
            CurrentPositionHead = state;

            if (_animator == null || _eyes == null)
            {
                return;
            }

            // Tracking is switched off first. Only the HeadStraight paths below switch it back on,
            // so after a turned-head state tracking stays off.
            SetHeadActiveStatus(false);

            var layerIndex = _animator.GetLayerIndex("Head");
            if (state == "HeadStraight")
            {
                var needCollider = CurrentPosition is PatientPose.LieDown or PatientPose.LieFlat or PatientPose.SitLeanForward;
                
                if (Math.Abs(_animator.GetLayerWeight(layerIndex)) < 0.1f)
                {
                    RebakeBodyCollider();
                    // For LieDown, LieFlat and SitLeanForward, tracking stays off after the
                    // rebake.
                    if (needCollider)
                    {
                        return;
                    }

                    SetHeadActiveStatus(true);
                    FollowPlayer(true, true, _frontLookAim, false);
                    return;
                }

                _animator.Play("Idle", layerIndex);
                SetHeadActiveStatus(true);
                FollowPlayer(true, true, _frontLookAim, false);

                return;
            }

            // If the requested state is already playing on the layer, the method returns without
            // changes.
            if (_animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(state))
            {
                return;
            }

            // A layer near full weight is first reset through HeadStraight.
            if (Math.Abs(_animator.GetLayerWeight(layerIndex) - 1f) < 0.1f)
            {
                await ControlHead("HeadStraight", cancellationToken);
            }

            SetHeadActiveStatus(false);

            _animator.Play(state, layerIndex);
            // The weight rises from 0 to 0.7 along SmoothStep. elapsed grows by 0.85 of each
            // frame's time, so the blend lasts about 1 / 0.85 ≈ 1.18 s, roughly 71 frames at 60
            // fps.
            var weights = (0, 0.7f);
            var elapsed = 0f;
            while (elapsed <= 1f)
            {
                _animator.SetLayerWeight(layerIndex, Mathf.SmoothStep(weights.Item1, weights.Item2, elapsed / 1f));
                elapsed += Time.deltaTime * 0.85f;
                await UniTask.Yield(cancellationToken);
            }

            if (state == "HeadStraight")
            {
                _animator.Play("Idle", layerIndex);
            }

            RebakeBodyCollider();
        }

        /// <summary>
        /// Forces head tracking off in the six listed lying, leaning and painful poses, whatever
        /// status asks. Without eyes it does nothing.
        /// </summary>
        public void SetHeadActiveStatus(bool status)
        {
            if (_eyes == null)
            {
                return;
            }

            switch (CurrentPosition)
            {
                case PatientPose.LieDown:
                case PatientPose.LieFlat:
                case PatientPose.SitLeanForward:
                case PatientPose.PainfulAbdomen:
                case PatientPose.LieRightSide:
                case PatientPose.LieLeftSide:
                    status = false;
                    break;
            }

            if (_eyes != null)
            {
                _eyes.EnableHead(status);
            }
        }

        /// <summary>
        /// Bakes each body renderer's current skinned pose into a new mesh and gives it to the
        /// matching collider, so collisions follow the animated shape. The previous baked mesh is
        /// destroyed only after the collider has switched to the new one. AddCollider must have run
        /// first, since it fills all three arrays.
        /// </summary>
        public void RebakeBodyCollider()
        {
            for (var i = 0; i < _meshes.Length; i++)
            {
                if (_meshes[i] != null)
                {
                    var mesh = new Mesh();
                    _meshes[i].BakeMesh(mesh);
                    if (_colliders[i] is MeshCollider collider)
                        collider.sharedMesh = mesh;
                    if (_bakedMeshes[i] != null)
                        UnityEngine.Object.Destroy(_bakedMeshes[i]);
                    _bakedMeshes[i] = mesh;
                }
            }
        }

        #region Dialog
        
        /// <summary>
        /// Starts a dialog.
        /// </summary>
        /// <param name="id">ID of the state in the Register.</param>
        /// <param name="playerText">Player text.</param>
        /// <param name="patientText">Patient text.</param>
        /// <param name="withCheckingPrevious">Skip the dialog if the player text equals the previous one.</param>
        /// <param name="cancellationToken">Unity cancellation token</param>
        public async UniTask StartDialogAsync(string id, string playerText, string patientText,
            bool withCheckingPrevious = true, CancellationToken cancellationToken = default)
        {
            // Shows and speaks a player line and then a patient line, and finally registers
            // dialog_{id}. When withCheckingPrevious is true and playerText equals the last
            // started line, the method returns at once, so the line is neither spoken nor
            // registered again.
            if (_lastPlayerText == playerText &
                withCheckingPrevious)
            {
                return;
            }

            _modules.Speaker.StopSpeaking();

            await UniTask.WaitUntil(() => !isDialogInProgress, cancellationToken: cancellationToken);
            await UniTask.WaitUntil(() => !_modules.MessageHintController.IsActive, cancellationToken: cancellationToken);

            // Recorded before speaking starts. A second call with the same text that arrives while
            // this one is still speaking is skipped as a repeat.
            _lastPlayerText = playerText;
            // Starts from the skip mode and is turned on below when neither text passes IsCorrect.
            // Either way, the panel and speech are bypassed and only registration and cleanup run.
            var isSimulateSpeakerDelayEnabled = _isSkipDialogModeEnabled;

            isDialogInProgress = true;
            
            // Cancelling mid-dialog closes the panel and frees the dialog flag.
            var dialogRegistration = cancellationToken.Register(() =>
            {
                _modules.MessageHintController.SetText(string.Empty, CharacterType.Environment);
                _modules.MessageHintController.SetActivePanel(false);
                isDialogInProgress = false;
            });

            if (!playerText.IsCorrect() && !patientText.IsCorrect())
            {
                isSimulateSpeakerDelayEnabled = true;
            }

            if (!isSimulateSpeakerDelayEnabled && !_isSkipDialogModeEnabled)
            {
                FollowPlayer(true, true);
                _modules.MessageHintController.SetActivePanel(true);
                if (playerText.IsCorrect())
                {
                    // Case variables are substituted into each line before it is shown and spoken.
                    playerText = _modules.Data.FormatCaseVariables(playerText);
                    if (!_isSkipDialogModeEnabled)
                    {
                        _modules.MessageHintController.SetText(playerText, CharacterType.Player);
                        // The player line is spoken with no AudioSource. The patient line uses the
                        // model's source, which also feeds SALSA lip-sync when lip-sync was set
                        // up.
                        await _modules.Speaker.SpeakPreloaded(playerText, CharacterType.Player, null, cancellationToken);
                        await UniTask.Delay(TimeSpan.FromSeconds(0.2f), cancellationToken: cancellationToken);
                    }
                }

                if (patientText.IsCorrect())
                {
                    patientText = _modules.Data.FormatCaseVariables(patientText);
                    if (!_isSkipDialogModeEnabled)
                    {
                        _modules.MessageHintController.SetText(patientText, CharacterType.Patient);
                        await _modules.Speaker.SpeakPreloaded(patientText, CharacterType.Patient, _audioSource, cancellationToken);
                        await UniTask.Delay(TimeSpan.FromSeconds(0.2f), cancellationToken: cancellationToken);
                    }
                }
                // After the exchange, the eyes go back to following the player with affinity on.
                FollowPlayer(true, false);
            }

            dialogRegistration.Dispose();

            // Registration happens after speech, so cancelling mid-speech skips the
            // registration; the cancellation callback above resets isDialogInProgress.
            if (id.IsCorrect())
            {
                _modules.ProgressTracker.TriggerProcessor.RegisterTriggerInvoke($"dialog_{id}", true, true, true);
            }

            // Clears and hides the panel and frees the busy flag, whether or not anything was
            // spoken.
            _modules.MessageHintController.SetText(string.Empty, CharacterType.Environment);
            _modules.MessageHintController.SetActivePanel(false);
            isDialogInProgress = false;
        }

        /// <summary>
        /// Start single player phrase followed by the patient phrases.
        /// </summary>
        /// <param name="ids">List of state IDs in the Register.</param>
        /// <param name="playerText">Player text.</param>
        /// <param name="patientTextList">List of patient phrases, spoken one after another</param>
        /// <param name="isRegisterSilently">Don't show hint and don't play audio</param>
        /// <param name="token">Unity cancellation token</param>
        public async UniTask StartMultipleDialogAsync(List<string> ids, string playerText,
            List<string> patientTextList, bool isRegisterSilently = false, CancellationToken token = default)
        {
            // Unlike StartDialogAsync, this method does not stop the speaker, check for a repeated
            // line or wait for the hint panel; it only waits for the busy flag. One player line is
            // followed by each patient line that passes IsCorrect, in order, with 0.2 s between
            // them.
            await UniTask.WaitUntil(() => !isDialogInProgress, cancellationToken: token);

            isDialogInProgress = true;

            // Cancelling mid-dialog closes the panel and frees the dialog flag.
            var dialogRegistration = token.Register(() =>
            {
                _modules.MessageHintController.SetText(string.Empty, CharacterType.Environment);
                _modules.MessageHintController.SetActivePanel(false);
                isDialogInProgress = false;
            });

            FollowPlayer(true, true);

            // Silent mode skips the panel and speech, but every id is still registered below.
            if (!isRegisterSilently && !_isSkipDialogModeEnabled)
            {

                _modules.MessageHintController.SetActivePanel(true);

                if (playerText.IsCorrect() && !_isSkipDialogModeEnabled)
                {
                    playerText = _modules.Data.FormatCaseVariables(playerText);
                    if (!_isSkipDialogModeEnabled)
                    {
                        _modules.MessageHintController.SetText(playerText, CharacterType.Player);
                        await _modules.Speaker.SpeakPreloaded(playerText, CharacterType.Player, null, token);
                        await UniTask.Delay(TimeSpan.FromSeconds(0.2f), cancellationToken: token);
                    }
                }

                foreach (var patientText in patientTextList)
                {
                    if (patientText.IsCorrect() && !_isSkipDialogModeEnabled)
                    {
                        var selectedPatientText = _modules.Data.FormatCaseVariables(patientText);
                        if (!_isSkipDialogModeEnabled)
                        {
                            _modules.MessageHintController.SetText(selectedPatientText, CharacterType.Patient);
                            await _modules.Speaker.SpeakPreloaded(selectedPatientText, CharacterType.Patient, _audioSource, token);
                            await UniTask.Delay(TimeSpan.FromSeconds(0.2f), cancellationToken: token);
                        }
                    }
                }
            }

            dialogRegistration.Dispose();

            _modules.MessageHintController.SetText(string.Empty, CharacterType.Environment);
            _modules.MessageHintController.SetActivePanel(false);

            FollowPlayer(true, false);

            // Registers each id after the panel has closed. For ids a and b this fires dialog_a
            // and then dialog_b, and any id that fails IsCorrect is skipped.
            foreach (var id in ids.Where(id => id.IsCorrect()))
            {
                _modules.ProgressTracker.TriggerProcessor.RegisterTriggerInvoke($"dialog_{id}", true, true, true);
            }

            isDialogInProgress = false;
        }


        public void SetSkipDialogModeEnabled(bool enabledStatus)
        {
            // The dialog methods read this field at each check, so a change takes effect at the
            // next check in a dialog that is already running.
            _isSkipDialogModeEnabled = enabledStatus;
        }

        
        /// <summary>
        /// Plays an AI answer with its audio clip through the patient's AudioSource. It stops the
        /// speaker and waits for the busy flag and the hint panel. The panel then shows the answer
        /// with case variables filled in, while the speaker gets the unformatted answer with the
        /// clip. In skip mode nothing is shown or played, but the panel and flag are still reset.
        /// </summary>
        public async UniTask PatientAiSpeech(LlmTtsDialog dialog, CancellationToken cancellationToken = default)
        {
            _modules.Speaker.StopSpeaking();

            await UniTask.WaitUntil(() => !isDialogInProgress, cancellationToken: cancellationToken);
            await UniTask.WaitUntil(() => !_modules.MessageHintController.IsActive, cancellationToken: cancellationToken);
            
            // Clearing the stored player line means the next StartDialogAsync is not skipped as a
            // repeat of a line asked before this answer.
            _lastPlayerText = null;

            isDialogInProgress = true;

            var phraseText = dialog.Answer;

            if (!_isSkipDialogModeEnabled)
            {
                FollowPlayer(true, true);
                _modules.MessageHintController.SetActivePanel(true);
                phraseText = _modules.Data.FormatCaseVariables(phraseText);
                _modules.MessageHintController.SetText(phraseText, CharacterType.Patient);
                var audioSource = await dialog.GetAudioClip();
                await _modules.Speaker.SpeakAudioClip(dialog.Answer, audioSource, _audioSource, cancellationToken);
                FollowPlayer(true, false);
            }

            _modules.MessageHintController.SetText(string.Empty, CharacterType.Environment);
            _modules.MessageHintController.SetActivePanel(false);
            isDialogInProgress = false;
        }
        #endregion

        #region Anim Commands

        /// <summary>
        /// Activates target animation command.
        /// </summary>
        /// <param name="command">Target animation command.</param>
        /// <param name="doctorSpeak">Doctor should speak?</param>
        /// <param name="withRegister">Register this anim command for books?</param>
        /// <param name="token">Unity cancellation token.</param>
        public async UniTask ActivateAnimCommand(PatientAnimCommands command, bool doctorSpeak,
            bool withRegister = true, CancellationToken token = default)
        {
            // Yields once before and once after the command. Pose commands map to fixed state ids
            // 1 to 8 and register through LaunchPatientStateById. Head and hand commands register
            // their state name afterward when withRegister is true; for example, HandsToBackOfHead
            // plays and registers HandsBehindHead.
            await UniTask.Yield();

            // Preparing
            var registerID = string.Empty;

            // Launching
            switch (command)
            {
                case PatientAnimCommands.StandUp:
                    await LaunchPatientStateById(1, doctorSpeak, withRegister: withRegister, token: token);
                    break;
                case PatientAnimCommands.BackTest:
                    await LaunchPatientStateById(3, doctorSpeak, withRegister: withRegister, token: token);
                    break;
                case PatientAnimCommands.SitDown:
                    await LaunchPatientStateById(2, doctorSpeak, withRegister: withRegister, token: token);
                    break;
                case PatientAnimCommands.BackTest2:
                    await LaunchPatientStateById(4, doctorSpeak, withRegister: withRegister, token: token);
                    break;
                case PatientAnimCommands.PainfulAbdomen:
                    await LaunchPatientStateById(5, doctorSpeak, withRegister: withRegister, token: token);
                    break;
                case PatientAnimCommands.LieLeftSide:
                    await LaunchPatientStateById(6, doctorSpeak, withRegister: withRegister, token: token);
                    break;
                case PatientAnimCommands.LieRightSide:
                    await LaunchPatientStateById(7, doctorSpeak, withRegister: withRegister, token: token);
                    break;
                case PatientAnimCommands.LieDownKnees:
                    await LaunchPatientStateById(8, doctorSpeak, withRegister: withRegister, token: token);
                    break;
                case PatientAnimCommands.HandsDown:
                    await ControlHands("HandsDown", token);
                    registerID = "HandsDown";
                    break;
                case PatientAnimCommands.HandsToBackOfHead:
                    await ControlHands("HandsBehindHead", token);
                    registerID = "HandsBehindHead";
                    break;
                case PatientAnimCommands.HandsForwardPalmsUp:
                    await ControlHands("HandsForwardPalmsUp", token);
                    registerID = "HandsForwardPalmsUp";
                    break;
                case PatientAnimCommands.HandsForwardPalmsDown:
                    await ControlHands("HandsForwardPalmsDown", token);
                    registerID = "HandsForwardPalmsDown";
                    break;
                case PatientAnimCommands.HandsOnChest:
                    await ControlHands("HandsOnChest", token);
                    registerID = "HandsOnChest";
                    break;
                case PatientAnimCommands.HeadStraight:
                    await ControlHead("HeadStraight", token);
                    // HeadStraight waits an extra second before registering.
                    await UniTask.Delay(TimeSpan.FromSeconds(1), cancellationToken: token);
                    registerID = "HeadStraight";
                    break;
                case PatientAnimCommands.HeadToRight:
                    await ControlHead("HeadRight", token);
                    registerID = "HeadRight";
                    break;
                case PatientAnimCommands.HeadToLeft:
                    await ControlHead("HeadLeft", token);
                    registerID = "HeadLeft";
                    break;
            }

            // Pose commands leave registerID empty, so they are not registered a second time here.
            if (!string.IsNullOrEmpty(registerID) & withRegister)
            {
                _modules.ProgressTracker.TriggerProcessor.RegisterTriggerInvoke(registerID, true, true, true);
            }

            await UniTask.Yield();
        }

        #endregion

        /// <summary>
        /// Blends the animator's Hands layer. HandsDown fades the weight from 1 to 0 and then plays
        /// Idle, or only rebakes if the weight is already under 0.1. Any other state is skipped
        /// when it is already playing. Otherwise the layer is first lowered through HandsDown if it
        /// is near full weight, and the new state is played and faded from 0 to 1. With speed 1 a
        /// blend lasts about one second, roughly 60 frames at 60 fps.
        /// </summary>
        private async UniTask ControlHands(string state, CancellationToken token = default)
        {
            if (_animator == null)
            {
                return;
            }

            var layerIndex = _animator.GetLayerIndex("Hands");
            var speed = 1f;
            (int, int) weights;
            if (state == "HandsDown")
            {
                if (Math.Abs(_animator.GetLayerWeight(layerIndex)) < 0.1f)
                {
                    RebakeBodyCollider();
                    return;
                }

                weights = (1, 0);
            }
            else
            {
                if (_animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(state))
                {
                    return;
                }

                // The recursive HandsDown call fades the current pose out and plays Idle before
                // the new state starts.
                if (Math.Abs(_animator.GetLayerWeight(layerIndex) - 1f) < 0.1f)
                {
                    await ControlHands("HandsDown", token);
                }

                _animator.Play(state, layerIndex);
                weights = (0, 1);
            }

            var elapsed = 0f;
            while (elapsed <= 1f)
            {
                _animator.SetLayerWeight(layerIndex, Mathf.SmoothStep(weights.Item1, weights.Item2, elapsed / 1f));
                elapsed += Time.deltaTime * speed;
                await UniTask.Yield(token);
            }

            if (state == "HandsDown")
            {
                _animator.Play("Idle", layerIndex);
            }

            // Recorded only after a finished blend; the early returns above leave it unchanged.
            CurrentPositionHands = state;
            RebakeBodyCollider();
        }
    }
}
