/*
 * Keeps the asset under the pointer and shows its name in a panel, clearing the text and hiding
 * the panel when there is nothing to show.
 */
using TMPro;
using UnityEngine;

namespace Core.Assets
{
    /// <summary>Shows the name of the asset under the pointer; null hides it.</summary>
    public class AssetController : MonoBehaviour
    {
        [SerializeField] private GameObject namePanel;
        [SerializeField] private TextMeshProUGUI nameText;

        public Asset CurrentAsset { get; private set; }

        public void ShowAssetName(Asset asset)
        {
            // The asset is kept even when its name is empty, so CurrentAsset can be set while the
            // panel is hidden.
            CurrentAsset = asset;
            // An asset with an empty name hides the panel just as null does.
            var shown = asset != null && !string.IsNullOrEmpty(asset.Info.Name);
            nameText.text = shown ? asset.Info.Name : string.Empty;
            namePanel.SetActive(shown);
        }
    }
}
