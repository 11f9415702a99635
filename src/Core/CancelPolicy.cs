using HotelBookingEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    public static class CancelPolicy
    {
        /// <summary>
        /// Dates the penalty from the day after the last free date, brought forward by the agent's
        /// PrePaymentDeadline and never before today, to check-in, and adds it to the list.
        /// </summary>
        public static void getCancelPolicyDeadLine(ref CancelPenaltyType penalty, Agent agent, DateTime lastCancellationDate, DateTime checkIn, string traceId, string supplier, ref List<CancelPenaltyType> penalties)
        {
            DateTime start = lastCancellationDate.Date.AddDays(1 - agent.PrePaymentDeadline);
            penalty.Start = start < DateTime.Today ? DateTime.Today : start;
            penalty.End = checkIn.Date;
            penalties.Add(penalty);
        }

        /// <summary>Where the supplier gives no policy: the whole stay is charged from today to end.</summary>
        public static void getDefaultCancelPolicy(ref CancelPenaltiesType penalties, DateTime end)
        {
            penalties.CancelPenalties = new[]
            {
                new CancelPenaltyType { Start = DateTime.Today, End = end.Date, AmountPercent = new AmountPercentType { Percent = 100 } }
            };
        }

        /// <summary>"Non Refundable" where a penalty with an amount has begun by today, else "Free CXL until" its first start.</summary>
        public static string getCnxPolicy(CancelPenaltyType[] penalties)
        {
            if (penalties.Any(p => p.Start.Date <= DateTime.Today && p.AmountPercent != null
                && (p.AmountPercent.Amount != 0 || p.AmountPercent.Percent != 0 || p.AmountPercent.NmbrOfNights != 0)))
                return "Non Refundable";
            return "Free CXL until " + penalties.Min(p => p.Start).ToString("dd/MM/yyyy");
        }
    }

    /// <summary>One room's penalty as the search and room parsers gather them.</summary>
    public class CommonCancelPolicy
    {
        public decimal Amount { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Room { get; set; }
    }
}
