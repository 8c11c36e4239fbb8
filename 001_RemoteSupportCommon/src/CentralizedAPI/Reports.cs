using System;

namespace CentralizedAPI.Reports
{
    public class SumUpReportResponse
    {
        public int SessionCount { get; set; }
    }

    public class DetailedSession
    {
        public int Id { get; set; }
        public string ComputerId { get; set; }
        public DateTime Date { get; set; }
        public string Comment { get; set; }
    }
}
