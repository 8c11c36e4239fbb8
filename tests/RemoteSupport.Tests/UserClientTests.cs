using CentralizedAPI.Responses;
using RemoteSupportCommon;
using RemoteSupportCommon.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace RemoteSupport.Tests
{
    /// <summary>
    /// Starts the central service stand-in (stubs/CentralServiceStub) on a free port of 127.0.0.1
    /// and points Api.BaseUrl at it, before UserClient is first used.
    /// </summary>
    public sealed class CentralServiceFixture : IDisposable
    {
        private readonly Process stub;
        private readonly List<string> output = new List<string>();

        public CentralServiceFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            stub = Process.Start(new ProcessStartInfo("mono", $"CentralServiceStub.exe {port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            });
            stub.OutputDataReceived += (sender, e) => { lock (output) { if (e.Data != null) output.Add(e.Data); } };
            stub.BeginOutputReadLine();
            WaitForLine("Central service stand-in listening");
            Environment.SetEnvironmentVariable("REMOTESUPPORT_API_URL", $"http://127.0.0.1:{port}");
        }

        public string WaitForLine(string start)
        {
            for (int i = 0; i < 200; i++)
            {
                lock (output)
                {
                    string line = output.LastOrDefault(l => l.StartsWith(start));
                    if (line != null)
                    {
                        return line;
                    }
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("The stand-in did not print: " + start);
        }

        public void Dispose()
        {
            stub.Kill();
            stub.Dispose();
        }
    }

    public class UserClientTests : IClassFixture<CentralServiceFixture>
    {
        private readonly CentralServiceFixture service;
        private readonly string user = "user-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public UserClientTests(CentralServiceFixture service)
        {
            this.service = service;
            Assert.StartsWith("http://127.0.0.1:", Api.BaseUrl);
            GlobalSettings.MachineId = Guid.NewGuid().ToString();
        }

        private async Task RegisterAndLogin()
        {
            Assert.Null((await UserClient.RegisterAsync(user, "pw")).Message);
            Assert.True(await UserClient.UserLoginAsync(user, "pw"));
        }

        [Fact]
        public async Task RegisterLoginAndLogout()
        {
            await RegisterAndLogin();
            Assert.Equal($"The user {user} already exists", (await UserClient.RegisterAsync(user, "other")).Message);
            string key = GlobalSettings.SignatureKey;
            Assert.False(await UserClient.UserLoginAsync(user, "wrong"));
            Assert.Equal(key, GlobalSettings.SignatureKey);
            GlobalSettings.SignatureKey = "not the key";
            Assert.Null(await UserClient.GetUserComputersAsync());
            GlobalSettings.SignatureKey = key;

            Assert.True(await UserClient.LogoutAsync());
            // The server forgot the key: a signed call is refused, and so is an unsigned one.
            Assert.False(await UserClient.LogoutAsync());
            GlobalSettings.SignatureKey = "";
            Assert.Null(await UserClient.GetUserComputersAsync());
        }

        [Fact]
        public async Task ComputersAreClaimedListedEditedAndDeleted()
        {
            await RegisterAndLogin();
            string machineId = GlobalSettings.MachineId;
            Assert.True(await UserClient.NotifyUnattendedEnabledAsync(machineId, true));
            GetComputerResponse current = await UserClient.GetCurrentComputerAsync();
            Assert.Equal(user, current.UserName);
            Assert.True(current.UnattendedEnabled);
            Assert.NotNull((await UserClient.GetComputerRelayAsync(machineId)).RelayUrl);
            Assert.Null(await UserClient.GetComputerRelayAsync("unclaimed-computer"));

            Assert.Empty(await UserClient.GetUserComputersAsync());
            AccountComputerResponse added = await UserClient.AddOrEditUserComputerAsync(new AccountComputerResponse { Name = "Office", RemoteSupportId = machineId });
            Assert.NotEqual(0, added.Id);
            added.Name = "Home";
            Assert.Equal("Home", (await UserClient.AddOrEditUserComputerAsync(added)).Name);
            AccountComputerResponse listed = Assert.Single(await UserClient.GetUserComputersAsync());
            Assert.Equal(added.Id, listed.Id);
            Assert.Equal("Home", listed.Name);

            Assert.True(await UserClient.DeleteUserComputerAsync(added.Id));
            Assert.False(await UserClient.DeleteUserComputerAsync(added.Id));
            Assert.Empty(await UserClient.GetUserComputersAsync());
        }

        [Fact]
        public async Task UserInfoLogsInAsTheMachineOnUnauthorized()
        {
            await RegisterAndLogin();
            Assert.True(await UserClient.LogoutAsync());
            UserClient.userInfo = null;
            UserClient.IsLoggedIn = false;

            await UserClient.RefreshUserInfoAsync();
            Assert.True(UserClient.IsLoggedIn);
            Assert.Equal(user, UserClient.userInfo.UserName);
            Assert.True(await UserClient.ChangeUserInfoAsync(new ClientUserInfoResponse { UserName = user, DisplayName = "Help Desk" }));
            await UserClient.RefreshUserInfoAsync();
            Assert.Equal("Help Desk", UserClient.userInfo.DisplayName);

            // A computer that no user claimed cannot log in: userInfo and IsLoggedIn stay as they are.
            Assert.True(await UserClient.LogoutAsync());
            GlobalSettings.MachineId = Guid.NewGuid().ToString();
            UserClient.IsLoggedIn = false;
            await UserClient.RefreshUserInfoAsync();
            Assert.False(UserClient.IsLoggedIn);
            Assert.Equal("Help Desk", UserClient.userInfo.DisplayName);
        }

        [Fact]
        public async Task ReportsCountSessionsBetweenTicks()
        {
            await RegisterAndLogin();
            await UserClient.GetComputerRelayAsync(GlobalSettings.MachineId);
            await UserClient.GetComputerRelayAsync(GlobalSettings.MachineId);
            DateTime yesterday = DateTime.Now.AddDays(-1), tomorrow = DateTime.Now.AddDays(1);

            Assert.Equal(2, (await UserClient.GetSumUpReport("today")).SessionCount);
            Assert.Equal(2, (await UserClient.GetSumUpReport("custom", yesterday, tomorrow)).SessionCount);
            Assert.Equal(0, (await UserClient.GetSumUpReport("custom", tomorrow)).SessionCount);
            Assert.Equal(0, (await UserClient.GetSumUpReport("custom", null, yesterday)).SessionCount);
            // Dates are sent for the custom report only.
            Assert.Equal(2, (await UserClient.GetSumUpReport("week", tomorrow)).SessionCount);

            var sessions = await UserClient.GetReport(yesterday);
            Assert.Equal(2, sessions.Count);
            Assert.Empty(await UserClient.GetReport(tomorrow));
            Assert.True(await UserClient.ChangeSessionComment(sessions[0].Id, "Printer fixed"));
            Assert.False(await UserClient.ChangeSessionComment(-1, "nothing"));
            Assert.Equal("Printer fixed", (await UserClient.GetReport()).Single(s => s.Id == sessions[0].Id).Comment);
        }

        [Fact]
        public async Task PasswordIsResetWithTheMailedToken()
        {
            await RegisterAndLogin();
            Assert.Equal("Unknown user", (await UserClient.CreateResetPasswordToken("nobody-" + user)).Message);
            Assert.Null((await UserClient.CreateResetPasswordToken(user)).Message);
            string token = service.WaitForLine($"Reset password token for {user}: ").Split(' ').Last();

            Assert.Null((await UserClient.ResetPassword("new pw", token)).Message);
            Assert.Equal("Unknown or used token", (await UserClient.ResetPassword("again", token)).Message);
            Assert.False(await UserClient.UserLoginAsync(user, "pw"));
            Assert.True(await UserClient.UserLoginAsync(user, "new pw"));
        }
    }
}
