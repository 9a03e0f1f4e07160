using System.Threading;
using WindowsRecipes.TaskbarSingleInstance;
using Xunit;

namespace EvlaLinConfigurator.Tests.EvlaLinConfigurator
{
    public class SingleInstanceTests
    {
        [Fact]
        public void SecondStartHandsItsArgumentsToTheFirst()
        {
            string[] Received = null;
            ManualResetEventSlim Arrived = new ManualResetEventSlim();
            SingleInstanceManagerSetup First = new SingleInstanceManagerSetup("SingleInstanceTests")
            {
                ArgumentsHandler = a => { Received = a; Arrived.Set(); }
            };

            using (SingleInstanceManager Manager = SingleInstanceManager.Initialize(First))
            {
                SingleInstanceManager Second = new SingleInstanceManager(new SingleInstanceManagerSetup("SingleInstanceTests"));
                Assert.False(Second.IsFirstInstance);
                Second.Deliver(new[] { "Configurator.exe", "/p", "a b.settings" });
                Second.Dispose();

                Assert.True(Arrived.Wait(5000));
                Assert.Equal(new[] { "Configurator.exe", "/p", "a b.settings" }, Received);
            }

            // Once the first instance ends, the next start is first again.
            SingleInstanceManager Next = new SingleInstanceManager(new SingleInstanceManagerSetup("SingleInstanceTests"));
            Assert.True(Next.IsFirstInstance);
            Next.Dispose();
        }
    }
}
