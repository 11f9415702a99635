/*
 * Types shared by all requests: credentials for each supplier, currency factors, the requested
 * currency, the agent, stay dates, the chosen room code and cancellation penalties.
 */
using System;
using System.Collections.Generic;

namespace HotelBookingEngine
{
    /// <summary>
    /// A supplier's code with the agent's credentials and address at that supplier.
    /// </summary>
    public class AgentSupplierMapping
    {
        public string SupplierCode { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Credentials.getCredentials passes this out through its url ref parameter; an entry that
        /// never sets it yields null.
        /// </summary>
        public string Url { get; set; }
    }

    public class CurrencyConversion
    {
        public string FromCurrency { get; set; }
        public decimal CurrentConversionFactor { get; set; }
    }

    public class GeneralInfo
    {
        public string RequestedCurrency { get; set; }
    }

    public class Agent
    {
        public string UserName { get; set; }
        /// <summary>Days before a supplier's deadline by which the agent must pay.</summary>
        public int PrePaymentDeadline { get; set; }
    }

    public class StayDateRange
    {
        /// <summary>
        /// CancelPolicy uses only the date part of check-in, so any time of day is dropped there.
        /// </summary>
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    public class Accommodation
    {
        public string RoomTypeCode { get; set; }
    }

    public class CancelPenaltiesType
    {
        public CancelPenaltyType[] CancelPenalties { get; set; }
    }

    public class CancelPenaltyType
    {
        /// <summary>
        /// getCnxPolicy compares the date part of Start with today and reports the earliest Start
        /// across all penalties.
        /// </summary>
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public AmountPercentType AmountPercent { get; set; }
    }

    public class AmountPercentType
    {
        /// <summary>
        /// CancelPolicy.getCnxPolicy treats a penalty as charging when any one of Amount, Percent
        /// or NmbrOfNights is nonzero.
        /// </summary>
        public decimal Amount { get; set; }
        public decimal Percent { get; set; }
        public int NmbrOfNights { get; set; }
        public AmountPercentTypeBasisType BasisType { get; set; }
    }

    public enum AmountPercentTypeBasisType
    {
        /// <summary>
        /// As the first member, Nights has the value 0, so it is the BasisType of every new
        /// AmountPercentType until another value is set.
        /// </summary>
        Nights,
        FixedAmount
    }
}
