using Xunit;

namespace ZenlaRia.Tests
{
    public class ValueDataTests
    {
        [Fact]
        public void JointLimitsKeepOneToleranceInside()
        {
            // As JointValueUI.UpdateDataLimite sets them from the engine's upper and lower limits.
            var data = new ValueData { max = 100, min = -100 };
            Assert.Equal(90, data.max_error);
            Assert.Equal(-90, data.min_error);
        }
    }
}
