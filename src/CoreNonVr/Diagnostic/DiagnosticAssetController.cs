/*
 * Attaches an interactable behavior to each initialized asset game object, picking the type by the
 * asset's integer id. When dialog-only mode is on, nothing is attached. Ids not listed in the
 * switch get no behavior. The measuring tools use the NonVr subclasses in this folder, which
 * change only the attach position and rotation of their base types.
 */
using Core.Diagnostic;
using Core.Diagnostic.InteractableAssets;
using UnityEngine;

namespace CoreNonVr.Diagnostic
{
    public class DiagnosticAssetController : DiagnosticAssetControllerBase
    {
        protected override void OnAssetInitialized(int assetId, GameObject assetGameObject)
        {
            // Dialog-only mode skips every id, so no asset gets an interactable while it is on.
            if (DiagnosticController.IsDialogOnlyMode)
            {
                return;
            }

            // An id with no matching case leaves the game object untouched, so adding a new asset
            // means adding a case here.
            switch (assetId)
            {
                case 311:
                    // Only the bed and gloves results are stored, in inherited fields; every other
                    // case discards what the add call returns.
                    bed = AddViaComponent<Bed>(assetGameObject);
                    break;
                case 393:
                    AddViaContainer<TrashBin>(assetGameObject);
                    break;
                case 305:
                    AddViaContainer<Sink>(assetGameObject);
                    break;
                case 316:
                    // The NonVr types differ from their bases only in the pose returned by the two
                    // overrides.
                    AddViaContainer<TonometerNonVr>(assetGameObject);
                    break;
                case 433:
                    AddViaContainer<GlucometerNonVr>(assetGameObject);
                    break;
                case 443:
                    AddViaContainer<InfraredThermometerNonVr>(assetGameObject);
                    break;
                case 317:
                    AddViaContainer<PulseOximeterNonVr>(assetGameObject);
                    break;
                case 308:
                    AddViaComponent<Stethoscope>(assetGameObject);
                    break;
                case 318:
                    AddViaComponent<Flashlight>(assetGameObject);
                    break;
                case 306:
                    AddViaComponent<WeightScale>(assetGameObject);
                    break;
                case 408:
                    gloves = AddViaContainer<Gloves>(assetGameObject);
                    break;
                case 314:
                    AddViaContainer<OphthalmoscopeNonVr>(assetGameObject);
                    break;
                case 315:
                    AddViaContainer<OtoscopeNonVr>(assetGameObject);
                    break;
            }
        }
    }
}
