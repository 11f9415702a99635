/*
 * Connects the booking engine's hotel search, room pricing, rate check, booking and cancellation
 * calls to one supplier's XML-over-HTTP interface. Each public entry point loads the agent's
 * supplier credentials, builds a request string, posts it through GetSupplierRS, stores masked
 * request and response copies through Audit, and parses the reply into the engine's response
 * types. The raw search reply is stored under a key built from the trace id, and Search_Filter and
 * Price reparse that stored XML instead of calling the supplier again. Room offers carry a caret-
 * and pipe-delimited RoomTypeCode that CheckRates and Book later split by position, and the
 * booking's SupplierRef is split again when cancelling.
 */
using Core;
using HotelBookingEngine;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace HotelSources
{
    /// <summary>
    /// Implements IHotel. The request, trace id, credentials and conversion rate live in instance
    /// fields that each entry point overwrites, so work started by one call on an instance reads
    /// whatever the latest call stored there.
    /// </summary>
    public class Travco : IHotel
    {
        #region Local Variable
        /// <summary>
        /// Set by Search and Price before any parsing. GetSearchRQ, GetSearchRS, GetRoomRS and
        /// GetRoomTypes read rooms, dates, meal filter, currency table and agent settings from it,
        /// and GetSearchRS and GetRoomRS store static hotel data in its dsHotelData. CheckRates and
        /// Book work from their own request objects instead.
        /// </summary>
        HotelSearchRQ _searchRequest;
        /// <summary>
        /// The agent's user name and password belong to this instance and are set by each
        /// getCredentials call; the supplier's address is shared by every instance.
        /// </summary>
        public string _userName = string.Empty,
            _password = string.Empty;
        /// <summary>
        /// Static, so every instance posts every request type (availability, enquiry, booking and
        /// cancellation) to this one endpoint through GetSupplierRS, and changing it affects all
        /// instances at once.
        /// </summary>
        public static string HotelActionURL = "https://xmlv7.travco.co.uk/trlink/link1/trlinkgzip";
        /// <summary>
        /// Suffix for every audit key and the id passed to each Audit call. Search and Price set it
        /// only after credentials are found, while CheckRates, Book and CancelBookingRQRS set it
        /// before the credential lookup.
        /// </summary>
        private string traceid = string.Empty;
        /// <summary>
        /// Factor that turns supplier-currency amounts into the requested currency. It starts at 1
        /// and is replaced only when the supplier's currency code differs from the requested one;
        /// nothing here sets it back to 1, so it keeps the last factor assigned on this instance.
        /// </summary>
        decimal ConversionRate = 1;
        #endregion

        #region HotelSearch
        /// <summary>
        /// Runs an availability search and appends hotels to response.HotelStays. It takes one of
        /// three paths: reparse the stored reply through Search_Filter, query several
        /// comma-separated city codes in parallel, or query a single city or hotel list. Failures
        /// are written to Audit rather than thrown, so a failed search leaves response as it was
        /// apart from any stays already added.
        /// </summary>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            try
            {
                // getCredentials fills _userName and _password; every request builder embeds them,
                // so nothing is sent when no mapping is found.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;
                    int SupplierCount = 0, ParseCount = 0;
                    // A meal filter, or a reply already stored for this trace id, means the
                    // supplier is not called again: the stored XML is reparsed with the current
                    // filters. A request for specific hotels (HotelRef set) always goes to the
                    // supplier.
                    if ((!string.IsNullOrEmpty(_searchRequest.Request.MealType) || Core.Audit.IsExist("Travco/Search/RS_" + traceid)) && _searchRequest.Request.HotelRef == null)
                    {
                        Search_Filter(ref response);
                    }
                    else
                    {
                        string RequestData = string.Empty;
                        string searchRS = string.Empty;
                        try
                        {
                            // A comma in the city code field means several supplier cities, and
                            // each gets its own request.
                            if (pSearchRequest.Request.HotelCity.TravcoCode.Contains(","))
                            {
                                string ResponseXml = string.Empty;
                                string RequestXml = string.Empty;
                                // Collects parsed hotels from all cities. It shares the caller's
                                // Filter object, so star ratings and meals found in any city are
                                // added to the caller's filter lists.
                                HotelSearchRS response_multi = new HotelSearchRS();
                                response_multi.HotelStays = new List<HotelStay>();
                                response_multi.Filter = response.Filter;
                                // Sends one request per city code in parallel, each with its
                                // own answer, and merges the hotels into response_multi one city
                                // at a time. They are appended to response only if at least one
                                // hotel came back.
                                Parallel.ForEach(pSearchRequest.Request.HotelCity.TravcoCode.Split(','), (CityCode) =>
                                {
                                    // GetSearchRQ is given this city's code; it uses the argument
                                    // only when the city code field contains a comma, which is
                                    // always true on this path.
                                    string RQS = GetSearchRQ(CityCode), searchRS = string.Empty;
                                    if (GetSupplierRS(RQS, ref searchRS))
                                        lock (response_multi.HotelStays)
                                        {
                                            // The XML declaration is removed from each city's
                                            // request and reply so the fragments can be joined
                                            // under a single root element for the combined audit
                                            // copy. The lock also serialises GetSearchRS, which
                                            // writes ConversionRate, the shared filter and the
                                            // static-data cache on _searchRequest.
                                            RequestXml += RQS.Replace("<?xml version='1.0' encoding='UTF-8'?>", "");
                                            ResponseXml += searchRS.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "");
                                            GetSearchRS(searchRS, ref response_multi, ref SupplierCount, ref ParseCount);
                                        }
                                    else
                                    {
                                        // A failed city is stored under a key that puts the city
                                        // code before the trace id, so it cannot overwrite the
                                        // combined key that Search_Filter and Price read.
                                        Audit.SaveXml("Travco/Search/RQ_" + CityCode + traceid, MaskCredentials(RQS), "");
                                        Audit.SaveXml("Travco/Search/RS_" + CityCode + traceid, searchRS, "");
                                        Audit.Add(traceid, EventType.HotelSearch.ToString(), "supplier interation failed", string.Empty, "Travco", false, MaskCredentials(RQS), searchRS, 0, 0);
                                    }
                                }
                                    );
                                // The combined request and reply are stored under the plain
                                // trace-id key only when some city returned a priced hotel;
                                // otherwise nothing is stored for reuse, and a later Search on
                                // this trace id without a meal filter calls the supplier again.
                                if (response_multi != null && response_multi.HotelStays != null && response_multi.HotelStays.Count > 0)
                                {
                                    Audit.SaveXml("Travco/Search/RQ_" + traceid, MaskCredentials("<HotelRequests>" + RequestXml + "</HotelRequests>"), "");
                                    Audit.SaveXml("Travco/Search/RS_" + traceid, "<HotelResults>" + ResponseXml + "</HotelResults>", "");
                                    // Concat keeps the stays already in response and adds the new
                                    // ones after them.
                                    response.HotelStays = response.HotelStays.Concat(response_multi.HotelStays.ToList()).ToList();
                                    Audit.Add(traceid, EventType.HotelSearch.ToString(), "successfull supplier interation", string.Empty, "Travco", true, MaskCredentials("<HotelRequests>" + RequestXml + "</HotelRequests>"), "<HotelResults>" + ResponseXml + "</HotelResults>", SupplierCount, ParseCount);
                                }
                            }
                            else
                            {
                                // Single-city or hotel-list request; it is sent in the next block,
                                // outside this try, so a failure while building it leaves
                                // RequestData empty and is logged by the catch below.
                                RequestData = GetSearchRQ();
                                Audit.SaveXml("Travco/Search/RQ_" + traceid, MaskCredentials(RequestData), "");
                            }
                        }
                        catch (Exception exp)
                        {
                            Audit.Add(traceid, EventType.HotelSearch.ToString(), "error while generating search request: Exception- " + exp.Message, exp.ToString(), "Travco", false, "", "", 0, 0);
                        }

                        // Single-city path: send the request built above and parse its reply
                        // straight into response.
                        if (!pSearchRequest.Request.HotelCity.TravcoCode.Contains(","))
                        {
                            if (GetSupplierRS(RequestData, ref searchRS))
                            {
                                try
                                {
                                    // The reply is stored wrapped in a HotelResults root.
                                    // GetRoomRS selects from that root, so the wrapper is what
                                    // lets Price reuse this copy; GetSearchRS uses descendant
                                    // paths and parses the stored and the raw form alike.
                                    Audit.SaveXml("Travco/Search/RS_" + traceid, "<HotelResults>" + searchRS.Replace("<?xml version='1.0' encoding='UTF-8' standalone='yes'?>", "") + "</HotelResults>", "");
                                    GetSearchRS(searchRS, ref response, ref SupplierCount, ref ParseCount);
                                    Audit.Add(traceid, EventType.HotelSearch.ToString(), "successfull supplier interation", string.Empty, "Travco", true, MaskCredentials(RequestData), searchRS, SupplierCount, ParseCount);
                                }
                                catch (Exception exp)
                                {
                                    Audit.Add(traceid, EventType.HotelSearch.ToString(), "exception while parsing response: Exception- " + exp.Message, exp.ToString(), "Travco", false, MaskCredentials(RequestData), "", 0, 0);
                                }
                            }
                            else
                            {
                                if (!pSearchRequest.Request.HotelCity.TravcoCode.Contains(","))
                                {
                                    // On failure GetSupplierRS leaves either the supplier's error
                                    // body or a serialized exception in searchRS, and that text is
                                    // what gets stored and logged here.
                                    Audit.SaveXml("Travco/Search/RS_" + traceid, searchRS.Replace("<?xml version='1.0' encoding='UTF-8' standalone='yes'?>", ""), "");
                                    Audit.Add(traceid, EventType.HotelSearch.ToString(), "supplier interation failed", string.Empty, "Travco", false, MaskCredentials(RequestData), searchRS, 0, 0);
                                }
                            }
                        }
                    }
                }
                else
                    Audit.Add(traceid, EventType.HotelSearch.ToString(), "Credentials Not Found", string.Empty, "Travco", false, "", "", 0, 0);
            }
            catch (Exception exp)
            {
                // Catches anything not handled inside, including a request without a city, and
                // records it under the trace id.
                Audit.Add(traceid, EventType.HotelSearch.ToString(), exp.Message, exp.ToString(), "Travco", false, "", "", 0, 0);
            }
        }
        /// <summary>
        /// Reparses the stored search reply for the current trace id with the current
        /// _searchRequest, so a changed meal filter is applied without calling the supplier. It
        /// relies on Search having set traceid and _searchRequest first.
        /// </summary>
        public void Search_Filter(ref HotelSearchRS response)
        {
            try
            {
                string response_search = string.Empty;
                try
                {
                    int SupplierCount = 0, ParseCount = 0;

                    // FetchHotelXml returns the HotelResults-wrapped copy written by Search;
                    // GetSearchRS finds hotels by descendant search, so the wrapper does not
                    // change what is parsed.
                    response_search = Audit.FetchHotelXml("Travco/Search/RS_" + traceid);
                    GetSearchRS(response_search, ref response, ref SupplierCount, ref ParseCount);
                }
                catch (Exception exp)
                {
                    // The whole request is serialized into the audit entry so the filter that was
                    // being applied can be seen later.
                    Audit.Add(traceid, EventType.HotelSearch.ToString(), "exception while applying mealtype filter: Exception- " + exp.Message, exp.ToString(), "Travco", false, Core.Common.Serialize(_searchRequest), "", 0, 0);
                }
            }
            catch (Exception exp)
            {
                Audit.Add(traceid, EventType.HotelSearch.ToString(), exp.Message, exp.ToString(), "Travco", false, "", "", 0, 0);
            }
        }
        #endregion

        #region HotelSearch RQ
        /// <summary>
        /// GetSearchRequest
        /// </summary>
        /// <returns></returns>
        private string GetSearchRQ(string CityCode = "")
        {
            // Builds the availability (type HA) request. CityCode is used only when the city code
            // field holds a comma-separated list; otherwise the single code on the request is
            // sent.
            StringBuilder RequestXml = new StringBuilder();
            RequestXml.Append("<?xml version='1.0' encoding='UTF-8'?>");
            RequestXml.Append("<BOOKING type='HA' lang='en-GB' returnURLNeed='no' returnURL='http://'");
            // Credentials go into attributes, the password in the single-quoted form
            // AGENTPASSWORD='…', which is the exact pattern MaskCredentials replaces before any
            // request is stored.
            RequestXml.Append(" AGENTCODE ='" + _userName + "' AGENTPASSWORD='" + _password + "' NeedCancellationDetails='YES' AVAILABLE_HOTELS_ONLY='YES' ");
            RequestXml.Append("xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:noNamespaceSchemaLocation='http://xmlv7.travco.co.uk/trlink/schema/HotelAvailabilityV7Snd.xsd'>");

            // A hotel-code list takes precedence over country and city; commas at either end are
            // trimmed so the list starts and ends with a code.
            if (_searchRequest.Request.HotelCity.TravcoHC != null)
                RequestXml.Append("<DATA EDI_CODE='" + _searchRequest.Request.HotelCity.TravcoHC.Trim().TrimStart(',').TrimEnd(',') + "'>");
            else
                RequestXml.Append("<DATA COUNTRY_CODE='" + _searchRequest.Request.HotelCity.CountryCode_A3 + "' CITY_CODE='" + (_searchRequest.Request.HotelCity.TravcoCode.Contains(",") ? CityCode : _searchRequest.Request.HotelCity.TravcoCode) + "'>");
            // Room counters are summed over all rooms of the request, and the supplier is asked
            // for that many rooms of each size.
            int Single = 0, Double = 0, Triple = 0, Quad = 0, ExtraBeds = 0, AdultAsChildCount = 0, TotalChildInRoom = 0;
            foreach (RoomStayCandidatesType innerRequest in _searchRequest.Request.Rooms)
            {
                // PaxCode 8 holds a room's children with a comma-separated Age list and PaxCode 10
                // its adults; a room without an adult entry makes Adults null and the next line
                // throws, which Search records as a build error.
                GuestCountType Childs = innerRequest.GuestCounts.Where(x => x.PaxCode == "8").FirstOrDefault();
                GuestCountType Adults = innerRequest.GuestCounts.Where(x => x.PaxCode == "10").FirstOrDefault();
                AdultAsChildCount = Convert.ToInt32(Adults.Count);
                TotalChildInRoom = Convert.ToInt32(Childs != null ? Childs.Count : "0");
                if (TotalChildInRoom > 0)
                {
                    // Children older than 11 count as adults. A younger child adds an extra bed
                    // only while the room has exactly two adult places, so age order matters: two
                    // adults with ages 5,13 give one extra bed and a triple room, while ages 13,5
                    // give a triple room and no extra bed.
                    for (int count = 0; count < Childs.Age.Split(',').Count(); count++)
                    {
                        if (Convert.ToInt32(Childs.Age.Split(',')[count]) > 11)
                            AdultAsChildCount++;
                        else
                        {
                            if (AdultAsChildCount == 2)
                                ExtraBeds++;
                        }
                    }

                }

                // The adult-place count picks the room size; five or more places, and zero, fall
                // to the default and are requested as a quad room.
                switch (AdultAsChildCount)
                {
                    case 1: Single++; break;
                    case 2:
                        Double++; break;
                    case 3: Triple++; break;
                    case 4: Quad++; break;
                    default: Quad++; break;
                }
            }

            // Only non-zero room counts become attributes. ExtraBeds counts extra beds per child, not
            // per room.
            RequestXml.Append("<ROOMS_DATA " + (Single != 0 ? "SINGLE_ROOMS='" + Single.ToString() + "'" : "") + (Double != 0 ? " DOUBLE_ROOMS='" + Double.ToString() + "'" : "") + (Triple != 0 ? " TRIPLE_ROOMS='" + Triple.ToString() + "'" : "") + (Quad != 0 ? " QUAD_ROOMS='" + Quad.ToString() + "'" : "") + " " + (ExtraBeds != 0 ? " DOUBLE_EXTRA_BEDS='" + ExtraBeds.ToString() + "'" : "") + "/>");
            // Dates use the dd/MMM/yyyy pattern; no culture is passed, so the month abbreviation
            // comes from the current thread culture.
            RequestXml.Append("<DATE_DATA CHECK_IN_DATE='" + _searchRequest.Request.StayDateRange.Start.ToString("dd/MMM/yyyy") + "' CHECK_OUT_DATE='" + _searchRequest.Request.StayDateRange.End.ToString("dd/MMM/yyyy") + "'/>");
            RequestXml.Append("<OPTIONAL_DATA NeedReductionAmount='YES' NeedHotelMessages='YES' NeedFreeNightDetails='YES' SortingOrder='Low'/>");
            // Asks for pictures, address, phone, fax, description, city, properties, geocodes and
            // city area; GetSearchRS and GetRoomRS read several of these from
            // HOTEL_ADDITIONAL_DATA.
            RequestXml.Append("<ADDITIONAL_DATA PICTURE_NEED='YES' AMENITY_NEED='NO' HOTEL_ADDRESS_NEED='YES' TELEPHONE_NO_NEED='YES' FAX_NO_NEED='YES' EMAIL_NEED='NO' HotelDescription='YES' HotelCity='YES' HotelProperties='YES' HotelArrivalPointOther='NO' HotelArrivalPoint='NO' GeoCodes='YES' Location='NO' CityArea='YES' EnglishTextNeed='NO'/>");
            RequestXml.Append("</DATA>");
            RequestXml.Append("</BOOKING>");
            return RequestXml.ToString();
        }
        #endregion

        #region Search RS
        /// <summary>
        /// Parses an availability reply into HotelStay entries and appends them to response. Each
        /// hotel is matched to static data, priced at the cheapest combination of one room row per
        /// requested room, filtered by meal, converted with ConversionRate and given a cancellation
        /// summary. SupplierCount grows by the hotels found and ParseCount by those added. Any
        /// exception stops parsing, is logged, and leaves earlier stays in place.
        /// </summary>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response, ref int SupplierCount, ref int ParseCount)//save hotellist with xml and return response
        {
            try
            {
                // Build static hotel lookup
                if (_searchRequest.dsHotelData == null)
                {
                    // Static data for the city is loaded once and cached on the request object, so
                    // Search_Filter and each parallel city reuse the same DataSet.
                    HotelStaticData objh = new HotelStaticData { GTCityId = _searchRequest.Request.HotelCity.GTCityId };
                    _searchRequest.dsHotelData = objh.GetHotelDetailCityWise();
                }

                // Build dictionary: key = Travco code (from Travco_MasterCodes), value = first matching static hotel row
                var travcoToStaticRow = new Dictionary<string, DataRow>();

                var staticTable = _searchRequest.dsHotelData.Tables[0];
                string travcoColumn = "Travco_MasterCodes";

                // Maps each supplier code in the master-code column to its static row. The column
                // holds pipe-separated codes, so a value like 'A1|B2' lets both codes find that
                // row; blank cells are skipped, and when two rows list the same code the first row
                // keeps it.
                foreach (DataRow row in staticTable.Rows)
                {
                    string codesValue = row[travcoColumn]?.ToString();
                    if (string.IsNullOrWhiteSpace(codesValue))
                        continue;

                    var codes = codesValue
                        .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(k => k.Trim())
                        .ToList();

                    foreach (var code in codes)
                    {
                        // first one wins
                        if (!travcoToStaticRow.ContainsKey(code))
                            travcoToStaticRow[code] = row;
                    }
                }

                // Load RS XML and parse only what we need
                XmlDocument doc = new XmlDocument();
                // A null resolver stops XmlDocument from fetching external DTDs or entities
                // referenced in the reply.
                doc.XmlResolver = null;
                doc.LoadXml(searchRS);


                // The currency is read from the first SubHotelData in the whole reply and applied
                // to every hotel in it.
                var subHotelCurrencyNode = doc.SelectSingleNode("//RETURNDATA/DATA/HOTEL_DATA/SubHotelData/@CURRENCY_CODE");
                string subHotelCurrency = subHotelCurrencyNode?.InnerText;

                // PDS is rewritten to GBP before matching the conversion table and the requested
                // currency.
                string normalizedCurrency = subHotelCurrency?.Replace("PDS", "GBP");


                var conversion = _searchRequest.CurrencyConversion
                    .Where(x => normalizedCurrency != null && x.FromCurrency.ToString() == normalizedCurrency)
                    .FirstOrDefault();

                // The conversion table must list the supplier currency even when it equals the
                // requested currency; otherwise nothing is parsed and Currency Not Found is
                // logged.
                if (conversion != null)
                {
                    // The factor is looked up only when the currencies differ; when they match,
                    // ConversionRate is left as it is.
                    if (subHotelCurrency.Replace("PDS", "GBP").Trim() != _searchRequest.GeneralInfo.RequestedCurrency.ToUpper())
                        ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == doc.SelectSingleNode("//RETURNDATA/DATA/HOTEL_DATA/SubHotelData/@CURRENCY_CODE").InnerText.Replace("PDS", "GBP").Trim()).FirstOrDefault().CurrentConversionFactor;

                    XmlNode node = doc.SelectSingleNode("//RETURNDATA/DATA/HOTEL_DATA");
                    if (node != null)
                    {
                        decimal TotalPrice = 0;
                        decimal TotalPrice_row = 0;
                        string meal = string.Empty;
                        string pricedMeal = string.Empty;
                        decimal TotalPrice_multirooms = 0;
                        decimal TotalPrice_room = 0;
                        int AdultAsChildInRoom = 0;
                        int childExtraBedInRoom = 0;

                        // get all hotels from RS
                        XmlNodeList hotels = doc.GetElementsByTagName("HOTEL_DATA");
                        // increment supplier count
                        SupplierCount += hotels.Count;

                        // For each HOTEL_DATA element, GetCommonHotelInfo_V1 fills the stay from
                        // the static rows, and an empty first pipe segment of HotelCode after that
                        // call skips the hotel. A requested meal filter is appended as an extra
                        // pipe segment, the optional meal segment GetRoomRS reads back from its
                        // hotel id. SupplierCount has already grown by all HOTEL_DATA elements
                        // found anywhere in the reply.
                        foreach (XmlNode hotel in hotels)
                        {
                            // Build basic HotelStay
                            HotelStay hotelStay = new HotelStay
                            {
                                SourceId = (int)HotelSource.Travco,
                                BasicPropertyInfo = new BasicPropertyInfoType
                                {
                                    HotelCode = hotel.Attributes["HOTEL_CODE"].InnerText
                                }
                            };

                            // fill GT* + other common stuff from dictionaries
                            HotelProperty.GetCommonHotelInfo_V1(
                                travcoToStaticRow,
                                ref response,
                                ref hotelStay,
                                travcoColumn
                            );

                            // if skipped due to filter, skip parsing whole hotel
                            if (string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.HotelCode.Split('|')[0]))
                                continue;

                            // append meal filter to hotel code
                            hotelStay.BasicPropertyInfo.HotelCode +=
                                !string.IsNullOrEmpty(_searchRequest.Request.MealType)
                                    ? "|" + _searchRequest.Request.MealType
                                    : "";

                            // names / star rating / addresses / images / geo codes are filled from RS where not already set
                            node = hotel.SelectSingleNode("HOTEL_NAME");
                            // Reply values fill only fields the static data left empty, so static
                            // names, ratings and pictures take precedence.
                            if (node != null && string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.HotelName))
                                hotelStay.BasicPropertyInfo.HotelName = node.InnerText;

                            node = hotel.SelectSingleNode("HOTEL_STAR");
                            if (node != null && string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.StarRating))
                            {
                                // The word Star is stripped before mapping, and each new rating is
                                // appended to the comma-separated rating filter unless the filter
                                // text already contains it.
                                hotelStay.BasicPropertyInfo.StarRating = HotelProperty.GetStarRating(node.InnerText.Replace("Star", "").Trim());

                                // maintain star rating filter set
                                if (response.Filter.HotelRating == null || !response.Filter.HotelRating.Contains(hotelStay.BasicPropertyInfo.StarRating))
                                    response.Filter.HotelRating += (!string.IsNullOrEmpty(response.Filter.HotelRating) ? "," : "") + hotelStay.BasicPropertyInfo.StarRating;
                            }

                            foreach (XmlNode innernode in hotel.SelectNodes("HOTEL_ADDITIONAL_DATA"))
                            {
                                // A fresh address is created for each HOTEL_ADDITIONAL_DATA
                                // element, so with several elements the values from the last one
                                // remain.
                                hotelStay.BasicPropertyInfo.Address = new AddressType();

                                node = innernode.SelectSingleNode("HotelCities/HotelCity/HotelCityName");
                                if (node != null && string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.Address.CityName))
                                    hotelStay.BasicPropertyInfo.Address.CityName = node.InnerText;

                                node = innernode.SelectSingleNode("HOTEL_ADDRESS/ADDRESS_LINE1");
                                if (node != null && hotelStay.BasicPropertyInfo.Address != null)
                                {
                                    hotelStay.BasicPropertyInfo.Address.AddressLines = new string[] { node.InnerText };
                                }

                                node = innernode.Attributes["FAX_NO"];
                                // The FAX_NO attribute fills PostalCode unless its text contains
                                // n/a.
                                if (node != null && !node.InnerText.Contains("n/a") && string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.Address.PostalCode))
                                    hotelStay.BasicPropertyInfo.Address.PostalCode = node.InnerText.Replace("n/a", "");

                                node = innernode.SelectSingleNode("HOTEL_PICTURE");
                                if (node != null && string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.HotelPictures))
                                    hotelStay.BasicPropertyInfo.HotelPictures = node.InnerText;

                                node = innernode.SelectSingleNode("GeoCodes/Latitude");
                                if (node != null && string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.Latitude))
                                    hotelStay.BasicPropertyInfo.Latitude = node.InnerText;

                                node = innernode.SelectSingleNode("GeoCodes/Longitude");
                                if (node != null && string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.Longitude))
                                    hotelStay.BasicPropertyInfo.Longitude = node.InnerText;
                            }

                            // Price selection

                            TotalPrice = 0;
                            // Per-hotel state: the best total, its meal, and every cancellation
                            // entry collected while pricing.
                            pricedMeal = string.Empty;
                            meal = string.Empty;
                            var CanDetails = new List<CommonCancelPolicy>();
                            bool roomNotFound = false;
                            // Every SubHotelData of a hotel is priced, and the cheapest plan
                            // whose board is in the meal filter (any board without one) is kept.
                            foreach (XmlNode innerNode in hotel.SelectNodes("SubHotelData"))
                            {
                                // Each SubHotelData is one rate plan. Its total is the sum, over
                                // the requested rooms, of the cheapest ROOM_DATA row that fits
                                // each room.
                                if (innerNode.Name == "SubHotelData")
                                {
                                    TotalPrice_multirooms = 0;
                                    TotalPrice_room = 0;
                                    TotalPrice_row = 0;
                                    AdultAsChildInRoom = 0;
                                    childExtraBedInRoom = 0;
                                    // Each requested room is matched with the same adult-place and
                                    // extra-bed rule as GetSearchRQ, so the rows picked here fit
                                    // the room sizes that were requested.
                                    for (int roomnumber = 0; roomnumber < _searchRequest.Request.Rooms.Length; roomnumber++)
                                    {
                                        AdultAsChildInRoom = Convert.ToInt16(_searchRequest.Request.Rooms[roomnumber].GuestCounts.Where(x => x.PaxCode == "10").FirstOrDefault().Count);
                                        childExtraBedInRoom = 0;
                                        GuestCountType Childs = _searchRequest.Request.Rooms[roomnumber].GuestCounts.Where(x => x.PaxCode == "8").FirstOrDefault();
                                        if (Childs != null)
                                        {
                                            for (int count = 0; count < Childs.Age.Split(',').Length; count++)
                                            {
                                                if (Convert.ToInt32(Childs.Age.Split(',')[count]) > 11)
                                                    AdultAsChildInRoom++;
                                                else
                                                {
                                                    if (AdultAsChildInRoom == 2)
                                                        childExtraBedInRoom++;

                                                }

                                            }

                                        }
                                        TotalPrice_room = 0;
                                        // Rows are chosen by ROOM_PAX, and by NO_OF_EXTRA_BEDS
                                        // only when the room needs extra beds. Two adults and a
                                        // child of 5 give ROOM_DATA[@ROOM_PAX='2' and
                                        // @NO_OF_EXTRA_BEDS='1']; two adults alone give
                                        // ROOM_DATA[@ROOM_PAX='2' ].
                                        var roomRows = innerNode.SelectNodes("ROOM_DATA[@ROOM_PAX='" + AdultAsChildInRoom.ToString() + "' " + (childExtraBedInRoom > 0 ? " and @NO_OF_EXTRA_BEDS='" + childExtraBedInRoom.ToString() + "'" : "") + "]");
                                        if (roomRows.Count > 0)
                                        {
                                            foreach (XmlNode roomRow in roomRows)
                                            {
                                                // Row price is ADULT_PRICE times adult places plus
                                                // CHILD_PRICE, with '0.00' read as zero. ADULT_PRICE
                                                // 100.00, two places and CHILD_PRICE 30.00 give
                                                // 230.00.
                                                TotalPrice_row = (Convert.ToDecimal(roomRow.Attributes["ADULT_PRICE"].InnerText) * AdultAsChildInRoom) + Convert.ToDecimal((roomRow.Attributes["CHILD_PRICE"].InnerText != "0.00" ? roomRow.Attributes["CHILD_PRICE"].InnerText : "0"));

                                                // Zero marks that no row is chosen yet, so the first
                                                // row is always taken and later rows replace it only
                                                // when cheaper; the cancellation policy is rebuilt
                                                // each time a cheaper row wins.
                                                if (TotalPrice_room == 0 || TotalPrice_room > TotalPrice_row)
                                                {
                                                    TotalPrice_room = Math.Round(TotalPrice_row, 2);
                                                    RoomsType roomtype = new RoomsType();
                                                    CancelPenaltiesType RoomcancelPenalties = new CancelPenaltiesType();
                                                    // Policies belong to the SubHotelData, not the row;
                                                    // each policy yields a CommonCancelPolicy in
                                                    // CanDetails and a penalty in lstCancels. CanDetails
                                                    // is kept per hotel, so it gathers entries from
                                                    // every winning row of every rate plan.
                                                    var cancelpolicies = innerNode.SelectNodes("CancellationDetails/FULL_CANCELLATION_DETAILS");
                                                    if (cancelpolicies != null && cancelpolicies.Count > 0)
                                                    {
                                                        var lstCancels = new List<CancelPenaltyType>();
                                                        int i = 0;
                                                        foreach (XmlNode cancelnode in cancelpolicies)
                                                        {
                                                            CommonCancelPolicy cnl = new CommonCancelPolicy();

                                                            roomtype.AdditionalDetails += (string.IsNullOrEmpty(roomtype.AdditionalDetails) ? "" : "<br/>") + cancelnode.SelectSingleNode("DETAILS/FULL_CANCELLATION_POLICY").InnerText;

                                                            CancelPenaltyType cancelPenalty = new CancelPenaltyType();
                                                            cancelPenalty.AmountPercent = new AmountPercentType();
                                                            // Policy text containing 100 is treated as a charge
                                                            // in nights: the night count is the first two
                                                            // characters after the first hyphen, so text whose
                                                            // second hyphen-part starts with 02 gives two
                                                            // nights. The recorded amount is then the whole
                                                            // converted room price.
                                                            if (cancelnode.SelectSingleNode("DETAILS/FULL_CANCELLATION_POLICY").InnerText.Contains("100"))
                                                            {
                                                                cancelPenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.Nights;
                                                                cancelPenalty.AmountPercent.NmbrOfNights = Convert.ToInt16(cancelnode.SelectSingleNode("DETAILS/FULL_CANCELLATION_POLICY").InnerText.Split('-')[1].Remove(2).Trim());
                                                                cnl.Amount = Math.Round((TotalPrice_room * ConversionRate), 2);
                                                            }
                                                            else
                                                            {
                                                                cancelPenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.FixedAmount;
                                                                // Other text is a percentage of some nights: price
                                                                // per night times the night count after the first
                                                                // hyphen, times the percentage in the third
                                                                // x-separated part. A 300.00 room over 3 nights with
                                                                // a night count of 1 and 50% gives 100.00 × 0.5 =
                                                                // 50.00. A zero-night stay makes the division throw.
                                                                decimal NightsPrice = TotalPrice_room / Convert.ToDecimal(_searchRequest.Request.StayDateRange.End.Subtract(_searchRequest.Request.StayDateRange.Start).Days) * Convert.ToDecimal(cancelnode.SelectSingleNode("DETAILS/FULL_CANCELLATION_POLICY").InnerText.Split('-')[1].Remove(2));
                                                                cancelPenalty.AmountPercent.Amount = Math.Round((NightsPrice * Convert.ToDecimal(cancelnode.SelectSingleNode("DETAILS/FULL_CANCELLATION_POLICY").InnerText.Split('x')[2].Replace("%", "")) / 100), 2);

                                                                cnl.Amount = Math.Round((NightsPrice * Convert.ToDecimal(cancelnode.SelectSingleNode("DETAILS/FULL_CANCELLATION_POLICY").InnerText.Split('x')[2].Replace("%", "")) / 100), 2);
                                                            }
                                                            // The penalty ends at check-in minus the agent's
                                                            // prepayment deadline, and never before today.
                                                            cnl.End = _searchRequest.Request.StayDateRange.Start.AddDays(-_searchRequest.Agent.PrePaymentDeadline) < DateTime.Now ? DateTime.Now.Date : _searchRequest.Request.StayDateRange.Start.AddDays(-_searchRequest.Agent.PrePaymentDeadline);
                                                            // It starts at EFFECTIVE_FROM minus
                                                            // NO_OF_DAYS_BEFORE_ARRIVAL minus the prepayment
                                                            // deadline, clamped to today: EFFECTIVE_FROM on the
                                                            // 10th, 3 days and a 2-day deadline give the 5th,
                                                            // unless that day has already passed.
                                                            cnl.Start = Convert.ToDateTime(cancelnode.SelectSingleNode("DETAILS/@EFFECTIVE_FROM").InnerText).AddDays(-Convert.ToInt32(cancelnode.SelectSingleNode("DETAILS/@NO_OF_DAYS_BEFORE_ARRIVAL").InnerText)).AddDays(-_searchRequest.Agent.PrePaymentDeadline) < DateTime.Now ? DateTime.Now.Date : Convert.ToDateTime(cancelnode.SelectSingleNode("DETAILS/@EFFECTIVE_FROM").InnerText).AddDays(-Convert.ToInt32(cancelnode.SelectSingleNode("DETAILS/@NO_OF_DAYS_BEFORE_ARRIVAL").InnerText)).AddDays(-_searchRequest.Agent.PrePaymentDeadline);
                                                            cnl.Room = i.ToString();
                                                            CanDetails.Add(cnl);
                                                            DateTime LastCancellationDate = Convert.ToDateTime(cancelnode.SelectSingleNode("DETAILS/MESSAGE/@LAST_DATE_BY_WHICH_TO_CANCEL").InnerText), checkIn = _searchRequest.Request.StayDateRange.Start;
                                                            // getCancelPolicyDeadLine receives the supplier's
                                                            // last cancel date and the later of that date and
                                                            // check-in, and adds the resulting penalty to
                                                            // lstCancels.
                                                            CancelPolicy.getCancelPolicyDeadLine(ref cancelPenalty, this._searchRequest.Agent, LastCancellationDate, checkIn < LastCancellationDate ? LastCancellationDate : checkIn, traceid, "Travco", ref lstCancels);
                                                        }
                                                        RoomcancelPenalties.CancelPenalties = lstCancels.ToArray();

                                                    }
                                                    else//If no canc Policie then add Default Cancel Policy
                                                    {
                                                        // Without supplier policies the full converted price
                                                        // applies from now until the deadline-adjusted
                                                        // check-in, and getDefaultCancelPolicy fills the
                                                        // penalties against the check-out date.
                                                        CommonCancelPolicy cnl = new CommonCancelPolicy();
                                                        cnl.Amount = Math.Round((TotalPrice_room * ConversionRate), 2);
                                                        cnl.End = _searchRequest.Request.StayDateRange.Start.AddDays(-_searchRequest.Agent.PrePaymentDeadline) < DateTime.Now ? DateTime.Now.Date : _searchRequest.Request.StayDateRange.Start.AddDays(-_searchRequest.Agent.PrePaymentDeadline);
                                                        cnl.Start = DateTime.Now;
                                                        cnl.Room = "0";
                                                        CanDetails.Add(cnl);
                                                        CancelPolicy.getDefaultCancelPolicy(ref RoomcancelPenalties, _searchRequest.Request.StayDateRange.End);
                                                    }
                                                    if (roomtype.CancelPolicies != null && roomtype.CancelPolicies.CancelPenalties.Length > 0)
                                                        roomtype.CancelPolicies.CancelPenalties.Concat(RoomcancelPenalties.CancelPenalties.ToArray());
                                                    else
                                                        roomtype.CancelPolicies = RoomcancelPenalties;
                                                    // This per-row summary is replaced further down once
                                                    // the hotel is priced.
                                                    hotelStay.BasicPropertyInfo.CnxPolicy = CancelPolicy.getCnxPolicy(roomtype.CancelPolicies.CancelPenalties);
                                                }
                                            }
                                            // The cheapest row of this room is added to the rate
                                            // plan's total.
                                            TotalPrice_multirooms += TotalPrice_room;
                                        }
                                        else
                                        {
                                            // A room with no fitting row marks the rate plan
                                            // unusable; the flag then ends the rate-plan loop and
                                            // skips the whole hotel, so one plan lacking a room
                                            // size removes the hotel even if other plans had it.
                                            roomNotFound = true;
                                            break;
                                        }

                                    }
                                    if (roomNotFound)
                                        break;

                                    // A cheaper rate plan replaces the best total only if its
                                    // board passes the meal filter; the board comes from
                                    // RatePlanCode through GetMeal and GetMappedBoardBasis, or
                                    // Room Only when there is no code.
                                    if (TotalPrice == 0 || TotalPrice > TotalPrice_multirooms)
                                    {
                                        meal = MapHotelBoardBasis.GetMappedBoardBasis(innerNode.SelectSingleNode("RatePlanDetails/@RatePlanCode") != null ? GetMeal(innerNode.SelectSingleNode("RatePlanDetails/@RatePlanCode").InnerText.Trim()) : "Room Only");

                                        if (string.IsNullOrEmpty(_searchRequest.Request.MealType))
                                        {
                                            TotalPrice = Math.Round(TotalPrice_multirooms, 2);
                                            pricedMeal = meal;
                                        }
                                        else
                                        {
                                            // The filter is upper-cased and split on commas, and
                                            // the mapped board must equal one entry exactly.
                                            if (_searchRequest.Request.MealType.ToUpper().Split(',').Contains(meal))
                                            {
                                                TotalPrice = Math.Round(TotalPrice_multirooms, 2);
                                                pricedMeal = meal;
                                            }
                                        }
                                    }
                                }
                            }
                            if (roomNotFound)
                                continue;
                            // A second pass lists every board the meal filter allows, whether or
                            // not its plan was cheapest, into the hotel's Meals and, for master
                            // boards only, the response's meal filter.
                            foreach (XmlNode innerNode in hotel.SelectNodes("SubHotelData"))
                            {
                                meal = MapHotelBoardBasis.GetMappedBoardBasis(innerNode.SelectSingleNode("RatePlanDetails/@RatePlanCode") != null ? GetMeal(innerNode.SelectSingleNode("RatePlanDetails/@RatePlanCode").InnerText.Trim()) : "Room Only");

                                if (string.IsNullOrEmpty(_searchRequest.Request.MealType) || _searchRequest.Request.MealType.ToUpper().Split(',').Contains(meal))
                                {
                                    if ((response.Filter.Meals == null || !response.Filter.Meals.Contains(meal)) && MapHotelBoardBasis.IsMasterBoardBasis(meal))
                                        response.Filter.Meals += (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + meal;
                                    if (hotelStay.BasicPropertyInfo.Meals == null || !hotelStay.BasicPropertyInfo.Meals.Contains(meal))
                                        hotelStay.BasicPropertyInfo.Meals += (!string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.Meals) ? "," : "") + meal;
                                }
                            }

                            // Hotels with no priced plan that passes the filter are dropped;
                            // ParseCount counts only those added.
                            if (TotalPrice > 0)
                            {
                                // Totals are kept in supplier currency until here and converted
                                // once, rounded to two places.
                                hotelStay.TotalAmount = Math.Round((TotalPrice * ConversionRate), 2);

                                // BedType carries the board of the priced plan, comma-appended if
                                // not yet present.
                                if (hotelStay.BasicPropertyInfo.BedType == null || !hotelStay.BasicPropertyInfo.BedType.Contains(pricedMeal))
                                    hotelStay.BasicPropertyInfo.BedType += (!string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.BedType) ? "," : "") + pricedMeal;

                                ++ParseCount;

                                // Any collected entry that has already started and has a non-zero
                                // amount marks the hotel Non Refundable. Otherwise the text uses
                                // the first start in CanDetails order plus the prepayment
                                // deadline: a start on the 5th with a 2-day deadline shows the 7th
                                // as dd/MM/yyyy.
                                List<CommonCancelPolicy> lstdates = CanDetails.Where(o => o.Start.Date <= DateTime.Now.Date && o.Amount != 0).ToList();
                                if (lstdates.Count() > 0)
                                {
                                    hotelStay.BasicPropertyInfo.CnxPolicy = "Non Refundable";
                                }
                                else
                                {
                                    List<DateTime> dates = CanDetails.Select(o => o.Start).Distinct().ToList();
                                    hotelStay.BasicPropertyInfo.CnxPolicy = "Free CXL until " + dates[0].AddDays((_searchRequest.Agent.PrePaymentDeadline)).ToString("dd/MM/yyyy");
                                }
                                response.HotelStays.Add(hotelStay);
                            }
                        }
                    }
                }
                else
                {
                    // Reached when the conversion table has no entry for the supplier currency or
                    // the reply carries no currency at all.
                    Audit.Add(traceid, EventType.HotelSearch.ToString(), "Currency Not Found", string.Empty, "Travco", false, "", "", 0, 0);
                }
            }
            catch (Exception exp)
            {
                // Errors from malformed replies, missing attributes or unexpected policy text end
                // parsing for the remaining hotels; stays already added to response are kept.
                Audit.Add(traceid, EventType.HotelSearch.ToString(), exp.Message, exp.ToString(), "Travco", false, "", "", 0, 0);
            }
        }
        #endregion

        #region SS Room Price
        /// <summary>
        /// Returns the serialized room list for one hotel. It prefers the search reply stored for
        /// this trace id and calls the supplier only when FetchHotelXml returns an empty string;
        /// the parsed result is stored so CheckRatesRS can later update its prices. An empty string
        /// comes back when credentials are missing or parsing fails.
        /// </summary>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            string RoomResponse = string.Empty;
            if (getCredentials(pSearchRequest.AgentSupplierMapping))
            {
                string RequestData = string.Empty;
                string ResponseData = string.Empty;
                _searchRequest = pSearchRequest;
                traceid = _searchRequest.TraceId;
                try
                {
                    ResponseData = Audit.FetchHotelXml("Travco/Search/RS_" + traceid);
                    // The request is built only when no stored reply exists, and the condition
                    // below short-circuits, so GetSupplierRS runs only in that case.
                    if (ResponseData == string.Empty)
                        RequestData = GetSearchRQ();
                }
                catch (Exception exp)
                {
                    Audit.Add(traceid, EventType.HotelRoom.ToString(), "error while generating search request: Exception- " + exp.Message, exp.ToString(), "Travco", false, "", "", 0, 0);
                }
                if (ResponseData != string.Empty || GetSupplierRS(RequestData, ref ResponseData))
                {
                    try
                    {
                        // A non-empty request means a fresh reply; it is wrapped in HotelResults
                        // to match the root that GetRoomRS selects from, as the stored copy
                        // already is.
                        if (!string.IsNullOrEmpty(RequestData))
                        {
                            ResponseData = "<HotelResults>" + ResponseData.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>", "") + "</HotelResults>";
                            Audit.SaveXml("Travco/Rooms/RS_" + traceid, "<HotelResults>" + ResponseData + "</HotelResults>", "");
                        }
                        RoomResponse = GetRoomRS(ResponseData, HotelId);
                        // Stored under the parsed-rooms key that CheckRatesRS reads and rewrites.
                        Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.Travco.ToString(), RoomResponse, "");
                    }
                    catch (Exception exp)
                    {
                        Audit.Add(traceid, EventType.HotelRoom.ToString(), "exception while parsing response: Exception- " + exp.Message, exp.ToString(), "Travco", false, MaskCredentials(RequestData), "", 0, 0);
                    }
                }
                else
                    Audit.Add(traceid, EventType.HotelRoom.ToString(), "exception while supplier interation", string.Empty, "Travco", false, MaskCredentials(RequestData), ResponseData, 0, 0);
            }
            else
                Audit.Add(traceid, EventType.HotelRoom.ToString(), "Credentials Not Found", string.Empty, "Travco", false, "", "", 0, 0);
            return RoomResponse;
        }

        /// <summary>
        /// Builds a HotelRoomRS for one hotel. hotelId is split on pipes into static GT id,
        /// supplier hotel code and an optional meal filter; with fewer than two segments the index
        /// throws, the catch logs it and an empty string is returned.
        /// </summary>
        private string GetRoomRS(string pPriceRS, string hotelId)
        {
            string HotelResultsSerialize = string.Empty;
            try
            {

                var parts = hotelId.Split('|');
                string GTHotelId = parts[0];
                string hotelCode = parts[1];

                string meal = string.Empty;
                // The third segment, when present and not empty, limits the offers GetRoomTypes
                // keeps to those boards.
                if ((hotelId.Split('|').Count()) > 2)
                {
                    meal = !string.IsNullOrEmpty(hotelId.Split('|')[2]) ? hotelId.Split('|')[2] : "";
                }
                HotelRoomRS RoomRS = new HotelRoomRS();
                List<RoomsType> listRoomType = null;
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // The standalone declaration is removed before loading; the document root must be
                // HotelResults for the paths below to match.
                doc.LoadXml(pPriceRS.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>", ""));


                RoomRS.EchoToken = _searchRequest.EchoToken;
                RoomRS.TransactionIdentifier = traceid;
                RoomRS.TimeStamp = DateTime.Now;
                RoomRS.SourceId = (int)HotelSource.Travco;

                XmlNode node = doc.SelectSingleNode("HotelResults/RETURNDATA/DATA");

                BasicAmenity RoomAmenities = new BasicAmenity();
                string OtherAmenities = string.Empty;


                var subHotelNode = doc.SelectSingleNode("HotelResults/RETURNDATA/DATA/HOTEL_DATA/SubHotelData/@CURRENCY_CODE");
                string subHotelCurrency = subHotelNode?.InnerText;

                string normalizedCurrency = subHotelCurrency?.Replace("PDS", "GBP");


                var conversion = _searchRequest.CurrencyConversion
                    .Where(x => normalizedCurrency != null && x.FromCurrency.ToString() == normalizedCurrency)
                    .FirstOrDefault();


                // As in GetSearchRS, the conversion table must list the supplier currency, with
                // PDS read as GBP, or a serialized Currency Not Found error is returned.
                if (conversion != null)
                {
                    if (node != null)
                    {
                        XmlNodeList hotels = doc.SelectNodes("//RETURNDATA/DATA/HOTEL_DATA");

                        foreach (XmlNode hotel in hotels)
                        {
                            // Only the hotel with the requested code is built; if none matches,
                            // the result stays an empty string.
                            if (hotel.Attributes["HOTEL_CODE"].InnerText == hotelCode)
                            {
                                // The rate comes from the first SubHotelData of the whole reply,
                                // not of this hotel.
                                if (doc.SelectSingleNode("HotelResults/RETURNDATA/DATA/HOTEL_DATA/SubHotelData/@CURRENCY_CODE").InnerText.Replace("PDS", "GBP").Trim() != _searchRequest.GeneralInfo.RequestedCurrency.ToUpper()) ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == doc.SelectSingleNode("HotelResults/RETURNDATA/DATA/HOTEL_DATA/SubHotelData/@CURRENCY_CODE").InnerText.Replace("PDS", "GBP").Trim()).FirstOrDefault().CurrentConversionFactor;
                                if (hotel.InnerText != null && hotel.Attributes["HOTEL_CODE"] != null)
                                    RoomRS.HotelCode = hotel.Attributes["HOTEL_CODE"].InnerText;

                                #region hoteldescription
                                // Static data for this hotel replaces whatever DataSet the request
                                // held, such as the city-wide one GetSearchRS caches, then fills
                                // RoomRS and the amenity values passed on to every offer.
                                HotelStaticData obj = new HotelStaticData();
                                obj.GTHotelId = GTHotelId;
                                _searchRequest.dsHotelData = obj.GetHotelDetailByGTHotelId();
                                if (_searchRequest.dsHotelData != null)
                                    HotelProperty.GetHotelData(ref RoomRS, _searchRequest.dsHotelData, ref RoomAmenities, ref OtherAmenities);

                                node = hotel.SelectSingleNode("HOTEL_NAME");
                                // Reply values fill name and description only where static data
                                // left them empty.
                                if (node != null && string.IsNullOrEmpty(RoomRS.HotelName))
                                    RoomRS.HotelName = node.InnerText;

                                node = hotel.SelectSingleNode("HOTEL_ADDITIONAL_DATA/HotelDescription");
                                if (node != null && string.IsNullOrEmpty(RoomRS.HotelDescription))
                                    RoomRS.HotelDescription = node.InnerText;

                                node = hotel.SelectSingleNode("HOTEL_ADDITIONAL_DATA/HOTEL_PICTURE");
                                // The one picture URL in the reply is returned as a single image.
                                if (node != null)
                                {
                                    RoomRS.Images = new Image[1];
                                    RoomRS.Images[0] = new Image();
                                    RoomRS.Images[0].Url = node.InnerText;
                                }
                                #endregion
                                // City data comes from the request's city, not from the reply.
                                HotelProperty.GetCityInfo(ref RoomRS, _searchRequest.Request.HotelCity);
                                RoomRS.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                                RoomRS.CountryCode = _searchRequest.Request.HotelCity.CountryCode;

                                RoomRS.RoomTypes = null;
                                listRoomType = new List<RoomsType>();
                                // GetRoomTypes adds one RoomsType per room-row combination to
                                // listRoomType.
                                GetRoomTypes(hotel, ref listRoomType, ref RoomAmenities, ref OtherAmenities, _searchRequest.Request.Rooms, meal, RoomRS.SourceId);
                                RoomRS.RoomTypes = listRoomType.ToArray();

                                HotelResultsSerialize = Core.Common.Serialize(RoomRS);

                            }
                        }
                    }
                    else
                    {
                        // No DATA element under HotelResults/RETURNDATA gives a serialized No
                        // Record Found error.
                        HotelResultsSerialize = Audit.SerializeError("No Record Found", traceid);
                    }
                }
                else
                {
                    HotelResultsSerialize = Audit.SerializeError("Currency Not Found", traceid);
                    Audit.Add(traceid, EventType.HotelRoom.ToString(), "Currency Not Found", string.Empty, "Travco", false, "", "", 0, 0);
                }




            }
            catch (Exception exp)
            {
                // An exception leaves whatever was serialized before the failure, usually the
                // empty string.
                Audit.Add(traceid, EventType.HotelRoom.ToString(), exp.Message, exp.ToString(), "Travco", false, "", "", 0, 0);
            }
            return HotelResultsSerialize;
        }

        /// <summary>
        /// GetRoomTypes
        /// </summary>
        /// <param name="hotel"></param>
        /// <param name="listRoomType"></param>
        private void GetRoomTypes(XmlNode hotel, ref List<RoomsType> listRoomType, ref BasicAmenity RoomAmenities, ref string OtherAmenities, RoomStayCandidatesType[] Rooms, string meal, int SourceId)
        {
            // Enumerates offers for a hotel: for each SubHotelData, every ROOM_DATA row fitting
            // room 1 is combined with every fitting row for rooms 2, 3 and 4, and each combination
            // becomes one RoomsType. Two rows for room 1 and three for room 2 give six offers per
            // rate plan. Rooms after the fourth are not priced. Any exception ends enumeration and
            // keeps the offers already added.
            try
            {
                List<string> roomnames = new List<string>();
                List<string> list_boards = new List<string>();
                RoomsType roomtype = new RoomsType();
                // Room 1's adult places and extra beds use the same rule as GetSearchRQ;
                // GetRoomRows applies it to the other rooms.
                GuestCountType Childs = Rooms[0].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault();

                int AdultAsChildInRoom = Convert.ToInt16(Rooms[0].GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault().Count);
                int childExtraBedInRoom = 0;
                if (Childs != null)
                {
                    for (int count = 0; count < Childs.Age.Split(',').Count(); count++)
                    {
                        if (Convert.ToInt32(Childs.Age.Split(',')[count]) > 11)
                        {
                            AdultAsChildInRoom++;
                        }
                        else
                        {
                            if (AdultAsChildInRoom == 2)
                                childExtraBedInRoom++;

                        }

                    }

                }
                foreach (XmlNode subHotel in hotel.SelectNodes("SubHotelData"))
                {
                    foreach (XmlNode room1Row in subHotel.SelectNodes("ROOM_DATA[@ROOM_PAX='" + AdultAsChildInRoom.ToString() + "' " + (childExtraBedInRoom > 0 ? " and @NO_OF_EXTRA_BEDS='" + childExtraBedInRoom.ToString() + "'" : "") + "]"))
                    {
                        int room2Adults = 0;
                        // Rooms 2 to 4 are zero-based indexes 1 to 3 in GetRoomRows. When a later
                        // room exists but has no fitting rows, its loop runs zero times and this
                        // room-1 row yields no offer.
                        XmlNodeList room2Rows = GetRoomRows(Rooms, subHotel, 1, ref room2Adults);
                        // When GetRoomRows returns null (no such room), the loop still runs once
                        // with index 0, so single-room requests yield offers. Item is not called
                        // on a null list because of the room-count checks below.
                        for (int room2 = 0; room2 <= (room2Rows == null ? 0 : room2Rows.Count - 1); room2++)
                        {
                            int room3Adults = 0;
                            XmlNodeList room3Rows = GetRoomRows(Rooms, subHotel, 2, ref room3Adults);
                            for (int room3 = 0; room3 <= (room3Rows == null ? 0 : room3Rows.Count - 1); room3++)
                            {
                                int room4Adults = 0;
                                XmlNodeList room4Rows = GetRoomRows(Rooms, subHotel, 3, ref room4Adults);
                                for (int room4 = 0; room4 <= (room4Rows == null ? 0 : room4Rows.Count - 1); room4++)
                                {
                                    // Each combination starts from a fresh RoomsType, since
                                    // GetRoomType appends to its fields.
                                    roomtype = new RoomsType();

                                    roomtype.Status = "CheckRates";
                                    roomnames = new List<string>();
                                    list_boards = new List<string>();
                                    // Rooms are appended in request order, so the n-th caret
                                    // segment of RoomTypeCode, RoomType and BoardBasis belongs to
                                    // the n-th requested room; GetBookingRQ relies on that order.
                                    GetRoomType(ref roomtype, subHotel, room1Row, AdultAsChildInRoom, subHotel.Attributes["CURRENCY_CODE"].InnerText);
                                    // for 2 Rooms
                                    if (Rooms.Count() > 1)
                                    {
                                        GetRoomType(ref roomtype, subHotel, room2Rows.Item(room2), room2Adults, subHotel.Attributes["CURRENCY_CODE"].InnerText);
                                        // for 3 Rooms
                                        if (Rooms.Count() > 2)
                                        {
                                            GetRoomType(ref roomtype, subHotel, room3Rows.Item(room3), room3Adults, subHotel.Attributes["CURRENCY_CODE"].InnerText);
                                        }
                                        // for 4 Rooms
                                        if (Rooms.Count() > 3)
                                        {
                                            GetRoomType(ref roomtype, subHotel, room4Rows.Item(room4), room4Adults, subHotel.Attributes["CURRENCY_CODE"].InnerText);
                                        }
                                    }

                                    if (Rooms.Count() >= 1)
                                    {
                                        // The caret-joined names and comma-joined boards are split
                                        // into lists; list_boards keeps the raw board names the
                                        // meal filter uses below.
                                        roomnames = roomtype.RoomType.Split('^').ToList();

                                        list_boards = roomtype.BoardBasis.Split(',').ToList();
                                        // FilterMealType is set only when every room's board
                                        // contains the first room's board text.
                                        if (list_boards.All(x => x.Contains(roomtype.BoardBasis.Split(',')[0])))
                                            roomtype.FilterMealType = MapHotelBoardBasis.GetMappedBoardBasis(roomtype.BoardBasis.Split(',')[0].ToUpper());
                                        roomtype.RoomType = HotelRoomsInfo.GetHotelRoomInfo(roomnames);
                                        roomtype.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(list_boards);
                                    }

                                    roomtype.TotalPrice = Math.Round(roomtype.TotalPrice, 2);

                                    #region canpolicy
                                    // Cancellation is worked out per offer from the rate plan's
                                    // policies, using the same text rules as GetSearchRS but with
                                    // the offer's total and without clamping start or end to
                                    // today.
                                    CancelPenaltiesType RoomcancelPenalties = new CancelPenaltiesType();
                                    var cancelpolicies = subHotel.SelectNodes("CancellationDetails/FULL_CANCELLATION_DETAILS");
                                    List<CommonCancelPolicy> CanDetails = new List<CommonCancelPolicy>();
                                    if (cancelpolicies != null && cancelpolicies.Count > 0)
                                    {
                                        var lstCancels = new List<CancelPenaltyType>();
                                        int i = 0;
                                        foreach (XmlNode cancelnode in cancelpolicies)
                                        {
                                            CommonCancelPolicy cnl = new CommonCancelPolicy();
                                            // Each distinct policy text is added once to
                                            // AdditionalDetails, separated by <br/>.
                                            if (roomtype.AdditionalDetails == null || !(roomtype.AdditionalDetails.Contains(cancelnode.SelectSingleNode("DETAILS/FULL_CANCELLATION_POLICY").InnerText)))
                                                roomtype.AdditionalDetails += (string.IsNullOrEmpty(roomtype.AdditionalDetails) ? "" : "<br/>") + cancelnode.SelectSingleNode("DETAILS/FULL_CANCELLATION_POLICY").InnerText;

                                            CancelPenaltyType cancelPenalty = new CancelPenaltyType();
                                            cancelPenalty.AmountPercent = new AmountPercentType();
                                            if (cancelnode.SelectSingleNode("DETAILS/FULL_CANCELLATION_POLICY").InnerText.Contains("100"))
                                            {
                                                cancelPenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.Nights;
                                                cancelPenalty.AmountPercent.NmbrOfNights = Convert.ToInt16(cancelnode.SelectSingleNode("DETAILS/FULL_CANCELLATION_POLICY").InnerText.Split('-')[1].Remove(2).Trim());
                                                cnl.Amount = Math.Round((roomtype.TotalPrice * ConversionRate), 2);
                                            }
                                            else
                                            {
                                                cancelPenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.FixedAmount;
                                                decimal NightsPrice = roomtype.TotalPrice / Convert.ToDecimal(_searchRequest.Request.StayDateRange.End.Subtract(_searchRequest.Request.StayDateRange.Start).Days) * Convert.ToDecimal(cancelnode.SelectSingleNode("DETAILS/FULL_CANCELLATION_POLICY").InnerText.Split('-')[1].Remove(2));
                                                cancelPenalty.AmountPercent.Amount = Math.Round((NightsPrice * Convert.ToDecimal(cancelnode.SelectSingleNode("DETAILS/FULL_CANCELLATION_POLICY").InnerText.Split('x')[2].Replace("%", "")) / 100), 2);

                                                cnl.Amount = Math.Round((NightsPrice * Convert.ToDecimal(cancelnode.SelectSingleNode("DETAILS/FULL_CANCELLATION_POLICY").InnerText.Split('x')[2].Replace("%", "")) / 100), 2);
                                            }
                                            // End is check-in minus the agent's prepayment
                                            // deadline; start is EFFECTIVE_FROM minus
                                            // NO_OF_DAYS_BEFORE_ARRIVAL minus the same deadline.
                                            cnl.End = _searchRequest.Request.StayDateRange.Start.AddDays(-_searchRequest.Agent.PrePaymentDeadline);
                                            cnl.Start = Convert.ToDateTime(cancelnode.SelectSingleNode("DETAILS/@EFFECTIVE_FROM").InnerText).AddDays(-Convert.ToInt32(cancelnode.SelectSingleNode("DETAILS/@NO_OF_DAYS_BEFORE_ARRIVAL").InnerText)).AddDays(-_searchRequest.Agent.PrePaymentDeadline);
                                            cnl.Room = i.ToString();
                                            CanDetails.Add(cnl);
                                            DateTime LastCancellationDate = Convert.ToDateTime(cancelnode.SelectSingleNode("DETAILS/MESSAGE/@LAST_DATE_BY_WHICH_TO_CANCEL").InnerText), checkIn = _searchRequest.Request.StayDateRange.Start;
                                            CancelPolicy.getCancelPolicyDeadLine(ref cancelPenalty, this._searchRequest.Agent, LastCancellationDate, checkIn < LastCancellationDate ? LastCancellationDate : checkIn, traceid, "Travco", ref lstCancels);
                                        }
                                        RoomcancelPenalties.CancelPenalties = lstCancels.ToArray();

                                    }
                                    else//If no canc Policie then add Default Cancel Policy
                                    {
                                        CommonCancelPolicy cnl = new CommonCancelPolicy();
                                        cnl.Amount = Math.Round((roomtype.TotalPrice * ConversionRate), 2);
                                        // With no supplier policy the full converted total applies
                                        // from now until check-in.
                                        cnl.End = _searchRequest.Request.StayDateRange.Start;
                                        cnl.Start = DateTime.Now;
                                        cnl.Room = "0";
                                        CanDetails.Add(cnl);
                                        CancelPolicy.getDefaultCancelPolicy(ref RoomcancelPenalties, _searchRequest.Request.StayDateRange.End);
                                    }
                                    if (roomtype.CancelPolicies != null && roomtype.CancelPolicies.CancelPenalties.Length > 0)
                                        roomtype.CancelPolicies.CancelPenalties.Concat(RoomcancelPenalties.CancelPenalties.ToArray());
                                    else
                                        roomtype.CancelPolicies = RoomcancelPenalties;


                                    roomtype.RoomAmenities = RoomAmenities;
                                    roomtype.OtherFacilities = OtherAmenities;
                                    #endregion

                                    // Entries that have already started and have a non-zero amount
                                    // make the offer count as non-refundable below.
                                    var locCanDetails = CanDetails.Where(o => o.Start.Date <= DateTime.Now.Date && o.Amount != 0).ToList();
                                    var defaultCanPoList = new List<CancelPenaltyType>();
                                    var cancelPolicyDateRange = new List<CommonCancelPolicy>();
                                    List<string> DateList = new List<string>();

                                    for (int i = 0; i < CanDetails.Count; i++)
                                    {
                                        string cancelPenaltyDate = CanDetails[i].Start.Date.ToString() + "_" + CanDetails[i].End.Date.ToString();
                                        DateList.Add(cancelPenaltyDate);
                                    }

                                    if (locCanDetails.Count == 0)
                                    {
                                        List<DateTime> dates = CanDetails.OrderBy(i => i.Start).Select(o => o.Start).Distinct().ToList();
                                        if (dates[0].Date > DateTime.Now.Date)
                                        {
                                            CancelPenaltyType firstDayPenalty = new CancelPenaltyType()
                                            {
                                                AmountPercent = new AmountPercentType()
                                                {
                                                    Amount = 0,
                                                    BasisType = AmountPercentTypeBasisType.FixedAmount
                                                },
                                                Start = DateTime.Now.Date,
                                                End = dates[0].Date.AddDays(-1)
                                            };
                                            defaultCanPoList.Add(firstDayPenalty);

                                        }
                                    }
                                    DateList = DateList.Distinct().ToList();
                                    for (int i = 0; i < DateList.Count; i++)
                                    {
                                        List<CommonCancelPolicy> lstcans = CanDetails.Where(o => o.Start.Date <= Convert.ToDateTime(DateList[i].Split('_')[0]).Date && o.End.Date >= Convert.ToDateTime(DateList[i].Split('_')[1]).Date).ToList();
                                        CancelPenaltyType canpoTemp = new CancelPenaltyType()
                                        {
                                            AmountPercent = new AmountPercentType()
                                            {
                                                Amount = lstcans.Sum(o => o.Amount),
                                                BasisType = AmountPercentTypeBasisType.FixedAmount
                                            },
                                            Start = Convert.ToDateTime(DateList[i].Split('_')[0]).Date,
                                            End = Convert.ToDateTime(DateList[i].Split('_')[1]).Date
                                        };
                                        defaultCanPoList.Add(canpoTemp);
                                    }
                                    defaultCanPoList = defaultCanPoList.OrderBy(o => o.Start).Distinct().ToList();

                                    for (int i = 0; i < defaultCanPoList.Count; i++)
                                    {
                                        if (locCanDetails.Count > 0 && defaultCanPoList.Count == 1)
                                        {
                                            CancelPenaltyType cpTemp = new CancelPenaltyType()
                                            {
                                                AmountPercent = new AmountPercentType()
                                                {
                                                    Amount = defaultCanPoList[0].AmountPercent.Amount,
                                                    BasisType = AmountPercentTypeBasisType.FixedAmount
                                                },
                                                Start = DateTime.Now.Date,
                                                End = Convert.ToDateTime(DateList[i].Split('_')[1]).Date
                                            };
                                            defaultCanPoList.Clear();
                                            defaultCanPoList.Add(cpTemp);
                                        }
                                    }

                                    DateTime result = default(DateTime);
                                    // Non-refundable offers get today as the encoded date.
                                    // Otherwise the encoded date is the first collected start plus
                                    // the prepayment deadline, while the displayed text shows the
                                    // start itself: a start on the 5th with a 2-day deadline
                                    // encodes the 7th and shows the 5th.
                                    if (locCanDetails.Count() > 0) //If Cancellation Policy has Non refundable
                                    {
                                        roomtype.CnxPolicy = "Non Refundable";
                                        result = DateTime.Now.Date;
                                    }
                                    else
                                    {
                                        List<DateTime> dates = CanDetails.Select(o => o.Start).Distinct().ToList();
                                        result = dates[0].AddDays(_searchRequest.Agent.PrePaymentDeadline).Date;
                                        roomtype.CnxPolicy = "Free CXL until " + dates[0].ToString("dd/MM/yyyy");
                                    }

                                    // The code gains the source id and an encoded
                                    // total|currency|date string built by EncodeInfo from the
                                    // unconverted total, so a one-room code reads
                                    // CCHARGES|PRICE|ROOM|HOTEL|PAX|BEDS|source|encoded.
                                    // CheckRatesRS decodes the last pipe segment and compares its
                                    // first field with the re-checked supplier total.
                                    string selectedData = "|" + EncodeInfo(Convert.ToString(roomtype.TotalPrice), subHotel.Attributes["CURRENCY_CODE"].InnerText.Replace("PDS", "GBP"), result) + "";
                                    roomtype.RoomTypeCode = roomtype.RoomTypeCode + "|" + SourceId + "" + selectedData + "";
                                    // Conversion happens after encoding, so the encoded total
                                    // stays in supplier currency and only the displayed price is
                                    // converted.
                                    roomtype.TotalPrice = Math.Round((roomtype.TotalPrice) * ConversionRate, 2);

                                    CancelPenaltiesType Cancelpenalties = new CancelPenaltiesType();

                                    if (defaultCanPoList != null && defaultCanPoList.Count() > 0)
                                    {
                                        defaultCanPoList = defaultCanPoList.Where(o => o.AmountPercent.Amount != 0).ToList();
                                        Cancelpenalties.CancelPenalties = defaultCanPoList.ToArray();
                                    }
                                    else
                                        CancelPolicy.getDefaultCancelPolicy(ref Cancelpenalties, _searchRequest.Request.StayDateRange.End);

                                    // Every collected penalty is set to the offer's full converted
                                    // price as a fixed amount.
                                    RoomcancelPenalties.CancelPenalties.Where(x => x.AmountPercent != null).ToList().ForEach(x =>
                                    {
                                        x.AmountPercent.Amount = roomtype.TotalPrice;
                                        x.AmountPercent.Percent = 0;
                                        x.AmountPercent.BasisType = AmountPercentTypeBasisType.FixedAmount;
                                    });

                                    // Only the earliest-starting of those penalties is kept as the
                                    // offer's cancellation policy.
                                    Cancelpenalties.CancelPenalties = RoomcancelPenalties.CancelPenalties.OrderBy(x => x.Start).Take(1).ToArray();

                                    if (roomtype.CancelPolicies != null && roomtype.CancelPolicies.CancelPenalties.Length > 0)
                                        roomtype.CancelPolicies.CancelPenalties = Cancelpenalties.CancelPenalties.ToArray();
                                    else
                                        roomtype.CancelPolicies = Cancelpenalties;

                                    // With a meal filter the offer is kept only if every room's
                                    // raw board maps to a listed meal; with two rooms where only
                                    // one board matches, the counts differ and the offer is
                                    // dropped.
                                    if (!string.IsNullOrEmpty(meal))
                                    {
                                        var filteredboards = list_boards.Where(o => meal.ToUpper().Split(',').Contains(MapHotelBoardBasis.GetMappedBoardBasis(o.ToUpper()))).ToList();
                                        if (Rooms.Count() == filteredboards.Count())
                                            listRoomType.Add(roomtype);
                                    }
                                    else
                                    {
                                        listRoomType.Add(roomtype);
                                    }


                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex) { Audit.Add(traceid, EventType.HotelRoom.ToString(), ex.Message, ex.ToString(), "Travco", false, "", "", 0, 0); }
        }

        /// <summary>
        /// Appends one room row to a combined offer: its name, the plan's description once, its
        /// board, its code segment and its price. The code segment is
        /// CCHARGES_CODE|PRICE_CODE|ROOM_CODE|HOTEL_CODE|ROOM_PAX|NO_OF_EXTRA_BEDS (0 when absent),
        /// the positions CheckRatesRQ, CheckRatesRS and GetBookingRQ read.
        /// </summary>
        private void GetRoomType(ref RoomsType roomtype, XmlNode subHotel, XmlNode roomRow, int Adults, string Currency)
        {
            // Names are trimmed and joined by ^, one per room in order.
            roomtype.RoomType += (string.IsNullOrEmpty(roomtype.RoomType) ? "" : "^") + roomRow.SelectSingleNode("ROOM_NAME").InnerText.Trim();


            string fullCanPolicy;
            if ((subHotel.SelectSingleNode("RatePlanDetails/RatePlanDescription") != null && subHotel.SelectSingleNode("RatePlanDetails/RatePlanDescription").InnerText != ""))
            {
                fullCanPolicy = subHotel.SelectSingleNode("RatePlanDetails/RatePlanDescription").InnerText;
                if (string.IsNullOrEmpty(roomtype.AdditionalDetails) || !roomtype.AdditionalDetails.Contains(fullCanPolicy))
                    roomtype.AdditionalDetails += (string.IsNullOrEmpty(roomtype.AdditionalDetails) ? "" : "<br/>") + fullCanPolicy;
            }
            // Each room's board comes from GetMeal applied to the plan's RatePlanCode and is
            // joined to the others by commas.
            roomtype.BoardBasis += (string.IsNullOrEmpty(roomtype.BoardBasis) ? "" : ",") + GetMeal(subHotel.SelectSingleNode("RatePlanDetails/@RatePlanCode") != null ? subHotel.SelectSingleNode("RatePlanDetails/@RatePlanCode").InnerText : "ROOM ONLY");

            roomtype.RoomTypeCode += (!string.IsNullOrEmpty(roomtype.RoomTypeCode) ? "^" : "") + roomRow.Attributes["CCHARGES_CODE"].InnerText + "|" + roomRow.Attributes["PRICE_CODE"].InnerText + "|" + roomRow.Attributes["ROOM_CODE"].InnerText + "|" + subHotel.Attributes["HOTEL_CODE"].InnerText + "|" + roomRow.Attributes["ROOM_PAX"].InnerText + "|" + (roomRow.Attributes["NO_OF_EXTRA_BEDS"] != null ? roomRow.Attributes["NO_OF_EXTRA_BEDS"].InnerText : "0");
            // Row price is ADULT_PRICE times the room's adult places plus TOTAL_CHILD_PRICE,
            // whereas GetSearchRS adds CHILD_PRICE; ADULT_PRICE 80.00, two places and
            // TOTAL_CHILD_PRICE 25.00 add 185.00.
            roomtype.TotalPrice += (Convert.ToDecimal(roomRow.Attributes["ADULT_PRICE"].InnerText) * Adults) + Convert.ToDecimal(roomRow.Attributes["TOTAL_CHILD_PRICE"] == null ? "0" : roomRow.Attributes["TOTAL_CHILD_PRICE"].InnerText);
        }

        #endregion

        #region CheckRates
        /// <summary>
        /// Re-checks the price of the chosen offer with an enquiry (type AE) request and returns a
        /// serialized CheckRatesRS; it also updates the stored room list that Price wrote. Build
        /// and parse errors are logged and give an empty string.
        /// </summary>
        public string CheckRates(CheckRatesRQ CheckRatesRequest)
        {
            string CheckRatesResponse = string.Empty;
            string HotelPreBookRes = string.Empty;


            traceid = CheckRatesRequest.TraceId;
            if (getCredentials(CheckRatesRequest.AgentSupplierMapping))
            {
                string RoomRequest = string.Empty;
                try
                {
                    RoomRequest = CheckRatesRQ(CheckRatesRequest);
                    // The request is stored with the password masked before it is sent.
                    Audit.SaveXml("Travco/Booking/CheckRates_RQ_" + traceid, MaskCredentials(RoomRequest));
                }
                catch (Exception exp)
                {
                    Audit.Add(traceid, EventType.PreBook.ToString(), "error while generating book request: Exception - " + exp.Message, exp.ToString(), "Travco", false, "", "", 0, 0);
                }
                if (GetSupplierRS(RoomRequest, ref HotelPreBookRes))
                {
                    try
                    {
                        Audit.SaveXml("Travco/Booking/CheckRates_RS_" + traceid, HotelPreBookRes, "");
                        // The stored-room update inside CheckRatesRS finds the offer only when
                        // Price ran earlier with the same trace id; otherwise it logs and the
                        // check still completes.
                        CheckRatesResponse = CheckRatesRS(HotelPreBookRes, CheckRatesRequest);
                        Audit.Add(traceid, EventType.PreBook.ToString(), "successfully done supplier prebooking", string.Empty, "Travco", true, MaskCredentials(RoomRequest), HotelPreBookRes, 0, 0);
                    }
                    catch (Exception exp)
                    {
                        Audit.Add(traceid, EventType.PreBook.ToString(), "exception while parsing prebooking response: Exception - " + exp.Message, exp.ToString(), "Travco", false, MaskCredentials(RoomRequest), "", 0, 0);
                    }
                }
                else
                {
                    Audit.Add(traceid, EventType.PreBook.ToString(), "exception while supplier booking interation", string.Empty, "Travco", false, MaskCredentials(RoomRequest), HotelPreBookRes, 0, 0);
                }
            }
            else
            {
                Audit.Add(traceid, EventType.PreBook.ToString(), "Credentials Not Found", string.Empty, "Travco", false, "", "", 0, 0);
            }


            return CheckRatesResponse;
        }

        /// <summary>
        /// One DATA element is sent per caret-separated room segment, numbered from 1. Fields are
        /// read by position, so the source id and encoded data that follow the last segment's sixth
        /// field do not affect them.
        /// </summary>
        private string CheckRatesRQ(CheckRatesRQ CheckRequest)
        {
            StringBuilder RoomRequest = new StringBuilder();
            RoomRequest.Append("<?xml version='1.0' encoding='UTF-8'?>");
            RoomRequest.Append("<BOOKING type='AE' lang='en-GB'  returnURLNeed='no' returnURL='http://' AGENTCODE='" + _userName + "' AGENTPASSWORD='" + _password + "' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:noNamespaceSchemaLocation='http://xmlv7.travco.co.uk/trlink/schema/AllocEnquiryV6Snd.xsd'>");
            RoomRequest.Append("<HEADER  NeedReductionAmount='YES' NeedHotelMessages='YES' NeedFreeNightDetails='YES' >");
            RoomRequest.Append("<INTERNAL_CODE1>DWEBCN</INTERNAL_CODE1>");
            RoomRequest.Append("<INTERNAL_CODE2>ENQUIRE</INTERNAL_CODE2>");
            RoomRequest.Append("<INTERNAL_CODE3>VB</INTERNAL_CODE3>");
            RoomRequest.Append("</HEADER>");

            int c = 1;
            for (int i = 0; i < CheckRequest.Accommodation.RoomTypeCode.Split('^').Length; i++)
            {
                // ADULTS and PAX_IN_ROOM both take the fifth field (ROOM_PAX); the sixth (extra
                // beds) is sent as CHILDREN only when it is not 0, and HOTEL_CODE takes the
                // fourth. SecurityElement.Escape turns XML special characters in these values into
                // entities. DURATION is the night count.
                RoomRequest.Append("<DATA ENQUIRY_NO='" + (c++) + "' ADULTS='" + SecurityElement.Escape(CheckRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[4]) + "'  " + (CheckRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[5] != "0" ? "CHILDREN='" + SecurityElement.Escape(CheckRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[5]) + "'" : "") + " DURATION='" + CheckRequest.StayDateRange.End.Subtract(CheckRequest.StayDateRange.Start).Days + "' DATE='" + CheckRequest.StayDateRange.Start.ToString("dd-MMM-yyyy") + "' HOTEL_CODE='" + SecurityElement.Escape(CheckRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[3]) + "' PAX_IN_ROOM='" + SecurityElement.Escape(CheckRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[4]) + "'/>");
            }
            RoomRequest.Append("</BOOKING>");
            return RoomRequest.ToString();
        }


        /// <summary>
        /// Parses the enquiry reply: sums the re-checked price of each requested room, collects
        /// rate plan descriptions, updates the stored room list, and serializes the result with
        /// Status Success, or with the exception message as Status when a lookup fails.
        /// </summary>
        private string CheckRatesRS(string PreBookingRS, CheckRatesRQ CheckRatesRequest)
        {
            string response = string.Empty;

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(PreBookingRS);
                CheckRatesRS PreBookResponse = new CheckRatesRS();
                XmlNode roomRes = doc.SelectSingleNode("RETURNDATA");
                PreBookResponse.TraceId = traceid;
                PreBookResponse.Status = "Fail";
                decimal TotalPrice = 0;
                try
                {
                    // The rate is taken from the first DATA element's PRICE_CURRENCY when it
                    // differs from the requested currency; a currency missing from the table makes
                    // FirstOrDefault return null and the access throws, which sets Status to the
                    // message.
                    if (doc.SelectSingleNode("RETURNDATA/DATA/@PRICE_CURRENCY").InnerText.Replace("PDS", "GBP") != CheckRatesRequest.GeneralInfo.RequestedCurrency.ToUpper()) ConversionRate = CheckRatesRequest.CurrencyConversion.Where(x => x.FromCurrency == doc.SelectSingleNode("RETURNDATA/DATA/@PRICE_CURRENCY").InnerText.Replace("PDS", "GBP").Trim()).FirstOrDefault().CurrentConversionFactor;
                    // Loops over the caret-separated room segments of the offer code.
                    for (int i = 0; i < CheckRatesRequest.Accommodation.RoomTypeCode.Split('^').Length; i++)
                    {
                        // Each room's DATA is found by CCHARGES_CODE equal to the segment's first
                        // field; no match leaves roomRes null and the next line throws.
                        roomRes = doc.SelectNodes("RETURNDATA/DATA").Cast<XmlNode>().Where(n => n.Attributes["CCHARGES_CODE"].InnerText == CheckRatesRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[0]).FirstOrDefault();

                        // Room price is TOTAL_ADULT_PRICE plus TOTAL_CHILD_PRICE when present, in
                        // supplier currency.
                        TotalPrice += Convert.ToDecimal(roomRes.Attributes["TOTAL_ADULT_PRICE"].InnerText) + Convert.ToDecimal(roomRes.Attributes["TOTAL_CHILD_PRICE"] != null ? roomRes.Attributes["TOTAL_CHILD_PRICE"].InnerText : "0");
                        // Descriptions are appended without a separator, each only once.
                        if ((PreBookResponse.ImportantInfo == null || !PreBookResponse.ImportantInfo.Contains(roomRes.SelectSingleNode("RatePlanDetails/RatePlanDescription").InnerText)))
                            PreBookResponse.ImportantInfo += roomRes.SelectSingleNode("RatePlanDetails/RatePlanDescription").InnerText;
                    }
                    try
                    {
                        // The room list stored by Price is read back, the offer found by its full
                        // RoomTypeCode, and its price replaced when the decoded first field of the
                        // encoded segment differs from the new total. A decoded 250.00 against a
                        // new total of 260.00 sets the offer to 260.00 × ConversionRate; equal
                        // totals leave it unchanged. Failures here are logged without failing the
                        // check.
                        var TravcoRoom = Audit.FetchHotelXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.Travco.ToString());
                        HotelRoomRS room_rs = Core.Common.Deserialize<HotelRoomRS>(TravcoRoom);
                        for (int i = 0; i < room_rs.RoomTypes.Count(); i++)
                        {
                            if (CheckRatesRequest.Accommodation.RoomTypeCode == room_rs.RoomTypes[i].RoomTypeCode)
                            {
                                if (TotalPrice != Convert.ToDecimal(HotelBookingEngine.EncryptDecryptData.Decode(CheckRatesRequest.Accommodation.RoomTypeCode.Split('|')[CheckRatesRequest.Accommodation.RoomTypeCode.Split('|').Length - 1]).Split('|')[0]))
                                {
                                    room_rs.RoomTypes[i].TotalPrice = Math.Round(TotalPrice * ConversionRate, 2);
                                }
                                break;
                            }
                        }
                        // The updated list is saved back under the same key with any utf-16
                        // declaration removed.
                        Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.Travco.ToString(), Core.Common.Serialize(room_rs).Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", ""));
                    }
                    catch (Exception exp)
                    {
                        Audit.Add(traceid, EventType.PreBook.ToString(), exp.Message, exp.ToString(), "Travco", false, "", "", 0, 0);
                    }
                    // The amount is converted to the requested currency and rounded; Success is
                    // set only after every room was found.
                    PreBookResponse.TotalAmount = Math.Round(TotalPrice * ConversionRate, 2).ToString();
                    PreBookResponse.Status = "Success";
                }
                catch (Exception exp)
                {
                    PreBookResponse.Status = exp.Message;
                    Audit.Add(traceid, EventType.PreBook.ToString(), exp.Message, exp.ToString(), "Travco", false, "", "", 0, 0);
                }
                // Serialization happens even after a failed lookup, so the caller gets Status set
                // to the error message.
                response = Core.Common.Serialize(PreBookResponse);
            }
            catch (Exception exp)
            {
                response = exp.Message;
                Audit.Add(traceid, EventType.PreBook.ToString(), exp.Message, exp.ToString(), "Travco", false, "", "", 0, 0);
            }
            return response;
        }
        #endregion

        #region HotelBooking
        /// <summary>
        /// Places the booking with a booking (type HB) request. The supplier is called only when
        /// the request was built and the IsBookingLive setting is 1; otherwise the failure is
        /// logged and an empty string returned. The reply, empty if nothing was sent, is always
        /// stored, and logs are copied to the booking file when IsSaveBookingLogs is 1.
        /// </summary>
        public string Book(HotelBookRQ BookRequest)
        {
            traceid = BookRequest.TraceId;
            bool status = false;
            string finalRes = string.Empty;

            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                string RequestData = string.Empty;
                string ResponseData = string.Empty;
                try
                {
                    RequestData = GetBookingRQ(BookRequest);
                    Audit.SaveXml("Travco/Booking/RQ_" + traceid, MaskCredentials(RequestData));
                }
                catch (Exception exp)
                {
                    Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), "Travco:- error while generating book request: Exception- " + exp.Message, "", "", false);
                }
                // The checks short-circuit left to right, so an empty request or a non-live
                // setting means no network call.
                if (RequestData != string.Empty && System.Configuration.ConfigurationManager.AppSettings["IsBookingLive"] == "1" && GetSupplierRS(RequestData, ref ResponseData))
                {
                    try
                    {
                        finalRes = GetBookingRS(ResponseData, BookRequest, ref status);
                        Audit.Add(traceid, EventType.HotelBook.ToString(), "successfull supplier interation", string.Empty, "DOTW", true, MaskCredentials(RequestData), ResponseData, 0, 0);
                        // The booking record keeps the masked request, the raw reply, the
                        // serialized request and the parsed result, with the status from
                        // GetBookingRS.
                        Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "Travco", BookRequest.Agent.UserName, status.ToString(), MaskCredentials(RequestData), ResponseData, Core.Common.Serialize(BookRequest), finalRes, "Travco");
                    }
                    catch (Exception exp)
                    {
                        Audit.Add(traceid, EventType.HotelBook.ToString(), "exception while parsing response: Exception- " + exp.Message, exp.ToString(), "Travco", false, MaskCredentials(RequestData), "", 0, 0);
                        Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), "exception while parsing booking response: Exception - " + exp.Message, exp.ToString() + " | Request:-" + MaskCredentials(RequestData), "Travco", false);
                    }
                }
                else
                {
                    Audit.Add(traceid, EventType.HotelBook.ToString(), "exception while supplier booking interation", string.Empty, "Travco", false, MaskCredentials(RequestData), ResponseData, 0, 0);
                    Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), "exception while supplier booking interation", "Request:-" + MaskCredentials(RequestData) + " Response:-" + ResponseData, "Travco", false);
                }
                Audit.SaveXml("Travco/Booking/RS_" + traceid, ResponseData);
                if (System.Configuration.ConfigurationManager.AppSettings["IsSaveBookingLogs"] == "1") Audit.CopyLogsByTraceId(traceid, BookRequest.FileBookingId, "Travco");
            }
            else
                Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), "Credentials Not Found", string.Empty, "Travco", false);
            return finalRes;
        }

        /// <summary>
        /// Builds the booking request. For each requested room the matching caret segment of
        /// RoomTypeCode supplies room code (third field), price code (second) and hotel code
        /// (fourth); adults and children come from the booking's guests, not from the code.
        /// </summary>
        private string GetBookingRQ(HotelBookRQ BookRequest)
        {
            StringBuilder RequestXml = new StringBuilder();
            RequestXml.Append("<?xml version='1.0' encoding='UTF-8'?>");
            RequestXml.Append("<BOOKING type='HB' lang='en-GB' returnURLNeed='no' returnURL='http://'");
            RequestXml.Append(" AGENTCODE ='" + _userName + "' AGENTPASSWORD='" + _password + "' ");
            RequestXml.Append("xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:noNamespaceSchemaLocation='http://xmlv7.travco.co.uk/trlink/schema/HBookingV6Snd.xsd'>");
            RequestXml.Append("<HEADER NeedHotelMessages='YES'>");
            RequestXml.Append("<INTERNAL_CODE1>DWEBCN</INTERNAL_CODE1>");
            RequestXml.Append("<INTERNAL_CODE2>" + String.Format("{0:ddMMyyyyHHmmss}", DateTime.Now) + "</INTERNAL_CODE2>");
            RequestXml.Append("<INTERNAL_CODE3></INTERNAL_CODE3>");
            RequestXml.Append("<INTERNAL_CODE4>" + DateTime.Now.ToString("dd-MMM-yyyy") + "</INTERNAL_CODE4>");
            RequestXml.Append("<INTERNAL_CODE5>DWEBRS</INTERNAL_CODE5>");
            RequestXml.Append("<INTERNAL_CODE6></INTERNAL_CODE6>");
            RequestXml.Append("<INTERNAL_CODE7>1</INTERNAL_CODE7>");
            RequestXml.Append("<INTERNAL_CODE8>VB</INTERNAL_CODE8>");
            RequestXml.Append("<INTERNAL_CODE9>travel system</INTERNAL_CODE9>");
            RequestXml.Append("</HEADER>");

            int adult = 0, Child = 0;
            string[] param = new string[0];
            List<string> Roomdetails = new List<string>();


            for (int i = 0; i <= BookRequest.Rooms.Length - 1; i++)
            {
                // Child resets for each room and adult is set from the room's TotalAdult.
                Child = 0;
                if (Roomdetails.Exists(r => (r.Split('|')[0] + "|" + r.Split('|')[1]).Contains(BookRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[2] + "|" + BookRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[1] + "|" + BookRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[3])))
                {
                    int h = 0;
                    foreach (string str in Roomdetails)
                    {
                        if ((str.Split('|')[0] + "|" + str.Split('|')[1]).Contains(BookRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[2] + "|" + BookRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[1] + "|" + BookRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[3]))
                        {
                            adult = BookRequest.Rooms[i].TotalAdult;
                            if (BookRequest.Rooms[i].Childs != null)
                            {
                                for (int c = 0; c <= BookRequest.Rooms[i].Childs.Length - 1; c++)
                                {
                                    if (Convert.ToInt32(BookRequest.Rooms[i].Childs[c].Age) > 11)
                                        adult++;
                                    else
                                        Child++;

                                }
                            }

                            Roomdetails[h] = Roomdetails[h].Split('|')[0] + "|" + Roomdetails[h].Split('|')[1] + "|" + (Convert.ToInt32(Roomdetails[h].Split('|')[2]) + adult) + "|" + (Convert.ToInt32(Roomdetails[h].Split('|')[3]) + Child) + "|" + BookRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[3];
                            break;
                        }
                        h++;
                    }
                }

                else
                {
                    // Children older than 11 count as adults and the rest as children: two adults
                    // with children aged 5 and 14 give 3 adults and 1 child.
                    adult = BookRequest.Rooms[i].TotalAdult;
                    if (BookRequest.Rooms[i].Childs != null)
                    {
                        for (int c = 0; c <= BookRequest.Rooms[i].Childs.Length - 1; c++)
                        {
                            if (Convert.ToInt32(BookRequest.Rooms[i].Childs[c].Age) > 11)
                                adult++;
                            else
                                Child++;

                        }
                    }

                    // Each entry is ROOM_CODE|PRICE_CODE|adults|children|HOTEL_CODE, the layout
                    // split into param below.
                    Roomdetails.Add(BookRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[2] + "|" + BookRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[1] + "|" + adult.ToString() + "|" + Child.ToString() + "|" + BookRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[3]);
                }
            }

            // Entries are written in the order they were added; the lead name of each DATA_HOTEL
            // comes from the room with the same index.
            for (int j = 0; j < Roomdetails.Count(); j++)
            {
                param = Roomdetails[j].Split('|');
                // CHILDREN is written only when above zero; STATUS B requests a booking, and the
                // date uses dd/MMM/yyyy in the current culture.
                RequestXml.Append("<DATA_HOTEL ADULTS='" + SecurityElement.Escape(param[2]) + "' " + (Convert.ToInt32(param[3]) > 0 ? " CHILDREN='" + SecurityElement.Escape(param[3]) + "'" : "") + " DURATION='" + BookRequest.StayDateRange.End.Subtract(BookRequest.StayDateRange.Start).Days + "' ARR_DATE='" + BookRequest.StayDateRange.Start.ToString("dd/MMM/yyyy") + "' HOTEL_CODE='" + SecurityElement.Escape(param[4]) + "' ROOM_CODE='" + SecurityElement.Escape(param[0]) + "'  STATUS='B' PRICE_CODE='" + SecurityElement.Escape(param[1]) + "' INTERNAL_CODE10='1'  INTERNAL_CODE11='1'>");

                // The lead guest is the room's first adult, sent as LAST/FIRST/TITLE in upper
                // case; a room without adults makes this throw, which Book logs as a build error.
                RequestXml.Append("<PAX_NAME>" + SecurityElement.Escape(BookRequest.Rooms[j].Adults[0].LastName.ToUpper()) + "/" + SecurityElement.Escape(BookRequest.Rooms[j].Adults[0].FirstName.ToUpper()) + "/" + SecurityElement.Escape(BookRequest.Rooms[j].Adults[0].Title.ToUpper()) + "</PAX_NAME>");
                RequestXml.Append("<REF_NO></REF_NO>");
                // The engine's FileBookingId goes out as the agent reference.
                RequestXml.Append("<OUR_REF_NO>" + SecurityElement.Escape(BookRequest.FileBookingId) + "</OUR_REF_NO>");
                if (!string.IsNullOrEmpty(BookRequest.Remarks))
                    RequestXml.Append("<COMMENTS>" + SecurityElement.Escape(BookRequest.Remarks) + "</COMMENTS>");
                RequestXml.Append("<AGENT_COMMENTS></AGENT_COMMENTS>");
                RequestXml.Append("</DATA_HOTEL>");
            }


            RequestXml.Append("</BOOKING>");

            return RequestXml.ToString();
        }

        /// <summary>
        /// Parses the booking reply into a serialized HotelBookRS. Status starts as Fail and turns
        /// Success when any DATA_HOTEL has STATUS B. TotalPrice sums each room's TOTAL_PRICE and
        /// feeds the cancellation amounts.
        /// </summary>
        private string GetBookingRS(string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {
            string response = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // An empty reply leaves the document empty, so roomRes is null and a Fail response
                // is serialized.
                if (!string.IsNullOrEmpty(BookingRS)) doc.LoadXml(BookingRS.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", ""));
                HotelBookingEngine.HotelBookRS BookResponse = new HotelBookingEngine.HotelBookRS();
                XmlNode roomRes = doc.SelectSingleNode("RETURNDATA");
                BookResponse.FileBookingId = BookingRQ.FileBookingId;
                BookResponse.Status = "Fail";
                decimal TotalPrice = 0;
                if (roomRes != null)
                {
                    try
                    {
                        foreach (XmlNode room in roomRes.SelectNodes("DATA_HOTEL"))
                        {
                            // The rate is picked per room from CURR_CODE; a currency missing from
                            // the table throws and is logged, leaving Status as set so far and no
                            // cancellation policy.
                            if (room.Attributes["CURR_CODE"].InnerText.Replace("PDS", "GBP").Trim() != BookingRQ.GeneralInfo.RequestedCurrency.ToUpper()) ConversionRate = BookingRQ.CurrencyConversion.Where(x => x.FromCurrency == room.Attributes["CURR_CODE"].InnerText.Replace("PDS", "GBP").Trim()).FirstOrDefault().CurrentConversionFactor;
                            TotalPrice += Convert.ToDecimal(room.Attributes["TOTAL_PRICE"].InnerText);
                            // SupplierRef gets one entry per room, joined by &, each
                            // ARR_DATE|HOTEL_CODE|DURATION|ADULTS|ROOM_CODE|PRICE_CODE|PAX_NAME|supplier
                            // reference|AGENTS_REF_NO. Booking_BE reads the first, seventh, eighth
                            // and ninth of these when cancelling.
                            BookResponse.SupplierRef += ((!string.IsNullOrEmpty(BookResponse.SupplierRef)) ? "&" : "") + room.Attributes["ARR_DATE"].InnerText + "|" + room.Attributes["HOTEL_CODE"].InnerText + "|" + room.Attributes["DURATION"].InnerText + "|" + room.Attributes["ADULTS"].InnerText + "|" + room.Attributes["ROOM_CODE"].InnerText + "|" + room.Attributes["PRICE_CODE"].InnerText + "|" + room.SelectSingleNode("PAX_NAME").InnerText + "|" + room.Attributes["TRAVCO_REF_NO"].InnerText + "|" + room.SelectSingleNode("AGENTS_REF_NO").InnerText;

                            BookResponse.Payable_By = new Payable_By();
                            // Locator is recreated for each room and ends holding the full
                            // reference list.
                            BookResponse.Payable_By.Locator = BookResponse.SupplierRef;
                            
                            if ((room.SelectSingleNode("RatePlanDetails/RatePlanDescription") != null) && (BookResponse.ImportantInfo == null || !BookResponse.ImportantInfo.Contains(room.SelectSingleNode("RatePlanDetails/RatePlanDescription").InnerText)))
                                BookResponse.ImportantInfo += (room.SelectSingleNode("RatePlanDetails/RatePlanDescription").InnerText) + "<br/>";
                            // One booked room is enough for Success; later rooms with another
                            // status do not reset it.
                            if (room.Attributes["STATUS"].Value.ToUpper() == "B")
                            {
                                status = true;
                                BookResponse.Status = "Success";
                            }

                        }
                        try
                        {
                            CancelPenaltiesType lstpenalties = new CancelPenaltiesType();
                            // Policies from all rooms are merged, and a charge-text and
                            // last-cancel-date pair already seen is skipped.
                            XmlNodeList Cancelpolicies = roomRes.SelectNodes("DATA_HOTEL/FULL_CANCELLATION_DETAILS");
                            if (Cancelpolicies != null && Cancelpolicies.Count > 0)
                            {
                                var Additional = new List<string>();
                                var lstCancels = new List<CancelPenaltyType>();
                                foreach (XmlNode node in Cancelpolicies)
                                {
                                    if (BookResponse.ImportantInfo == null || !BookResponse.ImportantInfo.Contains(node.SelectSingleNode("CANCELLATION_DETAILS/CANCELLATION_CHARGE").InnerText))
                                        BookResponse.ImportantInfo += (node.SelectSingleNode("CANCELLATION_DETAILS/CANCELLATION_CHARGE").InnerText) + "<br/>";
                                    if (Additional == null || !Additional.Contains(node.SelectSingleNode("CANCELLATION_DETAILS/CANCELLATION_CHARGE").InnerText + "^" + node.SelectSingleNode("CANCELLATION_DETAILS/@LAST_POSSIBLE_CANCELLATION_DATE").InnerText))
                                    {
                                        Additional.Add(node.SelectSingleNode("CANCELLATION_DETAILS/CANCELLATION_CHARGE").InnerText + "^" + node.SelectSingleNode("CANCELLATION_DETAILS/@LAST_POSSIBLE_CANCELLATION_DATE").InnerText);
                                        CancelPenaltyType CP = new CancelPenaltyType();
                                        CP.AmountPercent = new AmountPercentType();
                                        // Text containing 100 becomes a charge in nights, read
                                        // from the two characters after the first hyphen, as in
                                        // GetSearchRS.
                                        if (node.SelectSingleNode("CANCELLATION_DETAILS/CANCELLATION_CHARGE").InnerText.Contains("100"))
                                        {
                                            CP.AmountPercent.BasisType = AmountPercentTypeBasisType.Nights;
                                            CP.AmountPercent.NmbrOfNights = Convert.ToInt16(node.SelectSingleNode("CANCELLATION_DETAILS/CANCELLATION_CHARGE").InnerText.Split('-')[1].Remove(2).Trim());
                                        }
                                        else
                                        {
                                            CP.AmountPercent.BasisType = AmountPercentTypeBasisType.FixedAmount;
                                            // Other text becomes a fixed amount from the converted
                                            // total of all rooms: per-night price times the night
                                            // count after the first hyphen, times the percentage
                                            // in the third x-separated part. 600.00 at rate 1 over
                                            // 3 nights, one night and 50% give a per-night price
                                            // of 200.00 and an amount of 100.00.
                                            decimal NightsPrice = TotalPrice * ConversionRate / Convert.ToDecimal(BookingRQ.StayDateRange.End.Subtract(BookingRQ.StayDateRange.Start).Days) * Convert.ToDecimal(node.SelectSingleNode("CANCELLATION_DETAILS/CANCELLATION_CHARGE").InnerText.Split('-')[1].Remove(2));
                                            CP.AmountPercent.Amount = Math.Round(((NightsPrice) * Convert.ToDecimal(node.SelectSingleNode("CANCELLATION_DETAILS/CANCELLATION_CHARGE").InnerText.Split('x')[2].Replace("%", "")) / 100), 2);
                                        }
                                        DateTime LastCancellationDate = Convert.ToDateTime(node.SelectSingleNode("CANCELLATION_DETAILS/@LAST_POSSIBLE_CANCELLATION_DATE").InnerText), checkIn = BookingRQ.StayDateRange.Start;
                                        // Here check-in itself is passed as the second date, not
                                        // the later of check-in and the last cancel date.
                                        CancelPolicy.getCancelPolicyDeadLine(ref CP, BookingRQ.Agent, LastCancellationDate, checkIn, traceid, "Travco", ref lstCancels);
                                    }
                                }
                                lstpenalties.CancelPenalties = lstCancels.ToArray();

                            }
                            else
                                CancelPolicy.getDefaultCancelPolicy(ref lstpenalties, BookingRQ.StayDateRange.End);

                            // Without supplier policies, the default policy built against
                            // check-out is used.
                            BookResponse.CancelPolicies = lstpenalties;

                        }
                        catch (Exception exp)
                        {
                            Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), exp.Message, exp.ToString(), "Travco", false);
                        }
                    }
                    catch (Exception exp)
                    {
                        Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), exp.Message, exp.ToString(), "Travco", false);
                    }
                }
                response = Core.Common.Serialize(BookResponse);
            }
            catch (Exception exp)
            {
                Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), exp.Message, exp.ToString(), "Travco", false);
            }
            return response;
        }
        #endregion


        #region Cancellation
        /// <summary>
        /// Builds a booking enquiry (type BE) for one &amp;-separated piece of SupplierRef, whose
        /// first field is the arrival date, seventh the lead name, eighth the supplier reference
        /// and ninth the agent reference.
        /// </summary>
        private string Booking_BE(string Code)
        {
            StringBuilder RequestData = new StringBuilder();
            RequestData.Append("<?xml version='1.0' encoding='UTF-8'?>");
            RequestData.Append("<BOOKING type='BE' lang='en-GB' returnURLNeed='no' returnURL='http://' AGENTCODE='" + _userName + "' AGENTPASSWORD='" + _password + "' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:noNamespaceSchemaLocation='http://xmlv7.travco.co.uk/trlink/schema/BookEnquiryV6Snd.xsd'>");
            RequestData.Append("<HEADER>");
            RequestData.Append("<INTERNAL_CODE1>DWEBCN</INTERNAL_CODE1>");
            RequestData.Append("<INTERNAL_CODE2>HTMLENQ</INTERNAL_CODE2>");
            RequestData.Append("<INTERNAL_CODE4>DWEBRS</INTERNAL_CODE4>");
            RequestData.Append("<INTERNAL_CODE7>VB</INTERNAL_CODE7>");
            RequestData.Append("<INTERNAL_CODE8>travel system</INTERNAL_CODE8>");
            RequestData.Append("</HEADER>");
            RequestData.Append("<DATA REF_NO='" + SecurityElement.Escape(Code.Split('|')[7]) + "' DATE='" + SecurityElement.Escape(Code.Split('|')[0]) + "' NeedHotelMessages='YES' NeedAdditionalData='YES'>");
            RequestData.Append("<PAX_NAME>" + SecurityElement.Escape(Code.Split('|')[6]) + "</PAX_NAME>");
            RequestData.Append("<OUR_REF_NO> " + SecurityElement.Escape(Code.Split('|')[8]) + "</OUR_REF_NO>");
            RequestData.Append("</DATA>");
            RequestData.Append("</BOOKING>");
            return RequestData.ToString();
        }

        /// <summary>
        /// Cancel RQ-RS
        /// </summary>
        /// <param name="CancelRequest"></param>
        /// <returns></returns>
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {

            // Cancels a booking in two steps: an enquiry per SupplierRef piece retrieves each
            // booked room's details, then one booking request with STATUS C per room asks for
            // cancellation. The result is a serialized HotelCancelRQRS, the text No Reference
            // Found! when the cancel call fails, or an exception message.
            string Response = string.Empty;
            string finalRes = string.Empty;
            traceid = CancelRequest.TraceId;
            try
            {
                if (getCredentials(CancelRequest.AgentSupplierMapping))
                {
                    StringBuilder EnquiryResponses = new StringBuilder();
                    StringBuilder EnquiryRequests = new StringBuilder();
                    // Replies are gathered under one root so they parse as a single document;
                    // pieces whose enquiry failed add nothing.
                    EnquiryResponses.Append("<BoikingDetailsRS>");
                    EnquiryRequests.Append("<BoikingDetailsRQ>");
                    for (int i = 0; i < CancelRequest.SupplierRef.Split('&').Count(); i++)
                    {
                        string EnquiryRequest = Booking_BE(CancelRequest.SupplierRef.Split('&')[i]);
                        EnquiryRequests.Append(EnquiryRequest.Replace("<?xml version='1.0' encoding='UTF-8'?>", ""));
                        if (GetSupplierRS(EnquiryRequest, ref Response))
                        {
                            EnquiryResponses.Append(Response);
                        }
                    }

                    EnquiryRequests.Append("</BoikingDetailsRQ>");
                    EnquiryResponses.Append("</BoikingDetailsRS>");
                    Audit.SaveXml("Travco/Cancel/BookingD_RQ_" + CancelRequest.CancelId + "_" + traceid, MaskCredentials(EnquiryRequests.ToString()));
                    Audit.SaveXml("Travco/Cancel/BookingD_RS_" + CancelRequest.CancelId + "_" + traceid, EnquiryResponses.ToString());
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.XmlResolver = null;
                    xmldoc.LoadXml(EnquiryResponses.ToString());
                    string data = string.Empty;

                    foreach (XmlNode room in xmldoc.SelectNodes("BoikingDetailsRS/RETURNDATA/DATA_HOTEL"))
                    {
                        // Each room becomes ADULTS|DURATION|ARR_DATE|HOTEL_CODE|ROOM_CODE|lead
                        // name|supplier reference|AGENTS_REF_NO|CHILDREN (0 when absent), and
                        // rooms are joined by ^.
                        data += (string.IsNullOrEmpty(data) ? "" : "^") + room.Attributes["ADULTS"].InnerText + "|" + room.Attributes["DURATION"].InnerText + "|" + room.Attributes["ARR_DATE"].InnerText + "|" + room.Attributes["HOTEL_CODE"].InnerText + "|" + room.Attributes["ROOM_CODE"].InnerText + "|" + room.SelectSingleNode("LEAD_PAX_NAME").InnerText + "|" + room.Attributes["TRAVCO_REF_NO"].InnerText + "|" + room.SelectSingleNode("AGENTS_REF_NO").InnerText + "|" + (room.Attributes["CHILDREN"] != null ? room.Attributes["CHILDREN"].InnerText : "0");

                    }
                    StringBuilder RoomRequest = new StringBuilder();
                    RoomRequest.Append("<?xml version='1.0' encoding='UTF-8'?>");
                    RoomRequest.Append("<BOOKING type='HB' lang='en-GB'  returnURLNeed='no' returnURL='http://' AGENTCODE='" + _userName + "' AGENTPASSWORD='" + _password + "' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:noNamespaceSchemaLocation='http://xmlv5test.travco.co.uk/trlink/schema/HBookingV6Snd.xsd'>");
                    RoomRequest.Append("<HEADER>");
                    RoomRequest.Append("<INTERNAL_CODE1>DWEBCN</INTERNAL_CODE1>");
                    RoomRequest.Append("<INTERNAL_CODE2>" + String.Format("{0:ddMMyyyyHHmmss}", DateTime.Now) + "</INTERNAL_CODE2>");
                    RoomRequest.Append("<INTERNAL_CODE3></INTERNAL_CODE3>");
                    RoomRequest.Append("<INTERNAL_CODE4>" + DateTime.Now.ToString("dd-MMM-yyyy") + "</INTERNAL_CODE4>");
                    RoomRequest.Append("<INTERNAL_CODE5>DWEBRS</INTERNAL_CODE5>");
                    RoomRequest.Append("<INTERNAL_CODE6></INTERNAL_CODE6>");
                    RoomRequest.Append("<INTERNAL_CODE7>1</INTERNAL_CODE7>");
                    RoomRequest.Append("<INTERNAL_CODE8>VB</INTERNAL_CODE8>");
                    RoomRequest.Append("<INTERNAL_CODE9>travel system</INTERNAL_CODE9>");
                    RoomRequest.Append("</HEADER>");

                    // With no rooms found, data is empty and splits into one empty entry, so
                    // reading its fields throws and the outer catch returns the message.
                    string[] Roomdetails = data.Split('^');

                    for (int i = 0; i < data.Split('^').Count(); i++)
                    {
                        string[] param = Roomdetails[i].Split('|');
                        // STATUS C asks for cancellation; ADULTS goes through integer conversion,
                        // so a non-numeric value throws.
                        RoomRequest.Append("<DATA_HOTEL ADULTS='" + Convert.ToInt32(param[0]).ToString() + "' " + (param[8] != "0" ? "CHILDREN='" + SecurityElement.Escape(param[8]) + "'" : "") + " DURATION='" + SecurityElement.Escape(param[1]) + "' ARR_DATE='" + SecurityElement.Escape(param[2]) + "' HOTEL_CODE='" + SecurityElement.Escape(param[3]) + "' ROOM_CODE='" + SecurityElement.Escape(param[4]) + "'  STATUS='C' INTERNAL_CODE10='1'  INTERNAL_CODE11='1'>");
                        RoomRequest.Append("<PAX_NAME>" + SecurityElement.Escape(param[5]) + "</PAX_NAME>");
                        RoomRequest.Append("<REF_NO>" + SecurityElement.Escape(param[6]) + "</REF_NO>");
                        RoomRequest.Append("<OUR_REF_NO>" + SecurityElement.Escape(param[7]) + "</OUR_REF_NO>");
                        RoomRequest.Append("</DATA_HOTEL>");
                    }
                    RoomRequest.Append("</BOOKING>");

                    Audit.SaveXml("Travco/Cancel/RQ_" + CancelRequest.CancelId + "_" + traceid, MaskCredentials(RoomRequest.ToString()));
                    // A failed cancel call returns at once, without storing the reply.
                    if (GetSupplierRS(RoomRequest.ToString(), ref Response))
                    {
                        try
                        {
                            finalRes = string.Empty;
                            Audit.SaveXml("Travco/Cancel/RS_" + CancelRequest.CancelId + "_" + traceid, Response);
                            if (System.Configuration.ConfigurationManager.AppSettings["IsSaveBookingLogs"] == "1") Audit.CopyLogsByTraceId(traceid, CancelRequest.FileBookingId, "Travco");

                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.LoadXml(Response.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>", ""));
                            HotelCancelRQRS CancelResponse = new HotelCancelRQRS();

                            XmlNode refDetails = doc.SelectSingleNode("RETURNDATA/DATA_HOTEL");

                            // Any DATA_HOTEL in the reply marks the cancel Confirmed, with each
                            // room's supplier reference joined by |; none means Fail with the
                            // original SupplierRef as the id.
                            if (refDetails != null)
                            {
                                foreach (XmlNode cancelledRoom in doc.SelectNodes("RETURNDATA/DATA_HOTEL"))
                                {
                                    CancelResponse.CancelId += (string.IsNullOrEmpty(CancelResponse.CancelId) ? "" : "|") + cancelledRoom.Attributes["TRAVCO_REF_NO"].InnerText;
                                    CancelResponse.CancelStatus = "Confirmed";
                                }
                            }
                            else
                            {
                                CancelResponse.CancelId = CancelRequest.SupplierRef;
                                CancelResponse.CancelStatus = "Fail";
                            }

                            finalRes = Core.Common.Serialize(CancelResponse);
                        }
                        catch (Exception exp)
                        {
                            Audit.Add(traceid, EventType.Cancel.ToString(), exp.Message, exp.ToString(), "Travco", false, "", "", 0, 0);
                        }
                    }
                    else
                        return "No Reference Found!";
                }
                else
                    Audit.Add(traceid, EventType.Cancel.ToString(), "Credentials Not Found", "", "Travco", false, "", "", 0, 0);
            }
            catch (Exception exp)
            {
                // The exception message itself becomes the return value.
                finalRes = exp.Message;
                Audit.Add(traceid, EventType.Cancel.ToString(), exp.Message, exp.ToString(), "Travco", false, "", "", 0, 0);
            }
            return finalRes;
        }
        #endregion

        #region Supplier Interaction
        /// <summary>
        /// POSTs the XML and accepts gzip. It returns false when the body contains "Error"
        /// anywhere. On an exception, pResponse is set to a serialized error.
        /// </summary>
        private bool GetSupplierRS(string pRequest, ref string pResponse)
        {
            // The body is sent as UTF-8, and the reply is inflated when the Content-Encoding
            // header says gzip in any letter case; other bodies are read as they come.
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(HotelActionURL));
                request.ContentType = "text/xml;charset=utf-8";
                request.Method = "POST";
                request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                byte[] sentData = Encoding.UTF8.GetBytes(pRequest);
                using (Stream sendStream = request.GetRequestStream())
                {
                    sendStream.Write(sentData, 0, sentData.Length);
                    sendStream.Close();
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    StreamReader reader = response.Headers.Get("Content-Encoding") != null && response.Headers.Get("Content-Encoding").ToLower() == "gzip" ? new StreamReader(new System.IO.Compression.GZipStream(response.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress)) : new StreamReader(response.GetResponseStream());
                    // Only the double-quoted standalone declaration is removed. The Error test
                    // that follows is a case-sensitive substring match over the whole body.
                    pResponse = reader.ReadToEnd().Replace("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>", "");
                    if (pResponse.Contains("Error"))
                        return false;
                }
            }
            catch (Exception exp)
            {
                // Callers then store or log this serialized error in place of a reply.
                pResponse = Audit.SerializeError(exp.Message, traceid);
                return false;
            }
            return true;
        }
        #endregion

        #region Common Methods
        /// <summary>
        /// GetCredentials
        /// </summary>
        /// <returns></returns>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            string url = string.Empty;
            // Credentials.getCredentials fills _userName and _password from the mapping for code
            // TRV; the URL it returns is not used, since HotelActionURL is.
            return Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password, ref url, traceid, "TRV", true);
        }

        private string GetMeal(string Code)
        {
            // The listed codes map to Room Only and 4702 to Half Board; every other code,
            // including an empty one, maps to Bed & Breakfast. GetMappedBoardBasis then maps these
            // names for filtering.
            if (Code == "235" || Code == "2007" || Code == "97" || Code == "235" || Code == "0235" || Code == "0097" || Code == "0235" || Code == "02007" || Code == "3203" || Code == "5712")
            {
                return "Room Only";
            }
            else if (Code == "4702")
            {
                return "Half Board";
            }
            else
            {
                return "Bed & Breakfast";
            }
        }

        /// <summary>
        /// Encodes total|currency followed by the first policy's LAST_DATE_BY_WHICH_TO_CANCEL when
        /// found, or today as yyyy-MM-dd when there are no policies; when policies exist but lack
        /// that date, only total|currency is encoded.
        /// </summary>
        private string GetInfo(string total, string currency, XmlNodeList Cancelpolicy)
        {
            string info = total + "|" + currency;

            if (Cancelpolicy != null && Cancelpolicy.Count > 0)
            {
                if (Cancelpolicy[0].SelectSingleNode("FULL_CANCELLATION_DETAILS/DETAILS/MESSAGE/@LAST_DATE_BY_WHICH_TO_CANCEL") != null)
                    info = info + "|" + Cancelpolicy[0].SelectSingleNode("FULL_CANCELLATION_DETAILS/DETAILS/MESSAGE/@LAST_DATE_BY_WHICH_TO_CANCEL").InnerText;
            }
            else
                info = info + "|" + DateTime.Now.ToString("yyyy-MM-dd");

            return EncryptDecryptData.Encode(info);
        }
        /// <summary>
        /// Encodes total|currency|yyyy-MM-dd with EncryptDecryptData.Encode; a total of 250.00 in
        /// GBP becomes 250.00|GBP| plus the date before encoding. CheckRatesRS decodes it and reads
        /// the first field.
        /// </summary>
        private string EncodeInfo(string total, string currency, DateTime dateTime)
        {
            return EncryptDecryptData.Encode(total + "|" + currency + "|" + dateTime.ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// Replaces the exact single-quoted AGENTPASSWORD attribute written by every request
        /// builder with four asterisks; empty XML or an empty password returns the input unchanged.
        /// </summary>
        private string MaskCredentials(string xml)
        {
            if (string.IsNullOrEmpty(xml) || string.IsNullOrEmpty(_password))
                return xml;
            return xml.Replace("AGENTPASSWORD='" + _password + "'", "AGENTPASSWORD='****'");
        }

        #endregion

        #region Roomcount
        /// <summary>
        /// Returns the ROOM_DATA rows of subHotel that fit the room at zero-based index roomnumber,
        /// and sets AdultAsChildCount through ref to that room's adult places. When the request has
        /// no such room it returns null and leaves AdultAsChildCount as passed in.
        /// </summary>
        private XmlNodeList GetRoomRows(RoomStayCandidatesType[] Rooms, XmlNode subHotel, int roomnumber, ref int AdultAsChildCount)
        {
            if (Rooms.Count() > roomnumber)
            {
                GuestCountType Childs = Rooms[roomnumber].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault();
                int childExtraBedInRoom = 0;
                // A room without an adult entry throws here, which ends GetRoomTypes through its
                // catch.
                AdultAsChildCount = Convert.ToInt16(Rooms[roomnumber].GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault().Count);
                if (Childs != null)
                {
                    // Same rule as GetSearchRQ: children over 11 add an adult place, and younger
                    // ones add an extra bed only while the count is exactly two.
                    for (int count = 0; count < Childs.Age.Split(',').Count(); count++)
                    {
                        if (Convert.ToInt32(Childs.Age.Split(',')[count]) > 11)
                        {
                            AdultAsChildCount = AdultAsChildCount + 1;
                        }
                        else
                        {
                            if (AdultAsChildCount == 2)
                                childExtraBedInRoom++;

                        }

                    }

                }
                return subHotel.SelectNodes("ROOM_DATA[@ROOM_PAX='" + AdultAsChildCount.ToString() + "' " + (childExtraBedInRoom > 0 ? " and @NO_OF_EXTRA_BEDS='" + childExtraBedInRoom.ToString() + "'" : "") + "]");
            }
            else
            {
                return null;
            }


        }

        #endregion


    }
}
