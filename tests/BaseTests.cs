using Xunit;
namespace JALMENIA.Tests
{
    public class Smoke
    {
        [Fact]
        public void Runs() { Assert.Equal(System.IO.Path.Combine("a","b"), "a/b"); }
    }
}
