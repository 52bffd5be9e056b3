using Xunit;
namespace Tests
{
    public class SmokeTests
    {
        [Fact]
        public void TypedRollShowsTotal()
        {
            Run r = Run.Player("2d6+3");
            Assert.Matches(@"totalText: 2d6 \+ 3 = \d+", r.Out);
        }
    }
}
