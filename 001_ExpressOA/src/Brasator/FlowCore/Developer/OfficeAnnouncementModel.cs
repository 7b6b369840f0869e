/*
 * Carries one announcement as a plain data class: its subject, content, recipients, optional date
 * range, importance flag and attachment download URLs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;

namespace Brasator.FlowCore.Developer
{
    public class OfficeAnnouncementModel
    {
        public string UserId { get; set; }

        public string ToId { get; set; }

        public string ToUser { get; set; }

        public string Subject { get; set; }

        public string AnnouncementContent { get; set; }

        /// <summary>
        /// Both dates are nullable, so either may be absent, and nothing here checks that BeginDate
        /// comes before EndDate.
        /// </summary>
        public DateTime? BeginDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool Important { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null, not empty, until a caller assigns a list.
        /// </summary>
        public List<string> AttachmentDownloadURLs { get; set; }
    }
}
