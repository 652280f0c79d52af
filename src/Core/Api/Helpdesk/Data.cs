/*
 * Plain data shapes for the helpdesk: ticket and message records read back from the server, the
 * JSON request bodies the client posts, and two exceptions that HelpdeskApi returns inside error
 * results when a ticket is missing or closed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Core.Api.Helpdesk
{
    public class TicketDto
    {
        public int Id { get; set; }
        public bool Closed { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string Subject { get; set; }
        public string SyncHash { get; set; }
        /// <summary>
        /// ToLocalTime treats a value of Unspecified kind as UTC, so this minute-precision string
        /// is right only if the deserialized time was UTC or already Local.
        /// </summary>
        public string UpdatedAtLocalTime => UpdatedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
        public List<MessageDto> Messages { get; set; } = new List<MessageDto>();
    }

    public class MessageDto
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public string Attachment { get; set; }
        public bool FromUser { get; set; }
        public DateTime CreatedAt { get; set; }
        public string SyncHash { get; set; }
        public string CreatedAtLocalTime => CreatedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
    }

    public class CreateTicketHelpdeskRequest : HelpdeskRequest
    {
        public string Subject { get; set; }
    }

    public class AddMessageHelpdeskRequest : HelpdeskRequest
    {
        public int TicketId { get; set; }
    }

    public class HelpdeskRequest
    {
        public string Text { get; set; }
        public string AttachmentS3Key { get; set; }
        public string ClientDateTime { get; set; }
        public string SyncHash { get; set; }

        /// <summary>
        /// Throws FormatException unless ClientDateTime matches the dash-separated pattern exactly,
        /// milliseconds included; the result has Unspecified kind.
        /// </summary>
        public DateTime FromClientDateTime()
        {
            return DateTime.ParseExact(ClientDateTime, "yyyy-MM-dd-HH-mm-ss-fff", CultureInfo.InvariantCulture);
        }
    }

    public class TicketClosedException : Exception
    {
    }
    public class TicketNotFoundException : Exception
    {
    }
}
