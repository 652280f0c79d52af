/*
 * Data carriers for pending helpdesk operations: a shared local attachment path, plus either a
 * ticket-creation request with a local ticket id or an add-message request.
 */
using Core.Api.Helpdesk;
using Core.Common;

namespace Core.Communicator.Helpdesk
{
    public abstract class Mutation
    {
        public string AttachmentLocalFilePath { get; set; }
    }

    public class CreateTicketMutation : Mutation
    {
        public int LocalTicketId { get; set; }
        public CreateTicketHelpdeskRequest CreateTicketRequest { get; set; }
    }

    public class AddMessageMutation : Mutation
    {
        public AddMessageHelpdeskRequest AddMessageRequest { get; set; }
    }
}
