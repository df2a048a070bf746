/*
 * Base for shop item views that hold the ShopProduct passed to Init, which subclasses may extend.
 */
using UnityEngine;

namespace AlreNor.Services.MetaGame.Shop
{
	public abstract class ShopProductComponent : MonoBehaviour
	{
		public ShopProduct Product { get; private set; }

		public ShopProductComponent(ShopProduct product)
		{
			Init(product);
		}

		public virtual void Init(ShopProduct product)
		{
			Product = product;
		}
	}
}
