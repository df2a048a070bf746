/*
 * Administrative shop operations, as opposed to the player-facing path through ShopSDK. Read calls
 * simply forward to ShopSDK with isAdmin set. Write calls post JSON, and optionally an uploaded
 * FormFile, to an admin endpoint through DevTools.DataLoader.GetOne with caching bypassed. They
 * then load the catalogue through ShopSDK.GetCatalogue and merge the server's returned object into
 * it, so the local catalogue changes only after the server call resolves. Asset operations also
 * keep local asset bundle files under streamingAssets/medias in step with the server, moving an
 * uploaded bundle in after add or update and deleting it after removal.
 */
using System;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using RSG;
using System.Collections.Generic;

namespace AlreNor.Services.MetaGame.Shop {

    /// <summary>
    /// Stateless helpers: every method returns a promise, and all cached state lives in the
    /// catalogue that ShopSDK returns.
    /// </summary>
    public static class ShopAdmin {

        public static IPromise<ShopCatalogue> SyncCatalogue() {

            return ShopSDK.SyncCatalogue(
                isAdmin: true
            );
        }

        /// <summary>
        /// forceReset is passed through unchanged; the default false lets ShopSDK return what it
        /// already holds.
        /// </summary>
        public static IPromise<ShopCatalogue> GetCatalogue(bool forceReset = false) {

            return ShopSDK.GetCatalogue(
                isAdmin: true,
                forceReset: forceReset
            );
        }

        public static IPromise<List<ShopCategory>> GetCategories() {

            return ShopSDK.GetCategories(
                isAdmin: true
            );
        }

        public static IPromise<ShopCategory> GetCategory(string categoryId) {

            return ShopSDK.GetCategory(
                categoryId: categoryId,
                isAdmin: true
            );
        }

        public static IPromise<ShopProduct> GetProduct(string categoryId, string productId) {

            return ShopSDK.GetProduct(
                categoryId: categoryId,
                productId: productId,
                isAdmin: true
            );
        }

        /// <summary>
        /// categoryJSON is sent as is; the category that enters the catalogue is the one the server
        /// returns, not the JSON sent.
        /// </summary>
        public static IPromise<ShopCategory> CreateCategory(
            JSONObject categoryJSON
        ) {

            // byPassCache with a null cacheKey makes every call reach the endpoint instead of
            // replaying a stored response.
            return DevTools.DataLoader.GetOne<ShopCategory>(
                "/admin/shop/category/create",
                "category",
                categoryJSON,
                cacheKey: null,
                byPassCache: true,
                streamingAssetsName: null,
                isAdmin: true,
                withoutSession: false,
                forceReset: false,
                needSDKInitialized: true
            ).Then(category => {

                // The catalogue is fetched only after the server call succeeds, so a rejected
                // request leaves it untouched. The server's category object is returned, not
                // anything AddCategory produces.
                return ShopSDK.GetCatalogue(true, false, true).Then(shopCatalogue => {

                    shopCatalogue.AddCategory(category, true);
                    return category;
                });
            });
        }

        public static IPromise<ShopCategory> UpdateCategory(
            JSONObject categoryJSON
        ) {

            return DevTools.DataLoader.GetOne<ShopCategory>(
                "/admin/shop/category/update",
                "category",
                categoryJSON,
                cacheKey: null,
                byPassCache: true,
                streamingAssetsName: null,
                isAdmin: true,
                withoutSession: false,
                forceReset: false,
                needSDKInitialized: true
            ).Then(category => {

                // Same merge as CreateCategory; the updated category goes through AddCategory just
                // like a new one.
                return ShopSDK.GetCatalogue(true, false, true).Then(shopCatalogue => {

                    shopCatalogue.AddCategory(category, true);
                    return category;
                });
            });
        }

        /// <summary>
        /// Unlike categories, the result is whatever AddProduct returns, which is the catalogue's
        /// product rather than the raw server object.
        /// </summary>
        public static IPromise<ShopProduct> CreateProduct(
            JSONObject productJSON,
            FormFile file
        ) {

            return DevTools.DataLoader.GetOne<ShopProduct>(
                "/admin/shop/product/create",
                "product",
                productJSON,
                cacheKey: null,
                byPassCache: true,
                streamingAssetsName: null,
                isAdmin: true,
                withoutSession: false,
                forceReset: false,
                needSDKInitialized: true,
                file: file
            ).Then(product => {

                return ShopSDK.GetCatalogue(true, false, true).Then(shopCatalogue => {

                    // Returning AddProduct's result lets callers hold the instance the catalogue
                    // now tracks.
                    return shopCatalogue.AddProduct(product, true);
                });
            });
        }

