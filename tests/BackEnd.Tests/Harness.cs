/*
 * Sets up the process for the tests and makes the engine's calls for them. The static constructor
 * saves the trace folder and booking switches into the test process's app config and then starts a
 * TravcoStandIn server on a free loopback port, keeping its URL in StandIn, so any first use of
 * Harness does both before a test reaches Travco. SearchRQ, Room and Mapping build requests.
 * Search, Rooms, Recheck and Book hand those requests to a new Travco and deserialize the answers.
 * Settings and the server URL are process-wide, so the assembly attribute turns off parallel test
 * runs.
 */
using Core;
using HotelBookingEngine;
using HotelSources;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using TravcoServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// Settings, a stand-in Travco service on a free loopback port, and the engine's side of the
    /// calls, as the example makes them.
    /// </summary>
    static class Harness
    {
        /// <summary>
        /// The server is started with this pair and Mapping sends it by default, so passing another
        /// password gives a request the server refuses.
        /// </summary>
        public const string Agent = "TESTAGENT", Password = "test-pass";
        public static readonly string Inventory = Path.Combine(AppContext.BaseDirectory, "Inventory.xml");
        public static readonly string StandIn;
        /// <summary>
        /// A new folder for every test run, so events and XML kept by earlier runs are never read
        /// back; Events looks for Logs/Events.log inside it.
        /// </summary>
        static readonly string TraceFolder = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));

        static Harness()
        {
            SetSetting("TraceFolder", TraceFolder);
            SetSetting("IsBookingLive", "1");
            SetSetting("IsSaveBookingLogs", "1");
            StandIn = StartStandIn(Inventory);
        }

        /// <summary>
        /// Removing the key first leaves it holding only the new value. RefreshSection drops the
        /// cached section, so ConfigurationManager.AppSettings in this same process reads what was
        /// just saved.
        /// </summary>
        public static void SetSetting(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }

        public static string StartStandIn(string inventory)
        {
            // Port 0 lets the operating system pick a free loopback port. The probe is stopped at
            // once so the HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Each call starts a separate server with its own inventory file and an empty set of
            // bookings.
            new TravcoStandIn(inventory, Agent, Password).Start(port);
            return "http://127.0.0.1:" + port + "/trlink/link1/trlinkgzip";
        }

        public static List<AgentSupplierMapping> Mapping(string password = Password)
        {
            return new List<AgentSupplierMapping> { new AgentSupplierMapping { SupplierCode = "TRV", UserName = Agent, Password = password } };
        }

        /// <summary>
        /// The adults' entry always comes first, which Book relies on when it reads GuestCounts[0].
        /// Children share one entry whose Count is the number of ages, so "14,5" gives Count "2"
        /// with Age "14,5".
        /// </summary>
        public static RoomStayCandidatesType Room(int adults, string childAges = null)
        {
            List<GuestCountType> guests = new List<GuestCountType> { new GuestCountType { PaxCode = "10", Count = adults.ToString() } };
            if (childAges != null)
                guests.Add(new GuestCountType { PaxCode = "8", Count = childAges.Split(',').Length.ToString(), Age = childAges });
            return new RoomStayCandidatesType { GuestCounts = guests.ToArray() };
        }

        /// <summary>A new trace's request: 3 nights from checkInDays on, prices asked in GBP, EUR at 0.85.</summary>
        public static HotelSearchRQ SearchRQ(string cities, int checkInDays, params RoomStayCandidatesType[] rooms)
        {
            // A new TraceId for every request keeps kept search data apart unless a test copies
            // the id; with no rooms given, it asks for one room for two adults.
            return new HotelSearchRQ
            {
                TraceId = Guid.NewGuid().ToString("N"),
                AgentSupplierMapping = Mapping(),
                CurrencyConversion = new List<CurrencyConversion> { new CurrencyConversion { FromCurrency = "EUR", CurrentConversionFactor = 0.85m } },
                GeneralInfo = new GeneralInfo { RequestedCurrency = "GBP" },
                Agent = new HotelBookingEngine.Agent { UserName = "tester", PrePaymentDeadline = 2 },
                Request = new Request
                {
                    HotelCity = new HotelCity { TravcoCode = cities, CountryCode = "IT", CountryCode_A3 = "ITA", GTCityId = "1001" },
                    StayDateRange = new StayDateRange { Start = DateTime.Today.AddDays(checkInDays), End = DateTime.Today.AddDays(checkInDays + 3) },
                    Rooms = rooms.Length > 0 ? rooms : new[] { Room(2) }
                }
            };
        }

        public static HotelSearchRS Search(HotelSearchRQ request)
        {
            HotelSearchRS response = new HotelSearchRS();
            new Travco().Search(request, ref response);
            return response;
        }

        public static HotelRoomRS Rooms(HotelSearchRQ request, string hotelCode)
        {
            return Common.Deserialize<HotelRoomRS>(new Travco().Price(request, hotelCode));
        }

        public static CheckRatesRS Recheck(HotelSearchRQ request, string roomTypeCode)
        {
            // The recheck keeps the search's trace id, credentials, conversion and dates and
            // changes only the room type code.
            return Common.Deserialize<CheckRatesRS>(new Travco().CheckRates(new CheckRatesRQ
            {
                TraceId = request.TraceId, AgentSupplierMapping = request.AgentSupplierMapping, CurrencyConversion = request.CurrencyConversion,
                GeneralInfo = request.GeneralInfo, StayDateRange = request.Request.StayDateRange, Accommodation = new Accommodation { RoomTypeCode = roomTypeCode }
            }));
        }

        /// <summary>Books the searched rooms; the raw result, which is empty where nothing was booked.</summary>
        public static string Book(HotelSearchRQ request, string roomTypeCode)
        {
            // Each searched room becomes a BookRoom with its first guest entry's count as adults,
            // one named adult (Room0, Room1, ...) and a child for each age in the later entries.
            // For example, Room(2, "5") gives two adults and a child aged 5.
            return new Travco().Book(new HotelBookRQ
            {
                TraceId = request.TraceId, FileBookingId = "FB" + request.TraceId, AgentSupplierMapping = request.AgentSupplierMapping,
                CurrencyConversion = request.CurrencyConversion, GeneralInfo = request.GeneralInfo, Agent = request.Agent,
                StayDateRange = request.Request.StayDateRange, Accommodation = new Accommodation { RoomTypeCode = roomTypeCode },
                Rooms = request.Request.Rooms.Select((room, i) => new BookRoom
                {
                    TotalAdult = Convert.ToInt32(room.GuestCounts[0].Count),
                    Adults = new[] { new Guest { Title = "Mr", FirstName = "Guest", LastName = "Room" + i } },
                    Childs = room.GuestCounts.Skip(1).SelectMany(c => c.Age.Split(',')).Select(age => new Guest { Age = int.Parse(age) }).ToArray()
                }).ToArray()
            });
        }

        /// <summary>The events that Audit.Add recorded with this message.</summary>
        public static List<XElement> Events(string message)
        {
            // The log is a run of elements with no single root, so it is wrapped in Events before
            // parsing, and a missing file gives an empty list.
            string log = Path.Combine(TraceFolder, "Logs", "Events.log");
            return XElement.Parse("<Events>" + (File.Exists(log) ? File.ReadAllText(log) : "") + "</Events>")
                .Elements().Where(e => (string)e.Element("Message") == message).ToList();
        }
    }
}
