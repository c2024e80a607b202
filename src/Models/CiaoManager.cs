/*
 * Data carriers for room reservations and for charging an amount to a room. Reservations starts
 * with a Status and an empty list, so both are non-null until replaced, and
 * RoomTransactionResponse reports the outcome as an int plus an error text.
 */
using System.Collections.Generic;

namespace zalbeVo.Models.CiaoManager
{
    public class Status
    {
        public int Code { get; set; }
        public string Description { get; set; }
    }

    public class Reservations
    {
        public Status Status { get; set; } = new Status();
        public List<RoomReservation> RoomsReservation { get; set; } = new List<RoomReservation>();
    }

    public class RoomReservation
    {
        public string room { get; set; }
        public string guest { get; set; }
        public string arrival { get; set; }
        public string departure { get; set; }
    }

    public class RoomTransactionRequest
    {
        public string room { get; set; }
        public decimal amount { get; set; }
        public string description { get; set; }
    }

    public class RoomTransactionResponse
    {
        public int success { get; set; }
        public string error { get; set; }
    }
}