        public static IPromise<ShopProduct> UpdateProduct(
            JSONObject productJSON,
            FormFile file
        ) {

            return DevTools.DataLoader.GetOne<ShopProduct>(
                "/admin/shop/product/update",
                "product",
                productJSON,
                cacheKey: null,
                byPassCache: true,
                streamingAssetsName: null,
                isAdmin: true,
                withoutSession: false,
                forceReset: false,
                needSDKInitialized: true,
                file: file
            ).Then(product => {

                return ShopSDK.GetCatalogue(true, false, true).Then(shopCatalogue => {

                    return shopCatalogue.AddProduct(product, true);
                });
            });
        }

        public static IPromise<ShopProduct> AddAsset(
            ShopProduct product,
            string assetId,
            string assetType,
            FormFile file
        ) {

            // The payload names the product by category_id and product_id, plus the asset and its
            // source_type. The file itself goes as the separate file argument.
            JSONObject productJSON = new JSONObject {
                { "category_id", product.CategoryId },
                { "product_id", product.ProductId },
                { "asset_id", assetId },
                { "source_type", assetType }
            };

            return DevTools.DataLoader.GetOne<ShopProduct>(
                "/admin/shop/product/asset/add",
                "product",
                productJSON,
                cacheKey: null,
                byPassCache: true,
                streamingAssetsName: null,
                isAdmin: true,
                withoutSession: false,
                forceReset: false,
                needSDKInitialized: true,
                file: file
            ).Then(newProduct => {

                return ShopSDK.GetCatalogue(true, false, true).Then(shopCatalogue => {

                    // The next Then receives the catalogue's product, so later steps read asset
                    // data from the merged copy.
                    return shopCatalogue.AddProduct(newProduct, true);

                }).Then(catalogueProduct => {

                    // Only the exact, case-sensitive source type "assetbundle" moves the uploaded
                    // file locally; other types leave disk untouched.
                    if(assetType == "assetbundle") {

                        // The URL read inside MoveAssetBundle comes from catalogueProduct, so the
                        // file lands where the server's new asset data points.
                        MoveAssetBundle(file, catalogueProduct, assetId);
                    }

                    return catalogueProduct;
                });
            });
        }

        /// <summary>
        /// Mirrors AddAsset against the update endpoint, including the local bundle move for
        /// "assetbundle" sources.
        /// </summary>
        public static IPromise<ShopProduct> UpdateAsset(
            ShopProduct product,
            string assetId,
            string assetType,
            FormFile file
        ) {

            JSONObject productJSON = new JSONObject {
                { "category_id", product.CategoryId },
                { "product_id", product.ProductId },
                { "asset_id", assetId },
                { "source_type", assetType }
            };

            return DevTools.DataLoader.GetOne<ShopProduct>(
                "/admin/shop/product/asset/update",
                "product",
                productJSON,
                cacheKey: null,
                byPassCache: true,
                streamingAssetsName: null,
                isAdmin: true,
                withoutSession: false,
                forceReset: false,
                needSDKInitialized: true,
                file: file
            ).Then(newProduct => {

                return ShopSDK.GetCatalogue(true, false, true).Then(shopCatalogue => {

                    return shopCatalogue.AddProduct(newProduct, true);

                }).Then(catalogueProduct => {

                    // Same source-type check as in AddAsset; both paths must keep the same literal
                    // for local files to be moved.
                    if(assetType == "assetbundle") {

                        MoveAssetBundle(file, catalogueProduct, assetId);
                    }

                    return catalogueProduct;
                });
            });
        }

        /// <summary>
        /// No file is sent. The local bundle, if any, is deleted only after the server confirms and
        /// the catalogue is updated.
        /// </summary>
        public static IPromise<ShopProduct> RemoveAsset(
            ShopProduct product,
            string assetId
        ) {

            JSONObject productJSON = new JSONObject {
                { "category_id", product.CategoryId },
                { "product_id", product.ProductId },
                { "asset_id", assetId }
            };

            // The bundle URL is read from the product passed in, before the request, because the
            // product the server returns is what replaces it in the catalogue. If the asset id is
            // unknown, the URL stays null and nothing is deleted later.
            ShopProductAsset shopProductAsset = product.GetAsset(assetId);
            string assetBundleURL = (shopProductAsset == null) ? null : shopProductAsset.URLAssetBundle;

            return DevTools.DataLoader.GetOne<ShopProduct>(
                "/admin/shop/product/asset/remove",
                "product",
                productJSON,
                cacheKey: null,
                byPassCache: true,
                streamingAssetsName: null,
                isAdmin: true,
                withoutSession: false,
                forceReset: false,
                needSDKInitialized: true
            ).Then(newProduct => {

                return ShopSDK.GetCatalogue(true, false, true).Then(shopCatalogue => {

                    return shopCatalogue.AddProduct(newProduct, true);
                }).Then(catalogueProduct => {

                    // Runs after the catalogue merge; a failed request or merge rejects the chain
                    // earlier, so the file survives that case.
                    RemoveAssetBundle(assetBundleURL);

                    return catalogueProduct;
                });
            });
        }

