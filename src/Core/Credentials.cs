using HotelBookingEngine;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    public static class Credentials
    {
        /// <summary>
        /// Reads the agent's user name, password and address from the mapping of supplierCode;
        /// false, with the values untouched, where the list holds none.
        /// </summary>
        public static bool getCredentials(List<AgentSupplierMapping> mappings, ref string userName, ref string password, ref string url, string traceId, string supplierCode, bool isLive)
        {
            AgentSupplierMapping mapping = mappings?.FirstOrDefault(m => m.SupplierCode == supplierCode);
            if (mapping == null)
                return false;
            userName = mapping.UserName;
            password = mapping.Password;
            url = mapping.Url;
            return true;
        }
    }
}
