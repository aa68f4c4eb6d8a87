/*
 * Holds category intervals so that each Start/End pair appears once; adding a repeated pair
 * appends its tooltip to the stored item instead.
 */
using System;

namespace Selriren.Zalvinia.CardReport.Server
{
  public class CategoryIntervalCollectionServer : System.Collections.ObjectModel.ObservableCollection<CategoryIntervalServer>
  {
    public void Add(CategoryIntervalServer interval)
    {
      bool intervalExists = false;
      foreach (CategoryIntervalServer item in this)
      {
        if (item.Start == interval.Start && item.End == interval.End)
        {
          intervalExists = true;
          // For example, tooltips "A" then "B" for one pair become "A", a newline, then "B".
          item.ToolTipText += Environment.NewLine + interval.ToolTipText;
          break;
        }
      }
      if (!intervalExists)
      {
        base.Add(interval);
      }
    }

  }
}
