using System;
using System.Text;

namespace HotelBookingEngine
{
    /// <summary>
    /// Encodes the "price|currency|date" that travels inside a RoomTypeCode, whose fields are
    /// split on '|' and '^'; Base64 holds neither.
    /// </summary>
    public static class EncryptDecryptData
    {
        public static string Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string Decode(string encoded)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
        }
    }
}
