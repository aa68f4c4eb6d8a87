using System;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization;
using Selriren.Zalvinia.CardReport.Common;

namespace Selriren.Zalvinia.CardReport.Server
{
  [DataContract]
  public class ActivityItem
  {
    [DataMember]
    public DateTime Date { get; set; }
    [DataMember]
    public TimeSpan RestTime { get; set; }
    [DataMember]
    public TimeSpan ReadyTime { get; set; }
    [DataMember]
    public TimeSpan WorkTime { get; set; }
    [DataMember]
    public TimeSpan DrivingTime { get; set; }
    [DataMember]
    public Int32 DisturbancesCount { get; internal set; }

    public ActivityItem(DateTime date)
    {
      Date = date;
      RestTime = TimeSpan.Zero;
      ReadyTime = TimeSpan.Zero;
      WorkTime = TimeSpan.Zero;
      DrivingTime = TimeSpan.Zero;
    }
  }
}
