/*
 * One item tile in the inventory: Init fills it from a ShopProduct, and a click marks it as the
 * chosen item of its category and asks ShopController to activate it. Master, set by the shelves
 * component (or, for a tile made after that pass, the one among its parents), is used to clear the
 * previous selection in the same category, so at most one tile per category shows SelectedOverlay.
 */
using AlreNor.Services.MetaGame.Shop;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Inventory
{
    public class CustomInventoryProductComponent : ShopProductComponent
    {
        public TextMeshProUGUI ProductTitle;
        public Image ProductImage;
        public Image ProductPlaceHolder;
        public Image Overlay;
        public CustomInventoryShelvesComponent Master;
        public Image SelectedOverlay;
        public GameObject Badge;
        public TextMeshProUGUI Amount;
        public bool Selected { get; private set; }
        bool _clicked = false;

        public CustomInventoryProductComponent(ShopProduct product) : base(product) { }

        public override void Init(ShopProduct product)
        {
            base.Init(product);
            // Overlay stays on for items that are not owned; only owned items hide it.
            if (product.IsOwned) Overlay.gameObject.SetActive(false);
            Amount.text = product.Quantity.ToString();

            if (product.Activated)
            {
                SetSelected();
            }
            if (product.IsOwned && product.Category.MultiOwnership)
            {
                ShowBadge();
            }
            ProductTitle.text = Product.ProductId;
            // The placeholder stays visible until the icon promise resolves, then the loaded
            // sprite takes its place.
            Product.GetIcon().Then((sprite) =>
            {
                ProductPlaceHolder.gameObject.SetActive(false);
                ProductImage.gameObject.SetActive(true);
                ProductImage.sprite = sprite;
                return sprite;
            });
        }

        public void ShowBadge()
        {
            Badge.SetActive(true);
        }

        public void SetSelected()
        {
            Selected = true;
            SelectedOverlay.gameObject.SetActive(true);
        }

        public void UnSelect()
        {
            Selected = false;
            SelectedOverlay.gameObject.SetActive(false);
        }

        public void OnClick()
        {
            // An unowned item in a single-ownership category ignores the click, except while an
            // earlier click's activation is still pending and _clicked is true.
            if (!Product.IsOwned && !Product.Category.MultiOwnership && !_clicked)
            {
                return;
            }
            _clicked = true;
            if (Master == null) Master = GetComponentInParent<CustomInventoryShelvesComponent>();
            // Refresh must run before SetSelected: it unselects every selected tile of this
            // category, which would otherwise include this one.
            Master.Refresh(Product.Category);
            SetSelected();
            ShopController.ActivateProduct(Product).Then((ShopProduct product) =>
            {
                _clicked = false;
            }).Catch(err =>
            {
                _clicked = false;
                UnSelect();
                Debug.LogError(err);
            });
        }
    }
}
