/*
 * Drives search, room pricing, recheck, booking and cancellation through Travco against a
 * TravcoStandIn server, then checks currency conversion, credentials, cancellation policies,
 * repeated searches and the switch for live booking. Each test builds its own request with a new
 * trace id, and its later calls reuse that id so Travco can work from what the search kept through
 * Audit. Prices are asserted in GBP, converted from EUR at 0.85.
 */
using Core;
using HotelBookingEngine;
using HotelSources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;
using static BackEnd.Tests.Harness;

namespace BackEnd.Tests
{
    /// <summary>
    /// Each job of ../shared/jobs.md once, then the rules they rest on, through Travco as the
    /// engine calls it, against the stand-in Travco service. Prices: EUR at 0.85 GBP.
    /// </summary>
    public class TravcoTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this puts the shared server back after
        /// tests that point HotelActionURL at port 1 or at a server of their own.
        /// </summary>
        public TravcoTests()
        {
            Travco.HotelActionURL = StandIn;
        }

        /// <summary>
        /// Sorting makes the assertions independent of the order in which hotels come back.
        /// </summary>
        static string[] Codes(HotelSearchRS response)
        {
            return response.HotelStays.Select(h => h.BasicPropertyInfo.HotelCode).OrderBy(c => c).ToArray();
        }

        static RoomsType DoubleBedAndBreakfast(HotelSearchRQ request)
        {
            // The B&B offer of the first Rome hotel, read through Price after a search under the
            // same trace.
            return Rooms(request, "GT10001|ROM001").RoomTypes.First(r => r.BoardBasis == "Bed & Breakfast");
        }

        [Fact]
        public void Search_ListsTheCitysHotelsWithStaticIdsPricesBoardsAndPolicy()
        {
            HotelSearchRQ request = SearchRQ("ROM", 30);
            HotelSearchRS response = Search(request);

            Assert.Equal(new[] { "GT10001|ROM001", "GT10002|ROM002", "GT10003|ROM003" }, Codes(response));
            BasicPropertyInfoType garden = response.HotelStays.Single(h => h.BasicPropertyInfo.HotelCode == "GT10001|ROM001").BasicPropertyInfo;
            // 229.50 GBP is the 270.00 EUR that Currency_ConvertsOnlyAnotherCurrency sees for this
            // hotel, times 0.85.
            Assert.Equal(229.50m, response.HotelStays.Single(h => h.BasicPropertyInfo == garden).TotalAmount);
            Assert.Equal("BB,HB", garden.Meals);
            // The last free day depends on today's date, so the expected text is built from it.
            Assert.Equal("Free CXL until " + DateTime.Today.AddDays(23).ToString("dd/MM/yyyy"), garden.CnxPolicy);
            Assert.Equal("BB,HB,RO", response.Filter.Meals);
            Assert.Equal("4,3,5", response.Filter.HotelRating);
            Assert.True(Audit.IsExist("Travco/Search/RS_" + request.TraceId));
        }

        [Fact]
        public void Search_ByHotelCodes_ListsOnlyThoseHotels()
        {
            HotelSearchRQ request = SearchRQ("ROM", 30);
            // FCO001 lies outside the requested city yet is expected, so the codes and not the
            // city choose the hotels; the empty entries from the leading and trailing commas add
            // nothing.
            request.Request.HotelCity.TravcoHC = ",ROM002,FCO001,";

            Assert.Equal(new[] { "GT10002|ROM002", "GT10004|FCO001" }, Codes(Search(request)));
        }

        [Fact]
        public void MealFilter_RereadsTheKeptAnswerAndKeepsOnlyThatBoard()
        {
            HotelSearchRQ request = SearchRQ("ROM", 30);
            Search(request);
            // Any supplier call now fails, so the filtered answer can only come from the first
            // search's answer kept under the same TraceId.
            Travco.HotelActionURL = "http://127.0.0.1:1/";
            request.Request.MealType = "BB";

            HotelSearchRS filtered = Search(request);

            // Filtering by board adds the board to each hotel code and drops the hotel that has no
            // BB offer.
            Assert.Equal(new[] { "GT10001|ROM001|BB", "GT10002|ROM002|BB" }, Codes(filtered));
            Assert.Equal(new[] { 229.50m, 234.60m }, filtered.HotelStays.OrderBy(h => h.BasicPropertyInfo.HotelCode).Select(h => h.TotalAmount).ToArray());
            Assert.All(filtered.HotelStays, h => Assert.Equal("BB", h.BasicPropertyInfo.BedType));
        }

