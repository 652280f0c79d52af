/*
 * Each time the object is enabled, jumps its ScrollRect to the top, or to the bottom when
 * isReverse is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Core.UI
{
    public class ScrollViewNormalizer : MonoBehaviour
    {
        public bool isReverse = false;
        
        private ScrollRect _scrollView;

        void Awake()
        {
            _scrollView = GetComponent<ScrollRect>();
        }
        
        void OnEnable()
        {
            _scrollView.verticalNormalizedPosition = isReverse ? 0 : 1;
        }
    }
}
