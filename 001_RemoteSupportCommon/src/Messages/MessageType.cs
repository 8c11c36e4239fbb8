namespace RemoteSupportCommon.Messages
{
    public enum MessageType : byte
    {
        SharerConnection = 0x01,
        CannotConnect = 0x0A,
        SharerInfo = 0x0C,
        SharerMouse = 0x0D,
        ClipboardChanged = 0x0E,
        MouseInput = 0x0F,
        SharerHasLeft = 0x11,
        SharerSessionSwitch = 0x12,
        ChangeMonitor = 0x13,
        NoViewerLeft = 0x14,
        SendCommand = 0x15,
        CannotCaptureSession = 0x16,
        ViewerConnection = 0x17,
        VideoQuality = 0x18,
        LicenseIsTrial = 0x19,
        ValidatePassword = 0x1A,
        MemoryDump = 0x1B,
        MemoryDumpResponse = 0x1C,
        UnattendedInitialization = 0x41,
        UnattendedKeepAlive = 0x42,
        UnattendedIncomingSession = 0x43,
        UnattendedCommandEvent = 0x44
    }

    public enum CannotConnectReason : byte
    {
        SharerAlreadyExist = 0x01,
        TooManyConnectionFromDifferentAgent = 0x02,
        TooManyConnectionFromDifferentComputerName = 0x03,
        TooManyConnectionFromSameComputerName = 0x04,
        InvalidLicense = 0x05,
        TrialExpired = 0x06,
        UnauthenticatedSession = 0x07,
        UnattendedComputerNotRegistered = 0x08,
        UnattendedIdAlreadyExist = 0x09,
        SharerIsNotConnected = 0x0A,
        InvalidPassword = 0x0B,
        UnattendedServiceNotStarted = 0x0C
    }

    public enum CommandName : byte
    {
    }

    public enum CursorType : byte
    {
    }

    public enum SharerInfoMessageType : byte
    {
    }
}
