using UnityEngine;

/// <summary>
/// Holds the medallion prices of the things the game sells for its own currency: spell slots,
/// spells and hero revives. The prices come as one flat table, from the server's "Shop" array at
/// login or from the offline table in User.LoadDataFromPrefs, in this order (29 entries):
///   0 spellSlot1, 1 spellSlot2, 2 reviveHeroMap, 3-11 not read by the game,
///   12 spellBase, 13-24 spell_1 .. spell_12, 25-27 not read by the game, 28 reviveHeroPerMinute.
/// An entry that is missing or does not parse keeps the price it had.
/// </summary>
public class PriceManager : MonoBehaviour
{
	public static PriceManager Instance { get; private set; }

	// Price of the second and third spell slot of a hero.
	public int spellSlot1 = 40;
	public int spellSlot2 = 90;

	// A revive costs reviveHeroMap plus reviveHeroPerMinute for every started minute of down time.
	public int reviveHeroMap = 25;
	public int reviveHeroPerMinute = 10;

	// A spell costs spellBase plus its own price; the numbers follow the spell_N localisation keys.
	public int spellBase = 50;
	public int spell_1 = 50;
	public int spell_2 = 0;
	public int spell_3 = 0;
	public int spell_4 = 0;
	public int spell_5 = 50;
	public int spell_6 = 0;
	public int spell_7 = 50;
	public int spell_8 = 0;
	public int spell_9 = 0;
	public int spell_10 = 0;
	public int spell_11 = 0;
	public int spell_12 = 0;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		Instance = null;
	}

	public void UpdatePrices( string[] in_prices )
	{
		SetPrice( in_prices, 0, ref spellSlot1 );
		SetPrice( in_prices, 1, ref spellSlot2 );
		SetPrice( in_prices, 2, ref reviveHeroMap );
		SetPrice( in_prices, 12, ref spellBase );
		SetPrice( in_prices, 13, ref spell_1 );
		SetPrice( in_prices, 14, ref spell_2 );
		SetPrice( in_prices, 15, ref spell_3 );
		SetPrice( in_prices, 16, ref spell_4 );
		SetPrice( in_prices, 17, ref spell_5 );
		SetPrice( in_prices, 18, ref spell_6 );
		SetPrice( in_prices, 19, ref spell_7 );
		SetPrice( in_prices, 20, ref spell_8 );
		SetPrice( in_prices, 21, ref spell_9 );
		SetPrice( in_prices, 22, ref spell_10 );
		SetPrice( in_prices, 23, ref spell_11 );
		SetPrice( in_prices, 24, ref spell_12 );
		SetPrice( in_prices, 28, ref reviveHeroPerMinute );
	}

	/// <summary>
	/// The server sends the same table as a JSON array of numbers.
	/// </summary>
	public void UpdatePrices( SimpleJSON.JSONArray in_prices )
	{
		string[] prices = new string[in_prices.Count];
		for( int i = 0; i < prices.Length; i++ )
		{
			prices[i] = in_prices[i].Value;
		}
		UpdatePrices( prices );
	}

	void SetPrice( string[] in_prices, int in_index, ref int out_price )
	{
		int price;
		if( in_prices != null && in_index < in_prices.Length && int.TryParse( in_prices[in_index], out price ) )
		{
			out_price = price;
		}
	}
}
