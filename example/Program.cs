// Does the booking engine's part, and no more: a new Travco for each call, one trace id, and the
// six jobs in order against the Travco service at the TravcoURL setting (the stand-in of stubs/).
using Core;
using HotelBookingEngine;
using HotelSources;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Example
{
    /// <summary>
    /// Each step reads its input from the step before it. The first hotel's code goes to Price, the
    /// first offer's RoomTypeCode goes to CheckRates and Book, and the FileBookingId and
    /// SupplierRef of the booking go to the cancel.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Credentials.getCredentials returns the first entry whose SupplierCode equals the code it
        /// is given, compared case-sensitively. No Url is set, so the address comes from
        /// HotelActionURL instead.
        /// </summary>
        static readonly List<AgentSupplierMapping> Mapping = new List<AgentSupplierMapping>
        {
            new AgentSupplierMapping { SupplierCode = "TRV", UserName = "DEMOAGENT", Password = "demo-pass" }
        };
        static readonly List<CurrencyConversion> Conversion = new List<CurrencyConversion>
        {
            new CurrencyConversion { FromCurrency = "EUR", CurrentConversionFactor = 0.85m }
        };

        public static void Main()
        {
            // A static property, so it is set once before the first Travco is created, and every
            // instance below uses the same value; a missing setting gives null.
            Travco.HotelActionURL = ConfigurationManager.AppSettings["TravcoURL"];
            // A timestamp to the second, 14 digits long, so two runs in the same second share a
            // trace id. The same value also forms the booking's FileBookingId.
            string traceId = DateTime.Now.ToString("yyyyMMddHHmmss");
            // Check-in 30 days ahead and check-out three nights later.
            StayDateRange stay = new StayDateRange { Start = DateTime.Today.AddDays(30), End = DateTime.Today.AddDays(33) };
            // The two rooms are two adults, and two adults with one child aged 5; the booking
            // below lists its guests in this same room order.
            HotelSearchRQ search = new HotelSearchRQ
            {
                TraceId = traceId,
                AgentSupplierMapping = Mapping,
                CurrencyConversion = Conversion,
                GeneralInfo = new GeneralInfo { RequestedCurrency = "GBP" },
                Agent = new Agent { UserName = "demo", PrePaymentDeadline = 2 },
                Request = new Request
                {
                    HotelCity = new HotelCity { TravcoCode = "ROM", CountryCode = "IT", CountryCode_A3 = "ITA", GTCityId = "1001" },
                    StayDateRange = stay,
                    Rooms = new[] { Room("2", null), Room("2", "5") }
                }
            };

            Console.WriteLine("1. Search " + search.Request.HotelCity.TravcoCode + ", trace " + traceId);
            HotelSearchRS hotels = new HotelSearchRS();
            // Search fills the response it is given; the new HotelSearchRS starts with an empty
            // HotelStays list and a Filter, so PrintHotels also works when nothing is found.
            new Travco().Search(search, ref hotels);
            PrintHotels(hotels);

            Console.WriteLine("2. Search again with MealType BB");
            search.Request.MealType = "BB";
            HotelSearchRS breakfast = new HotelSearchRS();
            new Travco().Search(search, ref breakfast);
            PrintHotels(breakfast);
            // The request object is reused by Price below, so the meal filter is cleared first;
            // the hotel code is likewise taken from the unfiltered first search.
            search.Request.MealType = null;

            // When the first search found no hotels, this index throws
            // ArgumentOutOfRangeException.
            string hotelCode = hotels.HotelStays[0].BasicPropertyInfo.HotelCode;
            Console.WriteLine("3. Rooms of " + hotelCode);
            // Price returns XML text, which is turned back into a HotelRoomRS; text of another
            // shape makes Deserialize throw.
            HotelRoomRS rooms = Common.Deserialize<HotelRoomRS>(new Travco().Price(search, hotelCode));
            Console.WriteLine("   " + rooms.HotelName + ", " + rooms.CityName + ": " + rooms.RoomTypes.Length + " offers");
            foreach (RoomsType offer in rooms.RoomTypes)
                Console.WriteLine("   " + offer.RoomType + " | " + offer.BoardBasis + " | " + offer.TotalPrice + " GBP | " + offer.CnxPolicy + " | " + offer.RoomTypeCode);

            // Only this offer's RoomTypeCode is carried forward into the recheck and the booking.
            RoomsType chosen = rooms.RoomTypes[0];
            Console.WriteLine("4. Recheck " + chosen.RoomType);
            // GeneralInfo is the same object as the search's, so the requested currency stays GBP.
            CheckRatesRS recheck = Common.Deserialize<CheckRatesRS>(new Travco().CheckRates(new CheckRatesRQ
            {
                TraceId = traceId, AgentSupplierMapping = Mapping, CurrencyConversion = Conversion, GeneralInfo = search.GeneralInfo,
                StayDateRange = stay, Accommodation = new Accommodation { RoomTypeCode = chosen.RoomTypeCode }
            }));
            Console.WriteLine("   " + recheck.Status + ", " + recheck.TotalAmount + " GBP, " + recheck.ImportantInfo);

            Console.WriteLine("5. Book");
            // The booking's rooms match the searched rooms in order, and each TotalAdult equals
            // the length of its Adults array.
            HotelBookRS booking = Common.Deserialize<HotelBookRS>(new Travco().Book(new HotelBookRQ
            {
                TraceId = traceId, FileBookingId = "FB" + traceId, AgentSupplierMapping = Mapping, CurrencyConversion = Conversion,
                GeneralInfo = search.GeneralInfo, Agent = search.Agent, StayDateRange = stay, Remarks = "Late arrival",
                Accommodation = new Accommodation { RoomTypeCode = chosen.RoomTypeCode },
                Rooms = new[]
                {
                    new BookRoom { TotalAdult = 2, Adults = new[] { Guest("Mr", "Mario", "Rossi"), Guest("Mrs", "Anna", "Rossi") } },
                    new BookRoom { TotalAdult = 2, Adults = new[] { Guest("Mr", "Luca", "Bianchi"), Guest("Mrs", "Sara", "Bianchi") }, Childs = new[] { new Guest { Age = 5 } } }
                }
            }));
            Console.WriteLine("   " + booking.Status + ", SupplierRef " + booking.SupplierRef);
            Console.WriteLine("   " + booking.ImportantInfo);
            // BasisType decides which field is printed: the night count for Nights and Amount
            // otherwise. Percent is never shown.
            foreach (CancelPenaltyType penalty in booking.CancelPolicies.CancelPenalties)
                Console.WriteLine("   from " + penalty.Start.ToString("dd/MM/yyyy") + " to " + penalty.End.ToString("dd/MM/yyyy") + ": "
                    + (penalty.AmountPercent.BasisType == AmountPercentTypeBasisType.Nights ? penalty.AmountPercent.NmbrOfNights + " night(s)" : penalty.AmountPercent.Amount + " GBP"));

            Console.WriteLine("6. Cancel");
            // The ids come from the booking response, not the booking request, and CancelId is a
            // fixed value.
            HotelCancelRQRS cancel = Common.Deserialize<HotelCancelRQRS>(new Travco().CancelBookingRQRS(new HotelCancelRQRS
            {
                TraceId = traceId, AgentSupplierMapping = Mapping, FileBookingId = booking.FileBookingId, SupplierRef = booking.SupplierRef, CancelId = "C1"
            }));
            Console.WriteLine("   " + cancel.CancelStatus + ", " + cancel.CancelId);
        }

        /// <summary>
        /// PaxCode "10" marks adults and "8" marks children. The child count is the number of
        /// comma-separated ages, so "5" gives 1 and "5,7" gives 2, and null adds no child entry.
        /// </summary>
        static RoomStayCandidatesType Room(string adults, string childAges)
        {
            List<GuestCountType> guests = new List<GuestCountType> { new GuestCountType { PaxCode = "10", Count = adults } };
            if (childAges != null)
                guests.Add(new GuestCountType { PaxCode = "8", Count = childAges.Split(',').Length.ToString(), Age = childAges });
            return new RoomStayCandidatesType { GuestCounts = guests.ToArray() };
        }

        static Guest Guest(string title, string firstName, string lastName)
        {
            return new Guest { Title = title, FirstName = firstName, LastName = lastName };
        }

        static void PrintHotels(HotelSearchRS response)
        {
            foreach (HotelStay stay in response.HotelStays)
                Console.WriteLine("   " + stay.BasicPropertyInfo.HotelCode + " | " + stay.BasicPropertyInfo.HotelName + " | " + stay.TotalAmount + " GBP | "
                    + stay.BasicPropertyInfo.Meals + " | " + stay.BasicPropertyInfo.CnxPolicy);
            // Concatenating a null Meals or HotelRating prints as empty text.
            Console.WriteLine("   Filter: meals " + response.Filter.Meals + ", stars " + response.Filter.HotelRating);
        }
    }
}
