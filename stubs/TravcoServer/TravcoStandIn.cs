// A stand-in for the Travco XML service, so that Travco.cs can be run and tested here: it is not the
// supplier's code. It answers the requests that Travco.cs sends (HA search, AE recheck, HB book and
// cancel, BE booking enquiry) from its own small inventory, and keeps its bookings in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace TravcoServer
{
    public class TravcoStandIn : IDisposable
    {
        const string Declaration = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>";
        static readonly string[] RoomSizes = { "SINGLE_ROOMS", "DOUBLE_ROOMS", "TRIPLE_ROOMS", "QUAD_ROOMS" };
        readonly XElement inventory;
        readonly string agentCode, agentPassword;
        readonly Dictionary<string, XElement> bookings = new Dictionary<string, XElement>();
        readonly HttpListener listener = new HttpListener();
        int nextReference = 100001;

        public TravcoStandIn(string inventoryFile, string agentCode, string agentPassword)
        {
            inventory = XElement.Load(inventoryFile);
            this.agentCode = agentCode;
            this.agentPassword = agentPassword;
        }

        /// <summary>Listens on 127.0.0.1 only, answering one request at a time.</summary>
        public void Start(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string answer;
                try { answer = Answer(new StreamReader(context.Request.InputStream).ReadToEnd()); }
                catch (Exception exp) { answer = Failure("the request could not be read: " + exp.Message); }
                byte[] body = Encoding.UTF8.GetBytes(Declaration + answer);
                if ((context.Request.Headers["Accept-Encoding"] ?? "").Contains("gzip"))
                {
                    MemoryStream zipped = new MemoryStream();
                    using (GZipStream gzip = new GZipStream(zipped, CompressionMode.Compress))
                        gzip.Write(body, 0, body.Length);
                    body = zipped.ToArray();
                    context.Response.AddHeader("Content-Encoding", "gzip");
                }
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        string Answer(string requestXml)
        {
            XElement request = XElement.Parse(requestXml);
            if ((string)request.Attribute("AGENTCODE") != agentCode || (string)request.Attribute("AGENTPASSWORD") != agentPassword)
                return Failure("the agent code or password is not accepted");
            switch ((string)request.Attribute("type"))
            {
                case "HA": return Search(request.Element("DATA"));
                case "AE": return Enquire(request.Elements("DATA"));
                case "BE": return Lookup(request.Element("DATA"));
                case "HB":
                    List<XElement> rooms = request.Elements("DATA_HOTEL").ToList();
                    return rooms.All(r => (string)r.Attribute("STATUS") == "C") ? Cancel(rooms) : Book(rooms);
                default: return Failure("unknown request type");
            }
        }

        static string Failure(string message)
        {
            return new XElement("RETURNDATA", new XElement("ERROR_DATA", "Error: " + message)).ToString(SaveOptions.DisableFormatting);
        }

        static string Reply(XElement returnData)
        {
            return returnData.ToString(SaveOptions.DisableFormatting);
        }

        string Search(XElement data)
        {
            string hotelCodes = (string)data.Attribute("EDI_CODE");
            List<XElement> hotels = inventory.Elements("Hotel").Where(h => hotelCodes != null
                ? hotelCodes.Split(',').Select(c => c.Trim()).Contains((string)h.Attribute("Code"))
                : (string)h.Attribute("Country") == (string)data.Attribute("COUNTRY_CODE") && (string)h.Attribute("City") == (string)data.Attribute("CITY_CODE")).ToList();
            if (hotels.Count == 0)
                return Failure("no hotel is known for this city or hotel code");
            XElement roomsAsked = data.Element("ROOMS_DATA");
            List<int> sizes = Enumerable.Range(1, 4).Where(pax => (int?)roomsAsked.Attribute(RoomSizes[pax - 1]) > 0).ToList();
            int extraBeds = (int?)roomsAsked.Attribute("DOUBLE_EXTRA_BEDS") ?? 0;
            DateTime checkIn = ReadDate((string)data.Element("DATE_DATA").Attribute("CHECK_IN_DATE"));
            int nights = (ReadDate((string)data.Element("DATE_DATA").Attribute("CHECK_OUT_DATE")) - checkIn).Days;
            XElement found = new XElement("DATA");
            foreach (XElement hotel in hotels.Where(h => sizes.All(pax => h.Elements("Room").Any(r => (int)r.Attribute("Pax") == pax))))
            {
                found.Add(new XElement("HOTEL_DATA", new XAttribute("HOTEL_CODE", (string)hotel.Attribute("Code")),
                    new XElement("HOTEL_NAME", (string)hotel.Attribute("Name")),
                    new XElement("HOTEL_STAR", (string)hotel.Attribute("Star") + " Star"),
                    new XElement("HOTEL_ADDITIONAL_DATA", new XAttribute("FAX_NO", (string)hotel.Attribute("Fax")),
                        new XElement("HOTEL_ADDRESS", new XElement("ADDRESS_LINE1", (string)hotel.Attribute("Address"))),
                        new XElement("HOTEL_PICTURE", (string)hotel.Attribute("Picture")),
                        new XElement("HotelDescription", (string)hotel.Attribute("Description")),
                        new XElement("HotelCities", new XElement("HotelCity", new XElement("HotelCityName", (string)hotel.Attribute("CityName")))),
                        new XElement("GeoCodes", new XElement("Latitude", (string)hotel.Attribute("Latitude")), new XElement("Longitude", (string)hotel.Attribute("Longitude")))),
                    hotel.Elements("RatePlan").Select(plan => new XElement("SubHotelData",
                        new XAttribute("HOTEL_CODE", (string)hotel.Attribute("Code")), new XAttribute("CURRENCY_CODE", (string)inventory.Attribute("Currency")),
                        RatePlanDetails(plan),
                        new XElement("CancellationDetails", hotel.Elements("Cancel").Select(rule => new XElement("FULL_CANCELLATION_DETAILS",
                            new XElement("DETAILS", new XAttribute("EFFECTIVE_FROM", Day(checkIn)), new XAttribute("NO_OF_DAYS_BEFORE_ARRIVAL", (int)rule.Attribute("Days")),
                                new XElement("FULL_CANCELLATION_POLICY", PolicyText(rule)),
                                new XElement("MESSAGE", new XAttribute("LAST_DATE_BY_WHICH_TO_CANCEL", LastFreeDay(rule, checkIn))))))),
                        from room in hotel.Elements("Room")
                        where sizes.Contains((int)room.Attribute("Pax"))
                        from beds in Enumerable.Range(0, 1 + ((int)room.Attribute("Pax") == 2 ? Math.Min(extraBeds, (int?)room.Attribute("ExtraBeds") ?? 0) : 0))
                        select new XElement("ROOM_DATA", RoomAttributes(hotel, plan, room, beds),
                            new XAttribute("ROOM_PAX", (int)room.Attribute("Pax")), new XAttribute("NO_OF_EXTRA_BEDS", beds),
                            new XAttribute("ADULT_PRICE", Money(AdultStay(plan, room, nights))),
                            new XAttribute("CHILD_PRICE", Money(ChildStay(room, beds, nights))),
                            new XAttribute("TOTAL_CHILD_PRICE", Money(ChildStay(room, beds, nights))),
                            new XElement("ROOM_NAME", (string)room.Attribute("Name")))))));
            }
            if (!found.HasElements)
                return Failure("no hotel has the rooms asked");
            return Reply(new XElement("RETURNDATA", found));
        }

        /// <summary>Every room option of the enquired hotel, pax and extra beds, priced as in search.</summary>
        string Enquire(IEnumerable<XElement> enquiries)
        {
            XElement options = new XElement("RETURNDATA");
            foreach (XElement enquiry in enquiries)
            {
                XElement hotel = Hotel((string)enquiry.Attribute("HOTEL_CODE"));
                int pax = (int)enquiry.Attribute("PAX_IN_ROOM"), beds = (int?)enquiry.Attribute("CHILDREN") ?? 0, nights = (int)enquiry.Attribute("DURATION");
                List<XElement> rooms = hotel == null ? new List<XElement>() : hotel.Elements("Room")
                    .Where(r => (int)r.Attribute("Pax") == pax && ((int?)r.Attribute("ExtraBeds") ?? 0) >= beds).ToList();
                if (rooms.Count == 0)
                    return Failure("no room for enquiry " + (string)enquiry.Attribute("ENQUIRY_NO"));
                foreach (XElement plan in hotel.Elements("RatePlan"))
                    foreach (XElement room in rooms)
                        options.Add(new XElement("DATA", RoomAttributes(hotel, plan, room, beds),
                            new XAttribute("PRICE_CURRENCY", (string)inventory.Attribute("Currency")),
                            new XAttribute("TOTAL_ADULT_PRICE", Money(AdultStay(plan, room, nights) * pax)),
                            new XAttribute("TOTAL_CHILD_PRICE", Money(ChildStay(room, beds, nights))),
                            RatePlanDetails(plan)));
            }
            return Reply(options);
        }

        string Book(List<XElement> rooms)
        {
            List<XElement> made = new List<XElement>();
            foreach (XElement room in rooms)
            {
                XElement hotel = Hotel((string)room.Attribute("HOTEL_CODE"));
                XElement kind = hotel?.Elements("Room").FirstOrDefault(r => (string)r.Attribute("Code") == (string)room.Attribute("ROOM_CODE"));
                XElement plan = hotel?.Elements("RatePlan").FirstOrDefault(p => (string)p.Attribute("Code") == (string)room.Attribute("PRICE_CODE"));
                if (kind == null || plan == null)
                    return Failure("unknown hotel, room or price code");
                int adults = (int)room.Attribute("ADULTS"), children = (int?)room.Attribute("CHILDREN") ?? 0, nights = (int)room.Attribute("DURATION");
                DateTime arrival = ReadDate((string)room.Attribute("ARR_DATE"));
                made.Add(new XElement("DATA_HOTEL", new XAttribute("TRAVCO_REF_NO", "TRV" + (nextReference + made.Count)), new XAttribute("STATUS", "B"),
                    new XAttribute("HOTEL_CODE", (string)hotel.Attribute("Code")), new XAttribute("ROOM_CODE", (string)kind.Attribute("Code")),
                    new XAttribute("PRICE_CODE", (string)plan.Attribute("Code")), new XAttribute("ARR_DATE", Day(arrival)),
                    new XAttribute("DURATION", nights), new XAttribute("ADULTS", adults), children > 0 ? new XAttribute("CHILDREN", children) : null,
                    new XAttribute("CURR_CODE", (string)inventory.Attribute("Currency")),
                    new XAttribute("TOTAL_PRICE", Money(AdultStay(plan, kind, nights) * adults + ChildStay(kind, children, nights))),
                    new XElement("PAX_NAME", (string)room.Element("PAX_NAME")), new XElement("LEAD_PAX_NAME", (string)room.Element("PAX_NAME")),
                    new XElement("AGENTS_REF_NO", (string)room.Element("OUR_REF_NO")),
                    RatePlanDetails(plan),
                    hotel.Elements("Cancel").Select(rule => new XElement("FULL_CANCELLATION_DETAILS", new XElement("CANCELLATION_DETAILS",
                        new XAttribute("LAST_POSSIBLE_CANCELLATION_DATE", LastFreeDay(rule, arrival)),
                        new XElement("CANCELLATION_CHARGE", PolicyText(rule)))))));
            }
            nextReference += made.Count;
            foreach (XElement booking in made)
                bookings[(string)booking.Attribute("TRAVCO_REF_NO")] = booking;
            return Reply(new XElement("RETURNDATA", made));
        }

        string Lookup(XElement data)
        {
            XElement booking;
            if (!bookings.TryGetValue(((string)data.Attribute("REF_NO") ?? "").Trim(), out booking))
                return Failure("unknown booking reference");
            return Reply(new XElement("RETURNDATA", booking));
        }

        string Cancel(List<XElement> rooms)
        {
            List<XElement> cancelled = new List<XElement>();
            foreach (XElement room in rooms)
            {
                XElement booking;
                if (!bookings.TryGetValue(((string)room.Element("REF_NO") ?? "").Trim(), out booking) || (string)booking.Attribute("STATUS") != "B")
                    return Failure("unknown or already cancelled booking reference");
                cancelled.Add(booking);
            }
            foreach (XElement booking in cancelled)
                booking.SetAttributeValue("STATUS", "C");
            return Reply(new XElement("RETURNDATA", cancelled.Select(b => new XElement("DATA_HOTEL",
                new XAttribute("TRAVCO_REF_NO", (string)b.Attribute("TRAVCO_REF_NO"))))));
        }

        XElement Hotel(string code)
        {
            return inventory.Elements("Hotel").FirstOrDefault(h => (string)h.Attribute("Code") == code);
        }

        static object[] RoomAttributes(XElement hotel, XElement plan, XElement room, int beds)
        {
            return new object[]
            {
                new XAttribute("ROOM_CODE", (string)room.Attribute("Code")), new XAttribute("PRICE_CODE", (string)plan.Attribute("Code")),
                new XAttribute("CCHARGES_CODE", (string)hotel.Attribute("Code") + "-" + (string)room.Attribute("Code") + "-" + (string)plan.Attribute("Code") + "-" + beds)
            };
        }

        static XElement RatePlanDetails(XElement plan)
        {
            return new XElement("RatePlanDetails", new XAttribute("RatePlanCode", (string)plan.Attribute("Code")),
                new XElement("RatePlanDescription", (string)plan.Attribute("Description")));
        }

        /// <summary>One adult's price for the stay.</summary>
        static decimal AdultStay(XElement plan, XElement room, int nights)
        {
            return ((decimal)room.Attribute("AdultPrice") + (decimal)plan.Attribute("Supplement")) * nights;
        }

        static decimal ChildStay(XElement room, int beds, int nights)
        {
            return ((decimal?)room.Attribute("ChildPrice") ?? 0) * beds * nights;
        }

        /// <summary>The form that Travco.cs parses: the nights right after the first '-', the percent after the second 'x'.</summary>
        static string PolicyText(XElement rule)
        {
            return (int)rule.Attribute("Days") + " days or less before arrival -" + ((int)rule.Attribute("Nights")).ToString("00") + " night(s) x room rate x " + (int)rule.Attribute("Percent") + "%";
        }

        static string LastFreeDay(XElement rule, DateTime arrival)
        {
            return Day(arrival.AddDays(-(int)rule.Attribute("Days") - 1));
        }

        static string Day(DateTime date)
        {
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        static string Money(decimal amount)
        {
            return amount.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>Reads the dates that Travco.cs sends (dd/MMM/yyyy, dd-MMM-yyyy) in its culture or the invariant one.</summary>
        static DateTime ReadDate(string text)
        {
            string[] forms = { "dd/MMM/yyyy", "dd-MMM-yyyy", "yyyy-MM-dd" };
            DateTime date;
            return DateTime.TryParseExact(text, forms, CultureInfo.CurrentCulture, DateTimeStyles.None, out date)
                ? date : DateTime.ParseExact(text, forms, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }
}
