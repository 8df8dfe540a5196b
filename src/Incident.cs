/*
 * Ticket record read from the tickets API. It holds numeric ids for category, type, priority,
 * people, status, process and location, made nullable so that JSON nulls deserialize. It also has
 * the display fields Category, Date, Status and DateStr.
 */
using System;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class Incident
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int? CategoryId { get; set; }
        public int? TypeId { get; set; }
        public string Description { get; set; }
        public int? PriorityId { get; set; }
        public int? UserId { get; set; }
        public int? CreatorId { get; set; }
        public int? AssignedId { get; set; }
        public int? AssignedGroupId { get; set; }
        /// <summary>
        /// The date and time fields here are nullable ints, not DateTime, so a reply must carry
        /// them as JSON numbers or null.
        /// </summary>
        public int? DateOcurred { get; set; }
        public int? SourceId { get; set; }
        public int? StatusId { get; set; }
        public int? CreatedAt { get; set; }
        public int? LastUpdate { get; set; }
        public int? ProcessId { get; set; }
        public int? SolvedAt { get; set; }
        public int? ClosedAt { get; set; }
        public int? ClosedReason { get; set; }
        public bool? DataCleaned { get; set; }
        public int? LocationId { get; set; }

        public string Category { get; set; }
        public DateTime Date { get; set; }
        public string Status { get; set; }
        public string DateStr { get; set; }
    }
}
