/*
 * A view backed by a GameObject that reports its data type and takes data untyped or, in the
 * generic form, typed and readable back through value.
 */
using System;
using UnityEngine;

namespace Jalvorix.Smartsuit.Studio
{
	public interface IViewGeneric
	{
		GameObject gameObject { get; }

		Type GetDataType();
		void InitializeData(object value);
		void OnEntryDestroyed();
	}

	public interface IViewGeneric<T> : IViewGeneric
	{
		T value { get; }
		void InitializeData(T setup);
	}
}
