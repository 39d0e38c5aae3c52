/*
 * Exercises the process-wide ClientIpDB directly and through DynamicIpServiceImp.Query. The tests
 * cover the row cap, filtering by client number and time range, updating a known client, and
 * trimming past the maximum. All tests share one store, so each uses its own client-number prefix,
 * or counts that hold whatever other tests left behind.
 */
using DynamicIPInterface;
using DynamicIPServer;
using System;
using System.Linq;
using Xunit;

namespace DynamicIP.Tests
{
    /// <summary>
    /// ClientIpDB is one instance per process, so its tests stay in this class and never run in parallel.
    /// </summary>
    public class ClientIpDBTests
    {
        private readonly DynamicIpServiceImp _Service = new DynamicIpServiceImp();

        [Fact]
        public void QueryTakesHundredWhenTopIsNotPositive()
        {
            // One more row than the expected default, so a count of 100 shows a cap rather than
            // every stored row.
            for (int i = 0; i < 101; i++)
                ClientIpDB.Instance.Add(new ClientIpModel { ClientNo = "top" + i });

            Assert.Equal(100, _Service.Query(null, 0, null, null).Count);
            Assert.Equal(3, _Service.Query(null, 3, null, null).Count);
        }

        [Fact]
        public void QueryFiltersByClientNoAndUpdateTimeAndIgnoresBadTimes()
        {
            for (int year = 2001; year <= 2003; year++)
                ClientIpDB.Instance.Add(new ClientIpModel { ClientNo = "year" + year, UpdateTime = new DateTime(year, 1, 1) });

            // Of the year rows, only 2002-01-01 falls between 2001-06-01 and 2002-06-01.
            Assert.Equal(new[] { "year2002" }, _Service.Query(null, 0, "2001-06-01", "2002-06-01").Select(m => m.ClientNo));
            // Neither time string parses (month 13), so both bounds are expected to be dropped,
            // leaving only the clientNo filter.
            Assert.Equal(new[] { "year2001" }, _Service.Query("year2001", 0, "not a time", "2001-13-45").Select(m => m.ClientNo));
        }

        [Fact]
        public void SaveOfKnownClientUpdatesItsRow()
        {
            var first = new ClientIpModel { ClientNo = "saved", IP = "1.1.1.1", UpdateTime = new DateTime(2000, 1, 1) };
            ClientIpDB.Instance.Save(first);
            // Taken after the first save; the second model has no UpdateTime, so Save is expected
            // to stamp a time at or after this.
            DateTime before = DateTime.Now;
            ClientIpDB.Instance.Save(new ClientIpModel { ClientNo = "saved", IP = "2.2.2.2" });

            var row = Assert.Single(_Service.Query("saved", 0, null, null));
            Assert.Equal(first.RecId, row.RecId);
            Assert.Equal("2.2.2.2", row.IP);
            Assert.True(row.UpdateTime >= before);
        }

        [Fact]
        public void AddPastMaxDropsOldestThousand()
        {
            // int.MaxValue fetches every row, including any left by other tests.
            var all = ClientIpDB.Instance.Query(null, int.MaxValue, null, null);
            // Stops at 11001 rows; the assertion expects the oldest 1000 gone, in insertion order.
            while (all.Count <= 11000)
            {
                var model = new ClientIpModel { ClientNo = "bulk" + all.Count };
                ClientIpDB.Instance.Add(model);
                all.Add(model);
            }

            Assert.Equal(all.Skip(1000), ClientIpDB.Instance.Query(null, int.MaxValue, null, null));
        }
    }
}
