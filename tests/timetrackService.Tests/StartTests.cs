/*
 * Tests of what the service's constructor does with AppSettings.txt. With no file, or a flag that
 * is not a boolean, the service is left with Logic null. With a full set of slots, it loads the
 * Parameters table and records its version. In cloud mode, CheckCloud lists the accounts, and each
 * account's service opens the database named by its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using time.track;
using Xunit;

namespace timetrackService.Tests
{
    [Collection("service")]
    public class StartTests
    {
        [Fact]
        public void WithoutSettingsTheServiceHasNoLogic()
        {
            // null makes WriteSettings delete the file.
            ServiceFixture.WriteSettings(null);

            var service = new time.track.timetrackService("");

            Assert.Null(service.Logic);
        }

        [Fact]
        public void StartLoadsParametersRecordsTheVersionAndKeepsTheLicenceClosed()
        {
            ServiceFixture.NewDatabase();
            ServiceFixture.Execute("INSERT INTO Parameters (name, value) VALUES ('CompanyName', 'ACME Lda'), ('TimeToCheckOnStart', '3')");
            // 49 slots: the flag slots hold 'False', the two number slots 13 and 21 hold '30', and
            // the rest stay empty.
            string[] slots = Enumerable.Repeat("", 49).ToArray();
            slots[0] = "PT"; slots[1] = "False"; slots[2] = ServiceFixture.ConnectionString(); slots[3] = "False";
            for (int i = 10; i <= 24; i++)
            {
                slots[i] = i == 13 || i == 21 ? "30" : "False";
            }
            slots[41] = slots[42] = slots[47] = "False";
            slots[48] = "http://localhost:1/login";
            ServiceFixture.WriteSettings(slots);

            var service = new time.track.timetrackService("");

            Assert.NotNull(service.Logic);
            Assert.Equal("ACME Lda", service.Logic.Parameters.CompanyName);
            // The value stored as the text '3' is read back as an int.
            Assert.Equal(3, service.Logic.Parameters.TimeToCheckOnStart);
            Assert.Equal("admin", service.Logic.Parameters.UserAutentication.UserName);
            // Starting writes an AppsVersion row named 'Service'.
            Assert.Equal("Service", ServiceFixture.Query("SELECT appName FROM AppsVersion").Rows[0][0]);
            // The login URL in slot 48 is not copied into URLLogin.
            Assert.Equal("", service.URLLogin);
        }

        [Fact]
        public void ANonBooleanInAFlagSlotLeavesTheServiceWithoutLogic()
        {
            ServiceFixture.NewDatabase();
            // 'yes' in slot 1 is not a boolean. The constructor still returns, only without Logic.
            ServiceFixture.WriteSettings("PT", "yes", ServiceFixture.ConnectionString(), "False");

            var service = new time.track.timetrackService("");

            Assert.Null(service.Logic);
        }

        [Fact]
        public void CloudModeListsOnlyActiveUnexpiredCloudAccountsEachOnItsOwnDatabase()
        {
            ServiceFixture.NewDatabase();
            ServiceFixture.NewDatabase("acc1");
            string tomorrow = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");
            string yesterday = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");
            // Of the five accounts, only the active, unexpired TIMETRACK_CLOUD ones are listed.
            // ModuleService does not filter them; it is carried as the flag after the '|'.
            ServiceFixture.Execute(string.Format(@"INSERT INTO Accounts (Account_id, AccountType_id, state, ModuleService, ExpirationDate) VALUES
                ('acc1', 'TIMETRACK_CLOUD', 1, 1, '{0}'), ('acc2', 'TIMETRACK_CLOUD', 1, 0, '{0}'), ('expired', 'TIMETRACK_CLOUD', 1, 1, '{1}'),
                ('inactive', 'TIMETRACK_CLOUD', 0, 1, '{0}'), ('other', 'OTHER', 1, 1, '{0}')", tomorrow, yesterday));
            // Slot 3 'True' turns on cloud mode, where Accounts is read from the settings'
            // database.
            ServiceFixture.WriteSettings("PT", "False", ServiceFixture.ConnectionString(), "True");

            Assert.True(time.track.timetrackService.CheckCloud(out List<string> clients));
            Assert.Equal(new[] { "acc1|True", "acc2|False" }, clients.OrderBy(c => c));

            // The account id becomes the Initial Catalog, and the version row goes into that
            // account's own database.
            var service = new time.track.timetrackService("acc1");
            Assert.Contains("Initial Catalog=acc1", service.Logic.ConnectionString);
            Assert.Equal(1, Convert.ToInt32(ServiceFixture.Query("SELECT COUNT(*) FROM AppsVersion", "acc1").Rows[0][0]));
        }
    }
}