        [Fact]
        public void Rooms_ListsEveryOfferAndOnlyTheMealOfTheHotelCode()
        {
            HotelSearchRQ request = SearchRQ("ROM", 30);
            Search(request);

            HotelRoomRS rooms = Rooms(request, "GT10001|ROM001");

            Assert.Equal("Hotel Colosseo Garden", rooms.HotelName);
            Assert.Equal(new[] { "Bed & Breakfast:229.50", "Half Board:331.50" }, rooms.RoomTypes.Select(r => r.BoardBasis + ":" + r.TotalPrice).ToArray());
            Assert.All(rooms.RoomTypes, r =>
            {
                Assert.Equal("Double Room", r.RoomType);
                Assert.StartsWith("ROM001-DBL-", r.RoomTypeCode);
                Assert.NotEmpty(r.CancelPolicies.CancelPenalties);
                Assert.StartsWith("Free CXL until", r.CnxPolicy);
            });
            // With a board at the end of the hotel code, only that board's offers are returned.
            Assert.Equal(new[] { "BB" }, Rooms(request, "GT10001|ROM001|BB").RoomTypes.Select(r => r.FilterMealType).ToArray());
        }

        [Fact]
        public void Recheck_ConfirmsTheOfferWithItsAmount()
        {
            HotelSearchRQ request = SearchRQ("ROM", 30);
            Search(request);

            CheckRatesRS recheck = Recheck(request, DoubleBedAndBreakfast(request).RoomTypeCode);

            Assert.Equal("Success", recheck.Status);
            // The same amount that Rooms gave for this offer, as text.
            Assert.Equal("229.50", recheck.TotalAmount);
        }

        [Fact]
        public void Book_BooksTheOfferAndKeepsTheBooking()
        {
            // Two rooms, the second with a child aged 5, so two rooms are booked.
            HotelSearchRQ request = SearchRQ("ROM", 30, Room(2), Room(2, "5"));
            Search(request);
            RoomsType offer = Rooms(request, "GT10001|ROM001").RoomTypes[0];

            HotelBookRS booking = Common.Deserialize<HotelBookRS>(Book(request, offer.RoomTypeCode));

            Assert.Equal("Success", booking.Status);
            // One part for each booked room, joined with '&'.
            Assert.Equal(2, booking.SupplierRef.Split('&').Length);
            Assert.Contains("Breakfast included.", booking.ImportantInfo);
            Assert.Equal(2, booking.CancelPolicies.CancelPenalties.Length);
            Assert.True(Audit.IsExist("Bookings/" + booking.FileBookingId + "/BookingDetail"));
            // The booking keeps its own copy of the search answer under the file booking id.
            Assert.True(Audit.IsExist("Bookings/" + booking.FileBookingId + "/Travco/Search/RS_" + request.TraceId));
        }

        [Fact]
        public void Cancel_CancelsEveryRoomOfTheBooking()
        {
            HotelSearchRQ request = SearchRQ("ROM", 30);
            Search(request);
            HotelBookRS booking = Common.Deserialize<HotelBookRS>(Book(request, DoubleBedAndBreakfast(request).RoomTypeCode));

            // Another agent's searches run while the booking is cancelled.
            HotelSearchRQ otherAgent = SearchRQ("ROM", 30);
            otherAgent.TraceId = request.TraceId;
            otherAgent.AgentSupplierMapping = Mapping("other-pass");
            otherAgent.AgentSupplierMapping[0].UserName = "OTHERAGENT";
            bool answered = false;
            // Volatile reads and writes make the loop see the flag that the test thread sets once
            // the cancel has answered.
            Task meanwhile = Task.Run(() => { while (!Volatile.Read(ref answered)) Search(otherAgent); });

            string answer = new Travco().CancelBookingRQRS(new HotelCancelRQRS
            {
                TraceId = request.TraceId, AgentSupplierMapping = request.AgentSupplierMapping, FileBookingId = booking.FileBookingId,
                SupplierRef = booking.SupplierRef, CancelId = "C1"
            });
            Volatile.Write(ref answered, true);
            meanwhile.Wait();
            HotelCancelRQRS cancel = Common.Deserialize<HotelCancelRQRS>(answer);

            Assert.Equal("Confirmed", cancel.CancelStatus);
            // The cancel id comes back as the eighth '|' field of the supplier reference.
            Assert.Equal(booking.SupplierRef.Split('|')[7], cancel.CancelId);
        }

