/*
 * xUnit tests of the named event queue, the registry-backed credential store and the update-target
 * lookup. Each test gets its own TestEnvironment, and the lookup test resets the static path it
 * sets.
 */
namespace Installer.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using InstGlobal;
    using InstGlobal.Queues;
    using InstGlobal.UserAuth;

    using InstInterface;

    using Xunit;

    public class GlobalTests : TestEnvironment
    {
        [Fact]
        public void QueueRunsActionsInOrderAndSurvivesAThrowingOne()
        {
            var queue = new DefaultEventQueue("TestQueue", 2);
            var done = new List<int>();
            var finished = new ManualResetEventSlim();

            queue.Enqueue(() => done.Add(1));
            queue.Enqueue(() => { throw new InvalidOperationException(); });
            queue.Enqueue(() => done.Add(2));
            // Adds 3 only when run on a thread named after the queue, else -1, so the final
            // equality also proves which thread ran it.
            queue.Enqueue(() => done.Add(Thread.CurrentThread.Name == "TestQueue" ? 3 : -1));
            // Enqueued last, so once it fires every earlier action has run if order holds; the
            // throwing action must neither stop the queue nor add an entry.
            queue.Enqueue(finished.Set);

            // Waits at most 5000 ms, so a stuck queue fails the test instead of hanging it.
            Assert.True(finished.Wait(5000));
            Assert.Equal(new[] { 1, 2, 3 }, done);
        }

        [Fact]
        public void UserStoreRoundTripsAndAnswersNullWhenEmpty()
        {
            // Expects null before anything is stored under these three arguments.
            Assert.Null(UserAuthInfo.GetAuthInfoFromRegistry("CyneRex", "CN", "Nortaria standard"));

            UserAuthInfo.StoreAuthInfoToRegistry("CyneRex", "CN", "Nortaria standard", new User { Login = "a@b.cn", Password = "p", PasswordHash = "h", UserId = "7" });
            var user = UserAuthInfo.GetAuthInfoFromRegistry("CyneRex", "CN", "Nortaria standard");

            // Password is left out of the comparison; login, hash and id must round-trip.
            Assert.Equal(new[] { "a@b.cn", "h", "7" }, new[] { user.Login, user.PasswordHash, user.UserId });
        }

        [Fact]
        public void UpdatedProductIsTheOneUnderInputPathElseTheNewestOlder()
        {
            var products = new List<ProductDescription>
            {
                new ProductDescription { Version = "0.8.0.0", InstallDir = @"D:\Soft\CN\Nortaria standard\0.8.0.0" },
                new ProductDescription { Version = "0.9.0.0beta2", InstallDir = @"C:\Soft\CN\Nortaria standard\0.9.0.0beta2" },
                new ProductDescription { Version = "2.0.0.0", InstallDir = @"C:\Soft\CN\Nortaria standard\2.0.0.0" }
            };
            ProductInstructionStatusEnum status;
            PageName page;

            try
            {
                SilentInstallerService.InputInstallPath = null;
                Assert.Equal("0.9.0.0beta2", SilentInstallerService.GetUpdatedProduct(products, new Version("1.0.0.0"), out status, out page).Version);
                Assert.Equal(ProductInstructionStatusEnum.UpdateOnlyModeAuth, status);
                Assert.Equal(PageName.LoginPage, page);

                // The lower-case prefix still matches D:\Soft because case is ignored, leaving
                // only 0.8.0.0.
                SilentInstallerService.InputInstallPath = @"d:\soft";
                Assert.Equal("0.8.0.0", SilentInstallerService.GetUpdatedProduct(products, new Version("1.0.0.0"), out status, out page).Version);
            }
            finally
            {
                SilentInstallerService.InputInstallPath = null;
            }
        }
    }
}
