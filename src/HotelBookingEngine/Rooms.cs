/*
 * Shapes of the room-list response and of the rate recheck. The HotelRoomRS returned by Price
 * lists offers in RoomTypes, and an offer's RoomTypeCode is what goes back in
 * CheckRatesRQ.Accommodation and HotelBookRQ.Accommodation. HotelProperty.GetHotelData fills the
 * hotel name and description, and GetCityInfo fills CityName.
 */
using System;
using System.Collections.Generic;

namespace HotelBookingEngine
{
    public class HotelRoomRS
    {
        public string EchoToken { get; set; }
        public string TransactionIdentifier { get; set; }
        /// <summary>
        /// A DateTime, so it holds its default value when the response does not set it.
        /// </summary>
        public DateTime TimeStamp { get; set; }
        public int SourceId { get; set; }
        public string HotelCode { get; set; }
        public string HotelName { get; set; }
        public string HotelDescription { get; set; }
        public Image[] Images { get; set; }
        public string GTCityId { get; set; }
        public string CityName { get; set; }
        public string CountryCode { get; set; }
        public RoomsType[] RoomTypes { get; set; }
    }

    public class Image
    {
        public string Url { get; set; }
    }

    public class RoomsType
    {
        public string Status { get; set; }
        public string RoomType { get; set; }
        public string RoomTypeCode { get; set; }
        public string BoardBasis { get; set; }
        public string FilterMealType { get; set; }
        public decimal TotalPrice { get; set; }
        public string AdditionalDetails { get; set; }
        public CancelPenaltiesType CancelPolicies { get; set; }
        /// <summary>
        /// The example prints this text as it stands, next to the price.
        /// </summary>
        public string CnxPolicy { get; set; }
        public BasicAmenity RoomAmenities { get; set; }
        public string OtherFacilities { get; set; }
    }

    /// <summary>
    /// The class has no members, so it carries no data.
    /// </summary>
    public class BasicAmenity
    {
    }

    public class CheckRatesRQ
    {
        public string TraceId { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public Accommodation Accommodation { get; set; }
        public StayDateRange StayDateRange { get; set; }
        public GeneralInfo GeneralInfo { get; set; }
        public List<CurrencyConversion> CurrencyConversion { get; set; }
    }

    public class CheckRatesRS
    {
        public string TraceId { get; set; }
        public string Status { get; set; }
        public string ImportantInfo { get; set; }
        /// <summary>
        /// This is a string, unlike RoomsType.TotalPrice, which is decimal; the example prints it
        /// without parsing.
        /// </summary>
        public string TotalAmount { get; set; }
    }
}
