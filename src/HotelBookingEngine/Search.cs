using System.Collections.Generic;
using System.Data;

namespace HotelBookingEngine
{
    public class HotelSearchRQ
    {
        public string TraceId { get; set; }
        public string EchoToken { get; set; }
        public Request Request { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public List<CurrencyConversion> CurrencyConversion { get; set; }
        public GeneralInfo GeneralInfo { get; set; }
        public Agent Agent { get; set; }
        /// <summary>The static hotels of the searched city, loaded on first use.</summary>
        public DataSet dsHotelData { get; set; }
    }

    public class Request
    {
        public HotelCity HotelCity { get; set; }
        public RoomStayCandidatesType[] Rooms { get; set; }
        public StayDateRange StayDateRange { get; set; }
        /// <summary>Board codes to keep, such as "BB" or "BB,HB".</summary>
        public string MealType { get; set; }
        public string HotelRef { get; set; }
    }

    public class HotelCity
    {
        /// <summary>Supplier city code, or several joined with ','.</summary>
        public string TravcoCode { get; set; }
        /// <summary>Supplier hotel codes joined with ','; when set, it is searched instead of the city.</summary>
        public string TravcoHC { get; set; }
        public string CountryCode { get; set; }
        public string CountryCode_A3 { get; set; }
        public string GTCityId { get; set; }
    }

    public class RoomStayCandidatesType
    {
        public GuestCountType[] GuestCounts { get; set; }
    }

    public class GuestCountType
    {
        /// <summary>"10" for adults, "8" for children.</summary>
        public string PaxCode { get; set; }
        public string Count { get; set; }
        /// <summary>The children's ages joined with ','.</summary>
        public string Age { get; set; }
    }

    public class HotelSearchRS
    {
        public List<HotelStay> HotelStays { get; set; } = new List<HotelStay>();
        public Filter Filter { get; set; } = new Filter();
    }

    public class Filter
    {
        public string Meals { get; set; }
        public string HotelRating { get; set; }
    }

    public class HotelStay
    {
        public int SourceId { get; set; }
        public BasicPropertyInfoType BasicPropertyInfo { get; set; }
        public decimal TotalAmount { get; set; }
    }

    public class BasicPropertyInfoType
    {
        /// <summary>"GTHotelId|supplier code", with "|meal filter" after a filtered search.</summary>
        public string HotelCode { get; set; }
        public string HotelName { get; set; }
        public string StarRating { get; set; }
        public AddressType Address { get; set; }
        public string HotelPictures { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Meals { get; set; }
        public string BedType { get; set; }
        public string CnxPolicy { get; set; }
    }

    public class AddressType
    {
        public string CityName { get; set; }
        public string[] AddressLines { get; set; }
        public string PostalCode { get; set; }
    }
}
