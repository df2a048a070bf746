/*
 * Asset-loading operations as IEnumerators, so a coroutine can yield one and resume once IsDone is
 * true; the simulation variant wraps an already available object and is done immediately.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Tools.AssetBundles
{
	public abstract class AssetBundleLoadOperation : IEnumerator
	{
		public abstract bool Update();

		public abstract bool IsDone();

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			// Keeps returning true until done; with Current null, a Unity coroutine waits one
			// frame per step.
			return !IsDone();
		}

		public void Reset()
		{
		}
	}

	public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
	{
		public abstract T GetAsset<T>() where T : UnityEngine.Object;
	}

	public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation
	{
		Object m_SimulatedObject;

		public AssetBundleLoadAssetOperationSimulation(Object simulatedObject)
		{
			m_SimulatedObject = simulatedObject;
		}

		public override T GetAsset<T>()
		{
			// The as cast yields null when the wrapped object is not a T.
			return m_SimulatedObject as T;
		}

		public override bool Update()
		{
			return false;
		}

		public override bool IsDone()
		{
			return true;
		}
	}
}
