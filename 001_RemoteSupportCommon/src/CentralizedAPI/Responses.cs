using System;

namespace CentralizedAPI.Responses
{
    public class LoginRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class RegisterRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string SubscriptionKey { get; set; }
    }

    public class LoginResponse
    {
        public string SignatureKey { get; set; }
        public Guid SignatureGuid { get; set; }
    }

    /// <summary>
    /// The server's error details; Message is empty when the call succeeded.
    /// </summary>
    public class ExceptionResponse
    {
        public string Message { get; set; }
    }

    public class GetComputerResponse
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string RelayUrl { get; set; }
        public bool UnattendedEnabled { get; set; }
    }

    public class AccountComputerResponse
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string RemoteSupportId { get; set; }
    }

    public class ClientUserInfoResponse
    {
        public string UserName { get; set; }
        public string DisplayName { get; set; }
    }

    public class ChangeSessionCommentRequest
    {
        public string Comment { get; set; }
    }

    public class ResetPasswordRequest
    {
        public string Token { get; set; }
        public string Password { get; set; }
    }
}
