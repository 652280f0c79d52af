/*
 * Defines the player contract: an abstract MonoBehaviour base whose subclasses supply a camera, a
 * look target and three awaitable hand animations, plus an interface exposing the same calls and
 * an item anchor point.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.PlayerManager
{
    public abstract class PlayerController : MonoBehaviour
    {
        #region Animations
        /// <summary>
        /// Hashed once per type so subclasses can pass integer ids to the Animator instead of
        /// strings.
        /// </summary>
        protected static readonly int ObrabotkaToPerchatka = Animator.StringToHash("Obrabotka_to_perchatka");
        protected static readonly int PerchatkaToObrabotka = Animator.StringToHash("Perchatka_to_obrabotka");
        #endregion
        
        /// <summary>
        /// Only subclasses can set this.
        /// </summary>
        public bool Initialized { get; protected set; }

        public abstract Camera GetCamera();
        public abstract Transform GetLookTarget();

        public abstract UniTask ActivateWashHandsAnimation(CancellationToken token = default);
        public abstract UniTask ActivateGlovesAnimation(CancellationToken token = default);
        public abstract UniTask DisposeGlovesAnimation(CancellationToken token = default);
    }

    /// <summary>
    /// PlayerController does not declare this interface.
    /// </summary>
    public interface IPlayerManager
    {
        Transform GetLookTarget();
        Camera GetCamera();
        Transform GetItemAnchorPoint();

        UniTask ActivateWashHandsAnimation(CancellationToken token = default);
        UniTask ActivateGlovesAnimation(CancellationToken token = default);
        UniTask DisposeGlovesAnimation(CancellationToken token = default);
    }
}
