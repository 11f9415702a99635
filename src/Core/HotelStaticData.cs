using System;
using System.Configuration;
using System.Data;
using System.IO;

namespace Core
{
    /// <summary>
    /// The static hotels, read from the DataSet XML file of the HotelStaticDataFile setting
    /// (HotelStaticData.xml where it is not set; a relative path is from the program's folder).
    /// </summary>
    public class HotelStaticData
    {
        public string GTCityId { get; set; }
        public string GTHotelId { get; set; }

        public DataSet GetHotelDetailCityWise()
        {
            return Select("GTCityId", GTCityId);
        }

        public DataSet GetHotelDetailByGTHotelId()
        {
            return Select("GTHotelId", GTHotelId);
        }

        static DataSet Select(string column, string value)
        {
            DataSet all = new DataSet();
            all.ReadXml(Path.Combine(AppContext.BaseDirectory, ConfigurationManager.AppSettings["HotelStaticDataFile"] ?? "HotelStaticData.xml"));
            DataTable hotels = all.Tables[0].Clone();
            foreach (DataRow row in all.Tables[0].Rows)
            {
                if (Convert.ToString(row[column]) == value)
                    hotels.ImportRow(row);
            }
            DataSet result = new DataSet();
            result.Tables.Add(hotels);
            return result;
        }
    }
}
