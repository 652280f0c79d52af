/*
 * Sets up and drives a parent character in a diagnostic scene. Init collects the model's
 * transforms and tagged action points, then adds a body collider, animates a skin detail map at
 * the patient's pulse rate, sets animator layer weights from the visual-exam check-ups, and adds
 * SALSA lip-sync and eye components when the rig has the needed blend shapes and bones.
 * ActivateAnimCommand later moves the model to an action point, plays a state, changes clothing
 * and body submeshes, and rebakes the collider. Init must run before the other public methods,
 * because they rely on the lookups and components it builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Diagnostic.Characters.Patient;
using Core.PlayerManager;
using Core.Books.V2;
using UnityEngine;
using Cysharp.Threading.Tasks;
using CrazyMinnow.SALSA;
using Input = UnityEngine.Input;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

namespace Core.Diagnostic.Characters.Parent
{
    /// <summary>
    /// A scene component. The model and audioSource fields are read by Init, and SetupSalsa may
    /// replace audioSource with a new AudioSource.
    /// </summary>
    public class ParentController : MonoBehaviour
    {
        public Transform model;
        public AudioSource audioSource;

        /// <summary>
        /// Holds only direct children tagged "ContactPoint", keyed by object name. If two share a
        /// name, the first one is kept.
        /// </summary>
        private readonly Dictionary<string, Transform> _actionPointById = new();
        /// <summary>
        /// The order matters to ShowClothesHelper: the first four names are switched on and the
        /// last two are switched off.
        /// </summary>
        private readonly string[] _clothes = new string[6]
        {
            "Top",
            "Bottom",
            "Shoes",
            "Hat",
            "Pants",
            "Bra"
        };

        /// <summary>
        /// Maps every transform under this object, including the root, by name, keeping the first
        /// of any duplicates. GetBone, ShowClothesHelper and AddCollider look bones and clothing up
        /// here.
        /// </summary>
        private Dictionary<string, Transform> _allChildren;
        private SkinnedMeshRenderer[] _meshes;
        private DiagnosticController _diagnosticController;
        private IPlayerManager _playerManager;
        private Collider[] _colliders;
        private Animator _animator;
        /// <summary>
        /// Each entry is a mesh, the triangle indices of one of its submeshes, and that submesh
        /// index. RestoreHiddenMat fills it on its first call, so later calls can clear or put back
        /// the same triangles.
        /// </summary>
        private List<(Mesh, int[], int)> _savedMeshes;
        private Eyes _eyes;
        /// <summary>
        /// A child of the chest bone, half a unit up and one unit forward in local space.
        /// LaunchState points the eyes at it so the gaze stays ahead while the model is moved.
        /// </summary>
        private Transform _frontLookAim;
        private Salsa _salsa;

        /// <summary>
        /// Shader property IDs are computed once and shared by all instances, so the pulsing loops
        /// don't hash the property names every frame.
        /// </summary>
        private static readonly int DetailMask = Shader.PropertyToID("_DetailMask");
        private static readonly int DetailNormalMap = Shader.PropertyToID("_DetailNormalMap");
        private static readonly int DetailNormalMapScale = Shader.PropertyToID("_DetailNormalMapScale");

        /// <summary>
        /// The order of steps matters. AddCollider needs _animator and _allChildren, StartPulsing
        /// and SetupAdditionalAnimations read the controller's runtime data, and
        /// SetupSalsa/SetupEyes use _allChildren and the player manager.
        /// </summary>
        public void Init(DiagnosticController diagnosticController, IPlayerManager playerManager)
        {
            _diagnosticController = diagnosticController;
            _playerManager = playerManager;

            // With no model, only the two references are stored. The lookups stay empty and
            // _animator stays null, so later calls find no action point and LaunchState stops at
            // its animator check.
            if (model == null)
                return;

            // Iterating a Transform enumerates its direct children only, so tagged points deeper
            // in the hierarchy are ignored.
            foreach (var actionPoint in this.transform)
            {
                var childTransform = (Transform)actionPoint;
                if (!childTransform.CompareTag("ContactPoint"))
                    continue;
                
                _actionPointById.TryAdd(childTransform.name, childTransform);
            }

            _animator = GetComponentInChildren<Animator>();
            // Keeps the animator updating while the character is off screen, so poses stay current
            // for the collider rebake.
            _animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

            _allChildren = new Dictionary<string, Transform>();
            foreach (var trans in transform.GetComponentsInChildren<Transform>())
            {
                // TryAdd keeps the first transform found for a name. Later duplicates are logged
                // and can't be reached by name lookups.
                if (!_allChildren.TryAdd(trans.name, trans))
                {
                    Debug.LogError($"[ParentAssetInit] -> FINDED DUPLICATE -> {trans.name}");
                }
            }

            AddCollider();
            StartPulsing();

            SetupAdditionalAnimations();
            SetupSalsa();
        }

        private void SetupAdditionalAnimations()
        {
            // Without this check-up in the runtime data, both extra layers keep the weights set in
            // the animator asset.
            if (!_diagnosticController.RuntimeData.CheckUpsById.TryGetValue("5831", out var visualExam))
                return;

            var visualExamCheckUps = visualExam.Children;

            // Each layer gets weight 1 only when the nested check-up exists, and 0 otherwise.
            // Either way, the weight from the asset is overwritten.
            _animator.SetLayerWeight(
                _animator.GetLayerIndex("Eye"), IsCheckUpPresent("6896", "6552", visualExamCheckUps) ? 1 : 0);
            _animator.SetLayerWeight(
                _animator.GetLayerIndex("HandsCrooked"),
                IsCheckUpPresent("6884", "6864", visualExamCheckUps) ? 1 : 0);
        }

        /// <summary>
        /// Searches two levels: a group with groupId among the visual exam's children, then
        /// checkUpId among that group's children. Any null step along the way gives false instead
        /// of throwing.
        /// </summary>
        private static bool IsCheckUpPresent(string checkUpId, string groupId, IEnumerable<CheckUpRef> visualExamCheckUps)
        {
            return visualExamCheckUps
                ?.FirstOrDefault(x => x.Id == groupId)
                ?.Children
                ?.FirstOrDefault(x => x.Id == checkUpId) is not null;
        }

        /// <summary>
        /// Only Stand and HighTemp trigger a state. Any other command just yields twice and
        /// returns. The token is passed on to LaunchState's waits.
        /// </summary>
        public async UniTask ActivateAnimCommand(
            PatientAnimCommands command, CancellationToken token = default)
        {
            // Yields before and after the switch, so the work and the return each resume on a
            // later player-loop update.
            await UniTask.Yield();
            switch (command)
            {
                case PatientAnimCommands.Stand:
                    await LaunchState("stand", "StandPoint", token);
                    break;
                case PatientAnimCommands.HighTemp:
                    await LaunchState("sit_parent", "SitPoint", token);
                    break;
            }

            await UniTask.Yield();
        }

        private void StartPulsing()
        {
            // Collects the shared materials that use the named pulsing shader and already have a
            // detail normal map. Changes to these materials reach every renderer that shares them.
            var skinMaterials = GetComponentsInChildren<SkinnedMeshRenderer>()
                .SelectMany(skinnedMeshRenderer => skinnedMeshRenderer.sharedMaterials,
                    (skinnedMeshRenderer, smrSharedMaterial) => new
                    {
                        skinnedMeshRenderer,
                        smrSharedMaterial
                    })
                .Where(a => a.smrSharedMaterial.shader.name == "Universal Render Pipeline/2Lit" &&
                            a.smrSharedMaterial.GetTexture(DetailNormalMap) != null)
                .Select(a => a.smrSharedMaterial)
                .ToList();

            if (skinMaterials.Count == 0)
                return;
            
            // A missing or non-numeric pulse string fails to parse and becomes 0. A negative
            // number parses and still animates, because only exactly zero is treated as no pulse.
            var speedParsed = int.TryParse(_diagnosticController.RuntimeData.Vitals.Pulse, out var parsedValue);
            var speed = speedParsed ? parsedValue : 0;

            // With no pulse, the detail normal strength is fixed at 1 and no loop is started.
            if (speed == 0)
            {
                skinMaterials.ForEach(material => { material.SetFloat(DetailNormalMapScale, 1); });
                return;
            }

            // Both loops run fire-and-forget on the player loop and stop on their own once every
            // material has been destroyed.
            if (Application.isMobilePlatform)
                PulsingMobile(skinMaterials, speed).Forget();
            else PulsingDesktop(skinMaterials, speed).Forget();
        }

        /// <summary>
        /// Instead of scaling the normal strength, the mobile path swaps which texture sits in the
        /// detail normal slot. It first takes both textures out of each material and fixes the
        /// scale at 1.
        /// </summary>
        private static async UniTaskVoid PulsingMobile(IEnumerable<Material> skinMaterials, int speed)
        {
            var bundles = skinMaterials.Select(material =>
                {
                    var mask = material.GetTexture(DetailMask);
                    var normalMap = material.GetTexture(DetailNormalMap);

                    // A material missing either texture is left unchanged and gets no bundle, so
                    // it takes no part in the swapping.
                    if (mask == null || normalMap == null) return null;

                    material.SetTexture(DetailMask, null);
                    material.SetTexture(DetailNormalMap, null);
                    material.SetFloat(DetailNormalMapScale, 1);

                    return new
                    {
                        material,
                        mask,
                        normalMap
                    };
                }).Where(bundle => bundle != null)
                .ToList();

            if (bundles.Count == 0)
                return;

            // The loop has no exit of its own. It ends only when the check below finds no material
            // still alive.
            while (true)
            {
                var isAnyLive = false;
                // The phase runs over 0 to 2 at an angular rate of speed times 0.06 radians per
                // second. For a pulse of 72 that is 4.32 rad/s, a period of about 1.45 s, split
                // into three bands by the thresholds below.
                var time = Mathf.Sin(Time.time * speed * 0.06f) + 1f;

                foreach (var bundle in bundles.Where(bundle => bundle.material != null))
                {
                    // Each band covers a third of the 0 to 2 range. Values up to 0.66 clear the
                    // slot, values up to 1.32 set the normal map, and the rest set the mask
                    // texture.
                    switch (time)
                    {
                        case <= 0.66f:
                            bundle.material.SetTexture(DetailNormalMap, null);
                            break;
                        case <= 1.32f:
                            bundle.material.SetTexture(DetailNormalMap, bundle.normalMap);
                            break;
                        case <= 2.0f:
                            bundle.material.SetTexture(DetailNormalMap, bundle.mask);
                            break;
                    }
                    
                    isAnyLive = true;
                }

                // Destroyed materials compare equal to null in Unity, so they are skipped. Once
                // none are left, the loop stops instead of yielding forever.
                if (!isAnyLive)
                    return;

                await UniTask.Yield();
            }
        }

        /// <summary>
        /// The desktop path keeps the normal map, drops the detail mask once, and then changes the
        /// normal strength each frame.
        /// </summary>
        private static async UniTaskVoid PulsingDesktop(List<Material> skinMaterials, int speed)
        {
            skinMaterials.ForEach(material => { material.SetTexture(DetailMask, null); });

            while (true)
            {
                var isAnyLive = false;
                foreach (var material in skinMaterials)
                {
                    if (material == null)
                        continue;

                    // The scale uses the same phase formula as the mobile path, so both platforms
                    // beat at the same rate for a given pulse.
                    var newKScale = Mathf.Sin(Time.time * speed * 0.06f) + 1;
                    // math.sin() принимает в качестве входного параметра значение в радианах, функция возвращает значение в диапазоне от -1 до 1. 
                    // math.sin(x) + 1 соответственно выставляет нам диапазон от 0 до 2
                    material.SetFloat(DetailNormalMapScale, newKScale);
                    isAnyLive = true;
                }

                // The loop stops when every material has been destroyed.
                if (!isAnyLive)
                    return;

                await UniTask.Yield();
            }
        }

        private void AddCollider()
        {
            // Looks up the bone mapped to the humanoid "Chest" slot. If the avatar has no such
            // mapping, FirstOrDefault returns a default HumanBone whose boneName is null, and the
            // aim object is left with no parent.
            var parentBoneName = _animator.avatar.humanDescription.human.FirstOrDefault(x => x.humanName == "Chest")
                .boneName;

            Transform newTransform = null;
            if (parentBoneName != null)
                _allChildren.TryGetValue(parentBoneName, out newTransform);
            // The new object is created at runtime and is not destroyed anywhere in this class.
            _frontLookAim = new GameObject("FrontLookAim").transform;
            _frontLookAim.SetParent(newTransform, false);
            _frontLookAim.localPosition = new Vector3(0, 0.5f, 1);

            // Only renderers on objects named exactly "CC_Base_Body" under the model get a
            // collider.
            _meshes = model.GetComponentsInChildren<SkinnedMeshRenderer>()
                .Where(x => x.gameObject.name == "CC_Base_Body")
                .ToArray();

            // _colliders lines up by index with _meshes, which RebakeBodyCollider relies on.
            _colliders = _meshes
                .Select(x => x.gameObject.AddComponent<MeshCollider>())
                .ToArray();
        }

        /// <summary>
        /// Bakes each body renderer's current skinned pose into a new mesh and gives it to the
        /// matching collider, so hits follow the animated body and not the bind pose.
        /// </summary>
        private void RebakeBodyCollider()
        {
            for (int i = 0; i < _meshes.Length; i++)
            {
                var mesh = new Mesh();
                if (_meshes[i] != null)
                {
                    _meshes[i].BakeMesh(mesh);
                    // The pattern match handles a missing entry, and the second check handles a
                    // collider that Unity has already destroyed.
                    if (_colliders[i] is MeshCollider coll && coll != null)
                        coll.sharedMesh = mesh;
                }
            }
        }

        /// <summary>
        /// Order of steps: hide the body and leg submeshes, steady the gaze, place the model, play
        /// the state, fix the clothing, look at the player, and rebake the collider once the
        /// animation has had time to run.
        /// </summary>
        private async UniTask LaunchState(string animName, string actionPointId, CancellationToken token = default)
        {
            // Passing false clears the cached submesh triangles. Nothing in this class calls it
            // with true.
            RestoreHiddenMat(isToRestore: false);
            // Turns off head randomness and aims the eyes at the forward aim point while the model
            // is moved.
            FollowPlayer(false, false, _frontLookAim, false);

            // A missing point leaves actionPoint null, so the model stays where it is and the
            // physics wait is skipped.
            _actionPointById.TryGetValue(actionPointId, out var actionPoint);
            if (actionPoint != null)
            {
                model.SetPositionAndRotation(actionPoint.position, actionPoint.rotation);
                // Waits for the next physics step after the move. A cancelled token ends the
                // method here, before the animation starts.
                await UniTask.WaitForFixedUpdate(token);
            }

            if (_animator == null)
                return;

            _animator.Play(animName);

            ShowClothesHelper();

            FollowPlayer(true, false, null);
            
            // Waits 0.3 s of scaled time in the Update loop so the new state has posed the body
            // before the collider is rebaked.
            await UniTask.Delay(System.TimeSpan.FromSeconds(0.3f), false, PlayerLoopTiming.Update, token);
            
            RebakeBodyCollider();
        }

        private void RestoreHiddenMat(bool isToRestore)
        {
            // The first call records, for each renderer, every submesh whose material name
            // contains "body" or "leg", together with its triangles. Later calls reuse that list.
            if (_savedMeshes is null)
            {
                _savedMeshes = new List<(Mesh, int[], int)>();
                var smrs = GetComponentsInChildren<SkinnedMeshRenderer>();
                foreach (var smr in smrs)
                {
                    var materials = smr.sharedMaterials;
                    for (int i = 0; i < materials.Length; i++)
                    {
                        var matName = materials[i].name.ToLower();
                        // SetTriangles later works on sharedMesh, so the change shows in every
                        // renderer that uses that mesh, not just this character's.
                        if (matName.Contains("body") || matName.Contains("leg"))
                            _savedMeshes.Add((smr.sharedMesh, smr.sharedMesh.GetTriangles(i), i));
                    }

                    // With submeshes emptied, the mesh bounds change. Updating bounds while off
                    // screen keeps the renderers from being culled on stale bounds.
                    smr.updateWhenOffscreen = true;
                }
            }

            // Destroyed meshes are skipped. When restoring, the saved indices go back into the
            // same submesh slot they came from.
            var meshesToAction = _savedMeshes.Where(x => x.Item1 != null);
            foreach (var item in meshesToAction)
                item.Item1.SetTriangles(isToRestore ? item.Item2 : Array.Empty<int>(), item.Item3);
        }

        private void ShowClothesHelper()
        {
            if (_allChildren is null)
                return;

            // Names are matched exactly against _allChildren. A piece the model lacks is skipped
            // without error.
            for (int i = 0; i < 4; i++)
            {
                _allChildren.TryGetValue(_clothes[i], out var transform);
                if (transform != null)
                    transform.gameObject.SetActive(true);
            }

            for (int i = 4; i < 6; i++)
            {
                _allChildren.TryGetValue(_clothes[i], out var transform);
                if (transform != null)
                    transform.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// With val true, the eyes track the player's look target and newTarget is ignored. With
        /// val false, they track newTarget, which may be null. isStraightLook turns affinity off in
        /// both cases.
        /// </summary>
        public void FollowPlayer(bool val, bool isStraightLook, Transform newTarget = null, bool isHeadRandom = true)
        {
            // _eyes exists only if SetupEyes found the blink shape and the head and eye bones.
            // Otherwise this call does nothing.
            if (_eyes == null)
                return;

            if (val)
            {
                _eyes.lookTarget = _playerManager.GetLookTarget();
                _eyes.useAffinity = !isStraightLook;
            }
            else
            {
                _eyes.useAffinity = !isStraightLook;
                _eyes.lookTarget = newTarget;
            }

            // Applied on both branches, so the default true turns head randomness back on unless
            // the caller passes false.
            _eyes.headRandom = isHeadRandom;
        }

        /// <summary>
        /// Lip-sync is added only when all seven mouth blend shapes and a jaw bone are found. In
        /// every case, SetupEyes still runs afterwards.
        /// </summary>
        private void SetupSalsa()
        {
            var smrs = GetComponentsInChildren<SkinnedMeshRenderer>();

            var hasLipOpen = GetSMRandBlendIndex("Lip_Open", smrs).Item2 != -1;
            var hasTongueRaise = GetSMRandBlendIndex("Tongue_Raise", smrs).Item2 != -1;
            var hasTongueOut = GetSMRandBlendIndex("Tongue_Out", smrs).Item2 != -1;
            var hasBottonLiteBite = GetSMRandBlendIndex("Mouth_Bottom_Lip_Bite", smrs).Item2 != -1;
            var hasOpen = GetSMRandBlendIndex("Open", smrs).Item2 != -1;
            var hasTight = GetSMRandBlendIndex("Tight", smrs).Item2 != -1;
            var hasLowerLipUnder = GetSMRandBlendIndex("Mouth_Bottom_Lip_Under", smrs).Item2 != -1;
            var hasJawRoot = GetBone("JawRoot") != null;

            // If any requirement is missing, no SALSA component is added and the character is left
            // without lip-sync.
            if (!hasLipOpen
                || !hasTongueRaise
                || !hasTongueOut
                || !hasBottonLiteBite
                || !hasOpen
                || !hasTight
                || !hasLowerLipUnder
                || !hasJawRoot)
            {
                SetupEyes(smrs);
                return;
            }

            var go = model.gameObject;
            _salsa = go.AddComponent<Salsa>();
            // Replaces whatever AudioSource was assigned to the public field with a new one on the
            // model, and that new one feeds the lip-sync.
            audioSource = go.AddComponent<AudioSource>();
            _salsa.audioSrc = audioSource;
            _salsa.queueProcessor = go.AddComponent<QueueProcessor>();
            _salsa.useTimingsOverride = false;
            _salsa.originalUpdateDelay = 0.08509f;
            _salsa.visemes.Clear();
            // Five visemes are built in the order etc, L, FV, O, AI. The trigger values set later
            // index into the visemes list by this order.
            _salsa.visemes.Add(new LipsyncExpression("etc",
                new InspectorControllerHelperData(),
                0f, true));
            // Each new expression starts with one component and one controller variable. Index 0
            // is filled in directly, and the extra ones are added in pairs below.
            var expData = _salsa.visemes[0].expData;
            var smrData = GetSMRandBlendIndex("Lip_Open", smrs);
            expData.components[0].durationOn = 0.084f;
            expData.components[0].durationOff = 0.105f;
            expData.controllerVars[0].smr = smrData.Item1;
            expData.controllerVars[0].blendIndex = smrData.Item2;
            _salsa.visemes.Add(new LipsyncExpression("L",
                new InspectorControllerHelperData(),
                0f, true));
            expData = _salsa.visemes[1].expData;
            expData.components[0].durationOn = 0.084f;
            expData.components[0].durationOff = 0.105f;
            expData.components[0].controlType = ExpressionComponent.ControlType.Bone;
            var bone = GetBone("JawRoot");
            expData.controllerVars[0].bone = bone;
            expData.controllerVars[0].StoreStartTform();
            expData.controllerVars[0].StoreEndTform();
            // The jaw end pose is the current bone rotation plus -5.416 degrees about z. Both
            // start and end are stored from the pose at setup time, so the offset is relative to
            // that pose.
            expData.controllerVars[0].endTform.rot =
                Quaternion.Euler(expData.controllerVars[0].endTform.rot.eulerAngles +
                                 new Vector3(0, 0, -5.416f));
            // A controller variable and a component are added together so that index 1 in both
            // lists describes the same tongue shape.
            expData.controllerVars.Add(new InspectorControllerHelperData());
            expData.components.Add(new ExpressionComponent());
            expData.components[1].name = "component 1";
            expData.components[1].durationOn = 0.084f;
            expData.components[1].durationOff = 0.105f;
            expData.components[1].easing = LerpEasings.EasingType.Quartic;
            expData.components[1].controlType = ExpressionComponent.ControlType.Shape;
            smrData = GetSMRandBlendIndex("Tongue_Raise", smrs);
            expData.controllerVars[1].smr = smrData.Item1;
            expData.controllerVars[1].blendIndex = smrData.Item2;
            expData.controllerVars.Add(new InspectorControllerHelperData());
            expData.components.Add(new ExpressionComponent());
            expData.components[2].name = "component 2";
            expData.components[2].durationOn = 0.084f;
            expData.components[2].durationOff = 0.105f;
            expData.components[2].easing = LerpEasings.EasingType.Quartic;
            expData.components[2].controlType = ExpressionComponent.ControlType.Shape;
            smrData = GetSMRandBlendIndex("Tongue_Out", smrs);
            expData.controllerVars[2].smr = smrData.Item1;
            expData.controllerVars[2].blendIndex = smrData.Item2;
            // FV uses only blend shapes: the lower lip going under on index 0 and the lip bite on
            // index 1.
            _salsa.visemes.Add(new LipsyncExpression("FV",
                new InspectorControllerHelperData(),
                0f, true));
            expData = _salsa.visemes[2].expData;
            smrData = GetSMRandBlendIndex("Mouth_Bottom_Lip_Under", smrs);
            expData.controllerVars[0].smr = smrData.Item1;
            expData.controllerVars[0].blendIndex = smrData.Item2;
            expData.controllerVars.Add(new InspectorControllerHelperData());
            expData.components.Add(new ExpressionComponent());
            expData.components[1].name = "component 1";
            expData.components[1].durationOn = 0.084f;
            expData.components[1].durationOff = 0.105f;
            expData.components[1].easing = LerpEasings.EasingType.Quartic;
            expData.components[1].controlType = ExpressionComponent.ControlType.Shape;
            smrData = GetSMRandBlendIndex("Mouth_Bottom_Lip_Bite", smrs);
            expData.controllerVars[1].smr = smrData.Item1;
            expData.controllerVars[1].blendIndex = smrData.Item2;
            // O reuses the jaw bone found for L, with the same -5.416 degree rotation, and adds a
            // tight-mouth shape.
            _salsa.visemes.Add(new LipsyncExpression("O",
                new InspectorControllerHelperData(),
                0f, true));
            expData = _salsa.visemes[3].expData;
            expData.components[0].durationOn = 0.084f;
            expData.components[0].durationOff = 0.105f;
            expData.components[0].controlType = ExpressionComponent.ControlType.Bone;
            expData.controllerVars[0].bone = bone;
            expData.controllerVars[0].StoreStartTform();
            expData.controllerVars[0].StoreEndTform();
            expData.controllerVars[0].endTform.rot =
                Quaternion.Euler(expData.controllerVars[0].endTform.rot.eulerAngles +
                                 new Vector3(0, 0, -5.416f));
            expData.controllerVars.Add(new InspectorControllerHelperData());
            expData.components.Add(new ExpressionComponent());
            expData.components[1].name = "component 1";
            expData.components[1].durationOn = 0.084f;
            expData.components[1].durationOff = 0.105f;
            expData.components[1].easing = LerpEasings.EasingType.Quartic;
            expData.components[1].controlType = ExpressionComponent.ControlType.Shape;
            smrData = GetSMRandBlendIndex("Tight", smrs);
            expData.controllerVars[1].smr = smrData.Item1;
            expData.controllerVars[1].blendIndex = smrData.Item2;
            // Limits the tight shape to 54.86 percent, stored as the fraction 0.5486.
            expData.controllerVars[1].maxShape = 54.86f / 100.0f;
            // AI opens the jaw further than L and O, by -7.348 degrees about z, and adds the Open
            // shape.
            _salsa.visemes.Add(new LipsyncExpression("AI",
                new InspectorControllerHelperData(),
                0f, true));
            expData = _salsa.visemes[4].expData;
            expData.components[0].durationOn = 0.084f;
            expData.components[0].durationOff = 0.105f;
            expData.components[0].controlType = ExpressionComponent.ControlType.Bone;
            expData.controllerVars[0].bone = bone;
            expData.controllerVars[0].StoreStartTform();
            expData.controllerVars[0].StoreEndTform();
            expData.controllerVars[0].endTform.rot =
                Quaternion.Euler(expData.controllerVars[0].endTform.rot.eulerAngles +
                                 new Vector3(0, 0, -7.348f));
            expData.controllerVars.Add(new InspectorControllerHelperData());
            expData.components.Add(new ExpressionComponent());
            expData.components[1].name = "component 1";
            expData.components[1].durationOn = 0.084f;
            expData.components[1].durationOff = 0.105f;
            expData.components[1].easing = LerpEasings.EasingType.Quartic;
            expData.components[1].controlType = ExpressionComponent.ControlType.Shape;
            smrData = GetSMRandBlendIndex("Open", smrs);
            expData.controllerVars[1].smr = smrData.Item1;
            expData.controllerVars[1].blendIndex = smrData.Item2;
            // Triggers rise in viseme order, from 0.013 for etc to 0.513 for AI.
            _salsa.visemes[0].trigger = 0.013f;
            _salsa.visemes[1].trigger = 0.116f;
            _salsa.visemes[2].trigger = 0.291f;
            _salsa.visemes[3].trigger = 0.397f;
            _salsa.visemes[4].trigger = 0.513f;
            // Rebuilds the runtime controllers from the expression data edited above. Changes made
            // after this call would not be picked up.
            _salsa.UpdateExpressionControllers();

            SetupEyes(smrs);
        }

        /// <summary>
        /// Builds head, eye and eyelid control. It runs only when the blink shape and the head and
        /// both eye bones are found, and otherwise leaves _eyes null.
        /// </summary>
        private void SetupEyes(SkinnedMeshRenderer[] smrs)
        {
            var hasEyeBlink = GetSMRandBlendIndex("Eye_Blink", smrs).Item2 != -1;
            var hasHead = GetBone("Head") != null;
            var hasLEye = GetBone("L_Eye") != null;
            var hasREye = GetBone("R_Eye") != null;
            if (!hasEyeBlink || !hasHead || !hasLEye || !hasREye)
                return;

            var go = model.gameObject;
            _eyes = go.AddComponent<Eyes>();
            _eyes.characterRoot = model;
            // Reuses the queue processor that SetupSalsa added, so lip-sync and eyes share one on
            // the model. A new one is added only when SetupSalsa bailed out.
            _eyes.queueProcessor = go.GetComponent<QueueProcessor>();
            if (_eyes.queueProcessor == null)
                _eyes.queueProcessor = go.AddComponent<QueueProcessor>();
            _eyes.lookTarget = _playerManager.GetLookTarget();
            _eyes.affinityPercentage = 0.4f;
            _eyes.useAffinity = true;

            //Head look
            _eyes.BuildHeadTemplate(Eyes.HeadTemplates.HeadTwoBones);
            // GetBone matches by case-insensitive substring, so "Head" resolves to the first name
            // found that contains "head".
            _eyes.heads[0].expData.controllerVars[0].bone = GetBone("Head");
            _eyes.heads[0].expData.components[0].easing = LerpEasings.EasingType.Cubic;
            _eyes.heads[0].expData.components[0].durationOn = 3.3f;
            _eyes.heads[0].expData.components[0].durationOff = 0.2f;
            _eyes.heads[0].expData.components[0].isAnimatorControlled = true;
            // Limits head turns to 45 and 60 degrees on the first two axes, with none on the
            // third.
            _eyes.headClamp = new Vector3(45, 60, 0);

            //Eye look
            _eyes.BuildEyeTemplate(Eyes.EyeTemplates.SingleBoneEyes);

            // Remove the extra Eye look controller expression since we are using defaults for this model.
            _eyes.RemoveExpression(ref _eyes.eyes, 2);
            _eyes.eyes[0].expData.controllerVars[0].bone = GetBone("L_Eye");
            _eyes.eyes[1].expData.controllerVars[0].bone = GetBone("R_Eye");
            // Limits eye turns to 5 and 45 degrees on the first two axes.
            _eyes.eyeClamp = new Vector3(5, 45);

            //Eyelids
            _eyes.BuildEyelidTemplate(Eyes.EyelidTemplates.ShapekeyBlink);
            // Eyelids follow the eyes' vertical movement as well as blinking.
            _eyes.eyelidSelection = Eyes.EyelidSelection.EyelidTrack;

            //Remove default Trakcing lids we are not using a 3rd shapekey for tracking
            _eyes.RemoveExpression(ref _eyes.blinklids, 1);

            // The same renderer and blend index drive both blink slots and the tracking lid.
            var smrData = GetSMRandBlendIndex("Eye_Blink", smrs);
            //Blink
            _eyes.blinklids[0].expData.controllerVars[0].smr = smrData.Item1;
            _eyes.blinklids[0].expData.controllerVars[0].blendIndex = smrData.Item2;
            _eyes.blinklids[0].expData.components[0].durationOn = 0.02f;
            _eyes.blinklids[0].expData.components[0].durationHold = 0.05f;
            _eyes.blinklids[0].expData.controllerVars[1].smr = smrData.Item1;
            _eyes.blinklids[0].expData.controllerVars[1].blendIndex = smrData.Item2;
            _eyes.blinklids[0].expData.components[1].durationOn = 0.02f;
            _eyes.blinklids[0].expData.components[1].durationHold = 0.05f;
            // The second blink component stays configured but disabled, so only the first one
            // animates the blink.
            _eyes.blinklids[0].expData.components[1].enabled = false;

            //Lid Track
            _eyes.EnableEyelidTrack(true);
            // Copying must come before the overrides below, which then change the tracking lid's
            // timing.
            _eyes.CopyBlinkToTrack();
            _eyes.eyelidPercentEyes = 0.03f;
            _eyes.tracklids[0].expData.controllerVars[0].smr = smrData.Item1;
            _eyes.tracklids[0].expData.controllerVars[0].blendIndex = smrData.Item2;
            _eyes.tracklids[0].expData.components[0].durationOn = 0.1f;
            _eyes.tracklids[0].expData.components[0].durationHold = 0.1f;

            // Each expression group is rebuilt from the edited data before Initialize, so the
            // components use these settings from the start.
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.heads);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.eyes);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.blinklids);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.tracklids);
            _eyes.Initialize();
        }

        /// <summary>
        /// Returns the first renderer, in array order, whose shared mesh has the named blend shape,
        /// along with its index. If none has it, the result is (null, -1), and callers test for the
        /// -1.
        /// </summary>
        private (SkinnedMeshRenderer, int) GetSMRandBlendIndex(string blendShapeName, SkinnedMeshRenderer[] skinMeshes)
        {
            foreach (var skinMesh in skinMeshes)
            {
                // The index is looked up a second time for the return value, giving the same
                // result as the check.
                if (skinMesh.sharedMesh.GetBlendShapeIndex(blendShapeName) != -1)
                    return (skinMesh, skinMesh.sharedMesh.GetBlendShapeIndex(blendShapeName));
            }

            return (null, -1);
        }

        /// <summary>
        /// Matches the name as a case-insensitive substring of any transform name. When several
        /// names match, the result depends on the dictionary's enumeration order. If nothing
        /// matches, the result is null.
        /// </summary>
        private Transform GetBone(string boneName) =>
            _allChildren
                .Where(child => child.Key.ToLower().Contains(boneName.ToLower()))
                .Select(child => child.Value)
                .FirstOrDefault();
    }
}
