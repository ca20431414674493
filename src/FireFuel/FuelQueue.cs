/*
 * Tracks the fuel in a fire as an ordered list of batches by wood kind, oldest first, so the front
 * batch is the one burning. Add merges new fuel into the last batch when the kind matches.
 * Reconcile brings the total in line with the fire's real fuel amount: unexplained extra fuel is
 * counted as Wood, and consumed fuel is taken from the front. Save and Load use a versioned text
 * form, "1|kind:amount|...".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
namespace FenvoBex.FireFuel
{
	internal sealed class FuelQueue
	{
		private sealed class Batch { public WoodFuel Kind; public double Amount; }
		private readonly List<Batch> batches = new List<Batch>();
		internal double Total { get { double total = 0; foreach (Batch batch in batches) total += batch.Amount; return total; } }
		/// <summary>
		/// An empty queue reports Wood.
		/// </summary>
		internal WoodFuel Burning { get { return batches.Count == 0 ? WoodFuel.Wood : batches[0].Kind;} }
		internal bool OnlyWood { get { foreach (Batch batch in batches) if (batch.Kind != WoodFuel.Wood) return false; return true; } }
		/// <summary>
		/// A queue holding only Wood saves as an empty string.
		/// </summary>
		internal string SaveForWorld() { return OnlyWood ? "" : Save(); }
		internal void Add(WoodFuel kind, double amount)
		{
			if (!Valid(amount) || amount <= 0) return;
			if (batches.Count > 0 && batches[batches.Count - 1].Kind == kind) batches[batches.Count - 1].Amount += amount;
			else batches.Add(new Batch { Kind = kind, Amount = amount });
		}
		internal void Reconcile(double actualFuel)
		{
			if (!Valid(actualFuel) || actualFuel < 0) actualFuel = 0;
			// Differences within 0.00001 are ignored. For Core Wood 2 then Wood 1, a total of 3,
			// an actual value of 2.5 removes 0.5 from the Core Wood batch.
			double delta = actualFuel - Total;
			if (delta > 0.00001) Add(WoodFuel.Wood, delta);
			else if (delta < -0.00001)
			{
				double outstanding = -delta;
				while (batches.Count > 0 && outstanding > 0)
				{
					Batch batch = batches[0]; double removed = Math.Min(batch.Amount, outstanding);
					batch.Amount -= removed; outstanding -= removed;
					// A batch drained to within the tolerance is dropped, so leftover rounding
					// error does not keep a stale kind at the front.
					if (batch.Amount <= 0.00001) batches.RemoveAt(0);
				}
			}
			// An empty fire clears any fraction left below the tolerance.
			if (actualFuel == 0) batches.Clear();
		}
		internal string Save() { return "1" + string.Concat(batches.ConvertAll(b => "|" + ((int)b.Kind).ToString() + ":" + b.Amount.ToString("R", CultureInfo.InvariantCulture))); }
		internal static FuelQueue Load(string text)
		{
			FuelQueue queue = new FuelQueue(); if (string.IsNullOrEmpty(text) || text.Length > 65536) return queue;
			string[] parts = text.Split('|'); if (parts[0] != "1") return queue;
			foreach (string part in parts.Skip(1))
			{
				string[] fields = part.Split(':'); int kind; double amount;
				// One bad part discards the whole queue and returns an empty one, as does text
				// over 65536 characters or a version other than 1.
				if (fields.Length != 2 || !int.TryParse(fields[0], out kind) || kind < 0 || kind > 2 || !double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out amount) || !Valid(amount) || amount <= 0) return new FuelQueue();
				queue.Add((WoodFuel)kind, amount);
			}
			return queue;
		}
		private static bool Valid(double value) { return !double.IsNaN(value) && !double.IsInfinity(value); }
	}
}
