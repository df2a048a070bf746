using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.ExternalServices.Analytics;
using RSG;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace AlreNor.Services.ExternalServices.IAP
{
    public class IAPManager : IStoreListener
    {
        public static string ProductPurchasedNotification = "ProductPurchasedNotification";
        public static string ProductPurchaseFailNotification = "ProductPurchaseFailNotification";

        private static IStoreController m_StoreController;
        private static IExtensionProvider m_StoreExtensionProvider;

        private static IAPManager instance;

        private Promise<PurchaseProcessingResult> completePrm;
        private Promise<ConfigurationBuilder> initPrm;

        private ConfigurationBuilder builder;

        public static IAPManager Instance {
            get {
                if (instance == null) {
                    instance = new IAPManager();
                }
                return instance;
            }
        }

        public static IPromise<ConfigurationBuilder> Init(List<IAPProduct> iapProducts) {
            if (instance != null && instance.builder != null) {
                return Promise<ConfigurationBuilder>.Resolved(instance.builder);
            }
            instance = new IAPManager();
            instance.initPrm = new Promise<ConfigurationBuilder>();
            instance.InitializePurchasing(iapProducts);

            return instance.initPrm;
        }

        private void InitializePurchasing(List<IAPProduct> iapProducts) {
            //// If IAP service has already been initialized, do nothing
            if (IsInitialized()) {
                return;
            }

            // Create a builder, first passing in a suite of Unity provided stores.
            builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            foreach (IAPProduct product in iapProducts) {
                product.AddToBuilder(builder);
            }

            UnityPurchasing.Initialize(this, builder);
        }

        public bool IsInitialized() {
            return (m_StoreController != null && m_StoreExtensionProvider != null);
        }

        public Promise<PurchaseProcessingResult> BuyProductID(string productId) {
            completePrm = new Promise<PurchaseProcessingResult>();
            if (IsInitialized()) {
                Product product = m_StoreController.products.WithID(productId);

                if (product != null && product.availableToPurchase) {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    m_StoreController.InitiatePurchase(product);
                } else {
                    if (completePrm != null) {
                        completePrm.Reject(new Exception("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase"));
                    }
                }
            } else {
                if (completePrm != null) {
                    completePrm.Reject(new Exception("BuyProductID FAIL. Not initialized."));
                }
            }

            return completePrm;
        }

        public IPromise<bool> RestorePurchases() {
            return Promise<bool>.Rejected(new Exception("This plateform does not support the restore purchases."));
        }

        public JSONObject GetLocalizedInfos(string productId) {
            if (m_StoreController == null) {
                Debug.LogWarning("IAPManager is not initialized or failed to initialized.");
                return null;
            }

            foreach (Product product in m_StoreController.products.all) {
                if (product.definition.id == productId) {
                    JSONObject localizedInfos = new JSONObject();
                    _ = localizedInfos.Accumulate("title", product.metadata.localizedTitle)
                        .Accumulate("description", product.metadata.localizedDescription)
                        .Accumulate("localizedPrice", (double)product.metadata.localizedPrice)
                        .Accumulate("localizedPriceString", product.metadata.localizedPriceString)
                        .Accumulate("isoCurrencyCode", product.metadata.isoCurrencyCode);
                    return localizedInfos;
                }
            }

            return null;
        }

        #region IStoreListener Implementation For Unity IAP
        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions) {
            Debug.Log("OnInitialized: PASS");
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;
            initPrm.Resolve(builder);
        }

        void IStoreListener.OnInitializeFailed(InitializationFailureReason error) {
            if (initPrm != null) {
                initPrm.Reject(new Exception("OnInitializeFailed InitializationFailureReason:" + error));
            }
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }

        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e) {
            Debug.Log(e.purchasedProduct == null);
            Debug.Log(e.purchasedProduct.definition.id);

            OnProcessPurchase(e);
            EventListenerCenter.Default.SetValueAndForceNotify(ProductPurchasedNotification, e.purchasedProduct);

            if (completePrm != null)
                completePrm.Resolve(PurchaseProcessingResult.Complete);

            return PurchaseProcessingResult.Complete;
        }

        void IStoreListener.OnPurchaseFailed(Product i, PurchaseFailureReason p) {
            EventListenerCenter.Default.SetValueAndForceNotify(ProductPurchaseFailNotification, i);
            if (completePrm != null)
                completePrm.Reject(new Exception(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                    i.definition.storeSpecificId, p)));
        }
        #endregion

        #region Analytic TrackPay
        public static void OnProcessPurchase(PurchaseEventArgs purchaseEventArgs) {
            string localizedPriceString = purchaseEventArgs.purchasedProduct.metadata.localizedPriceString;
            string isoCurrencyCode = purchaseEventArgs.purchasedProduct.metadata.isoCurrencyCode;
            var receiptObj = MiniJson.JsonDecode(purchaseEventArgs.purchasedProduct.receipt) as Dictionary<string, object>;
            if (receiptObj == null) {
                return;
            }

            var payload = (string)receiptObj["Payload"];
            string productIdString = purchaseEventArgs.purchasedProduct.definition.id;
            double unitPrice = 0;
            _ = double.TryParse(localizedPriceString, out unitPrice);
#if !UNITY_ANDROID
		CompletedIosPurchase(productIdString, isoCurrencyCode, 1, unitPrice, Extensions.GetReceiptOrTransactionId(productIdString),
			Extensions.GetBase64ReceiptData(receiptObj));
#else

            var receiptJson = MiniJson.JsonDecode(payload) as Dictionary<string, object>;
            var json = (string)receiptJson["json"];
            var signature = (string)receiptJson["signature"];
            CompletedAndroidPurchase(productIdString, isoCurrencyCode, 1, unitPrice, json,
                signature);
#endif
        }

        private static void CompletedAndroidPurchase(string ProductId, string CurrencyCode, int Quantity, double UnitPrice,
            string Receipt, string Signature) {
            AnalyticsCenter.SendTransaction(ProductId, CurrencyCode, Quantity, UnitPrice, null, Receipt, Signature,
                AnalyticsCenter.PROVIDERS.ALL);
        }

        private static void CompletedIosPurchase(string ProductId, string CurrencyCode, int Quantity, double UnitPrice,
            string TransactionId, string Receipt) {
            AnalyticsCenter.SendTransaction(ProductId, CurrencyCode, Quantity, UnitPrice, TransactionId, Receipt, null,
                AnalyticsCenter.PROVIDERS.ALL);
        }

        #endregion
    }
}
