/*
 * Checks that while one QESingleInstance holds a lock path a second Attach on it fails, and that
 * it succeeds once the first detaches; a GUID in the file name keeps runs apart.
 */
using QECommon;
using Xunit;

namespace QECommon.Tests
{
    public class SingleInstanceTests
    {
        [Fact]
        public void SecondInstanceIsRefusedUntilTheFirstDetaches()
        {
            string lockPath = Path.Combine(Path.GetTempPath(), $"qe-single-{Guid.NewGuid():N}.lock");
            var first = new QESingleInstance();
            var second = new QESingleInstance();
            Assert.True(first.Attach(lockPath));
            Assert.False(second.Attach(lockPath));
            first.Detach();
            Assert.True(second.Attach(lockPath));
            second.Detach();
        }
    }
}
