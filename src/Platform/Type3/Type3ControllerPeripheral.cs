/*
 * Controller subclass whose startup installs a factory that produces DefaultInputProcessor
 * instances.
 */
namespace Platform.Type3
{
	/// <summary>
	/// Controller peripheral
	/// </summary>
	public class Type3ControllerPeripheral : Modules.Type3.Type3Controller
    {
		protected new void Awake()
		{
			base.Awake();
			// Assigned after base.Awake, so it replaces any factory the base startup set.
			CreateInputProcessorAction = () => { return new Modules.Type3.Interactables.InputProcessors.DefaultInputProcessor(); };
		}

    }
}
