using HotelBookingEngine;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Core
{
    public static class HotelProperty
    {
        /// <summary>
        /// Gives a found hotel the HotelCode "GTHotelId|supplier code" and its static name; an
        /// unknown one gets "|supplier code", which the search skips.
        /// </summary>
        public static void GetCommonHotelInfo_V1(Dictionary<string, DataRow> codeToRow, ref HotelSearchRS response, ref HotelStay hotelStay, string column)
        {
            BasicPropertyInfoType info = hotelStay.BasicPropertyInfo;
            DataRow row;
            if (!codeToRow.TryGetValue(info.HotelCode, out row))
            {
                info.HotelCode = "|" + info.HotelCode;
                return;
            }
            info.HotelCode = row["GTHotelId"] + "|" + info.HotelCode;
            info.HotelName = Convert.ToString(row["HotelName"]);
        }

        /// <summary>The whole stars of a rating such as "4" or "3.5", or "0" where it has none.</summary>
        public static string GetStarRating(string rating)
        {
            decimal stars;
            return decimal.TryParse(rating, NumberStyles.Number, CultureInfo.InvariantCulture, out stars) ? ((int)stars).ToString() : "0";
        }

        /// <summary>Fills the room response's name and description, and the other amenities, from the static row.</summary>
        public static void GetHotelData(ref HotelRoomRS roomRS, DataSet hotelData, ref BasicAmenity amenities, ref string otherAmenities)
        {
            if (hotelData.Tables.Count == 0 || hotelData.Tables[0].Rows.Count == 0)
                return;
            DataRow row = hotelData.Tables[0].Rows[0];
            roomRS.HotelName = Convert.ToString(row["HotelName"]);
            roomRS.HotelDescription = Convert.ToString(row["Description"]);
            otherAmenities = Convert.ToString(row["Amenities"]);
        }

        /// <summary>Puts the name of the city's static hotels' city on the room response.</summary>
        public static void GetCityInfo(ref HotelRoomRS roomRS, HotelCity hotelCity)
        {
            DataTable hotels = new HotelStaticData { GTCityId = hotelCity.GTCityId }.GetHotelDetailCityWise().Tables[0];
            if (hotels.Rows.Count > 0)
                roomRS.CityName = Convert.ToString(hotels.Rows[0]["CityName"]);
        }
    }
}
