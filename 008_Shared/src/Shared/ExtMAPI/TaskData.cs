/*
 * Mutable holder for one task's subject, body, start, due and pattern dates plus a validity flag,
 * with no checks on any value.
 */
using System;

namespace Shared.ExtMAPI
{
    public class TaskData
    {
        public bool IsValid { get; set; }

        public string Body { get; set; }

        public DateTime DueDate { get; set; }

        public DateTime StartDate { get; set; }

        public string Subject { get; set; }

        public DateTime PatternStartDate { get; set; }

        public DateTime PatternEndDate { get; set; }
    }
}
