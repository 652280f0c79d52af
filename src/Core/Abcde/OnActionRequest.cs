/*
 * Callback type for requesting an action, passing the action and the sender's name.
 */
using Core.Abcde.Models.ActionModels;
using Core.Books.V2;
using Core.Common;

namespace Core.Abcde
{
    public delegate void OnActionRequest(ActionModel action, string senderName);
}
