using System.Linq;
using Xunit;

namespace zalbeVo.Tests
{
    public class ServiceTests : TestRun
    {
        [Fact]
        public void LicenceAndServiceInformation()
        {
            var ws = Ws();
            Assert.Equal("1|01/01/2099", ws.getAbilitazioneSoftware());
            Assert.Equal(1, ws.getLicenseDetails().STATUS_CODE);
            var details = ws.getWsDetails();
            Assert.Equal(0, details.Result.Code);
            Assert.NotEmpty(details.Version);
            Assert.NotEmpty(ws.getWsInformation());
        }
    }
}