        [Fact]
        public void SearchRequest_CountsRoomsFromAges()
        {
            HotelSearchRQ request = SearchRQ("ROM", 30, Room(2, "5"), Room(1, "14"), Room(2, "14,5"), Room(2, "5,14"));
            Search(request);

            string sent = Audit.FetchHotelXml("Travco/Search/RQ_" + request.TraceId);

            // The expected text, double spaces included, must match what was sent byte for byte:
            // two double rooms, two triple rooms and two extra beds for these four rooms.
            Assert.Contains("<ROOMS_DATA  DOUBLE_ROOMS='2' TRIPLE_ROOMS='2'  DOUBLE_EXTRA_BEDS='2'/>", sent);
        }

        [Fact]
        public void Currency_ConvertsOnlyAnotherCurrency_AndNeedsAConversionEntry()
        {
            HotelSearchRQ euros = SearchRQ("ROM", 30);
            euros.GeneralInfo.RequestedCurrency = "EUR";
            // No conversion is applied when the requested currency is the supplier's own.
            Assert.Equal(270.00m, Search(euros).HotelStays.Single(h => h.BasicPropertyInfo.HotelCode == "GT10001|ROM001").TotalAmount);

            HotelSearchRQ dollars = SearchRQ("ROM", 30);
            // With only a USD entry there is no EUR rate, so search gives no hotels and Price
            // answers with the error.
            dollars.CurrencyConversion[0].FromCurrency = "USD";
            int before = Events("Currency Not Found").Count;
            Assert.Empty(Search(dollars).HotelStays);
            Assert.Contains("Currency Not Found", new Travco().Price(dollars, "GT10001|ROM001"));
            // One event from the search and one from Price. Counts carry over from earlier tests,
            // so they are compared with the count taken before.
            Assert.Equal(before + 2, Events("Currency Not Found").Count);
        }

        [Fact]
        public void Supplier_NeedsTheTrvCredentials_AndAnErrorAnswerFails()
        {
            HotelSearchRQ unmapped = SearchRQ("ROM", 30);
            // No mapping has supplier code TRV, so no request is sent and no RQ is kept under this
            // trace.
            unmapped.AgentSupplierMapping[0].SupplierCode = "HBD";
            int notFound = Events("Credentials Not Found").Count;
            Assert.Empty(Search(unmapped).HotelStays);
            Assert.Equal(notFound + 1, Events("Credentials Not Found").Count);
            Assert.False(Audit.IsExist("Travco/Search/RQ_" + unmapped.TraceId));

            HotelSearchRQ refused = SearchRQ("ROM", 30);
            // A wrong password makes the server answer with an error, which Travco logs under this
            // trace id; the message is matched exactly as it is spelled.
            refused.AgentSupplierMapping = Mapping("wrong");
            Assert.Empty(Search(refused).HotelStays);
            Assert.Contains(Events("supplier interation failed"), e => (string)e.Attribute("TraceId") == refused.TraceId);
        }

        [Fact]
        public void Search_OverTwoCities_ListsTheHotelsOfBothOnce()
        {
            string[] both = { "GT10001|ROM001", "GT10002|ROM002", "GT10003|ROM003", "GT10004|FCO001", "GT10005|FCO002" };
            // Every one of 20 runs over both cities must list each of the five hotels exactly
            // once.
            for (int run = 0; run < 20; run++)
                Assert.Equal(both, Codes(Search(SearchRQ("ROM,FCO", 30))));
        }

