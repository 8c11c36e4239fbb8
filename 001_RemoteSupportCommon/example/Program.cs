using RemoteSupportCommon;
using RemoteSupportCommon.Messages;
using RemoteSupportCommon.Settings;
using System;

namespace RemoteSupportCommonExample
{
    /// <summary>
    /// Registers and logs in a user against the central service at Api.BaseUrl (the setting
    /// REMOTESUPPORT_API_URL points it at the stand-in), lists the user's computers and prints one
    /// translated status text.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: RemoteSupportCommonExample.exe <user name> <password>");
                return 2;
            }
            if (string.IsNullOrEmpty(GlobalSettings.MachineId))
            {
                GlobalSettings.MachineId = Guid.NewGuid().ToString();
            }
            Console.WriteLine($"Central service: {Api.BaseUrl}");
            var register = UserClient.RegisterAsync(args[0], args[1]).Result;
            Console.WriteLine($"Register: {register?.Message ?? "done"}");
            if (!UserClient.UserLoginAsync(args[0], args[1]).Result)
            {
                Console.WriteLine("Login failed");
                return 1;
            }
            Console.WriteLine($"Logged in as {args[0]}; this computer is {GlobalSettings.MachineId}");
            var computers = UserClient.GetUserComputersAsync().Result;
            Console.WriteLine($"Computers: {computers.Count}");
            foreach (var computer in computers)
            {
                Console.WriteLine($"  {computer.Id} {computer.Name} {computer.RemoteSupportId}");
            }
            Console.WriteLine(new CannotConnectMessage(CannotConnectReason.SharerIsNotConnected).GetTextReason());
            return 0;
        }
    }
}
