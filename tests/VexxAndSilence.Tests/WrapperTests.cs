using Base3DWrappers;
using Xunit;

namespace VexxAndSilence.Tests
{
    public class WrapperTests
    {
        [Fact]
        public void Placeholder()
        {
            Assert.Equal(1f, Vector3Class.Create(1, 0, 0).X);
        }
    }
}
