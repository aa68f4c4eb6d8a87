/*
 * Stores dated intervals with text bounds, and gathers them in a collection that merges any
 * interval whose start and end match an existing entry, appending its tooltip on a new line.
 */
using System;
using System.Collections.ObjectModel;

namespace Selriren.Zalvinia.DeviceReport.Server
{
	public class CategoryIntervalServer
	{
		public CategoryIntervalServer(DateTime date)
		{
			Date = date;
		}


		public string Start { get; set; }

		public string End { get; set; }

		public string ToolTipText { get; set; }

		public string ResourceName { get; set; }

		public DateTime Date { get; }
	}

	public class CategoryIntervalCollectionServer : ObservableCollection<CategoryIntervalServer>
	{
		/// <summary>
		/// Being declared new, this merging runs only when called through this type; calls through
		/// the base or interface type add duplicates.
		/// </summary>
		public new void Add(CategoryIntervalServer interval)
		{
			bool intervalExists = false;

			foreach (var intervalItem in this)
			{
				// Date and ResourceName are not compared, so the matched entry keeps its own
				// values.
				if (intervalItem.Start == interval.Start && intervalItem.End == interval.End)
				{
					intervalExists = true;
					intervalItem.ToolTipText += Environment.NewLine + interval.ToolTipText;

					break;
				}
			}

			if (!intervalExists)
				base.Add(interval);
		}
	}
}
