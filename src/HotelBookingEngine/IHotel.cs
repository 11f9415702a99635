namespace HotelBookingEngine
{
    /// <summary>
    /// What the booking engine calls on every hotel supplier adapter.
    /// </summary>
    public interface IHotel
    {
        void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response);
        string Price(HotelSearchRQ pSearchRequest, string HotelId);
        string CheckRates(CheckRatesRQ CheckRatesRequest);
        string Book(HotelBookRQ BookRequest);
        string CancelBookingRQRS(HotelCancelRQRS CancelRequest);
    }

    public enum HotelSource
    {
        Travco = 1
    }
}
