using UnityEngine;
using System;
using System.Collections.ObjectModel;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using Jet;
using DeltaDNA;
using Debug = Jet.Debug;
using Product = UnityEngine.Purchasing.Product;

public class IAPManager : IStoreListener
{
	#region VariableDeclarations
	static private IAPManager m_Instance;

	private IStoreController m_StoreController;          
	private IExtensionProvider m_StoreExtensionProvider; 
	private string m_CurrencyCode = String.Empty;
	
	#endregion
	private IAPManager()
	{
	}

	public static IAPManager Instance()
    {
        if (m_Instance == null)
        {
			m_Instance = new IAPManager();
        }

        return m_Instance;
    }

	public void InitializeProducts()
	{
		if (IsInitialized())
		{
			Debug.LogWarning("IAPManager: Attempted to InitializeProducts when already initialized");
			return;
		}

		var builder = ConfigurationBuilder.Instance( StandardPurchasingModule.Instance() );

		ReadOnlyCollection<string> ids = IAPDatabase.Instance().GetProductIds();

		for(int i = 0, nProducts = ids.Count; i < nProducts; i++)
		{
			IAPProductData productData = IAPDatabase.Instance().GetProductData(ids[i]);

			string productId = productData.m_ProductId;
			string appleGoogleId = productData.m_AppleGoogleId;
			string amazonId = productData.m_AmazonId;

			IDs productIds = new IDs();
			productIds.Add(appleGoogleId, new string[] { AppleAppStore.Name, GooglePlay.Name, AmazonApps.Name });

			builder.AddProduct(productId, ProductType.Consumable, productIds);
		}

		UnityPurchasing.Initialize(this, builder);
	}

	public bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

	public void RestorePurchases()
	{
		if (!IsInitialized())
		{
			Debug.LogWarning("IAPManager: Attempted to RestorePurchases when not initialized");
			return;
		}
		
		if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.OSXPlayer)
		{
			Debug.LogWarning("IAPManager: RestorePurcahses is only available on iOS");
			return;
		}
		   
		var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
		apple.RestoreTransactions((result) => {
			Debug.Log("IAPManager: RestorePurchases continuing. " + result + ". If no further messages, no purchases available to restore.");
		});
	}


	public void PurchaseById(string productGameId)
	{
		if (!IsInitialized())
		{
			Debug.LogError("IAPManager: Attempted to PurchaseById when not initialized");
			return;
		}

		try
		{
			var product = GetProductById(productGameId);
			
			if (product != null && product.availableToPurchase)
			{
				Debug.Log("IAPManager: Attempting purchase of " + product.definition.storeSpecificId);
				m_StoreController.InitiatePurchase(product);
			}
			else if (product == null)
			{
				Debug.LogError("IAPManager: PurchaseById FAILED. Product not found " + productGameId);
			}
			else if (!product.availableToPurchase)
			{
				Debug.LogError("IAPManager: PurchaseById FAILED. Product not available for purchase " + product.definition.storeSpecificId);
			}
			else
			{
				Debug.LogError("IAPManager: PurchaseById FAILED. Undefined error");
			}
		}
		catch (Exception e)
		{
			Debug.LogError("IAPManager: PurchaseById FAILED due to exception " + e.Message);
		}
	}

	public Product GetProductById(string productGameId)
	{
		if (!IsInitialized())
		{
			Debug.LogError("IAPManager: Attempted to GetProductById when not initialized");
			return null;
		}

		return m_StoreController.products.WithID(productGameId);
	}

	public string GetCurrencyLocale()
	{
		return m_CurrencyCode;
	}

	#region IStoreListener
	
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("IAPManager: Initialized correctly");

		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;

		if (m_StoreController.products.all.Length > 0)
		{
			m_CurrencyCode = m_StoreController.products.all[0].metadata.isoCurrencyCode;
			Debug.Log("CURRENCY LOCALE: " + m_CurrencyCode);
		}
	}
	
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.LogError("IAPManager: Initialization failed. " + error);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent)
	{
        Debug.Log(String.Format("IAPManager: Purchase successful. Product: '{0}', Type: '{1}'",
								purchaseEvent.purchasedProduct.definition.storeSpecificId,
								purchaseEvent.purchasedProduct.definition.type));

		IAPProductData productData = IAPDatabase.Instance().GetProductData(purchaseEvent.purchasedProduct.definition.id);

		// Award player with premium currency
		if (productData != null)
		{
			Jet.Singleton<Economy>.Instance().AwardPurchase(productData);

			SendDeltaDNAEvent(purchaseEvent, productData);
		}
		else
		{
			Debug.LogError("IAPManager: Could not find product data for successful purchase of " + purchaseEvent.purchasedProduct.definition.id);
		}

		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
        Debug.LogError(String.Format("IAPManager: Purchased FAILED. Product: '{0}', PurchaseFailureReason: {1}",
										product.definition.storeSpecificId,
										failureReason));
	}

	#endregion

	private void SendDeltaDNAEvent(PurchaseEventArgs purchaseEvent, IAPProductData productData)
	{
		if (PlayerProfile.Instance().GetAnalyticsEnabled() == false)
		{
			return;
		}

		int productsReceivedAmount = productData.m_PremiumReward;

		string productID = purchaseEvent.purchasedProduct.definition.storeSpecificId;

		// Multiply price by 100 to remove comma
		int productsSpentAmount = (int)Math.Floor(purchaseEvent.purchasedProduct.metadata.localizedPrice * 100.0M);

		string productSpentCurrency = purchaseEvent.purchasedProduct.metadata.isoCurrencyCode;

		GameEvent gameEvent = new GameEvent("transaction");
		gameEvent.AddParam("userXP", Jet.Singleton<Economy>.Instance().Xp);
		gameEvent.AddParam("userLevel", Jet.Singleton<Economy>.Instance().XpLevelTruncated);
		gameEvent.AddParam("transactionName", productID);
		gameEvent.AddParam("transactionType", "PURCHASE");
		gameEvent.AddParam("productID", productID);
		gameEvent.AddParam("productsReceived", new DeltaDNA.Product().AddVirtualCurrency("Premium", "GRIND", productsReceivedAmount));
		gameEvent.AddParam("productsSpent", new DeltaDNA.Product().SetRealCurrency(productSpentCurrency, productsSpentAmount));

		if (MobilePlatform.GetCurrentVendor() == MobilePlatform.Vendor.eAmazon)
		{
			IAmazonExtensions ext = m_StoreExtensionProvider.GetExtension<IAmazonExtensions>();
			string purchaseToken = purchaseEvent.purchasedProduct.transactionID;

			gameEvent.AddParam("amazonPurchaseToken", purchaseToken);
			gameEvent.AddParam("amazonUserID", ext.amazonUserId);
		}

		DDNA.Instance.RecordEvent(gameEvent);

		Debug.Log("IAP Details posted to DDNA " + gameEvent.Name);
	}
}
public class MobilePlatform
{
    public enum Vendor
    {
        eUnknown,
        eUnityEditor,
        eApple,
        eGoogle,
        eAmazon
    }

    static public Vendor GetCurrentVendor()
    {
#if UNITY_IOS || UNITY_ANDROID || UNITY_WEBGL

		if (Application.platform == RuntimePlatform.Android)
		{
			string deviceModel = SystemInfo.deviceModel.ToLowerInvariant();

			if(deviceModel.Contains("aft") || deviceModel.Contains("amazon"))
				return Vendor.eAmazon;
			else
				return Vendor.eGoogle;
		}
		else
		{
			return Vendor.eUnknown;
		}
#else
		return Vendor.eUnityEditor;
#endif
    }

}
