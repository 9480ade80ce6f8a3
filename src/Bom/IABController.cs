/*
 * Wraps the AndroidIAB billing calls. Each result is reduced to SUCCESS or FAILED, and each
 * purchase is paired with its product in a PurchaseInfo. Initialize instantiates the billing
 * prefab once under the given parent, and Terminate destroys it. Purchase, consume and inventory
 * results arrive through callbacks that pass the status code first.
 */
using GarvetraCommonIAB;
using UnityEngine;
using System.Collections.Generic;
using LORBERIA;

namespace Bom
{
    public class IABController : SystemBase
    {
        /// <summary>
        /// Pairs a product with its purchase. The product is null for entries rebuilt from the
        /// inventory.
        /// </summary>
        public class PurchaseInfo
        {
            public ProductInfo product;
            public Purchase purchase;
        }


        /// <summary>
        /// Status codes passed to every callback, taken from the result's isSuccess().
        /// </summary>
        public const int SUCCESS = 0;
        public const int FAILED = 1;

        private ResourceManager m_resourceManager;

        private GameObject m_iabStaticObject;
        public virtual bool Initialize(ResourceManager resourceManager, string iabPrefabPath, Transform parent)
        {
            m_resourceManager = resourceManager;
            // Only the first Initialize instantiates the prefab. Later calls just replace the
            // resource manager until Terminate clears the object.
            if (m_iabStaticObject == null)
            {
                m_iabStaticObject = m_resourceManager.Instantiate(iabPrefabPath);
                m_iabStaticObject.transform.SetParent(parent);
            }

            return true;
        }
        public virtual void Terminate()
        {
            if (m_iabStaticObject != null)
            {
                Object.Destroy(m_iabStaticObject);
                m_iabStaticObject = null;
            }
        }

        public bool CanMakePayment()
        {
            return AndroidIAB.canMakePayment();
        }
        public void GetItemDetails(string[] skus, System.Action<int, List<ProductInfo>> callback)
        {
            AndroidIAB.getItemDetails(skus, delegate(Result r, List<ProductInfo> l)
            {
                // The product list is passed through unchanged, even on failure.
                callback(r.isSuccess() ? SUCCESS : FAILED, l);
            });
        }

        public void BuyItem(ProductInfo product, string nonce, System.Action<int, PurchaseInfo> callback)
        {
            AndroidIAB.buyItem(product, nonce, delegate(Result r, Purchase p)
            {
                // The product comes from the call, because the billing callback returns only the
                // purchase.
                var purchaseInfo = new PurchaseInfo();
                purchaseInfo.product = product;
                purchaseInfo.purchase = p;
                callback(r.isSuccess() ? SUCCESS : FAILED, purchaseInfo);
            });
        }


        /// <summary>
        /// Does nothing here. Consumption goes through Consume.
        /// </summary>
        public void FinishTransaction(PurchaseInfo purchaseInfo)
        {
            // 何もしない
        }

        public void Consume(PurchaseInfo purchaseInfo, System.Action<int, PurchaseInfo> callback)
        {
            AndroidIAB.consumeItem(purchaseInfo.purchase, delegate(Result r, Purchase p)
            {
                // The stored purchase is replaced with the one returned by consumeItem before the
                // callback runs.
                purchaseInfo.purchase = p;
                callback(r.isSuccess() ? SUCCESS : FAILED, purchaseInfo);
            });
        }

        public void GetRetryTransactions(System.Action<int, List<PurchaseInfo>> callback)
        {
            AndroidIAB.getInventory(delegate(Result r, List<Purchase> l)
            {
                // Inventory holds only purchases, so each retry entry has a null product. Callers
                // must look the product up themselves.
                var retryTransactions = new List<PurchaseInfo>();
                foreach (var p in l)
                {
                    var purchaseInfo = new PurchaseInfo();
                    purchaseInfo.product = null;
                    purchaseInfo.purchase = p;
                    retryTransactions.Add(purchaseInfo);
                }
                callback(r.isSuccess() ? SUCCESS : FAILED, retryTransactions);
            });
        }
    }
}
