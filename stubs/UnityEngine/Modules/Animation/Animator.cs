// Stand-in for UnityEngine.Animator and its enums (AnimatorCullingMode,
// AnimatorControllerParameterType): plain stand-ins written from this program's callers. No animation is evaluated here. Parameters keep their values (a trigger stays set until reset),
// layers are known by name as they are asked for (the base layer is 0), and each layer's current state is
// the last one played; its normalized time advances on the simulated clock over one second, as no
// controller here holds clips.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class Animator : Behaviour
    {
        private sealed class Parameter
        {
            public string Name;
            public AnimatorControllerParameterType Type;
            public float Value;
        }

        private sealed class Layer
        {
            public string Name;
            public float Weight;
            public string State;
            public double StartedAt;
            public float StartNormalized;
        }

        private readonly Dictionary<int, Parameter> _parameters = new Dictionary<int, Parameter>();
        private readonly List<Layer> _layers = new List<Layer> { new Layer { Name = "Base Layer", Weight = 1f, State = "" } };

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        private Avatar _avatar;
        // A blank placeholder model stands for a humanoid one: its avatar maps each humanoid bone to a blank
        // child of the model named after the bone, made when the avatar is first read, as a placeholder
        // holds the children asked of it. Any other animator's avatar is blank.
        public Avatar avatar
        {
            get
            {
                if (_avatar != null) return _avatar;
                if (!gameObject.IsPlaceholder) return _avatar = new Avatar();
                return _avatar = new Avatar(Enum.GetValues(typeof(HumanBodyBones)).Cast<HumanBodyBones>()
                    .Where(b => b != HumanBodyBones.LastBone).Select(b => b.ToString())
                    .Select(n => new HumanBone { humanName = n, boneName = (transform.Find(n) ?? Placeholders.BlankChild(n, transform).transform).name })
                    .ToArray());
            }
            set { _avatar = value; }
        }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }

        // CRC-32 of the name, as Unity hashes state and parameter names.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return (int)~crc;
        }

        private Parameter Param(int id, string name, AnimatorControllerParameterType type)
        {
            if (!_parameters.TryGetValue(id, out var p)) _parameters[id] = p = new Parameter { Name = name ?? id.ToString(), Type = type };
            return p;
        }
        public void SetFloat(int id, float value) { Param(id, null, AnimatorControllerParameterType.Float).Value = value; }
        public void SetTrigger(string name) { Param(StringToHash(name), name, AnimatorControllerParameterType.Trigger).Value = 1f; }
        public void SetTrigger(int id) { Param(id, null, AnimatorControllerParameterType.Trigger).Value = 1f; }
        public void ResetTrigger(string name) { Param(StringToHash(name), name, AnimatorControllerParameterType.Trigger).Value = 0f; }

        public int GetLayerIndex(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int index = _layers.FindIndex(l => l.Name == layerName);
            if (index >= 0) return index;
            _layers.Add(new Layer { Name = layerName, Weight = 0f, State = "" });
            return _layers.Count - 1;
        }
        public float GetLayerWeight(int layerIndex) { return LayerAt(layerIndex).Weight; }
        public void SetLayerWeight(int layerIndex, float weight) { LayerAt(layerIndex).Weight = weight; }

        private Layer LayerAt(int layerIndex)
        {
            if (layerIndex < 0 || layerIndex >= _layers.Count) throw new IndexOutOfRangeException("Invalid Layer Index '" + layerIndex + "'");
            return _layers[layerIndex];
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            var target = LayerAt(layer < 0 ? 0 : layer);
            if (target.State == stateName && float.IsNegativeInfinity(normalizedTime)) return;
            target.State = stateName ?? "";
            target.StartedAt = Time.timeAsDouble;
            target.StartNormalized = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var layer = LayerAt(layerIndex);
            const float length = 1f;
            float elapsed = (float)(Time.timeAsDouble - layer.StartedAt) * speed;
            return new AnimatorStateInfo
            {
                Name = layer.State,
                LayerName = layer.Name,
                length = length,
                normalizedTime = layer.StartNormalized + elapsed / length,
            };
        }

        public bool IsInTransition(int layerIndex)
        {
            LayerAt(layerIndex);
            return false;
        }

        public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return null; }

    }
}
