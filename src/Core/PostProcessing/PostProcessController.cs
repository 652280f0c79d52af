using UnityEngine;

namespace Core.PostProcessing
{
    /// <summary>
    /// Turns the post-processing effects (the effect volumes under this object) on or off and
    /// remembers the choice in "POST_FX" (on unless switched off).
    /// </summary>
    public class PostProcessController : MonoBehaviour
    {
        private const string PrefKey = "POST_FX";

        [SerializeField] private GameObject effectsRoot;

        public bool Enabled { get; private set; }

        private void Awake()
        {
            Apply(PlayerPrefs.GetInt(PrefKey, 1) == 1);
        }

        public void EnablePostFX(bool enable)
        {
            PlayerPrefs.SetInt(PrefKey, enable ? 1 : 0);
            PlayerPrefs.Save();
            Apply(enable);
        }

        private void Apply(bool enable)
        {
            Enabled = enable;
            effectsRoot.SetActive(enable);
        }
    }
}
