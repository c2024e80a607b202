/*
 * Checks the table order of getRoomStatus and the people entities kept as tables of room 100.
 */
using System.Linq;
using Xunit;

namespace zalbeVo.Tests
{
    public class RoomTests : TestRun
    {
        [Fact]
        public void RoomStatusOrdersTablesByIdOrByNumber()
        {
            var fn = Ws();
            // With "0" the tables come as 10, 2, 1; with "1" they come as 1, 2, 10, a numeric
            // order, since text order would put 10 before 2.
            Assert.Equal(new[] { "10", "2", "1" }, fn.getRoomStatus("1", "0").tables.Select(t => t.TableNumber).ToArray());
            var byNumber = fn.getRoomStatus("1", "1");
            Assert.Equal(new[] { "1", "2", "10" }, byNumber.tables.Select(t => t.TableNumber).ToArray());
            Assert.Equal(25.5m, byNumber.tables[1].Amount);
            Assert.Equal("01012024120000000", byNumber.tables[1].BillCode);
        }

        [Fact]
        public void PeopleAreCreatedReadAndDeletedAsTablesOfRoom100()
        {
            var fn = Ws();
            var created = fn.managePeopleEntities(new peopleEntityManagement { requestType = "CREATE" });
            Assert.Equal(0, created.status.ERROR_CODE);
            // The created entry takes the number after 10001, which room 100 already holds, and
            // starts with a zero amount.
            Assert.Equal("10002", created.peopleDetails.TableNumber);
            Assert.Equal(0m, created.peopleDetails.Amount);
            Assert.Equal("10002", fn.managePeopleEntities(new peopleEntityManagement { requestType = "READ", requestPeopleNumber = 10002 }).peopleDetails.TableNumber);
            var deleted = fn.managePeopleEntities(new peopleEntityManagement { requestType = "DELETE", requestPeopleNumber = 10002 });
            // A delete returns no details, and the getRoomStatus call below shows only 10001 left.
            Assert.Null(deleted.peopleDetails);
            Assert.Equal(new[] { "10001" }, fn.getRoomStatus("100", "").tables.Select(t => t.TableNumber).ToArray());
        }
    }
}
