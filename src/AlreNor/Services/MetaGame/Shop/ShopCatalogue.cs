/*
 * Keeps the shop's catalogue in memory as categories keyed by id, each holding products keyed by
 * product id, and converts it to and from JSON. ShopCatalogue.Init builds categories from a JSON
 * object whose values are either full category objects or bare product arrays, and
 * ShopCategory.Init then builds the products, choosing the product class by category id. Update,
 * AddCategory and AddProduct merge incoming data into existing entries instead of replacing them.
 * Save writes the whole catalogue to a cache entry and to a streaming-assets file, and the
 * quantity methods call it after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RSG;
using AlreNor;
using AlreNor.Tools.Unity;
using AlreNor.Tools.Extensions;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.MetaGame.Shop
{
    /// <summary>
    /// Root of the catalogue. Its categories are reused across Init and Update calls, so data
    /// merges into existing instances rather than being rebuilt.
    /// </summary>
    public class ShopCatalogue : JSONBasedClass
    {
        /// <summary>
        /// Save picks this key when isAdmin is true and CACHE_KEY otherwise, so the admin and
        /// regular catalogues have separate cache entries.
        /// </summary>
        public const string ADMIN_CACHE_KEY = "SHOP_ADMIN_CATALOGUE";
        public const string CACHE_KEY = "SHOP_CATALOGUE";
        /// <summary>
        /// Both admin and regular saves write to this same file.
        /// </summary>
        public const string FILE_PATH = "shop_catalogue.json";
        public const string CHARACTERS_OUTFITS = "characters_outfits";
        public const string CHARACTERS_SPELLS = "characters_spells";
        public const string MAPS = "maps";
        public const string CHARACTERS_FLAGS_SHAPE = "characters_flags_shape";
        public const string CHARACTERS_FLAGS_ICON = "characters_flags_icon";
        public const string CHARACTERS_SHAPES = "characters_shapes";

        /// <summary>
        /// In Init the keys are the JSON keys. In AddCategory they are the category's CategoryId.
        /// </summary>
        public Dictionary<string, ShopCategory> Catalogue { get; private set; }
        /// <summary>
        /// Recomputed at the end of Init as the AND of every category's flag. AddCategory sets it
        /// to false when it inserts a new category id.
        /// </summary>
        public bool IsComplete { get; private set; }
        /** Have some Categories been skipped because they were empty */
        public bool SkippedEmptyCategories { get; private set; }

        public ShopCatalogue()
        {
            Catalogue = new Dictionary<string, ShopCategory>();
            IsComplete = false;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so Catalogue exists before Init fills it.
        /// </summary>
        public ShopCatalogue(JSONObject json) : this()
        {
            Init(json);
        }

        /* Data Management */
        /*-----------------*/
        public override void Init(JSONObject json)
        {
            // A null json leaves the catalogue and both flags exactly as they were.
            if (json == null) return;
            SkippedEmptyCategories = false;

            // Keys missing from json keep their existing categories. Nothing is removed here.
            foreach (string key in json.Keys)
            {
                // Empty arrays create no category. For example, {"maps": []} adds no "maps" entry
                // and sets SkippedEmptyCategories to true.
                if (json[key].IsArray && json[key].AsArray.Count == 0)
                {
                    SkippedEmptyCategories = true;
                    continue;
                }

                // A category is created only when absent, so an existing instance is reinitialized
                // in place and keeps its CompleteLevels.
                if (!Catalogue.ContainsKey(key)) Catalogue[key] = new ShopCategory();

                if (json[key].IsArray)
                {
                    // If the category json is an array, it means that it was fetched without sub-categories
                    // Init with all the products
                    Catalogue[key].InitWithProducts(json[key].AsArray);
                }
                else if(json[key].IsObject)
                {
                    Catalogue[key].Init(json[key].AsObject);
                }
                else
                {
                    // The category created just above stays empty here. A new ShopCategory has
                    // IsComplete false, so it makes the whole catalogue incomplete.
                    UnityEngine.Debug.Log("Catalogue data is misformatted");
                }
            }

            // Starting from true means an empty catalogue counts as complete.
            IsComplete = true;
            foreach (ShopCategory category in Catalogue.Values) IsComplete = IsComplete && category.IsComplete;
        }

        public override bool IsSame(JSONBasedClass other)
        {
            // Returns true for any argument, so catalogues are treated as matching one another
            // regardless of content.
            return true;
        }

        public override bool Update(JSONBasedClass other)
        {
            return Update(other, false);
        }

        /** Update the currently stored catalogue with the diff catalogue
         * @param keepUserData Set to true if you want to keep existing product data like quantity */
        public bool Update(JSONBasedClass other, bool keepUserData)
        {
            // A null or non-catalogue argument changes nothing and returns false.
            ShopCatalogue otherCatalogue = other as ShopCatalogue;
            if (otherCatalogue == null) return false;

            // Categories present only in this catalogue are kept. Update never removes a category.
            foreach (string key in otherCatalogue.Catalogue.Keys)
            {
                // A missing category is added as the same instance held by the other catalogue, so
                // both catalogues then share that object.
                if (!Catalogue.ContainsKey(key))
                {
                    // It is easier to just replace the category entirely if it doesn't exists locally already
                    Catalogue.Add(key, otherCatalogue.Catalogue[key]);
                }
                else
                {
                    // Existing categories are merged field by field and product by product; see
                    // ShopCategory.Update.
                    Catalogue[key].Update(otherCatalogue.Catalogue[key], keepUserData);
                }
            }

            // Returns true even when no category changed, unlike ShopCategory.Update, which
            // reports whether anything changed.
            return true;
        }

        /// <summary>
        /// Sets both flags directly, overriding the value that Init computed.
        /// </summary>
        public void SetToComplete(bool isComplete = true, bool skippedEmptyCategories = false)
        {
            IsComplete = isComplete;
            SkippedEmptyCategories = skippedEmptyCategories;
        }

        /** Save the catalogue to cache and file */
        public void Save(bool isAdmin = false)
        {
            // Only the cache key depends on isAdmin. The file write below does not.
            string cacheKey = isAdmin ? ADMIN_CACHE_KEY : CACHE_KEY;
            DataCache.CacheOne(cacheKey, this);
            StreamingAssets.SaveObject(FILE_PATH, ToJSON());
        }

        /* Setters/Getters */
        /*-----------------*/
        public void AddCategory(ShopCategory shopCategory, bool isAdmin = false)
        {
            // Decides whether Save runs. A new category always saves; an existing one saves only
            // if its Update reports a change.
            bool isSaveNeeded;
            if (!Catalogue.ContainsKey(shopCategory.CategoryId))
            {
                IsComplete = false; // Since a new category is added
                isSaveNeeded = true;
                Catalogue[shopCategory.CategoryId] = shopCategory;
            }
            else
            {
                // Updates the existing category with keepUserData false. Categories are compared
                // by CategoryId, not by the Catalogue key.
                isSaveNeeded = Catalogue[shopCategory.CategoryId].Update(shopCategory);
            }

            if (isSaveNeeded) Save(isAdmin);
        }

        public IPromise<ShopProduct> AddProduct(ShopProduct shopProduct, bool isAdmin = false)
        {
            // The category comes from ShopSDK.GetCategory, not from this dictionary, and the save
            // only happens once that promise resolves.
            return ShopSDK.GetCategory(shopProduct.CategoryId, isAdmin).Then(category =>
            {
                bool isSaveNeeded = category.AddProduct(shopProduct);
                if (isSaveNeeded) Save(isAdmin);
                // Resolves with the product stored in the category. If the id already existed,
                // that is the updated existing instance, not the argument.
                return Promise<ShopProduct>.Resolved(category.Products[shopProduct.ProductId]);
            });
        }

        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();
            foreach (ShopCategory category in Catalogue.Values)
            {
                // A category without an id is logged and left out of the JSON, so it does not
                // survive a save and reload.
                if (category.CategoryId == null)
                {
                    UnityEngine.Debug.Log(category.ToJSON());
                    continue;
                }
                else
                {
                    // Keys the output by CategoryId, which can differ from the Catalogue key that
                    // Init used.
                    json[category.CategoryId] = category.ToJSON();
                }
            }
            return json;
        }

        /* Quantity */
        /*----------*/
        /** Set the product uses to the requested count */
		public IPromise<ShopProduct> SetProductQuantity(ShopProductRef productRef, bool useCompensation = false)
		{
			// Resolves the reference to a product, applies the requested quantity, then saves and
			// resolves with that product.
			return productRef.GetShopProduct().Then(shopProduct =>
			{
                return shopProduct.SetQuantity(productRef.Quantity, useCompensation).Then(quantity =>
                {
                    // Save() uses the default isAdmin false, so quantity changes always go to the
                    // regular cache key.
                    Save();
                    return Promise<ShopProduct>.Resolved(shopProduct);
                });
			});
		}

        /** Returns true if product quantity can be set, false otherwise */
        public IPromise<bool> TrySetProductQuantity(ShopProductRef productRef, bool useCompensation = false)
        {
            // Resolves the reference and delegates to the overload that takes the product and an
            // explicit quantity.
            return productRef.GetShopProduct().Then(shopProduct =>
            {
                return TrySetProductQuantity(shopProduct, productRef.Quantity, useCompensation);
            });
        }

        /** Returns true if product quantity can be set, false otherwise */
        public IPromise<bool> TrySetProductQuantity(ShopProduct product, int quantity, bool useCompensation = false)
        {
            // Saves whether or not the quantity could be set, then passes the product's answer
            // through.
            return product.TrySetQuantity(quantity, useCompensation).Then(canSetQuantity =>
            {
                Save();
                return Promise<bool>.Resolved(canSetQuantity);
            });
        }

        /** Add a quantity to the current quantity. Will block the current quantity at the max */
        public IPromise<ShopProduct> AddProductQuantity(ShopProductRef productRef, bool doSave = true, bool useCompensation = false, bool returnNullForNoUpdate = false)
        {
            // doSave false skips the save so a caller can batch several additions and save once.
            return productRef.GetShopProduct().Then(shopProduct =>
            {
                return shopProduct.TryAddQuantity(productRef.Quantity, useCompensation).Then(hasAdded =>
                {
                    if (doSave) Save();
                    // For example, with returnNullForNoUpdate true and hasAdded false, this
                    // resolves with null. With the flag false, it resolves with the product either
                    // way.
                    if (!hasAdded && returnNullForNoUpdate) return Promise<ShopProduct>.Resolved(null);
                    return Promise<ShopProduct>.Resolved(shopProduct);
                });
            });
        }

        /** Returns true if product quantity can be added, false otherwise */
        public IPromise<bool> TryAddProductQuantity(ShopProductRef productRef, bool useCompensation = false)
        {
            // Same pattern as TrySetProductQuantity: resolve the reference, then delegate.
            return productRef.GetShopProduct().Then(shopProduct =>
            {
                return TryAddProductQuantity(shopProduct, productRef.Quantity, useCompensation);
            });
        }

        /** Returns true if product quantity can be added, false otherwise */
        public IPromise<bool> TryAddProductQuantity(ShopProduct product, int quantity, bool useCompensation = false)
        {
            // Saves regardless of the result before resolving with whether the quantity was added.
            return product.TryAddQuantity(quantity, useCompensation).Then(canAddQuantity =>
            {
                Save();
                return Promise<bool>.Resolved(canAddQuantity);
            });
        }
    }

    /// <summary>
    /// A category of the catalogue: metadata, behaviour flags, field definitions and its products
    /// keyed by product id.
    /// </summary>
    public class ShopCategory : JSONBasedClass
    {
        /* #### Field classes #### */
        public class Field : JSONBasedClass
        {
            /// <summary>
            /// Each value maps to a one-letter code in JSON: S, N, B, L, M and F.
            /// </summary>
            public enum TYPE { STRING, NUMBER, BOOLEAN, LIST, MAP, FILE };
            public TYPE Type { get; private set; }
            public string Name { get; private set; }

            public Field() { }

            public Field(JSONObject json)
            {
                Init(json);
            }

            public override void Init(JSONObject json)
            {
                // An unknown or missing code leaves Type at its default, STRING, the first enum
                // member.
                string typeString = json["type"];
                if (typeString == "S") Type = TYPE.STRING;
                else if (typeString == "N") Type = TYPE.NUMBER;
                else if (typeString == "B") Type = TYPE.BOOLEAN;
                else if (typeString == "L") Type = TYPE.LIST;
                else if (typeString == "M") Type = TYPE.MAP;
                else if (typeString == "F") Type = TYPE.FILE;

                Name = json["name"];
            }

            public override JSONObject ToJSON()
            {
                JSONObject json = new JSONObject();
                json["name"] = Name;
                // Reverse of the mapping in Init, so a Field written here reads back with the same
                // Type.
                if (Type == TYPE.STRING) json["type"] = "S";
                else if (Type == TYPE.NUMBER) json["type"] = "N";
                else if (Type == TYPE.BOOLEAN) json["type"] = "B";
                else if (Type == TYPE.LIST) json["type"] = "L";
                else if (Type == TYPE.MAP) json["type"] = "M";
                else if (Type == TYPE.FILE) json["type"] = "F";
                return json;
            }
        }


        /* The rest */
        public string CategoryId { get; private set; }
        public string IconURL { get; private set; }
        public string NameLocale { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// Keys are the product_id values read in Init, or ProductId when a product is added
        /// through AddProduct.
        /// </summary>
        public Dictionary<string, ShopProduct> Products { get; private set; }
        public bool IsComplete { get; private set; }
        /// <summary>
        /// Filled only through AddCompletedLevel. ToJSON does not write it and Init does not reset
        /// it.
        /// </summary>
        public List<ShopProduct.LEVELS> CompleteLevels { get; private set; }

        // Tells which fields should be present in the products user_data
        // For example: an item with an attack value
        public List<Field> Fields { get; private set; }

        public bool HasAssets { get; private set; }
        public bool Buyable { get; private set; }
        public bool Consommable { get; private set; }
        public bool Activable { get; private set; }
        /// <summary>
        /// Read as a number, unlike the boolean flags around it.
        /// </summary>
        public int MultiActivations { get; private set; }
        public bool MultiOwnership { get; private set; }
        public bool Stacked { get; private set; }
        public bool IsCustomizable { get; private set; }
        public bool InChest { get; private set; }

        /// <summary>
        /// Creates the collections up front so that Init, Update and the getters never meet a null
        /// collection.
        /// </summary>
        public ShopCategory()
        {
            Products = new Dictionary<string, ShopProduct>();
            Fields = new List<Field>();
            CompleteLevels = new List<ShopProduct.LEVELS>();
        }

        public ShopCategory(JSONObject json) : this()
        {
            Init(json);
        }

        /* Init */
        /*------*/
        /** For when we receive an JSONArray of products, with no category data */
        public void InitWithProducts(JSONArray productsArray)
        {
            // An empty array leaves the category unchanged.
            if (productsArray.Count == 0) return;
            JSONObject firstProd = productsArray[0].AsObject;
            // The category metadata is copied from the first product's "category" member,
            // re-parsed from its text into a separate object.
            JSONObject fakeCategory = JSON.Parse(firstProd["category"].ToString()) as JSONObject;
            if (fakeCategory == null)
            {
                UnityEngine.Debug.Log("Failed to parse the category json");
                return;
            }

            // Attaches the whole array so Init builds every product under the copied metadata.
            fakeCategory["products"] = productsArray;
            Init(fakeCategory);
        }

        /** For when we received a JSONObject of the category itself */
        public override void Init(JSONObject json)
        {
            // A null json leaves the category unchanged.
            if (json == null) return;

            // Some categories don't have CategoryId because it is not obvious from the way data is represented in storage
            if (json["category_id"] == null && json["products"] != null)
            {
                // Delegates to InitWithProducts, which takes the metadata from the first product
                // instead.
                InitWithProducts(json["products"].AsArray);
                return;
            }

            CategoryId = json["category_id"];
            IconURL = json["icon_url"];
            NameLocale = json["name_locale"];
            Name = json["name"];
            // This value from JSON is overwritten with true further down whenever a products array
            // is present.
            IsComplete = json["is_complete"];

            HasAssets = json["hasAssets"];
            Buyable = json["buyable"];
            Consommable = json["consommable"];
            Activable = json["activable"];
            MultiActivations = json["multiActivations"];
            MultiOwnership = json["multiOwnership"];
            Stacked = json["stacked"];
            IsCustomizable = json["isCustomizable"];
            InChest = json["inChest"];

            // The category may not have fields
            JSONArray fieldsArray = json["fields"].AsArray;
            // When fieldsArray is null, the Fields list from before is kept.
            if (fieldsArray != null)
            {
                Fields = fieldsArray.ConvertIntoList<Field>();
            }

            // Init replaces the whole product set, unlike Update, which merges products into the
            // existing set.
            Products.Clear();
            JSONArray productsArray = json["products"].AsArray;
            if (productsArray != null)
            {
                for (int i = 0; i < productsArray.Count; i++)
                {
                    JSONObject productJSON = productsArray[i].AsObject;
                    // Entries that are not objects or have no product_id are skipped without
                    // logging.
                    if (productJSON == null || productJSON["product_id"].AsString == null) continue;

                    string productId = productJSON["product_id"].AsString;
                    // The product class depends on the category id: packs and chests get their own
                    // subclasses, everything else a plain ShopProduct.
                    if(CategoryId == "product_packs")
                    {
                        // Dictionary.Add throws ArgumentException if one array holds the same
                        // product_id twice. The same applies to the two branches below.
                        Products.Add(productId, new ShopProductPack(productJSON, this));
                    }
                    else if (CategoryId == "chests")
                    {
                        Products.Add(productId, new AlreNor.Services.MetaGame.Chest.ChestProduct(productJSON, this));
                    }
                    else
                    {
                        Products.Add(productId, new ShopProduct(productJSON, this));
                    }
                }
                // Any products array, even an empty one, marks the category complete.
                IsComplete = true;
            }
        }

        /* Data Management */
        /*-----------------*/
        public override JSONObject ToJSON()
        {
            // Serializes the products as an array in dictionary order, which Init reads back.
            JSONArray products = new JSONArray();
            foreach (ShopProduct product in Products.Values)
            {
                products.Add(product.ToJSON());
            }

            // CompleteLevels is not written, so it is lost on a reload from JSON.
            return new JSONObject {
                { "category_id", CategoryId },
                { "icon_url", IconURL },
                { "name_locale", NameLocale },
                { "name", Name },
                { "products", products },
                { "is_complete", IsComplete },
                { "hasAssets", HasAssets },
                { "buyable", Buyable },
                { "consommable", Consommable },
                { "activable", Activable },
                { "multiActivations", MultiActivations },
                { "multiOwnership", MultiOwnership },
                { "stacked", Stacked },
                { "isCustomizable", IsCustomizable },
                { "inChest", InChest },
                { "fields", Fields.ConvertIntoJSONArray() }
            };
        }

        /** Implements the key for the unique ID that stores its data from other instances */
        public override bool IsSame(JSONBasedClass other)
        {
            // A category is unique because of it's ID
            ShopCategory category = other as ShopCategory;
            // Two categories are the same when their ids match. Two categories with null ids also
            // count as the same.
            return category != null && category.CategoryId == CategoryId;
        }

        /** Update the category with the data of the other category
		 * @returns True if changes were apply
         */
        public override bool Update(JSONBasedClass other)
        {
            // Defaults keepUserData to false, so incoming product data is not told to keep
            // existing values such as quantity.
            return Update(other, false);
        }

        /** Update the category with the data of the other category
         * @param keepUserData Set to true if you want to keep existing product data like quantity
         * @returns True if changes were apply
         */
        public bool Update(JSONBasedClass other, bool keepUserData)
        {
            ShopCategory otherCategory = other as ShopCategory;
            // A null or non-category argument changes nothing and returns false.
            if (otherCategory == null) return false;

            bool isUpdateApplied = false;

            // Update all public attributes
            System.Reflection.PropertyInfo[] properties = new List<string>()
            {
                "CategoryId","IconURL","NameLocale","Name","HasAssets","Buyable",
                "Consommable","Activable","MultiActivations","MultiOwnership",
                "Stacked","IsCustomizable","InChest", "Fields"
            }.Select(property => GetType().GetProperty(property)).ToArray();
            // IsComplete, Products and CompleteLevels are not in the list, so they are never
            // copied here.
            foreach (System.Reflection.PropertyInfo prop in properties)
            {
                // A name in the list that matches no public property is skipped.
                if (prop == null) continue;
                object currentValue = prop.GetValue(this, null);
                object otherValue = prop.GetValue(otherCategory, null);
                // Null values in the other category never overwrite. For Fields, Equals compares
                // references, so a different list instance counts as a change even with identical
                // contents.
                if (otherValue == null || Equals(otherValue, currentValue)) continue;

                isUpdateApplied = true;
                prop.SetValue(this, otherValue, null);
            }

            // Products
            foreach (ShopProduct product in otherCategory.Products.Values)
            {
                // AddProduct is called first so every product is merged. Putting isUpdateApplied
                // first would short-circuit the call after the first change.
                isUpdateApplied = AddProduct(product, keepUserData) || isUpdateApplied;
            }

            return isUpdateApplied;
        }

        /** Add the product to the category, or update it if it is already present
         * @returns True if changes were apply
         */
        public bool AddProduct(ShopProduct shopProduct, bool keepUserData = false)
        {
            bool isUpdateApplied;
            if (Products.ContainsKey(shopProduct.ProductId))
            {
                // For an existing id, the result is whatever the product's own Update reports, and
                // the instance already stored is kept.
                isUpdateApplied = Products[shopProduct.ProductId].Update(shopProduct, keepUserData);
            }
            else
            {
                // A new id always counts as a change, and the given instance is stored as it is.
                isUpdateApplied = true;
                Products[shopProduct.ProductId] = shopProduct;
            }
            return isUpdateApplied;
        }

        /** Set the catalogue to be considered as incomplete from server */
        public void SetToIncomplete()
        {
			// Only clears the flag. Products and CompleteLevels stay as they are.
			IsComplete = false;
        }

        /* Tags & levels*/
        /*--------------*/
        /** Adds the level to the category and inform that all the products of this level was received */
        public void AddCompletedLevel(ShopProduct.LEVELS level)
        {
            // Adding a level that is already present has no effect, so the list has no duplicates.
            if(!CompleteLevels.Contains(level)) CompleteLevels.Add(level);
        }

        /** Returns true if all the products of this level are present in the category */
        public bool IsLevelComplete(ShopProduct.LEVELS level)
        {
            return CompleteLevels.Contains(level);
        }

        /* Getter */
        /*--------*/
        public override string GetPageIndex(string pageIndexKey = "")
        {
            // The page index is always CategoryId; pageIndexKey is not used.
            return CategoryId;
        }

        /** Returns all activated products */
        public List<ShopProduct> GetActiveProdcuts()
        {
            List<ShopProduct> activeProducts = new List<ShopProduct>();
            foreach(ShopProduct product in Products.Values)
            {
                // Returns a new list, so changing it does not affect Products.
                if (product.Activated) activeProducts.Add(product);
            }
            return activeProducts;
        }

        /** Return the products of the category for a specific level **/
        public Dictionary<string, ShopProduct> ExtractLevel(ShopProduct.LEVELS level)
        {
            Dictionary<string, ShopProduct> levelProducts = new Dictionary<string, ShopProduct>();

            foreach (ShopProduct product in this.Products.Values)
            {
                // A product whose Level matches is keyed by its ProductId in a new dictionary.
                if (product.Level == level) levelProducts[product.ProductId] = product;
            }

            return levelProducts;
        }

        /** Return the products of the category for a specific tag key **/
        public Dictionary<string, ShopProduct> ExtractTag(string tag)
        {
            Dictionary<string, ShopProduct> taggedProducts = new Dictionary<string, ShopProduct>();

            foreach (ShopProduct product in this.Products.Values)
            {
                // Keeps only products whose Tags contain the exact tag string.
                if (product.Tags.Contains(tag)) taggedProducts[product.ProductId] = product;
            }

            return taggedProducts;
        }

        /** Sort all the products by their tags */
        public Dictionary<string, Dictionary<string, ShopProduct>> GroupByTag()
        {
            Dictionary<string, Dictionary<string, ShopProduct>> sorted = new Dictionary<string, Dictionary<string, ShopProduct>>();

            foreach (ShopProduct product in Products.Values)
            {
                // A product with several tags appears under each one. A product with no tags
                // appears in no group.
                foreach (string tag in product.Tags)
                {
                    if (!sorted.ContainsKey(tag)) sorted[tag] = new Dictionary<string, ShopProduct>();
                    sorted[tag][product.ProductId] = product;
                }
            }

            return sorted;
        }

        /** Returns the products of the category ordered by their level */
        public List<ShopProduct> GetOrderedProducts()
        {
            // Copies the values into a new list so sorting leaves Products untouched.
            List<ShopProduct> orderedProducts = Products.Values.ToList<ShopProduct>();
            // Uses ShopProduct's own comparison. List.Sort throws InvalidOperationException if
            // ShopProduct is not comparable.
            orderedProducts.Sort();
            return orderedProducts;
        }

        public Dictionary<string, ShopProduct> GetOwnedProducts()
        {
            Dictionary<string, ShopProduct> ownedProducts = new Dictionary<string, ShopProduct>();
            foreach (ShopProduct product in Products.Values)
            {
                // Uses Add, so two entries with the same ProductId under different keys would
                // throw ArgumentException.
                if(product.IsOwned) ownedProducts.Add(product.ProductId, product);
            }
            return ownedProducts;
        }
    }
}
