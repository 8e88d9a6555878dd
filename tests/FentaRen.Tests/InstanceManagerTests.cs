/*
 * Registers a single instance under a fresh name, then registers again under the same name, and
 * expects the second call to fail while the first call's handler receives the process's
 * command-line arguments.
 */
using System;
using System.Threading;
using Ralbevel.InstanceManager;
using Xunit;

namespace FentaRen.Tests
{
    public class InstanceManagerTests
    {
        [Fact]
        public void SecondInstance_ReturnsFalse_AndHandsItsCommandLineToTheFirst()
        {
            string sName = "FentaRenTest_" + Guid.NewGuid().ToString("N");
            string[] aReceived = null;
            ManualResetEvent received = new ManualResetEvent(false);

            Assert.True(ApplicationInstanceManager.CreateSingleInstance(sName, (sender, args) =>
            {
                aReceived = args.CommandLineArgs;
                received.Set();
            }));
            Assert.False(ApplicationInstanceManager.CreateSingleInstance(sName, (sender, args) => { }));

            // The handler can run later on another thread, so the test waits up to 10 s before
            // reading aReceived.
            Assert.True(received.WaitOne(10000));
            Assert.Equal(Environment.GetCommandLineArgs(), aReceived);
        }
    }
}
