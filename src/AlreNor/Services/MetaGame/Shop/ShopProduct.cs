/*
 * A shop catalogue item that is read from a JSON object and written back to one. It carries its
 * category, prices, assets, tags and linked achievement ids, and tracks how many the player owns.
 * Init reads the standard keys, then resolves the category, either from the one passed in or
 * through ShopSDK with the embedded "category" JSON as fallback, and copies that category's
 * declared fields from the same JSON; ToJSON writes those fields back as top-level keys. Quantity
 * changes first pass an ownership check against the category and can trigger a coin payout when
 * refused. Update copies a fixed list of properties by reflection, and CompareTo sorts on a
 * composite string key.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Money;

using UnityEngine;

using RSG;

namespace AlreNor.Services.MetaGame.Shop
{
    [Serializable]
    public class ShopProduct : JSONBasedClass, ICloneable, IComparable<ShopProduct>
    {
        #region const
        /// <summary>
        /// Rarity tiers. The integer values are stored under "level" in JSON, and they also index
        /// the four-entry compensation table in OfferCompensation, so both must stay in step.
        /// </summary>
        public enum LEVELS
        {
            SILVER = 0,
            GOLD = 1,
            EPIC = 2,
            LEGENDARY = 3
        };
        #endregion

        #region getters
        public string CategoryId { get; private set; }
        public ShopCategory Category { get; private set; }
        public string ProductId { get; private set; }
        public LEVELS Level { get; private set; }
        public string IconURL { get; private set; }
        public string NameLocale { get; private set; }
        public string Name { get; private set; }
        public ShopProductPrices Prices { get; private set; }
        public int Promotion { get; private set; }
        public Dictionary<string, ShopProductAsset> Assets { get; private set; }
        public List<string> AchievementIds { get; private set; }

        /// <summary>
        /// Holds the values of the keys named by the category's Fields, taken from the top level of
        /// the product JSON; ToJSON writes them back to the same place.
        /// </summary>
        public JSONObject CategoryFields { get; private set; }
        public JSONObject CustomData { get; private set; }
        public bool NotBuyable { get; private set; }
        public bool NotInChest { get; private set; }
        /// <summary>
        /// Starts as true in the constructor, but Init overwrites it from "released" whenever it is
        /// given non-null JSON.
        /// </summary>
        public bool Released { get; private set; }
        public int Order { get; private set; }
        public List<string> Tags { get; private set; }
        public int Quantity { get; private set; }
        /// <summary>
        /// Activated is the only publicly settable property; Update treats it, together with
        /// Quantity, as player data that it can leave untouched.
        /// </summary>
        public bool Activated { get; set; }
        #endregion

        #region helpers
        public bool IsOwned
        {
            // Ownership comes from the count alone, so any positive Quantity means owned.
            get { return Quantity > 0; }
        }
        public string CategoryProductId
        {
            get { return CategoryId + "_" + ProductId; }
        }
        public string CategoryLevelProductId
        {
            get
            {
                return CategoryId + "_" +
                    Level + "_" +
                    ProductId;
            }
        }
        /// <summary>
        /// Sort key used by CompareTo. Level appears by its enum name, so an ordinal comparison
        /// orders levels alphabetically (EPIC, GOLD, LEGENDARY, SILVER), not by value. Order is
        /// scaled so that it reads as a decimal: category "hats", GOLD, Order 25 and product "cap"
        /// give "hats_GOLD_0.0025_cap".
        /// </summary>
        public string CategoryLevelOrderProductId
        {
            get
            {
                return CategoryId + "_" +
                    Level + "_" +
                    (Order * 0.0001f) + "_" +
                    ProductId;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates every collection and JSON holder up front, so a product built without JSON, or
        /// given null JSON, has empty containers rather than nulls.
        /// </summary>
        public ShopProduct()
            : base()
        {
            Prices = new ShopProductPrices();
            Assets = new Dictionary<string, ShopProductAsset>();
            AchievementIds = new List<string>();
            Released = true;
            Tags = new List<string>();
            CategoryFields = new JSONObject();
            CustomData = new JSONObject();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so Init can clear and fill collections
        /// that already exist.
        /// </summary>
        public ShopProduct(JSONObject json, ShopCategory category = null)
            : this()
        {
            Init(json, category);
        }
        #endregion

        #region JSONBasedClass implementation
        /// <summary>
        /// Inits the object from JSON.
        /// Don't redefine this function, for JSONBasedClass implimentations always use the 2 param Init
        /// </summary>
        /// <param name="json">JSON.</param>
        public override void Init(JSONObject json)
        {
            Init(json, null);
        }

        /// <summary>
        /// Category is replaced only when one is passed, so a re-init keeps the cached category.
        /// Null JSON returns after that step and leaves every other value as it was.
        /// </summary>
        public virtual void Init(JSONObject json, ShopCategory category)
        {
            if (category != null)
            {
                Category = category;
            }
            if (json == null)
                return;

            CategoryId = json["category_id"].AsString;
            ProductId = json["product_id"].AsString;
            Level = (LEVELS)json["level"].AsInt;
            Promotion = json["promotion"].AsInt;
            IconURL = json["icon_url"].AsString;
            NameLocale = json["name_locale"].AsString;
            Name = json["name"].AsString;
            // When "assets" is missing or is not an object, the existing dictionary is kept rather
            // than emptied.
            if (json["assets"].IsObject)
            {
                Assets = json["assets"].AsObject.ConvertIntoDictionary<ShopProductAsset>();
            }
            // Prices is replaced on every call; when "prices" is not an object, ShopProductPrices
            // receives null and stays empty.
            Prices = new ShopProductPrices(json["prices"].AsObject);
            Quantity = json["quantity"].AsInt;
            Activated = json["activated"].AsBool;
            NotBuyable = json["notBuyable"].AsBool;
            NotInChest = json["notInChest"].AsBool;
            Released = json["released"].AsBool;
            Order = json["order"].AsInt;
            CustomData = json["custom"].AsObject;
            #region Tags
            // Tags are rebuilt only when "tags" is an array; otherwise the tags from the
            // constructor or a previous Init remain. AchievementIds below follows the same rule.
            if (json["tags"] != null && json["tags"].AsArray != null)
            {
                JSONArray tagsJSON = json["tags"].AsArray;
                Tags.Clear();
                for (int i = 0; i < tagsJSON.Count; i++)
                {
                    Tags.Add(tagsJSON[i].AsString);
                }
            }
            #endregion
            #region AchievementIds
            if (json["achievement_ids"] != null && json["achievement_ids"].AsArray != null)
            {
                JSONArray achievementIdsJSON = json["achievement_ids"].AsArray;
                AchievementIds.Clear();
                for (int i = 0; i < achievementIdsJSON.Count; i++)
                {
                    AchievementIds.Add(achievementIdsJSON[i].AsString);
                }
            }
            #endregion

            // The field copy runs in the promise continuation. When the category must be fetched,
            // CategoryFields is therefore filled only after the promise resolves, possibly after
            // Init has returned, and it keeps its previous value if the promise rejects.
            GetCategory(json["category"].AsObject).Then(newCategory =>
            {
                CategoryFields = new JSONObject();
                foreach (ShopCategory.Field field in Category.Fields)
                {
                    // Each declared field name is looked up at the top level of the product JSON,
                    // which matches where ToJSON writes it.
                    CategoryFields[field.Name] = json[field.Name];
                }
            });
        }

        /// <summary>
        /// Emits the keys that Init reads, plus "sku" as a copy of ProductId. Category fields are
        /// merged in last, so a field whose name matches a standard key overwrites that key.
        /// </summary>
        public override JSONObject ToJSON()
        {
            JSONArray tagsJSON = new JSONArray();
            foreach (string tag in Tags)
            {
                tagsJSON.Add(tag);
            }

            JSONArray achievementIdsJSON = new JSONArray();
            foreach (string id in AchievementIds)
            {
                achievementIdsJSON.Add(id);
            }

            JSONObject json = new JSONObject() {
                { "category_id", CategoryId },
                { "product_id", ProductId },
                { "level", (int)Level },
                { "promotion", Promotion },
                { "icon_url", IconURL },
                { "name_locale", NameLocale },
                { "name", Name },
                { "assets", Assets.ConvertToJSON<ShopProductAsset>() },
                { "prices", Prices.ToJSON() },
                { "quantity", Quantity },
                { "activated", Activated },
                { "notBuyable", NotBuyable },
                { "notInChest", NotInChest },
                { "released", Released },
                { "order", Order },
                { "tags", tagsJSON },
                { "custom", CustomData },
                { "sku", ProductId },
                { "achievement_ids", achievementIdsJSON }
            };

            #region CategoryFields
            // Null values are skipped, so a category field absent from the source JSON is not
            // written out.
            foreach (string key in CategoryFields.Keys)
            {
                if (CategoryFields[key] != null)
                {
                    json[key] = CategoryFields[key];
                }
            }
            #endregion

            return json;
        }

        /// <summary>
        /// Ignores pageIndexKey and always pages by the category, level and product key.
        /// </summary>
        public override string GetPageIndex(string pageIndexKey = "")
        {
            return CategoryLevelProductId;
        }
        #endregion

        /// <summary>
        /// When a Category is cached, the promise resolves with it at once. Otherwise ShopSDK is
        /// asked without admin rights, and the result is stored in Category so that later calls,
        /// including those from the quantity methods, skip the lookup.
        /// </summary>
        public IPromise<ShopCategory> GetCategory(JSONObject fallbackJSON = null)
        {
            bool isAdmin = false;
            IPromise<ShopCategory> thenPromise = Category != null ? Promise<ShopCategory>.Resolved(Category) : ShopSDK.GetCategory(CategoryId, isAdmin, fallbackJSON, this);
            return thenPromise.Then(newCategory =>
            {
                Category = newCategory;
                return Category;
            });
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <returns>The icon.</returns>
        public IPromise<Sprite> GetIcon()
        {
            // Only a null URL is rejected here, with a NETWORK_ERROR status; any other string is
            // passed to Media.GetSprite.
            if (IconURL == null)
            {
                return Promise<Sprite>.Rejected(new AlreNorError(ERROR_STATUS.NETWORK_ERROR, "No icon url was found."));
            }
            return Media.GetSprite(IconURL);
        }

        #region Assets
        /// <summary>
        /// A duplicate key leaves the existing asset in place and returns false.
        /// </summary>
        public bool AddAsset(string key, ShopProductAsset shopProductAsset)
        {
            if (Assets.ContainsKey(key))
                return false;
            Assets.Add(key, shopProductAsset);
            return true;
        }

        public bool RemoveAsset(string key)
        {
            if (!Assets.ContainsKey(key))
                return false;
            Assets.Remove(key);
            return true;
        }

        public ShopProductAsset GetAsset(string key)
        {
            if (Assets.ContainsKey(key))
                return Assets[key];
            else
                return null;
        }
        #endregion

        #region Prices
        /// <summary>
        /// Returns the live dictionary held by Prices, so changes made by the caller affect this
        /// product.
        /// </summary>
        public Dictionary<CURRENCY, ShopProductPrice> GetPrices()
        {
            return Prices.Prices;
        }

        /// <summary>
        /// A currency with no price yields 0, which cannot be told apart from a free price.
        /// </summary>
        public int GetPrice(CURRENCY currency)
        {
            return Prices.GetPrice(currency);
        }
        #endregion

        #region Achievements
        /// <summary>
        /// Resolves with the first match, in AchievementIds order and then in each achievement's
        /// threshold order. Rejects when the product is not a prize of any listed achievement.
        /// </summary>
        public IPromise<AchievementThreshold> GetAchievementThreshold(bool isAdmin = false)
        {
            return GetAchievementThresholds(isAdmin).Then(thresholds =>
            {
                if (thresholds.Count > 0)
                {
                    return Promise<AchievementThreshold>.Resolved(thresholds[0]);
                }
                else
                {
                    return Promise<AchievementThreshold>.Rejected(new Exception("This shop product is not linked to any achievement"));
                }
            });
        }

        /// <summary>
        /// Only achievements listed in AchievementIds are scanned, and ids missing from the
        /// catalogue are skipped. A threshold counts when its prize names exactly this category and
        /// product pair.
        /// </summary>
        public IPromise<List<AchievementThreshold>> GetAchievementThresholds(bool isAdmin = false)
        {
            return AchievementsSDK.GetAll(isAdmin)
                .Then(achievementsCatalogue =>
                {
                    List<AchievementThreshold> thresholds = new List<AchievementThreshold>();
                    foreach (string achievementId in AchievementIds)
                    {
                        if (!achievementsCatalogue.Achievements.ContainsKey(achievementId))
                            continue;
                        Achievement achievement = achievementsCatalogue.Achievements[achievementId];
                        foreach (AchievementThreshold at in achievement.Thresholds)
                        {
                            if (at.Prize != null && at.Prize.CategoryId == CategoryId && at.Prize.ProductId == ProductId)
                            {
                                thresholds.Add(at);
                            }
                        }
                    }
                    return thresholds;
                });

        }
        #endregion

        /// <summary>
        /// Built from the full ToJSON output; the ref keeps only category_id, product_id and
        /// quantity, so its quantity is the current owned count.
        /// </summary>
        public ShopProductRef GetProductRef()
        {
            return new ShopProductRef(ToJSON());
        }

        #region Quantity
        /// <summary>
        /// Resolves with Quantity after the attempt, whether or not the addition was allowed.
        /// </summary>
        public IPromise<int> AddQuantity(int quantity, bool useCompensation = false)
        {
            return TryAddQuantity(quantity, useCompensation)
                .Then(addQuantity =>
                {
                    return Promise<int>.Resolved(Quantity);
                });
        }

        /// <summary>
        /// Values below 1 are rejected. Example: in a single-ownership category with Quantity 0,
        /// adding 3 is allowed and Quantity becomes 3, because there is no cap here, unlike
        /// TrySetQuantity. With Quantity 1, the same call is refused and resolves false.
        /// </summary>
        public IPromise<bool> TryAddQuantity(int quantity, bool useCompensation)
        {
            if (quantity < 1)
            {
                return Promise<bool>.Rejected(new Exception("Quantity value can not be less than 1"));
            }
            return CheckAuthorizedToAddQuantity().Then(canAddQuantity =>
                {
                    if (canAddQuantity)
                    {
                        Quantity += quantity;
                    }
                    if (!canAddQuantity)
                    {
                        if (useCompensation)
                        {
                            // The payout is started but not chained, so the returned promise
                            // resolves without waiting for the coins to be earned.
                            OfferCompensation(quantity);
                        }
                    }
                    return Promise<bool>.Resolved(canAddQuantity);
                });
        }

        /// <summary>
        /// True for multi-ownership categories, or for any category while the player owns none.
        /// </summary>
        public virtual IPromise<bool> CheckAuthorizedToAddQuantity()
        {
            return GetCategory()
                .Then(category =>
                      {
                          return category.MultiOwnership || (!category.MultiOwnership && Quantity == 0);
                      });
        }

        /// <summary>
        /// Resolves with the resulting Quantity whether or not the set was allowed.
        /// </summary>
        public IPromise<int> SetQuantity(int quantity, bool useCompensation)
        {
            return TrySetQuantity(quantity, useCompensation)
                .Then<int>(addQuantity =>
                           {
                               return Quantity;
                           });
        }

        /// <summary>
        /// This uses the same authorization as adding, so an already owned single-ownership product
        /// refuses even a set to 1. When allowed, Quantity is replaced rather than increased, and a
        /// single-ownership category caps it at 1: setting 4 gives 1.
        /// </summary>
        public IPromise<bool> TrySetQuantity(int quantity, bool useCompensation)
        {
            if (quantity < 1)
            {
                return Promise<bool>.Rejected(new Exception("Quantity value can not be less than 1"));
            }
            return CheckAuthorizedToAddQuantity()
                .Then(canSetQuantity =>
                {
                    // The category was cached by the authorization check, so this resolves without
                    // another SDK call.
                    return GetCategory()
                        .Then(category =>
                        {
                            if (!canSetQuantity)
                            {
                                if (useCompensation)
                                {
                                    OfferCompensation(quantity);
                                }
                                return false;
                            }
                            if (!category.MultiOwnership && quantity > 1)
                            {
                                Quantity = 1;
                            }
                            else
                            {
                                Quantity = quantity;
                            }
                            return true;
                        });
                });
        }

        /// <summary>
        /// The coin value per unit depends on Level. For example, EPIC (2) × 3 units gives 300 × 3
        /// = 900 coins. Level must be 0 to 3 to index the four-entry table, and the promise
        /// resolves with the coin count once MoneyController.Earn resolves.
        /// </summary>
        public IPromise<int> OfferCompensation(int quantity)
        {
            JSONArray unitCompensationValuePerLevel = new JSONArray() { 10, 50, 300, 1000 };
            int compensation = (int)unitCompensationValuePerLevel[(int)Level] * quantity;
            return MoneyController.Earn(CURRENCY.COINS, compensation)
                .Then(wallet =>
                {
                    Debug.LogWarning("Offer financial compensation of " + compensation + " coins for shopProduct : " + Name);
                    return compensation;
                });
        }
        #endregion

        #region ICloneable
        /// <summary>
        /// Create a deep copy of the product.
        /// WARNING: Update the var of copy if we add fields that can be updated
        /// </summary>
        /// <returns>The deep copy of the product.</returns>
        public virtual object Clone()
        {
            // The copy is rebuilt from ToJSON, so it carries only what ToJSON writes, and it
            // shares this product's Category instance.
            return new ShopProduct(ToJSON(), Category);
        }
        #endregion

        #region JSONBasedClass
        /// <summary>
        /// Identity is category id plus product id; level, prices and player data are ignored.
        /// </summary>
        public override bool IsSame(JSONBasedClass other)
        {
            ShopProduct product = other as ShopProduct;
            if (product == null)
            {
                return false;
            }
            return product.ProductId == ProductId && product.CategoryId == CategoryId;
        }

        public override bool Update(JSONBasedClass other)
        {
            return Update(other, false);
        }

        /// <summary>
        /// Copies each listed property by name from other when the incoming value is non-null and
        /// not Equals to the local one; a null therefore never clears a local value. Quantity and
        /// Activated are skipped only when keepUserData is true. Lists and dictionaries such as
        /// Tags and Assets compare by reference, so a different instance is copied and marks a
        /// change even when the contents match.
        /// </summary>
        public bool Update(JSONBasedClass other, bool keepUserData)
        {
            ShopProduct product = other as ShopProduct;
            if (product == null)
            {
                return false;
            }
            bool hasChanged = false;
            List<string> selfIgnoredFields = new List<string>()
            {
                "Quantity",
                "Activated"
            };
            List<string> autoUpdatedFields = new List<string>()
            {
                "CategoryId",
                "ProductId",
                "Level",
                "Promotion",
                "IconURL",
                "NameLocale",
                "Name",
                "Assets",
                "Prices",
                "Quantity",
                "Activated",
                "NotBuyable",
                "NotInChest",
                "Released",
                "Order",
                "Tags",
                "CategoryFields",
                "CustomData"
            };
            foreach (string autoUpdatedField in autoUpdatedFields)
            {
                if (selfIgnoredFields.Contains(autoUpdatedField))
                {
                    if (keepUserData)
                    {
                        continue;
                    }
                }

                // A name with no matching public property is skipped silently, so renaming a
                // property without updating the list stops it being synced. Category is not in the
                // list and is never copied.
                PropertyInfo autoUpdatedPropertyInfo = typeof(ShopProduct).GetProperty(autoUpdatedField);
                if (autoUpdatedPropertyInfo == null)
                {
                    continue;
                }

                object autoUpdatedValue = autoUpdatedPropertyInfo.GetValue(product, null);
                object localValue = autoUpdatedPropertyInfo.GetValue(this, null);
                if (autoUpdatedValue == null ||
                    Equals(autoUpdatedValue, localValue))
                {
                    continue;
                }
                hasChanged = true;
                autoUpdatedPropertyInfo.SetValue(this, autoUpdatedValue, null);

            }
            return hasChanged;
        }


        #endregion

        public int CompareTo(ShopProduct shopProduct)
        {
            // Ordinal comparison of the composite key: category first, then level name, then
            // scaled order, then product id.
            return string.Compare(CategoryLevelOrderProductId, shopProduct.CategoryLevelOrderProductId, StringComparison.Ordinal);
        }

        public ShopProductRef GetReference()
        {
            // Same result as GetProductRef.
            return new ShopProductRef(ToJSON());
        }
    }
}
