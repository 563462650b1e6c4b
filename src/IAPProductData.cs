/*
 * Holds one in-app purchase product row from CSV, with store-specific ids and rewards. Once
 * m_Product is set to a Unity IAP Product, the price and title come from the store's localized
 * metadata. Before that, the CSV price and a dictionary phrase for the product id are used.
 */
using UnityEngine.Purchasing;

public class IAPProductData
{
    public int m_PremiumReward;

    public int m_SunshineSecs;

    public Product m_Product;

    public string m_ProductId = string.Empty;

    public string m_BadgePhrase = string.Empty;

    private string m_Price = string.Empty;

    public string m_AppleGoogleId = string.Empty;

    public string m_AmazonId = string.Empty;

    public IAPProductData(CSVDatabase.CSVRow entry)
    {
        this.m_ProductId = entry.GetString("ID");
        this.m_PremiumReward = entry.GetInteger("PremiumReward", 0);
        this.m_SunshineSecs = entry.GetInteger("SunshineSecs", 0);
        this.m_Price = entry.GetString("Price");
        this.m_BadgePhrase = entry.GetString("BadgePhrase");
        this.m_AppleGoogleId = entry.GetString("AppleGoogleID");
        this.m_AmazonId = entry.GetString("AmazonID");
    }

    public string GetPrice()
    {
        if (this.m_Product != null)
        {
	        return this.m_Product.metadata.localizedPriceString;
        }
        return m_Price;
    }

    public string GetTitle()
    {
	    if (this.m_Product != null)
	    {
		    string title = this.m_Product.metadata.localizedTitle;
		    // Cuts the title at the first '(' when it contains both brackets, e.g. "100 Gems
		    // (Game)" becomes "100 Gems" after Trim.
		    if (title.Contains("(") && title.Contains(")"))
		    {
			    int bracketIndex = title.IndexOf('(');
			    title = title.Substring(0, bracketIndex);
		    }
		    return title.Trim();
	    }
	    return Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase(this.m_ProductId);
    }
}
