/*
 * Shows an exam picture by putting the texture given to Init onto the serialized RawImage.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Modules.Type3.Statuses
{
    public class ExamCheckUpImage : MonoBehaviour
    {
        [SerializeField] private RawImage image;
        
        public void Init( Texture2D texture )
        {
            image.texture = texture;
        }
    }
}