        [Fact]
        public void CancelPolicy_NonRefundableOrFree_AndNightsOrFixedCharges()
        {
            // Check-in tomorrow is already past the last free day for this hotel.
            HotelSearchRQ soon = SearchRQ("ROM", 1);
            Assert.Equal("Non Refundable", Search(soon).HotelStays.Single(h => h.BasicPropertyInfo.HotelCode == "GT10001|ROM001").BasicPropertyInfo.CnxPolicy);

            HotelSearchRQ later = SearchRQ("ROM", 30);
            Search(later);
            CancelPenaltyType[] penalties = Common.Deserialize<HotelBookRS>(Book(later, DoubleBedAndBreakfast(later).RoomTypeCode)).CancelPolicies.CancelPenalties;
            Assert.Equal(AmountPercentTypeBasisType.FixedAmount, penalties[0].AmountPercent.BasisType);
            // The fixed charge comes out in GBP after conversion; the second penalty counts nights
            // instead of an amount.
            Assert.Equal(38.25m, penalties[0].AmountPercent.Amount);
            Assert.Equal(AmountPercentTypeBasisType.Nights, penalties[1].AmountPercent.BasisType);
            Assert.Equal(2, penalties[1].AmountPercent.NmbrOfNights);
        }

        [Fact]
        public void SupplierAnswer_WithoutPlanTextOrCancelRules_StillPricesAndIsNonRefundable()
        {
            HotelSearchRQ request = SearchRQ("ROM", 30);
            XElement inventory = XElement.Load(Inventory);
            // Removes the first hotel's plan descriptions and the second hotel's cancellation
            // rules, then serves the changed inventory from a new server under a file named after
            // the trace.
            inventory.Elements("Hotel").First().Elements("RatePlan").Attributes("Description").Remove();
            inventory.Elements("Hotel").Skip(1).First().Elements("Cancel").Remove();
            string file = Path.Combine(Path.GetTempPath(), request.TraceId + ".xml");
            inventory.Save(file);
            Travco.HotelActionURL = StartStandIn(file);

            Assert.Equal("Non Refundable", Search(request).HotelStays.Single(h => h.BasicPropertyInfo.HotelCode == "GT10002|ROM002").BasicPropertyInfo.CnxPolicy);
            // Prices match those of the full inventory, so missing plan text changes no amount.
            Assert.Equal(new[] { "Bed & Breakfast:229.50", "Half Board:331.50" }, Rooms(request, "GT10001|ROM001").RoomTypes.Select(r => r.BoardBasis + ":" + r.TotalPrice).ToArray());
        }

        [Fact]
        public void Recheck_TakesAChangedPriceIntoTheKeptRooms()
        {
            HotelSearchRQ request = SearchRQ("ROM", 30);
            Search(request);
            string code = DoubleBedAndBreakfast(request).RoomTypeCode;
            XElement dearer = XElement.Load(Inventory);
            // Raises the double room's adult price after the search, so the recheck reaches a
            // server whose price differs from the one kept.
            dearer.Elements("Hotel").First().Elements("Room").Single(r => (string)r.Attribute("Code") == "DBL").SetAttributeValue("AdultPrice", "50");
            string file = Path.Combine(Path.GetTempPath(), request.TraceId + ".xml");
            dearer.Save(file);
            Travco.HotelActionURL = StartStandIn(file);

            CheckRatesRS recheck = Recheck(request, code);

            // 255.00 GBP is 300.00 EUR at 0.85.
            Assert.Equal("255.00", recheck.TotalAmount);
            HotelRoomRS kept = Common.Deserialize<HotelRoomRS>(Audit.FetchHotelXml("Rooms/ParseRS_" + request.TraceId + "_Travco"));
            // The recheck also writes the new price into the rooms kept for this trace.
            Assert.Equal(255.00m, kept.RoomTypes.Single(r => r.RoomTypeCode == code).TotalPrice);
        }

        [Fact]
        public void Book_WhenNotLive_CallsNoSupplier()
        {
            HotelSearchRQ request = SearchRQ("ROM", 30);
            Search(request);
            string code = DoubleBedAndBreakfast(request).RoomTypeCode;
            // The setting is process-wide, so finally restores it for the tests that follow, which
            // run one at a time.
            SetSetting("IsBookingLive", "0");
            try
            {
                Assert.Equal(string.Empty, Book(request, code));
                // Booking RS was never kept, because no request reached the supplier.
                Assert.Equal(string.Empty, Audit.FetchHotelXml("Travco/Booking/RS_" + request.TraceId));
            }
            finally
            {
                SetSetting("IsBookingLive", "1");
            }
        }
    }
}
