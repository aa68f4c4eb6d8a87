/*
 * Describes one interval by string Start and End, a tooltip and a resource name; only Date is
 * fixed at construction.
 */
using System;

namespace Selriren.Zalvinia.CardReport.Server
{
  public class CategoryIntervalServer
  {
    public CategoryIntervalServer(DateTime date)
    {
      this.Date = date;
    }

    public string Start { get; set; }
    public string End { get; set; }
    public string ToolTipText { get; set; }
    public string ResourceName { get; set; }
    public DateTime Date { get; }

  }
}
