/*
 * Checks getAE on two payloads. One must parse to result code 0 and carry the company name in
 * anag.denom; a broken one must give code -1 and leave anag null.
 */
using Xunit;

namespace zalbeVo.Tests
{
    public class AETests : TestRun
    {
        [Fact]
        public void QrPayloadWithSwappedCharactersGivesTheCompanyName()
        {
            AEModel model = Ws().getAE("é°cf°çé°id°ç°01234567890°**,°anag°çé°denom°ç°Trattoria Da Gino Srl°");
            Assert.Equal(0, model.Result.Code);
            Assert.Equal("Trattoria Da Gino Srl", model.anag.denom);
        }

        [Fact]
        public void BrokenPayloadGivesCodeMinusOne()
        {
            AEModel model = Ws().getAE("é°anag°ç°");
            Assert.Equal(-1, model.Result.Code);
            Assert.Null(model.anag);
        }
    }
}
