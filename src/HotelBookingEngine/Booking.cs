/*
 * Shapes of the booking and cancel messages. HotelBookRQ carries the same trace, credentials,
 * currency, agent and stay as a search, plus the chosen room code and the guests of each room.
 * HotelCancelRQRS is both the request, whose ids the caller fills, and the response, whose
 * CancelStatus is read back.
 */
using System.Collections.Generic;

namespace HotelBookingEngine
{
    public class HotelBookRQ
    {
        public string TraceId { get; set; }
        public string FileBookingId { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public Agent Agent { get; set; }
        public Accommodation Accommodation { get; set; }
        public StayDateRange StayDateRange { get; set; }
        public string Remarks { get; set; }
        public GeneralInfo GeneralInfo { get; set; }
        public List<CurrencyConversion> CurrencyConversion { get; set; }
        public BookRoom[] Rooms { get; set; }
    }

    public class BookRoom
    {
        /// <summary>
        /// TotalAdult is a count kept apart from the Adults array; the example sets it equal to the
        /// array's length.
        /// </summary>
        public int TotalAdult { get; set; }
        public Guest[] Adults { get; set; }
        public Guest[] Childs { get; set; }
    }

    public class Guest
    {
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// An int, so a guest whose age is not set has age 0; the example sets Age only on
        /// children.
        /// </summary>
        public int Age { get; set; }
    }

    public class HotelBookRS
    {
        public string FileBookingId { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// The example passes this value, together with FileBookingId, into the cancel request.
        /// </summary>
        public string SupplierRef { get; set; }
        public Payable_By Payable_By { get; set; }
        public string ImportantInfo { get; set; }
        public CancelPenaltiesType CancelPolicies { get; set; }
    }

    public class Payable_By
    {
        public string Locator { get; set; }
    }

    public class HotelCancelRQRS
    {
        public string TraceId { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public string FileBookingId { get; set; }
        public string SupplierRef { get; set; }
        public string CancelId { get; set; }
        public string CancelStatus { get; set; }
    }
}
