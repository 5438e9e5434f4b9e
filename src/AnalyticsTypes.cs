/*
 * Event payloads for analytics, each flattening its fields into string pairs under fixed key names
 * through asDictionary. Values come from ToString, so enums give their member names and BigDouble
 * gives its own text form. A null spendType, spendDetail, incomeType or incomeDetail is stored as
 * a null value.
 */
using System.Collections.Generic;

public class AdWatched
{
	public AdService.GARLEFENShowResult result;
	public AdNetwork network;
	public AdPlacement placement;

	/// <summary>
	/// Builds a new dictionary on every call, so a caller may change the result without affecting
	/// this object.
	/// </summary>
	public Dictionary<string, string> asDictionary()
	{
		return new Dictionary<string, string>
		{
			{ "Placement", placement.ToString() },
			{ "Network", network.ToString() },
			{ "Result", result.ToString() }
		};
	}
}

public class FundsSpent
{
	public Big.BigDouble price;
	public GameService.CurrencyType currency;
	public string spendType;
	public string spendDetail;

	public Dictionary<string, string> asDictionary()
	{
		return new Dictionary<string, string>
		{
			{ "SpendAmount", price.ToString() },
			{ "SpendCurrency", currency.ToString() },
			{ "SpendType", spendType },
			{ "SpendDetail", spendDetail }
		};
	}
}

public class FundsGained
{
	public Big.BigDouble funds;
	public GameService.CurrencyType currency;
	public string incomeType;
	public string incomeDetail;

	public Dictionary<string, string> asDictionary()
	{
		return new Dictionary<string, string>
		{
			{ "IncomeAmount", funds.ToString() },
			{ "IncomeCurrency", currency.ToString() },
			{ "IncomeType", incomeType },
			{ "IncomeDetail", incomeDetail }
		};
	}
}
