namespace RemoteSupportCommon
{
    using System;
    using Newtonsoft.Json;
    
    
    #region JsonPostResponse
    
    public class JsonPostResponse
    {
        [JsonProperty("Status")]
        public string Status { get; set; }
        
        [JsonProperty("Error")]
        public string Error { get; set; }
    }
    
    #endregion
    
    
    #region ComputerActionPostMessage
    
    public class ComputerActionPostMessage : JsonPostResponse
    {
        [JsonProperty("ComputerGuid")]
        public string ComputerGuid { get; set; }
        
        [JsonProperty("ComputerName")]
        public string ComputerName { get; set; }
        
        [JsonProperty("AgentSessionId")]
        public string AgentSessionId { get; set; }
    }
    
    #endregion
    
    
    #region ComputerEventMessage
    
    public class ComputerEventMessage
    {
        [JsonProperty("Text")]
        public string Text { get; set; }
        
        [JsonProperty("Type")]
        public TextType Type { get; set; }
        
        [JsonProperty("WorkingDirectory")]
        public string WorkingDirectory { get; set; }
        
        [JsonProperty("OutputId")]
        public uint OutputId { get; set; }

        public enum TextType : byte
        {
            StandardInput = 0,
            StandardOutput = 1,
            ErrorOutput = 2,
        }
    }

    #endregion
    
    
    #region ComputerEventPostMessage
    
    public class ComputerEventPostMessage : JsonPostResponse
    {
        [JsonProperty("ComputerGuid")]
        public string ComputerGuid { get; set; }
        
        [JsonProperty("ClientId")]
        public string ClientId { get; set; }
        
        [JsonProperty("Message")]
        public ComputerEventMessage Message { get; set; }
    }
    
    #endregion
    
    
    #region CreateComputerPostResponse
    
    public class CreateComputerPostResponse : JsonPostResponse
    {
        [JsonProperty("ComputerGuid")]
        public string ComputerGuid { get; set; }
    }
    
    #endregion
    
    
    #region GetCodeResponse
    
    public class GetCodeResponse : JsonPostResponse
    {
        [JsonProperty("RelayUrl")]
        public string RelayURL { get; set; }
        
        [JsonProperty("RoomGuid")]
        public string RoomGuid { get; set; }
    }
    
    #endregion
}
