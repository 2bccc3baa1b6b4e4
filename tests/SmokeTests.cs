using Xunit;
namespace Valdemex.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs() { Assert.Equal("2024-01-02T03:04:05Z", Valdemex.Utils.DateTimeUtils.GetIso8601DateTimeUtc(new System.DateTime(2024,1,2,3,4,5,System.DateTimeKind.Utc))); }
    }
}
