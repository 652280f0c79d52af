/*
 * Supplies a user name that is the same constant on every read.
 */
using Core.Common;
using JetBrains.Annotations;

namespace Platform.Web
{
	[UsedImplicitly]
	public class WebUserNameProvider : IUserNameProvider
	{
		public string UserName => "Callarix User";
	}
}
