/*
 * Plain data classes for service replies. There is a generic reply with a code, a description, an
 * error flag and untyped content, and two list replies that carry the same three status fields
 * plus a count and a list of tables or rooms. The rest are records for a table, an operator, a
 * room and a table's access status.
 */
using System.Collections.Generic;

namespace zalbeVo.Api
{
    public class ServiceResponse
    {
        public int Code { get; set; }
        public string Description { get; set; }
        public bool Error { get; set; }
        public object Content { get; set; }
    }
    /// <summary>
    /// Every field is a string, including Amount and EditTimestamp, so callers parse them
    /// themselves.
    /// </summary>
    public class Table
    {
        public string Number { get; set; }
        public string Description { get; set; }
        public string Amount { get; set; }
        public string Status { get; set; }
        public string RoomNumber { get; set; }
        public string EditStatus { get; set; }
        public string EditOperatorName { get; set; }
        public string EditOperatorCode { get; set; }
        public string EditTimestamp { get; set; }
        public string EditType { get; set; }
    }

    public class TableListResponse
    {
        public int Code { get; set; }
        public string Description { get; set; }
        public bool Error { get; set; }
        /// <summary>
        /// Count is a separate property; these classes do not derive it from Tables.
        /// </summary>
        public int Count { get; set; }
        public List<Table> Tables { get; set; }
    }

    /// <summary>
    /// Pairs a status string with the table and the operator it refers to.
    /// </summary>
    public class TableAccesStatus
    {
        public string Status { get; set; }
        public Table Table { get; set; }
        public Operator Operator { get; set; }
    }

    public class Operator
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Secret { get; set; }
        public string Card { get; set; }
    }

    public class Room
    {
        public string Number { get; set; }
        public string Description { get; set; }
        public string Typology { get; set; }
    }

    public class RoomListResponse
    {
        public int Code { get; set; }
        public string Description { get; set; }
        public bool Error { get; set; }
        public int Count { get; set; }
        public List<Room> Rooms { get; set; }
    }


}
