using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    public static class MapHotelBoardBasis
    {
        static readonly Dictionary<string, string> MasterCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Room Only", "RO" },
            { "Bed & Breakfast", "BB" },
            { "Half Board", "HB" },
            { "Full Board", "FB" },
            { "All Inclusive", "AI" }
        };

        /// <summary>The master code of a board name in any case; a name it does not know comes back as it is.</summary>
        public static string GetMappedBoardBasis(string board)
        {
            string code;
            return board != null && MasterCodes.TryGetValue(board.Trim(), out code) ? code : board;
        }

        public static bool IsMasterBoardBasis(string code)
        {
            return MasterCodes.ContainsValue(code);
        }
    }

    public static class HotelRoomsInfo
    {
        /// <summary>One text for an offer's rooms: equal names counted ("2 x Double Room"), others joined with ", ".</summary>
        public static string GetHotelRoomInfo(List<string> names)
        {
            return string.Join(", ", names.GroupBy(name => name).Select(g => g.Count() > 1 ? g.Count() + " x " + g.Key : g.Key));
        }
    }
}
