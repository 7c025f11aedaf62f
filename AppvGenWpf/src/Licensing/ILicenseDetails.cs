using System.Collections.Generic;

namespace AppvGenWpf.Licensing
{
	public interface ILicenseDetails
	{
        /// <summary>
        /// Stored as a number; the ResellerId enum below gives the named values.
        /// </summary>
        uint ResellerId { get; set; }
        uint PurchaseId { get; set; }
		/// <summary>
		/// Read-only, unlike the other members, which callers may set.
		/// </summary>
		bool IsLicensed { get; }
        string PurchaseDate { get; set; }
        string SubscriptionDate { get; set; }
        /// <summary>
        /// A licence can cover several products, so identifiers are held as a list.
        /// </summary>
        List<uint> ProductIds { get; set; }
        uint Quantity { get; set; }
        string RegName { get; set; }
        string Version { get; set; }
        /// <summary>
        /// Days until the subscription ends; int.MaxValue when it never ends.
        /// </summary>
        int DaysLeft { get; }
        /// <summary>
        /// "day" or "days", as DaysLeft is read.
        /// </summary>
        string DayLeft { get; }
        bool IsShowingOnStart { get; set; }
	}

    public enum InternalProductId
	{
		AppVGenerator,
		MsiGenerator
	}

	public enum ResellerId
	{
		Tordadex,
        ShareIt
	}
}