        /// <summary>
        /// Packs use their own endpoint under /admin/product_packs, but they enter the catalogue
        /// through AddProduct like ordinary products.
        /// </summary>
        public static IPromise<ShopProductPack> UpdateProductPack(
            JSONObject product,
            FormFile file
        ) {

            return DevTools.DataLoader.GetOne<ShopProductPack>(
                "/admin/product_packs/update",
                "product_packs",
                product,
                cacheKey: null,
                byPassCache: true,
                streamingAssetsName: null,
                isAdmin: true,
                withoutSession: false,
                forceReset: false,
                needSDKInitialized: true,
                file: file
            ).Then(productPack => {

                return ShopSDK.GetCatalogue(true, false, true).Then(shopCatalogue => {

                    // AddProduct's return value is discarded here, so callers get the server's
                    // pack object, not the catalogue's.
                    shopCatalogue.AddProduct(productPack, true);
                    return productPack;
                });
            });
        }

        public static IPromise<ShopProductPack> CreateProductPack(
            JSONObject product,
            FormFile file
        ) {

            return DevTools.DataLoader.GetOne<ShopProductPack>(
                "/admin/product_packs/create",
                "product_packs",
                product,
                cacheKey: null,
                byPassCache: true,
                streamingAssetsName: null,
                isAdmin: true,
                withoutSession: false,
                forceReset: false,
                needSDKInitialized: true,
                file: file
            ).Then(productPack => {

                return ShopSDK.GetCatalogue(true, false, true).Then(shopCatalogue => {

                    shopCatalogue.AddProduct(productPack, true);
                    return productPack;
                });
            });
        }


        /// <summary>
        /// Moves the uploaded temporary file into the streamingAssets folder that matches the
        /// asset's bundle URL. Callers invoke it only for "assetbundle" sources.
        /// </summary>
        private static void MoveAssetBundle(
            FormFile file,
            ShopProduct product,
            string assetId
        ) {

            ShopProductAsset shopProductAsset = product.GetAsset(assetId);
            // Returns silently if there is no uploaded file path, the asset is missing from the
            // product, or the asset reports no bundle.
            if(file.Path == null || shopProductAsset == null || !shopProductAsset.HasAssetBundle) {

                return;
            }

            // Only two parts of the result are used: Item1 names a subfolder under medias and
            // Item2 the file name without extension.
            Tuple<string, string> assetBundleInfos = DevTools.Media.GetAssetBundleInfos(shopProductAsset.URLAssetBundle);

            // For example, Item1 "x" and Item2 "y" give
            // streamingAssetsPath/medias/x/y.assetbundle.
            string path = UnityEngine.Application.streamingAssetsPath + "/medias/" + assetBundleInfos.Item1;
            if(!System.IO.Directory.Exists(path)) System.IO.Directory.CreateDirectory(path);
            string assetBundlePath = path + "/" + assetBundleInfos.Item2 + ".assetbundle";
            // Any existing file at the target is deleted first, because File.Move throws when the
            // destination already exists. This makes a re-upload replace the old bundle.
            if(System.IO.File.Exists(assetBundlePath)) System.IO.File.Delete(assetBundlePath);
            // This is a move, not a copy, so file.Path no longer exists after this call succeeds.
            System.IO.File.Move(file.Path, assetBundlePath);
        }

        /// <summary>
        /// Deletes the local bundle file derived from a URL; a null URL means there is nothing to
        /// delete.
        /// </summary>
        private static void RemoveAssetBundle(
            string assetBundleURL
        ) {

            if(assetBundleURL == null) {

                return;
            }

            Tuple<string, string> assetBundleInfos = DevTools.Media.GetAssetBundleInfos(assetBundleURL);
            // This path must be built exactly as in MoveAssetBundle, or removals will miss files
            // that were moved in.
            string assetBundlePath = UnityEngine.Application.streamingAssetsPath + "/medias/" + assetBundleInfos.Item1 + "/" + assetBundleInfos.Item2 + ".assetbundle";

            // A missing file is not an error, so removing an asset whose bundle was never stored
            // locally still succeeds.
            if(System.IO.File.Exists(assetBundlePath)) System.IO.File.Delete(assetBundlePath);
        }
    }
}
