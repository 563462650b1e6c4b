using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jet;

/// <summary>
/// In-app purchase products from Resources/Data/IAP.txt (columns in IAPProductData), in file order.
/// </summary>
public class IAPDatabase : Singleton<IAPDatabase>
{
	public const string IAP_PATH = "Data/IAP";

	private Dictionary<string, IAPProductData> m_Products = new Dictionary<string, IAPProductData>();

	private List<string> m_ProductIds = new List<string>();

	private IAPDatabase()
	{
		CSVDatabase csv = new CSVDatabase(IAP_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			IAPProductData product = new IAPProductData(row);
			if (product.m_ProductId.Length > 0 && !m_Products.ContainsKey(product.m_ProductId))
			{
				m_Products.Add(product.m_ProductId, product);
				m_ProductIds.Add(product.m_ProductId);
			}
		}
	}

	public ReadOnlyCollection<string> GetProductIds()
	{
		return m_ProductIds.AsReadOnly();
	}

	/// <summary>
	/// The product with this id, or null.
	/// </summary>
	public IAPProductData GetProductData(string productId)
	{
		IAPProductData product;
		if (productId != null && m_Products.TryGetValue(productId, out product))
		{
			return product;
		}
		return null;
	}
}
