/*
 * Lets callers show or hide the app controls panel.
 */
namespace CoreNonVr.AppControls
{
	public interface IAppControls
	{
		void SetVisible(bool visible);
	}
}
